// Stand-in for UnityEngine.CrashLog (Unity's old crash reporting service): logs its set-up; nothing is sent.
namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static void Init(string appId, string version, string userId)
		{
			Debug.Log("CrashReporting.Init app " + appId + " version " + version + " user " + userId);
		}
	}
}
