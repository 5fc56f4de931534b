/*
 * Starts the given delegate on a new normal-priority thread and returns without waiting for it to
 * finish.
 */
using System;
using System.Threading;

namespace TaldaRio.Helpers.CrossPlatform
{
	public static class TaskHelpers
	{
		public static void RunAsync (Action a)
		{
			var thread = new Thread (RunAction);
			thread.Priority = ThreadPriority.Normal;
			thread.Start (a);
		}

		/// <summary>
		/// Thread start target that casts the passed object back to the Action given to RunAsync.
		/// </summary>
		private static void RunAction (object action)
		{
			((Action)action)();
		}
	}
}
