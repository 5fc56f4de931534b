/*
 * Checks node actions as the game's frame loop advances them, with Program.Run moving time forward
 * and each test reading the node between runs. One test chains a move with a parallel scale and
 * fade; the other checks an elastic scale and that StopAllActions freezes a move without firing
 * its finish callback.
 */
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.UI
{
	// Node actions run by the scene's update (Scene.ActiveNodes, Node.UpdateActions), frame by frame.
	public class NodeActionTests
	{
		[Fact]
		public void SequenceReachesItsEndValuesOverFramesAndFinishesOnce()
		{
			using var run = UiScene.Start();
			var node = UiScene.AddWidget<Node>("Moving", new Vector2(0, 0), new Vector2(50, 50), 10);
			var sprite = node.GetComponent<tk2dSprite>();
			int finished = 0;
			node.RunAction(new NodeActionSequence(
				new NodeActionMoveTo(0.5f, new Vector2(100, 50)),
				new NodeActionParallel(new NodeActionScaleTo(0.3f, 2f), new NodeActionFadeOut(0.3f)))
				.OnFinish(a => finished++));

			// At 0.25 s of the 0.5 s move, x only has to lie between 20 and 80, and y stays half
			// of x because the path runs straight from (0,0) to (100,50).
			Program.Run(0.25f);
			var half = node.transform.localPosition;
			Assert.InRange(half.x, 20f, 80f);
			Assert.Equal(0.5f * half.x, half.y, 3);
			Assert.Equal(0, finished);

			// One more second covers the rest of the move and the 0.3 s parallel step, so every
			// end value is exact.
			Program.Run(1f);
			Assert.Equal(new Vector3(100, 50, 0), node.transform.localPosition);
			Assert.Equal(new Vector3(2, 2, 1), node.transform.localScale);
			Assert.Equal(0f, sprite.color.a);
			Assert.Equal(1, finished);
			Assert.DoesNotContain(node, Node.CurrentScene.ActiveNodes);
		}

		[Fact]
		public void ElasticScaleOvershootsThenSettlesAndAStoppedActionNeverFinishes()
		{
			using var run = UiScene.Start();
			var node = UiScene.AddWidget<Node>("Elastic", new Vector2(0, 0), new Vector2(50, 50), 10);
			node.transform.localScale = Vector3.zero;
			var max = 0f;
			node.RunAction(new NodeActionScaleTo(0.8f, 1f) { Interpolator = new Interpolator.ElasticOut(0.6f) });
			// Keeps the peak scale while waiting for the action to end.
			run.RunUntil(() => { max = Mathf.Max(max, node.transform.localScale.x); return !node.HasRunningActions(); }, 5f);
			Assert.True(max > 1.01f, "no overshoot: " + max);
			Assert.Equal(1f, node.transform.localScale.x);

			var stopped = false;
			node.RunAction(new NodeActionMoveTo(0.5f, new Vector2(300, 0)).OnFinish(a => stopped = true));
			Program.Run(0.1f);
			node.StopAllActions();
			var x = node.transform.localPosition.x;
			Program.Run(1f);
			Assert.False(stopped);
			Assert.Equal(x, node.transform.localPosition.x);
			// An x strictly between the start and the target shows the move stopped partway.
			Assert.InRange(x, 1f, 299f);
		}
	}
}
