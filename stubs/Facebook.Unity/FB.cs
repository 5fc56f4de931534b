// Stand-in for Facebook.Unity (Facebook SDK for Unity): a sign-in service where init succeeds and nobody is logged in
// unless a test logs a user in with FB.SetTestUser; the Graph API, requests and shares are not available.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }
	public enum ShareDialogMode { AUTOMATIC, NATIVE, WEB, FEED }

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		public static string GraphApiVersion { get; set; }

		// Stand-in only: logs a user in with the given token, as a finished login would.
		public static void SetTestUser(string userId, string token)
		{
			AccessToken.CurrentAccessToken = string.IsNullOrEmpty(userId) ? null
				: new AccessToken(token, userId, DateTime.UtcNow.AddDays(60), new List<string>());
		}

		public static void Init(string appId, string clientToken = null, bool cookie = true, bool logging = true, bool status = true,
			bool xfbml = false, bool frictionlessRequests = true, string authResponse = null, string javascriptSDKLocale = "en_US",
			HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			Debug.Log("FB: initialized, app " + appId);
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ActivateApp()
		{
			Debug.Log("FB: ActivateApp (nothing sent)");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		// No login dialog here: the login is cancelled unless a user is logged in, who then grants the asked permissions.
		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var token = AccessToken.CurrentAccessToken;
			if (token != null && permissions != null)
			{
				token.Grant(permissions);
			}
			Answer(callback, token == null ? FBResult.Cancel() : FBResult.Token(token));
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Debug.Log(string.Format("FB: API {0} {1}", method, query));
			Answer(callback, Unavailable("graph not available"));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Answer(callback, Unavailable("app requests not available"));
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
			FacebookDelegate<IShareResult> callback = null)
		{
			Answer(callback, Unavailable("share not available"));
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
			Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			Answer(callback, Unavailable("share not available"));
		}

		// No app was opened from a link.
		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			Answer(callback, new FBResult(new Dictionary<string, object>(), null, false, null));
		}

		static FBResult Unavailable(string whenLoggedIn)
		{
			return FBResult.Fail(IsLoggedIn ? whenLoggedIn : "not logged in");
		}

		static void Answer<T>(FacebookDelegate<T> callback, FBResult result) where T : IResult
		{
			if (callback != null)
			{
				callback((T)(IResult)result);
			}
		}

		public static class Mobile
		{
			public static ShareDialogMode ShareDialogMode { get; set; }

			public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
			{
				var token = AccessToken.CurrentAccessToken;
				Answer(callback, token == null ? FBResult.Fail("not logged in") : FBResult.Token(token));
			}
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		List<string> permissions;

		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			this.permissions = permissions.ToList();
		}

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get { return permissions; } }

		internal void Grant(IEnumerable<string> asked)
		{
			permissions = permissions.Union(asked).ToList();
		}
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
	public interface IAccessTokenRefreshResult : IResult { AccessToken AccessToken { get; } }
	public interface IGraphResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IShareResult : IResult { }
	public interface IAppLinkResult : IResult { string TargetUrl { get; } }

	// One result type answering every call; RawResult is the JSON of ResultDictionary.
	class FBResult : ILoginResult, IAccessTokenRefreshResult, IGraphResult, IAppRequestResult, IShareResult, IAppLinkResult
	{
		public FBResult(Dictionary<string, object> dict, string error, bool cancelled, AccessToken token)
		{
			ResultDictionary = dict;
			RawResult = Newtonsoft.Json.JsonConvert.SerializeObject(dict);
			Error = error;
			Cancelled = cancelled;
			AccessToken = token;
		}

		public static FBResult Cancel()
		{
			return new FBResult(new Dictionary<string, object> { { "cancelled", true } }, null, true, null);
		}

		public static FBResult Fail(string error)
		{
			return new FBResult(new Dictionary<string, object> { { "error", error } }, error, false, null);
		}

		public static FBResult Token(AccessToken t)
		{
			return new FBResult(new Dictionary<string, object>
			{
				{ "access_token", t.TokenString }, { "user_id", t.UserId }, { "permissions", string.Join(",", t.Permissions) },
				{ "expiration_timestamp", new DateTimeOffset(t.ExpirationTime).ToUnixTimeSeconds() }
			}, null, false, t);
		}

		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }
		public bool Cancelled { get; private set; }
		public AccessToken AccessToken { get; private set; }
		public string TargetUrl { get { return null; } }
	}
}
