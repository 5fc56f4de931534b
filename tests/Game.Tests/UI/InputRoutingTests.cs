using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.UI
{
	// Touches go through UnityEngine.Input (the host's Click) and the scene's own routing
	// (WidgetContainer.GenerateInputData / HandleInput, Widget.HandleInput, Button.OnTouched).
	public class InputRoutingTests
	{
		[Fact]
		public void TouchReachesTheTopMostButtonAndNotTheOneUnderIt()
		{
			using var run = UiScene.Start();
			var under = UiScene.AddWidget<Button>("UnderButton", new Vector2(400, 250), new Vector2(200, 100), 500);
			// The smaller button, with order 501, lies over the larger one at the same centre.
			var over = UiScene.AddWidget<Button>("OverButton", new Vector2(400, 250), new Vector2(100, 50), 501);
			int underTouched = 0, overTouched = 0;
			under.OnTouched += b => underTouched++;
			over.OnTouched += b => overTouched++;

			// The click aims at OverButton, a spot inside both buttons.
			Program.Click("LoginScene/OverButton");
			Assert.Equal((1, 0), (overTouched, underTouched));

			// Where only the lower button lies, it takes the touch.
			UiScene.Touch(new Vector2(480, 280));
			Assert.Equal((1, 1), (overTouched, underTouched));
		}

		[Fact]
		public void OnlyAWidgetThatBreaksTheInputChainStopsTheTouch()
		{
			using var run = UiScene.Start();
			var button = UiScene.AddWidget<Button>("Button", new Vector2(400, 250), new Vector2(200, 100), 500);
			// A plain widget handles the touch without breaking the chain: the button under it still gets it.
			UiScene.AddWidget<Widget>("Cover", new Vector2(400, 250), new Vector2(200, 100), 600);
			int touched = 0;
			button.OnTouched += b => touched++;

			// The click aims at the plain widget covering the button.
			Program.Click("LoginScene/Cover");
			Assert.Equal(1, touched);

			// A button over it breaks the chain.
			var top = UiScene.AddWidget<Button>("TopButton", new Vector2(400, 250), new Vector2(200, 100), 700);
			int topTouched = 0;
			top.OnTouched += b => topTouched++;
			// TopButton (700) takes the touch and stops it, so the button under it stays at one.
			Program.Click("LoginScene/Cover");
			Assert.Equal((1, 1), (topTouched, touched));
		}
	}
}
