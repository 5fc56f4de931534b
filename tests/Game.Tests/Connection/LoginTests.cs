using GameServer;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.Connection
{
	public class LoginTests
	{
		// A returning player: the account exists on the server and its platform token is saved on the device.
		internal static Account SavedAccount(GameRun run)
		{
			Account account;
			lock (run.Server.State.Sync)
			{
				account = run.Server.State.CreateAccount("Maria", "maria@test", "secret", "FEMALE", "dev1", false);
			}
			// Must run before run.Start, as LogIn and RefusedLogin do, so the token is in place
			// when the game starts.
			PlayerPrefs.SetString("talsavikToken", account.Token);
			return account;
		}

		// The login scene's chain runs to the end: SmartFox login, user variables, lobby room joined, lobby scene shown.
		internal static Account LogIn(GameRun run)
		{
			Account account = SavedAccount(run);
			run.Start();
			// The ?. and == true turn the first frames, before GameController or its Connection
			// exist, into false instead of a null failure.
			Assert.True(run.RunUntil(() => GameController.Instance?.Connection?.IsConnectionReady() == true
				&& GameController.Instance.IsLobby && !Traveler.IsTraveling, 30));
			return account;
		}

		[Fact]
		public void SavedTokenLogsInAndTheLoginFillsThePlayer()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					// The value is set on the server, so the later assertion on
					// client.MinCoinsGame shows that the login carried it.
					run.Server.State.MinCoinsGame = 250;
				}
				Account account = LogIn(run);
				var client = GameClient.Instance;
				Assert.True(client.IsLoggedIn);
				Assert.Equal(run.Server.SfsPort, client.GetSmartfoxPort());
				Assert.Equal(Player.GenderType.Female, client.Player.Gender);
				Assert.True(client.Player.AccountValidated);
				Assert.Equal(250, client.MinCoinsGame);
				Assert.Equal(5000, client.InitialCoins);
				Assert.Equal(account.Id, client.Player.UserVariables.TalsavikId);
				Assert.Equal("Maria", client.Player.UserVariables.NickName);
				Assert.Equal(5000, client.Player.UserVariables.Coins);
			}
		}

		// The socket drops as on a network failure (the game's own KillConnection); the client reconnects on its own.
		static void KillConnection()
		{
			// Reflection on a non-public instance method: if it is renamed, GetMethod returns null
			// and the call throws.
			typeof(GameClient).GetMethod("KillConnection", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(GameClient.Instance, null);
		}

		[Fact]
		public void DroppedConnectionResumesTheSameSession()
		{
			using (var run = new GameRun())
			{
				Account account = LogIn(run);
				// The session id is kept so that the id found after the drop can tell a resumed
				// session from a new login.
				int id = run.Server.Sfs.FindSession(account.Id).Id;
				KillConnection();
				run.RunUntil(() => false, 3);
				Assert.True(GameController.Instance.Connection.IsConnectionReady());
				Assert.Equal(id, run.Server.Sfs.FindSession(account.Id).Id);
				lock (run.Server.State.Sync)
				{
					account.Coins = 1234;
					// A push after the drop that reaches the client shows that the resumed
					// connection still gets user variables.
					run.Server.Sfs.PushUserVars(account);
				}
				Assert.True(run.RunUntil(() => GameClient.Instance.Player.UserVariables.Coins == 1234, 10));
			}
		}

		// A reconnection that the server refuses is a lost connection: the player is told, and Retry logs in again.
		[Fact]
		public void RefusedReconnectionIsALostConnectionAndRetryLogsIn()
		{
			using (var run = new GameRun())
			{
				Account account = LogIn(run);
				int id = run.Server.Sfs.FindSession(account.Id).Id;
				// With zero seconds the server keeps no session to resume, so the reconnection is
				// refused.
				run.Server.Sfs.ReconnectionSeconds = 0;
				KillConnection();
				Assert.True(run.RunUntil(() => GameRun.Find<PopupGeneric>() != null, 20));
				Assert.Equal(Locales.Instance.Get("ConnectionUI.ConnectionLost"), GameRun.Find<PopupGeneric>().GetChildLabel("LabelDesc").text);
				Assert.False(GameClient.Instance.IsLoggedIn);
				run.RunUntil(() => false, 1);
				Program.Click("PopupGeneric/ButtonAccept");
				Assert.True(run.RunUntil(() => GameController.Instance.Connection.IsConnectionReady(), 30));
				// A different session id shows that Retry made a fresh login rather than a resume.
				Assert.NotEqual(id, run.Server.Sfs.FindSession(account.Id).Id);
			}
		}

		[Fact]
		public void RefusedLoginDisconnectsAndTellsThePlayer()
		{
			using (var run = new GameRun())
			{
				SavedAccount(run);
				lock (run.Server.State.Sync)
				{
					// Set before Start to a game name the server refuses, so the first login
					// fails.
					run.Server.State.GameName = "closed";
				}
				run.Start();
				Assert.True(run.RunUntil(() => GameRun.Find<PopupGeneric>() != null, 30));
				Assert.Equal(Locales.Instance.Get("ConnectionUI.SFSLoginError"), GameRun.Find<PopupGeneric>().GetChildLabel("LabelDesc").text);
				Assert.False(GameClient.Instance.IsLoggedIn);
				Assert.False(GameClient.Instance.IsConnected);
				// No running job means the login chain stopped instead of retrying.
				Assert.False(GameController.Instance.Connection.HasRunningJob());
			}
		}
	}
}
