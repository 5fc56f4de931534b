// Stand-in for the Flurry analytics SDK: calls are accepted and logged, nothing is sent.
using UnityEngine;

namespace Flurry
{
	public static class FlurryAgent
	{
		public static void InitFlurry(string apiKey)
		{
			Debug.Log("Flurry: session started for key " + apiKey + " (nothing sent)");
		}
	}
}
