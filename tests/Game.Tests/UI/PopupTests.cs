/*
 * Opens shipped popups on the login scene and checks that, while one is open, it keeps touches
 * from a scene button beneath it, and that closing it removes it. One test follows a loading popup
 * through its intro, close and destruction; the other answers a generic dialog through its cancel
 * button.
 */
using System.Collections.Generic;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.UI
{
	// Popups the game ships (Prefabs/Popups), opened and closed through the scene (Node.OpenPopup / ClosePopup / ShowDialog).
	public class PopupTests
	{
		[Fact]
		public void OpenPopupTakesTheInputUntilItIsClosedAndDestroyed()
		{
			using var run = UiScene.Start();
			var scene = Node.CurrentScene;
			var sceneButton = UiScene.AddWidget<Button>("SceneButton", Vector2.zero, new Vector2(200, 100), 50);
			int sceneTouched = 0, introFinished = 0, preDestroyed = 0;
			sceneButton.OnTouched += b => sceneTouched++;
			PopupLoading popup = null;

			scene.OpenPopup<PopupLoading>(p =>
			{
				popup = p;
				p.OnIntroFinished += x => introFinished++;
			}, p => preDestroyed++);
			Assert.True(scene.IsPopupOpen<PopupLoading>());
			Assert.True(run.RunUntil(() => introFinished == 1, 5f));
			// Once its intro is over, the popup stands at full scale.
			Assert.Equal(Vector3.one, popup.transform.localScale);

			UiScene.Touch(Vector2.zero);
			Assert.Equal(0, sceneTouched);

			scene.ClosePopup<PopupLoading>();
			Assert.False(scene.IsPopupOpen<PopupLoading>());
			// IsPopupOpen turns false at once, while the object itself is gone only some frames
			// later.
			Assert.True(run.RunUntil(() => popup == null, 5f));
			Assert.Equal(1, preDestroyed);

			UiScene.Touch(Vector2.zero);
			Assert.Equal(1, sceneTouched);
		}

		[Fact]
		public void DialogButtonOverASceneButtonAnswersAndClosesTheDialog()
		{
			using var run = UiScene.Start();
			var scene = Node.CurrentScene;
			// The 1280 by 720 button sits under the whole dialog, so any click that leaked through
			// would be counted.
			var sceneButton = UiScene.AddWidget<Button>("SceneButton", Vector2.zero, new Vector2(1280, 720), 50);
			int sceneTouched = 0;
			sceneButton.OnTouched += b => sceneTouched++;
			var results = new List<PopupGeneric.ResultCode>();

			scene.ShowDialog("Title", "Message", r => results.Add(r), locale: false);
			Assert.True(run.RunUntil(() => scene.FindPopup<PopupGeneric>() != null, 5f));
			// A second of frames lets the dialog finish opening before its button is clicked.
			Program.Run(1f);
			Program.Click("PopupGeneric/ButtonCancel");

			Assert.Equal(new[] { PopupGeneric.ResultCode.Cancel }, results);
			Assert.Equal(0, sceneTouched);
			Assert.False(scene.IsPopupOpen<PopupGeneric>());
			Assert.True(run.RunUntil(() => Object.FindObjectOfType<PopupGeneric>() == null, 5f));
		}
	}
}
