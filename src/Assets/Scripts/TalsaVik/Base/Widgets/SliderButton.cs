using UnityEngine;
using static TaldaRio.UI.UITypes;

namespace TaldaRio
{
	public class SliderButton : Button
	{
		public Slider ParentSlider { get; private set; }

		private bool isSliding = false;

		protected override void OnAwake()
		{
			base.OnAwake();

			GameController.RegisterUpdateCallback(this, false);
		}

		public void Init(Slider slider)
		{
			ParentSlider = slider;
		}

		public override void OnTouchBegan(InputData input)
		{
			base.OnTouchBegan(input);
			// Keep checking if the button is "touched"
			enabled = true;

			isSliding = true;
			MoveEventInside = true;
			Selected = false;
		}

		public override void OnTouchMoved(InputData input)
		{
			base.OnTouchMoved(input);

			if (isSliding && ParentSlider != null)
			{
				ParentSlider.OnKnobMoved(input.TouchPos);
			}
		}

		public override void OnTouchEnded(InputData input)
		{
			base.OnTouchEnded(input);

			if (ParentSlider != null && isSliding)
			{
				OnSlidingEnded();
			}
		}

		// Below are the "helper" functions used to seed some sanity to the flow.
		private void OnSlidingEnded()
		{
			isSliding = false;
			enabled = false;	// Not generating any events anymore
			ParentSlider.OnKnobReleased();

			// Unselect and untouch
			UnTouch();
		}
	}
}
