/*
 * Login goes through the platform Bridge: Init first, then the native login, whose Callback yields
 * an auth code or an error. RequestCredentials exchanges the code at the game host and on success
 * stores the token under TOKEN_PREF, which Status checks and ClearToken deletes.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	// Login with a phone number or an email through AccountKit: the native login gives an auth code, the web API turns it into credentials.
	public static class AccountKitAuthentication
	{
		public const string TOKEN_PREF = "accountKitToken";

		// The native AccountKit login of the platform; none on a desktop player.
		public static AccountKit.NativeBridge Bridge { get; set; }

		public static void Status(Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			BaseAuthentication.TalsavikTokenStatus(PlayerPrefs.GetString(TOKEN_PREF, string.Empty), onSuccess, onError);
		}

		public static void Login(AccountKit.LoginType loginType, string initialValue, Action<string> onAuthCode, Action<TalsavikCredentials.Error> onError)
		{
			// Without a bridge, the error callback fires at once and no native call is made.
			if (Bridge == null)
			{
				onError(TalsavikCredentials.Error.PlatformError("AccountKit is not available on this platform"));
				return;
			}
			// The native login starts only after Init reports success. A failed init reports a
			// platform error instead.
			Bridge.Init(ok =>
			{
				if (!ok)
				{
					onError(TalsavikCredentials.Error.PlatformError("AccountKit init failed"));
					return;
				}
				Bridge.Login(loginType, initialValue, new Callback(onAuthCode, onError));
			});
		}

		public static void RequestCredentials(string authCode, string username, string sex, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			var host = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
			var url = string.Format("{0}/api/accountkit/login/{1}/{2}", host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device);
			var args = new Dictionary<string, string> { { "code", authCode } };
			// An empty username or sex is left out of the query, and sex is sent as "gender".
			if (!string.IsNullOrEmpty(username))
			{
				args["username"] = username;
			}
			if (!string.IsNullOrEmpty(sex))
			{
				args["gender"] = sex;
			}
			url = BaseAuthentication.ExtraParams.AddToUrl(url.BuildURL(args));

			// Logged through LogSecret because the URL carries the auth code.
			BaseAuthentication.LogSecret(CommonLogCategories.Auth, "AccountKit credentials", url);
			PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance().Get(url, response =>
			{
				if (response.HasError)
				{
					onError(TalsavikCredentials.Error.HTTPError(response.Error));
					return;
				}
				// Only the credentials branch saves the token, so HTTP or parse errors keep any
				// earlier token.
				TalsavikCredentials.Parse(response.Data).Match(error => onError(error), credentials =>
				{
					PlayerPrefs.SetString(TOKEN_PREF, credentials.TalsavikToken);
					onSuccess(credentials);
				});
			}, GameController.PS_WWW_TIMEOUT);
		}

		public static void ClearToken()
		{
			PlayerPrefs.DeleteKey(TOKEN_PREF);
		}

		/// <summary>
		/// Routes a code to onAuthCode. Errors and cancels both go to onError, as different error
		/// kinds.
		/// </summary>
		private class Callback : AccountKit.LoginCallback
		{
			private readonly Action<string> onAuthCode;
			private readonly Action<TalsavikCredentials.Error> onError;

			public Callback(Action<string> onAuthCode, Action<TalsavikCredentials.Error> onError)
			{
				this.onAuthCode = onAuthCode;
				this.onError = onError;
			}

			public void onLogin(string authCode) { onAuthCode(authCode); }
			public void onLoginError(string error) { onError(TalsavikCredentials.Error.PlatformError(error)); }
			public void onLoginCancelled() { onError(TalsavikCredentials.Error.Cancelled("AccountKit login cancelled")); }
		}
	}
}
