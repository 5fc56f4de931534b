using System;
using UnityEngine;
using static TaldaRio.UI.UITypes;

/* Spinner
 * - Spins at Time * Axis * (Angle/TimeStep) per seconds deltatimes
 * - Implements Play and Stop
 * */
namespace TaldaRio
{
	public class Spinner : MonoBehaviour, IUpdateHandler
	{
		// Spins with the speed given by StepAngle / TimeStep
		public float StepAngle = 30f;
		public float TimeStep = 0.1f;
		public Vector3 Axis = new Vector3(0f,0f,1f);
		// Convenient values to not always call Play()
		public bool StartWithRandomAngle = false;
		public bool PlayOnAwake = true;

		// Returns true while the spinner is spinning
		public bool IsPlaying { get; private set; }

		// MonoBehaviour callbacks
		private void Awake()
		{
			// Just some convenient values
			if (StartWithRandomAngle)
				transform.Rotate(Axis,UnityEngine.Random.Range(0f,360f),Space.Self);
			if (PlayOnAwake)
				Play();
		}

		private void OnDestroy()
		{
			GameController.UnregisterUpdateCallback(this);
		}

		private float time = 0f;	// Used to count time since the last step

		public void HandleUpdate()
		{
			if (TimeStep <= 0f)		// Just spin every time
			{
				transform.Rotate(Axis,StepAngle*Time.deltaTime,Space.Self);
			}
			else
			{
				time += Time.deltaTime;
				if (time >= TimeStep)
				{
					transform.Rotate(Axis,StepAngle,Space.Self);
					time = 0f;	// Reset counter
				}
			}
		}

		public void HandleLateUpdate() { }

		// NOTE: Default update order
		public virtual int GetUpdateOrder()
		{
			return 0;
		}

		public virtual bool CanUpdate()
		{
			return isActiveAndEnabled && IsPlaying;
		}

		// Plays spinning animation
		public void Play()
		{
			IsPlaying = true;
			enabled = true;
			GameController.RegisterUpdateCallback(this, false);
		}
		// Stops spinning
		public void Stop()
		{
			IsPlaying = false;
			enabled = false;
			GameController.UnregisterUpdateCallback(this);
		}
	}
}
