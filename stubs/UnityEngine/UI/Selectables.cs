// Stand-in for UnityEngine.UI (uGUI, run headless): selectable controls (Button, InputField, Dropdown, Toggle) keeping their state and events.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, disabledColor;
		public float colorMultiplier, fadeDuration;

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = new Color32(255, 255, 255, 255),
			highlightedColor = new Color32(245, 245, 245, 255),
			pressedColor = new Color32(200, 200, 200, 255),
			disabledColor = new Color32(200, 200, 200, 128),
			colorMultiplier = 1f,
			fadeDuration = 0.1f
		};
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		public ColorBlock colors = ColorBlock.defaultColorBlock;

		// A pointer click delivered by the event system (the host's click on a uGUI object); only an active, interactable control takes it.
		public void OnPointerClick()
		{
			if (isActiveAndEnabled && interactable)
				Press();
		}

		protected virtual void Press() { }
	}

	public class Button : Selectable
	{
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		protected override void Press() => onClick.Invoke();
	}

	/// <summary>
	/// A click does nothing to an InputField here and nothing fires onEndEdit; in Unity a click
	/// focuses the field and ending the edit fires onEndEdit.
	/// </summary>
	public class InputField : Selectable
	{
		[System.Serializable]
		public class SubmitEvent : UnityEvent<string> { }
		[System.Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		string m_Text = "";

		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public string text
		{
			get => m_Text;
			set
			{
				value ??= "";
				if (value == m_Text)
					return;
				m_Text = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Toggle : Selectable
	{
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		protected override void Press() => isOn = !isOn;

		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (value == m_IsOn)
					return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	/// <summary>
	/// A click does nothing here; in Unity it opens the list of options.
	/// </summary>
	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;
			public Sprite image;
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}

		[System.Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		int m_Value;

		public List<OptionData> options = new List<OptionData>();
		public DropdownEvent onValueChanged = new DropdownEvent();

		// The selected option index, kept within the options; setting a new one fires onValueChanged.
		public int value
		{
			get => m_Value;
			set
			{
				int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
				if (v == m_Value)
					return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		public void AddOptions(List<string> texts)
		{
			foreach (var t in texts)
				options.Add(new OptionData(t));
		}

		public void AddOptions(List<OptionData> list) => options.AddRange(list);

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
		}
	}
}
