/*
 * Animates a fill value stored in the `_Alpha` float parameter of a child CustomShader. It can
 * also set that shader's two colour parameters when the object wakes. OnAwake registers for update
 * callbacks and caches the shader parameters. OnStart then applies DefaultProgress, which either
 * writes the value at once or starts a timed animation after StartDelay seconds. While Playing,
 * OnUpdate eases the elapsed-time fraction into `_Alpha` each frame and stops the animation once
 * the eased value reaches 1.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class ProgressBar : Widget 
	{
		#region Properties
		public Color FillColor = new Color(0, 1, 0, 1);
		public Color BackColor = new Color(1, 0, 0, 1);	
		public float Duration = 1.0f;
		public int StartDelay = 1;
		public bool PlayOnStart = true;
		public float DefaultProgress = 0f;
		public float Progress { get; private set; }
		public bool Playing { get; private set; }

		/* animation function */
		public Tweener.EasingFunction EasingFunction = Tweener.EasingFunction.Cubic;
		/* preset for this bar */
		public bool UsePreset = false;
		#endregion
		private CustomShader customShader;
		/// <summary>
		/// Holds the Progress value from before the latest SetProgress call and serves as the lower
		/// clamp bound of the animation.
		/// </summary>
		private float initialProgress = 0.0f;
		private float startTime;
		private CustomShader.CustomParam alphaParam;
		/// <summary>
		/// These two parameters are assigned only when UsePreset is false; with a preset they stay
		/// null and SetFillColor and SetBackColor do nothing.
		/// </summary>
		private CustomShader.CustomParam fillColor;
		private CustomShader.CustomParam backColor;

		protected override void OnStart() {
			base.OnStart ();			
			SetProgress (DefaultProgress, PlayOnStart, StartDelay);
		}

		protected override void OnAwake ()
		{
			base.OnAwake ();

			GameController.RegisterUpdateCallback(this);

			//get the fill / background info
			customShader = GetComponentInChildren<CustomShader>();
			//prep alpha param; we dont need to do anything in here
			alphaParam = customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 0f));

            /* only set color param if no preset */
            if (!UsePreset)
            {
                //set fillcolor
                fillColor = customShader.SetParam(new CustomShader.CustomParam("_FirstColor", CustomShader.ParamType.Color, FillColor));
                backColor = customShader.SetParam(new CustomShader.CustomParam("_SecondColor", CustomShader.ParamType.Color, BackColor));
            }

			if (!customShader) {
				Debug.Log ("Controller requires a GameObject with a CustomShader");
			}
		}

		public void SetFillColor(Color color) {
			if (fillColor != null)
				fillColor.SetColorVal(color);
		}

		public void SetBackColor(Color color) {
			if (backColor != null)
				backColor.SetColorVal(color);
		}

		public void StartAnimation(int delay) {
			// Schedules the parameterless overload after delay seconds; meanwhile `_Alpha` is
			// reset to 0 straight away, so the bar shows empty during the wait.
			this.WaitForSecondAndExec (delay, StartAnimation);
			alphaParam = customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 0f));
		}

		public void StartAnimation(params object[] payload) {

			//ZOMG STOP HAMMERING BY ACCIDENT.. MAN
			if (Duration <= 0 || !customShader)
				return;

			Playing = true;
			// Re-enables the component, which StopAnimation turns off.
			enabled = true;
			startTime = Time.time;
		}

		public void StopAnimation(int delay) {
			this.WaitForSecondAndExec (delay, StopAnimation);
		}
		
		public void StopAnimation(params object[] payload) {
			Playing = false;
			enabled = false;
		}

		
		public virtual void SetProgress(float progress, bool start=false, int startDelay=0) {
			// The old Progress becomes the animation's starting bound before it is replaced.
			initialProgress = Progress;
			Progress = progress;

			// If start is false or Duration is zero or less, the value goes straight into `_Alpha`
			// with no animation.
			if (start && Duration > 0)
				StartAnimation (startDelay);
			else {
				alphaParam.FloatVal = Progress;
			}
		}

		protected virtual float UpdateAlpha() {
			// Elapsed time divided by Duration is clamped into [initialProgress, Progress] and
			// then eased. For example, with Duration 2, initialProgress 0.2 and Progress 0.8, one
			// second in gives 0.5, which is kept; at three seconds 1.5 is clamped to 0.8.
			return Tweener.EaseOut (EasingFunction, Mathf.Clamp ((Time.time - startTime) / Duration, initialProgress, Progress));
		}

		protected override void OnUpdate ()
		{
			base.OnUpdate ();
			
			if (!Playing)
				return;
						
			alphaParam.FloatVal = UpdateAlpha ();
			// The stop test compares the eased value, not the raw time fraction, against 1.
			if (alphaParam.FloatVal >= 1f) {
				StopAnimation();
			}
		}

	}
}
