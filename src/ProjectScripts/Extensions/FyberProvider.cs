using System;
using TaldaRio.Fyber;
using UnityEngine;

namespace TaldaRio
{
    public class FyberProvider : AdProviderAdapter, FyberEventHandler
    {
        public const string PROVIDER_NAME = "sponsorpay";

        public override event OnAdProviderReadyDelegate OnProviderReady;

        private readonly string appId;
        private readonly string securityToken;

        private FyberProxy proxy;

        private Action whenAdFinishes;
        
        public FyberProvider() : base()
        {
            proxy = GetFyberProxyInstance();
            appId = GameController.GetGlobalString(string.Format("ad_service.sponsorpay.{0}.app_id", Platform));
            securityToken = GameController.GetGlobalString(string.Format("ad_service.sponsorpay.{0}.security_token", Platform));

            if (string.IsNullOrEmpty(appId))
            {
                throw new AdProviderInitException("appID is null or empty");
            }

            if (string.IsNullOrEmpty(securityToken))
            {
                throw new AdProviderInitException("securityToken is null or empty");
            }
        }

        public override string ProviderName
        {
            get
            {
                return PROVIDER_NAME;
            }
        }

        private FyberProxy GetFyberProxyInstance()
        {
            return FyberProxy.Instance;
        }

        public override void Start()
        {

        }

        public override void OnLoginCompleted(bool firstLogin)
        {
            long whateverTheUserIs = GameController.GetInstance().Client.GetPlayerTalsavikId();
            string userId = Convert.ToString(whateverTheUserIs);

            if (firstLogin)
            {
                proxy.InitSDK(appId, userId, securityToken, this);                
            }
            else // update the userID
            {
                proxy.SetUserId(userId);
            }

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
        /// <param name="Callback">A delegate to invoke when the ad request has finished</param>
        /// </summary>
        public override void ShowAd(string zone, bool reward, Func<bool> shouldShowAd, Action<bool> Callback)
        {

			shouldShowAd = shouldShowAd == null ? () => { return true; } : shouldShowAd;

#if !UNITY_EDITOR

            if(proxy.IsShowingAd())
            {
                LogW("Not requesting ad because there is already one being shown");
                Callback(true);
                return;
            }
#endif
            LogD("ShowAd request received");
            if (reward)
            {
                proxy.RequestRewardedAd((success, adControl) => 
                {
                    if (success)
                    {                        
						if (shouldShowAd())
                        {
                            adControl.Show();
                        }
                        else
                        {
                            LogW("Not showing ad because scene does not allow it.");
                        }
                    }
                    
                    Callback(success);
                });
            }
            else
            {
                proxy.RequestInterstitialAd((success, adControl) => 
                {
                    if (success)
                    {
                        if (shouldShowAd())
                        {
                            adControl.Show();
                        }
                        else
                        {
                            LogW("Not showing ad because scene does not allow it.");
                        }
                    }

                    Callback(success);
                });
            }                        
        }
        
        public override bool IsShowingAd()
        {
            return proxy.IsShowingAd();
        }

        public void OnNativeError(string message)
        {
        }

        public void OnAdFinished(bool success)
        {
            NotifyAdFinished(success);
        }

    }
}
