// Stand-in for UnityEngine (Unity engine, run headless): the device keyboard, typed into by SimulateInput.
namespace UnityEngine
{
	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	public class TouchScreenKeyboard
	{
		public enum Status { Visible, Done, Canceled, LostFocus }

		// Stand-in only: the keyboard that is open, or null.
		public static TouchScreenKeyboard Current { get; private set; }

		/// <summary>
		/// Always true in this stub; in Unity it is false on platforms without an on-screen
		/// keyboard, such as desktop players.
		/// </summary>
		public static bool isSupported => true;
		public static bool hideInput { get; set; }

		public string text;
		public TouchScreenKeyboardType type { get; private set; }
		public bool secure { get; private set; }
		public bool multiline { get; private set; }
		public string placeholder { get; private set; }
		public Status status { get; private set; } = Status.Visible;

		public bool done => status == Status.Done;
		public bool wasCanceled => status == Status.Canceled;

		public bool active
		{
			get => Current == this;
			set
			{
				if (value)
				{
					if (Current != null && Current != this)
						Current.Close(Status.LostFocus);
					Current = this;
					status = Status.Visible;
				}
				else if (Current == this)
					Close(Status.Canceled);
			}
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
			bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
		{
			var kb = new TouchScreenKeyboard
			{
				text = text ?? "",
				type = keyboardType,
				multiline = multiline,
				secure = secure,
				placeholder = textPlaceholder
			};
			kb.active = true;
			Debug.Log("TouchScreenKeyboard.Open (" + keyboardType + ")");
			return kb;
		}

		// Stand-in only: types text into the open keyboard and submits it (false when none is open).
		public static bool SimulateInput(string text)
		{
			var kb = Current;
			if (kb == null)
				return false;
			kb.text = text ?? "";
			kb.Close(Status.Done);
			return true;
		}

		void Close(Status result)
		{
			status = result;
			if (Current == this)
				Current = null;
		}
	}
}
