using TaldaRio.Extensions;
using System;
using UnityEngine;
using static TaldaRio.UI.UITypes;

namespace TaldaRio
{
	public class Slider : Widget
	{
		#region custom shader variables
		private CustomShader customShader;
		private CustomShader.CustomParam alphaParam;
		#endregion

		// For outside listening
		public delegate void OnValueChangedDelegate(float oldValue, float newValue, float sanitizedValue);

		/* Public Params */
		public OnValueChangedDelegate OnValueChanged;
		// Which value we consider the inital value, in the range [0,Max) - for display purposes, not to SET at game start.
		public float DefaultValue = 0f;
		// Offsets the knob to not reach THE end. (So it's not visually accurate in that aspect)
		public float KnobOffset = 0f;
		// Steps to subdivide Slider's range, if <= 0 then do not snap
		public float Step = 0.1f;
		// Decimal digits to round slider's value
		public int Decimals = 0;
		// If true allows continuos movement
		public bool Continous = true;
		// When true the buttons around step the value by one unit rather than by Step
		public bool UnitIncrementButtons = true;
		// This is the max value, the value is calculated from the progress, which always ranges from [0,1]
		public float Max = 1f;

		/* Public Children */
		// Held in this slider class because it's too costly to call GetComponentInChildren every time
		public SliderButton ButtonKnob { get; private set; }
		public Button ButtonLeft { get; private set; }
		public Button ButtonRight { get; private set; }
		public tk2dTextMesh LabelValue { get; private set; }

		/* Public Fields */
		// Returns whether or not the knob is being moved
		public bool IsSliding { get; private set; }
		// Current progress, [0,1]
		public float Progress {
			get { return prog; }
			set { prog = value; }
		}
		// Defines the continous progress to sanitized values
		public float SliderValue {
			get { return val; }
			set { val = value; }
		}

		/* Private Fields */
		private float prog = -1f;	// This is either [0,1], anything else is considered "not initi alized"
		private float val = -1f;	// Sliders always calculate their value (based on Max), they don't hold a value

		private Bounds knobBounds;

		protected override void OnAwake()
		{
			base.OnAwake();

			GameController.RegisterUpdateCallback(this, false);

			customShader = GetComponentInChildren<CustomShader>();
			alphaParam = customShader ? customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float,0.0f)) : null;

			if (!customShader)
			{
				Debug.Log("Slider needs a custom shader to be working, use the ProgressSpin shader.");
			}

			UseMaxBounds = false;
			PropagateTouchPassThrough = true;

			if (Step <= 0f)
				Step = 0.1f;

			ButtonKnob = this.GetChildWidget<SliderButton>("ButtonKnob").NullChain(b => { b.Init(this); return b; });
			if (ButtonKnob != null)
				knobBounds = ButtonKnob.GetBounds();

			ButtonLeft = GetChildButton("ButtonLeft").NullChain(b => { b.OnTouched = _ => OnLeftButtonClicked(); return b; });
			ButtonRight = GetChildButton("ButtonRight").NullChain(b => { b.OnTouched = _ => OnRightButtonClicked(); return b; });

			LabelValue = GetChildLabel("LabelValue");

			// Need to update progress, or sliders default won't be displayed
			if (SliderValue == -1f) // first time initializating
				SetValue(DefaultValue);
			else
				Resfresh();
		}

		protected override void OnStart()
		{
			base.OnStart();
		}

		public void Resfresh()
		{
			float currValue = SliderValue;
			SliderValue = -1f;
			Progress = -1f;
			SetValue(currValue);
		}

		// Wraps the progress calc in the value as required
		// NOTE: We always keep track of progress internally, rather than value, so "the value is always progress*max"
		public void SetValue(float value)
		{
			value = Mathf.Clamp(value, 0f, Max);
			if (value != SliderValue)
				SetProgress(value / Max);
		}

		// Takes a progress, [0f,1f] in which to move the slider
		public virtual void SetProgress(float progress)
		{
			enabled = true;

			progress = Mathf.Clamp01(progress);

			// Don't do unnecessary stuff
			if (progress != Progress)
			{
				// Update our value
				SliderValue = (float)System.Math.Round(Mathf.Lerp(0f, Max, progress), Decimals);

				// Notify callback
				if (OnValueChanged != null)
					OnValueChanged(Progress, progress, SliderValue);

				// Update progress
				Progress = progress;

				// Update label, if any
				if (LabelValue != null)
					LabelValue.text = SliderValue.ToString();
                
				// Update knob position if not being dragged
				if (!IsSliding && ButtonKnob != null)
					UpdateKnobPosition(Progress);
			}
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			if( alphaParam != null ){
				alphaParam.FloatVal = (float)Progress;
			}
			else
			{
				enabled = false;
			}
		}

		/* Helper Functions */
		private float SnapPosition(float PosX, Pair<float,float> range)
		{
			if (Continous)
				return PosX;

			var length = Mathf.Abs(range.Second - range.First) * Step;
			return range.First + (int)Math.Round((PosX - range.First) / length) * length;
		}

		private void ApplyFixedStep(bool left)
		{
			float amount = UnitIncrementButtons ? 1f / Max : Step;
			float newProgress = Progress + ((left ? -1 : 1) * amount);
			if (newProgress != Progress)
				SetProgress(newProgress);
		}

		private void OnLeftButtonClicked()
		{
			ApplyFixedStep(true);
		}

		private void OnRightButtonClicked()
		{
			ApplyFixedStep(false);
		}

		// NOTE: Returns a range in which, whe could say: "the slider can be moved" - every function that "calculates" the position given a progress should use this
		// function to know in what range the knob can actually be positioned in.
		public Pair<float,float> GetMovementRegion()
		{
			Bounds backgroundBounds = GetBounds();
			if (ButtonKnob == null)
				return new Pair<float, float>(backgroundBounds.min.x, backgroundBounds.max.x);
			else
				return new Pair<float,float>(
					backgroundBounds.min.x + (knobBounds.extents.x - KnobOffset),
					backgroundBounds.max.x - (knobBounds.extents.x - KnobOffset)
				);
		}

		public void OnKnobMoved(Vector2 point)
		{
			if (ButtonKnob == null)
				return;

			IsSliding = true;

			var region = GetMovementRegion();
			float posX = SnapPosition(Mathf.Clamp(point.x, region.First, region.Second), region);

			ButtonKnob.gameObject.transform.position = new Vector2(posX,gameObject.transform.position.y);
			float p = (posX - region.First) / Mathf.Abs(region.Second - region.First);
			SetProgress(p);
		}

		public void OnKnobReleased()
		{
			IsSliding = false;
		}

		private void UpdateKnobPosition(float alpha)
		{
			if (ButtonKnob == null)
				return;

			var region = GetMovementRegion();
			float posX = SnapPosition(Mathf.Lerp(region.First, region.Second, alpha),region);

			ButtonKnob.gameObject.transform.position = new Vector2(posX,ButtonKnob.gameObject.transform.position.y);
		}

		// Propagate the event further
		public override void OnTouchBegan(InputData input)
		{
			base.OnTouchBegan(input);

			var region = GetMovementRegion();
			if (input.TouchPos.x >= region.First && input.TouchPos.x <= region.Second)
				SetProgress((SnapPosition(input.TouchPos.x,region) - region.First) / Mathf.Abs(region.Second - region.First));
		}

		public override bool ContainsPoint(Vector2 point)
		{
			return ButtonKnob != null && base.ContainsPoint(point) && !ButtonKnob.ContainsPoint(point) && !IsSliding;
		}
	}
}
