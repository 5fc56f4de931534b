/*
 * Spins a wheel by rotating its body child around the local forward axis each frame, either at a
 * constant velocity or through an acceleration, hold and deceleration sequence that eases the
 * wheel onto a chosen slice. After each rotation step, the slice whose up direction is closest in
 * angle to the wheel's up is marked as current. Spin sets up the acceleration and calls Play,
 * StopAt switches to deceleration, and reaching the target angle calls Stop, which selects the
 * current slice, turns collisions off and raises the end events. Frame updates only happen after
 * OnAwake registers with GameController in play mode, and only while playing and not paused.
 */
using TaldaRio.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Because this runs in edit mode too, OnAwake builds the slice list and registers for updates
	/// only when Application.isPlaying.
	/// </summary>
	[ExecuteInEditMode]
	public class Roulette : Node
    {
		public bool CWRotation = true;
		public int Slices = 12;
		public float DefaultVelocity = 140;
		public bool PlayOnAwake;
		public int MaxSlowDownTurns = 6;
		public float FlipperDrag = -200;
		public float FlipperFriction = 0.99f;
		public float FlipperOffset = 0;
		public float FlipperLimit = 60;
		public float MaxVelocity = 140f;
		public float MinVelocity = 10f;
		public float Velocity;

		public List<RouletteSlice> SliceList { get; private set; }
		public bool Playing { get; private set; }
		public bool IsPaused { get; private set; }
		/// <summary>
		/// Spin peaks at MaxVelocity times remappedPower, so this is true only for spins whose
		/// remapped power is above 3.
		/// </summary>
		public bool IsHighPowerSpin { get { return (Velocity > MaxVelocity * 3); } }
		public GameObject RouletteBody { get; private set; }
		public RouletteSlice CurrentSlice { get; private set; }
		public RouletteFlipper Flipper { get; private set; }
		public bool IsConsVelocity { get; private set; }

		public delegate void OnSliceSelectedDelegate(RouletteSlice slice);
		public event OnSliceSelectedDelegate OnSliceSelected;

		public delegate void EndedSpinning();
		public event EndedSpinning OnEndedSpinning;

		public delegate void OnSpinMaxDelegate();
		public event OnSpinMaxDelegate OnSpinMax;

		public delegate void OnSpinedDelegate();
		public event OnSpinedDelegate OnSpined;

        public bool IsShowingPositions { get; private set; }

		protected override void OnAwake()
		{
			base.OnAwake();
			this.RouletteBody = GetChildGameObject("RouletteBody");
			this.Flipper = GetChildWidget<RouletteFlipper>("RouletteFlipper");
			// For example, 12 slices gives 30 degrees per slice.
			this.degreesPerSlice = 360f / Slices;

			if (Application.isPlaying)
			{
				this.SliceList = GetAllChildrenWidgetRecursive<RouletteSlice>(this.RouletteBody);
				// Indexes SliceList by Slices, so at least that many RouletteSlice children must
				// exist under the body; each slice is given its index.
				for (int i = 0; i < Slices; i++)
				{
					this.SliceList[i].Init(this, i);
				}
			}
			if (this.Flipper != null)
			{
				this.Flipper.Init(this);
			}

			if (Application.isPlaying)
			{
				GameController.RegisterUpdateCallback(this);
				// Picks an initial current slice before any rotation happens.
				UpdateCurrentSlice();
				if (this.PlayOnAwake)
				{
					this.SetVelocity(this.DefaultVelocity);
					this.Play();
				}
			}
		}

		public void UpdateFlipperOffset()
		{
			if (this.FlipperOffset != this.oldFlipperOffset)
			{
				this.oldFlipperOffset = this.FlipperOffset;
				// Puts the flipper above the body: half the body's height plus half the flipper's
				// height plus FlipperOffset; since oldFlipperOffset starts at 0, an offset of 0
				// never triggers this placement.
				this.Flipper.transform.localPosition = new Vector3(0, this.RouletteBody.GetMaxBounds().extents.y + this.Flipper.GetBounds().size.y * 0.5f + this.FlipperOffset, 0);
			}
		}

		protected virtual void NotifySliceCreated(RouletteSlice slice)
		{
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			if (this.Playing && !this.IsPaused && Application.isPlaying)
			{
				if (this.FlipperOffset != this.oldFlipperOffset)
				{
					UpdateFlipperOffset();
				}
				// Clearing the guard lets UpdateCurrentSlice run once this frame; the end of
				// deceleration calls it before Stop, so the later call in the same frame is
				// skipped.
				this.updatingSlice = false;
				this.UpdateRotation();
				this.UpdateCurrentSlice();
			}
		}

		private float oldFlipperOffset;
		private float degreesPerSlice;

		private void UpdateRotation()
		{
			if (this.RouletteBody)
			{
				// Constant-velocity mode and the Stable state both rotate at a fixed Velocity, and
				// Stable lasts until StopAt switches to Deceleration.
				if (this.IsConsVelocity || this.state == AnimationState.Stable)
				{
					this.RotateBody(this.Velocity * Time.deltaTime);
				}
				else if (this.state != AnimationState.Stable)
				{
					if (this.state == AnimationState.Acceleration)
					{
						if (this.Velocity >= this.maxVelocity)
						{
							this.Velocity = this.maxVelocity;
							this.state = AnimationState.Stable;

							if (this.OnSpinMax != null)
							{
								this.OnSpinMax();
							}
						}
						else
						{
							// Normalised real time since Spin over animaTime drives a quintic
							// ease-out from 0 to the peak; once Velocity reaches the peak, the
							// branch above switches to Stable and raises OnSpinMax.
							var time = Mathf.Clamp01((Time.realtimeSinceStartup - this.animStartTime) / this.animaTime);
							this.Velocity = Mathf.Lerp(0, this.maxVelocity, Tweener.EaseOut(Tweener.EasingFunction.Quint, time));
							this.RotateBody(this.Velocity * Time.deltaTime);
						}
					}

					if (this.state == AnimationState.Deceleration)
					{
						// Runs only on the first deceleration frame, taking the current speed as
						// the starting speed. Example: slice angle -90 wraps to 270, 3 turns gives
						// 1350, and with 30-degree slices up to 6 degrees of jitter are added in
						// the turning direction.
						if (this.stopping)
						{
							this.stopping = false;
							this.maxVelocity = this.Velocity;
							var sliceAngle = this.GetSliceAngle(this.targetSliceId);
							if (sliceAngle < 0)
							{
								sliceAngle += 360;
							}
							var numTurns = Mathf.RoundToInt(this.remappedPower.Remap(1, 6, 1, this.MaxSlowDownTurns));
							this.targetAngles = (numTurns > 0 ? numTurns * 360 : 0) + sliceAngle;

							var deviation = (this.degreesPerSlice) * 0.2f;
							this.targetAngles += UnityEngine.Random.Range(this.CWRotation ? 0 : -deviation , this.CWRotation ? deviation :  0);

							this.accumAngles = 0;
						}
						// Progress through the target distance eases Velocity from the starting
						// speed down to MinVelocity with a cubic ease-in.
						var amount = this.accumAngles / this.targetAngles;
						this.Velocity = Mathf.Lerp(this.maxVelocity, this.MinVelocity, Tweener.EaseIn(Tweener.EasingFunction.Cubic, amount));
						var rotation = this.Velocity * Time.deltaTime;
						this.accumAngles += rotation;
						// The step that would reach or pass the target is not applied, so the
						// wheel stops just before the computed angle.
						if (this.targetAngles <= 0 || this.accumAngles >= this.targetAngles)
						{
							UpdateCurrentSlice();
							this.Stop();
						}
						else
						{
							this.RotateBody(rotation);
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears every slice's current flag, then keeps the slice with the smallest absolute
		/// angle, using -1 as a "none yet" marker and skipping comparisons once an exact 0 is
		/// found.
		/// </summary>
		private void UpdateCurrentSlice()
		{
			if (!this.updatingSlice)
			{
				this.updatingSlice = true;
				if (SliceList.Count > 0)
				{
					float minAngle = -1;
					for (int i = 0; i < SliceList.Count; i++)
					{
						SliceList[i].SetCurrent(false);


						if (minAngle != 0)
						{
							var angle = Mathf.Abs(GetSliceAngle(i));
							if (minAngle == -1 || angle < minAngle)
							{
								minAngle = angle;
								CurrentSlice = SliceList[i];
							}
						}
					}
					if (this.CurrentSlice != null)
					{
						this.CurrentSlice.SetCurrent(true);
					}
				}
			}
		}

		public float SignedAngle(Vector3 a, Vector3 b)
		{
			// Unsigned angle signed by the z of the cross product: positive when b lies
			// counterclockwise from a in the XY plane.
			return Vector3.Angle(a, b) * Mathf.Sign(Vector3.Cross(a, b).z);
		}

		public float GetSliceAngle(int sliceId)
		{
			if (sliceId >= 0 && sliceId < this.SliceList.Count)
			{
				// Compares the wheel's up with the slice's up in the wheel's local space, with the
				// sign flipped for counterclockwise wheels; out-of-range ids return 0.
				return (this.CWRotation ? 1 : -1) * transform.InverseTransformDirection(transform.up).AngleSigned(transform.InverseTransformDirection(SliceList[sliceId].transform.up));
			}
			return 0;
		}

		private void RotateBody(float rotation)
		{
			if (this.RouletteBody != null)
			{
				// Clockwise wheels turn by negative degrees around forward.
				this.RouletteBody.transform.Rotate(Vector3.forward, (this.CWRotation ? -1 : 1) * rotation, Space.Self);
			}
		}

		private enum AnimationState
		{
			Acceleration,
			Stable,
			Deceleration
		}

		private float maxVelocity;
		private float spinPower;
		private float remappedPower;
		private float animStartTime;
		private float animaTime;
		private int targetSliceId;
		private float targetAngles;
		private float accumAngles;

		private bool stopping;
		private bool updatingSlice;
		private AnimationState state;

		public void SetVelocity(float velocity)
		{
			this.Velocity = velocity;
			// Constant-velocity mode takes priority over the animation states until Spin or StopAt
			// clears it.
			this.IsConsVelocity = true;
		}

		public virtual void Play()
		{
			// Acts only when not already playing, so a Spin during a spin only resets its
			// parameters and raises no OnSpined.
			if (!this.Playing)
			{
				this.Playing = true;
				this.IsPaused = false;
				this.enabled = true;
				for (int i = 0; i < SliceList.Count; i++)
				{
					SliceList[i].ResetSlice();
					SliceList[i].SetKnobCollision(true);
				}
				if (this.Flipper != null)
				{
					this.Flipper.SetCollisions(true);
				}
				if (OnSpined != null)
				{
					OnSpined();
				}
			}
		}

		public virtual void Stop()
		{
			if (this.Playing)
			{
				this.Playing = false;
				this.IsPaused = false;
				if (this.CurrentSlice != null)
				{
					// The slice is marked selected before the events fire, so handlers see the
					// final state.
					this.CurrentSlice.SetSelected();
				}

				for (int i = 0; i < SliceList.Count; i++)
				{
					SliceList[i].SetKnobCollision(false);
				}

				if (this.Flipper != null)
				{
					this.Flipper.SetCollisions(false);
				}

				if (OnSliceSelected != null)
				{
					OnSliceSelected(CurrentSlice);
				}
				if (OnEndedSpinning != null)
				{
					OnEndedSpinning();
				}
			}
		}

		public void Pause()
		{
			if (this.Playing)
			{
				this.IsPaused = true;
			}
		}

		public void Resume()
		{
			if (this.Playing)
			{
				this.IsPaused = false;
			}
		}

		public void SetCollision(bool enable)
		{
			if (Flipper != null)
			{
				Flipper.SetCollisions(enable);
			}
		}

		public void SnapTo(int sliceId)
		{
			var ang = GetSliceAngle(sliceId);
			// Turning by the negative slice angle lines that slice up with the wheel's up; the
			// guard is then cleared so the current slice is recomputed.
			if (RouletteBody != null)
				RotateBody(-ang);
			this.updatingSlice = false;
			UpdateCurrentSlice();
		}

		public void SnapToCurrent()
		{
			if (CurrentSlice != null)
				SnapTo(CurrentSlice.SliceId);
		}

		public void SpinRandom(int min = 1, int max = 10)
		{
			// The integer Range excludes max, so the default power is 1 to 9.
			this.Spin(UnityEngine.Random.Range(min, max), UnityEngine.Random.Range(1.5f, 3f));
		}

		public void Spin(int power, float accTime = 2)
		{
			// A power of 0 or less is ignored.
			if (power > 0)
			{
				this.spinPower = power;
				this.remappedPower = spinPower.Remap(1, 10, 1, 6);
				this.IsConsVelocity = false;
				this.stopping = false;
				this.state = AnimationState.Acceleration;
				this.maxVelocity = this.MaxVelocity * this.remappedPower;
				this.Velocity = 0;
				this.animaTime = accTime;
				this.animStartTime = Time.realtimeSinceStartup;
				this.Play();
			}
		}

		public void StopAt(int sliceId)
		{
			// Ignored for invalid ids or when already decelerating; the stopping flag makes the
			// next frame compute the target distance.
			if (sliceId >= 0 && sliceId < this.SliceList.Count)
			{
				if (this.state == AnimationState.Stable || 
				    this.state == AnimationState.Acceleration || 
				    this.IsConsVelocity)
				{
					this.targetSliceId = sliceId;
					this.stopping = true;
					this.IsConsVelocity = false;
					this.state = AnimationState.Deceleration;
				}
			}
		}

		public void StopAtRandom()
		{
			if (SliceList.Count > 0)
			{
				StopAt(SliceList.PickRandom().SliceId);
			}
		}

        public void ShowPositions()
        {
            IsShowingPositions = true;
            UpdatePositions();
        }

        public void HidePositions()
        {
            IsShowingPositions = false;
            UpdatePositions();
        }

        public void TogglePositions()
        {
            IsShowingPositions = !IsShowingPositions;
            UpdatePositions();
        }

        private void UpdatePositions()
        {
            for(int i=0;i < SliceList.Count; i++)
            {
                RouletteSlice slice = SliceList[i];
                // The Unity null check skips destroyed slices.
                if (slice)
                    slice.ShowPosition(IsShowingPositions);
            }
        }
	}
}
