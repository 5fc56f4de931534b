/*
 * Central persistent controller of the game: it boots subsystems during Awake and Start, runs a
 * registry of update handlers every frame, relays connection, login, travel and gift events, and
 * owns the global property tables. Other code registers IUpdateHandler objects into sets. Update
 * and LateUpdate rebuild those sets into sorted lists only when something changed, and always run
 * the priority tier before the normal tier. At Start, properties are read from JSON files in
 * persistent storage when present, and any gaps are filled from inspector defaults.
 * OnReceivedGlobalProperties later replaces them with server data, applies versioned patches,
 * starts global services once and builds the host routing table. Static getters walk dotted paths
 * through these tables for the rest of the game.
 */
using TaldaRio.Events;
using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;

namespace TaldaRio
{
    using TaldaRio.Analytics;
    using PriroVio;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using UnityEngine;
    using UnityEngine.SceneManagement;

    using XUPorterJSON;

    using TaldaRio.FacebookSDK;
    using TaldaRio.DeltaDNA;
    using Flurry;

    /// <summary>
    /// Lives as a persistent singleton. The static helpers below reach it through
    /// PersistentSingleton&lt;GameController, ShowInHierarchyNoSpawn&gt;.Instance, so most of them
    /// need a live instance in play mode.
    /// </summary>
    public class GameController : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>
    {
        public const float PS_WWW_TIMEOUT = 30.0f;
        /// <summary>
        /// Dotted path into the global properties. After each download, the dictionary found there
        /// is copied into hostRoutingTable with lowercased keys.
        /// </summary>
        public const string HOST_ROUTES_PROP = "game.conf.hostroutes";

        public delegate void OnLoginCompletedDelegate();
        public delegate void OnLogoutCompletedDelegate();
        public delegate void OnTravelDelegate(string prevScene, string newScene);
        
        public enum EnvironmentType
        {
            /// <summary>
            /// Demo takes the implicit value 1, between the two explicit values.
            /// </summary>
            Dev = 0, Demo, Production = 2
        }

        #region UpdateHandlers

        public class UpdateHandlerSorter : IComparer<IUpdateHandler>
        {
            /// <summary>
            /// Compares b to a, which gives descending GetUpdateOrder: handlers with orders 5, 1
            /// and 3 run as 5, 3, 1. List.Sort is unstable, so handlers with equal orders have no
            /// guaranteed order between them.
            /// </summary>
            public int Compare(IUpdateHandler a, IUpdateHandler b) => b.GetUpdateOrder().CompareTo(a.GetUpdateOrder());
        }

        public static UpdateHandlerSorter updateHandlerSorter = new UpdateHandlerSorter();

        /// <summary>
        /// Each phase (update and late update) has a normal tier and a priority tier. The HashSet
        /// records membership and blocks duplicates. The List is a sorted snapshot that is rebuilt
        /// from the set whenever the matching sort flag is set.
        /// </summary>
        private HashSet<IUpdateHandler> updateHandlers = new HashSet<IUpdateHandler>();
        private List<IUpdateHandler> updateHandlersList = new List<IUpdateHandler>();
        private HashSet<IUpdateHandler> updateHandlersPriority = new HashSet<IUpdateHandler>();
        private List<IUpdateHandler> updateHandlersPriorityList = new List<IUpdateHandler>();

        private HashSet<IUpdateHandler> lateUpdateHandlers = new HashSet<IUpdateHandler>();
        private List<IUpdateHandler> lateUpdateHandlersList = new List<IUpdateHandler>();
        private HashSet<IUpdateHandler> lateUpdateHandlersPriority = new HashSet<IUpdateHandler>();
        private List<IUpdateHandler> lateUpdateHandlersPriorityList = new List<IUpdateHandler>();

        /// <summary>
        /// Raised by register and unregister calls only when a set actually changed. Cleared by
        /// Update or LateUpdate just before the matching list is rebuilt.
        /// </summary>
        private bool sortUpdateHandlersList = false;
        private bool sortUpdateHandlersPriorityList = false;
        private bool sortLateUpdateHandlersList = false;
        private bool sortLateUpdateHandlersPriorityList = false;

        #endregion

        /// <summary>
        /// The static travel events are raised before the matching GlobalEventManager event. The
        /// instance login and logout events below are raised from OnConnectionJobChanged.
        /// </summary>
        public static event OnTravelDelegate OnTravelComplete;
        public static event OnTravelDelegate OnTravelStart;
        public event OnLoginCompletedDelegate OnLoginCompleted;
        public event OnLogoutCompletedDelegate OnLogoutCompleted;

        /// <summary>
        /// Looked up from the GameClient singleton on every access rather than cached.
        /// </summary>
        public GameClient Client { get { return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance; } }

        public TalsavikConnection Connection { get; private set; }

        public TaldaRio.FacebookSDK.FacebookController FBController { get; private set; }
        public GiftController GiftController { get; private set; }
        public DownloadController DownloadController { get; private set; }

        public bool BlockInputForAd { get; set; }

        [HideInInspector]
        public Scene CurrentScene;
        /// <summary>
        /// These three report false when no scene is set, instead of throwing.
        /// </summary>
        public bool IsLogin { get { return CurrentScene != null && CurrentScene.IsLogin; } }
        public bool IsLobby { get { return CurrentScene != null && CurrentScene.IsLobby; } }
        public bool IsGame { get { return CurrentScene != null && CurrentScene.IsGame; } }

        /// <summary>
        /// Returns null both when no instance exists and when reaching the instance or its scene
        /// throws; the second case is also logged.
        /// </summary>
        public static Scene GetCurrentScene()
        {
            try
            {
                return PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null ? PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene : null;

            }
            catch
            {
                PSLog.L(CommonLogCategories.Scene).Invoke(PSLog.Format(CommonLogCategories.Scene, "Trying to access invalid current scene. Are you traveling?"));
                return null;
            }
        }

        /// <summary>
        /// Does nothing when no instance exists. An exception while reaching the instance is logged
        /// and swallowed.
        /// </summary>
        public static void SetCurrentScene(Scene newScene)
        {
            try
            {
                if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null)
                {
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene = newScene;
                }
            }
            catch
            {
                PSLog.L(CommonLogCategories.Scene).Invoke(PSLog.Format(CommonLogCategories.Scene, "Trying to set invalid current scene. Are you traveling?"));
            }
        }

        public Scene.SceneType PreviousSceneType { get; set; }
        

        /// <summary>
        /// Set to true each time a login completes in OnConnectionJobChanged, and cleared only by
        /// ConsumeInitialConnection. A reader can therefore tell whether a login has happened since
        /// it last consumed the flag.
        /// </summary>
        private bool initialLoginFlag = false;
        /// <summary>
        /// Guards InitGlobalServices so the services start only once, however many times properties
        /// arrive.
        /// </summary>
        public bool globalSerivicesStarted = false;

        // Metadata
        public EnvironmentType Env { get; private set; }

        [HideInInspector]
        public string GameHost { get; private set; }
        [HideInInspector]
        public string FacebookAppId { get; private set; }

        /// <summary>
        /// Maps a lowercased host to its replacement host. Filled from HOST_ROUTES_PROP in
        /// OnReceivedGlobalProperties and read by GetRoutedHost.
        /// </summary>
        private Dictionary<string, string> hostRoutingTable = new Dictionary<string, string>();

        [Serializable]
        public class GlobalPropertyEntry
        {
            public string key;
            public string val;
        }

        [Serializable]
        public class GlobalPropertyList
        {
            [SerializeField]
            public List<GlobalPropertyEntry> prop_list = new List<GlobalPropertyEntry>();
        }

        /// <summary>
        /// Defaults set in the inspector. InitDefaultGlobalProperties writes them only where the
        /// loaded tree has no value yet.
        /// </summary>
        [SerializeField]
        public GlobalPropertyList defaultGlobalProperties = new GlobalPropertyList();
        /// <summary>
        /// loadedGlobalProperties is the root of a tree of nested Hashtable and ArrayList values
        /// parsed from JSON. loadedOtherProperties maps a property name to its own table; the
        /// getters read it when property_name is given.
        /// </summary>
        private Hashtable loadedGlobalProperties = new Hashtable();
        private Hashtable loadedOtherProperties = new Hashtable();

        public int DeviceType
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Uses Unity's JNI bridge to read the id. It gets the current activity from UnityPlayer,
        /// passes it to AdvertisingIdClient.getAdvertisingIdInfo from Google Play services, and
        /// calls getId on the result. Any failure along the way, including the Java classes being
        /// unavailable, is logged as a warning and returns null.
        /// </summary>
        public string FindAdvertisingId()
        {
            try
            {
                AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
                AndroidJavaObject adInfo = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", new object[] { currentActivity });

                return adInfo.Call<string>("getId");
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Error ocurred while trying to retrieve AdvertisingId: " + ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a multi-line text report: a general section with environment, game and user, then
        /// a device section with screen and hardware details. It reads the GameController,
        /// GameClient and Locales singletons directly, so all three must exist.
        /// </summary>
        public static string GetDeviceInfo()
        {
            var builder = new System.Text.StringBuilder();

            builder.Append("\nGENERAL:");
            builder.AppendFormat("\n - Env: {0}", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Env);
            builder.AppendFormat("\n - Platform: {0}", ProjectSettings.GetPlatformLabel());
            builder.AppendFormat("\n - Locale: {0}", Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCode);
            builder.AppendFormat("\n - Game: {0}", ProjectSettings.GetGameName());
            builder.AppendFormat("\n - ParentGame: {0}", ProjectSettings.GetParentName());
            builder.AppendFormat("\n - Version: v{0} [{1}]", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersionLabel, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersion);
            builder.AppendFormat("\n - IdUser: {0}", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser);
            
            builder.Append("\n\nDEVICE:");
            builder.AppendFormat("\n - DPI: {0}", Screen.dpi);
            builder.AppendFormat("\n - Resolution: {0}x{1}", Screen.width, Screen.height);
            builder.AppendFormat("\n - ttk2d Platform: {0}", tk2dSystem.CurrentPlatform);
            builder.AppendFormat("\n - Memory: {0}", SystemInfo.systemMemorySize);
            builder.AppendFormat("\n - GPU Memory: {0}", SystemInfo.graphicsMemorySize);
            builder.AppendFormat("\n - CPU: {0} ({1})", SystemInfo.processorType, SystemInfo.processorCount);
            builder.AppendFormat("\n - Model: {0} ({1} - {2})", SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceType);
            builder.AppendFormat("\n - UID: {0}", SystemInfo.deviceUniqueIdentifier);
            builder.AppendFormat("\n - OS: {0}", SystemInfo.operatingSystem);
            
            return builder.ToString();
        }

        /// <summary>
        /// Awake order: base setup, the logger callback and the plugin controller singleton come
        /// first. SetupEnvironment then fills Env, GameHost and FacebookAppId before locales are
        /// initialised and the Facebook component is attached or reused.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            PersistentSingleton<Logger, ReuseGameObject>.Instance.RegisterCallback();
            PSPluginController.GetInstance();
            
            SetupEnvironment();
            
            Locales.GetInstance().InitLocales();

            FBController = this.GetOrAddComponent<FacebookController>();
        }

        protected override void OnStart()
        {
            // first of all: get stored global regionalized properties & other properties
            InitSavedGlobalProperties();

            // Habilitar los controllers
            GiftController = this.GetOrAddComponent<GiftController>();
            // The lambdas forward to the virtual handlers below, so subclasses that override them
            // receive the gift notifications.
            GiftController.OnGiftsReceived += (List<Gift> pendingGifts) => { this.OnGiftsReceived(pendingGifts); };
            GiftController.OnGiftAccepted += (Gift gift) => { this.OnGiftAccepted(gift); };
            GiftController.OnGiftRejected += (Gift gift) => { this.OnGiftRejected(gift); };

            var projectSettings = ProjectSettings.GetInstance();
            DownloadController = this.GetOrAddComponent<DownloadController>();
            // Download limits and cache size are copied from GameSettings here.
            // DownloadController.Initialize runs later, from InitGlobalServices.
            DownloadController.MaxActiveDownloads = projectSettings.GameSettings.MaxActiveDownloads;
            DownloadController.PurgeRate = projectSettings.GameSettings.PurgeRate;
            DownloadController.MemCacheSize = projectSettings.GameSettings.MemCacheSize;

            // Unsubscribing before subscribing leaves exactly one subscription on the HTTPClient
            // singleton, even if this line runs more than once.
            PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.OnConnectionChanged -= NotifyConnectionChanged;
            PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.OnConnectionChanged += NotifyConnectionChanged;
            // Connection is created only here. NotifyConnectionChanged and OnConnectionJobChanged
            // call into it, so they depend on Start having run.
            Connection = new TalsavikConnection();
            Connection.SetupCallbacks();

            if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends())
            {
                PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.Init();
            }

            // Reports the starting scene as a completed travel with an empty previous scene.
            // CurrentScene must already be assigned at this point, because its name is read.
            NotifyTravelComplete(string.Empty, CurrentScene.name);
        }

        protected override void OnPause(bool pauseStatus) {
            base.OnPause(pauseStatus);
            // PlayerPrefs are flushed to disk when the app pauses, because a mobile app in the
            // background can be ended without any further callback. The lifecycle event below
            // fires on both pause and resume.
            if(pauseStatus) {
                PlayerPrefs.Save();
            }

            GlobalEventManager.TriggerEvent(new AppLifeCyclePauseEvent(pauseStatus));
        }

        protected override void OnAppQuit() {
            base.OnAppQuit();
            // Flushes PlayerPrefs once more on quit.
            PlayerPrefs.Save();
        }

        private void Update()
        {
            // slightly wonky code, but I'm intentionally not using the singleton directly here
            // in case we're shutting down and the updates are still going
            // the instance is still "Used" in that case, it's just dying.
            GameController gameControllerInstance = !Application.isPlaying ? null : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;

            if (gameControllerInstance)
            {
                // A stale list is rebuilt from its set, with any null entry removed first. HashSet
                // accepts null, so a null registration would otherwise end up in the list.
                if (gameControllerInstance.sortUpdateHandlersList)
                {
                    gameControllerInstance.sortUpdateHandlersList = false;
                    // get rid of nulls first
                    gameControllerInstance.updateHandlers.Remove(null);
                    // ToList builds a new list instead of editing the old one. A handler that
                    // registers or unregisters during a frame therefore never changes the list
                    // being iterated; the change takes effect at the next rebuild.
                    gameControllerInstance.updateHandlersList = SortUpdateHandlers(gameControllerInstance.updateHandlers.ToList());
                }

                if (gameControllerInstance.sortUpdateHandlersPriorityList)
                {
                    gameControllerInstance.sortUpdateHandlersPriorityList = false;
                    // get rid of nulls first
                    gameControllerInstance.updateHandlersPriority.Remove(null);
                    gameControllerInstance.updateHandlersPriorityList = SortUpdateHandlers(gameControllerInstance.updateHandlersPriority.ToList());
                }

                // Runs the priority tier first, then the normal tier, each in descending
                // GetUpdateOrder.
                HandleUpdates(updateHandlersPriorityList, updateHandlersList, false);
            }
            
        }

        /// <summary>
        /// Mirror of Update for the late-update tiers. It passes late=true so that handlers receive
        /// HandleLateUpdate.
        /// </summary>
        private void LateUpdate()
        {
            // slightly wonky code, but I'm intentionally not using the singleton directly here
            // in case we're shutting down and the updates are still going
            // the instance is still "Used" in that case, it's just dying.
            GameController gameControllerInstance = !Application.isPlaying ? null : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;

            if (gameControllerInstance)
            {
                if (gameControllerInstance.sortLateUpdateHandlersList)
                {
                    gameControllerInstance.sortLateUpdateHandlersList = false;
                    // get rid of nulls first
                    gameControllerInstance.lateUpdateHandlers.Remove(null);
                    gameControllerInstance.lateUpdateHandlersList = SortUpdateHandlers(gameControllerInstance.lateUpdateHandlers.ToList());
                }

                if (gameControllerInstance.sortLateUpdateHandlersPriorityList)
                {
                    gameControllerInstance.sortLateUpdateHandlersPriorityList = false;
                    // get rid of nulls first
                    gameControllerInstance.lateUpdateHandlersPriority.Remove(null);
                    gameControllerInstance.lateUpdateHandlersPriorityList = SortUpdateHandlers(gameControllerInstance.lateUpdateHandlersPriority.ToList());
                }

                HandleUpdates(lateUpdateHandlersPriorityList, lateUpdateHandlersList, true);
            }
        }

        private void HandleUpdates(List<IUpdateHandler> prioHandlers, List<IUpdateHandler> handlers, bool late)
        {
            ProcessUpdateHandlers(prioHandlers, late);
            ProcessUpdateHandlers(handlers, late);
        }

        /// <summary>
        /// Sorts the given list in place with the shared descending comparer and returns that same
        /// list.
        /// </summary>
        private static List<IUpdateHandler> SortUpdateHandlers(List<IUpdateHandler> handlers)
        {
            handlers.Sort(updateHandlerSorter);
            return handlers;
        }

        /// <summary>
        /// Calls each handler whose CanUpdate returns true. Exceptions are caught per item, so a
        /// failing handler does not stop the handlers after it in the list.
        /// </summary>
        private static void ProcessUpdateHandlers(List<IUpdateHandler> handlers, bool late)
        {
            for (int i = 0; i < handlers.Count; ++i)
            {
                try
                {
                    // Null entries are skipped here as well as being removed from the sets at
                    // rebuild time.
                    if (handlers[i] != null && handlers[i].CanUpdate())
                    {
                        try
                        {
                            if (late)
                            {
                                handlers[i].HandleLateUpdate();
                            }
                            else
                            {
                                handlers[i].HandleUpdate();
                            }
                        }
                        finally
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning(string.Format("UpdateHandler broken: Error: {0}", ex));
                    // Probes the failed handler by reading its type. If even that throws, the
                    // handler is unregistered from both phases. Unregistering only touches the
                    // sets and sort flags, so this list keeps its length while the loop continues;
                    // the removal shows up at the next rebuild.
                    try
                    {
                        Debug.LogWarning(string.Format("Checking if handler is alife {0}", handlers[i].GetType().ToString()));
                    }
                    catch
                    {
                        Debug.LogWarning("Dead man tell no tales, removing handler.");
                        if (handlers[i] != null)
                        {
                            UnregisterUpdateCallback(handlers[i]);
                        }
                    }

                    // The original exception is logged in every case, whether or not the handler
                    // was removed.
                    Debug.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Puts the handler in the priority tier of the chosen phase and takes it out of that
        /// phase's normal tier.
        /// </summary>
        public static void RegisterUpdateCallbackPriotity(IUpdateHandler handler, bool late = false)
        {
            RegisterUpdateCallbackInternal(handler, late, true);
        }

        /// <summary>
        /// Puts the handler in the normal tier of the chosen phase and takes it out of that phase's
        /// priority tier.
        /// </summary>
        public static void RegisterUpdateCallback(IUpdateHandler handler, bool late = false)
        {
            RegisterUpdateCallbackInternal(handler, late, false);
        }

        /// <summary>
        /// Keeps each handler in exactly one tier per phase: adding to one set goes together with
        /// removing from the other. Each sort flag is ORed with whether its set changed.
        /// Registering a handler again into the same tier (Add and Remove both return false) causes
        /// no rebuild. Moving a handler from normal to priority marks both lists stale. Does
        /// nothing outside play mode or when no live instance exists.
        /// </summary>
        private static void RegisterUpdateCallbackInternal(IUpdateHandler handler, bool late, bool priority)
        {
            // if we are in the editor and not actually playing, we want to skip doing anything
            // slightly wonky code, but I'm intentionally not using the singleton directly here
            // in case we're shutting down and the updates are still going
            // the instance is still "Used" in that case, it's just dying.
            GameController gameControllerInstance = !Application.isPlaying ? null : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;

            if (gameControllerInstance)
            {
                if (late)
                {
                    if (priority)
                    {
                        gameControllerInstance.sortLateUpdateHandlersPriorityList |= gameControllerInstance.lateUpdateHandlersPriority.Add(handler);
                        gameControllerInstance.sortLateUpdateHandlersList |= gameControllerInstance.lateUpdateHandlers.Remove(handler);
                    }
                    else
                    {
                        gameControllerInstance.sortLateUpdateHandlersPriorityList |= gameControllerInstance.lateUpdateHandlersPriority.Remove(handler);
                        gameControllerInstance.sortLateUpdateHandlersList |= gameControllerInstance.lateUpdateHandlers.Add(handler);
                    }
                }
                else
                {
                    if (priority)
                    {
                        gameControllerInstance.sortUpdateHandlersPriorityList |= gameControllerInstance.updateHandlersPriority.Add(handler);
                        gameControllerInstance.sortUpdateHandlersList |= gameControllerInstance.updateHandlers.Remove(handler);
                    }
                    else
                    {
                        gameControllerInstance.sortUpdateHandlersPriorityList |= gameControllerInstance.updateHandlersPriority.Remove(handler);
                        gameControllerInstance.sortUpdateHandlersList |= gameControllerInstance.updateHandlers.Add(handler);
                    }
                }
            }
        } 

        /// <summary>
        /// Removes the handler from every tier of both phases.
        /// </summary>
        public static void UnregisterUpdateCallback(IUpdateHandler handler)
        {
            UnregisterUpdateCallback(handler, true);
            UnregisterUpdateCallback(handler, false);
        }

        /// <summary>
        /// Removes the handler from both tiers of one phase. Each flag is raised only if something
        /// was actually removed, so unregistering an unknown handler costs no rebuild.
        /// </summary>
        public static void UnregisterUpdateCallback(IUpdateHandler handler, bool late)
        {
            // if we are in the editor and not actually playing, we want to skip doing anything
            // slightly wonky code, but I'm intentionally not using the singleton directly here
            // in case we're shutting down and the updates are still going
            // the instance is still "Used" in that case, it's just dying.
            GameController gameControllerInstance = !Application.isPlaying ? null : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;

            if (gameControllerInstance)
            {
                if (late)
                {
                    gameControllerInstance.sortLateUpdateHandlersPriorityList |= gameControllerInstance.lateUpdateHandlersPriority.Remove(handler);
                    gameControllerInstance.sortLateUpdateHandlersList |= gameControllerInstance.lateUpdateHandlers.Remove(handler);
                }
                else
                {
                    gameControllerInstance.sortUpdateHandlersPriorityList |= gameControllerInstance.updateHandlersPriority.Remove(handler);
                    gameControllerInstance.sortUpdateHandlersList |= gameControllerInstance.updateHandlers.Remove(handler);
                }
            }
        }

        // This method is handled by HTTPClient callback
        public virtual void NotifyConnectionChanged(bool isConnected)
        {
            // Only a lost connection is acted on here; regaining the connection is left to
            // Connection.
            if (!isConnected)
            {
                Connection.HintConnectionLost();
            }
        }

        /// <summary>
        /// The scene is told about every job change. Login or logout is decided only when no
        /// connection job is running, based on whether the connection is ready. So whenever the
        /// last job finishes, one of the two C# events fires together with its matching global
        /// event.
        /// </summary>
        public virtual void OnConnectionJobChanged()
        {
            if (CurrentScene != null)
            {
                CurrentScene.OnConnectionJobChanged();
            }

            if (!Connection.HasRunningJob())
            {
                if (Connection.IsConnectionReady())
                {
                    PSLog.L(CommonLogCategories.Connection).Invoke(PSLog.Format(CommonLogCategories.Connection, "Firing GameController.OnLoginCompleted()"));
                    
                    // Set before subscribers run, so they already see IsInitialConnection as true.
                    initialLoginFlag = true;
                    if(OnLoginCompleted != null)
                    {
                        OnLoginCompleted();
                    }

                    GlobalEventManager.TriggerEvent(new AppLoginEvent());
                }
                else
                {
                    PSLog.L(CommonLogCategories.Connection).Invoke(PSLog.Format(CommonLogCategories.Connection, "Firing GameController.OnLogoutCompleted()"));
                    if (OnLogoutCompleted != null)
                    {
                        OnLogoutCompleted();
                    }

                    GlobalEventManager.TriggerEvent(new AppLogoutEvent());
                }
            }
        }

        public bool IsInitialConnection()
        {
            return initialLoginFlag;
        }

        public void ConsumeInitialConnection()
        {
            initialLoginFlag = false;
        }

        /// <summary>
        /// Both notifiers call the C# event subscribers first, then trigger the global event with
        /// the same scene names.
        /// </summary>
        public void NotifyTravelStart(string prevScene, string newScene)
        {
            if (OnTravelStart != null)
            {
                OnTravelStart(prevScene, newScene);
            }

            GlobalEventManager.TriggerEvent(new AppLifeCycleTravelStartedEvent(prevScene, newScene));
        }

        public void NotifyTravelComplete(string prevScene, string newScene)
        {
            if (OnTravelComplete != null)
            {
                OnTravelComplete(prevScene, newScene);
            }

            GlobalEventManager.TriggerEvent(new AppLifeCycleTravelCompletedEvent(prevScene, newScene));
        }

        /// <summary>
        /// Forwards pending gifts to the game client first, then to the current scene, which must
        /// not be null at this point.
        /// </summary>
        protected virtual void OnGiftsReceived(List<Gift> pendingGifts)
        {
            Debug.Log("OnGiftsReceived");
            Client.OnGiftsReceived(pendingGifts);
            CurrentScene.OnGiftsReceived(pendingGifts);
        }

        protected virtual void OnGiftAccepted(Gift gift)
        {
            Debug.Log("OnGiftAccepted");
        }

        protected virtual void OnGiftRejected(Gift gift)
        {
            Debug.Log("OnGiftRejected");
        }

        /// <summary>
        /// Reads environment, game host and Facebook app id from ProjectSettings and logs them.
        /// OnAwake calls it before anything that depends on these values.
        /// </summary>
        public void SetupEnvironment()
        {
            Env = ProjectSettings.GetEnvironment();

            GameHost = ProjectSettings.GetGameHost();
            FacebookAppId = ProjectSettings.GetFacebookAppId();

            PSLog.L(CommonLogCategories.GameController).Invoke(PSLog.Format(CommonLogCategories.GameController, "Env:{0}, GameHost:{1}, FacebookAppId:{2}", Env, GameHost, FacebookAppId));
        }

        /// <summary>
        /// Order matters here. The saved files replace the tables wholesale, so the defaults must
        /// be filled afterwards, and only into the gaps.
        /// </summary>
        private void InitSavedGlobalProperties()
        {
            LoadGlobalProperties();
            LoadOtherProperties();
            InitDefaultGlobalProperties();
        }

        private void RequestFacebookAppInfo()
        {
            // Passes null as the argument to the Facebook controller's request.
            FBController.RequestFacebookAppInfo(null);
        }

        public void OnConnection()
        {
            PSPluginController.Instance.OnConnection();
        }

        public void OnConnectionLost()
        {
            PSPluginController.Instance.OnConnectionLost();
        }

        public static void AppExit()
        {
            Application.Quit();
        }
        
        /// <summary>
        /// Rebuilds both property tables from a server list of Hashtables, each with "code" and
        /// "value". Entries are first filtered by the clone setting, then routed by key: the base
        /// global JSON, test patches, version patches, or a named table of other properties. After
        /// the loop it applies patches, starts global services if they have not started yet, and
        /// reads host routes from the result.
        /// </summary>
        public void OnReceivedGlobalProperties(ArrayList properties)
        {
            // The existing tables are cleared, not merged into, so values from disk or defaults
            // are discarded. A table that is null is recreated first.
            if(loadedGlobalProperties == null)
            {
                loadedGlobalProperties = new Hashtable();
            }
            loadedGlobalProperties.Clear();

            if (loadedOtherProperties == null)
            {
                loadedOtherProperties = new Hashtable();
            }
            loadedOtherProperties.Clear();

            // standard-ish properties
            List<string> jsonTestPatches = new List<string>();

            // versioned global patches
            SortedDictionary<int, string> jsonVersionPatchesGe = new SortedDictionary<int, string>();
            SortedDictionary<int, string> jsonVersionPatchesEq = new SortedDictionary<int, string>();
            
            // Sort by code
            IComparer reverser = new myReverserClass();
            // Sorts by code in descending, case-insensitive order (see myReverserClass). Entries
            // without a code end up last.
            properties.Sort(reverser);

            // Look for occurrences of key;
            Dictionary<string, int> loadedPropValues = new Dictionary<string, int>();
            bool isClonOriginal = ProjectSettings.GetInstance().IsOriginal;
            string projectGameName = ProjectSettings.GetGameName();

            foreach (object item in properties)
            {
                Hashtable property = item as Hashtable;
                if (property != null && property.ContainsKey("code") && property.ContainsKey("value"))
                {
                    string key = (string)property["code"];
                    string[] keyComponents = key.Split(new char[] { ';' });
                    // The filter works as follows. An original project accepts only keys with no
                    // ';'. A clone accepts only keys that contain ';' and whose first segment
                    // matches its game name, ignoring case. For a clone named Foo,
                    // "Foo;global_properties" passes and "global_properties" or
                    // "Bar;global_properties" is skipped.
                    if (isClonOriginal != (keyComponents.Length == 1) || (!isClonOriginal && !projectGameName.EqualsIgnoreCase(keyComponents[0])))
                    {
                        PSLog.D(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Invalid property for current clone setting, skipping: {0}", key));
                        continue;
                    }
                    PSLog.D(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Loading property: {0}", key));
                    if(!isClonOriginal)
                    {
                        // Strips everything up to and including the first ';'.
                        // "Foo;metro_properties.2" becomes "metro_properties.2".
                        key = key.Substring(key.IndexOf(';') + 1);
                    }
                    object val = property["value"];
                    // The base global JSON is merged key by key into loadedGlobalProperties. If
                    // several entries qualify, later ones in sorted order overwrite keys set by
                    // earlier ones.
                    if (key == "global_properties")
                    {
                        Hashtable propsTable = MiniJsonExtensions.hashtableFromJson((string)val);
                        foreach (DictionaryEntry entry in propsTable)
                        {
                            loadedGlobalProperties[entry.Key] = entry.Value;
                        }
                    }
                    else if (key.StartsWith("global_properties_patch_test"))
                    {
                        jsonTestPatches.Add((string)val);
                    }
                    else if (key.StartsWith("global_properties_patch_ver_"))
                    {
                        // this one's a verson-specific patch
                        int patchStart = "global_properties_patch_ver_XX_".Length; // skip XX for the version
                        string versionString = key.Substring(patchStart, key.Length - patchStart);
                        int version;

                        // - start from the patch version, cumulatively to the most recent version
                        // - start from the version range configured in Properties (via Game Properties Validator Excel Import Tool)
                        if (int.TryParse(versionString, out version))
                        {
                            // Ge patches apply to this version and every later one; Eq patches
                            // apply only to an exact match. A second patch with the same kind and
                            // version overwrites the first.
                            if (key.Contains("ver_ge_"))
                            {
                                jsonVersionPatchesGe[version] = (string)val;
                            }
                            else if (key.Contains("ver_eq_"))
                            {
                                jsonVersionPatchesEq[version] = (string)val;
                            }
                            else
                            {
                                PSLog.W(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Unknown version patch format: {0}", key));
                            }
                        }
                        else
                        {
                            PSLog.W(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Could not parse version number of global properties patch: {0}", key));
                        }
                    }
                    else
                    {
                        try
                        {
                            // Splits "name.N" into the name and version N. A key with no dot, or
                            // with more than two parts, counts as version 0. For example, with
                            // PropertiesVersionCode 4, "metro_properties.5" is rejected and
                            // "metro_properties.3" is kept. Because of the descending sort, ".5"
                            // is seen first and does not block ".3".
                            string[] keyParts = key.Split(new char[] { '.' });
                            string propName = keyParts[0];
                            int propVersion = keyParts.Length == 2 ? Convert.ToInt32(keyParts[1]) : 0;
                            if (!loadedPropValues.ContainsKey(propName) || loadedPropValues[propName] < propVersion)
                            {
                                if (propVersion <= ProjectSettings.GetInstance().GameSettings.PropertiesVersionCode)
                                {
                                    loadedPropValues[propName] = propVersion;
                                    Hashtable propsTable = MiniJsonExtensions.hashtableFromJson((string)val);

                                    Hashtable finalTable = new Hashtable();
                                    foreach (DictionaryEntry entry in propsTable)
                                    {
                                        finalTable[entry.Key] = entry.Value;
                                    }
                                    // Stores a fresh Hashtable copied from the parsed JSON, under
                                    // the bare name (keyParts[0]), which is the key the getters
                                    // use.
                                    loadedOtherProperties[keyParts[0]] = finalTable;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A non-numeric version suffix or JSON that fails to parse ends up
                            // here. Only that entry is skipped; the rest of the loop continues.
                            PSLog.E(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Invalid property: {0} with error {1}", key, ex));
                            Debug.LogException(ex);
                        }
                    }
                }
            }

            // These checks only log; processing goes on without the missing data.
            if (loadedGlobalProperties.Count == 0)
            {
                PSLog.E(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "No global properties downloaded! This ain't good!"));
            }

            if (!loadedOtherProperties.ContainsKey("metro_properties"))
            {
                PSLog.W(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Metro properties missing."));
            }

            if (!loadedOtherProperties.ContainsKey("bundle_properties"))
            {
                PSLog.W(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Bundle properties missing."));
            }

            // Patches are applied after the loop, so the base global data from every qualifying
            // entry is already merged in.
            ApplyGlobalPropertiesPatches(jsonTestPatches, jsonVersionPatchesGe, jsonVersionPatchesEq);

            // this happens in one of serveral callbacks below. let's make triple-duty sure we do this because it's cheap and crucial
            InitGlobalServices();

            Hashtable hostRoutes = GetGlobalDict(HOST_ROUTES_PROP);
            if (hostRoutes != null && hostRoutes.Count > 0)
            {
                foreach (DictionaryEntry entry in hostRoutes)
                {
                    try
                    {
                        // Keys are lowercased so that GetRoutedHost matches hosts regardless of
                        // case. Add throws on a key already present, including one from an earlier
                        // call; the catch logs it and the existing route stays.
                        hostRoutingTable.Add(entry.Key.ToString().ToLowerInvariant(), entry.Value.ToString());
                    }
                    catch (Exception ex)
                    {
                        PSLog.W(CommonLogCategories.GlobalProperties).Invoke(PSLog.Format(CommonLogCategories.GlobalProperties, "Failed to add host route item: {0} -> {1}. Error: {2}", entry.Key, entry.Value, ex));
                    }
                }
            }
        }

        /// <summary>
        /// Ge patches are iterated in ascending version order, because SortedDictionary enumerates
        /// by key, so later versions override earlier ones. Example: with current version 130 and
        /// Ge patches at 100, 120 and 140, patches 100 and 120 are applied in that order and 140 is
        /// skipped.
        /// </summary>
        private void ApplyGlobalPropertiesPatches(List<string> jsonTestPatches, SortedDictionary<int, string> jsonVersionPatchesGe, SortedDictionary<int, string> jsonVersionPatchesEq)
        {
            // Apply versioned patches
            // - start from the patch version, cumulatively to the most recent version
            int currentAppVersionCode = Client.GameVersion;
            foreach (var item in jsonVersionPatchesGe)
            {
                int version = item.Key;
                if (version <= currentAppVersionCode)
                {
                    Debug.Log("applying global properties cumulative versioned patch: " + version);
                    JsonUtils.Patch(loadedGlobalProperties, MiniJsonExtensions.hashtableFromJson(item.Value));
                }
                else
                {
                    Debug.Log("skipping global properties patch for newer version " + version + " (current=" + currentAppVersionCode + ")");
                }
            }
            // - start from the version range configured in Properties (via Game Properties Validator Excel Import Tool)
            if (jsonVersionPatchesEq.ContainsKey(currentAppVersionCode))
            {
                Debug.Log("applying global properties specific versioned patch: " + currentAppVersionCode);
                String patchJson = jsonVersionPatchesEq[currentAppVersionCode];
                JsonUtils.Patch(loadedGlobalProperties, MiniJsonExtensions.hashtableFromJson(patchJson));
            }
        }

        private void SaveGlobalProperties()
        {
            // Overwrites the same file that LoadGlobalProperties reads back at Start.
            string filename = Application.persistentDataPath + "/global_props.json";
            using (StreamWriter conf = new StreamWriter(filename, false))
            {
                conf.WriteLine(MiniJSON.jsonEncode(loadedGlobalProperties));
                conf.Close();
            }
        }

        private void SaveOtherProperties()
        {
            // Overwrites the same file that LoadOtherProperties reads back at Start.
            string filename = Application.persistentDataPath + "/other_props.json";
            using (StreamWriter conf = new StreamWriter(filename, false))
            {
                conf.WriteLine(MiniJSON.jsonEncode(loadedOtherProperties));
            }
        }

        /// <summary>
        /// Starts services that depend on global properties, once per run; later calls return at
        /// once. The plugin controller is notified first. Then the ad, DeltaDNA and store
        /// singletons are created, and logging and Flurry are configured from the properties.
        /// </summary>
        public void InitGlobalServices()
        {
            if(globalSerivicesStarted)
            {
                return;
            }

            PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.OnReceivedGlobalProperties();

            PSLog.L(CommonLogCategories.Core).Invoke(PSLog.Format(CommonLogCategories.Core, "Init Global Services for {0} [{1}]", ProjectSettings.GetPlatformLabel(), DateTime.Now));

            PersistentSingleton<AdController, ShowInHierarchy>.GetInstance();
            PersistentSingleton<PSDeltaDNA, HideInHierarchy>.GetInstance();
            PersistentSingleton<StoreController, ReuseGameObject>.GetInstance();

            // The reporter defaults to enabled with 100 log lines when the properties lack these
            // values.
            Logger.IsEnabled = GetGlobalFlag("game.reporter.enable", true);
            Logger.SetLogLines(GetGlobalInt("game.reporter.log_lines", 100));

            // The Flurry app id path embeds the platform label, as in
            // "tracking.flurry.<label>.app_id". A missing value yields an empty string.
            FlurryAgent.InitFlurry(GetGlobalString("tracking.flurry." + ProjectSettings.GetPlatformLabel() + ".app_id"));
            
            // The flag is set before the download controller and analytics steps, so a re-entrant
            // call from either of them returns early.
            globalSerivicesStarted = true;

            if (this.DownloadController != null)
            {
                // Initialize is skipped when Start has not yet created the DownloadController.
                this.DownloadController.Initialize(SceneManager.GetActiveScene().name);
            }

            PersistentSingleton<TalsavikAnalytics, HideInHierarchy>.Instance.OnReceivedGlobalProperties();
        }

        private void LoadGlobalProperties()
        {
            // When the file exists, the whole global table is replaced by its parsed contents.
            // Otherwise the current table is left as it is.
            string filename = Application.persistentDataPath + "/global_props.json";
            if (File.Exists(filename))
            {
                using (StreamReader conf = new StreamReader(filename))
                {
                    string temp = conf.ReadToEnd();
                    loadedGlobalProperties = MiniJsonExtensions.hashtableFromJson(temp);
                }
            }
        }

        private void LoadOtherProperties()
        {
            string filename = Application.persistentDataPath + "/other_props.json";
            if (File.Exists(filename))
            {
                using (StreamReader conf = new StreamReader(filename))
                {
                    string temp = conf.ReadToEnd();
                    loadedOtherProperties = MiniJsonExtensions.hashtableFromJson(temp);
                }
            }
        }

        /// <summary>
        /// Applies inspector defaults using the same path syntax as GetGlobalProperty. Missing
        /// Hashtables and ArrayLists are created along the way, and only empty slots are written,
        /// so loaded values always win. Example: "a.b$2.c" = "x" gets or creates loaded["a"], then
        /// list a["b"] padded with nulls to three items, then a Hashtable at index 2, and sets its
        /// "c" to "x" only if "c" is absent.
        /// </summary>
        private void InitDefaultGlobalProperties()
        {
            foreach (var prop in defaultGlobalProperties.prop_list)
            {
                // '.' separates the levels. A "$n" suffix on a level means element n of a list
                // stored under that key.
                var parts = prop.key.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                var target = loadedGlobalProperties;
                ArrayList targetList = null;
                int targetIndex = -1;
                for (int i = 0; i < parts.Length; ++i)
                {
                    var keyAndIndex = parts[i].Split(new string[] { "$" }, StringSplitOptions.RemoveEmptyEntries);
                    if (string.IsNullOrEmpty(keyAndIndex[0])) continue;
                    string key = keyAndIndex[0];
                    int index = -1;
                    if (keyAndIndex.Length <= 1 || !int.TryParse(keyAndIndex[1], out index))
                    {
                        index = -1;
                    }
                    var lastPart = i == parts.Length - 1;
                    var hasIndex = index >= 0;

                    var mapTarget = target;
                    // When the previous level was a list element, the element at targetIndex
                    // becomes the map to write into; it is created as an empty Hashtable if still
                    // null.
                    if (mapTarget == null && targetList != null)
                    {
                        if (targetList[targetIndex] == null)
                        {
                            targetList[targetIndex] = new Hashtable();
                        }
                        mapTarget = targetList[targetIndex] as Hashtable;
                    }

                    if (lastPart && mapTarget != null)
                    {
                        if (hasIndex)
                        {
                            ArrayList list;
                            if (!mapTarget.ContainsKey(key))
                            {
                                list = new ArrayList();
                                mapTarget[key] = list;
                            }
                            else
                            {
                                list = mapTarget[key] as ArrayList;
                            }
                            // Pads the list with nulls up to the index, so "k$3" on an empty list
                            // gives four items. Only a null slot receives the default.
                            for (int j = list.Count; j <= index; ++j)
                            {
                                list.Add(null);
                            }
                            if (list[index] == null)
                            {
                                list[index] = prop.val;
                            }
                        }
                        else if (!mapTarget.ContainsKey(key))
                        {
                            mapTarget[key] = prop.val;
                        }
                    }
                    else if (hasIndex)
                    {
                        // Descends into the list at this key. target becomes null so that the next
                        // level resolves through targetList[targetIndex]. If the existing value is
                        // not an ArrayList, this default is abandoned.
                        target = null;
                        targetIndex = index;
                        if (!mapTarget.ContainsKey(key))
                        {
                            targetList = new ArrayList();
                            mapTarget[key] = targetList;
                        }
                        else
                        {
                            targetList = mapTarget[key] as ArrayList;
                        }

                        if (targetList != null)
                        {
                            for (int j = targetList.Count; j <= index; ++j)
                            {
                                targetList.Add(null);
                            }
                        }
                        else break;
                    }
                    else
                    {
                        // Descends into the Hashtable at this key, creating it if absent. An
                        // existing value of another type breaks the loop and skips this default.
                        targetList = null;
                        targetIndex = -1;
                        if (!mapTarget.ContainsKey(key))
                        {
                            target = new Hashtable();
                            mapTarget[key] = target;
                        }
                        else
                        {
                            target = mapTarget[key] as Hashtable;
                        }

                        if (target == null) break;
                    }
                }
            }
        }

        /// <summary>
        /// Sorts property Hashtables by "code" in descending order, ignoring case: it compares
        /// right to left. A missing code counts as an empty string, so those entries sort last.
        /// </summary>
        public class myReverserClass : IComparer  
        {
            int IComparer.Compare( object x, object y )  
            {
                Hashtable a = x as Hashtable;
                Hashtable b = y as Hashtable;
                string left = !a.ContainsKey("code") ? string.Empty : (string)a["code"];
                string right = !b.ContainsKey("code") ? string.Empty : (string)b["code"];
                return (new CaseInsensitiveComparer()).Compare( right, left );
            }
        }

        public static void DumpGlobalProperties()
        {
            // Logs the whole global table as one JSON string.
            Debug.Log("Global properties dump: " + PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.loadedGlobalProperties.toJson());
        }

        /// <summary>
        /// Picks a root table first: extra_properties if given, else the named table in
        /// loadedOtherProperties (an empty Hashtable when that name is absent), else the global
        /// table. It then walks the dotted path, where "key$n" selects list item n. Example:
        /// "game.levels$0.name" reads global["game"]["levels"][0]["name"]. An empty path returns
        /// the root table itself.
        /// </summary>
        public static object GetGlobalProperty(string p_path, object defaultValue = null, string property_name = null, Hashtable extra_properties = null)
        {
            object result = null;
            string[] path_parts = p_path.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);

            if (extra_properties != null)
            {
                result = extra_properties;
            }
            else if (property_name == null)
            {
                result = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.loadedGlobalProperties;
            }
            else
            {
                result = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.loadedOtherProperties.Get(property_name, new Hashtable());
            }

            // The walk stops as soon as a level is missing, is not a Hashtable, or an index falls
            // outside its list.
            for (int i = 0; i < path_parts.Length && result != null; ++i)
            {
                var keyAndIndex = path_parts[i].Split(new string[] { "$" }, StringSplitOptions.RemoveEmptyEntries);
                string key = keyAndIndex[0];
                int index = -1;
                if (keyAndIndex.Length <= 1 || !int.TryParse(keyAndIndex[1], out index))
                {
                    index = -1;
                }

                var map = result as Hashtable;
                if (map != null && map.ContainsKey(key))
                {
                    result = map[key];
                    if (index >= 0)
                    {
                        var list = result as ArrayList;
                        result = list == null || index >= list.Count ? null : list[index];
                    }
                }
                else
                {
                    result = null;
                }
            }
            // A stored null and a missing path both give defaultValue. A present value of an
            // unexpected type is returned unchanged.
            return result ?? defaultValue;
        }

        public static Hashtable GetGlobalDict(string p_path, Hashtable defaultValue = null, string property_name = null, Hashtable extra_properties = null)
        {
            try
            {
                // The cast with "as" means a value of another type, such as a string at that path,
                // returns null rather than defaultValue. The catch handles exceptions from the
                // lookup.
                return GetGlobalProperty(p_path, defaultValue, property_name, extra_properties) as Hashtable;
            }
            catch
            {
                return defaultValue;
            }
        }

        public static ArrayList GetGlobalArray(string p_path, ArrayList defaultValue = null, string property_name = null, Hashtable extra_properties = null)
        {
            try
            {
                return GetGlobalProperty(p_path, defaultValue, property_name, extra_properties) as ArrayList;
            }
            catch
            {
                return defaultValue;
            }
        }

        public static string GetGlobalString(string p_path, string defaultValue = "", string property_name = null, Hashtable extra_properties = null)
        {
            try
            {
                // Any found value is turned into text by Convert.ToString, so a number 5 becomes
                // "5".
                return System.Convert.ToString(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            }
            catch
            {
                return defaultValue;
            }
        }

        public static int GetGlobalInt(string p_path, int defaultValue = 0, string property_name = null, Hashtable extra_properties = null)
        {
            try
            {
                // Convert.ToInt32 parses numeric strings and rounds doubles to the nearest even
                // integer, so 2.5 becomes 2 and 3.5 becomes 4. Unparseable text such as "abc"
                // throws, and the catch returns defaultValue.
                return System.Convert.ToInt32(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            }
            catch
            {
                return defaultValue;
            }
        }

        public static float GetGlobalFloat(string p_path, float defaultValue = 0.0f, string property_name = null, Hashtable extra_properties = null)
        {
            try
            {
                // Strings are parsed with the current culture; text that fails to parse throws,
                // and the catch returns defaultValue.
                return System.Convert.ToSingle(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool GetGlobalFlag(string p_path, bool defaultValue = false, string property_name = null, Hashtable extra_properties = null)
        {
            try
            {
                // Accepts "true" and "false" in any case, and treats any nonzero number as true.
                // Other text, such as "yes", throws, and the catch returns defaultValue.
                return System.Convert.ToBoolean(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool ExludeFromReview()
        {
            return false;
        }

        /// <summary>
        /// Looks up the lowercased host in the routing table and returns the mapped host when
        /// present. Otherwise it returns the input unchanged, original case included; this also
        /// happens when no instance or no routes exist.
        /// </summary>
        public static string GetRoutedHost(string host) {
            var gameController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;
            string loweredHost = host.ToLowerInvariant();
            if (gameController != null &&
                gameController.hostRoutingTable != null &&
                gameController.hostRoutingTable.Count > 0 &&
                gameController.hostRoutingTable.ContainsKey(loweredHost)) {
                return gameController.hostRoutingTable[loweredHost];
            }
            return host;
        }
    }
}
