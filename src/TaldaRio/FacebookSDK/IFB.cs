/*
 * Contract over the Facebook SDK. It offers read-only session state, a settable Graph API version,
 * and void calls that report back only through the SDK's FacebookDelegate callbacks.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;

namespace TaldaRio.FacebookSDK
{
	// The Facebook SDK calls the game makes, behind one interface (FBUnityWrapper hands them to Facebook.Unity).
	public interface IFB
	{
		bool IsLoggedIn { get; }
		bool IsInitialized { get; }
		string TokenString { get; }
		string UserId { get; }
		IEnumerable<string> Permissions { get; }
		string GraphApiVersion { get; set; }

		/// <summary>
		/// The delegates are the Facebook.Unity types HideUnityDelegate and InitDelegate, so
		/// callers holding plain Actions must wrap them, as FBWrapper does for non-null ones.
		/// </summary>
		void Init
		(
			string appId,
			string clientToken = null,
			bool cookie = true,
			bool logging = true,
			bool status = true,
			bool xfbml = false,
			bool frictionlessRequests = true,
			string authResponse = null,
			string javascriptSDKLocale = "en_US",
			HideUnityDelegate onHideUnity = null,
			InitDelegate onInitComplete = null,
			Action onDeepLinkArrived = null
		);

		void ActivateApp();
		void LogInWithPublishPermissions(IEnumerable<string> scope, FacebookDelegate<ILoginResult> callback);
		void LogInWithReadPermissions(IEnumerable<string> scope, FacebookDelegate<ILoginResult> callback);
		void LogOut();

		/// <summary>
		/// maxRecipients is nullable so that "no limit given" can be expressed. The text arguments
		/// default to empty strings, not null.
		/// </summary>
		void AppRequest
		(
			string message,
			IEnumerable<string> to = null,
			IEnumerable<object> filters = null,
			IEnumerable<string> excludeIds = null,
			int? maxRecipients = null,
			string data = "",
			string title = "",
			FacebookDelegate<IAppRequestResult> callback = null
		);

		void ShareLink
		(
			Uri contentURL = null,
			string contentTitle = "",
			string contentDescription = "",
			Uri photoURL = null,
			FacebookDelegate<IShareResult> callback = null
		);

		void FeedShare
		(
			string toId = "",
			Uri link = null,
			string linkName = "",
			string linkCaption = "",
			string linkDescription = "",
			Uri picture = null,
			string mediaSource = "",
			FacebookDelegate<IShareResult> callback = null
		);

		/// <summary>
		/// It returns nothing, so the only way a result reaches the caller is the callback; with
		/// the default null, no result is delivered.
		/// </summary>
		void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null);
		void GetAppLink(Action<Uri> onParsed);
		void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback);
	}
}
