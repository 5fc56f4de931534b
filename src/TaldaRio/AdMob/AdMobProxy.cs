/*
 * Both load calls go through Load, which builds an ad object for the unit, leaves it unloaded and
 * reports failure to the load callback before returning the ad. Position, targeting and test mode
 * are ignored. The ad object tracks its own showing state and raises OnOpen and OnClose when that
 * state changes.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio.AdMob
{
	// Bridge to the native AdMob SDK. The desktop player has no native SDK: every load fails and the ad shows nothing.
	public class AdMobProxy : SingletonDefault<AdMobProxy>
	{
		private class AdMobAd : BannerAdControl
		{
			public event Action OnOpen;
			public event Action OnClose;
			public readonly string Unit;
			public bool Loaded;
			private bool showing;
			private bool destroyed;

			public AdMobAd(string unit)
			{
				Unit = unit;
			}

			public void Show()
			{
				// Show does nothing unless the ad is loaded, not destroyed and not already
				// showing, so OnOpen fires only on a change from hidden to shown.
				if (!Loaded || destroyed || showing)
					return;
				showing = true;
				if (OnOpen != null)
					OnOpen();
			}

			public void Hide()
			{
				// Hide acts only on a showing ad, so each OnClose follows an earlier OnOpen.
				if (!showing)
					return;
				showing = false;
				if (OnClose != null)
					OnClose();
			}

			public void Destroy()
			{
				// Destroy clears showing without raising OnClose, and blocks any later Show.
				destroyed = true;
				showing = false;
			}

			public bool IsShowing()
			{
				return showing;
			}
		}

		public AdControl LoadInterstitialAd(string adUnitId, Dictionary<string, object> targeting, bool testMode, AdLoadEventHandler onLoad)
		{
			return Load(adUnitId, onLoad);
		}

		public BannerAdControl LoadBannerAd(string adUnitId, BannerPosition position, Dictionary<string, object> targeting, bool testMode, AdLoadEventHandler onLoad)
		{
			return Load(adUnitId, onLoad);
		}

		private AdMobAd Load(string adUnitId, AdLoadEventHandler onLoad)
		{
			AdMobAd ad = new AdMobAd(adUnitId);
			ad.Loaded = false;
			if (onLoad != null)
				onLoad(false, string.Format("no AdMob SDK on this platform (unit {0})", adUnitId));
			return ad;
		}
	}
}
