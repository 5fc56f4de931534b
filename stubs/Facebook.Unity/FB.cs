// Stand-in for Facebook.Unity (Facebook SDK for Unity): a sign-in service where init succeeds and a login signs in the
// device's Facebook user (FB.SetDeviceUser, which the host sets from its settings), or is cancelled when there is none; the
// token is kept on the device as the SDK keeps it. The Graph API answers the app's info and the user's invitable friends;
// requests and shares answer as sent. A test may log a user in with FB.SetTestUser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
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
		// The namespace of the game's app on Facebook (its registration there, which this stand-in holds).
		public static string AppNamespace { get; set; } = "bingo";

		static string appId;
		static string[] deviceUser;
		static Dictionary<string, string> deviceFriends = new Dictionary<string, string>();
		static int posts;

		static string TokenFile { get { return Path.Combine(Application.persistentDataPath, "FacebookToken.json"); } }

		// Stand-in only: the Facebook user signed in on the device (the Facebook app), whom a login signs in, and that user's
		// friends (id -> name) who do not play yet; no id: nobody, and a login is cancelled.
		public static void SetDeviceUser(string userId, string name, IDictionary<string, string> friends = null)
		{
			deviceUser = string.IsNullOrEmpty(userId) ? null : new[] { userId, name ?? string.Empty };
			deviceFriends = friends == null ? new Dictionary<string, string>() : new Dictionary<string, string>(friends);
		}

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
			FB.appId = appId;
			// The token of the last login on this device, as the SDK keeps it.
			if (AccessToken.CurrentAccessToken == null && File.Exists(TokenFile))
			{
				var kept = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(TokenFile));
				AccessToken.CurrentAccessToken = new AccessToken(kept["token"], kept["userId"], DateTime.Parse(kept["expires"]).ToUniversalTime(), kept["permissions"].Split(',', StringSplitOptions.RemoveEmptyEntries));
			}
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

		// No login dialog here: the device's user (or the user logged in) signs in and grants the asked permissions; with
		// nobody on the device the login is cancelled. The token names its user (id and name), as the server stand-in reads it.
		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var token = AccessToken.CurrentAccessToken;
			if (token == null && deviceUser != null)
			{
				var user = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { id = deviceUser[0], name = deviceUser[1] })));
				token = AccessToken.CurrentAccessToken = new AccessToken(user.TrimEnd('=').Replace('+', '-').Replace('/', '_') + "." + Guid.NewGuid().ToString("N"),
					deviceUser[0], DateTime.UtcNow.AddDays(60), new List<string>());
			}
			if (token != null && permissions != null)
			{
				token.Grant(permissions);
			}
			if (token != null && deviceUser != null)
			{
				File.WriteAllText(TokenFile, JsonConvert.SerializeObject(new Dictionary<string, string>
				{
					{ "token", token.TokenString }, { "userId", token.UserId }, { "expires", token.ExpirationTime.ToString("o") }, { "permissions", string.Join(",", token.Permissions) }
				}));
			}
			Answer(callback, token == null ? FBResult.Cancel() : FBResult.Token(token));
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			File.Delete(TokenFile);
		}

		// The app's info (its id as the query) and the logged-in user's invitable friends; other queries are not available.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Debug.Log(string.Format("FB: API {0} {1}", method, query));
			if (IsLoggedIn && method == HttpMethod.GET && query == appId)
			{
				Answer(callback, new FBResult(new Dictionary<string, object> { { "id", appId }, { "namespace", AppNamespace } }, null, false, null));
			}
			else if (IsLoggedIn && method == HttpMethod.GET && query.StartsWith("me/invitable_friends") && AccessToken.CurrentAccessToken.UserId == deviceUser?[0])
			{
				// No pictures are served here: each is a silhouette without a URL.
				var picture = new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "is_silhouette", true }, { "url", string.Empty } } } };
				var friends = deviceFriends.Select(f => new Dictionary<string, object> { { "id", f.Key }, { "name", f.Value }, { "picture", picture } }).ToList<object>();
				Answer(callback, new FBResult(new Dictionary<string, object> { { "data", friends } }, null, false, null));
			}
			else
			{
				Answer(callback, Unavailable("graph not available"));
			}
		}

		// A request sent to the chosen friends.
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Debug.Log("FB: AppRequest to " + string.Join(",", to ?? new string[0]) + ": " + message);
			Answer(callback, IsLoggedIn ? new FBResult(new Dictionary<string, object> { { "request", (++posts).ToString() }, { "to", string.Join(",", to ?? new string[0]) } }, null, false, null)
				: Unavailable(null));
		}

		// A post on the user's timeline.
		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
			FacebookDelegate<IShareResult> callback = null)
		{
			Debug.Log("FB: ShareLink " + contentURL + " \"" + contentTitle + "\"");
			Answer(callback, Post());
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
			Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			Debug.Log("FB: FeedShare " + link + " \"" + linkName + "\"");
			Answer(callback, Post());
		}

		static FBResult Post()
		{
			return IsLoggedIn ? new FBResult(new Dictionary<string, object> { { "postId", AccessToken.CurrentAccessToken.UserId + "_" + (++posts) } }, null, false, null)
				: Unavailable(null);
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
