/*
 * Animates a roulette flipper that is kicked when something enters its trigger and then swings out
 * to a limit and back to rest. Init links it to the Roulette, whose velocity, spin direction,
 * flipper limit and drag drive every step of the LateUpdate animation. Each hit also emits
 * particles on high-power spins and plays an impact sound, limited to one sound per
 * EffectsTimeThreshold seconds.
 */
using TaldaRio.Extensions;
using System;
using UnityEngine;

namespace TaldaRio
{
	public class RouletteFlipper : Node
	{
		public string ImpactSound = "roulette-flipper-impact";
		public bool ImpactSoundCommon = true;
		public float EffectsTimeThreshold = 0;
		public int MinBurst = 10, MaxBurst = 20;

		private Roulette roulette;
		private bool animate;

		private float velocity;
		private float prevRotation;

		private ParticleSystem impactFX;
		private AudioSource impactSource;

		protected override void OnAwake()
		{
			base.OnAwake();
			// Collisions start off, so triggers are ignored until enabled elsewhere. Init must run
			// before that, since the trigger handler reads the roulette.
			SetCollisions(false);

			this.impactSource = AudioManager.GetInstance().LoadSound(this.ImpactSound, this.ImpactSoundCommon, false);
			GameController.RegisterUpdateCallback(this, true);
		}

		protected override void OnDie()
		{
			base.OnDie();
			if (this.impactSource)
			{
				Utils.DestroyObj(this.impactSource, 0);
			}
		}

		public void Init(Roulette roulette)
		{
			this.roulette = roulette;
			this.impactFX = GetChildWidget<ParticleSystem>("FlipperFX");
			if (this.impactFX != null)
			{
				this.impactFX.Stop(true);
				this.impactFX.gameObject.SetSortingLayer(this.GetSortingLayer());
				this.impactFX.gameObject.SetSortingOrder(this.GetSortingOrder() + 1);
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			// The kick speed is three times the roulette's current velocity.
			if (HasCollisions())
			{
				this.velocity = this.roulette.Velocity * 3;
				this.animate = true;
				this.PlayFlipperFX();
			}
		}

		private float lastEffectsTime;

		protected override void OnLateUpdate()
		{
			base.OnLateUpdate();
			if (this.animate)
			{
				// The z angle before this frame's step is kept so the code can detect when the
				// step crosses the limit or wraps past 0/360.
				this.prevRotation = transform.localRotation.eulerAngles.z;
				transform.Rotate(Vector3.forward, (this.roulette.CWRotation ? 1 : -1) * this.velocity * Time.deltaTime, Space.Self);

				// Outward phase: when the angle crosses FlipperLimit (e.g. with a limit of 30,
				// prev 28 and now 31), it is clamped to 30. The velocity then becomes FlipperDrag,
				// and only a zero or negative drag hands control to the return branch.
				if(velocity > 0)
				{
					if((roulette.CWRotation && prevRotation.InRange(0, roulette.FlipperLimit) && transform.localRotation.eulerAngles.z >= roulette.FlipperLimit) ||
						(!roulette.CWRotation && prevRotation.InRange(360 - roulette.FlipperLimit, 360) && transform.localRotation.eulerAngles.z <= 360 - roulette.FlipperLimit))
					{
						transform.localRotation = Quaternion.Euler(0, 0, roulette.CWRotation ? roulette.FlipperLimit : (360 - roulette.FlipperLimit));
						velocity = roulette.FlipperDrag;
					}
				}
				else
				{
					// Return phase: the angle moving back past rest wraps around (e.g. from 2 to
					// 358 on the clockwise side). That wrap ends the animation and snaps the
					// flipper to 0 or 360.
					if((roulette.CWRotation && prevRotation.InRange(0, roulette.FlipperLimit) && transform.localRotation.eulerAngles.z.InRange(roulette.FlipperLimit, 360)) ||
						(!roulette.CWRotation && prevRotation.InRange(360 - roulette.FlipperLimit, 360) && transform.localRotation.eulerAngles.z.InRange(0, 360 - roulette.FlipperLimit)))
					{
						this.animate = false;
						transform.localRotation = Quaternion.Euler(0, 0, roulette.CWRotation ? 0 : 360);
						velocity = 0;
					}
				}
				if (this.impactFX != null)
				{
					// The particle effect's orientation is chosen by spin direction.
					this.impactFX.transform.localRotation = Quaternion.Euler(roulette.CWRotation ? 215 : 325, 90, 0);
				}
			}
			// Runs every frame, animating or not. Only the z angle is kept, taken from the world
			// rotation and written as local, and the position is pinned to InitialPosition.
			transform.localRotation = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z);
			transform.localPosition = InitialPosition;
		}

		private void PlayFlipperFX()
		{
			if (this.roulette.IsHighPowerSpin && this.impactFX != null)
			{
				// Random.Range with ints excludes its upper bound, so the +1 makes MaxBurst
				// reachable (10 to 20 inclusive with the defaults).
				this.impactFX.Emit(UnityEngine.Random.Range(this.MinBurst, this.MaxBurst + 1));
			}

			var currentTime = Time.time;
			// Throttles only the sound, not the particles. With a threshold of 0, any hit at a
			// later time than the previous one plays.
			if (currentTime - this.lastEffectsTime > this.EffectsTimeThreshold)
			{
				this.lastEffectsTime = currentTime;
				if (this.impactSource != null)
				{
					AudioManager.GetInstance().PlaySound(this.impactSource);
				}
			}
		}
	}
}
