// Stand-in for the Chartboost SDK (ChartboostSDK): no ad is ever available; every request answers through the
// did-fail-to-load events with CBImpressionError.NoAdFound.
using System;
using UnityEngine;

namespace ChartboostSDK
{
	public enum CBImpressionError { Internal, InternetUnavailable, NetworkFailure, NoAdFound }

	public class CBLocation
	{
		readonly string name;

		CBLocation(string name)
		{
			this.name = name;
		}

		public static CBLocation locationFromName(string name)
		{
			return new CBLocation(name);
		}

		public override string ToString()
		{
			return name;
		}
	}

	public static class CBSettings
	{
		public static bool LoggingEnabled { get; private set; }

		public static void enableLogging(bool enabled)
		{
			LoggingEnabled = enabled;
		}
	}

	public class Chartboost : MonoBehaviour
	{
		static string customId;

		/// <summary>
		/// The SDK raises its events later from native code; this stub raises a did-fail-to-load
		/// event synchronously inside the cache or show call, and never raises the other events or
		/// asks the should-display hooks.
		/// </summary>
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
		public static event Action<CBLocation> didDismissInterstitial;
		public static event Action<CBLocation> didCloseInterstitial;
		public static event Action<CBLocation> didClickInterstitial;
		public static event Action<CBLocation> didCacheInterstitial;
		public static event Action<CBLocation> didDisplayInterstitial;
		public static event Action<CBLocation> didCacheRewardedVideo;
		public static event Action<CBLocation> didDisplayRewardedVideo;
		public static event Func<CBLocation, bool> shouldDisplayInterstitial;
		public static event Func<CBLocation, bool> shouldDisplayRewardedVideo;

		public static void setCustomId(string id)
		{
			customId = id;
		}

		public static string getCustomId()
		{
			return customId;
		}

		public static bool hasInterstitial(CBLocation location)
		{
			return false;
		}

		public static bool hasRewardedVideo(CBLocation location)
		{
			return false;
		}

		public static bool isImpressionVisible()
		{
			return false;
		}

		public static void cacheInterstitial(CBLocation location)
		{
			NoInterstitial(location);
		}

		public static void showInterstitial(CBLocation location)
		{
			NoInterstitial(location);
		}

		public static void cacheRewardedVideo(CBLocation location)
		{
			NoRewardedVideo(location);
		}

		public static void showRewardedVideo(CBLocation location)
		{
			NoRewardedVideo(location);
		}

		static void NoInterstitial(CBLocation location)
		{
			Log("no interstitial at " + location);
			if (didFailToLoadInterstitial != null)
			{
				didFailToLoadInterstitial(location, CBImpressionError.NoAdFound);
			}
		}

		static void NoRewardedVideo(CBLocation location)
		{
			Log("no rewarded video at " + location);
			if (didFailToLoadRewardedVideo != null)
			{
				didFailToLoadRewardedVideo(location, CBImpressionError.NoAdFound);
			}
		}

		static void Log(string message)
		{
			if (CBSettings.LoggingEnabled)
			{
				Debug.Log("Chartboost: " + message);
			}
		}
	}
}
