/*
 * Sets up crash reporting and analytics providers once, when the persistent singleton wakes.
 * OnAwake first reads the analytics settings and the project id from ProjectSettings, and Init
 * then acts on them. Crash reporting starts only when it is enabled and the id is non-empty. A
 * Firebase provider is registered only when analytics is enabled. An AppsFlyer provider is
 * appended later, when OnReceivedGlobalProperties is called with a global flag turned on. Each
 * provider is built by AnalyticProvider<T>.Create, which makes the instance and hands it this
 * singleton through Init.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.CrashLog;
using TaldaRio;
using TaldaRio.Firebase;
using TaldaRio.Extensions;

namespace TaldaRio.Analytics
{
    public class TalsavikAnalytics : PersistentSingleton<TalsavikAnalytics, HideInHierarchy>
    {
        private List<IAnalyticProvider> providers = new List<IAnalyticProvider>();

        public ProjectSettings.AnalyticsSettingsEntry Settings
        {
            get;
            private set;
        }

        public string UPID
        {
            get;
            private set;
        }

        /// <summary>
        /// Settings and UPID must be assigned before Init, because Init reads both.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            Settings = BaseSettings<ProjectSettings>.GetInstance().GameSettings.AnalyticsSettings;
            UPID = ProjectSettings.GetUPID();
            Init();
        }

        private void Init()
        {
            // With the setting off, or with an empty UPID, only a warning is logged and crash
            // reporting is never initialised.
            if (Settings.EnableCrashReporting)
            {
                if (!string.IsNullOrEmpty(UPID))
                {
                    CrashReporting.Init(UPID, ProjectSettings.GetGameVersionLabel(), SystemInfo.deviceUniqueIdentifier);
                }

                else
                {
                    Debug.LogWarning(":TalsavikAnalytics: No 'UnityProjectID' defined in ProjectSettings, no crash reports will be logged.");
                }
            }

            else
            {
                Debug.LogWarning(":TalsavikAnalytics: CrashReporting disabled");
            }


            if (Settings.EnableAnalytics)
            {
                providers.Add(AnalyticProvider<FirebaseProvider>.Create(this));
            }
        }


        /// <summary>
        /// The flag defaults to false, so a missing flag adds no AppsFlyer provider; each call with
        /// the flag on appends another one.
        /// </summary>
        public void OnReceivedGlobalProperties()
        {
            if (GameController.GetGlobalFlag("tracking.appsflyer.enabled", false))
            {
                providers.Add(AnalyticProvider<AppsFlyerProvider>.Create(this));
            }
        }
    }

    public abstract class AnalyticProvider<T> : IAnalyticProvider where T : AnalyticProvider<T>
    {
        public abstract IAnalyticProvider Init(TalsavikAnalytics handler);

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor on T; the value Init
        /// returns is ignored and the new instance is returned.
        /// </summary>
        public static T Create(TalsavikAnalytics handler)
        {
            T instance = (T)Activator.CreateInstance(typeof(T));
            instance.Init(handler);

            return instance;
        }
    }

   

    public class FirebaseProvider : AnalyticProvider<FirebaseProvider>
    {
        private TalsavikAnalytics handler;
        private FirebaseProxy proxy;

        /// <summary>
        /// Caches the owning handler and the current FirebaseProxy instance, then returns itself.
        /// </summary>
        public override IAnalyticProvider Init(TalsavikAnalytics handler)
        {
            this.handler = handler;
            this.proxy = FirebaseProxy.Instance;
            return this;
        }
    }
}
