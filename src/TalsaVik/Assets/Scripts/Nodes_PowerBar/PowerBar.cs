/*
 * Runs a power meter in which a knob moves back and forth between a start and an end transform.
 * The first DoAction starts the knob; the next reads the knob's Percent, reports it through
 * OnPowerChoosen, stops the knob and disables the action button. When an "UnlockSpline" child
 * exists, the optional unlock button loops along the spline with a rocking rotation and grows in
 * from half scale; touching it calls UnlockSuperForce. Subclasses can replace the unlock
 * behaviour, the end transform, the action and the notification.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class PowerBar : Node
	{
        #region Fields

        protected Button        buttonUnlockSuperPower;
        protected Button        buttonAction;
        protected tk2dSprite    spriteKnob;
        
        /// <summary>
        /// Duration value handed to NodeActionMoveBetween for the knob's travel.
        /// </summary>
        public float            AnimationTime = 1;
        public bool             PlayOnAwake;

        /// <summary>
        /// The unlock button's current scale animation, kept so a newer one can stop it.
        /// </summary>
        protected NodeAction        powerButtonAction;
        /// <summary>
        /// Non-null exactly while the knob runs; DoAction uses it to choose between starting the
        /// knob and reading it.
        /// </summary>
        protected NodeActionMoveBetween knobAction;
        protected Transform             knobStart;
        protected Transform             knobEnd;

        #endregion Fields

        public delegate void OnPowerChoosenDelegate(float power);
        public event OnPowerChoosenDelegate OnPowerChoosen;

        protected override void OnAwake()
        {
            base.OnAwake();

            buttonUnlockSuperPower = GetChildButton("ButtonUnlockSuperPower").Map(button =>
                {
                    // Fires when a touch begins, not when it completes.
                    button.OnBeginTouch = (_) =>
                    {
                        UnlockSuperForce();
                    };

                    return button;
                });

            buttonAction = GetChildButton("ButtonAction").Map(button =>
                {
                    button.OnTouched = (_) =>
                    {
                        DoAction();
                    };

                    return button;
                });

            spriteKnob = GetChildSprite("SpriteKnob");
            knobStart = GetChildTransform("KnobStart");
            // The end marker is "KnobEndLow"; subclasses may supply another through GetKnobEnd.
            knobEnd = GetChildTransform("KnobEndLow");
            ResetKnob();
        }
        protected override void OnStart()
        {
            base.OnStart();
            // The knob is started in OnStart when PlayOnAwake is set, after OnAwake has found the
            // transforms.
            if (PlayOnAwake) Play();

            BSpline unlockerSpline = this.GetChildWidget<BSpline>("UnlockSpline");
            if (unlockerSpline && buttonUnlockSuperPower)
            {
                // Starts at -5 degrees so the ping-pong rotation to +5 swings evenly about zero.
                buttonUnlockSuperPower.transform.localRotation = Quaternion.Euler(0, 0, -5f);
                buttonUnlockSuperPower.RunAction(new NodeActionParallel(
                                                     new NodeActionFollowSpline(1f, unlockerSpline),
                                                     new NodeActionRotateToQuat(1f, Quaternion.Euler(0, 0, 5f), false).SetPingPong()
                                                 ).Repeat());

                // Hide the power button until it is unlocked

                buttonUnlockSuperPower.Disable();
                buttonUnlockSuperPower.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                buttonUnlockSuperPower.ScaleOnTouch = false;
                // The button, just set to half scale and disabled, is scaled to 0.5 and enabled
                // once that action finishes.
                ShowUnlockForceButton(true);
            }
        }

        protected virtual void UnlockSuperForce()
        {
            
        }

        public void ShowUnlockForceButton(bool show)
        {
            if (buttonUnlockSuperPower!=null)
            {
                if(powerButtonAction!=null)
                {
                    // Stops a pending scale so that a show and a hide do not run together.
                    buttonUnlockSuperPower.StopAction(powerButtonAction);
                }

                // Disabled during the animation; the finish callback enables it only when show is
                // true, so a hidden button stays disabled.
                buttonUnlockSuperPower.Disable();
                powerButtonAction = new NodeActionScaleTo(0.5f, (show) ? 0.5f : 0f).OnFinish(
                        (ac) =>
                        {
                            buttonUnlockSuperPower.Enable(show);
                        }
                    );
                buttonUnlockSuperPower.RunAction(powerButtonAction);
            }
        }

        public virtual void DoAction()
        {
            if (spriteKnob != null && knobStart != null && knobEnd != null)
			{
                if (knobAction != null)
                {
					// Percent is read while the knob is still moving, before Stop clears the
					// action.
					NotifyPowerChoosen(knobAction.Percent);
                    Stop();
					buttonAction.Map(b => b.Disable());
					// After a power is chosen, both the action button and the unlock button are
					// off.
					ShowUnlockForceButton(false);
				}
				else
				{
                    Play();
				}
			}
			else
			{
				Debug.LogWarning("Failed to find knob or start/end transforms.");
			}
        }

		protected virtual void NotifyPowerChoosen(float power)
		{
			if(OnPowerChoosen!=null)
			{
                OnPowerChoosen(power);
            }
		}
        
        protected void Play()
        {
            // Stopping first keeps a single knob action running.
            Stop();

            if (spriteKnob != null && knobStart != null && GetKnobEnd() != null)
            {
                // Repeat and SetPingPong make the knob travel from start to end and back
                // indefinitely.
                knobAction = new NodeActionMoveBetween(AnimationTime, knobStart, GetKnobEnd()).Repeat().SetPingPong() as NodeActionMoveBetween;
                RunAction(knobAction, spriteKnob.gameObject);
            }
            else
            {
                Debug.LogWarning("Failed to find knob or start/end transforms.");
            }
        }

        protected virtual Transform GetKnobEnd()
        {
            return knobEnd;
        }
        
		public void Stop()
        {
            if (knobAction != null)
            {
                StopAction(knobAction);
                // Clearing the reference makes the next DoAction start the knob again.
                knobAction = null;
            }
        }

		public void ResetKnob()
		{
            if (knobStart != null && spriteKnob != null)
			{
                // Uses world position, so the knob lands on the marker whatever its parent.
                spriteKnob.transform.position = knobStart.position;
            }
        }
    }
}
