/*
 * Shows ads from the game's own host in a PopupAdWebview. ShowAd builds a publisMobile.jsp URL
 * carrying the zone as campaign, plus the player's segmentation code, the game name and the
 * platform label, then opens the popup in the current scene. The popup reports availability
 * through its Init callback. currentAd holds the popup only while an ad is available, and
 * IsShowingAd, HideAd and the close handler all read it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class IMAdsProvider : AdProviderAdapter, IHideableAdProvider
    {
        public const string PROVIDER_NAME = "imads";

        public override event OnAdProviderReadyDelegate OnProviderReady;
        private PopupAdWebview currentAd;

        public IMAdsProvider()
        {
            
        }

        public override string ProviderName { get { return PROVIDER_NAME; } }

        public override void OnLoginCompleted(bool firstLogin)
        {
            // Readiness is raised only for the first login; later logins return here.
            if (!firstLogin)
            {
                return;
            }

            if (OnProviderReady != null)
            {
                OnProviderReady();
            }
        }

        public override void ShowAd(string zone, bool reward, Func<bool> shouldShowAd, Action<bool> callback)
        {
            shouldShowAd = shouldShowAd == null ? () => { return true; } : shouldShowAd;
            string url = string.Format("{0}/{1}", ProjectSettings.GetGameHost(), "publisMobile.jsp");
            var urlParams = new Dictionary<string, string>
            {
                { "campaign", zone },
                { "psgroup", GameController.GetInstance().Client.Player.GetSegmentationCode().ToString() },
                { "gameName", ProjectSettings.GetGameName()},
                { "psEnvironment", ProjectSettings.GetPlatformLabel() }
            };

            url = MiscExt.BuildURL(url, urlParams);

            Scene currentScene = GameController.GetCurrentScene();
            // Without a current scene there is nowhere to open the popup, so the request fails at
            // once with false.
            if (currentScene == null)
            {
                LogW("Can't show ad because current scene is null!");
                callback(false);
                return;
            }

            currentScene.OpenPopup<PopupAdWebview>((popup => 
            {
                // Cleared before Init so a previous ad's popup is not treated as showing while
                // this one's availability is still pending.
                currentAd = null;
                popup.Init(url, shouldShowAd, (adAvailable) =>
                {
                    LogI("Ad available: {0}", adAvailable);

                    // Only a popup with an available ad is remembered, so IsShowingAd and HideAd
                    // ignore a popup that had nothing to show.
                    currentAd = adAvailable ? popup : null;
                    callback(adAvailable);
                });

                popup.OnClosed += (_) =>
                {
                    // NotifyAdFinished fires only when the closed popup held an available ad;
                    // currentAd is then cleared either way.
                    if (currentAd)
                    {
                        NotifyAdFinished(true);
                    }
                    currentAd = null;
                };
            }));
        }

        public void HideAd()
        {
            if (currentAd != null)
            {
                currentAd.Close();
            }
        }

        public override bool IsShowingAd()
        {
            return currentAd != null && currentAd.IsVisible();
        }
    }
}
