/*
 * Drives the game client against the in-process server through bingo rounds: buying cards, drawn
 * balls, prizes, power-ups, duels, the lucky ball, nominations, the away overlay and leaving.
 * EnterRoom is the shared setup: it shortens the round's timing and sets the card price in the
 * server state, logs in, has the server put the player's session in a new bingo room, and then
 * waits for a fresh buy phase. Each test then clicks scene objects by path, polls with
 * run.RunUntil until the client shows the expected state, and checks coins on the server account
 * under the state's Sync lock. The coin arithmetic in the asserts starts from a balance of 5000
 * and the 100-coin card price set here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Game.Tests.Lobby;
using GameServer;
using Sfs2X.Entities.Data;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.Bingo
{
	public class BingoTests
	{
		/// <summary>
		/// Path prefix of the manual buy tab; tests append a button name such as ButtonCards2 to
		/// click that many cards.
		/// </summary>
		const string Buttons = "BingoGameScene/BuyWidget/TabContent/Manual/";

		// A logged-in player put in a bingo room by the server; the round's timing made short.
		internal static Account EnterRoom(GameRun run, int buySeconds = 2, int ballMillis = 100)
		{
			// The server reads its state from its own thread, so every change and read here is
			// made under the Sync lock.
			lock (run.Server.State.Sync)
			{
				run.Server.State.BingoBuyTime = TimeSpan.FromSeconds(buySeconds);
				run.Server.State.BingoBallInterval = TimeSpan.FromMilliseconds(ballMillis);
				run.Server.State.BingoEndTime = TimeSpan.FromMilliseconds(500);
				// The card price that every coin check below relies on, e.g. two cards cost 2 *
				// 100.
				run.Server.State.BingoCardPrice = 100;
			}
			Account account = Game.Tests.Connection.LoginTests.LogIn(run);
			lock (run.Server.State.Sync)
			{
				// The server, not the client, moves the session into the room, so the client has
				// to react to a join it did not ask for.
				Room room = run.Server.State.AddRoom("Madrid", "bingo", true, 50);
				run.Server.Sfs.Join(run.Server.Sfs.FindSession(account.Id), room);
			}
			// Ready means the scene and buy widget exist, the coins label is filled and no scene
			// change is still running.
			Assert.True(run.RunUntil(() => GameRun.Find<BingoGameScene>() != null && GameRun.Find<BingoBuyWidget>() != null
				&& GameRun.Find<BingoBuyWidget>().GetChildLabel("LabelCoins").text != string.Empty && !Traveler.IsTraveling, 30));
			// A fresh buy phase, so the click lands before the balls.
			Assert.True(run.RunUntil(() => GameRun.Find<BingoBuyWidget>()?.timerWidget.Seconds >= buySeconds - 1, 30));
			// Returns the server-side account so tests can compare its coins with what the client
			// shows.
			return account;
		}

		/// <summary>
		/// Looked up on each access, so it always gives the scene that is loaded now.
		/// </summary>
		static BingoGameScene Scene
		{
			get { return GameRun.Find<BingoGameScene>(); }
		}

		[Fact]
		public void BuyingCardsDealsThemAndChargesCoins()
		{
			using (var run = new GameRun())
			{
				// A 4-second buy phase leaves time for the click and the charge before the balls
				// start.
				Account account = EnterRoom(run, 4);
				Program.Click(Buttons + "ButtonCards2");
				Assert.True(run.RunUntil(() => Scene.NumBoughtCards == 2, 10));
				Assert.Equal(2, Scene.GetComponentsInChildren<CardBoardWidget>().Count(c => c.IsBought));
				Assert.Equal("2", GameRun.Find<BingoBuyWidget>().GetChildLabel("LabelNumCardsBought").text);
				// 5000 - 2 * 100 = 4800 on the client; the server account must hold the same
				// amount.
				Assert.True(run.RunUntil(() => GameClient.Instance.Player.UserVariables.Coins == 5000 - 2 * 100, 10));
				lock (run.Server.State.Sync)
				{
					Assert.Equal(5000 - 2 * 100, account.Coins);
				}
			}
		}

		// The corner menu's power-ups button in a round opens the power-ups popup with the server's items.
		[Fact]
		public void BoostersButtonOpensThePowerUps()
		{
			using (var run = new GameRun())
			{
				EnterRoom(run);
				Program.Click("BingoGameScene/BoostersButton");
				// The popup counts as complete only once both power-up widgets from the server's
				// items are shown.
				Assert.True(run.RunUntil(() => GameRun.Find<PopupPowerUps>() != null && UnityEngine.Object.FindObjectsOfType<PowerUpWidget>().Length == 2, 10));
			}
		}

		[Fact]
		public void BuyingWithTooFewCoinsWarnsAndDealsNothing()
		{
			using (var run = new GameRun())
			{
				Account account = EnterRoom(run, 4);
				lock (run.Server.State.Sync)
				{
					// Two cards cost 200, more than the 150 left, so the server refuses the buy
					// and nothing is taken.
					account.Coins = 150;
				}
				Program.Click(Buttons + "ButtonCards2");
				Assert.True(run.RunUntil(() => GameRun.Find<PopupGeneric>() != null, 10));
				Assert.Equal(Locales.Instance.Get("BingoGameScene.BuyError.coins"), GameRun.Find<PopupGeneric>().GetChildLabel("LabelDesc").text);
				Assert.Equal(0, Scene.NumBoughtCards);
				lock (run.Server.State.Sync)
				{
					Assert.Equal(150, account.Coins);
				}
			}
		}

		[Fact]
		public void DrawnBallMarksTheCellsHoldingIt()
		{
			using (var run = new GameRun())
			{
				// Balls every 300 ms keep the round going while ten balls are waited for.
				EnterRoom(run, 2, 300);
				Program.Click(Buttons + "ButtonCards5");
				BingoPlayWidget play = null;
				Assert.True(run.RunUntil(() => (play = GameRun.Find<BingoPlayWidget>()) != null && play.CurrentBall != null
					&& play.CurrentBall.GetDrum().Length >= 10, 30));
				var drawn = new HashSet<byte>(play.CurrentBall.GetDrum());
				var cells = Scene.GetComponentsInChildren<CardCellWidget>().Where(c => c.Value != 0).ToList();
				// Only cells with a value other than 0 are counted: 5 cards of 15 numbers each
				// give 75.
				Assert.Equal(5 * 15, cells.Count);
				// At least one card number must have been drawn, so the check below is not passed
				// by marking nothing.
				Assert.Contains(cells, c => drawn.Contains(c.Value));
				// A cell is marked exactly when its number is in the drawn set.
				Assert.All(cells, c => Assert.Equal(drawn.Contains(c.Value), c.IsMarked));
			}
		}

		// Each drawn ball is called from the voice bundle the server serves; with the sound switched off no call plays.
		[Fact]
		public void DrawnBallIsCalledUnlessTheSoundIsOff()
		{
			using (var run = new GameRun())
			{
				EnterRoom(run, 2, 300);
				Program.Click(Buttons + "ButtonCards1");
				// True while any playing AudioSource's clip name begins with the prefix; a ball's
				// call clip is "Ball" plus its number.
				Func<string, bool> playing = name => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying && a.clip.name.StartsWith(name));
				BingoPlayWidget play = null;
				Assert.True(run.RunUntil(() => (play = GameRun.Find<BingoPlayWidget>())?.CurrentBall != null && playing("Ball" + play.CurrentBall.GetCurrentDrum()), 30));
				AudioManager.Instance.SetSfxEnabled(false);
				int drawn = play.CurrentBall.GetDrum().Length;
				// Waits for more than four further balls after the sound is off, then expects no
				// ball call to be playing.
				Assert.True(run.RunUntil(() => play.CurrentBall.GetDrum().Length > drawn + 4, 10));
				Assert.False(playing("Ball"));
			}
		}

		[Fact]
		public void LineOnTheServerReachesTheWinManagerWithWinnerAndPrize()
		{
			using (var run = new GameRun())
			{
				Account account = EnterRoom(run, 2, 200);
				Program.Click(Buttons + "ButtonCards1");
				PopupBingoGameUserWins popup = null;
				Assert.True(run.RunUntil(() => (popup = GameRun.Find<PopupBingoGameUserWins>()) != null, 40));
				Assert.Contains(BingoWinners.Type.Line, GameRun.Find<BingoWinManager>().GetPricesAlreadyWon());
				Assert.Equal(Locales.Instance.Get("PopupBingoGameEnd.Line"), popup.GetChildLabel("LabelInfo").text);
				// One card of 100 coins: the line pays 15% of the pot.
				Assert.Equal("15", popup.GetChildLabel("LabelCoins").text);
				lock (run.Server.State.Sync)
				{
					// Only a lower bound: 5000 - 100 + 15 = 4915.
					Assert.True(account.Coins >= 5000 - 100 + 15);
				}
			}
		}

		// Coins x2 in use: the line pays its winner double, and the winner's popup shows what was paid.
		[Fact]
		public void LineWonWithCoinsX2InUsePaysDouble()
		{
			using (var run = new GameRun())
			{
				Account account = EnterRoom(run, 2, 200);
				lock (run.Server.State.Sync)
				{
					// Gives the account the benefits of the store item titled "Coins x2", as if it
					// were in use.
					account.Benefits.AddRange(run.Server.State.Items.Single(i => i.Title == "Coins x2").Benefits);
				}
				Program.Click(Buttons + "ButtonCards1");
				PopupBingoGameUserWins popup = null;
				Assert.True(run.RunUntil(() => (popup = GameRun.Find<PopupBingoGameUserWins>()) != null, 40));
				// One card of 100 coins: the line's 15% of the pot, doubled.
				Assert.Equal("30", popup.GetChildLabel("LabelCoins").text);
				lock (run.Server.State.Sync)
				{
					// 5000 - 100 + 30 = 4930 at least.
					Assert.True(account.Coins >= 5000 - 100 + 30);
				}
			}
		}

		[Fact]
		public void RoundEndResetsTheBuyWidget()
		{
			using (var run = new GameRun())
			{
				// Balls every 30 ms so that the round ends within the 60 waited for below.
				EnterRoom(run, 2, 30);
				Program.Click(Buttons + "ButtonCards3");
				Assert.True(run.RunUntil(() => Scene.IsGameStarted(), 20));
				Assert.Equal(3, Scene.NumBoughtCards);
				Assert.True(run.RunUntil(() => !Scene.IsGameStarted() && GameRun.Find<BingoBuyWidget>() != null, 60));
				BingoBuyWidget buy = GameRun.Find<BingoBuyWidget>();
				Assert.Equal(0, Scene.NumBoughtCards);
				Assert.Empty(Scene.GetComponentsInChildren<CardBoardWidget>());
				Assert.Equal("0", buy.GetChildLabel("LabelNumCardsBought").text);
				// After the reset the three-card button can be used again.
				Assert.False(buy.GetChildButton("ButtonCards3").Disabled);
				Assert.False(GameRun.Find<BingoPlayWidget>() != null);
			}
		}

		// A created game for two starts when a second player joins: the versus intro shows both, and the balls wait for it.
		[Fact]
		public void CreatedGameOpensTheVersusIntroWhenItStarts()
		{
			using (var run = new GameRun())
			{
				Account account = Game.Tests.Connection.LoginTests.LogIn(run);
				// The client asks the server for a new room and waits in PopupWaitingUsers until a
				// second player arrives.
				GameClient.Instance.RequestNewRoom(2, 1500, false, false, false, false, new string[0], null);
				Assert.True(run.RunUntil(() => GameRun.Find<PopupWaitingUsers>() != null, 30));
				// The second player is a raw TCP client on the server's SFS port, logged in as Ana
				// through the lobby tests' helper.
				using (var tcp = new TcpClient("127.0.0.1", run.Server.SfsPort))
				{
					Account ana;
					StreamWriter writer = LobbyTests.LogInOther(run, tcp, "Ana", out ana);
					// A room.join extension request naming the room this client last joined, sent
					// as Ana.
					var join = SFSObject.NewInstance();
					join.PutUtfString("nameRoom", GameClient.Instance.GetLastJoinedRoom().Name);
					var ext = SFSObject.NewInstance();
					ext.PutUtfString("cmd", "room.join");
					ext.PutSFSObject("params", join);
					LobbyTests.Send(writer, "ext", ext);
					PopupGameDuelVs2 duel = null;
					Assert.True(run.RunUntil(() => (duel = GameRun.Find<PopupGameDuelVs2>()) != null, 30));
					Assert.True(Scene.DuelPopupShowing);
					// The intro lists this player first and Ana second.
					Assert.Equal(new[] { account.Nick, "Ana" }, duel.GetComponentsInChildren<GameDuelPlayerWidget>().Select(w => w.GetChildLabel("LabelNickname").text));
					// The balls wait for the intro: it must close and the scene must clear its
					// duel flag.
					Assert.True(run.RunUntil(() => GameRun.Find<PopupGameDuelVs2>() == null && !Scene.DuelPopupShowing, 30));
				}
			}
		}

		// The lucky ball bought after a card: its price charged, the number told (the button shows it taken) and drawn first, from the card.
		[Fact]
		public void LuckyBallBoughtIsANumberOfTheCardsDrawnFirst()
		{
			using (var run = new GameRun())
			{
				Account account = EnterRoom(run, 4, 300);
				Program.Click(Buttons + "ButtonCards1");
				Assert.True(run.RunUntil(() => Scene.NumBoughtCards == 1, 10));
				Program.Click("BingoGameScene/BuyWidget/ButtonLuckyBall");
				Assert.NotNull(run.WaitForPopup<PopupBingoLuckyBall>());
				run.RunUntil(() => false, 1);
				Program.Click("PopupBingoLuckyBall/ButtonBuy");
				Button lucky = GameRun.Find<BingoBuyWidget>().GetChildButton("ButtonLuckyBall");
				// The lucky ball button is disabled once the ball is taken.
				Assert.True(run.RunUntil(() => lucky.Disabled, 10));
				lock (run.Server.State.Sync)
				{
					// 5000 - 100 for the card - 50 for the lucky ball = 4850.
					Assert.Equal(5000 - 100 - 50, account.Coins);
				}
				BingoPlayWidget play = null;
				Assert.True(run.RunUntil(() => (play = GameRun.Find<BingoPlayWidget>()) != null && play.CurrentBall != null, 30));
				// The first ball in the drum must be one of the numbers on the bought card.
				byte first = play.CurrentBall.GetDrum()[0];
				Assert.Contains(Scene.GetComponentsInChildren<CardCellWidget>(), c => c.Value == first);
			}
		}

		// Nominations on (server console): the buy phase's voting shows, and a vote for a nominated player is charged and counted.
		[Fact]
		public void NominationsVoteIsChargedAndCounted()
		{
			using (var run = new GameRun())
			{
				// Nominations are switched on before entering, so the first buy phase shows the
				// voting.
				run.Server.Bingo.Nominations = true;
				Account account = EnterRoom(run, 2);
				const string nominated = "BingoGameScene/NominationsWidget/Nominated1/NominatedWidget(Clone)/";
				Assert.True(run.RunUntil(() => GameRun.Find<BingoNominationsNominatedWidget>() != null
					&& GameRun.Find<BingoNominationsNominatedWidget>().GetChildLabel("LabelNickname").text == account.Nick, 30));
				Program.Click(nominated + "ButtonSave");
				// With this player the only voter, the vote gives the nominee 100%.
				Assert.True(run.RunUntil(() => GameRun.Find<BingoNominationsNominatedWidget>().GetChildLabel("LabelRate").text == "100%", 10));
				lock (run.Server.State.Sync)
				{
					// The vote is charged at 100 coins: 5000 - 100 = 4900.
					Assert.Equal(5000 - 100, account.Coins);
				}
			}
		}

		// Away from the game info popup: the server answers, the away overlay shows; its Ready button brings the player back.
		[Fact]
		public void AwayShowsTheOverlayUntilReady()
		{
			using (var run = new GameRun())
			{
				EnterRoom(run, 4);
				Program.Click("BingoGameScene/ButtonInfo");
				Assert.NotNull(run.WaitForPopup<PopupGameInfo>());
				Program.Click("PopupGameInfo/ButtonAway");
				// The overlay shows only after the server answers; the scene flag must be set as
				// well.
				Assert.True(run.RunUntil(() => GameRun.Find<PopupManualAbsent>() != null && Scene.ManualAbsentActive, 10));
				run.RunUntil(() => false, 1);
				Program.Click("PopupManualAbsent/AnchorMiddleCenter/ButtonReady");
				// Ready closes the overlay and clears the scene's away flag.
				Assert.True(run.RunUntil(() => GameRun.Find<PopupManualAbsent>() == null && !Scene.ManualAbsentActive, 10));
			}
		}

		// The round's back button asks to leave, as the Escape key does.
		[Fact]
		public void BackButtonAsksToLeave()
		{
			using (var run = new GameRun())
			{
				EnterRoom(run, 4);
				Program.Click("BingoGameScene/ButtonBack");
				PopupExitGame popup = null;
				Assert.True(run.RunUntil(() => (popup = GameRun.Find<PopupExitGame>()) != null, 10));
				// Back opens only the exit popup, not the store.
				Assert.Null(GameRun.Find<PopupStore>());
			}
		}
	}
}
