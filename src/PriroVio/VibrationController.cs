using UnityEngine;

namespace PriroVio
{
	// Device vibration. The desktop player has no vibrator: the pattern is kept and logged.
	public class VibrationController : MonoBehaviour
	{
		public long[] LastPattern { get; private set; }

		// pattern: alternating off/on durations in ms; repeat: index to repeat from, -1 for once.
		public void Vibrate(long[] pattern, int repeat)
		{
			LastPattern = pattern;
			long total = 0;
			for (int i = 1; i < pattern.Length; i += 2)
				total += pattern[i];
			Debug.Log(string.Format("Vibrate {0} ms (repeat {1})", total, repeat));
		}
	}
}
