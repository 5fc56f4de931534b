// Stand-in for UnityEngine (Unity engine, run headless): Application (a desktop player) and its paths.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		// Stand-in only: the URL last given to OpenURL.
		public static string lastOpenedURL;

		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static bool runInBackground { get; set; } = true;
		public static int targetFrameRate { get; set; } = -1;
		public static string unityVersion => "5.5.0f3";
		public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "1.0";
		public static string identifier { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "Game";
		public static string bundleIdentifier { get => identifier; set => identifier = value; }

		public static RuntimePlatform platform =>
			OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer :
			OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		/// <summary>
		/// Only these ten language codes are mapped; any other culture gives Unknown, where Unity
		/// reports many more languages.
		/// </summary>
		public static SystemLanguage systemLanguage => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
		{
			"de" => SystemLanguage.German, "en" => SystemLanguage.English, "ca" => SystemLanguage.Catalan,
			"eu" => SystemLanguage.Basque, "es" => SystemLanguage.Spanish, "fr" => SystemLanguage.French,
			"nl" => SystemLanguage.Dutch, "pl" => SystemLanguage.Polish, "pt" => SystemLanguage.Portuguese,
			"it" => SystemLanguage.Italian, _ => SystemLanguage.Unknown
		};

		internal static string persistentDir;

		// The folder holding the game's data: the one that holds Resources.
		public static string dataPath => Path.GetDirectoryName(Path.GetFullPath(Resources.RootPath).TrimEnd(Path.DirectorySeparatorChar));

		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

		public static string persistentDataPath
		{
			get
			{
				if (persistentDir == null)
				{
					var env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					persistentDir = !string.IsNullOrEmpty(env) ? env
						: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "BingoGame");
					Directory.CreateDirectory(persistentDir);
				}
				return persistentDir;
			}
		}

		public static string temporaryCachePath
		{
			get
			{
				var dir = Path.Combine(Path.GetTempPath(), "BingoGame");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			EngineLoop.Quit();
		}

		/// <summary>
		/// This opens nothing, unlike Unity, which hands the URL to the system; it only logs the
		/// URL and keeps it in lastOpenedURL.
		/// </summary>
		public static void OpenURL(string url)
		{
			lastOpenedURL = url;
			Debug.Log("Application.OpenURL: " + url);
		}

		internal static void RaiseLogMessage(string condition, LogType type, string stackTrace)
		{
			var handler = logMessageReceived;
			if (handler != null)
				handler(condition, stackTrace ?? StackTraceUtility.ExtractStackTrace(), type);
		}
	}
}

namespace UnityEngine
{
	public static class Handheld
	{
		public static void Vibrate() => Debug.Log("Handheld.Vibrate");
	}
}
