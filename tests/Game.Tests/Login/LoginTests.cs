/*
 * Runs the login scene end to end: sign-up by phone or e-mail, logging back in after logout, field
 * checks on sign-up and recovery, logout clearing the session and token, and the maintenance
 * popup's retry. Most tests start through StartAtLogin, drive the UI by scene path with
 * Program.Click and Program.Type, and wait with RunUntil. Ready counts a ready connection plus a
 * lobby scene as logged in. Between clicks, a RunUntil whose condition is never true lets the game
 * run on, so the next popup takes touches.
 */
using System.Linq;
using GameServer;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.Login
{
	public class LoginTests
	{
		/// <summary>
		/// Returns false both when nothing is found and when Program.Find throws, so a path whose
		/// parent is not there yet counts as not shown.
		/// </summary>
		static bool Shown(string path)
		{
			try
			{
				return Program.Find(path) != null;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns a started run whose login scene shows its buttons; the caller owns and disposes
		/// it.
		/// </summary>
		static GameRun StartAtLogin()
		{
			var run = new GameRun();
			// No campaign popup over the lobby for these runs.
			lock (run.Server.State.Sync)
				run.Server.State.Campaigns.Clear();
			run.Start();
			// The buttons take touches once the scene's start chain has shown them (the loading label hidden).
			Assert.True(run.RunUntil(() => Node.CurrentScene is LoginScene && !Shown("LoginScene/LabelLoading") && Shown("LoginScene/LoginButtons/EmailGroup/ButtonLogin"), 30));
			// Runs a little longer after the buttons appear, so they take the first click.
			run.RunUntil(() => false, 1);
			return run;
		}

		static bool Ready(GameRun run)
		{
			// Both parts are needed, since the connection can be ready before the lobby scene
			// loads; ?. keeps this false while GameController or its connection is still null.
			return GameController.Instance?.Connection?.IsConnectionReady() == true && GameRun.Find<LobbyScene>() != null;
		}

		// A login scene button, then its popup once it takes touches.
		static void OpenPopup(GameRun run, string button, string popupButton)
		{
			Program.Click(button);
			// popupButton is a button inside the popup, and its presence means the popup is open.
			Assert.True(run.RunUntil(() => Shown(popupButton), 5));
			run.RunUntil(() => false, 1);
		}

		// Lobby -> settings -> logout: back at the login scene, SmartFox session and platform token gone.
		static void LogOut(GameRun run)
		{
			// The new player's welcome and lobby tutorial come over the lobby: close them first.
			run.RunUntil(() => Object.FindObjectOfType<PopupLobbyTutorial>() != null, 10);
			// Up to three passes: each closes every open popup, then clicks settings, because
			// popups that appear after the first pass can cover the settings button.
			for (int i = 0; i < 3 && !Shown("PopupConfiguration/ButtonLogout"); i++)
			{
				foreach (var popup in Object.FindObjectsOfType<Popup>())
					popup.Close();
				run.RunUntil(() => false, 1);
				Program.Click("LobbyScene/ButtonSettings");
				run.RunUntil(() => Shown("PopupConfiguration/ButtonLogout"), 5);
			}
			// After the loop the logout button must show, or the logout cannot go on.
			Assert.True(Shown("PopupConfiguration/ButtonLogout"));
			run.RunUntil(() => false, 1);
			Program.Click("PopupConfiguration/ButtonLogout");
			Assert.True(run.RunUntil(() => Node.CurrentScene is LoginScene && !Shown("LoginScene/LabelLoading") && Shown("LoginScene/LoginButtons/EmailGroup/ButtonLogin"), 30));
			run.RunUntil(() => false, 1);
		}

		// Sign up by phone number (with the calling code that the web API gives) reaches the lobby; after logout, Log in with
		// that number signs in to the same account.
		[Fact]
		public void PhoneAccountLogsInAgainAfterLogout()
		{
			using (var run = StartAtLogin())
			{
				OpenPopup(run, "LoginScene/LoginButtons/EmailGroup/ButtonSignUp", "PopupSignUp/ButtonCreate");
				// A number typed in the mail field makes this a phone sign-up.
				Program.Type("PopupSignUp/TextFieldMail", "600111222");
				Program.Type("PopupSignUp/TextFieldName", "Pedro");
				Program.Click("PopupSignUp/CheckBoxMale");
				Program.Click("PopupSignUp/ButtonCreate");
				Assert.True(run.RunUntil(() => Ready(run), 30));
				Account account;
				lock (run.Server.State.Sync)
					account = run.Server.State.Accounts.Single();
				// The phone is stored as the calling code, a dash and the number; no e-mail is
				// stored.
				Assert.Equal(("44-600111222", null, "Pedro", "MALE"), (account.Phone, account.Email, account.Nick, account.Gender));
				LogOut(run);
				OpenPopup(run, "LoginScene/LoginButtons/EmailGroup/ButtonLogin", "PopupLogin/ButtonLogin");
				// The login field comes filled with the number used at sign-up, without the
				// calling code.
				Assert.Equal("600111222", Program.Find("PopupLogin/TextFieldMail").GetComponent<TextField>().GetText());
				Program.Click("PopupLogin/ButtonLogin");
				Assert.True(run.RunUntil(() => Ready(run), 30));
				// The same account id as at sign-up shows that login made no second account.
				Assert.Equal(account.Id, GameClient.Instance.Player.UserVariables.TalsavikId);
				// The sign-up and the login each send one accountkit login request, hence two.
				Assert.Equal(2, run.Server.Web.Requests.Count(r => r.StartsWith("/api/accountkit/login/")));
			}
		}

		// A phone number whose calling code the web API can't give fails; Log in with an e-mail then signs in that e-mail's account.
		[Fact]
		public void MailLogInAfterAFailedPhoneTrySignsInTheMailsAccount()
		{
			using (var run = StartAtLogin())
			{
				OpenPopup(run, "LoginScene/LoginButtons/EmailGroup/ButtonSignUp", "PopupSignUp/ButtonCreate");
				Program.Type("PopupSignUp/TextFieldMail", "rosa@example.com");
				Program.Type("PopupSignUp/TextFieldName", "Rosa");
				Program.Click("PopupSignUp/ButtonCreate");
				Assert.True(run.RunUntil(() => Ready(run), 30));
				long id = GameClient.Instance.Player.UserVariables.TalsavikId;
				LogOut(run);
				lock (run.Server.State.Sync)
					run.Server.State.PhoneCountryCode = string.Empty;
				OpenPopup(run, "LoginScene/LoginButtons/EmailGroup/ButtonLogin", "PopupLogin/ButtonLogin");
				Program.Type("PopupLogin/TextFieldMail", "600111222");
				Program.Click("PopupLogin/ButtonLogin");
				Assert.True(run.RunUntil(() => GameRun.Find<PopupError>() != null, 10));
				Program.Click("PopupError/ButtonAccept");
				run.RunUntil(() => GameRun.Find<PopupError>() == null, 5);
				run.RunUntil(() => false, 1);
				lock (run.Server.State.Sync)
					run.Server.State.PhoneCountryCode = "44";
				Program.Type("PopupLogin/TextFieldMail", "rosa@example.com");
				Program.Click("PopupLogin/ButtonLogin");
				Assert.True(run.RunUntil(() => Ready(run), 30));
				Assert.Equal(id, GameClient.Instance.Player.UserVariables.TalsavikId);
				// The saved savedIsPhone preference reads 0 after the e-mail login.
				Assert.Equal(0, PlayerPrefs.GetInt("savedIsPhone"));
			}
		}

		// Sign up asks for an e-mail (or a phone number) that looks right and a name of two letters or more.
		[Fact]
		public void SignUpChecksTheMailAndTheName()
		{
			using (var run = StartAtLogin())
			{
				OpenPopup(run, "LoginScene/LoginButtons/EmailGroup/ButtonSignUp", "PopupSignUp/ButtonCreate");
				// Three cases: an empty mail, a mail with no domain suffix, and a one-letter name,
				// each with its own error text.
				foreach (var (mail, name, error) in new[] { ("", "Maria", "SignUpErrors.mail"), ("maria@nowhere", "Maria", "SignUpErrors.mail"), ("maria@example.com", "M", "SignUpErrors.name") })
				{
					Program.Type("PopupSignUp/TextFieldMail", mail);
					Program.Type("PopupSignUp/TextFieldName", name);
					Program.Click("PopupSignUp/ButtonCreate");
					Assert.True(run.RunUntil(() => GameRun.Find<PopupError>() != null, 5));
					Assert.Equal(Locales.Instance.Get(error), GameRun.Find<PopupError>().GetChildLabel("LabelText").text);
					// The error is accepted and the test waits for it to go, so the next case's
					// PopupError is a new one.
					Program.Click("PopupError/ButtonAccept");
					run.RunUntil(() => GameRun.Find<PopupError>() == null, 5);
					run.RunUntil(() => false, 1);
				}
				// No case reached the server's account list.
				lock (run.Server.State.Sync)
					Assert.Empty(run.Server.State.Accounts);
			}
		}

		[Fact]
		public void LogoutEndsTheSessionAndTheToken()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
					run.Server.State.Campaigns.Clear();
				// Logs in through the connection helper, skipping the login scene, then logs out
				// through settings.
				Account account = Connection.LoginTests.LogIn(run);
				Assert.True(run.RunUntil(() => Ready(run), 30));
				LogOut(run);
				// After logout the client is disconnected, the token saved in PlayerPrefs is
				// empty, and the server account's token is null.
				Assert.False(GameClient.Instance.IsConnected);
				Assert.Equal(string.Empty, PlayerPrefs.GetString("talsavikToken"));
				lock (run.Server.State.Sync)
					Assert.Null(account.Token);
			}
		}

		[Fact]
		public void RecoveryChecksTheFieldAndShowsTheServerError()
		{
			using (var run = StartAtLogin())
			{
				// Opens the recovery popup directly on the current scene rather than by a button.
				Node.CurrentScene.OpenPopup<PopupPassRecover>();
				Assert.True(run.RunUntil(() => Shown("PopupPassRecover/ButtonSend"), 5));
				run.RunUntil(() => false, 1);
				// Sending with the field empty shows the same mail error text as sign-up.
				Program.Click("PopupPassRecover/ButtonSend");
				Assert.True(run.RunUntil(() => GameRun.Find<PopupError>() != null, 5));
				Assert.Equal(Locales.Instance.Get("SignUpErrors.mail"), GameRun.Find<PopupError>().GetChildLabel("LabelText").text);
				Program.Click("PopupError/ButtonAccept");
				run.RunUntil(() => GameRun.Find<PopupError>() == null, 5);
				run.RunUntil(() => false, 1);
				Program.Type("PopupPassRecover/TextFieldEmail", "nobody@test.com");
				Program.Click("PopupPassRecover/ButtonSend");
				// The server's refusal closes the recovery popup and shows its error instead.
				Assert.True(run.RunUntil(() => GameRun.Find<PopupPassRecover>() == null && GameRun.Find<PopupError>() != null, 10));
				Assert.Equal(Locales.Instance.Get("Login.Error.user_not_found"), GameRun.Find<PopupError>().GetChildLabel("LabelText").text);
				lock (run.Server.State.Sync)
					Assert.Empty(run.Server.State.RecoveryMails);
			}
		}

		[Fact]
		public void MaintenanceOpensItsPopupAndRetryConnects()
		{
			using (var run = new GameRun())
			{
				// A saved account makes the client connect on start, so maintenance is met without
				// a login click.
				Connection.LoginTests.SavedAccount(run);
				lock (run.Server.State.Sync)
					run.Server.State.Maintenance = true;
				run.Start();
				Assert.True(run.RunUntil(() => Shown("PopupMaintenance/ButtonRetry"), 30));
				run.RunUntil(() => false, 1);
				// Maintenance is turned off before the retry so that the retry connects.
				lock (run.Server.State.Sync)
					run.Server.State.Maintenance = false;
				Program.Click("PopupMaintenance/ButtonRetry");
				Assert.True(run.RunUntil(() => Ready(run), 30));
			}
		}
	}
}
