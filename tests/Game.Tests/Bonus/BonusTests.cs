using Game.Tests.Connection;
using GameServer;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.Bonus
{
	public class BonusTests
	{
		/// <summary>
		/// Calls the named child button's touch handler directly, as a tap would, so no input
		/// events are needed.
		/// </summary>
		static void Touch(Node node, string button)
		{
			Button b = node.GetChildButton(button);
			b.OnTouched(b);
		}

		/// <summary>
		/// The client's copy of the coins, as the server pushed them; the server's own figure is
		/// account.Coins, read under State.Sync.
		/// </summary>
		static long Coins()
		{
			return GameClient.Instance.Player.UserVariables.Coins;
		}

		// The lobby's daily bonus button opens the day boxes; Collect adds the first day's coins, and only once.
		[Fact]
		public void CollectAddsTheDaysAmountOnce()
		{
			using (var run = new GameRun())
			{
				Account account = LoginTests.LogIn(run);
				NewLobbyWidget lobby = null;
				// The label shows the accept text only when the bonus can be collected; touching
				// earlier would test nothing.
				Assert.True(run.RunUntil(() => (lobby = GameRun.Find<NewLobbyWidget>()) != null && lobby.GetChildLabel("NextDailyBonusLabel").text == Locales.Instance.Get("PopupDailyBonus.accept")));
				Touch(lobby, "ButtonDailyBonus");
				PopupDailyBonus popup = null;
				Assert.True(run.RunUntil(() => (popup = GameRun.Find<PopupDailyBonus>()) != null));
				Assert.Equal("500", popup.GetChildWidget<DailyBonusDayWidget>("Day1").GetChildLabel("LabelAmount").text);
				Touch(popup, "ButtonAccept");
				// 5500 is the 5000 initial coins plus day 1's 500.
				Assert.True(run.RunUntil(() => Coins() == 5500));
				Assert.True(run.RunUntil(() => GameRun.Find<PopupCoinsAdded>() != null));
				Assert.True(run.RunUntil(() => lobby.GetChildButton("ButtonDailyBonus").Disabled));
				// A second collect sent straight to the server, around the now disabled button.
				GameClient.Instance.CollectDailyBonus();
				// Only lets frames run for two seconds; the result is ignored.
				run.RunUntil(() => false, 2);
				Assert.Equal(5500, Coins());
				lock (run.Server.State.Sync)
				{
					Assert.Equal(5500, account.Coins);
				}
			}
		}

		// The daily gift as a guest, after another reward action's answer (free coins asks social.share): its button opens
		// the Facebook-login gift with the daily gift's coins; choosing it with no Facebook user on the device grants nothing,
		// with one it grants them once and the button waits a day.
		[Fact]
		public void DailyGiftGrantsItsCoinsOnce()
		{
			using (var run = new GameRun())
			{
				Account account = LoginTests.LogIn(run);
				NewLobbyWidget lobby = null;
				Assert.True(run.RunUntil(() => (lobby = GameRun.Find<NewLobbyWidget>()) != null && !lobby.GetChildButton("ButtonDailyGift").Disabled));
				// This request's answer comes before the gift is touched; the popup must still
				// show the daily gift's 300, not this action's reward.
				GameClient.Instance.RequestHaveRewardAction("social.share", 0);
				run.RunUntil(() => false, 1);
				Touch(lobby, "ButtonDailyGift");
				PopupDailyGift popup = null;
				Assert.True(run.RunUntil(() => (popup = GameRun.Find<PopupDailyGift>()) != null));
				Assert.Equal(Locales.Instance.Get("PopupDailyGift.FbLogin"), popup.GetChildLabel("LabelTitle").text);
				Assert.Equal(Locales.Instance.Get("Generic.Currency.Coins") + "\n300", popup.GetChildLabel("LabelDescription").text);
				Touch(popup.GetChildWidget<DailyGiftWidget>("Gift1"), "ButtonChoose");
				// False means the received popup never appeared within three seconds.
				Assert.False(run.RunUntil(() => GameRun.Find<PopupDailyGiftReceived>() != null, 3));
				// Nor is the gift kept for the lobby to claim later.
				Assert.False(PlayerPrefs.HasKey("dailyGift.facebook"));
				// With a Facebook user on the device, choosing the gift now grants it.
				Device.SignIn("30001 Dan Reed", null, null);
				try
				{
					Touch(popup.GetChildWidget<DailyGiftWidget>("Gift1"), "ButtonChoose");
					Assert.True(run.RunUntil(() => GameRun.Find<PopupDailyGiftReceived>() != null));
				}
				finally
				{
					// Runs even when an assertion fails, so no Facebook user is left signed in for
					// later tests.
					Device.SignIn(null, null, null);
					Facebook.Unity.FB.LogOut();
				}
				Touch(GameRun.Find<PopupDailyGiftReceived>(), "ButtonAccept");
				// The lobby is looked up again each frame and the player's variables are guarded
				// against null; 5300 is 5000 plus the gift's 300.
				Assert.True(run.RunUntil(() => (lobby = GameRun.Find<NewLobbyWidget>()) != null && GameClient.Instance.Player?.UserVariables != null
					&& Coins() == 5300 && lobby.GetChildButton("ButtonDailyGift").Disabled));
				// A second claim sent straight to the server must leave the coins at 5300.
				GameClient.Instance.RequestLobbyAction("social.dailyGift", 10, 1);
				run.RunUntil(() => false, 2);
				lock (run.Server.State.Sync)
				{
					Assert.Equal(5300, account.Coins);
				}
			}
		}

		// Played once on a prize won in a game: the coins and the wheel's side follow the server's draw.
		[Fact]
		public void DoubleOrNothingPaysDoubleOrZeroAsTheServerDrew()
		{
			using (var run = new GameRun())
			{
				Account account = LoginTests.LogIn(run);
				Assert.True(run.RunUntil(() => GameRun.Find<LobbyScene>() != null));
				UnityEngine.SceneManagement.SceneManager.LoadScene("BingoGameScene");
				Assert.True(run.RunUntil(() => GameRun.Find<BaseGameScene>() != null));
				lock (run.Server.State.Sync)
				{
					// The offer is made on the server side, under its lock; the client only learns
					// of it from the server.
					run.Server.Bonus.Offer(account, 1000);
				}
				PopupDoubleOrNothing popup = null;
				Assert.True(run.RunUntil(() => (popup = GameRun.Find<PopupDoubleOrNothing>()) != null));
				Assert.Equal("1000", popup.GetChildLabel("LabelPrize").text);
				Touch(popup, "ButtonPlay");
				// Up to 60 seconds for the wheel; it is done when exactly one of the win text and
				// the skull is shown.
				Assert.True(run.RunUntil(() => popup.GetChildSprite("WinText").gameObject.activeInHierarchy != popup.GetChildSprite("LoseSkull").gameObject.activeInHierarchy, 60));
				bool won;
				lock (run.Server.State.Sync)
				{
					// The server's draw decides: 6000 when it doubled, 4000 when it did not, 1000
					// either side of 5000.
					won = account.DoubleStake == 2000;
					Assert.Equal(won ? 6000 : 4000, account.Coins);
				}
				Assert.Equal(won, popup.GetChildSprite("WinText").gameObject.activeInHierarchy);
				Assert.True(run.RunUntil(() => Coins() == (won ? 6000 : 4000)));
			}
		}

		// A line won in a round reaches the next level: lobby.levelUp opens the level up popup with the new level and its coins.
		[Fact]
		public void LevelUpOpensItsPopupWithTheNewLevel()
		{
			using (var run = new GameRun())
			{
				Account account = Bingo.BingoTests.EnterRoom(run);
				lock (run.Server.State.Sync)
				{
					// One point short of level 3, so the next line won in the round levels up from
					// 2 to 3.
					account.Experience = State.LevelStart(3) - 1;
				}
				Program.Click("BingoGameScene/BuyWidget/TabContent/Manual/ButtonCards1");
				PopupLevelUp popup = null;
				// 40 seconds so the round can play on until a line is won.
				Assert.True(run.RunUntil(() => (popup = GameRun.Find<PopupLevelUp>()) != null, 40));
				Assert.Equal("3", popup.GetChildLabel("LabelLevel").text);
				Assert.Equal("+300", popup.GetChildLabel("LabelRewardCoins").text);
				Assert.Equal("2", popup.GetChildLabel("LabelLevelBefore").text);
			}
		}
	}
}
