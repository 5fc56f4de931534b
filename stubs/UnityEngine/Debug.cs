// Stand-in for UnityEngine (Unity engine, run headless): Debug logging to the console and StackTraceUtility.
using System;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Settable here and taken from the entry assembly's JIT optimizer setting, whereas Unity's
		/// Debug.isDebugBuild is read-only.
		/// </summary>
		public static bool isDebugBuild { get; set; } = IsDebugAssembly(Assembly.GetEntryAssembly());

		static bool IsDebugAssembly(Assembly a)
		{
			var d = a?.GetCustomAttribute<DebuggableAttribute>();
			return d != null && d.IsJITOptimizerDisabled;
		}

		public static void Log(object message) => Write(LogType.Log, message);
		public static void Log(object message, Object context) => Write(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogError(object message, Object context) => Write(LogType.Error, message);
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception) => Write(LogType.Exception, exception?.GetType().FullName + ": " + exception?.Message, exception?.StackTrace ?? "");
		public static void LogException(Exception exception, Object context) => LogException(exception);

		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }

		static void Write(LogType type, object message, string stackTrace = null)
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : "[" + type + "] ";
			lock (typeof(Debug))
			{
				Console.WriteLine(prefix + text);
				if (stackTrace != null)
					Console.WriteLine(stackTrace);
			}
			Application.RaiseLogMessage(text, type, stackTrace);
		}
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() => new StackTrace(1, true).ToString();
	}
}
