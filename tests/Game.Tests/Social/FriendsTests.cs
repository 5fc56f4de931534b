using System.Linq;
using System.Net.Http;
using GameServer;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.UI.Friends;
using Xunit;

namespace Game.Tests.Social
{
	// The game logged in as one player; the other player acts through the web API, as its own client's FriendsApiRequests does.
	public class FriendsTests
	{
		static Account Other(GameRun run)
		{
			lock (run.Server.State.Sync)
			{
				return run.Server.State.CreateAccount("Pedro", "pedro@test", "secret", "MALE", "dev2", false);
			}
		}

		static JObject Call(GameRun run, Account who, string method, string path)
		{
			using (var http = new HttpClient())
			{
				var request = new HttpRequestMessage(HttpMethod.Post, run.Server.WebUrl + "/api" + path + (path.Contains('?') ? "&" : "?") + "talsavikToken=" + who.Token);
				request.Headers.Add("X-HTTP-Method-Override", method);
				if (method == "GET")
				{
					request.Method = HttpMethod.Get;
				}
				return JObject.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
			}
		}

		static bool Lists(GameRun run, Account who, long friend)
		{
			return Call(run, who, "GET", "/friends").Value<JArray>("values").Any(f => f["relationship"]["friend"].Value<long>("id") == friend);
		}

		static bool InFriendList(long id)
		{
			return FriendListManager.Instance.FriendList.GetListData().Any(f => f.Relationship.Friend.Id == id);
		}

		// The requests the friends panel's Requests tab shows.
		static int ReceivedShown()
		{
			return FriendListManager.Instance.WidgetFriendList.ContentNotifications.GetComponentsInChildren<FriendsNotificationElement>(true).Length;
		}

		// The other player asks; the friends panel opened on its Requests tab (as its tab button does) lists that request.
		static void OpenRequestsTab(GameRun run, Account me, Account other)
		{
			Call(run, other, "POST", "/friends/requests/" + me.Id);
			WidgetFriendList panel = FriendListManager.Instance.WidgetFriendList;
			panel.ShowWidget();
			run.RunUntil(() => false, 1);
			panel.GetComponentInChildren<TabWidget>().OnTabButtonSelected(panel.GetChildWidget<TabButton>("TabRequests"));
			Assert.True(run.RunUntil(() => ReceivedShown() == 1));
		}

		// The friends list the server sends (lobby.listfriends) puts the online friends in single-player rooms after those in
		// shared rooms, and orders those in single-player rooms by their week points.
		[Fact]
		public void FriendsInSinglePlayerRoomsSortByWeekPoints()
		{
			var list = new SFSArray();
			foreach (var (id, points, single) in new[] { (1L, 100L, true), (2L, 50L, true), (3L, 10L, false) })
			{
				var friend = new SFSObject();
				var room = new SFSObject();
				room.PutBool("g", single);
				friend.PutLong("id", id);
				friend.PutBool("online", true);
				friend.PutLongArray("p", new[] { points, 1L });
				friend.PutSFSObject("r", room);
				list.AddSFSObject(friend);
			}
			var parameters = new SFSObject();
			parameters.PutSFSArray("f", list);
			var player = new Player();
			player.AddFriends(parameters);
			Assert.Equal(new long[] { 3, 1, 2 }, player.Friends.Select(f => f.TalsavikId));
		}

		[Fact]
		public void RequestAndAcceptMakesBothFriends()
		{
			using (var run = new GameRun())
			{
				Account me = Connection.LoginTests.LogIn(run), other = Other(run);
				FriendListManager.SendFriendRequest(other.Id);
				Assert.True(run.RunUntil(() => FriendListManager.Instance.SentRequestList.GetListData().Any(r => r.User.Id == other.Id)));
				Assert.Equal(1, Call(run, other, "GET", "/friends/requests?start=-1&max=0&status=0&type=All").Value<int>("totalAmount"));
				Call(run, other, "PUT", "/friends/requests/" + me.Id + "?accept=true");
				// friend.accept reaches the sender, whose list then holds the other player.
				Assert.True(run.RunUntil(() => InFriendList(other.Id)));
				Assert.True(Lists(run, other, me.Id));
				Assert.Empty(FriendListManager.Instance.SentRequestList.GetListData());
			}
		}

		[Fact]
		public void RejectLeavesNeitherFriend()
		{
			using (var run = new GameRun())
			{
				Account me = Connection.LoginTests.LogIn(run), other = Other(run);
				OpenRequestsTab(run, me, other);
				FriendListManager.RejectFriendRequest(other.Id);
				Assert.True(run.RunUntil(() => Call(run, other, "GET", "/friends/requests").Value<JArray>("values").Count == 0));
				// The Requests tab drops the answered request, and its count follows.
				Assert.True(run.RunUntil(() => ReceivedShown() == 0 && FriendListManager.Instance.ReceivedNotificationsCount == 0));
				FriendListManager.Instance.RequestFriendList();
				run.RunUntil(() => false, 1);
				Assert.False(InFriendList(other.Id));
				Assert.False(Lists(run, other, me.Id));
			}
		}

		// Accepted on the Requests tab: the tab drops it at once, and the other player is a friend.
		[Fact]
		public void AcceptLeavesTheRequestsTab()
		{
			using (var run = new GameRun())
			{
				Account me = Connection.LoginTests.LogIn(run), other = Other(run);
				OpenRequestsTab(run, me, other);
				FriendListManager.AcceptFriendRequest(other.Id);
				Assert.True(run.RunUntil(() => ReceivedShown() == 0, 0.5f));
				Assert.True(run.RunUntil(() => InFriendList(other.Id)));
			}
		}

		// A friend logged in to the lobby's second host: the friend menu offers "Change room", which moves the game there.
		[Fact]
		public void ChangeRoomMovesToTheFriendsHost()
		{
			using (var run = new GameRun())
			using (var tcp = new System.Net.Sockets.TcpClient("127.0.0.1", run.Server.SecondSfsPort))
			{
				Account me = Connection.LoginTests.LogIn(run), other;
				Lobby.LobbyTests.LogInOther(run, tcp, "Pedro", out other);
				Call(run, other, "POST", "/friends/requests/" + me.Id);
				Call(run, me, "PUT", "/friends/requests/" + other.Id + "?accept=true");
				FriendListManager.Instance.RequestFriendList();
				Assert.True(run.RunUntil(() => InFriendList(other.Id)));
				var menu = GameRun.Find<WidgetFriendMenu>();
				menu.ActiveFriendMenu(FriendListManager.Instance.FriendList.GetListData().Single(f => f.Relationship.Friend.Id == other.Id));
				Button join = menu.GetChildButton("JoinButton");
				Assert.Equal("Change room", join.GetChildLabel("Label").text);
				join.OnTouched(join);
				Assert.True(run.RunUntil(() => GameClient.Instance.GetSmartfoxPort() == run.Server.SecondSfsPort
					&& GameController.Instance.Connection.IsConnectionReady() && run.Server.Sfs.FindSession(me.Id)?.Host == 2, 30));
			}
		}

		[Fact]
		public void BlockHidesTheUser()
		{
			using (var run = new GameRun())
			{
				Account me = Connection.LoginTests.LogIn(run), other = Other(run);
				Call(run, other, "POST", "/friends/requests/" + me.Id);
				Call(run, me, "PUT", "/friends/requests/" + other.Id + "?accept=true");
				FriendListManager.Instance.RequestFriendList();
				Assert.True(run.RunUntil(() => InFriendList(other.Id)));
				FriendListManager.BlockFriend(other.Id);
				Assert.True(run.RunUntil(() => FriendListManager.Instance.BlockedList.GetListData().Any(b => b.User.Id == other.Id)));
				Assert.False(InFriendList(other.Id));
				Assert.False(Lists(run, other, me.Id));
				// The blocked player can ask no more.
				Assert.Equal("blocked", Call(run, other, "POST", "/friends/requests/" + me.Id).Value<string>("error"));
			}
		}

		[Fact]
		public void NicknameChangeReachesTheProfile()
		{
			using (var run = new GameRun())
			{
				Account me = Connection.LoginTests.LogIn(run);
				GameClient.Instance.RequestChangeNickName("M");
				GameClient.Instance.RequestChangeNickName("Mariela");
				Assert.True(run.RunUntil(() => GameClient.Instance.Player.UserVariables.NickName == "Mariela"));
				lock (run.Server.State.Sync)
				{
					Assert.Equal("Mariela", me.Nick);
				}
				// The own profile shows the player's name (not the placeholder) with the nick beside it.
				GameClient.Instance.RequestUserProfile(me.Id);
				PopupUserProfile profile = run.WaitForPopup<PopupUserProfile>();
				Assert.True(run.RunUntil(() => profile.GetChildLabel("LabelUserName").text == "Mariela"));
				Assert.Equal("(Mariela)", profile.GetChildLabel("LabelNickName").text);
			}
		}
	}
}
