/*
 * Adapts the Chartboost SDK to the game's ad-provider interface. Construction subscribes logging
 * handlers to the SDK's static events and creates one shared Chartboost component on a new
 * GameObject. Login sets the player id as Chartboost's custom id and raises OnProviderReady.
 * ShowAd reads the zone's reward flag and location from global settings, then asks the SDK for an
 * interstitial or a rewarded video. Each request's outcome reaches the caller through one-shot
 * handlers that SetupCallback attaches to the SDK's fail and should-display events, and
 * interstitial dismissal is reported through NotifyAdFinished.
 */
using System;
using UnityEngine;
using ChartboostSDK;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /////////////////////////////////////////////////////////////////////////
    //
    // Chartboost Interstitial Provider
    //
    /////////////////////////////////////////////////////////////////////////

    public class ChartboostProvider : AdProviderAdapter
    {
        public const string PROVIDER_NAME = "chartboost";

        public override event OnAdProviderReadyDelegate OnProviderReady;

        /// <summary>
        /// Static, so it is shared by every provider instance: only the first constructor creates
        /// the GameObject and component, and later ones reuse it.
        /// </summary>
        private static Chartboost chartboostManager = null;

        public ChartboostProvider() : base()
        {
            // Called before the manager check, so each constructed instance adds its own set of
            // logging handlers to the static SDK events, even when the component already exists.
            OnEnable();

            CBSettings.enableLogging(false);

            if (chartboostManager == null)
            {
                GameObject go = new GameObject("ChartboostProvider");
                chartboostManager = go.AddComponent<Chartboost>();
            }
        }

        public override string ProviderName
        {
            get
            {
                return PROVIDER_NAME;
            }
        }

        public override void OnLoginCompleted(bool firstLogin)
        {
            // Setting the id needs a logged-in client, so it is done here rather than in the
            // constructor; ShowAd logs it back through getCustomId.
            Chartboost.setCustomId(GameController.GetInstance().Client.GetPlayerTalsavikId().ToString());
            LogI("plugin ready");

            // Raised on every login, first or not; the null check skips it when nothing has
            // subscribed.
            if (OnProviderReady != null)
            {
                OnProviderReady();
            }
        }

		/// <summary>
		/// Request an ad in the desired zone.
		/// <param name="zone">Zone.</param>
		/// <param name="reward">If set to <c>true</c> show a #rewarded ad.</param>
		/// <param name="shouldShowAd"> A delegate to invoke to determine if an ad should be shown currently. Can be null to always show ad when allowed.</param>
		/// <param name="callback">A delegate to invoke when the ad request has finished</param>
		/// </summary>
		public override void ShowAd(string zone, bool reward, Func<bool> shouldShowAd, Action<bool> callback)
        {
			// A null predicate is replaced by one that always returns true, so the check below can
			// call it without a null test.
			shouldShowAd = shouldShowAd == null ? () => { return true; } : shouldShowAd;
            // Handlers are attached before any of the early exits below, so they are already
            // listening by the time the SDK request is made.
            SetupCallback(reward, callback);

            // Both settings are keyed by zone: for zone "shop" these read
            // ad_service.chartboost.zones.shop.is_reward and
            // ad_service.chartboost.zones.shop.location.
            bool is_reward = GameController.GetGlobalFlag("ad_service.chartboost.zones." + zone + ".is_reward");
            string chartboost_location = GameController.GetGlobalString("ad_service.chartboost.zones." + zone + ".location");
                        
            LogI("ID={0} - (reward: {1}, zone: {2}, chartboost_location: {3})", Chartboost.getCustomId(), is_reward, zone, chartboost_location);
            if (!shouldShowAd())
            {
                LogW("Not requesting ad because we are not allowed to show ads.");

                // we lie and say success so the game moves forward
                callback(true);
                return;
            }

            // The caller's reward wish must match the zone's configured type. reward=true with
            // is_reward=true requests a rewarded video, and both false requests an interstitial. A
            // mix such as reward=true with is_reward=false reports false without calling the SDK.
            if (is_reward && reward)
            {
                // The result arrives later through the rewarded-video handlers set up by
                // SetupCallback, not as a return value from this call.
                Chartboost.showRewardedVideo(CBLocation.locationFromName(chartboost_location));
            }
            else if(!is_reward && !reward)
            {
                Chartboost.showInterstitial(CBLocation.locationFromName(chartboost_location));
            }
            else // the call will fail if the reward && !is_reward or !reward && is_reward
            {
                callback(false);
            }            
        }      

        /// <summary>
        /// Attaches a pair of one-shot handlers, for either the rewarded-video or the interstitial
        /// events depending on reward. Whichever of fail-to-load or should-display fires first
        /// removes both handlers and passes false or true to callback.
        /// </summary>
        private void SetupCallback(bool reward, Action<bool> callback)
        {
            if (reward)
            {
                // Declared as null first so each lambda can refer to both variables, which lets
                // either handler remove itself and its partner.
                System.Action<CBLocation, CBImpressionError> FailToLoadRewardedVideoHandler = null;
                System.Func<CBLocation, bool> ShouldDisplayRewardedVideoHandler = null;

                FailToLoadRewardedVideoHandler = (CBLocation location, CBImpressionError error) =>
                {
                    Chartboost.didFailToLoadRewardedVideo -= FailToLoadRewardedVideoHandler;
                    Chartboost.shouldDisplayRewardedVideo -= ShouldDisplayRewardedVideoHandler;
                    callback(false);
                };

                ShouldDisplayRewardedVideoHandler = (CBLocation location) =>
                {
                    Chartboost.didFailToLoadRewardedVideo -= FailToLoadRewardedVideoHandler;
                    Chartboost.shouldDisplayRewardedVideo -= ShouldDisplayRewardedVideoHandler;
                    callback(true);
                    // Returning true lets the SDK go on and display the video.
                    return true;
                };

                Chartboost.didFailToLoadRewardedVideo += FailToLoadRewardedVideoHandler;
                Chartboost.shouldDisplayRewardedVideo += ShouldDisplayRewardedVideoHandler;
            }
            else
            {
                System.Action<CBLocation, CBImpressionError> FailToLoadInterstitialHandler = null;
                System.Func<CBLocation, bool> ShouldDisplayInterstitialHandler = null;

                FailToLoadInterstitialHandler = (CBLocation location, CBImpressionError error) =>
                {
                    Chartboost.didFailToLoadInterstitial -= FailToLoadInterstitialHandler;
                    Chartboost.shouldDisplayInterstitial -= ShouldDisplayInterstitialHandler;
                    callback(false);
                };
    
                // Same one-shot pattern as the rewarded branch, applied to the interstitial
                // events.
                ShouldDisplayInterstitialHandler += (CBLocation location) =>
                {
                    Chartboost.didFailToLoadInterstitial -= FailToLoadInterstitialHandler;
                    Chartboost.shouldDisplayInterstitial -= ShouldDisplayInterstitialHandler;
                    callback(true);
                    return true;
                };
    
                Chartboost.didFailToLoadInterstitial += FailToLoadInterstitialHandler;
                Chartboost.shouldDisplayInterstitial += ShouldDisplayInterstitialHandler;
            }
        }

        /// <summary>
        /// Asks the SDK directly whether an impression is on screen, so this class keeps no
        /// visibility state of its own.
        /// </summary>
        public override bool IsShowingAd()
        {
            return Chartboost.isImpressionVisible();
        }
        
        /// <summary>
        /// These handlers run alongside the one-shot ones from SetupCallback. Apart from dismissal,
        /// which reports the ad finished, they only log, and the rewarded should-display handler
        /// also allows display.
        /// </summary>
        void OnEnable()
        {
            Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitialEvent;
            Chartboost.didDismissInterstitial += didDismissInterstitialEvent;
            Chartboost.didCloseInterstitial += didCloseInterstitialEvent;
            Chartboost.didClickInterstitial += didClickInterstitialEvent;
            Chartboost.didCacheInterstitial += didCacheInterstitialEvent;
            Chartboost.didDisplayInterstitial += didShowInterstitialEvent;
            Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
            Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideoEvent;
            Chartboost.didDisplayRewardedVideo += didDisplayRewardedVideoEvent;
            Chartboost.shouldDisplayRewardedVideo += shouldDisplayRewardedVideoEvent;
        }

        void OnDisable()
        {
            Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitialEvent;
            Chartboost.didDismissInterstitial -= didDismissInterstitialEvent;
            Chartboost.didCloseInterstitial -= didCloseInterstitialEvent;
            Chartboost.didClickInterstitial -= didClickInterstitialEvent;
            Chartboost.didCacheInterstitial -= didCacheInterstitialEvent;
            Chartboost.didDisplayInterstitial -= didShowInterstitialEvent;
            Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
            Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideoEvent;
            Chartboost.didDisplayRewardedVideo -= didDisplayRewardedVideoEvent;
            Chartboost.shouldDisplayRewardedVideo += shouldDisplayRewardedVideoEvent;
        }

        void didFailToLoadInterstitialEvent(CBLocation cb_location, CBImpressionError error)
        {
            LogI("didFailToLoadInterstitialEvent: {0} at location {1}", error, cb_location);
        }

        void didDismissInterstitialEvent(CBLocation cb_location)
        {
            LogI("didDismissInterstitialEvent: {0}", cb_location);
            
            // Interstitial dismissal is the only SDK event in this class that reports an ad as
            // finished; no rewarded-video close or dismiss handler exists here.
            NotifyAdFinished(true);
         }

        void didCloseInterstitialEvent(CBLocation cb_location)
        {
            LogI("didCloseInterstitialEvent: {0}", cb_location);
        }

        void didClickInterstitialEvent(CBLocation cb_location)
        {
            LogI("didClickInterstitialEvent: {0}", cb_location);
        }

        void didCacheInterstitialEvent(CBLocation cb_location)
        {
            // Logs whether the SDK now reports an interstitial cached for that location.
            LogI("didCacheInterstitialEvent: {0} => {1}", cb_location, Chartboost.hasInterstitial(cb_location));
        }

        void didShowInterstitialEvent(CBLocation cb_location)
        {
            LogI("didShowInterstitialEvent: {0}", cb_location);
        }

        void didFailToLoadRewardedVideoEvent(CBLocation cb_location, CBImpressionError error)
        {
            LogI("didFailToLoadRewardedVideoEvent: {0} at location {1}", error, cb_location);
        }

        void didCacheRewardedVideo(CBLocation cb_location)
        {
            LogI("didCacheRewardedVideo: {0} => {1}", cb_location, Chartboost.hasInterstitial(cb_location));
        }

        void didDisplayRewardedVideoEvent(CBLocation cb_location)
        {
            LogI("didDisplayRewardedVideoEvent: {0}", cb_location);
        }
        
        bool shouldDisplayRewardedVideoEvent(CBLocation cb_location)
        {
            LogI("shouldDisplayRewardedVideoEvent: {0}", cb_location);    
            // Always allows the rewarded video to be displayed.
            return true;
        }        
    }
}
