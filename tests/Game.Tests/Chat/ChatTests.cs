using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using GameServer;
using Sfs2X.Entities.Data;
using Sfs2X.Protocol;
using TaldaRio;
using Xunit;

namespace Game.Tests.Chat
{
	public class ChatTests
	{
		// A second player on its own SmartFox connection, in the lobby's chat group.
		sealed class OtherPlayer : System.IDisposable
		{
			public readonly Account Account;
			readonly TcpClient tcp;
			readonly StreamWriter writer;
			readonly StreamReader reader;

			public OtherPlayer(GameRun run, string nick)
			{
				// ReceiveTimeout is in milliseconds, so a read in NextMessage that waits more than
				// 10 seconds throws instead of hanging the test.
				tcp = new TcpClient("127.0.0.1", run.Server.SfsPort) { ReceiveTimeout = 10000 };
				writer = Lobby.LobbyTests.LogInOther(run, tcp, nick, out Account);
				reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
				var group = SFSObject.NewInstance();
				group.PutUtfString("groupId", "chats");
				// Subscribing to the "chats" group is what puts this player where the game's chat
				// lines are delivered.
				Send("subscribeRoomGroup", group);
			}

			public void Say(string text)
			{
				var message = SFSObject.NewInstance();
				message.PutUtfString("m", text);
				// The locale tag comes from the game's current locale, so both sides use one chat
				// locale.
				message.PutUtfString("l", LocaleCodes.LocaleCodeChat(Locales.Instance.LocaleCode));
				var ext = SFSObject.NewInstance();
				ext.PutUtfString("cmd", "lobby.message");
				ext.PutSFSObject("params", message);
				Send("ext", ext);
			}

			// The next chat message that reaches this player.
			public ISFSArray NextMessage()
			{
				// Reads one line per pass and skips every other command, such as joins and
				// variable updates. The loop only ends on a lobby.message response or when the
				// read timeout throws.
				while (true)
				{
					ISFSObject msg = WireCodec.Decode(reader.ReadLine());
					ISFSObject p = msg.GetSFSObject("p");
					// The && stops before p is touched on frames whose command is not
					// extensionResponse.
					if (msg.GetUtfString("c") == "extensionResponse" && p.GetUtfString("cmd") == "lobby.message")
						return p.GetSFSObject("params").GetSFSArray("d");
				}
			}

			void Send(string command, ISFSObject p)
			{
				Lobby.LobbyTests.Send(writer, command, p);
			}

			public void Dispose()
			{
				tcp.Close();
			}
		}

		static WidgetChat LobbyChat(GameRun run)
		{
			Connection.LoginTests.LogIn(run);
			Assert.True(run.RunUntil(() => GameClient.Instance.ChatSubscribed));
			// Returns only after ChatSubscribed, so the widget is already fed by the chat group.
			return GameController.Instance.CurrentScene.ChatWidget;
		}

		static string[] Shown(WidgetChat chat)
		{
			// An entry with no sender name formats as ":text", which the blocked-user test filters
			// out.
			return chat.queuedMessages.Select(m => m.SenderName + ":" + m.Message).ToArray();
		}

		// A message typed into the chat reaches the other player with the sender's nick and id; the field is cleared.
		[Fact]
		public void TypedMessageReachesTheOtherPlayerWithTheSendersNick()
		{
			using (var run = new GameRun())
			{
				WidgetChat chat = LobbyChat(run);
				Account me;
				lock (run.Server.State.Sync)
				{
					// Single() also asserts that the game's own session is the only one before the
					// other player connects.
					me = run.Server.Sfs.Sessions.Single().Account;
				}
				using (var pedro = new OtherPlayer(run, "Pedro"))
				{
					run.RunUntil(() => false, 0.5f);
					TextField field = chat.GetChildWidget<TextField>("ChatInputField");
					field.SetText("hello Pedro");
					// Calls the Done handler directly, as pressing Done would, which sends the
					// text and clears the field.
					field.OnDoneDelegate(field);
					run.RunUntil(() => false, 0.5f);

					// NextMessage blocks without running frames, so the message must already have
					// gone out during the 0.5 s above.
					ISFSArray d = pedro.NextMessage();
					Assert.Equal("hello Pedro", d.GetUtfString(0));
					Assert.Equal(me.Nick, d.GetSFSArray(4).GetUtfString(1));
					Assert.Equal(me.Id, d.GetSFSArray(4).GetLong(6));
					Assert.Equal(string.Empty, field.GetText());
				}
			}
		}

		// Two players talk; the one this user blocked is not shown, the other one is.
		[Fact]
		public void BlockedUsersMessagesAreNotShown()
		{
			using (var run = new GameRun())
			{
				WidgetChat chat = LobbyChat(run);
				long me = run.Server.Sfs.Sessions.Single().Account.Id;
				using (var pedro = new OtherPlayer(run, "Pedro"))
				using (var juan = new OtherPlayer(run, "Juan"))
				{
					lock (run.Server.State.Sync)
					{
						// The ban is added only on the server. The client learns of it through
						// RequestBlockedList, so the list is fetched and awaited before anyone
						// speaks.
						run.Server.Social.Bans.Add(new GameServer.Social.Link { From = me, To = pedro.Account.Id });
					}
					FriendListManager.Instance.RequestBlockedList();
					Assert.True(run.RunUntil(() => FriendListManager.Instance.BlockedList.GetListData().Count == 1));
					pedro.Say("you will not read this");
					juan.Say("hi there");
					Assert.True(run.RunUntil(() => chat.queuedMessages.Any(m => m.SenderName == "Juan")));
					// Pedro spoke before Juan, so after Juan's line arrives plus half a second,
					// any line from Pedro would have shown by now.
					run.RunUntil(() => false, 0.5f);
					Assert.Equal(new[] { "Juan:hi there" }, Shown(chat).Where(s => !s.StartsWith(":")));
				}
			}
		}

		// The chat's report button, the rules, the report with the user's words: the server records the chat text.
		[Fact]
		public void ReportReachesTheServerWithTheChatText()
		{
			using (var run = new GameRun())
			{
				WidgetChat chat = LobbyChat(run);
				using (var pedro = new OtherPlayer(run, "Pedro"))
				{
					pedro.Say("nasty words");
					Assert.True(run.RunUntil(() => chat.queuedMessages.Any(m => m.SenderName == "Pedro")));
					Button report = chat.GetChildButton("ReportButton");
					report.OnTouched(report);
					Assert.True(run.RunUntil(() => GameRun.Find<PopupRules>() != null));
					Button rules = GameRun.Find<PopupRules>().GetChildButton("ButtonReport");
					rules.OnTouched(rules);
					Assert.True(run.RunUntil(() => GameRun.Find<PopupReportChat>() != null));
					PopupReportChat popup = GameRun.Find<PopupReportChat>();
					popup.GetChildWidget<TextField>("TextFieldUserMessage").SetText("Pedro insults");
					Button send = popup.GetChildButton("ButtonYes");
					send.OnTouched(send);
					// Counting under the lock waits until the report is stored, not just sent.
					Assert.True(run.RunUntil(() => { lock (run.Server.State.Sync) { return run.Server.Chat.Reports.Count == 1; } }));
					GameServer.Chat.Report sent = run.Server.Chat.Reports.Single();
					Assert.Equal("Pedro insults", sent.Message);
					Assert.Contains("Pedro:nasty words\n", sent.ChatText);
					// The chat text also maps each sender's nick to an id, as "Pedro=<id>".
					Assert.Contains("Pedro=" + pedro.Account.Id, sent.ChatText);
				}
			}
		}
	}
}
