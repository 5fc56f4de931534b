/*
 * When the notify triggers, plays the chosen clip, or the Animation's default clip when ClipName
 * is empty; StopAnim stops it. Both look up the Animation again on each call.
 */
using UnityEngine;

namespace TaldaRio
{
	/// <summary>Plays a clip of an Animation (this object's when none is set).</summary>
	public class AnimNotifyPlayAnim : AnimNotify
	{
		public Animation Animation;
		public string ClipName;

		private Animation GetAnimation()
		{
			return Animation != null ? Animation : GetComponent<Animation>();
		}

		protected override void OnTiggerNotify()
		{
			var anim = GetAnimation();
			if (anim == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(ClipName))
			{
				anim.Play();
			}
			else
			{
				anim.Play(ClipName);
			}
		}

		public void StopAnim()
		{
			var anim = GetAnimation();
			if (anim != null)
			{
				anim.Stop();
			}
		}
	}
}
