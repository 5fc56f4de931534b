using System;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.Settings
{
	public class J20cProbeTests
	{
		[Fact]
		public void Probe()
		{
			using (var run = new GameRun())
			{
				var account = Connection.LoginTests.SavedAccount(run);
				lock (run.Server.State.Sync) { account.IsNew = false; run.Server.State.Campaigns.Clear(); }
				run.Start();
				run.RunUntil(() => GameController.Instance?.Connection?.IsConnectionReady() == true && GameController.Instance.IsLobby && !Traveler.IsTraveling && GameRun.Find<PopupLoading>() == null, 40);
				run.RunUntil(() => false, 3);
				var gc = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
				Console.WriteLine("PROBE shouter=" + gc.Shouter + " playing=" + gc.Shouter?.IsMusicPlaying() + " scene=" + GameController.Instance.CurrentScene + " ready=" + GameController.Instance.CurrentScene?.IsSceneReady);
				Console.WriteLine("PROBE theme=" + ThemeManager.ShouldThemeOverrideBackgroundMusic() + " bg=" + AudioManager.Instance.IsBackgroundPlaying());
				foreach (var a in UnityEngine.Object.FindObjectsOfType<AudioSource>())
					Console.WriteLine("PROBE src " + a.gameObject.name + " clip=" + (a.clip ? a.clip.name : "-") + " playing=" + a.isPlaying + " vol=" + a.volume);
			}
		}
	}
}
