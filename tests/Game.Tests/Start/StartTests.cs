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
		const string SignUpButton = "LoginScene/LoginButtons/EmailGroup/ButtonSignUp";
		const string CoinsLabel = "LobbyScene/TopMenu/EconomyInfo/Coins/LabelNumCoins";

		/// <summary>
		/// GameObject.Find returns only active objects, so a found path means the object is shown.
		/// </summary>
		static bool Active(string path)
		{
			return GameObject.Find("/" + path) != null;
		}

		/// <summary>
		/// Single throws unless the server holds exactly one account. State is read under its Sync
		/// lock, as everywhere the tests touch it.
		/// </summary>
		static Account OnlyAccount(Server server)
		{
			lock (server.State.Sync)
			{
				return server.State.Accounts.Single();
			}
		}

		static bool CoinsShown(Server server)
		{
			// The label holds the coins formatted for the locale, so it is compared with the same
			// formatting of the server's value.
			return Active(CoinsLabel) && GameObject.Find("/" + CoinsLabel).GetComponent<tk2dTextMesh>().text == OnlyAccount(server).Coins.ToStringLocale();
		}

		// From StartupScene to the login scene, where the scene's start has bound the buttons and found no saved account; then BUTTON.
		static void ClickAtLogin(GameRun run, string button)
		{
			run.Start();
			// Waits for the button's handler to be bound and for travel to end, since a click
			// before then reaches no handler.
			Assert.True(run.RunUntil(() => Active(button) && GameObject.Find("/" + button).GetComponent<Button>().OnTouched != null && !Traveler.IsTraveling, 30));
			Program.Click(button);
		}

		// Sign up by e-mail (AccountKit) with a name, then the lobby showing the server's coins.
		static void StartBySignUp(GameRun run, Server server)
		{
			ClickAtLogin(run, SignUpButton);
			Assert.True(run.RunUntil(() => Active("PopupSignUp/ButtonCreate"), 5));
			// The condition is never met, so this runs a full second and the popup settles before
			// its fields are typed.
			run.RunUntil(() => false, 1);
			Program.Type("PopupSignUp/TextFieldMail", "maria@example.com");
			Program.Type("PopupSignUp/TextFieldName", "Mariah");
			Program.Click("PopupSignUp/ButtonCreate");
			Assert.True(run.RunUntil(() => CoinsShown(server), 30));
		}

		// The same device started again: the game quits, then starts on its data folder against the same server.
		static GameRun Restart(GameRun first)
		{
			// The first game quits before the second starts on the same data folder.
			EngineLoop.Quit();
			var run = new GameRun(false, first.DataDir);
			// GameRun(false, ...) brings no server of its own, so the host pref points it at the
			// first run's server.
			Prefs.Set(AdminGameMenu.GetPropKey("hosturl"), first.Server.WebUrl);
			return run;
		}

		[Fact]
		public void SignUpByEmailRegistersAndTheLobbyShowsTheServersCoins()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					// Set before sign-up so the new account starts with 7321 coins, which the
					// lobby label must then show.
					run.Server.State.InitialCoins = 7321;
				}
				StartBySignUp(run, run.Server);
				Account account = OnlyAccount(run.Server);
				Assert.Equal(account.Id, GameClient.Instance.Player.UserVariables.TalsavikId);
				Assert.Equal(("maria@example.com", "Mariah", "FEMALE"), (account.Email, account.Nick, account.Gender));
				Assert.Equal("Mariah", GameClient.Instance.Player.UserVariables.NickName);
			}
		}

		// A second start logs in by the saved AccountKit token; once the server no longer knows the token, Log in with the
		// saved e-mail signs in again. The server keeps one account throughout.
		[Fact]
		public void LaterStartsLogInWithTheStoredAccount()
		{
			using (var first = new GameRun())
			{
				StartBySignUp(first, first.Server);
				Account account = OnlyAccount(first.Server);

				GameRun second = Restart(first).Start();
				Assert.True(second.RunUntil(() => CoinsShown(first.Server), 30));
				Assert.Equal(account.Id, GameClient.Instance.Player.UserVariables.TalsavikId);

				lock (first.Server.State.Sync)
				{
					// Clearing the token makes the saved-token login fail. The new coin count
					// proves the lobby shows what the server now holds.
					account.Token = null;
					account.Coins = 1234;
				}
				GameRun third = Restart(first);
				ClickAtLogin(third, "LoginScene/LoginButtons/EmailGroup/ButtonLogin");
				Assert.True(third.RunUntil(() => Active("PopupLogin/ButtonLogin"), 5));
				third.RunUntil(() => false, 1);
				Program.Click("PopupLogin/ButtonLogin");
				Assert.True(third.RunUntil(() => CoinsShown(first.Server), 30));
				Assert.Equal(account.Id, GameClient.Instance.Player.UserVariables.TalsavikId);
				// The same object shows that the e-mail login created no second account.
				Assert.Same(account, OnlyAccount(first.Server));
			}
		}

		[Fact]
		public void WithoutServerTheNetworkErrorRetriesFromEntryScene()
		{
			using (var run = new GameRun(false))
			{
				run.Start();
				PopupGeneric dialog = null;
				// A local scale of one means the popup's intro has ended before its text is read
				// and its button clicked.
				Assert.True(run.RunUntil(() => (dialog = GameRun.Find<PopupGeneric>()) != null && dialog.transform.localScale == Vector3.one, 30));
				Assert.Equal(Locales.Instance.Get("ConnectionUI.NetworkError"), dialog.GetChildLabel("LabelDesc").text);
				EntryScene entry = GameRun.Find<EntryScene>();
				Assert.NotNull(entry);
				Program.Click("PopupGeneric/ButtonAccept");
				// A different EntryScene instance shows the entry scene was loaded again, not
				// merely kept.
				Assert.True(run.RunUntil(() => GameRun.Find<EntryScene>() != null && GameRun.Find<EntryScene>() != entry, 30));
				Assert.Equal("EntryScene", SceneManager.GetActiveScene().name);
			}
		}
	}
}
