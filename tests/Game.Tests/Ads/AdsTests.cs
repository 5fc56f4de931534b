using System.Collections.Generic;
using System.Linq;
using DeltaDNA;
using GameServer;
using TaldaRio;
using Xunit;

namespace Game.Tests.Ads
{
	public class AdsTests
	{
		// The lobby with nothing over it, as the player reaches it after the first popups.
		static Scene FreeLobby(GameRun run, out Account account)
		{
			account = Connection.LoginTests.LogIn(run);
			// Closing one popup may open the next, so this clears up to four rounds and stops
			// early once none is left.
			for (int i = 0; i < 4 && UnityEngine.Object.FindObjectsOfType<Popup>().Any(); i++)
			{
				foreach (Popup popup in UnityEngine.Object.FindObjectsOfType<Popup>())
					popup.Close();
				// A condition that is never true just runs the game for the whole time given, so
				// the next queued popup can open.
				run.RunUntil(() => false, 1);
			}
			return GameController.Instance.CurrentScene;
		}

		// Free coins' video with no ad to be had (every network answers no fill): the code's no-video message, no coins.
		[Fact]
		public void VideoWithNoFillShowsTheNoVideoMessageAndGivesNoCoins()
		{
			using (var run = new GameRun())
			{
				Scene lobby = FreeLobby(run, out Account account);
				// Read before the video, so an equal count afterwards shows no coins were granted.
				long coins = GameClient.Instance.Player.UserVariables.Coins;
				lobby.OpenPopup<PopupFreeCoins>();
				Assert.True(run.RunUntil(() => GameRun.Find<PopupFreeCoins>() != null));
				Button video = GameRun.Find<PopupFreeCoins>().GetChildButton("ButtonVideo");
				video.OnTouched(video);
				Assert.True(run.RunUntil(() => GameRun.Find<PopupError>() != null));
				Assert.Equal(Locales.Instance.Get("PopupError.NoVideosAvailable"), GameRun.Find<PopupError>().GetChildLabel("LabelText").text);
				// Gives a late grant time to arrive before the counts are compared.
				run.RunUntil(() => false, 1);
				Assert.Equal(coins, GameClient.Instance.Player.UserVariables.Coins);
				// Server state is read under its Sync lock, as everywhere in these tests.
				lock (run.Server.State.Sync)
				{
					Assert.Equal(coins, account.Coins);
				}
			}
		}

		// Back from a game, the networks that answer no fill pass the zone on to the web ad, which opens its hidden popup on
		// the server's ad page.
		[Fact]
		public void BackZoneFallsThroughToTheWebAd()
		{
			using (var run = new GameRun())
			{
				FreeLobby(run, out Account account);
				AdController.Instance.PlayAd("back");
				Assert.True(run.RunUntil(() => GameRun.Find<PopupAdWebview>() != null));
				UniWebView view = GameRun.Find<PopupAdWebview>().GetComponentInChildren<UniWebView>();
				// The trailing "&" pins the campaign to exactly "back", not just a name that
				// starts with it.
				Assert.StartsWith(ProjectSettings.GetGameHost() + "/publisMobile.jsp?campaign=back&", view.Url);
				Assert.False(AdController.Instance.ShowingAd());
				// Hidden until the page answers: it stays hidden when the game comes back from the background.
				UnityEngine.EngineLoop.Pause(true);
				UnityEngine.EngineLoop.Pause(false);
				// Lets the resume handling run before visibility is checked.
				run.RunUntil(() => false, 2);
				Assert.False(GameRun.Find<PopupAdWebview>().GetComponentInChildren<WidgetWebview>().Visible);
			}
		}

		// At login the tracking SDK is started for the player the server logged in (not the first account made), and on this
		// first run it is sent the new player, game started and client device events.
		[Fact]
		public void AnalyticsLoginCarriesTheServersUserId()
		{
			var events = new List<string>();
			// A line such as "DeltaDNA: event newPlayer ..." splits into "DeltaDNA:", "event",
			// "newPlayer", so index 2 is the event name.
			UnityEngine.Application.LogCallback record = (text, trace, type) =>
			{
				if (text.StartsWith("DeltaDNA: event "))
					events.Add(text.Split(' ')[2]);
			};
			UnityEngine.Application.logMessageReceived += record;
			// The SDK logs its events in a debug build, as the host's.
			bool debugBuild = UnityEngine.Debug.isDebugBuild;
			// This is static, so the old value is put back in finally; otherwise it would leak
			// into other tests.
			UnityEngine.Debug.isDebugBuild = true;
			try
			{
				using (var run = new GameRun())
				{
					lock (run.Server.State.Sync)
					{
						// Another account is made first, so the player logged in is not the first
						// id. A client that used the first account's id would fail here.
						run.Server.State.CreateAccount("Other", "other@test", "secret", "MALE", "dev0", false);
					}
					Account account = Connection.LoginTests.LogIn(run);
					// The SDK starts after login completes, so this waits for it rather than
					// checking at once.
					Assert.True(run.RunUntil(() => DDNA.Instance.UserID == account.Id.ToString()));
					Assert.True(DDNA.Instance.HasStarted);
					// Only the first three events are checked, in order. More may follow.
					Assert.Equal(new[] { "newPlayer", "gameStarted", "clientDevice" }, events.Take(3));
				}
			}
			finally
			{
				// Unhooked so the handler stops recording once this test ends.
				UnityEngine.Application.logMessageReceived -= record;
				UnityEngine.Debug.isDebugBuild = debugBuild;
			}
		}
	}
}
