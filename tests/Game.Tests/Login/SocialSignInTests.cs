using System;
using System.Linq;
using GameServer;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.Login
{
	// Facebook and Google+ sign-in with the accounts that the host puts on the device.
	public class SocialSignInTests
	{
		static bool Ready(GameRun run, TalsavikConnection.LoginType type)
		{
			// The login type and the end of any travel are checked too, so a lobby reached some
			// other way does not count.
			return GameController.Instance?.Connection?.IsConnectionReady() == true && GameRun.Find<LobbyScene>() != null
				&& GameController.Instance.Connection.CurrentLoginType == type && !Traveler.IsTraveling;
		}

		// The device's accounts for one test; none are left for the next.
		static void OnDevice(string facebookUser, string googleAccount, Action test)
		{
			// The same two friends on every test; the invite test expects both.
			Device.SignIn(facebookUser, "20001=Bob Stone;20002=Cat Moss", googleAccount);
			try
			{
				test();
			}
			finally
			{
				// Cleared in finally, so a failed test leaves no signed-in device, Facebook
				// session or queued Java answers for the next.
				Device.SignIn(null, null, null);
				Facebook.Unity.FB.LogOut();
				AndroidJavaObject.Answers.Clear();
			}
		}

		// The login scene, its buttons shown (the Google+ group with the server's flag on), the button at PATH clicked.
		static GameRun LoginWith(string path, bool gplus, TalsavikConnection.LoginType type, Action atLogin = null)
		{
			var run = new GameRun();
			lock (run.Server.State.Sync)
			{
				run.Server.State.Campaigns.Clear();
				// The server's flag decides whether the Google+ group is shown.
				run.Server.State.GPlusLogin = gplus;
			}
			run.Start();
			// The buttons take touches once the loading popup has gone.
			Assert.True(run.RunUntil(() => Node.CurrentScene is LoginScene && GameRun.Find<PopupLoading>() == null && Program.Find(path) != null, 30));
			run.RunUntil(() => false, 1);
			atLogin?.Invoke();
			Program.Click(path);
			Assert.True(run.RunUntil(() => Ready(run, type), 30));
			return run;
		}

		static GameRun FacebookLogin()
		{
			return LoginWith("LoginScene/LoginButtons/FbGroup/ButtonFbLogin", false, TalsavikConnection.LoginType.Facebook);
		}

		[Fact]
		public void FacebookLoginSignsInTheDeviceUsersAccount()
		{
			OnDevice("10001 Ann Lee", null, () =>
			{
				using (GameRun run = FacebookLogin())
				{
					lock (run.Server.State.Sync)
					{
						Account account = run.Server.State.Accounts.Single();
						Assert.Equal("Ann Lee", account.Nick);
						Assert.Equal(account.Id, run.Server.SignIn.Users["facebook/10001"]);
					}
					Assert.Contains(run.Server.Web.Requests, r => r.StartsWith("/facebook/game/token/"));
				}
			});
		}

		// When the server answers the Facebook sign-in with an HTTP error (again after the token is refreshed), the player is told.
		[Fact]
		public void FacebookLoginTellsWhenTheServerFails()
		{
			OnDevice("10001 Ann Lee", null, () =>
			{
				using (var run = new GameRun())
				{
					// Inserted first, so it answers the token route before the server's own
					// routes; a null answer passes every other request on.
					run.Server.Web.Routes.Insert(0, (method, seg, args) => seg.Length > 2 && seg[0] == "facebook" && seg[1] == "game" && seg[2] == "token"
						? Tuple.Create(500, (object)"{}") : null);
					run.Start();
					const string button = "LoginScene/LoginButtons/FbGroup/ButtonFbLogin";
					Assert.True(run.RunUntil(() => Node.CurrentScene is LoginScene && GameRun.Find<PopupLoading>() == null && Program.Find(button) != null, 30));
					run.RunUntil(() => false, 1);
					Program.Click(button);
					// WaitForPopup closes the other popups; only one showing the http error text
					// counts.
					Assert.NotNull(run.WaitForPopup<PopupGeneric>(p => p.GetChildLabel("LabelDesc").text == Locales.Instance.Get("Login.Error.http"), 30));
				}
			});
		}

		// Settings' Facebook (Google+) button links the account in use; the game goes on with it, through that service, coins kept.
		[Theory]
		[InlineData("ButtonFbMatch", "10001 Ann Lee", null, TalsavikConnection.LoginType.Facebook, "facebook/10001")]
		[InlineData("ButtonGPlusMatch", null, "g-1 Gail Green", TalsavikConnection.LoginType.GooglePlus, "google/g-1")]
		public void SettingsLinksTheAccount(string button, string facebookUser, string googleAccount, TalsavikConnection.LoginType type, string user)
		{
			OnDevice(facebookUser, googleAccount, () =>
			{
				using (var run = new GameRun())
				{
					Account account = Connection.LoginTests.LogIn(run);
					lock (run.Server.State.Sync)
						account.Coins = 7000;
					// The token from before the link, which linking must replace.
					string oldToken = account.Token;
					Settings.AudioAdminTests.OpenSettings(run);
					run.RunUntil(() => false, 1);
					Program.Click("PopupConfiguration/" + button);
					Assert.True(run.RunUntil(() => Ready(run, type), 30));
					lock (run.Server.State.Sync)
					{
						// Still one account, so linking did not make a second.
						Assert.Single(run.Server.State.Accounts);
						Assert.Equal(account.Id, run.Server.SignIn.Users[user]);
						Assert.NotEqual(oldToken, account.Token);
					}
					Assert.Equal(7000, GameClient.Instance.Player.UserVariables.Coins);
				}
			});
		}

		// Invite friends lists the device user's friends; Invite sends them a request and shows its success message.
		[Fact]
		public void InviteFriendsSendsARequestToTheListedFriends()
		{
			OnDevice("10001 Ann Lee", null, () =>
			{
				using (GameRun run = FacebookLogin())
				{
					// The popup may open on its own after a Facebook login; if it does not, it is
					// opened here.
					var popup = run.WaitForPopup<PopupInviteFriends>(p => p.GetComponentsInChildren<InviteFriendsFriendWidget>().Length == 2, 5);
					if (popup == null)
					{
						Node.CurrentScene.OpenPopup<PopupInviteFriends>(p => p.Init());
						popup = run.WaitForPopup<PopupInviteFriends>(p => p.GetComponentsInChildren<InviteFriendsFriendWidget>().Length == 2);
					}
					Assert.Equal(new[] { "Bob Stone", "Cat Moss" }, popup.GetComponentsInChildren<InviteFriendsFriendWidget>().Select(w => w.GetChildLabel("LabelName").text));
					run.RunUntil(() => false, 1);
					Program.Click("PopupInviteFriends/ButtonInvite");
					// The 2 is the number of friends invited.
					Assert.NotNull(run.WaitForPopup<PopupError>(p => p.GetChildLabel("LabelText").text == Locales.Instance.Get("PopupError.InviteFriendsSuccess", 2), 10));
				}
			});
		}

		// Free coins' share posts on Facebook once the player lets it, and the server grants the share's coins (social.share).
		[Fact]
		public void FreeCoinsShareIsPostedAndRewarded()
		{
			OnDevice("10001 Ann Lee", null, () =>
			{
				using (GameRun run = FacebookLogin())
				{
					Node.CurrentScene.OpenPopup<PopupFreeCoins>();
					Button share = run.WaitForPopup<PopupFreeCoins>().GetChildButton("ButtonShare");
					share.OnTouched(share);
					Assert.NotNull(run.WaitForPopup<PopupSystem>(p => p.GetChildLabel("LabelText").text == Locales.Instance.Get("Facebook.AskForPostPermission")));
					run.RunUntil(() => false, 1);
					// ButtonBuy is the button that accepts the permission question.
					Program.Click("PopupSystem/ButtonBuy");
					Assert.True(run.RunUntil(() => GameClient.Instance.Player.UserVariables.Coins == 5200));
				}
			});
		}

		// With the server's gplus flag on, Google+ takes the login scene's centre and signs in the device's Google account.
		[Fact]
		public void GooglePlusLoginSignsInTheDeviceAccount()
		{
			OnDevice(null, "g-1 Gail Green", () =>
			{
				const string buttons = "LoginScene/LoginButtons/";
				using (GameRun run = LoginWith(buttons + "GPlusGroup/ButtonGPlusLogin", true, TalsavikConnection.LoginType.GooglePlus,
					() => Assert.Equal(Program.Find(buttons + "CenterVirtualPosition").transform.localPosition, Program.Find(buttons + "GPlusGroup").transform.localPosition)))
				{
					lock (run.Server.State.Sync)
					{
						Account account = run.Server.State.Accounts.Single();
						Assert.Equal("Gail Green", account.Nick);
						Assert.Equal(account.Id, run.Server.SignIn.Users["google/g-1"]);
					}
				}
			});
		}
	}
}
