using System;
using System.Collections;
using UnityEngine;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Extensions
{
	// Delayed calls and small coroutines run on a MonoBehaviour.
	public static class CoroutineExt
	{
		public static Coroutine WaitForSecondAndExec(this MonoBehaviour mb, float delay, Action<object[]> action, params object[] args)
		{
			return mb.StartCoroutine(DelaySeconds(delay, () => action(args)));
		}

		public static Coroutine WaitForSecondsAndExec(this MonoBehaviour mb, float delay, Action action)
		{
			return mb.StartCoroutine(DelaySeconds(delay, action));
		}

		public static Coroutine WaitForFramesAndExec(this MonoBehaviour mb, int frames, Action action)
		{
			return mb.StartCoroutine(DelayFrames(frames, action));
		}

		// Waits for the clip's length less offset (seconds before its end), then runs the action.
		public static IEnumerator WaitForAudioAndExec(this MonoBehaviour mb, AudioClip clip, Action action, float offset = 0f)
		{
			float wait = clip != null ? clip.length - offset : 0f;
			if (wait > 0f)
				yield return new WaitForSeconds(wait);
			action();
		}

		// Runs the routines one after the other (null ones skipped).
		public static IEnumerator Chain(this MonoBehaviour mb, params IEnumerator[] routines)
		{
			foreach (var routine in routines)
				if (routine != null)
					yield return mb.StartCoroutine(routine);
		}

		public static IEnumerator WaitForSeconds(this float seconds)
		{
			yield return new WaitForSeconds(seconds);
		}

		// A routine that runs the action once.
		public static IEnumerator Do(this Action action)
		{
			action();
			yield break;
		}

		public static void RegisterUpdateCallback(this IUpdateHandler handler, bool late = false)
		{
			GameController.RegisterUpdateCallback(handler, late);
		}

		public static void UnregisterUpdateCallback(this IUpdateHandler handler)
		{
			GameController.UnregisterUpdateCallback(handler);
		}

		static IEnumerator DelaySeconds(float delay, Action action)
		{
			yield return new WaitForSeconds(delay);
			action();
		}

		static IEnumerator DelayFrames(int frames, Action action)
		{
			for (int i = 0; i < frames; i++)
				yield return null;
			action();
		}
	}
}
