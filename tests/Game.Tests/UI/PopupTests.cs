using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.UI
{
	// A popup the game ships (Prefabs/Popups/PopupLoading), opened and closed through the scene (Node.OpenPopup / ClosePopup).
	public class PopupTests
	{
		[Fact]
		public void OpenPopupTakesTheInputUntilItIsClosedAndDestroyed()
		{
			using var run = UiScene.Start();
			var scene = Node.CurrentScene;
			var sceneButton = UiScene.AddWidget<Button>("SceneButton", new Vector2(0, 0), new Vector2(200, 100), 50);
			int sceneTouched = 0, popupTouched = 0, introFinished = 0, preDestroyed = 0;
			sceneButton.OnTouched += b => sceneTouched++;
			PopupLoading popup = null;

			scene.OpenPopup<PopupLoading>(p =>
			{
				popup = p;
				p.OnIntroFinished += x => introFinished++;
			}, p => preDestroyed++);
			Assert.True(scene.IsPopupOpen<PopupLoading>());
			Assert.True(run.RunUntil(() => introFinished == 1, 5f));
			Assert.Equal(Vector3.one, popup.transform.localScale);

			// The popup's own button over the scene's takes the touch; the scene's button under it gets nothing.
			var popupButton = UiScene.AddWidget<Button>("PopupButton", new Vector2(0, 0), new Vector2(200, 100), 2000, popup);
			popupButton.OnTouched += b => popupTouched++;
			Program.Click("PopupLoading/PopupButton");
			popupButton.gameObject.SetActive(false);
			UiScene.Touch(Vector2.zero);
			Assert.Equal((1, 0), (popupTouched, sceneTouched));

			scene.ClosePopup<PopupLoading>();
			Assert.False(scene.IsPopupOpen<PopupLoading>());
			Assert.True(run.RunUntil(() => popup == null, 5f));
			Assert.Equal(1, preDestroyed);

			UiScene.Touch(Vector2.zero);
			Assert.Equal(1, sceneTouched);
		}
	}
}
