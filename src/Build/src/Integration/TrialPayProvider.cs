/*
 * Adapts the TrialPay offer wall to the IAdProvider interface. The SDK instance is configured
 * lazily: it is given the player's id, age, gender and game id, then each configured zone with
 * both a touchpoint and a vic is registered and checked for availability. The instance is kept
 * only if the zone config is non-empty. Showing and availability checks use the single
 * freeCoinsButton touchpoint, whatever zone is passed.
 */
using System;
using UnityEngine;
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class TrialPayProvider : IAdProvider
    {
        public const string PROVIDER_NAME = "trialpay";

        public string ProviderName { get { return PROVIDER_NAME; } }

        public event OnAdProviderReadyDelegate OnProviderReady;

        private ITrialpayIntegration _trialpayIntegration;
        /// <summary>
        /// Each read retries LazyInit, so this stays null until player data and zone config allow
        /// setup; after that it returns the stored instance.
        /// </summary>
        private ITrialpayIntegration trialpayIntegration
        {
            get
            {
                LazyInit();
                return _trialpayIntegration;
            }
        }

        public bool InitCheck { get { return trialpayIntegration != null; } }

        public void Start() {
        }

        /// <summary>
        /// Only the first login triggers setup, and OnProviderReady fires then even if setup left
        /// the integration null.
        /// </summary>
        public void OnLoginCompleted(bool firstLogin)
        {
            if (firstLogin)
            {
                LazyInit();
                if (OnProviderReady != null)
                {
                    OnProviderReady();
                }
            }
        }

        void LazyInit()
        {
            if (_trialpayIntegration != null)
            {
                return;
            }
            // Uses the overload that takes an explicit instance, because going through
            // trialpayIntegration here would call LazyInit again.
            WithParams(TrialpayIntegration.getInstance(), trialPay =>
            {
                if(trialPay == null)
                {
                    return;
                }
                trialPay.setVerbose(false);
                var zones = GameController.GetGlobalDict("ad_service.trialpay.zones");
                // vic and touchpoint are mandatory
                foreach(DictionaryEntry entry in zones)
                {
                    var zone = entry.Value as Hashtable;
                    if (zone.ContainsKey("touchpoint") && zone.ContainsKey("vic"))
                    {
                        string touchpoint = zone["touchpoint"] as string;
                        string vic = zone["vic"] as string;
                        trialPay.registerVic(touchpoint, vic);
                        trialPay.startAvailabilityCheck(touchpoint);
                        Debug.Log(":TRIALPAY: trialpay " + trialPay.getSdkVersion() + " provider ready! vic=" + vic + ", touch=" + touchpoint);
                    }
                }
                // Kept whenever the zone dictionary is non-empty, even if no entry had both keys;
                // otherwise later reads retry the whole setup.
                if (zones.Count > 0)
                {
                    _trialpayIntegration = trialPay;
                }
            });
        }

        void WithParams(ITrialpayIntegration trialPay, Action<ITrialpayIntegration> f)
        {
            GameClient client = GameController.Instance.Client;
            var playerId = client.GetPlayerTalsavikId();
            int playerAge = client.Player.Age;
            char playerSex = client.Player.GenderUpper[0];
            int idVideoGame = client.IdVideoGame;

            // Without a valid player id, game id or SDK instance, the callback gets null, so
            // callers take their no-integration path.
            if (playerId <= 0 || idVideoGame <= 0 || trialPay == null)
            {
                f(null); // Trialpay skips offers if this method is not called
                return; 
            }

            // Need to use atleast 2 numbers to not break statistics
            // results from trialpay
            string id = playerId.ToString("00");
            // The "00" format pads to at least two digits: player 7 becomes "07", while player 123
            // stays "123".
            trialPay.setSid(id);
            trialPay.setAge(playerAge);
            trialPay.setGender(playerSex);
            trialPay.setCustomParam("idVideoGame", idVideoGame.ToString());
            Debug.Log(":TrialPay: idVideoGame = " + idVideoGame);
            f(trialPay);
        }

        /// <summary>
        /// Resolves the instance through trialpayIntegration, so the player parameters are pushed
        /// again on each cache or show request.
        /// </summary>
        void WithParams(Action<ITrialpayIntegration> f)
        {
            WithParams(this.trialpayIntegration, f);
        }


        void CacheAd(string zone) {
            const string zoneTouchpoint = "freeCoinsButton";
            WithParams(tp =>
            {
                tp.Map(t => t.startAvailabilityCheck(zoneTouchpoint));
            });
        }


        public void ShowAd(string zone, bool reward, Func<bool> shouldShowAd, Action<bool> callback)
        {
            const string zoneTouchpoint = "freeCoinsButton";
            WithParams(tp =>
            {
                // With no usable instance, the callback gets false. Otherwise the wall opens on
                // the fixed touchpoint and true is reported at once, not when the wall closes.
                tp.Match(() => callback(false), t => { t.open(zoneTouchpoint); callback(true); });
            });
        }


        /// <summary>
        /// Null while the integration is not set up, otherwise the SDK's availability for the fixed
        /// touchpoint.
        /// </summary>
        Nullable<bool> HasCachedAd(string zone) {
            // we only support one zone as in the platform we only have one touchpoint
            const string zoneTouchpoint = "freeCoinsButton";
            return trialpayIntegration.Map(t => t.isAvailable(zoneTouchpoint));
        }

        public bool IsShowingAd()
        {
            return TrialpayIntegration.isWallOpen;
        }

        public void NotifyAdFinished(bool success) {
        }
    }
}
