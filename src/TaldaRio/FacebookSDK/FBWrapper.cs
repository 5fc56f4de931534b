/*
 * Static facade over a single IFB instance, created once when the class is first used. Each
 * property and method forwards to it unchanged, except Init, which fills in the client token and
 * wraps plain Action delegates in the SDK's delegate types. Because state such as IsInitialized
 * and IsLoggedIn is read from that one instance, every caller sees the same SDK session.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;

namespace TaldaRio.FacebookSDK
{
	// Static entry to the Facebook SDK for the game's code; every call goes to one IFB (the Facebook.Unity one).
	public static class FBWrapper
	{
		/// <summary>
		/// It is static and readonly, so every member talks to this one object for the life of the
		/// app.
		/// </summary>
		static readonly IFB fb = new FBUnityWrapper();

		public static bool IsInitialized { get { return fb.IsInitialized; } }
		public static bool IsLoggedIn { get { return fb.IsLoggedIn; } }
		public static string UserId { get { return fb.UserId; } }
		public static string TokenString { get { return fb.TokenString; } }
		public static IEnumerable<string> Permissions { get { return fb.Permissions; } }

		/// <summary>
		/// Both the getter and the setter pass straight through, so the version is held by the
		/// wrapped object, not by this class.
		/// </summary>
		public static string GraphApiVersion
		{
			get { return fb.GraphApiVersion; }
			set { fb.GraphApiVersion = value; }
		}

		/// <summary>
		/// cultureCode is handed on as the IFB's javascriptSDKLocale, and the clientToken slot is
		/// always passed as null.
		/// </summary>
		public static void Init
		(
			string appId,
			bool cookie = true,
			bool logging = true,
			bool status = true,
			bool xfbml = false,
			bool frictionlessRequests = true,
			string authResponse = null,
			string cultureCode = "en_US",
			Action<bool> hideUnityDelegate = null,
			Action onInitComplete = null,
			Action onLogout = null
		)
		{
			// Building a delegate from a null Action would throw, so a null Action is passed on as
			// null and not wrapped.
			fb.Init(appId, null, cookie, logging, status, xfbml, frictionlessRequests, authResponse, cultureCode,
				hideUnityDelegate == null ? null : new HideUnityDelegate(hideUnityDelegate),
				onInitComplete == null ? null : new InitDelegate(onInitComplete),
				onLogout);
		}

		public static void ActivateApp()
		{
			fb.ActivateApp();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> scope, FacebookDelegate<ILoginResult> callback)
		{
			fb.LogInWithReadPermissions(scope, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> scope, FacebookDelegate<ILoginResult> callback)
		{
			fb.LogInWithPublishPermissions(scope, callback);
		}

		public static void LogOut()
		{
			fb.LogOut();
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			fb.API(query, method, callback, formData);
		}

		public static void GetAppLink(Action<Uri> onParsed)
		{
			fb.GetAppLink(onParsed);
		}

		/// <summary>
		/// Arguments and their defaults match IFB.AppRequest one to one and go through in the same
		/// order.
		/// </summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			fb.AppRequest(message, to, filters, excludeIds, maxRecipients, data, title, callback);
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
			FacebookDelegate<IShareResult> callback = null)
		{
			fb.ShareLink(contentURL, contentTitle, contentDescription, photoURL, callback);
		}

		public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback)
		{
			fb.RefreshCurrentAccessToken(callback);
		}
	}
}
