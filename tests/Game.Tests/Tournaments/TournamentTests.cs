/*
 * Drives the tournament flow end to end against a running game and its in-process server. One
 * player goes through the game's own client and UI, and a second goes through a raw SmartFox
 * socket. Each test starts a GameRun, logs in, then polls run.RunUntil until the UI or server
 * state reaches the expected point, pressing buttons by invoking their OnTouched handlers.
 * Tournament rounds, accounts and bingo timings are read and changed inside a lock on State.Sync,
 * which the server's own work also uses. The tests cover joining, a round's win and lose outcome,
 * and the weekly ranking order.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using GameServer;
using Sfs2X.Entities.Data;
using Sfs2X.Protocol;
using TaldaRio;
using TaldaRio.Tournaments;
using Xunit;

namespace Game.Tests.Tournaments
{
	public class TournamentTests
	{
		// A second player on its own SmartFox connection, sending extension commands as its client would.
		sealed class RawPlayer : IDisposable
		{
			/// <summary>
			/// Writer and reader share the one socket stream, and each message travels as one
			/// decoded or encoded line.
			/// </summary>
			readonly TcpClient tcp;
			readonly StreamWriter writer;
			readonly StreamReader reader;

			public RawPlayer(GameRun run, Account account)
			{
				// With ReceiveTimeout set, a ReadLine in NextOf fails after 20000 ms of silence
				// instead of blocking the test forever.
				tcp = new TcpClient("127.0.0.1", run.Server.SfsPort) { ReceiveTimeout = 20000 };
				// UTF8Encoding(false) writes no byte-order mark before the first message, and
				// NewLine "\n" ends each message with a single newline.
				writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
				reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
				// The login is sent as soon as the socket is open, and the constructor does not
				// wait for any reply.
				var login = SFSObject.NewInstance();
				login.PutUtfString("zone", run.Server.State.GameName);
				login.PutUtfString("user", account.Nick);
				login.PutUtfString("pass", account.Token);
				Send("login", login);
			}

			public void Ext(string command)
			{
				var ext = SFSObject.NewInstance();
				ext.PutUtfString("cmd", command);
				ext.PutSFSObject("params", SFSObject.NewInstance());
				Send("ext", ext);
			}

			// The first of these extension responses that reaches the player.
			public string NextOf(params string[] commands)
			{
				// Lines that are not an extensionResponse give a null cmd, so they are skipped
				// like responses to other commands, until a listed one arrives or the read times
				// out.
				while (true)
				{
					ISFSObject msg = WireCodec.Decode(reader.ReadLine());
					string cmd = msg.GetUtfString("c") == "extensionResponse" ? msg.GetSFSObject("p").GetUtfString("cmd") : null;
					if (commands.Contains(cmd))
						return cmd;
				}
			}

			void Send(string command, ISFSObject p)
			{
				// Uses the lobby tests' encoder, so both players' messages are framed the same
				// way.
				Lobby.LobbyTests.Send(writer, command, p);
			}

			public void Dispose()
			{
				tcp.Close();
			}
		}

		/// <summary>
		/// Calls the handlers attached to the button directly, so the touch skips input routing and
		/// hit testing.
		/// </summary>
		static void Touch(Button button)
		{
			button.OnTouched(button);
		}

		// The lobby's tournament button opens the next tournament; Join sends tournament.join: the fee is paid, the player
		// is in the first round, and the popup now offers training until the start.
		[Fact]
		public void JoinAddsThePlayerToTheNextRound()
		{
			using (var run = new GameRun())
			{
				Account account = Connection.LoginTests.LogIn(run);
				WidgetTournamentButton button = null;
				// The lambda stores the found button, so the same instance is touched afterwards.
				Assert.True(run.RunUntil(() => (button = GameRun.Find<WidgetTournamentButton>()) != null && GameController.Instance.CurrentScene.HasTournamentNext, 20));
				Touch(button);
				PopupTournamentInfo popup = null;
				Assert.True(run.RunUntil(() => (popup = GameRun.Find<PopupTournamentInfo>()) != null && popup.GetChildButton("ButtonRegister").gameObject.activeSelf, 20));
				Touch(popup.GetChildButton("ButtonRegister"));
				Assert.True(run.RunUntil(() => popup.GetChildButton("ButtonTrain").gameObject.activeSelf, 20));
				Assert.Equal(Locales.Instance.Get("PopupTournamentInfo.ToStart"), popup.GetChildLabel("LabelTrainNumRound").text);
				lock (run.Server.State.Sync)
				{
					GameServer.Tournament t = run.Server.Tournaments.Current;
					Assert.Equal(new[] { account }, t.Rounds[0].Players);
					Assert.Empty(t.Rounds[1].Players);
					// Assumes a new account holds 5000 coins; with a fee of 100, for example, 4900
					// must remain.
					Assert.Equal(5000 - t.Fee, account.Coins);
				}
			}
		}

		// Both players of a round's game play it as a bingo room; the bingo's winner is told it won the round, the other
		// that it lost, each back in the lobby; the winner's tournament popup then offers training for the second round.
		[Fact]
		public void RoundEndSendsWinToTheWinnerAndLoseToTheOther()
		{
			using (var run = new GameRun())
			{
				Account other;
				lock (run.Server.State.Sync)
				{
					// Short buy time, ball interval and end time let the whole round's bingo
					// finish within the 60 wait below.
					run.Server.State.BingoBuyTime = TimeSpan.FromSeconds(2);
					run.Server.State.BingoBallInterval = TimeSpan.FromMilliseconds(30);
					run.Server.State.BingoEndTime = TimeSpan.FromMilliseconds(500);
					// The second account is created on the server directly and logs in through
					// RawPlayer.
					other = run.Server.State.CreateAccount("Pedro", "pedro@test", "secret", "MALE", "dev2", false);
				}
				Account account = Connection.LoginTests.LogIn(run);
				using (var pedro = new RawPlayer(run, other))
				{
					GameClient.Instance.RequestTournamentJoin();
					pedro.Ext("tournament.join");
					// Both joins are asynchronous, so the test waits until the first round lists
					// two players.
					Assert.True(run.RunUntil(() => { lock (run.Server.State.Sync) { return run.Server.Tournaments.Current.Rounds[0].Players.Count == 2; } }, 20));
					lock (run.Server.State.Sync)
					{
						// Setting Start to now makes the first round due at once rather than at
						// its scheduled time.
						run.Server.Tournaments.Current.Rounds[0].Start = DateTime.UtcNow;
					}
					GameClient.Instance.RequestRoomPlayTournament();
					// Waiting for travel to end makes sure the bingo scene is in place before its
					// buy widget is clicked.
					Assert.True(run.RunUntil(() => GameRun.Find<BingoBuyWidget>() != null && !Traveler.IsTraveling, 30));
					pedro.Ext("room.playTournament");
					// Only the first player buys cards (five) while Pedro buys none, so the first
					// player is the one expected to win.
					Program.Click("BingoGameScene/BuyWidget/TabContent/Manual/ButtonCards5");

					PopupTournamentResult result = null;
					Assert.True(run.RunUntil(() => GameController.Instance.IsLobby && (result = GameRun.Find<PopupTournamentResult>()) != null, 60));
					Assert.Equal(Locales.Instance.Get("PopupTournamentResult.TitleWinRound"), result.GetChildLabel("LabelTitle").text);
					Assert.True(run.RunUntil(() => GameController.Instance.CurrentScene.HasTournamentNext, 20));
					Touch(GameRun.Find<WidgetTournamentButton>());
					PopupTournamentInfo info = null;
					Assert.True(run.RunUntil(() => (info = GameRun.Find<PopupTournamentInfo>()) != null, 20));
					// The second round is shown with the ordinal for 2, because the winner moved
					// from Rounds[0] to Rounds[1].
					Assert.Equal(Locales.Instance.Get("PopupTournamentInfo.ToNextRound", Locales.Instance.Get("Generic.Ordinal.2")), info.GetChildLabel("LabelTrainNumRound").text);
					pedro.Ext("tournament.next");
					// NextOf skips every other message, so this checks which of the two outcomes
					// reaches Pedro first.
					Assert.Equal("tournament.loseRound", pedro.NextOf("tournament.loseRound", "tournament.winRound"));
					lock (run.Server.State.Sync)
					{
						// Only the winner advances into the second round.
						Assert.Equal(new[] { account }, run.Server.Tournaments.Current.Rounds[1].Players);
					}
				}
			}
		}

		// ranking.rankingstatus opens the weekly ranking: the players with points, most first.
		[Fact]
		public void RankingListsPlayersInPointsOrder()
		{
			using (var run = new GameRun())
			{
				Connection.LoginTests.LogIn(run);
				lock (run.Server.State.Sync)
				{
					// With 300, 800 and 50 points set, the expected order is Ana, Pedro, Luis; the
					// logged-in account is not expected among the three rows.
					run.Server.State.CreateAccount("Pedro", "pedro@test", "x", "MALE", "d2", false).WeekPoints = 300;
					run.Server.State.CreateAccount("Ana", "ana@test", "x", "FEMALE", "d3", false).WeekPoints = 800;
					run.Server.State.CreateAccount("Luis", "luis@test", "x", "MALE", "d4", false).WeekPoints = 50;
				}
				GameClient.Instance.RequestRankingStatus();
				WidgetRankingContent content = null;
				Assert.True(run.RunUntil(() => (content = GameRun.Find<WidgetRankingContent>()) != null && content.GetComponentsInChildren<WidgetRankingUser>().Length == 3, 20));
				// Rows are read by their VirtualPlayerPos1 to 3 slots, so the order checked is the
				// on-screen position and not the child order.
				var rows = Enumerable.Range(1, 3).Select(i => content.GetChildGameObject("VirtualPlayerPos" + i).GetComponentInChildren<WidgetRankingUser>()).ToList();
				Assert.Equal(new[] { "Ana", "Pedro", "Luis" }, rows.Select(r => r.GetChildLabel("LabelUserNick").text));
				Assert.Equal(new[] { "800 XP", "300 XP", "50 XP" }, rows.Select(r => r.GetChildLabel("LabelExp").text));
			}
		}
	}
}
