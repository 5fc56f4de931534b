/*
 * On trigger, plays the ParticleSystem that is set, or the one on this object; StopParticles stops
 * the same one. Both look it up on each call and do nothing when there is none.
 */
using UnityEngine;

namespace TaldaRio
{
	/// <summary>Plays a particle system (this object's when none is set).</summary>
	public class AnimNotifyPlayParticles : AnimNotify
	{
		public ParticleSystem Particles;

		private ParticleSystem GetParticles()
		{
			return Particles != null ? Particles : GetComponent<ParticleSystem>();
		}

		protected override void OnTiggerNotify()
		{
			var particles = GetParticles();
			if (particles != null)
			{
				particles.Play();
			}
		}

		public void StopParticles()
		{
			var particles = GetParticles();
			if (particles != null)
			{
				particles.Stop();
			}
		}
	}
}
