using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using GameServer;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Settings;
using UnityEngine;
using Xunit;

namespace Game.Tests.Settings
{
	public class AudioAdminTests
	{
		// A returning player past the lobby tutorial (kept in the account's settings on the server), no campaign popup in the way.
		static Account NewPlayer(GameRun run)
		{
			Account account = Connection.LoginTests.SavedAccount(run);
			lock (run.Server.State.Sync)
			{
				account.IsNew = false;
				run.Server.State.Campaigns.Clear();
				account.Configs[run.Server.State.GameId + "/" + run.Server.State.GameName + "/prefs"] =
					"{\"metadata\":{\"nounce\":5},\"tutorial\":{\"step\":3,\"stepInGame\":0}}";
			}
			return account;
		}

		static string ServerConfig(GameRun run, Account account)
		{
			lock (run.Server.State.Sync)
				return account.Configs[run.Server.State.GameId + "/" + run.Server.State.GameName + "/prefs"];
		}

		// The lobby's settings button, clicked once nothing is over the lobby (a popup that opens late takes the touch).
		internal static void OpenSettings(GameRun run)
		{
			for (int i = 0; i < 3 && GameRun.Find<PopupConfiguration>() == null; i++)
			{
				foreach (var popup in UnityEngine.Object.FindObjectsOfType<Popup>())
					popup.Close();
				run.RunUntil(() => false, 1);
				Program.Click("LobbyScene/ButtonSettings");
				run.RunUntil(() => GameRun.Find<PopupConfiguration>() != null, 5);
			}
			Assert.NotNull(GameRun.Find<PopupConfiguration>());
		}

		static void EnterLobby(GameRun run)
		{
			run.Start();
			Assert.True(run.RunUntil(() => GameController.Instance?.Connection?.IsConnectionReady() == true
				&& GameController.Instance.IsLobby && !Traveler.IsTraveling && GameRun.Find<PopupLoading>() == null, 40));
			run.RunUntil(() => false, 1);
		}

		// The sound box of the configuration switches effects off, saved and synced on resume; the next start (same device,
		// same account) keeps them off.
		[Fact]
		public void SoundToggleSurvivesARestart()
		{
			Account account;
			string dataDir;
			using (var run = new GameRun())
			{
				account = NewPlayer(run);
				EnterLobby(run);
				dataDir = run.DataDir;
				OpenSettings(run);
				Assert.True(AudioManager.Instance.IsSfxEnabled());
				Program.Click("PopupConfiguration/ButtonSound");
				Assert.False(AudioManager.Instance.IsSfxEnabled());
				Assert.False(AudioUserSettings.IsSfxEnabled);
				// The game saves and syncs a changed setting when it comes back from the background (or travels).
				EngineLoop.Pause(true);
				EngineLoop.Pause(false);
				Assert.True(run.RunUntil(() => ServerConfig(run, account).Contains("\"fx\":false"), 10));
			}
			using (var run = new GameRun(dataDir: dataDir))
			{
				lock (run.Server.State.Sync)
				{
					run.Server.State.Accounts.Add(account);
					run.Server.State.Campaigns.Clear();
				}
				PlayerPrefs.SetString("talsavikToken", account.Token);
				EnterLobby(run);
				Assert.False(AudioManager.Instance.IsSfxEnabled());
				Assert.True(AudioManager.Instance.IsMusicEnabled());
			}
		}

		// The lobby's music comes from the common audio bundle the server lists; the configuration's music box mutes it.
		[Fact]
		public void MusicToggleMutesTheLobbyMusic()
		{
			using (var run = new GameRun())
			{
				NewPlayer(run);
				EnterLobby(run);
				Func<AudioSource> music = () => UnityEngine.Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.clip != null && a.clip.name == "MusicLobby");
				Assert.True(run.RunUntil(() => music()?.isPlaying == true && music().volume > 0f));
				OpenSettings(run);
				Program.Click("PopupConfiguration/ButtonMusic");
				Assert.True(run.RunUntil(() => music().volume == 0f, 5));
			}
		}

		// An admin opens the admin menu from the configuration, starts the admin server and connects the remote client to it
		// over loopback; once the server subscribes the client, the client's log lines reach the server and are answered.
		[Fact]
		public void RemoteAdminClientStreamsALogLineThroughTheServer()
		{
			using (var run = new GameRun())
			{
				NewPlayer(run).Admin = true;
				EnterLobby(run);
				try
				{
					OpenSettings(run);
					Program.Click("PopupConfiguration/ButtonAdminMenu");
					Assert.True(AdminMenu.IsOpen());
					Program.Click("Start admin server");
					Assert.True(GameClient.Instance.IsAdminServerActive());
					Program.Click("Remote admin client (A)");
					Program.Type("IpInput", "127.0.0.1");
					Program.Type("PortInput", NetAdminServer.ADMIN_SERVER_PORT.ToString());
					Program.Click("Connect");
					var server = (NetAdminServer)typeof(GameClient).GetField("adminServer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameClient.Instance);
					Assert.True(run.RunUntil(() => server.ConnectedClients == 1, 10));

					var atServer = new List<string>();
					var atClient = new List<NetAdminServer.AdminServerMessageType>();
					server.OnClientReceiveData += (c, m) => atServer.Add((string)((NetAdminServer.NetAdminMessage)m).Data["message"]);
					AdminRemoteClientMenu.Client.OnReceiveData += m => atClient.Add(((NetAdminServer.NetAdminMessage)m).MessageType);
					server.Broadcast(new NetAdminServer.NetAdminMessage(NetAdminServer.AdminServerMessageType.RemoteLog_Subscribe));
					Assert.True(run.RunUntil(() => atClient.Contains(NetAdminServer.AdminServerMessageType.RemoteLog_Subscribe), 10));
					Debug.Log("remote line 42");
					Assert.True(run.RunUntil(() => atServer.Contains("remote line 42") && atClient.Contains(NetAdminServer.AdminServerMessageType.Success), 10));
					// A peer whose frame header claims a gigabyte is dropped at once, not waited for.
					using (var peer = new TcpClient("127.0.0.1", NetAdminServer.ADMIN_SERVER_PORT))
					{
						var dropped = new List<Exception>();
						server.OnClientReceiveError += dropped.Add;
						Assert.True(run.RunUntil(() => server.ConnectedClients == 2, 10));
						peer.GetStream().Write(BitConverter.GetBytes(2).Concat(BitConverter.GetBytes(1 << 30)).ToArray(), 0, 8);
						Assert.True(run.RunUntil(() => dropped.Count == 1, 10));
					}
				}
				finally
				{
					CloseRemoteAdmin();
				}
			}
		}

		// A page of the admin menu, opened from the configuration as an admin does.
		static void OpenAdminPage(GameRun run, string title)
		{
			OpenSettings(run);
			Program.Click("PopupConfiguration/ButtonAdminMenu");
			Program.Click(title);
		}

		// The performance page counts the textures loaded (the lobby's background and images), not only those in the scene.
		[Fact]
		public void PerformancePageCountsTheLoadedTextures()
		{
			using (var run = new GameRun())
			{
				NewPlayer(run).Admin = true;
				EnterLobby(run);
				OpenAdminPage(run, "Performance");
				string line = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Select(t => t.text).FirstOrDefault(t => t.StartsWith("UnityEngine.Texture2D "));
				Assert.Matches(@" Count:[1-9]", line);
			}
		}

		// The campaign tester knocks the decision point picked in its list: the server's campaign there is decided (the
		// client declines a native one at once).
		[Fact]
		public void CampaignTesterKnocksThePickedPoint()
		{
			using (var run = new GameRun())
			{
				Account account = NewPlayer(run);
				lock (run.Server.State.Sync)
				{
					account.Admin = true;
					run.Server.State.CampaignsV2 = true;
					run.Server.State.Campaigns.Add(new Campaign { Id = 2, Point = "NO_COINS", Title = "Starter pack", Pack = run.Server.State.Packs[1] });
				}
				EnterLobby(run);
				OpenAdminPage(run, "Campaign Tester");
				Program.Type("DecisionPointDropdown", "NO_COINS");
				Program.Click("Knock decision point");
				Assert.True(run.RunUntil(() => { lock (run.Server.State.Sync) { return run.Server.Campaigns.Records.Any(r => r.CampaignId == 2 && r.Decision == 1); } }));
			}
		}

		// The match page joins the waiting room it names (room.match), here the one a second player created.
		[Fact]
		public void MatchPageJoinsTheNamedRoom()
		{
			using (var run = new GameRun())
			{
				NewPlayer(run).Admin = true;
				EnterLobby(run);
				Account owner;
				using (var tcp = new TcpClient("127.0.0.1", run.Server.SfsPort))
				{
					StreamWriter writer = Lobby.LobbyTests.LogInOther(run, tcp, "Pedro", out owner);
					var game = SFSObject.NewInstance();
					game.PutInt("numUsers", 4);
					var ext = SFSObject.NewInstance();
					ext.PutUtfString("cmd", "room.new");
					ext.PutSFSObject("params", game);
					Lobby.LobbyTests.Send(writer, "ext", ext);
					string room = null;
					Assert.True(run.RunUntil(() => { lock (run.Server.State.Sync) { room = run.Server.Sfs.FindSession(owner.Id)?.Rooms.SingleOrDefault()?.Name; } return room != null; }));
					OpenAdminPage(run, "Match");
					Program.Type("InputMatch", room);
					Program.Click("ButtonMatch");
					Assert.True(run.RunUntil(() => GameRun.Find<PopupWaitingUsers>() != null, 30));
				}
			}
		}

		static void CloseRemoteAdmin()
		{
			if (GameRun.Find<AdminRemoteClientMenu>() != null)
				Program.Click("Disconnect");
			GameClient.Instance?.StopAdminServer();
		}
	}
}
