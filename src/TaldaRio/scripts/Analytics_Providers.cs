using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.CrashLog;
using TaldaRio;
using TaldaRio.Firebase;
using TaldaRio.Extensions;

namespace TaldaRio.Analytics
{
    public class AppsFlyerProvider : AnalyticProvider<AppsFlyerProvider>
    {
        private static readonly string DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";
        private static readonly string EVENT_NAME_INVITE = "af_invite";
        private static readonly string EVENT_NAME_TEST_ANDROID = "af_android_test";
        private static readonly string EVENT_NAME_TEST_IOS = "af_ios_test";
        private static readonly string EVENT_NAME_TEST_OTHER = "af_other_test";

        private static readonly string EVENT_ARGUMENT_AMOUNT = "amount";


        private bool started = false;
        private long prevId = 0;
        private TalsavikAnalytics handler;

        public override IAnalyticProvider Init(TalsavikAnalytics handler)
        {
            this.handler = handler;

            // Listen to login event.
            GameController.Instance.OnLoginCompleted += OnLoginCompleted;


            // Clients friends invited event
            GameClient.Instance.OnFriendsInvited += OnFriendsInvited;

            return this;
        }

        private void OnLoginCompleted()
        {
            try
            {
                StartSdk();
            }
#pragma warning disable RECS0022 // A catch clause that catches System.Exception and has an empty body
            catch (Exception ex)
#pragma warning restore RECS0022 // A catch clause that catches System.Exception and has an empty body
            {
                Debug.LogError(":AppsFlyer: Caught exception in login completed callback");
                Debug.LogException(ex);
            }
        }

        private void StartSdk()
        {
            long id = GameController.Instance.Client.GetPlayerTalsavikId();
            bool useDebug = Debug.isDebugBuild;

            if (started && id == prevId)
            {
                return;
            }

            string devKey = DEV_KEY;
            string appId = GameController.GetGlobalString("tracking.appsflyer." + ProjectSettings.GetPlatformLabel().ToLower() + ".app_id", string.Empty);

            if (Check(id))
            {
                AppsFlyer.init(devKey);
                AppsFlyer.setCustomerUserID(string.Format("{0:d}", id)); // since customerId is unique to each user, this is the parameter you want to use every time a client calls the SDK
                AppsFlyer.setIsDebug(useDebug);
                AppsFlyer.setAppID(appId);
                AppsFlyer.loadConversionData(handler.gameObject.name, "didReceiveConversionData", "didReceiveConversionDataWithError");
                Debug.Log(":AppsFlyer: DebugMode = " + useDebug);

                started = true;
                prevId = id;
                DeviceIdentification.DeviceIdentification.Instance.SetTalsaVikIdentifier("appsflyer", AppsFlyer.getAppsFlyerId(), ok =>
                {
                    if (!ok)
                    {
                        Debug.LogError(":AppsFlyer: Error setting appsflyer identifier in server");
                    }
                });
            }
        }

        private void SendTestEvent()
        {
            Debug.Log(":AppsFlyer: Sending test event");
            Dictionary<string, string> configDict = new Dictionary<string, string>();
            var eventName = EVENT_NAME_TEST_OTHER;

#if UNITY_IOS
            eventName = EVENT_NAME_TEST_IOS;
#elif UNITY_ANDROID
            eventName = EVENT_NAME_TEST_ANDROID;
#endif

            AppsFlyer.trackRichEvent(eventName, configDict);
        }

        private bool Check(long id)
        {
            if (id <= 0)
            {
                Debug.LogWarning(":AppsFlyer: TalsaVikId = " + id);
                return false;
            }

            return true;
        }

        #region Events

        private void OnFriendsInvited(int amount)
        {
            try
            {
                SendInviteEvent(amount);
            }
#pragma warning disable RECS0022 // A catch clause that catches System.Exception and has an empty body
            catch (Exception ex)
#pragma warning restore RECS0022 // A catch clause that catches System.Exception and has an empty body
            {
                Debug.LogError(":AppsFlyer: Caught exception in friends invited callback");
                Debug.LogException(ex);
            }
        }

        private void SendInviteEvent(int amount)
        {
            Debug.Log(":AppsFlyer: Sending invite event");
            Dictionary<string, string> argumentDictionary = new Dictionary<string, string>();
            argumentDictionary.Add(EVENT_ARGUMENT_AMOUNT, string.Format("{0}", amount));

            AppsFlyer.trackRichEvent(EVENT_NAME_INVITE, argumentDictionary);
        }

        #endregion

        #region Test

        private void didReceiveConversionData(string conversionData)
        {
            MonoBehaviour.print(":AppsFlyer: got conversion data = " + conversionData);
        }

        public void didReceiveConversionDataWithError(string error)
        {
            MonoBehaviour.print(":AppsFlyer: got conversion data error = " + error);
        }

        #endregion
    }
}
