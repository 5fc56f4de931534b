using System.Linq;
using Game.Tests.Connection;
using GameServer;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.MiniGames
{
	public class MiniGameTests
	{
		// Opens the quiz as the lobby's quiz button does and touches the right (or a wrong) answer; returns the result shown.
		static string Answer(GameRun run, bool right)
		{
			// Waits until no quiz popup is still open and the next quiz is known, so the click
			// below opens a fresh quiz rather than touching an old one.
			Assert.True(run.RunUntil(() => GameRun.Find<PopupQuizz>() == null && QuizManager.Instance.NextQuizInfo != null));
			GameRun.Find<NewLobbyWidget>().GetChildGameObject("ButtonMiniGame2").GetComponent<UnityEngine.UI.Button>().OnPointerClick();
			PopupQuizz popup = null;
			Assert.True(run.RunUntil(() => (popup = GameRun.Find<PopupQuizz>()) != null && popup.GetChildGameObject("WidgetQuizzAnswer0") != null));
			// The question is found by its shown text, so the server's question texts must be
			// unique or Single throws.
			GameServer.MiniGames.Question question = run.Server.MiniGames.Questions.Single(q => q.Text == popup.GetChildLabel("LabelQuestion").text);
			// A wrong answer is the one after the right one, wrapping over the answer count: with
			// 4 answers and the right one at 3, it touches 0.
			Button answer = popup.GetChildButton("WidgetQuizzAnswer" + (right ? question.Right : (question.Right + 1) % question.Answers.Length));
			answer.OnTouched(answer);
			tk2dTextMesh result = popup.GetChildLabel("LabelResult");
			// The label is found before it is shown; only its activation means the result text is
			// set.
			Assert.True(run.RunUntil(() => result.gameObject.activeInHierarchy));
			return result.text;
		}

		// A right answer wins the prize, a wrong one (paid, the free quiz used) costs the quiz.
		[Fact]
		public void RightAndWrongAnswersGiveTheirResults()
		{
			using (var run = new GameRun())
			{
				Account account = LoginTests.LogIn(run);
				Assert.Equal(Locales.Instance.Get("PopupQuizz.Right"), Answer(run, true));
				Assert.True(run.RunUntil(() => GameClient.Instance.Player.UserVariables.Coins == 5500));
				Assert.Equal(Locales.Instance.Get("PopupQuizz.Wrong"), Answer(run, false));
				// The wrong, paid quiz leaves 200 coins fewer than after the win (5500 - 5300).
				Assert.True(run.RunUntil(() => GameClient.Instance.Player.UserVariables.Coins == 5300));
				// The server's own account must agree with the client; it is read under the server
				// state's lock.
				lock (run.Server.State.Sync)
				{
					Assert.Equal(5300, account.Coins);
				}
			}
		}

		// The server's newer locale file is downloaded over the local one and cached: the next start uses the cache.
		[Fact]
		public void DownloadedLocaleReplacesTheLocalOneAndIsCached()
		{
			string dataDir;
			using (var run = new GameRun())
			{
				dataDir = run.DataDir;
				// Changed before Start, so the server already offers this text when the client
				// first asks for its locales.
				run.Server.MiniGames.LocaleFiles["common"]["en_GB"]["PopupQuizz.Wrong"] = "Not quite";
				run.Start();
				Assert.True(run.RunUntil(() => Locales.Instance.HasKey("PopupQuizz.Wrong") && Locales.Instance.Get("PopupQuizz.Wrong") == "Not quite"));
				// Exactly one download of the common en_GB file, not one per lookup.
				Assert.Single(run.Server.MiniGames.Downloads, d => d.EndsWith("common/en_GB"));
			}
			// The same data directory, so the cached file from the first run is what this start
			// finds.
			using (var run = new GameRun(dataDir: dataDir))
			{
				LoginTests.LogIn(run);
				Assert.Equal("Not quite", Locales.Instance.Get("PopupQuizz.Wrong"));
				// No locale download at all on the second start.
				Assert.DoesNotContain(run.Server.MiniGames.Downloads, d => d.Contains("locales"));
			}
		}

		// The lobby's mini game button opens the mini slots web view on the static content server (CDN) with the player's token.
		[Fact]
		public void MiniGameButtonOpensTheWebViewOnTheCdn()
		{
			using (var run = new GameRun())
			{
				LoginTests.LogIn(run);
				Button button = GameRun.Find<NewLobbyWidget>().GetChildButton("ButtonMiniGame");
				button.OnTouched(button);
				UniWebView view = null;
				Assert.True(run.RunUntil(() => GameRun.Find<TaldaRio.Scripts.Popups.PopupMiniGameWebview>() != null
					&& (view = GameRun.Find<TaldaRio.Scripts.Popups.PopupMiniGameWebview>().GetComponentInChildren<UniWebView>()) != null && view.Url != null));
				// Only a prefix is compared, so further query arguments may follow the token.
				Assert.StartsWith(run.Server.WebUrl + "/html5/minislots/index.html?talsavikToken=" + GameClient.Instance.TalsavikToken, view.Url);
			}
		}

		// The lobby's themed background is downloaded once; asked again, it comes from the disk cache.
		[Fact]
		public void RemoteImageIsDownloadedOnceThenCached()
		{
			using (var run = new GameRun())
			{
				LoginTests.LogIn(run);
				RemoteSprite background = GameRun.Find<LobbyScene>().GetChildGameObject("Background").GetComponent<RemoteSprite>();
				Assert.True(run.RunUntil(() => background.RemoteTexture != null));
				Texture2D again = null;
				// The same resource asked again through the download controller, with the version
				// cache.
				GameController.Instance.DownloadController.DownloadImage(background.Resource, DownloadController.CacheType.Version, null, (ok, t) => again = t);
				Assert.True(run.RunUntil(() => again != null));
				Assert.Equal(64, again.width);
				// One download across both requests shows the second came from the disk cache.
				Assert.Single(run.Server.MiniGames.Downloads, d => d.EndsWith("themes/default/lobby/bg"));
			}
		}
	}
}
