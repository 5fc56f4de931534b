using System.Linq;
using GameServer;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Start
{
	public class StartTests
	{
		const string GuestButton = "LoginScene/LoginButtons/GuestGroup/ButtonGuestLogin";
		const string CoinsLabel = "LobbyScene/TopMenu/EconomyInfo/Coins/LabelNumCoins";

		static bool Active(string path)
		{
			return GameObject.Find("/" + path) != null;
		}

		static Account OnlyAccount(Server server)
		{
			lock (server.State.Sync)
			{
				return server.State.Accounts.Single();
			}
		}

		static bool CoinsShown(Server server)
		{
			return Active(CoinsLabel) && GameObject.Find("/" + CoinsLabel).GetComponent<tk2dTextMesh>().text == OnlyAccount(server).Coins.ToStringLocale();
		}

		// From StartupScene to the login scene, the Guest button, then the lobby showing the server's coins.
		static void StartAsGuest(GameRun run, Server server)
		{
			run.Start();
			// The scene's start has bound the button, its login chain has found no saved account, the travel is over.
			Assert.True(run.RunUntil(() => Active(GuestButton) && GameObject.Find("/" + GuestButton).GetComponent<Button>().OnTouched != null && !Traveler.IsTraveling, 30));
			Program.Click(GuestButton);
			Assert.True(run.RunUntil(() => CoinsShown(server), 30));
		}

		// The same device started again: the game quits, then starts on its data folder against the same server.
		static GameRun Restart(GameRun first)
		{
			EngineLoop.Quit();
			var run = new GameRun(false, first.DataDir);
			Prefs.Set(AdminGameMenu.GetPropKey("hosturl"), first.Server.WebUrl);
			return run;
		}

		[Fact]
		public void GuestButtonRegistersAndTheLobbyShowsTheServersCoins()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					run.Server.State.InitialCoins = 7321;
				}
				StartAsGuest(run, run.Server);
				Account guest = OnlyAccount(run.Server);
				Assert.Equal(guest.Id, GameClient.Instance.Player.UserVariables.TalsavikId);
				Assert.Equal(guest.Email, PlayerPrefs.GetString("guest.email"));
			}
		}

		// A second start logs in by the saved token; once the server no longer knows the token, the Guest button
		// logs in with the saved guest e-mail and password. The server keeps one account throughout.
		[Fact]
		public void LaterStartsLogInWithTheStoredAccount()
		{
			using (var first = new GameRun())
			{
				StartAsGuest(first, first.Server);
				Account guest = OnlyAccount(first.Server);

				GameRun second = Restart(first).Start();
				Assert.True(second.RunUntil(() => CoinsShown(first.Server), 30));
				Assert.Equal(guest.Id, GameClient.Instance.Player.UserVariables.TalsavikId);

				lock (first.Server.State.Sync)
				{
					guest.Token = null;
				}
				StartAsGuest(Restart(first), first.Server);
				Assert.Equal(guest.Id, GameClient.Instance.Player.UserVariables.TalsavikId);
				Assert.Same(guest, OnlyAccount(first.Server));
			}
		}

		[Fact]
		public void WithoutServerTheNetworkErrorRetriesFromEntryScene()
		{
			using (var run = new GameRun(false))
			{
				run.Start();
				PopupGeneric dialog = null;
				Assert.True(run.RunUntil(() => (dialog = GameRun.Find<PopupGeneric>()) != null && dialog.transform.localScale == Vector3.one, 30));
				Assert.Equal(Locales.Instance.Get("ConnectionUI.NetworkError"), dialog.GetChildLabel("LabelDesc").text);
				EntryScene entry = GameRun.Find<EntryScene>();
				Assert.NotNull(entry);
				Program.Click("PopupGeneric/ButtonAccept");
				Assert.True(run.RunUntil(() => GameRun.Find<EntryScene>() != null && GameRun.Find<EntryScene>() != entry, 30));
				Assert.Equal("EntryScene", SceneManager.GetActiveScene().name);
			}
		}
	}
}
