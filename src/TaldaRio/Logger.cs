/*
 * Once RegisterCallback subscribes to Unity's log event, each message is stored with its stack
 * trace, type and local time. Messages go into a queue capped at logLines, which drops the oldest
 * entries. The subscription is removed when the app quits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	// Log reporter: keeps the last log lines written through Unity's log while enabled.
	public class Logger : PersistentSingleton<Logger, ReuseGameObject>
	{
		public class LogItem
		{
			public string Message;
			public string StackTrace;
			public LogType Type;
			public DateTime Time;
		}

		public static bool IsEnabled = true;
		/// <summary>
		/// Shared by every instance; 0 keeps no lines at all.
		/// </summary>
		static int logLines = 100;

		readonly Queue<LogItem> items = new Queue<LogItem>();
		/// <summary>
		/// Guards against subscribing twice, which would store each message twice.
		/// </summary>
		bool registered;

		public static void SetLogLines(int lines)
		{
			logLines = Math.Max(0, lines);
		}

		public void RegisterCallback()
		{
			if (registered)
				return;
			Application.logMessageReceived += HandleLog;
			registered = true;
		}

		void HandleLog(string message, string stackTrace, LogType type)
		{
			if (!IsEnabled)
				return;
			lock (items)
			{
				items.Enqueue(new LogItem { Message = message, StackTrace = stackTrace, Type = type, Time = DateTime.Now });
				// With 100 lines, the 101st message pushes out the oldest; lowering the limit only
				// trims the queue on the next message.
				while (items.Count > logLines)
					items.Dequeue();
			}
		}

		/// <summary>
		/// Clearing the flag lets RegisterCallback subscribe again later.
		/// </summary>
		protected override void OnAppQuit()
		{
			Application.logMessageReceived -= HandleLog;
			registered = false;
		}
	}
}
