/*
 * Drives the logged-in client through the lobby's play now, create game, invitation and pairs
 * partner flows against the server held by GameRun, then checks that server's rooms under its Sync
 * lock. Each test logs in through Connection.LoginTests.LogIn, acts on the client, and polls with
 * RunUntil until the expected scene or popup shows. Extra players are raw TCP clients. LogInOther
 * creates their account and sends their login. Send wraps any request as a "c"/"p" object, encodes
 * it with WireCodec and writes it as one line.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using GameServer;
using Sfs2X.Entities.Data;
using Sfs2X.Protocol;
using TaldaRio;
using Xunit;

namespace Game.Tests.Lobby
{
	/// <summary>
	/// Each test makes its own GameRun and disposes it through using.
	/// </summary>
	public class LobbyTests
	{
		/// <summary>
		/// Logs in with the shared connection helper and casts the scene it leaves to the lobby;
		/// the cast throws if another scene type is current.
		/// </summary>
		static LobbyScene LoggedInLobby(GameRun run)
		{
			Connection.LoginTests.LogIn(run);
			return (LobbyScene)GameController.Instance.CurrentScene;
		}

		/// <summary>
		/// Single throws unless the server holds exactly one session, so this only fits while the
		/// logged-in client is the sole connection; the invite test finds the second session by
		/// account id instead.
		/// </summary>
		static Session SessionOf(GameRun run)
		{
			return run.Server.Sfs.Sessions.Single();
		}

		// The lobby's play now button: room.play, the room joined, the travel to the bingo scene.
		[Fact]
		public void PlayNowJoinsABingoRoom()
		{
			using (var run = new GameRun())
			{
				LoggedInLobby(run).OnPlayNowRequest();
				Assert.True(run.RunUntil(() => GameController.Instance.CurrentScene is BingoGameScene && !Traveler.IsTraveling, 30));
				// Server state is read under its Sync lock, so the server cannot change the
				// session's rooms while the asserts run.
				lock (run.Server.State.Sync)
				{
					// The session must be in exactly one room, and a game room; without a game the
					// single room is a non-game one, as the coins test shows.
					Room room = SessionOf(run).Rooms.Single();
					Assert.True(room.IsGame);
					// The server's room id and the client's last joined room must agree.
					Assert.Equal(room.Id, GameClient.Instance.GetLastJoinedRoom().Id);
					// Play now leaves 0 under the "bel" setting, where the created room below
					// holds 1500 under the same key.
					Assert.Equal(0, Rooms.Settings(room).GetLong("bel"));
				}
			}
		}

		/// <summary>
		/// Opens the create game popup, dismisses the system popup over it, and finds the create
		/// popup again once that popup has gone.
		/// </summary>
		static PopupCreateGame OpenCreateGame(GameRun run, LobbyScene lobby)
		{
			lobby.OpenPopupCreateGame();
			Assert.True(run.RunUntil(() => GameRun.Find<PopupCreateGame>() != null));
			// A player not on Facebook is reminded to log in with it: close the reminder.
			Assert.True(run.RunUntil(() => GameRun.Find<PopupSystem>() != null));
			GameRun.Find<PopupSystem>().Close();
			// Waiting for the reminder to go means a later Find<PopupSystem> can only match a new
			// popup, such as the error in the coins test.
			Assert.True(run.RunUntil(() => GameRun.Find<PopupSystem>() == null));
			return GameRun.Find<PopupCreateGame>();
		}

		// Create game with four players at the bet shown: room.new carries both, the owner waits in the room.
		[Fact]
		public void CreateGameSendsTheBetAndModeAndWaitsInTheRoom()
		{
			using (var run = new GameRun())
			{
				PopupCreateGame popup = OpenCreateGame(run, LoggedInLobby(run));
				CheckBox four = popup.GetChildCheckBox("CheckBoxPlayers4");
				// Touching the four players box sets the room size; the server room must then have
				// MaxUsers 4.
				four.OnTouched(four);
				// The bet is read as shown before creating, and is then compared text for text
				// with the waiting popup's bet label.
				string bet = popup.GetChildLabel("LabelBetPrice").text;
				Button create = popup.GetChildButton("ButtonCreate");
				create.OnTouched(create);
				Assert.True(run.RunUntil(() => GameRun.Find<PopupWaitingUsers>() != null, 30));
				Assert.Equal(bet, GameRun.Find<PopupWaitingUsers>().GetChildLabel("LabelBetValue").text);
				lock (run.Server.State.Sync)
				{
					Room room = SessionOf(run).Rooms.Single();
					Assert.Equal(4, room.MaxUsers);
					Assert.Equal(1500, Rooms.Settings(room).GetLong("bel"));
					// The "o" setting must equal the creating session's id.
					Assert.Equal(SessionOf(run).Id, Rooms.Settings(room).GetInt("o"));
				}
			}
		}

		// A bet above the coins held: the server refuses it and the code's not-enough-coins message shows; no room.
		[Fact]
		public void TooHighABetGetsTheNotEnoughCoinsWarning()
		{
			using (var run = new GameRun())
			{
				PopupCreateGame popup = OpenCreateGame(run, LoggedInLobby(run));
				lock (run.Server.State.Sync)
				{
					// Coins are lowered on the server only after the popup is open, so the request
					// goes out with the popup's bet and the refusal has to come from the server.
					SessionOf(run).Account.Coins = 1000;
				}
				Button create = popup.GetChildButton("ButtonCreate");
				create.OnTouched(create);
				Assert.True(run.RunUntil(() => GameRun.Find<PopupSystem>() != null, 30));
				Assert.Equal(Locales.Instance.Get("PopupSystem.ErrorMessage.2"), GameRun.Find<PopupSystem>().GetChildLabel("LabelText").text);
				lock (run.Server.State.Sync)
				{
					// The session's only room is still a non-game room, so no game room was
					// joined.
					Assert.False(SessionOf(run).Rooms.Single().IsGame);
				}
			}
		}

		// A second player on its own connection challenges the logged-in one: the dialog opens, accepting joins the room.
		[Fact]
		public void AnInviteReceivedOpensItsDialogAndTheAnswerReachesTheServer()
		{
			using (var run = new GameRun())
			{
				LoggedInLobby(run);
				Account inviter;
				// A second TCP connection to the server's SmartFox port plays the inviter; leaving
				// the using closes it.
				using (var tcp = new TcpClient("127.0.0.1", run.Server.SfsPort))
				{
					StreamWriter writer = LogInOther(run, tcp, "Pedro", out inviter);
					var invite = SFSObject.NewInstance();
					// The invitee is the logged-in player's nick, so the invite reaches this
					// client.
					invite.PutUtfStringArray("invitees", new[] { "Maria" });
					var ext = SFSObject.NewInstance();
					ext.PutUtfString("cmd", "room.invite");
					ext.PutSFSObject("params", invite);
					// Sent as an "ext" command whose "cmd" names the request and whose "params"
					// carry its arguments.
					Send(writer, "ext", ext);

					Assert.True(run.RunUntil(() => GameRun.Find<PopupGeneric>() != null, 30));
					PopupGeneric dialog = GameRun.Find<PopupGeneric>();
					Assert.Equal(Locales.Instance.Get("PopupGeneric.ChallengeReceiveDesc", "Pedro", 2, 100L), dialog.GetChildLabel("LabelDesc").text);
					dialog.buttonAccept.OnTouched(dialog.buttonAccept);
					Assert.True(run.RunUntil(() => GameController.Instance.CurrentScene is BingoGameScene && !Traveler.IsTraveling, 30));
					lock (run.Server.State.Sync)
					{
						// Two sessions now exist, so the inviter's is found by account id; its one
						// room must list the inviter then the invitee, in that order.
						Room room = run.Server.Sfs.FindSession(inviter.Id).Rooms.Single();
						Assert.Equal(new[] { "Pedro", "Maria" }, room.Users.Select(u => u.Name));
					}
				}
			}
		}

		// A pairs game's owner picks a player who is not across as partner: game.partner reaches the server and that seat shows it.
		[Fact]
		public void PickingAPartnerInAPairsGameShowsItOnThatSeat()
		{
			using (var run = new GameRun())
			{
				LoggedInLobby(run);
				// Requests a 4-player room directly through GameClient, skipping the create popup
				// and its reminder.
				GameClient.Instance.RequestNewRoom(4, 1500, false, false, true, false, new string[0], null);
				Assert.True(run.RunUntil(() => GameRun.Find<PopupWaitingUsers>() != null, 30));
				// Connections are kept open while the room fills and closed at the end.
				var tcps = new List<TcpClient>();
				Account ana = null;
				foreach (string nick in new[] { "Ana", "Luis" })
				{
					Account a;
					var tcp = new TcpClient("127.0.0.1", run.Server.SfsPort);
					tcps.Add(tcp);
					StreamWriter writer = LogInOther(run, tcp, nick, out a);
					// The first pass sets ana; ?? leaves it unchanged on later passes.
					ana = ana ?? a;
					var join = SFSObject.NewInstance();
					// Joins by the name of the room the client last joined, the owner's room.
					join.PutUtfString("nameRoom", GameClient.Instance.GetLastJoinedRoom().Name);
					var ext = SFSObject.NewInstance();
					ext.PutUtfString("cmd", "room.join");
					ext.PutSFSObject("params", join);
					Send(writer, "ext", ext);
					// Each player must appear in a seat box before the next one joins, so the
					// seats fill in a known order.
					Assert.True(run.RunUntil(() => GameRun.Find<PopupWaitingUsers>().GetComponentsInChildren<WaitingUsersPlayerBoxWidget>().Any(b => b.GetTalsavikId() == a.Id), 30));
				}
				WaitingUsersPlayerBoxWidget[] seats = GameRun.Find<PopupWaitingUsers>().GetComponentsInChildren<WaitingUsersPlayerBoxWidget>();
				// seats[2] is the seat across, which starts checked; seats[1] must hold the first
				// joiner.
				CheckBox across = seats[2].GetChildCheckBox("CheckboxSelect"), seat1 = seats[1].GetChildCheckBox("CheckboxSelect");
				Assert.True(across.IsChecked());
				Assert.Equal(ana.Id, seats[1].GetTalsavikId());
				// A condition that is never true just runs the game to the limit, letting the
				// popup settle before the click.
				run.RunUntil(() => false, 2);
				Program.Click("PopupWaitingUsers/WidgetWaitingUsersPairs(Clone)/Seat1/CheckboxSelect");
				// Seat 1 becomes checked and the seat across unchecked, so only one partner is
				// selected at a time.
				Assert.True(run.RunUntil(() => seat1.IsChecked() && !across.IsChecked(), 30));
				lock (run.Server.State.Sync)
				{
					// The room is found by name among all server rooms; its "pa" setting must hold
					// the chosen player's account id.
					Assert.Equal(ana.Id, Rooms.Settings(run.Server.State.Rooms.Single(r => r.Name == GameClient.Instance.GetLastJoinedRoom().Name)).GetLong("pa"));
				}
				tcps.ForEach(t => t.Close());
			}
		}

		// Another player, with an account made for it, logged in on its own SmartFox connection; its requests go through the writer.
		internal static StreamWriter LogInOther(GameRun run, TcpClient tcp, string nick, out Account account)
		{
			lock (run.Server.State.Sync)
			{
				// The account is created on the server first, so its token exists for the login
				// below; the mail and device fields come from the nick.
				account = run.Server.State.CreateAccount(nick, nick + "@test", "secret", "MALE", "dev-" + nick, false);
			}
			// UTF-8 without a byte order mark, auto-flush and "\n" line ends make each WriteLine
			// reach the server at once as one line.
			var writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
			var login = SFSObject.NewInstance();
			login.PutUtfString("zone", run.Server.State.GameName);
			login.PutUtfString("user", nick);
			// The account's token goes in as the password.
			login.PutUtfString("pass", account.Token);
			Send(writer, "login", login);
			// The login reply is not read here; callers wait on client or server state instead.
			return writer;
		}

		/// <summary>
		/// Builds {"c": command, "p": params}; for example, LogInOther sends c = "login" with the
		/// zone, nick and token in p.
		/// </summary>
		internal static void Send(StreamWriter writer, string command, ISFSObject p)
		{
			var msg = SFSObject.NewInstance();
			msg.PutUtfString("c", command);
			msg.PutSFSObject("p", p);
			writer.WriteLine(WireCodec.Encode(msg));
		}
	}
}
