using System;
using UnityEngine;
using System.Collections.Generic;

namespace TaldaRio
{
    public class VidCoinProvider : IAdProvider
    {
        public event OnAdProviderReadyDelegate OnProviderReady;

        public const string PROVIDER_NAME = "vidcoin";

        private GameObject vidcoinGO;
        private bool isConfigured = false;
        private readonly string gameId;
        private readonly string defPlacement;

        private bool is_showing;

        public VidCoinProvider()
        {
            var platform = ProjectSettings.GetPlatformLabel().ToLowerInvariant();
            gameId = GameController.GetGlobalString(string.Format("ad_service.{0}.{1}.gameID", PROVIDER_NAME, platform), string.Empty);
            defPlacement = GameController.GetGlobalString(string.Format("ad_service.{0}.{1}.def_placement", PROVIDER_NAME, platform), string.Empty);
            if (gameId == null || defPlacement == null)
            {
                throw new AdProviderInitException("VidCoin: gameId or defPlacement are null");
            }
            vidcoinGO = new GameObject("VidCoin");
            vidcoinGO.AddComponent<VidCoin>();
            VidCoin.StartWithGameId(gameId);
            VidCoin.SetLoggingEnabled(PSLog.IsEnabled(CommonLogCategories.Advertising));
            VidCoin.OnCampaignsUpdate.Add(OnCampaignsUpdateEvent);
            VidCoin.OnViewWillAppear.Add(OnViewWillAppearEvent);
            VidCoin.OnViewDidDisappear.Add(OnViewDidDisappearEvent);
            VidCoin.OnDidValidateView.Add(OnDidValidateViewEvent);

            is_showing = false;
        }

        public string ProviderName { get { return PROVIDER_NAME; } }

        public void Start()
        {

        }

        public void OnLoginCompleted(bool firstLogin)
        {
            PutConfiguration();
        }


        void PutConfiguration() {
            GameClient client = GameController.Instance.Client;
            var playerId = client.GetPlayerTalsavikId();

            if (!isConfigured && playerId > 0)
            {
                int year = client.Player.BirthYear;
                Player.GenderType sex = client.Player.Gender;
                
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("userGameId", playerId.ToString());
                if (year > 0)
                {
                    dict.Add("birthYear", year.ToString());
                }
                if (sex != Player.GenderType.Undefined)
                {
                    dict.Add("gender", sex == Player.GenderType.Female ? "FEMALE" : "MALE");
                }

                VidCoin.UpdateUserDictionary(dict);
                isConfigured = true;

                OnProviderReady?.Invoke();
            }
        }

        void CacheAd(string zone)
        {
            PutConfiguration();
            string placement = defPlacement;
            VidCoin.VideoIsAvailableForPlacement(placement);
        }

        public void ShowAd(string zone, bool reward, Func<bool> shouldShowAd, Action<bool> callback)
        {
            if (shouldShowAd == null)
            {
                shouldShowAd = () => true;
            }
            PutConfiguration();
            bool? has_cached = HasCachedAd(zone);
            if (has_cached.HasValue && has_cached.Value)
            {
                if (shouldShowAd())
                {
                    string placement = defPlacement;
                    VidCoin.PlayAdForPlacementCode(placement, true);
                }
                callback(true);
            }
            else
            {
                callback(false);
            }
        }

        bool? HasCachedAd(string zone)
        {
            string placement = defPlacement;
            return VidCoin.VideoIsAvailableForPlacement(placement);
        }

        public bool IsShowingAd()
        {
            return is_showing;
        }

        public void NotifyAdFinished(bool success)
        {
        }
        //---- ADD HANDLERS FUNCTIONS ON EVENTS ----
        //Function called when Campaigns are updated
        private void OnCampaignsUpdateEvent()
        {
            Debug.Log(":VIDCOIN: OnCampaignsUpdateEvent");
        }

        //This function is called when the view fade in begin.
        private void OnViewWillAppearEvent()
        {
            Debug.Log(":VIDCOIN: OnViewWillAppearEvent");
            this.is_showing = true;
        }

        //This function is called when the view disappear.
        private void OnViewDidDisappearEvent(Dictionary<string, object> info)
        {
            Debug.Log(":VIDCOIN: OnViewDidDisappearEvent");
            this.is_showing = false;
        }
        /*
         *  This function is called when the player has watched enough of the video to be able to get the reward.
         *  The dictionary contains a reward object that can contain multiple or now reward in the future
         *  For now consider there are only one reward with a value of 1.
         *  Don't use this callback to grant the reward, the reward is already granted.
         *  Please refer to the documentation for more information.
         */
        private void OnDidValidateViewEvent(Dictionary<string, object> info)
        {
            Debug.Log(":VIDCOIN: OnDidValidateViewEvent");
        }
    }
}
