using System;
using System.Collections.Generic;

namespace TaldaRio
{
	// The matches endpoint of the web API: games played with friends.
	public static class MatchApiRequests
	{
		public static void GetListOfMatches(Action<string> onSuccess, Action<string> onError, int start, int max)
		{
			PersistentSingleton<RESTClient, ReuseGameObject>.Instance.Get("/matches",
				new Dictionary<string, string> { { "start", start.ToString() }, { "max", max.ToString() } }, onSuccess, onError);
		}
	}
}
