using UnityEngine;
using System;

namespace TaldaRio
{
	/// <summary>
	/// Button scroll bar. A button that will not throw an OnTouchBegan event until a given elapsed has passed on touch.
	/// </summary>
	public class ButtonScrollBar : Button
	{
		/// <summary>
		/// The time in seconds that needs to elapse to select the button
		/// </summary>
		private static readonly float				ELAPSED_TO_SELECT = 0.05f;
		/// <summary>
		/// The max distance needed to be accepted as moved, defaulted to screen's width 1%
		/// </summary>
		private static readonly float				MAX_DISTANCE_TO_MOVED = Screen.width / 100;

  		/// <summary>
		/// The timer of elapsed time pressed
		/// </summary>
		protected float	timePressed;

		/// <summary>
		/// Flag to control if a touch started on this instance of ButtonScrollbar
		/// </summary>
		protected bool touchBegan;

		/// <summary>
		/// Position of the input when touch began
		/// </summary>
		protected UI.UITypes.InputData touchPosBegan;
		
		protected override void OnAwake()
		{
			base.OnAwake();
			touchBegan = false;
			timePressed = 0f;
			GameController.RegisterUpdateCallback(this);
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			if(Input.touchCount > 0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Moved )
				{
					UI.UITypes.InputData input = WidgetContainer.GenerateInputData();
					ScrollTouchMoved(input);
				}
			}
			if(touchBegan && !Selected)
			{
				timePressed += Time.deltaTime;
				if(timePressed >= ELAPSED_TO_SELECT)
				{
					OnContinuedTouch();
				}
			}
		}

		public override void OnTouchBegan(UI.UITypes.InputData input)
		{
			if(!IsTouched() && !Disabled)
			{
				timePressed = 0f;
				touchBegan = true;
				touchPosBegan = input;
			}
		}

		protected virtual void OnContinuedTouch()
		{
			base.OnTouchBegan(touchPosBegan);
		}

		protected void ScrollTouchMoved(UI.UITypes.InputData input)
		{
			if(HasMoved(input.TouchPos) && IsTouched())
			{
				OnTouchMoved(input);
			}
		}
		
		public override void OnTouchMoved(UI.UITypes.InputData input)
		{
			base.OnTouchMoved(input);
			touchBegan = false;
			timePressed = 0f;
		}
		
		public override void OnTouchEnded(UI.UITypes.InputData input)
		{
			if(IsTouched() && !Disabled)
			{
				base.OnTouchEnded(input);
				touchBegan = false;
				timePressed = 0f;
				if ( BlockInput )
				{
					GameController.GetCurrentScene().BlockInput(1f);
				}
			}
		}

		protected virtual bool IsTouched()
		{
			return touchBegan || Selected; 
		}

		protected virtual bool HasMoved(Vector2 newPos)
		{
			return ( touchPosBegan != null && 
				( !ContainsPoint(newPos) ||
				Math.Abs((Vector2.Distance(newPos, touchPosBegan.TouchPos))) > MAX_DISTANCE_TO_MOVED ));
		}
}
}
