using System;
using Facebook.Unity;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Jobs;
using XUPorterJSON;
using Screen = UnityEngine.Screen;

namespace PriroVio{
    public class PSPluginController : PersistentSingleton<PSPluginController, ShowInHierarchy>
    {
        public const string NOTIFICATIONS_ALWAYS_ON_PROP = "game.notifications.alwaysenabled";
        public const string NOTIFICATIONS_IN_APP_ENABLED_PROP = "game.notifications.inappenabled";

        public string TAG { get { return Instance ? Instance.name : "PSPLUGIN"; } }

        public PushController PushController { get; private set; }
        public VibrationController VibrationController { get; private set; }
        public InboxController InboxController { get; private set; }
        public ShareController ShareController { get; private set; }

        private short callbackIdGen = 0;
        private readonly Dictionary<short, Action<Hashtable>> callbacks = new Dictionary<short, Action<Hashtable>>();
        
        private const string CLASS_NAME =
#if UNITY_ANDROID && !UNITY_EDITOR
                "unity.talsavik.com.psplugin.unity.PSUnityWrapper";
#else
                null;
#endif

        // deferred actions
        public class DeferredAction
        {
            public readonly Action Action;
            public readonly float Time;
            public readonly bool IsLooping;

            public DeferredAction(Action action, float time, bool isLooping)
            {
                Action = action;
                Time = time;
                EndTime = UnityEngine.Time.realtimeSinceStartup + Time;
                IsLooping = isLooping;
            }

            public float EndTime { get; private set; }

            public bool Expired()
            {
                return UnityEngine.Time.realtimeSinceStartup > EndTime;
            }

            public void Execute()
            {
                try
                {
                    Action();
                }
                catch (Exception e)
                {
                    Debug.LogWarning(string.Format("Failed to execute deferred action {0} with error {1}", Action, e));
                }
                if (IsLooping)
                {
                    EndTime = UnityEngine.Time.realtimeSinceStartup + Time;
                }
            }
        }

        private List<DeferredAction> executeDeferred = new List<DeferredAction>();

        protected override void OnAwake()
        {
            base.OnAwake();
            PSLog.L(PSPluginLogCategories.PSPlugin).Invoke(PSLog.Format(PSPluginLogCategories.PSPlugin, "PSPlugin Enabled"));

            PushController = this.GetOrAddComponent<PushController>();
            VibrationController = this.GetOrAddComponent<VibrationController>();
            InboxController = this.GetOrAddComponent<InboxController>();
            ShareController = this.GetOrAddComponent<ShareController>();
                        
            #if UNITY_ANDROID && !UNITY_EDITOR
            using (var javaClass = new AndroidJavaClass(CLASS_NAME))
            {
                javaClass.CallStatic("Initialize");
            }
            #endif
        }

        public void OnReceivedGlobalProperties() {
            SetupNotifications();
        }

        private void SetupNotifications()
        {
            #if UNITY_ANDROID && !UNITY_EDITOR
            if (PushController != null)
            {
                PushController.SetupNotifications();
            }
            #endif
        }

        protected override void OnStart() 
        {
            GameController.GetInstance ().OnLoginCompleted += delegate {
                if(GameController.GetInstance().Client.Player != null)
                    PSPluginController.Instance.OnPlayerReady(GameController.GetInstance().Client.Player);
            };

            GameController.GetInstance().OnLogoutCompleted += OnPlayerLogout;
            SetupNotifications();
        }

        protected override void OnShutdown()
        {
			base.OnShutdown ();
        }

		protected override void OnPause(bool pauseStatus)
		{
			base.OnPause (pauseStatus);
			#if UNITY_ANDROID && !UNITY_EDITOR
			using (AndroidJavaClass psplugin = new AndroidJavaClass(CLASS_NAME))
			{
				//Pause main activity
				if (pauseStatus)
				{ 
					psplugin.CallStatic("onPause");
				}
				//Resumes main activity
				else 
				{ 
					psplugin.CallStatic("onResume");
				}
			}
			#endif
		}

        private void LateUpdate()
        {
            lock(executeDeferred)
            {
                if (executeDeferred.Count > 0)
                {
                    for (int i = executeDeferred.Count - 1; i >= 0; --i)
                    {
                        if (executeDeferred[i].Expired())
                        {
                            DeferredAction a = executeDeferred[i];
                            if (!a.IsLooping)
                            {
                                executeDeferred.RemoveAt(i);
                            }
                            a.Execute();
                        }
                    }
                }
            }
        }

        #region public method
        public static short AddCallback(Action<Hashtable> callback)
        {
            var callbacks = PSPluginController.Instance.callbacks;
            short id = PSPluginController.Instance.callbackIdGen;
            do
            {
                ++id;
            } while (callbacks.ContainsKey(id));
            PSPluginController.Instance.callbackIdGen = id;
            callbacks.Add(id, callback);
            return id;
        }

        public void InvokeCallback(string message)
        {
            var ht = MiniJsonExtensions.hashtableFromJson(message);
            var id = Convert.ToInt16(ht["callback_id"]);
            if (callbacks.ContainsKey(id))
            {
                var cb = callbacks[id];
                callbacks.Remove(id);
                TaskRunner.QueueOnMainThread(delegate { cb(ht); });
            }
            else
            {
                Debug.LogError("could not find callback for message " + message);
            }
        }

        public void AddDeferredAction(DeferredAction action)
        {
            lock (executeDeferred)
            {
                executeDeferred.Add(action);
            }
        }

        public void AddDeferredAction(Action action, float time, bool isLooping = false)
        {
            AddDeferredAction(new DeferredAction(action, time, isLooping));
        }

        public void ClearDeferredAction(DeferredAction action)
        {
            lock (executeDeferred)
            {
                executeDeferred.Remove(action);
            }
        }

        public void ClearDeferredAction(Action action)
        {
            lock (executeDeferred)
            {
                executeDeferred.RemoveAll(a => a.Action == action);
            }
        }

        public void OnConnection() {
        }

        public void OnConnectionLost() {
        }

        protected override void OnTravelToSceneCompleted(string prevScene, string newScene) {
            base.OnTravelToSceneCompleted(prevScene, newScene);
            if(PushController != null){
                PushController.OnTravelToSceneCompleted (prevScene, newScene);
            }
        }

		#region player methods
        public void OnPlayerReady(Player player)
        {
			GCMWrapper.SetLastIDUser(GameController.GetInstance().Client.IdUser.ToString());
			PushController.CreateEndPoint(true);
        }

        public void OnPlayerLogout()
        {
            GCMWrapper.SetLastIDUser("0");
        }
        #endregion

        #region java bridge
        public static string GetDeviceLocale()
        {
            using (var javaClass = new AndroidJavaClass(CLASS_NAME))
            {
                return LocaleCodes.ValidateCultureName(javaClass.CallStatic<string>("GetDeviceLocale"));
            }
        }

        //check google play services
        public static bool CheckPlayServices()
        {
            using (var javaClass = new AndroidJavaClass(CLASS_NAME))
            {
                return javaClass.CallStatic<bool>("CheckPlayServices");
            }
        }

        public static void KeepScreenAlwaysOn()
        {
            using (var javaClass = new AndroidJavaClass(CLASS_NAME))
            {
                javaClass.CallStatic("KeepScreenAlwaysOn");
            }
        }

        public static string GetSdCardPath()
        {
            using (var javaClass = new AndroidJavaClass(CLASS_NAME))
            {
                return javaClass.CallStatic<string>("GetSdCardPath");
            }
        }

        public void OnNativeInitialized(string message)
        {
            message = UnicodeUtils.FromUnicodeToStringByteLevel(message);
            if (Debug.isDebugBuild)
            {
                Debug.Log(string.Format("[{0}] native part has been initialized", TAG));
            }
            if (PushController != null)
            {
                PushController.NotifyNativeInitialized(message);
            }
        }

        public void OnPushMessageProcessed(string message)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log(string.Format("[{0}] OnPushMessageProcessed :: {1}", TAG, message));
            }

            if (PushController != null)
            {
                PushController.NotifyPushMessageProcessed(new PSMessage<PushMessage>(message));
            }
        }

        public void OnPushMessage(string message)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log(string.Format("[{0}] OnPushMessage :: {1}", TAG, message));
            }

            if (PushController != null)
            {
                //Send unprocessed message to Push Controller
                PushController.NotifyPushMessage(new PSMessage<PushMessage>(message));
            }
        }
        #endregion

            #endregion
    }
}
