/*
 * Loads and shows banner and interstitial ads, one zone at a time, using a per-bank configuration.
 * ShowAd reads the zone's unit ID, ad type and screen-size limits through GetZoneSettings. CacheAd
 * then loads the ad with player targeting and reports back, and ShowAd either shows the loaded ad
 * or discards it. One interstitial and one banner are held in currentInterstitial and
 * currentBanner, which load failures, close events and discarded ads reset to null. Rewarded
 * requests are refused.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TaldaRio.AdMob;

namespace TaldaRio
{
    /////////////////////////////////////////////////////////////////////////
    //
    // AdMob Interstitial Provider
    // See google documentation at https://developers.google.com/admob/
    //
    /////////////////////////////////////////////////////////////////////////
    
    public class AdMobProvider : AdProviderAdapter, IHideableAdProvider
    {
        public const string PROVIDER_NAME = "admob";

        public override event OnAdProviderReadyDelegate OnProviderReady;

        private readonly string providerName;
        private readonly string providerBank;

        private AdControl currentInterstitial;
        private BannerAdControl currentBanner;
        private bool testMode;

        public AdMobProvider(string bank)
        {
            this.providerBank = bank;
            // The bank name is part of both the provider name and every config key. For example,
            // bank "main" gives the name "admob.main" and keys under
            // ad_service.admob.banks.main.zones.
            this.providerName = string.Format("{0}.{1}", PROVIDER_NAME, providerBank);

            LogI("plugin ready");
        }

        public override string ProviderName { get { return providerName; } }

        public override void OnLoginCompleted(bool firstLogin)
        {
            // Readiness is announced only after the first login; later logins raise nothing.
            if (firstLogin)
            {
                if (OnProviderReady != null)
                {
                    OnProviderReady();
                }
            }
        }

        private void CacheAd(string zone, string adUnitID, bool isInterstitial, Action<bool> Callback)
        {
            if (!string.IsNullOrEmpty(adUnitID))
            {
                // Targeting carries only fields the player has set: a default birthday or an
                // Undefined gender is left out, so the dictionary may be empty.
                var targetingInfo = new Dictionary<string, object>()
                {
                };

                if (GameClient.Instance.Player.Birthday != default(DateTime))
                {
                    targetingInfo.Add("birthday", GameClient.Instance.Player.Birthday);
                }

                if (GameClient.Instance.Player.Gender != Player.GenderType.Undefined)
                {
                    targetingInfo.Add("gender", GameClient.Instance.Player.Gender);
                }

                if (isInterstitial)
                {
                    // Any interstitial reference held from an earlier request is dropped before
                    // the new load starts.
                    currentInterstitial = null;
        
                    // On failure the field is cleared, so IsShowingAd and the show step don't use
                    // a failed control. The caller's callback receives the result either way.
                    AdLoadEventHandler loadCallback = delegate(bool success, string error)
                    {
                        // If the load has failed lets go back and let the game logic deal with it
                        if (!success) 
                        {
                            LogI("Interstitial ad failed to load. (Reason: {0})", error);
                            currentInterstitial = null;
                        }

                        Callback(success);
                    };

                    currentInterstitial = AdMobProxy.Instance.LoadInterstitialAd(adUnitID, targetingInfo, testMode, loadCallback);
                
                    // Closing an interstitial is what reports the ad as finished to the base
                    // adapter, after which the control is released.
                    currentInterstitial.OnClose += () =>
                    {
                        NotifyAdFinished(true);

                        currentInterstitial.Destroy();
                        currentInterstitial = null;
                    };
                }
                else
                {
                    currentBanner = null;
                
                    AdLoadEventHandler loadCallback = delegate(bool success, string error)
                    {
                        // If the load has failed lets go back and let the game logic deal with it
                        if (!success) 
                        {
                            LogI("Banner ad failed to load. (Reason: {0})", error);
                            currentBanner = null;
                        }

                        Callback(success);
                    };
                                    
                    currentBanner = AdMobProxy.Instance.LoadBannerAd(adUnitID, BannerPosition.BOTTOM, targetingInfo, testMode, loadCallback);
                    // A closed banner is destroyed and cleared but, unlike the interstitial path,
                    // it does not call NotifyAdFinished.
                    currentBanner.OnClose += () =>
                    {
                        currentBanner.Destroy();
                        currentBanner = null;
                    };
                }
            }
            else
            {
                // An empty unit ID can remain even after the default-zone fallback; it fails the
                // request without loading anything.
                LogI("Null ad unit for zone {0}, skipping", zone);
                Callback(false);
            }
        }

        /// <summary>
        /// Settings come from global keys ad_service.admob.banks.&lt;bank&gt;.zones.&lt;zone&gt;.*.
        /// Missing size bounds default to int.MinValue and int.MaxValue, so they never exclude a
        /// device.
        /// </summary>
        private void GetZoneSettings(string zone, out string adUnitID, out bool isInterstitial, out bool resolutionMatches)
        {
            adUnitID = GameController.GetGlobalString("ad_service.admob.banks." + this.providerBank + ".zones." + zone + ".unit_ad");
            isInterstitial = GameController.GetGlobalFlag("ad_service.admob.banks." + this.providerBank + ".zones." + zone + ".is_interstitial");
            int minWidth = GameController.GetGlobalInt("ad_service.admob.banks." + this.providerBank + ".zones." + zone + ".min_width", int.MinValue);
            int minHeight = GameController.GetGlobalInt("ad_service.admob.banks." + this.providerBank + ".zones." + zone + ".min_height", int.MinValue);
            int maxWidth = GameController.GetGlobalInt("ad_service.admob.banks." + this.providerBank + ".zones." + zone + ".max_width", int.MaxValue);
            int maxHeight = GameController.GetGlobalInt("ad_service.admob.banks." + this.providerBank + ".zones." + zone + ".max_height", int.MaxValue);

            // Sizes are compared regardless of orientation: the longer screen side is checked
            // against the larger bound of each pair, and the shorter side against the smaller. For
            // a 1080x1920 screen with min_width 800 and min_height 1200, 1920 >= 1200 and 1080 >=
            // 800, so the zone matches.
            int unswappedWidth = Math.Max(Screen.width, Screen.height);
            int unswappedHeight = Math.Min(Screen.width, Screen.height);

            // make sure the resolution matches
            resolutionMatches = unswappedWidth >= Math.Max(minWidth, minHeight) && unswappedHeight >= Math.Min(minWidth, minHeight)
                && unswappedWidth <= Math.Max(maxWidth, maxHeight) && unswappedHeight <= Math.Min(maxWidth, maxHeight);

            // fallback if the ad unit ID is empty
            if (string.IsNullOrEmpty(adUnitID) && zone != "default")
            {
                // The fallback overwrites all three outputs with the default zone's values,
                // including resolutionMatches. The recursion stops there because the zone is then
                // "default".
                GetZoneSettings("default", out adUnitID, out isInterstitial, out resolutionMatches);
            }
        }
		
		/// <summary>
        /// Request an ad in the desired zone.
        /// <param name="zone">Zone.</param>
        /// <param name="reward">If set to <c>true</c> show a #rewarded ad.</param>
		/// <param name="shouldShowAd"> A delegate to invoke to determine if an ad should be shown currently. Can be null to always show ad when allowed.</param>
        /// <param name="Callback">A delegate to invoke when the ad request has finished</param>
        /// </summary>
        public override void ShowAd(string zone, bool reward, Func<bool> shouldShowAd, Action<bool> Callback)
        {
			// A null predicate becomes one that always allows showing.
			shouldShowAd = shouldShowAd == null ? () => { return true; } : shouldShowAd;
            // Rewarded ads are not served by this provider, so such requests fail at once.
            if (reward)
            {
                Callback(false);
                return;
            }

            string unit_ad;
            bool isInterstitial;
            bool resolutionMatches;

            GetZoneSettings(zone, out unit_ad, out isInterstitial, out resolutionMatches);
            if (!resolutionMatches)
            {
                LogD("Ad resolution does not match this device, skipping");
                Callback(false);
            }
            else
            {
                // isInterstitial is captured here and picks which field holds the loaded control
                // when the load callback runs.
                CacheAd(zone, unit_ad, isInterstitial, (bool success) =>
                {
                    if (success)
                    {
                        // we first cancel if req said not to show
                        if (shouldShowAd())
                        {
                            // The predicate is evaluated when loading completes, not when the
                            // request was made.
                            if (isInterstitial)
                            {
                                currentInterstitial.Show();
                            }
                            else
                            {
                                currentBanner.Show();
                            }
                        }
                        else
                        {
                            // A loaded ad that may not be shown is destroyed and cleared rather
                            // than kept for a later request.
                            if (isInterstitial)
                            {
                                currentInterstitial.Destroy();
                                currentInterstitial = null;
                            }
                            else
                            {
                                currentBanner.Destroy();
                                currentBanner = null;
                            }
                        }

                    }
                    // The callback reports whether loading succeeded, so it gets true even when
                    // the ad was discarded above.
                    Callback(success);
                });
            }
        }
        
        /// <summary>
        /// Only a held banner is hidden; interstitials are untouched, and currentBanner is not
        /// cleared.
        /// </summary>
        public void HideAd()
        {
            if (currentBanner != null)
            {
                currentBanner.Hide();
            }        
        }
        
        /// <summary>
        /// Only an interstitial counts as showing; a visible banner does not make this return true.
        /// </summary>
        public override bool IsShowingAd()
        {
            return currentInterstitial != null && currentInterstitial.IsShowing();
        }
    }
}
