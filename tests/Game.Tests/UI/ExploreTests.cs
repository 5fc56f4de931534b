using System;
using System.Diagnostics;
using TaldaRio;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.UI
{
	public class ExploreTests
	{
		readonly ITestOutputHelper o;
		public ExploreTests(ITestOutputHelper o) { this.o = o; }

		[Fact]
		public void Explore()
		{
			using var run = new GameRun().Start();
			var w = Stopwatch.StartNew();
			string last = null;
			run.RunUntil(() =>
			{
				var s = GameController.GetCurrentScene();
				var d = s == null ? "null" : s.GetType().Name + " ready=" + s.IsSceneReady + " blocked=" + s.IsInputBlocked + " trav=" + Traveler.IsTraveling;
				if (d != last) { o.WriteLine(w.Elapsed.TotalSeconds + " " + d + " t=" + Time.time); last = d; }
				return false;
			}, 25f);
		}
	}
}
