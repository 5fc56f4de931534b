/*
 * Holds the ids given at startup and answers ad requests. InitSDK stores the app id, user id and
 * event handler, counts as initialized only when both the app id and the security token are
 * non-empty, and only then starts the Fyber plugin. Every request calls back false with no
 * AdControl. An uninitialized proxy first reports a native error to the handler, if one was given.
 */
using System;

namespace TaldaRio.Fyber
{
	// Bridge to the native Fyber SDK. The desktop player has no native SDK: requests find no ad.
	public class FyberProxy : IntegrationProxy<FyberProxy>
	{
		const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Advertising;

		private static readonly IntegrationVersions sdkVersions = new IntegrationVersions
		{
			{ ProjectSettings.SupportedPlatforms.Android, SemVer.Unknown },
			{ ProjectSettings.SupportedPlatforms.Ios, SemVer.Unknown }
		};
		private static readonly SemVer proxyVersion = new SemVer(1, 0, 0);

		private FyberEventHandler handler;
		private bool showingAd;

		public override string Name { get { return "Fyber"; } }
		public override IntegrationVersions SdkVersions { get { return sdkVersions; } }
		public override SemVer UnityPackageVersion { get { return SemVer.Unknown; } }
		public override SemVer ProxyVersion { get { return proxyVersion; } }

		public string AppId { get; private set; }
		public string UserId { get; private set; }
		public bool Initialized { get; private set; }

		public void InitSDK(string appId, string userId, string securityToken, FyberEventHandler eventHandler)
		{
			AppId = appId;
			UserId = userId;
			handler = eventHandler;
			// For example, an app id with an empty token gives Initialized false and the plugin is
			// not started, yet AppId and UserId are still recorded.
			Initialized = !string.IsNullOrEmpty(appId) && !string.IsNullOrEmpty(securityToken);
			if (Initialized)
				FyberPlugin.Fyber.With(appId).WithUserId(userId).WithSecurityToken(securityToken).Start();
			// Logged in both outcomes, with the app id and user id but never the token.
			PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[Fyber] init app {0} user {1}", appId, userId));
		}

		public void SetUserId(string userId)
		{
			// Only the stored id changes; the plugin, if already started, is not told.
			UserId = userId;
		}

		public bool IsShowingAd()
		{
			return showingAd;
		}

		public void RequestRewardedAd(Action<bool, AdControl> callback)
		{
			RequestAd("rewarded", callback);
		}

		public void RequestInterstitialAd(Action<bool, AdControl> callback)
		{
			RequestAd("interstitial", callback);
		}

		private void RequestAd(string kind, Action<bool, AdControl> callback)
		{
			if (!Initialized)
			{
				if (handler != null)
					handler.OnNativeError("Fyber SDK not initialized");
				// In both branches the callback runs synchronously, before RequestAd returns, so
				// callers must be ready for it during the request call itself.
				callback(false, null);
				return;
			}
			PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[Fyber] no {0} ad available on this platform", kind));
			callback(false, null);
		}
	}
}
