using TaldaRio;
using UnityEngine;

namespace Game.Tests.UI
{
	// The game started as the host starts it, up to its ready login scene, with widgets added to it in code.
	static class UiScene
	{
		public static GameRun Start()
		{
			var run = new GameRun().Start();
			// The run goes on until the login scene is ready and no travel is under way; ready is
			// false if that never happens.
			var ready = run.RunUntil(() => Node.CurrentScene is LoginScene login && login.IsSceneReady && !Traveler.IsTraveling);
			var scene = Node.CurrentScene;
			Xunit.Assert.True(ready, string.Format("the login scene did not get ready: {0} ready {1}, traveling {2}",
				scene == null ? "no scene" : scene.GetType().Name, scene != null && scene.IsSceneReady, Traveler.IsTraveling));
			return run;
		}

		// A sprite of that size at that position under the scene, drawn at that sorting order, with the widget on it.
		public static T AddWidget<T>(string name, Vector2 position, Vector2 size, int sortingOrder) where T : Component
		{
			var go = new GameObject(name);
			// With false, the transform keeps its local values, so the position set next is
			// relative to the scene.
			go.transform.SetParent(Node.CurrentScene.transform, false);
			go.transform.localPosition = position;
			go.transform.viewSize = size;
			go.AddComponent<tk2dSprite>();
			// The sprite is added first because this Renderer comes with it.
			go.GetComponent<Renderer>().sortingOrder = sortingOrder;
			return go.AddComponent<T>();
		}

		// A touch (down, then up) at a world point, through UnityEngine.Input.
		public static void Touch(Vector2 world)
		{
			// Only x and y of the screen point are kept.
			Vector2 screen = Camera.main.WorldToScreenPoint(world);
			Input.SimulateTouch(screen, TouchPhase.Began);
			Input.SimulateTouch(screen, TouchPhase.Ended);
			Program.Run(0.2f);
		}
	}
}
