using System;

namespace TaldaRio
{
	/// <summary>
	/// Popup showing a message (label "LabelText"); its feedback type shows the child "Feedback" + type
	/// (FeedbackError, FeedbackOk ...) and hides the others. ButtonAccept and ButtonClose close it.
	/// </summary>
	public class PopupError : Popup
	{
		public enum FeedbackType
		{
			Neutral,
			Error,
			Ok,
			Success
		}

		public FeedbackType Feedback { get; private set; }

		private tk2dTextMesh labelText;

		protected override void OnAwake()
		{
			base.OnAwake();

			labelText = GetChildLabel("LabelText");

			foreach (var buttonName in new[] { "ButtonAccept", "ButtonClose" })
			{
				var button = GetChildButton(buttonName);
				if (button != null)
				{
					button.OnTouched += _ => Close();
				}
			}

			SetFeedback(FeedbackType.Neutral);
		}

		public void SetText(string text)
		{
			if (labelText != null)
			{
				labelText.text = text;
			}
		}

		public void SetFeedback(FeedbackType type)
		{
			Feedback = type;

			foreach (FeedbackType t in Enum.GetValues(typeof(FeedbackType)))
			{
				var feedback = GetChildGameObject("Feedback" + t);
				if (feedback != null)
				{
					feedback.SetActive(t == type);
				}
			}
		}
	}
}
