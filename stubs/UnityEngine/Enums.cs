// Stand-in for UnityEngine (Unity engine, run headless): engine enums that the game names.
namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public enum SystemLanguage { Basque = 2, Catalan = 6, Dutch = 9, English = 10, French = 14, German = 15, Italian = 21, Polish = 27, Portuguese = 28, Spanish = 34, Unknown = 42 }

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	/// <summary>
	/// This holds only a few of Unity's key codes, at Unity's numbers.
	/// </summary>
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }
}
