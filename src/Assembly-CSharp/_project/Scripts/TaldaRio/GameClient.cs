/*
 * Runs the persistent client singleton that owns the SmartFox connection and turns its callbacks
 * into a queue of ServerCommand objects. FixedUpdate pumps SmartFox events. Each SFS handler below
 * logs the event and appends a ServerCommand to serverCommands. OnUpdate later hands each queued
 * command to the listeners registered under its name in serverListeners, keyed by owner object.
 * The class also builds and sends the lobby, room, store and game extension requests, keeps a
 * server-time offset from "lobby.timeserver" replies, and caches per-player ids in preferences.
 * Admin commands are queued under a lock and run on the update loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;

using PriroVio;
using TaldaRio.Tournaments;
using TaldaRio.Settings;
using static TaldaRio.UI.UITypes;
using TaldaRio.Fyber;
using TaldaRio.Extensions;
using TaldaRio.Connection;

namespace TaldaRio
{
    public class GameClient : PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>, IUpdateHandler
    {
        /// <summary>
        /// Keys used for global and bundle property lookups. BUNDLE_CONFIG_PROP is combined with a
        /// master bundle name in GetMasterBundle.
        /// </summary>
        public const string
            LOBBY_TUTORIAL_USER_INFO = "lobbyscene.tutorial.userinfo",
            LOBBY_TUTORIAL_DAILY_BONUS = "lobbyscene.tutorial.dailybonus",
            LOBBY_TUTORIAL_BOTTOM_BUTTONS = "lobbyscene.tutorial.bottom",
            DEL_CURRENCY_TIPS = "tipsStewardess",
            GAME_MODES_PROP = "game.gamemodes",
            GAME_MODES_DEFAULT_INDEX_PROP = "game.defaultgamemodeindex",
            GAME_CHAT_LOCALE_PROP = "game.chat.locale",
            BUDNLE_PROPERTIES = "bundle_properties",
            BUNDLE_CONFIG_PROP = "bundle_config",
            BUNDLE_INITIAL_MASTER_BUNDLE_NAME = "initial";

        /// <summary>
        /// Set by OnInitialBundleDownloaded and unloaded whenever travel to a new scene starts.
        /// </summary>
        public AssetBundleManager.MasterBundleConfig InitialMasterBundle;

        /// <summary>
        /// Connection settings behind Host, Port and Zone; each of those returns an empty or zero
        /// value while this is null.
        /// </summary>
        [HideInInspector]
        private TalsavikConfiguration Configuration = null;

        /// <summary>
        /// Login data behind the AuthType, LoginUsername, LoginPassword, IdUser and display-flag
        /// properties. SendLogin reads it directly, so SetCredentials must run before a login is
        /// sent.
        /// </summary>
        [HideInInspector]
        private TalsavikCredentials Credentials = null;

        /// <summary>
        /// Backing flag for EnableAdminMenu. Only OpenAdminMenu sets it true, and CloseAdminMenu
        /// always clears it.
        /// </summary>
        private static bool enableAdminMenu = false;
        public static bool EnableSFSLog = false;

        /// <summary>
        /// Preference key under which talsavikIdCache is loaded and saved.
        /// </summary>
        private const string PLAYSAPCE_ID_CACHE_PREF = "game.players.cache";

        /// <summary>
        /// Player and game counts taken from the last "lobby.pong" reply ("u" and "r").
        /// </summary>
        [HideInInspector]
        public int LastGames;
        [HideInInspector]
        public int LastPLayers;
        /// <summary>
        /// Set by RequestExitRoom when the player leaves a room they were playing in.
        /// </summary>
        [HideInInspector]
        public bool PendingShowLeaveGameCampaign;

        /// <summary>
        /// ServerTime starts from the last time reply and is advanced by each frame's delta in
        /// UpdateTime. AdjustedServerTime is the client clock minus TimeOffset. TimeOffset is
        /// client receive time minus server time, in milliseconds.
        /// </summary>
        public long ServerTime;
        public long AdjustedServerTime;
        public long RawServerTime;
        public long RawClientTime;
        public long TimeOffset;
        public float TimeOffsetSeconds;

        /// <summary>
        /// Defaults come from ProjectSettings in OnAwake. The login "ro" array and "mc" value can
        /// then replace them.
        /// </summary>
        public int MaxRounds;
        public int MaxPointsRounds;
        /// <summary>
        /// Filled from the login payload's "rls" int array; stays null when the key is absent.
        /// </summary>
        public int[] LevelRanges;
        public int InitialCoins;
        public bool FreePairsGame;
        public bool FreeFastGame;
        public bool FreePrivateGame;
        public bool ShowRatePopup;
        public bool IsNewPlayer;
        public bool dailyBonusShowed;
        public bool dailyBonusOpen;
        /// <summary>
        /// Reset on every login and set by the first user-variable update for the local user, which
        /// also queues a "UserVariablesInitialized" command.
        /// </summary>
        private bool sfsUserVariablesInitialized;

        public delegate void FriendsInvited(int amount);
        public FriendsInvited OnFriendsInvited;

        public Inventory PlayerInventory;

        /// <summary>
        /// Replaced by a fresh instance after a failed connection or a lost connection, so other
        /// code must not keep its own reference.
        /// </summary>
        protected SmartFox smartfox;
        /// <summary>
        /// Commands waiting for dispatch. SFS callbacks add to it and OnUpdate removes only those
        /// commands that reached at least one listener.
        /// </summary>
        private List<ServerCommand> serverCommands;
        /// <summary>
        /// Maps each event or extension command name to (owner, handler) pairs. The owner lets
        /// UnregisterServerListener remove every handler of one object at once.
        /// </summary>
        private Dictionary<string, List<KeyValuePair<object, Action<ServerCommand>>>> serverListeners;

        public Dictionary<long, bool> FriendsConnected;
        private NetAdminServer adminServer;
        /// <summary>
        /// Maps "&lt;smartfoxId&gt;.id" to the id as a string and "&lt;smartfoxId&gt;.nick" to a
        /// nickname. The whole table is persisted under PLAYSAPCE_ID_CACHE_PREF.
        /// </summary>
        private Hashtable talsavikIdCache = new Hashtable();

        public int MinCoinsGame = 5000;
        /// <summary>
        /// Seconds between lag-monitor pings. FixedUpdate treats 2 + 2 × this (12 s) without a ping
        /// pong as a hint of a lost connection.
        /// </summary>
        public readonly int PingPongInterval = 5;
        /// <summary>
        /// Empty means not yet resolved. GetPlayerName fills it from MySelf.Name the first time
        /// that name is available.
        /// </summary>
        private string cachedPlayerName = string.Empty;

        /// <summary>Manager instance that handles Global lobby messages (aka Shouter messages) on a particular scene .</summary>
        public IShouter Shouter { get; private set; }
        /// <summary>Returns the current global shouter or null, if the shouter could not be found.</summary>
        /// <typeparam name="T">The type of the shouter</typeparam>
        /// <returns><see cref="IShouter"/> instance or  null, if the shouter could not be found</returns>
        public T GetShouter<T>() where T : IShouter
        {
            // A plain cast. A null Shouter yields null for reference types, and a Shouter of
            // another type throws InvalidCastException.
            return (T)Shouter;
        }

        /// <summary>
        /// Manager instance that handles animations created by the game .
        /// </summary>
        public IAnimationManager AnimManager { get; private set; }
        /// <summary>Returns the current animation manager or null, if the manager could not be found.</summary>
        /// <typeparam name="T">The type of the animation manager.</typeparam>
        /// <returns><see cref="IAnimationManager"/> instance or  null, if the manager could not be found</returns>
        public T GetAnimManager<T>() where T : IAnimationManager
        {
            // Same cast pattern as GetShouter: null passes through, and a mismatched type throws.
            return (T)AnimManager;
        }

        /// <summary>Manager instance that handles the user settings. <b>DO NOT USE THIS BY EXTENDING. Use <see cref="SpawnUserSettingsManager"/> instead.</b></summary>
        public ISettingsManager UserSettingsManager { get; private set; }
        ///<summary>Returns the current user settings manager or null, if the manager could not be found</summary>
        /// <typeparam name="T">The type of the user settings manager.</typeparam>
        /// <returns><see cref="ISettingsManager"/> instance or  null, if the manager could not be found</returns>
        public T GetUserSettingsManager<T>() where T : ISettingsManager
        {
            // Same cast pattern: null passes through, and a mismatched type throws.
            return (T)UserSettingsManager;
        }

        /// <summary>
        /// These read Configuration, so they give empty or zero values until SetConfiguration has
        /// run.
        /// </summary>
        public string Host { get { return Configuration == null ? string.Empty : Configuration.Host; } }
        public int Port { get { return Configuration == null ? 0 : Configuration.Port; } }
        public string Zone { get { return Configuration == null ? string.Empty : Configuration.Zone; } }

        public string TalsavikToken {
            get { return Credentials == null ? string.Empty : Credentials.TalsavikToken; }
        }

        private string AuthType
        {
            // The fallback "0" is returned while no credentials have been set.
            get { return Credentials == null ? "0" : Credentials.AuthType; }
        }

        private string LoginUsername
        {
            get { return Credentials == null ? string.Empty : Credentials.Username; }
        }

        private string LoginPassword
        {
            get { return Credentials == null ? string.Empty : Credentials.Password; }
        }

        /// <summary>
        /// Zero while no credentials are set. GetPlayerTalsavikId returns this value, and
        /// OnExtensionResponse compares it against "lobby.userVariables" replies.
        /// </summary>
        public long IdUser {
            get { return Credentials == null ? 0 : Credentials.IdUser; }
        }

        public int IdVideoGame
        {
            get { return Credentials == null ? 0 : Credentials.IdVideoGame; }
        }

        public bool ShowPubli
        {
            // Defaults to false without credentials, whereas ShowRewards and ShowOfferwalls below
            // default to true.
            get { return Credentials != null && Credentials.ShowPubli; }
        }

        public bool ShowRewards
        {
            get { return Credentials == null || Credentials.ShowRewards; }
        }

        public bool ShowOfferwalls
        {
            get { return Credentials == null || Credentials.ShowOfferwalls; }
        }

        public static bool IsReviewMode
        {
            get
            {
                // A missing global yields -1, so the property is false unless the global is set to
                // a non-negative version and the current game version is at or above it.
                int reviewVersion = GameController.GetGlobalInt("game.review_version", -1);
                return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null && reviewVersion >= 0 &&
                       PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersion >= reviewVersion;
            }
        }

        /// <summary>If true a guest button should be available</summary>
        public static bool HasGuestButton { get { return false; } }

        public static bool EnableAdminMenu
        {
            get { return enableAdminMenu; }
            set {
                // Acts only on an actual change. Setting true for a non-admin player leaves the
                // flag false, because OpenAdminMenu then does nothing.
                if (enableAdminMenu != value)
                {
                    if (value) {
                        // Opening new
                        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.OpenAdminMenu();
                    } else {
                        // Closing (part of toggle)
                        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.CloseAdminMenu();
                    }
                }
            }
        }

        /// <summary>
        /// Packs a "major.minor.patch" string into one int: major × 100000 + minor × 1000 + patch.
        /// For example "1.2.3" gives 100000 + 2000 + 3 = 102003.
        /// </summary>
        public static int VersionFromString(string versionString)
        {
            // Empty segments are dropped, so "1..2.3" still yields three tokens.
            string[] tokens = versionString.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            // Any string that does not split into exactly three parts maps to 1. A non-numeric
            // part makes int.Parse throw a FormatException.
            if (tokens.Length != 3) return 1;
            return (int.Parse(tokens[0]) * 100 * 1000 +
                    int.Parse(tokens[1]) *       1000 +
                    int.Parse(tokens[2]));
        }
        public int GameVersion { get { return ProjectSettings.GetGameVersion(); } }
        public string GameVersionLabel { get { return ProjectSettings.GetGameVersionLabel(); } }

        public bool ChatSubscribed
        {
            // True only when logged in and the SmartFox room manager knows the "chats" group,
            // which RequestSubscribeChat subscribes after connecting.
            get { return IsLoggedIn && smartfox.RoomManager.ContainsGroup("chats"); }
        }

        public bool UserVariablesInitialized
        {
            get { return sfsUserVariablesInitialized; }
        }
        public Player Player { get; private set; }

        /// <summary>
        /// Time.time of the last ping pong, connection or resume. FixedUpdate measures the silence
        /// from this value.
        /// </summary>
        public float LastPingPongTime { get; private set; }
        public ServerCommand CachedPlayerStatusCommand { get; set; }
        /// <summary>
        /// Set true on a successful connection or resume, and false on failure, retry or loss.
        /// FixedUpdate only runs the lag check while it is true.
        /// </summary>
        public bool IsTheoreticallyConnected { get; private set; }

        public bool IsHrcReconnecting
        {
            get {
                // True only while the SmartFox socket client reports an automatic reconnection in
                // progress.
                return (smartfox != null && smartfox.SocketClient != null && smartfox.SocketClient.IsReconnecting);
            }
        }
        
        public bool IsConnected
        {
            get { return smartfox != null && smartfox.IsConnected; }
        }

        public bool IsLoggedIn
        {
            // Being logged in is taken to mean that SmartFox has a MySelf user.
            get { return smartfox != null && (smartfox.MySelf != null); }
        }

        public bool IsInRoom
        {
            get { return smartfox != null && (smartfox.LastJoinedRoom != null); }
        }

        /// <summary>
        /// Feature switches that subclasses override per game. The defaults here decide lobby chat,
        /// friends, tutorial, localized rooms, game modes and popups.
        /// </summary>
        public virtual bool FeaturesWelcomePopup() { return true; }
        public virtual bool FeaturesRatePopup() { return true; }
        protected virtual bool FeaturesLobbyChat() { return true; }
        public virtual bool LobbyHasEnvInfo() { return true; }
        public virtual bool FeaturesLocalizedRooms() { return false; }
        public virtual bool FeaturesGameModes() { return false; }
        /// <summary>If true the client will show a tutorial with popups, otherwise not.</summary>
        protected virtual bool FeaturesTutorial() { return false; }
        public virtual bool FeaturesFriends() { return true; }
        public virtual bool FeaturesMiniGameQuiz() { return true; }
        /// <summary>
        /// Follows FeaturesFriends unless a subclass overrides it separately.
        /// </summary>
        public virtual bool FeaturesFriendsConnectionToasts() { return FeaturesFriends(); }
        public virtual bool FeaturesChallengeButton() { return true; }
        public virtual bool FeaturesGiveCardButton() { return false; }
        /// <summary> the client must apply special UI changes to fit square like screens</summary>
        public virtual bool IsSquareDevice() { return false; }
        protected virtual string GetPreferedRoomLocale()
        {
            // Room locale defaults to the current UI locale. GetNewRoomParams and RequestInvite
            // send it when localized rooms are enabled.
            return Locales.GetInstance().LocaleCode;
        }

        public virtual int GetDefaultGameMode()
        {
            // The global index falls back to 0 when GAME_MODES_DEFAULT_INDEX_PROP is not set.
            return GameController.GetGlobalInt(GAME_MODES_DEFAULT_INDEX_PROP, 0);
        }

        /// <summary>
        /// Does nothing by default. Games that show the give-card button override it.
        /// </summary>
        public virtual void RequestGiveCard(long[] userIDs)
        {                        
            
        }

        /// <summary>
        /// Called by the client to init game modes (from globals).
        /// This have to be overload to implement the case
        /// </summary>
        /// <returns>overload by the client</returns>
        public virtual PopupCreateGame.GameMode[] InitGameModes(PopupCreateGame.GameMode[] initialGameModes)
        {
            // When the global array exists, it replaces the passed modes entirely. An empty global
            // array therefore yields an empty result, not the initial modes.
            var gameModes = GameController.GetGlobalArray(GAME_MODES_PROP) as ArrayList;
            if (gameModes != null) {
                List<PopupCreateGame.GameMode> list = new List<PopupCreateGame.GameMode>();
                foreach (var item in gameModes) {
                    // Entries that are not Hashtables are skipped without error.
                    Hashtable h = item as Hashtable;
                    if (h != null) {
                        list.Add(new PopupCreateGame.GameMode(h));
                    }
                }
                return list.ToArray();
            } else {
                return initialGameModes;
            }
        }
        
        public virtual string InitGameModeText(string modeText)
        {
            return modeText;
        }

        

        /// <summary>
        /// Called when a new scene has been created.<br/>
        /// You should probably use this method instead of <see cref="Awake"/> to initialize your client implementation
        /// </summary>
        protected override void OnAwake()
        {
            // Runs the base singleton setup first. The steps below then create caches, subsystems
            // and the SmartFox instance in order.
            base.OnAwake();

            
            // The persisted id cache is loaded before any connection exists, so lookups for cached
            // players work from the start.
            LoadTalsavikIdCache();

            // Startup basic subsystems
            StartupSubsystems();

            ProjectSettings projSettings = BaseSettings<ProjectSettings>.GetInstance();

            // Get configuration from settings
            MaxRounds = projSettings.GameSettings.MaxRounds;
            // Start values only; OnLogin replaces MaxRounds, MaxPointsRounds and MinCoinsGame when
            // the login payload carries them.
            MaxPointsRounds = projSettings.GameSettings.MaxPointsRounds;
            MinCoinsGame = projSettings.GameSettings.MinCoinsGame;
            
            // Init user data
            if (Player == null) {
                // Created once per singleton. The benefits subscription is removed again in
                // OnShutdown.
                Player = new Player();
                Player.OnBenefitsUpdated += OnPlayerBenefitsUpdated;
            }
            // Create and initialize SmartFox
            smartfox = CreateSmartFoxInstance();
            
            // Init Queue for server commands
            serverCommands = new List<ServerCommand>();
            // Both collections must exist before FixedUpdate pumps SmartFox events, because every
            // SFS handler appends to serverCommands.
            serverListeners = new Dictionary<string, List<KeyValuePair<object, Action<ServerCommand>>>>();

            // Calls SendLobbyPing after 1 s and then every 60 s. That method sends nothing while
            // disconnected.
            InvokeRepeating("SendLobbyPing", 1, 60f);

            // Registers with GameController so HandleUpdate, and with it OnUpdate, runs each frame
            // in the order given by GetUpdateOrder.
            GameController.RegisterUpdateCallbackPriotity(this, false);
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            StopAdminServer();

            // GameController may already be gone during shutdown, so its login and logout events
            // are only detached when it still exists.
            if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null) {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted -= OnLoginCompleted;
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLogoutCompleted -= OnLogoutCompleted;
            }
            if (Player != null) {
                Player.OnBenefitsUpdated -= OnPlayerBenefitsUpdated;
            }

            GameController.UnregisterUpdateCallback(this);
        }

        /// <summary>
        /// Can run more than once. Dropping this object's server listeners first and pairing each
        /// -= with += keeps handlers from being added twice.
        /// </summary>
        public override void RegisterServerCommands()
        {
            base.RegisterServerCommands();
            UnregisterServerListener(this);
            SubscribeToServerEvent("lobby.pong", OnReceivedLobbyPong);
            SubscribeToServerEvent("lobby.timeserver", OnReceivedTimeServer);
            // SubscribeToServerExtension wraps the handler so it receives the "params" object of
            // the extension response, not the ServerCommand.
            SubscribeToServerExtension("lobby.benefits", OnReceivedLobbyBenefits);

            // Routes the KillConnection admin command to AdminKillConnection, which
            // HandleAdminCommands invokes during the update loop.
            RegisterAdminCommand(GameClient.AdminCommandType.KillConnection, AdminKillConnection);

            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted -= OnLoginCompleted;
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLoginCompleted += OnLoginCompleted;
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLogoutCompleted -= OnLogoutCompleted;
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnLogoutCompleted += OnLogoutCompleted;
        }

        /// <summary>
        /// Each login closes any open admin menu without changing the saved preference and allows
        /// the daily bonus to be shown again.
        /// </summary>
        protected virtual void OnLoginCompleted()
        {
            CloseAdminMenu(true);
            dailyBonusShowed = false;
        }

        protected virtual void OnLogoutCompleted()
        {
            CloseAdminMenu(true);
            dailyBonusShowed = false;
            // Logout also clears the plugin inbox, so messages from the previous account do not
            // carry over.
            PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.RemoveAllMessages();
        }

        protected virtual void OnReceivedLobbyPong(ServerCommand command)
        {
            BaseEvent evt = command.SmartFoxEvent;

            // The pong reply carries counts under "u" (players) and "r" (games). A third value,
            // "cg", is passed straight to the scene.
            SFSObject responseParams = (SFSObject)evt.Params["params"];
            LastPLayers = responseParams.GetInt("u");
            LastGames = responseParams.GetInt("r");

            // Map runs the lambda on the current scene, so the scene refresh depends on a scene
            // being present.
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map((cs) =>
            {
                cs.OnReceivedLobbyPong( LastGames, LastPLayers, responseParams.GetInt("cg") );
            });

        }

        protected virtual void OnReceivedLobbyBenefits(ISFSObject obj)
        {
            // A missing "ben" array becomes an empty SFSArray, so UpdateBenefits always receives
            // an array.
            Player.UpdateBenefits(obj.GetArray("ben", new SFSArray()));
        }

        /// <summary>Notifies us to allow the player to add a gift from the store. 
        /// This gift might be accepted with a dialog</summary>
        /// <param name="pendingGifts">The gifts stored.
        /// The gifts added are at the end, hence the last item is the most recent gift.</param>
        public virtual void OnGiftsReceived(List<Gift> pendingGifts) {
            // Guards against a missing GameController.
            var scene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance == null ? null : PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
            // This can happen if the connection has the player in a lonely scene
            if (scene && !scene.IsGame && (pendingGifts.Count > 0))
            {
                // Promote the most recent gift to be accepted with a dialog
                pendingGifts[pendingGifts.Count - 1].AcceptWithDialog();
            }
        }
        
        /// <summary>
        /// Called when Server Time is received. 
        /// Offers the option for us to override it in certain conditions.
        /// </summary>
        /// <param name="command">The command that invoked the server time response.</param>
        protected virtual void OnReceivedTimeServer(ServerCommand command)
        {
            BaseEvent evt = command.SmartFoxEvent;
            SFSObject responseParams = (SFSObject)evt.Params["params"];
                       
            // The server timestamp is taken in milliseconds. The offset is measured against the
            // moment the command was received on the client, not the moment it is handled.
            ServerTime = (long)responseParams.GetLong("t");
            RawServerTime = ServerTime;
            RawClientTime = command.ReceivedTime;
            // Example: a reply stamped 1,000,000 and received at client time 1,000,500 gives
            // TimeOffset 500 ms and TimeOffsetSeconds 0.5.
            TimeOffset = RawClientTime - ServerTime;
            TimeOffsetSeconds = TimeOffset / 1000f;

            // Refreshes AdjustedServerTime at once so it reflects the new offset before the next
            // frame.
            UpdateTime();

            if (UnityEngine.Debug.isDebugBuild) {
                DumpServerTime();
            }
        }

        /// <summary>
        /// Whole seconds only: 7.9 s becomes 7 × 1000 = 7000 ms added to the current client time.
        /// No offset is applied.
        /// </summary>
        public long GetGoalTime(float turnTimeInSeconds)
        {
            long curTimeMillis = TimeUtils.CurrentTimeMillis();
            long goalTime = curTimeMillis + Convert.ToInt64(Mathf.Floor(turnTimeInSeconds)) * 1000;
            return goalTime;
        }

        public long GetOffsetedTimeSpanInMiliSeconds(long timeSpan)
        {
            // Just TimeOffset plus the span: with a 500 ms offset, a 2000 ms span gives 2500.
            long goalTime = TimeOffset + timeSpan;
            return goalTime;
        }

        /// <summary>
        /// Return an offseted (seconds) 'unix timestamp in seconds' (ts) = current 'ts' + 'timespan in secs'
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public int GetOffsetedTimeSpanInSeconds(float timeSpan)
        {
            // Converts TimeOffset to seconds, adds the span and rounds with Convert.ToInt32, which
            // rounds halves to even. Example: 1500 ms and 2 s give 3.5, which becomes 4.
            int goalTime = Convert.ToInt32(TimeSpan.FromMilliseconds(TimeOffset).TotalSeconds + timeSpan);
            return goalTime;
        }

        public long GetOffsetedGoalTime(float turnTimeInSeconds)
        {
            long curTimeMillis = TimeUtils.CurrentTimeMillis();
            // Same as GetGoalTime plus TimeOffset. Example: 3.2 s with a 500 ms offset gives now +
            // 3000 + 500.
            long goalTime = curTimeMillis + Convert.ToInt64(Mathf.Floor(turnTimeInSeconds)) * 1000 + TimeOffset;
            return goalTime;
        }

        public void DumpServerTime()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TIME");
            long cur = TimeUtils.CurrentTimeMillis();
            sb.AppendFormat("\n - Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(cur).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.ServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            // The adjusted value is computed the same way as AdjustedServerTime: current client
            // milliseconds minus TimeOffset.
            sb.AppendFormat("\n - Adjusted Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(cur-PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.TimeOffset).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Raw Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RawClientTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Raw Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RawServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            sb.AppendFormat("\n - Offset secs: {0}", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.TimeOffsetSeconds);
        }

        public static GameClient Get()
        {
            return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
        }
        
        /// <summary>
        /// Called every frame from OnUpdate and once per time reply. It keeps ServerTime ticking
        /// between replies and recomputes the adjusted clock.
        /// </summary>
        private void UpdateTime()
        {
            if ( RawServerTime >= 0 )
            {
                // Time.deltaTime is seconds since the previous frame. A 16 ms frame adds 16 to
                // ServerTime after the long cast truncates.
                ServerTime += (long)(Time.deltaTime * 1000);
                AdjustedServerTime = TimeUtils.CurrentTimeMillis() - TimeOffset;
            }
        }

        public void HandleUpdate()
        {
            OnUpdate();
        }

        public void HandleLateUpdate()
        {

        }

        public virtual int GetUpdateOrder()
        {
            // Int32.MaxValue - 999 equals 2147482648.
            return Int32.MaxValue - 999; // It should always be one of the first to update
        }

        public virtual bool CanUpdate()
        {
            // Updates stop while this component or its GameObject is inactive, which also pauses
            // command dispatch.
            return this.isActiveAndEnabled;

        }
       
        protected virtual void OnUpdate()
        {
            UpdateTime();

            // While a scene change is in progress (except during scene preparation), the queue is
            // left untouched so commands reach the listeners of the new scene.
            if ((Traveler.IsTraveling && !Traveler.IsPreparingScene) || serverCommands == null)
            {
                return;
            }

            // Processed commands are collected and removed after the loop, because serverCommands
            // cannot change while it is being enumerated.
            List<ServerCommand> processedList = new List<ServerCommand>(serverCommands.Count);
            foreach (ServerCommand cmd in serverCommands)
            {
                // Commands whose name has no listener stay queued. They are delivered on a later
                // frame once someone registers for that name.
                if (serverListeners.ContainsKey(cmd.Name))
                {
                    List<KeyValuePair<object, Action<ServerCommand>>> evtListeners = serverListeners[cmd.Name];

                    // Remove listeners that are null.
                    evtListeners.RemoveAll(l => l.Key == null);
                    if (evtListeners.Count > 0)
                    {
                        // Unregistering replaces the list in serverListeners, not this one, so a
                        // handler that unregisters during dispatch does not disturb this loop.
                        foreach ( var listener in evtListeners )
                        {
                            try
                            {
                                // Each listener runs in its own try block, so one failing handler
                                // is logged and the remaining listeners still receive the command.
                                listener.Value(cmd);
                            }
                            catch ( Exception e)
                            {
                                UnityEngine.Debug.LogWarning(String.Format("Failed to execute event '{0}'\nError: {1}", cmd.Name, e));
                            }
                        }
                        // A command counts as processed once it has reached at least one listener,
                        // even if a listener threw.
                        processedList.Add(cmd);
                        // A handler that starts a scene change stops dispatch for this frame. The
                        // remaining commands wait for the new scene's listeners.
                        if ( Traveler.IsTraveling )
                        {
                            break;
                        }
                    }
                }
            }

            foreach( ServerCommand cmd in processedList )
            {
                serverCommands.Remove(cmd);
            }

            // Admin commands run after server commands, on the same update thread.
            HandleAdminCommands();
        }

        private void FixedUpdate()
        {
            if (smartfox == null)
                return;

            // Delivers the events SmartFox has queued to the handlers registered in
            // AddEventListeners. Those handlers only enqueue commands; OnUpdate dispatches them.
            smartfox.ProcessEvents();

            
            if ( IsTheoreticallyConnected && ( smartfox.LagMonitor != null ) && (smartfox.LagMonitor.IsRunning) )
            {
                // With PingPongInterval 5 the limit is 2 + 10 = 12 seconds since the last ping
                // pong, connection or resume.
                if ( Time.time - LastPingPongTime > 2 + PingPongInterval * 2)
                {
                    // The global flag can turn off the lost-connection hint, but the timer below
                    // is reset either way.
                    if (GameController.GetGlobalFlag("game.enable_lag_disconnect", true))
                    {
                        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.HintConnectionLost();
                    }
                    // Resetting the timer makes the hint fire at most once per 12-second window
                    // while the silence lasts.
                    LastPingPongTime = Time.time;
                }                
            }            
        }

        protected override void OnAppQuit()
        {
            base.OnAppQuit();

            // Disconnects on quit only when an instance exists.
            if (smartfox != null)
                smartfox.Disconnect();

        }

        private void OnApplicationPause(bool pauseStatus)
        {
        }

        /// <summary>
        /// PlayerPrefs key set to 1 when the admin menu opens and 0 when it is closed without
        /// force.
        /// </summary>
        public const string ADMIN_MENU_PREF = "adminmenu.wasopen";
        private GameObject adminMenu;

        /// <summary>
        /// Turn to False to not show the tutorial (true on connect/create room and false after show popup)
        /// </summary>
        public bool showTutorial = false;
        /// <summary>
        /// Timestamp field for the last campaign display.
        /// </summary>
        public long lastCampaignShowSeconds = 0;
        
        /// <summary>
        /// Shortcut that registers with this object as owner, so UnregisterServerListener(this) in
        /// RegisterServerCommands removes it again.
        /// </summary>
        protected void SubscribeToServerEvent(string name, Action<ServerCommand> handler)
        {
            RegisterServerListener(this, name, handler);
        }

        public void SubscribeToServerEvent(object listener, string name, Action<ServerCommand> handler)
        {
            RegisterServerListener(listener, name, handler);
        }

        protected void SubscribeToServerExtension(string name, Action<ISFSObject> handler)
        {
            // The handler is wrapped in a new lambda. Only the overloads that unregister by owner,
            // or by owner and name, can remove it, because the three-argument overload compares
            // delegates.
            RegisterServerListener(this, name, (command) => handler.Invoke(command.SmartFoxEvent.Params["params"] as ISFSObject ) );
        }

        //EXTENSION SPECIFIC
        public void SubscribeToServerExtension(object listener, string name, Action<ISFSObject> handler)
        {
            // Hands the handler the response's "params" value cast to ISFSObject, which is null if
            // that value has another type.
            RegisterServerListener(listener, name, (command) => handler.Invoke(command.SmartFoxEvent.Params["params"] as ISFSObject));
        }


        //// NEW API METHODS
        /// <summary>
        /// Registers a new server command listener.<br/>
        /// Commands are always executed one by one by the client (it's a queue), and always before any <code>Update</code> method is called.<br/>
        /// - Connection and Login commands are mandatory for proper initialization.<br/>
        /// - There are some list of commands that are resended if subscribed and the player disconnects. On the PSLib, USER_VARIABLE_UPDATE for the local player.<br/>
        /// </summary>
        /// <param name="listener">the object holding a reference for this listener. Use this from <see cref="UnregisterServerListener"/> to unregister passing only this object.</param>
        /// <param name="eventName"><para>The SmartFox event name you want to listen.</para>
        /// 
        /// </param>
        /// <param name="handler">the event delegate that processes this commands.</param>
        public void RegisterServerListener(object listener, string eventName, Action<ServerCommand> handler)
        {
            // Listeners for one name run in registration order. Registering the same owner and
            // handler twice makes it run twice per command.
            List<KeyValuePair<object, Action<ServerCommand>>> list;

            // Looks the name up with the dictionary's default case-sensitive comparison, whereas
            // the name-based unregister overloads compare names ignoring case.
            if (serverListeners.TryGetValue(eventName, out list) )
            {
                list.Add( new KeyValuePair<object, Action<ServerCommand>>( listener, handler) );
            }
            else
            {
                serverListeners[eventName] = new List<KeyValuePair<object, Action<ServerCommand>>>() { new KeyValuePair<object, Action<ServerCommand>>(listener,handler) };
            }
        }

        /// <summary>
        /// Unregister all handlers associated to the given server command listener
        /// </summary>
        /// <param name="listener">the object owner of the listeners to remove</param>
        public void UnregisterServerListener(object listener)
        {
            // Keys are copied to an array because entries are reassigned while iterating.
            foreach(string eventKey in serverListeners.Keys.ToArray())
            {
                var eventHandlerList = serverListeners[eventKey];
                
                if (eventHandlerList.Any(l => l.Key == listener))
                {
                    // A filtered new list replaces the old one rather than removing from it. Empty
                    // lists stay in the dictionary and simply match no listener in OnUpdate.
                    serverListeners[eventKey] = eventHandlerList.Where(l => l.Key != listener).ToList();
                }
            }
        }

        /// <summary>
        /// Unregister the handler for the given event for this listener.
        /// </summary>
        /// <param name="listener"></param>
        /// <param name="eventName"></param>
        public void UnregisterServerListener(object listener, string eventName)
        {
            foreach (string eventKey in serverListeners.Keys.ToArray())
            {
                // Names match ignoring case, so "Lobby.Pong" also clears a "lobby.pong"
                // registration.
                if (eventKey.Equals(eventName, StringComparison.OrdinalIgnoreCase))
                {
                    serverListeners[eventKey] = serverListeners[eventKey].Where(l => l.Key != listener).ToList();
                }
            }
        }

        /// <summary>
        /// Unregister the handler specified for the given event for the given listener.
        /// </summary>
        /// <param name="listener"></param>
        /// <param name="eventName"></param>
        public void UnregisterServerListener(object listener, string eventName, Action<ServerCommand> handler)
        {
            foreach ( string eventKey in serverListeners.Keys.ToArray() )
            {
                if ( eventKey.Equals(eventName, StringComparison.OrdinalIgnoreCase) )
                {
                    // Removes only pairs whose owner and handler both match. References to the
                    // same method from one target compare equal.
                    serverListeners[eventKey] = serverListeners[eventKey].Where(l => ( l.Key != listener || l.Value != handler) ).ToList();
                }
            }
        }



        //// GENERIC SFS UTILS
        public int GetPlayerSmartFoxId()
        {
            // Expects a logged-in session: MySelf is read without a null check once smartfox
            // exists.
            return smartfox == null ? 0 : smartfox.MySelf.Id;
        }

        public long GetPlayerTalsavikId()
        {
            return IdUser;
        }
        
        /// <summary>Clears the current player name cache (e.x. when a nickname changes)</summary>
        public void ClearPlayerCache()
        {
            cachedPlayerName = string.Empty;
        }

        /// <summary>Retrieves the name of the current player (or a generic name). Results are cached.</summary>
        public string GetPlayerName() {
            // Only an empty cache is refilled, so a renamed player keeps the old name until
            // ClearPlayerCache runs.
            if (cachedPlayerName == string.Empty &&
                (smartfox != null) && (smartfox.MySelf != null)) {
                cachedPlayerName = smartfox.MySelf.Name;
            }
            // Falls back to the localized "Generic.Player" text while no name is known.
            return cachedPlayerName == string.Empty ? Locales.GetInstance().Get("Generic.Player") : cachedPlayerName;
        }

        /// <summary>Checks if the current player is an admin</summary>
        public bool IsPlayerAdmin() {
            return (smartfox != null) && (smartfox.MySelf != null) && smartfox.MySelf.IsAdmin();
        }

        public bool IsPlayerInRoom (int playerId)
        {
            // Expects a joined room, since LastJoinedRoom is used without a null check.
            Room lobby = smartfox.LastJoinedRoom;
            var user = lobby.GetUserById(playerId);
            return user != null;
        }

        public long GetTalsavikId (int playerId) {
            Room lobby = smartfox.LastJoinedRoom;
            var user = lobby.GetUserById(playerId) as SFSUser;
            var plaspaceId = GetTalsavikId(user);
            // Ids of zero or less from the user variable fall back to the persisted cache, for
            // example for a player who has just left the room.
            return plaspaceId <= 0 ? GetCachedTalsavikId(playerId) : plaspaceId;

        }

        public SFSUser GetUserById(int playerId)
        {
            Room lobby = smartfox.LastJoinedRoom;
            // Returns null both when no room is joined and when the id is not in the last joined
            // room.
            var user = lobby == null ? null : lobby.GetUserById(playerId);
            return user == null ? null : user as SFSUser;
        }

        public long GetTalsavikId(SFSUser user) {            
            // A null user, as when the player left just before, gives id 0, which
            // GetTalsavikId(int) then resolves from the cache.
            if (user == null) { return 0; } // Player might have left just before
            var userVarTalsaVikID = user.GetVariable("uc");
            // The id is element 3 of the "uc" user variable, read as an SFS array. The user must
            // carry that variable.
            var userVarArrayID = userVarTalsaVikID.GetSFSArrayValue();
            var talsavikId = userVarArrayID.GetLong(3);
            return talsavikId;
        }
        
        // READ/WRITE USER INFO

        public void LoadTalsavikIdCache() {
            // Loads the table from preferences. A null result becomes an empty table so later
            // lookups never see null.
            talsavikIdCache = Prefs.Get(PLAYSAPCE_ID_CACHE_PREF, new Hashtable(), true) ?? new Hashtable();
        }

        public void SaveTalsavikIdCache() {
            // Saved after every change to the cache.
            Prefs.Set(PLAYSAPCE_ID_CACHE_PREF, talsavikIdCache, true, true);
        }

        public void ClearTalsavikIdCache()
        {
            talsavikIdCache = new Hashtable();
            SaveTalsavikIdCache();
        }

        public void SetCachedTalsavikId(int playerId, long talsavikId, string nickName)
        {
            // For SmartFox id 42 this writes "42.id" (the id as a string) and "42.nick", then
            // saves the whole table.
            talsavikIdCache[string.Format("{0}.id", playerId)] = talsavikId.ToString();
            talsavikIdCache[string.Format("{0}.nick", playerId)] = nickName;
            SaveTalsavikIdCache();
        }

        public long GetCachedTalsavikId(int playerId)
        {
            // Returns 0 when the player id was never cached.
            return talsavikIdCache.Get(string.Format("{0}.id", playerId), 0L);
        }

        public string GetCachedTalsavikNick(int playerId)
        {
            // Unknown players get the localized generic player name.
            return talsavikIdCache.Get(string.Format("{0}.nick", playerId), Locales.GetInstance().Get("Generic.Player"));
        }

        public string GetNickname(int playerId)
        {
            Room room = smartfox.LastJoinedRoom;
            var user = room == null ? null : room.GetUserById(playerId) as SFSUser;
            // Players still in the room use their live SmartFox name. Others fall back to the
            // cached nickname.
            return user == null ? GetCachedTalsavikNick(playerId) : user.Name;
        }

        public RoomVariable GetRoomVariableByName(string name)
        {
            Room room = smartfox.LastJoinedRoom;
            return room.GetVariable(name);
        }

        public string GetRoomGameStarted()
        {
            Room room = smartfox.LastJoinedRoom;
            // "$GS" is read as a string; null when no room is joined or the variable is absent.
            RoomVariable rv = room == null ? null : room.GetVariable("$GS");
            string value = rv == null ? null : rv.GetStringValue();
            return value;
        }

        public int GetMaxPlayersInRoom()
        {
            Room room = smartfox.LastJoinedRoom;
            // The unary plus has no effect; the room's MaxUsers is returned, or 0 without a room.
            return room == null ? 0 : +room.MaxUsers;
        }

        public bool GetRoomPairs()
        {
            // The following accessors read fields of the "r" room object. They expect a joined
            // room carrying it, since GetRoomVariables returns null otherwise.
            return GetRoomVariables("r").GetBool("pairs", false);
        }

        public bool GetRoomPrivate()
        {
            return GetRoomVariables("r").GetBool("private", false);
        }

        public bool GetRoomFast()
        {
            return GetRoomVariables("r").GetBool("fast", false);
        }

        public int GetRoomRounds()
        {
            return GetRoomVariables("r").GetInt("ro", 0);
        }

        public bool IsRoundsGame()
        {
            // A room counts as a rounds game with more than one round or any non-zero max points:
            // ro = 1 and mp = 0 gives false, ro = 3 gives true.
            return (GetRoomRounds() > 1) || (GetRoomMaxPoints() != 0);
        }

        public bool IsGameRoom()
        {
            var room = GetLastJoinedRoom();
            // Also true when no room is joined at all.
            return room == null || room.IsGame;
        }

        public int GetRoomMaxPoints()
        {
            return GetRoomVariables("r").GetInt("mp", 0);
        }
        
        public long GetRoomBagCoins()
        {
            return GetRoomVariables("r").GetLong("bal", 0);
        }

        public long GetRoomBetCoins()
        {
            return GetRoomVariables("r").GetLong("bel", 0);
        }

        public int GetRoomOwner()
        {
            // -1 when the room has no owner field, so the comparison in IsPlayerRoomOwner then
            // fails for any real SmartFox id.
            return GetRoomVariables("r").GetInt("o", -1);
        }

        public string GetRoomLocale()
        {
            return GetRoomVariables("r").GetString("lang", string.Empty);
        }

        public string GetRoomName()
        {
            return GetRoomVariables("r").GetString("roomName", string.Empty);
        }
        
        public bool IsPlayerRoomOwner()
        {
            return GetPlayerSmartFoxId() == GetRoomOwner();
        }

        public Room GetLastJoinedRoom()
        {
            return smartfox.LastJoinedRoom;
        }

        public ISFSObject GetRoomVariables(string name = "r")
        {
            Room room = GetLastJoinedRoom();
            RoomVariable vars = room == null ? null : room.GetVariable(name);
            // Null when no room is joined, when the variable is missing, or, through the SFS
            // accessor, when it holds no object.
            return vars == null ? null : vars.GetSFSObjectValue();
        }

        public virtual RoomVariable GetRoomRoundResults()
        {
            return GetLastJoinedRoom().GetVariable("roundResults");
        }

        public ISFSObject GetGameRoomVariables(string name = "r")
        {
            Room room = GetLastJoinedRoom();
            // Like GetRoomVariables, but yields null unless the last joined room is a game room.
            RoomVariable vars = (room == null || !room.IsGame) ? null : room.GetVariable(name);
            return vars == null ? null : vars.GetSFSObjectValue();
        }

        public ISFSArray GetLobbyRoomVariables(string name = "s")
        {
            Room room = GetLastJoinedRoom();
            // The lobby counterpart: null unless the last joined room is not a game room. The
            // variable is read as an SFS array.
            RoomVariable vars = (room == null || room.IsGame) ? null : room.GetVariable(name);
            return vars == null ? null : vars.GetSFSArrayValue();
        }

        // ASK SERVER METHODS
        public void RequestLobbyUsers() {
            SFSObject parameters = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("lobby.listUsers", parameters));
        }

        public HostItem FindHostWithId(short id)
        {
            // Returns the first host whose id equals the given id, or null when none does.
            List<HostItem> list = GetAvailableHosts(id);
            if (list.Count > 0) {
                return list[0];
            }
            return null;
        }

        public List<HostItem> GetAvailableHosts(short matchingId = -1)
        {
            // Reads the lobby "s" array. Each entry is an array with host at index 1, port at 2
            // and id at 3. Entries without an id are skipped.
            List<HostItem> hostList = new List<HostItem>();
            ISFSArray hostArray = GetLobbyRoomVariables("s");
            if (hostArray != null && hostArray.Count > 0) {
                // The label format comes from "Generic.Room" and receives the 1-based position in
                // the raw array. With three entries where the second lacks an id, the labels use 1
                // and 3.
                string fmt = Locales.GetInstance().GetRaw("Generic.Room");
                for (int i = 0; i < hostArray.Count; i++) {
                    ISFSArray host = hostArray.GetArray(i,null);
                    if (host != null) {
                        short id = host.GetShort(3, -1);
                        if (id != -1) {
                            // -1 means no filter. Otherwise only entries whose id equals
                            // matchingId are kept.
                            if (matchingId != -1 && id != matchingId) {
                                // Filter by id and the hosts doesn't match
                            } else {                                
                                hostList.Add(new HostItem(string.Format(fmt, i + 1),
                                            host.GetString(1, "0.0.0.0"),
                                            host.GetInt(2, 0),
                                            id));                                
                            }
                        }
                    }
                }
            }
            return hostList;
        }

        public HostItem GetNextAvailableHost()
        {
            List<HostItem> hosts = GetAvailableHosts();
            // Only rotates when there are at least two hosts. A single host or none yields null.
            if (hosts != null && hosts.Count > 1)
            {
                // With no current host FindIndex gives -1, so the result is hosts[0]. With 3 hosts
                // and the current one at index 2, (2 + 1) % 3 = 0 wraps to the first.
                int currentIndex = hosts.FindIndex(h => h.IsCurrentHost());
                return hosts[(currentIndex+1) % hosts.Count];
            }
            return null;
        }

        /// <summary>
        /// Called every 60 s by InvokeRepeating. Each call sends a lobby ping and asks for a fresh
        /// server time, whose reply resets TimeOffset.
        /// </summary>
        public void SendLobbyPing() {
            if (smartfox != null && smartfox.IsConnected) {
                SFSObject parameters = SFSObject.NewInstance();
                SendExtensionRequest(CreateExtensionRequest("lobby.ping", parameters));

                RequestServerTimeUpdate();
            }
        }
        
        public void RequestServerTimeUpdate()
        {
            if (smartfox!=null && smartfox.IsConnected)
            {
                RequestTimeServer();                
            }
        }
        

        // SMARTFOX HELPER METHODS
        public static bool IsSFSLogEnabled()
        {
            return PSLog.CanLog(PSLog.ELogType.Log, PSLog.ToLogHash(CommonLogCategories.SmartFoxEventLog));
        }
        
        /// <summary>
        /// ISFSObject values are dumped, ArrayLists are formatted by Utils, null becomes "INVALID
        /// DATA", and anything else uses ToString.
        /// </summary>
        public static string SFSParamToString(object param)
        {
            var sfsObj = param as ISFSObject;
            if (sfsObj != null) { return sfsObj.GetDump(); }
            var arrList = param as ArrayList;
            if (arrList != null) { return Utils.ArrayListToString(arrList); }
            if (param == null) { return "INVALID DATA"; }
            return param.ToString();
        }

        public static void LogSFSEvent(BaseEvent evt)
        {
            // Does nothing unless the SmartFox event log category is enabled, so the string
            // building costs nothing otherwise.
            if (IsSFSLogEnabled()  && (evt!=null) && (evt.Params!=null) )
            {
                // Logging
                string evtLogLine = "Select log line to see detailed information";
                foreach (string evtKey in evt.Params.Keys)
                {
                    evtLogLine += string.Format("\n {0}: {1}", evtKey, SFSParamToString(evt.Params[evtKey]));
                }

                // Extension responses are labelled by their "cmd" value; every other event by its
                // type.
                PSLog.L().Invoke(PSLog.Format(CommonLogCategories.SmartFoxEventLog, "[<-] [{0}]\n{1}",
                    evt.Type.Equals(SFSEvent.EXTENSION_RESPONSE) && ( evt.Params.Contains("cmd") ) ? evt.Params["cmd"] : evt.Type,
                    evtLogLine
                ));
            }
        }

        public string GetSmartfoxVersion()
        {
            return smartfox != null ? smartfox.Version : "---";
        }

        public String GetSmartfoxIP()
        {
            return smartfox != null ? smartfox.CurrentIp : "---";
        }

        public int GetSmartfoxPort()
        {
            return smartfox != null ? smartfox.CurrentPort : 0;
        }

        public string GetSmartfoxZone()
        {
            return smartfox != null ? smartfox.CurrentZone : "---";
        }

        public string GetSmartfoxConnectionMode()
        {
            return smartfox != null ? smartfox.ConnectionMode : "---";
        }

        public bool IsSmartfoxDebug()
        {
            return smartfox != null ? smartfox.Debug : false;
        }

        public void ToggleSmartfoxDebug()
        {
            if ( smartfox != null )
                smartfox.Debug = !smartfox.Debug;
        }

        public static void LogExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool? useUDP)
        {
            // Outgoing counterpart of LogSFSEvent. It only adds the room, UDP flag and params
            // lines that are present.
            if (IsSFSLogEnabled()     && (!string.IsNullOrEmpty(extCmd)) )
            {
                string evtLogLine = "Select log line to see detailed information";
                if (room != null)
                {
                    evtLogLine+= string.Format("\n Room: {0}", SFSParamToString(room));
                }
                if (useUDP.HasValue)
                {
                    evtLogLine += string.Format("\n UseUDP: {0}", useUDP);
                }
                if (parameters != null)
                {
                    evtLogLine += string.Format("\n Params: {0}", SFSParamToString(parameters));
                }

                PSLog.L().Invoke(PSLog.Format(CommonLogCategories.SmartFoxEventLog, "[->] [{0}]\n{1}",
                    extCmd,
                    evtLogLine
                ));
            }
        }

        /// <summary>
        /// The factory overloads log the outgoing request first and then build it, so every request
        /// built through them appears in the SmartFox log.
        /// </summary>
        public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters)
        {
            LogExtensionRequest(extCmd,parameters, null, null);
            return new ExtensionRequest(extCmd, parameters);
        }
        public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters, Room room)
        {
            LogExtensionRequest(extCmd, parameters, room, null);
            return new ExtensionRequest(extCmd, parameters,room);
        }
        public static ExtensionRequest CreateExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool useUDP)
        {
            LogExtensionRequest(extCmd, parameters, room, useUDP);
            return new ExtensionRequest(extCmd, parameters, room, useUDP);
        }

        // SMARTFOX HANDLER METHODS       
        private SmartFox CreateSmartFoxInstance()
        {
            SmartFox sfs = null;
#region _UNSAFE_CLIENT_WORKAROUND
            sfs = new SmartFox();
#endregion
            
            // Every new instance gets the full listener set. Both reconnect paths therefore end up
            // with a working instance.
            AddEventListeners(sfs);
            
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "instance created v{0}", sfs.Version));

            return sfs;
        }

        public bool SendExtensionRequest(IRequest request)
        {            
            // Sends only when both the HTTP client and SmartFox report a connection. Otherwise it
            // logs, hints a lost connection to GameController and returns false.
            if ( PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.IsConnected && IsConnected)
            {                
                smartfox.Send(request);
                return true;
            }
            PSLog.W(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Not sending request because the SmartFox is not connected: {0}", request));
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.HintConnectionLost();
            return false;
        }



        /// <summary>
        /// Adds all known event listeners. Only use this once for the known global <code>SmartFox.Instance</code>
        /// </summary>
        private void AddEventListeners(SmartFox sfs)
        {
            // Every SFS event type used by this client is routed to a handler that enqueues a
            // ServerCommand. Log messages go to OnLogMessage instead.
            sfs.AddEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
            
            sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);            
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
            sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
            sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            sfs.AddEventListener(SFSEvent.LOGOUT, OnLogout);
            sfs.AddEventListener(SFSEvent.PING_PONG, OnPingPong);
            sfs.AddEventListener(SFSEvent.SOCKET_ERROR, OnSocketError);
            sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
            sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
            sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_SUBSCRIBE, OnSubscribeRoomGroup);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_UNSUBSCRIBE, OnUnsubscribeRoomGroup);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, OnSubscribeRoomGroupError);
            sfs.AddEventListener(SFSEvent.ROOM_GROUP_UNSUBSCRIBE_ERROR, OnUnsubscribeRoomGroupError);

            // Enable listener for SFS debug messages (e.x. CONFIG Requested new session details for)

            sfs.AddLogListener(IsSFSLogEnabled() ? LogLevel.WARN : LogLevel.DEBUG, OnLogMessage);
        }

        private void RemoveEventListeners(SmartFox sfs)
        {
            // Detaches every listener from the given instance, so its late events no longer reach
            // this object.
            sfs.RemoveAllEventListeners();
        }

        /// <summary>
        /// Lets other code inject commands that OnUpdate dispatches like server events.
        /// </summary>
        public void AddServerCommand(ServerCommand command)
        {
            serverCommands.Add(command);
        }

        private void OnConnection(BaseEvent evt)
        {
            LogSFSEvent(evt);

            // The SmartFox connection event reports the outcome in its "success" parameter.
            bool success = (bool)evt.Params["success"];
            
            ServerCommand cmd = new ServerCommand(SFSEvent.CONNECTION, evt);
            // The command is queued in both outcomes, so listeners for CONNECTION see failures as
            // well as successes.
            serverCommands.Add(cmd);

            if (success)
            {
                PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Connection OK"));

                IsTheoreticallyConnected = true;
                // Restarts the lag timer so FixedUpdate does not report a loss right after
                // connecting.
                LastPingPongTime = Time.time;
                
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnConnection();

                // Subscribing to "chats" right after connecting is what makes ChatSubscribed
                // become true.
                RequestSubscribeChat();
            }
            else
            {
                // Buid error and perform actions
                StringBuilder sb = new StringBuilder();
                // Every event parameter is written into the warning so the failure details are
                // kept.
                foreach (DictionaryEntry entry in evt.Params)
                {
                    sb.AppendLineFormat("{0} = {1}", entry.Key, entry.Value);
                }
                PSLog.W(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Connection FAIL:\n{0}", sb.ToString()));

                IsTheoreticallyConnected = false;

                // Manually destroy and re-create the SFS instance
                smartfox = CreateSmartFoxInstance();
            }
        }
        
        private void OnAdminMessage(BaseEvent evt) {
            LogSFSEvent(evt);

            ServerCommand cmd = new ServerCommand(SFSEvent.ADMIN_MESSAGE, evt);
            serverCommands.Add(cmd);
        }
        
        private void OnConnectionRetry(BaseEvent evt)
        {
            LogSFSEvent(evt);

            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Connection RETRY"));

            // Marks the connection as down during the retry, which pauses the lag check until a
            // resume arrives.
            IsTheoreticallyConnected = false;

            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.CONNECTION_RETRY, evt);
            serverCommands.Add(cmd);
        }
        
        private void OnConnectionResume(BaseEvent evt)
        {
            LogSFSEvent(evt);

            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Connection RESUME"));

            IsTheoreticallyConnected = true;
            // Resuming restarts the lag timer for the same reason as a fresh connection.
            LastPingPongTime = Time.time;
            
            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.CONNECTION_RESUME, evt);
            serverCommands.Add(cmd);
        }

        private void OnConnectionLost(BaseEvent evt)
        {
            LogSFSEvent(evt);
            // The old instance's listeners are removed before it is replaced, so it can no longer
            // enqueue events.
            RemoveEventListeners(smartfox);
            IsTheoreticallyConnected = false;
            smartfox = CreateSmartFoxInstance();


            // GameController is told before the command is queued. Listeners only see
            // CONNECTION_LOST on a later update.
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnConnectionLost();

            string reason = evt.Params["reason"] as string;

            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.CONNECTION_LOST, evt);
            serverCommands.Add(cmd);

            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Connection LOST: {0}", reason));
        }

        protected virtual void OnLogin(BaseEvent evt)
        {
            LogSFSEvent(evt);

            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Login OK"));
            // Cleared on each login so the next self update queues "UserVariablesInitialized"
            // again.
            sfsUserVariablesInitialized = false;

            SFSObject ev;
            if (evt.Params.Contains("data"))
            {
                ev = evt.Params["data"] as SFSObject;
                if (ev != null)
                {
                    if (ev.ContainsKey("ro")) { 
                        // A missing "ro" array becomes empty. Only arrays with at least four
                        // entries are used, taking element 1 as MaxRounds and element 3 as
                        // MaxPointsRounds.
                        var rounds = ev.GetIntArray("ro", null) ?? new int[0];
                        if (rounds.Length >= 4)
                        {
                            MaxRounds = rounds[1];
                            MaxPointsRounds = rounds[3];
                        }
                    }

                    if (ev.ContainsKey("b"))
                    {
                        // "b" is read as milliseconds since the Unix epoch. Multiplying by 10000
                        // turns milliseconds into 100 ns ticks, so b = 1000 adds 10,000,000 ticks,
                        // one second, to the epoch.
                        Int64 timestamp = (ev.GetLong("b")) * 10000 + 621355968000000000; // .NET ticks at unix epoch
                        Player.Birthday = new DateTime(timestamp);
                    } else { Player.Birthday = new DateTime(); }

                    // The byte is cast straight to the enum. Absence resets gender to Undefined so
                    // data from an earlier login does not linger.
                    if (ev.ContainsKey("g")) { Player.Gender = (Player.GenderType) ev.GetByte("g"); }
                    else { Player.Gender = Player.GenderType.Undefined; }

                    if (ev.ContainsKey("mc")) { MinCoinsGame = ev.GetInt("mc"); }

                    if (ev.ContainsKey("rls")) {
                        LevelRanges = ev.GetIntArray("rls");
                    }

                    if (ev.ContainsKey("valid")) {
                        Player.AccountValidated = ev.GetBool("valid");
                    }

                    // The presence of "new" marks a new player. Its int value is taken as the
                    // initial coin amount.
                    IsNewPlayer = ev.ContainsKey("new");
                    if ( IsNewPlayer )
                    {
                        // The tutorial is only enabled for new players, and only when the game
                        // turns the feature on.
                        showTutorial = FeaturesTutorial();
                        InitialCoins = ev.GetInt("new");
                    }
                    // The free-game flags are only overwritten when present, so values from an
                    // earlier login stay otherwise.
                    if ( ev.ContainsKey("freePairsGame"))
                    {
                        FreePairsGame = ev.GetBool("freePairsGame");
                    }
                    if (ev.ContainsKey("freeFastGame"))
                    {
                        FreeFastGame = ev.GetBool("freeFastGame");
                    }
                    if (ev.ContainsKey("freePrivateGame"))
                    {
                        FreePrivateGame = ev.GetBool("freePrivateGame");
                    }
                }
            }
            
            // The lag monitor's ping pongs feed OnPingPong, which resets the timer FixedUpdate
            // checks. The interval matches PingPongInterval.
            smartfox.EnableLagMonitor(true, PingPongInterval, 10);
            
            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.LOGIN, evt);
            serverCommands.Add(cmd);
        }

        void OnLoginError(BaseEvent evt)
        {
            LogSFSEvent(evt);

            // SmartFox reports login errors through "errorMessage" and a short "errorCode".
            string error = (string)evt.Params["errorMessage"];
            short code = (short)evt.Params["errorCode"];

            PSLog.E(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Login ERROR {0}: {1} ", code, error));

            // Add event
             ServerCommand cmd = new ServerCommand(SFSEvent.LOGIN_ERROR, evt);
            serverCommands.Add(cmd);
        }

        private void OnLogout(BaseEvent evt)
        {
            LogSFSEvent(evt);

            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.LOGOUT, evt);
            serverCommands.Add(cmd);

            // Clear player's user variables to prepare for subsequent logins
            Player.UserVariables.EmptyUser(0);
        }
        
        private void OnExtensionResponse(BaseEvent evt)
        {
            LogSFSEvent(evt);
            
            string cmd = (string)evt.Params["cmd"];
            if (cmd != null)
            {                
                SFSObject responseParams = evt.Params["params"] as SFSObject;
                // Check if the extension responded an error
                if ( responseParams.GetBool("error", false) )
                {
                    cmd = "error";
                }

                ServerCommand serverCommand = new ServerCommand(cmd, evt);

                // Local player's user variables need to be cached in case they are needed (i.e. play again)
                if ( serverCommand.Name.Equals("lobby.userVariables") )
                {
                    long loadedUserTalsavikId = responseParams.GetLong("id");
                    long localPlayerTalsavikId = GetPlayerTalsavikId();
                    if ( localPlayerTalsavikId == loadedUserTalsavikId )
                    {
                        Player.UpdateUserVariables(serverCommand);
                    }
                }
                
                
                // Item lists are cached before the command is queued, so listeners can already
                // read ItemsByEquipmentType.
                if (serverCommand.Name == "store.itemsByEquipmentType") {
                    CacheItemsByEquipmentType(serverCommand);
                }
                
                serverCommands.Add(serverCommand);
            }
        }

        /// <summary>
        /// Handles the ping pong events that are received every x seconds. 
        /// <b>If a ping pong is not received over a period of time its is considered that the 
        /// external server is not answering, hence it would try to reconnect. </b>
        /// </summary>
        /// <param name="evt"></param>
        private void OnPingPong(BaseEvent evt)
        {
            LogSFSEvent(evt);
            
            // Each ping pong restarts the 12-second silence window checked in FixedUpdate.
            LastPingPongTime = Time.time;

            // Add PingPong event
            ServerCommand cmd = new ServerCommand(SFSEvent.PING_PONG, evt);
            serverCommands.Add(cmd);
        }

        private void OnSocketError(BaseEvent evt)
        {
            LogSFSEvent(evt);

            string cmd = (string)evt.Params["cmd"];
            string error = (string)evt.Params["errorMessage"];

            PSLog.E(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Socket error: {0}", error));

            // Add event
            ServerCommand command = new ServerCommand(cmd, evt);
            serverCommands.Add(command);
        }

        private void OnLogMessage(BaseEvent evt)
        {
            LogSFSEvent(evt);

            string msg = (string)evt.Params["message"];
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "[SFS DEBUG] {0}", msg));
        }

        /// <summary>
        /// Fired when the player joins a room trough a request made to the extension.
        /// Use the response command to determine if it's a waiting room.
        /// </summary>
        /// <param name="evt"></param>
        private void OnRoomJoin(BaseEvent evt)
        {
            LogSFSEvent(evt);

            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.ROOM_JOIN, evt);
            serverCommands.Add(cmd);
        }

        private void OnRoomJoinError(BaseEvent evt)
        {
            LogSFSEvent(evt);

            string error = (string)evt.Params["errorMessage"];
            short code = (short)evt.Params["errorCode"];

            PSLog.E(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "On room join error {0}: {1}", code, error));

            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.ROOM_JOIN_ERROR, evt);
            serverCommands.Add(cmd);
        }

        /// <summary>
        /// Fired broadcasted when a new user enter a room we are currently joined at.<br/>
        /// If we are the ones enter the room we will obtain a ROOM_JOIN Event before this one, with useful information about the room like waiting room?.
        /// </summary>
        /// <param name="evt"></param>
        private void OnUserEnterRoom(BaseEvent evt)
        {
            LogSFSEvent(evt);

            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.USER_ENTER_ROOM, evt);
            serverCommands.Add(cmd);
        }
        /// <summary>
        /// Fired broadcasted when a new user exits a room we are currently joined at, we will recieve this event for our own user.
        /// </summary>
        /// <param name="evt"></param>
        private void OnUserExitRoom(BaseEvent evt)
        {
            LogSFSEvent(evt);

            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.USER_EXIT_ROOM, evt);
            serverCommands.Add(cmd);
        }

        private void OnUserVariablesUpdate(BaseEvent evt)
        {
            LogSFSEvent(evt);
            
            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.USER_VARIABLES_UPDATE, evt);
            // Queued for every user, before the local-player handling below.
            serverCommands.Add(cmd);

            SFSUser user = !evt.Params.Contains("user") ? null : evt.Params["user"] as SFSUser;
            if (user != null && user.IsItMe)
            {
                // The first update for the local user after login also queues a synthetic
                // "UserVariablesInitialized" command whose event is null. Its listeners must not
                // read SmartFoxEvent.
                if ( !sfsUserVariablesInitialized ) {
                  sfsUserVariablesInitialized = true;  
                  serverCommands.Add(new ServerCommand("UserVariablesInitialized", null));
                }

                if ( Player != null && evt.Params.Contains("changedVars") ) {
                    // Only the variable names listed in "changedVars" are passed on to the Player.
                    Player.UpdateUservariables(user, ((ArrayList)evt.Params["changedVars"]).To<string>());
                }
            }
        }

        private void OnRoomVariablesUpdate(BaseEvent evt)
        {
            LogSFSEvent(evt);
            
            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.ROOM_VARIABLES_UPDATE, evt);
            serverCommands.Add(cmd);
        }

        private void OnSubscribeRoomGroup(BaseEvent evt)
        {
            LogSFSEvent(evt);
            
            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.ROOM_GROUP_SUBSCRIBE, evt);
            serverCommands.Add(cmd);
        }

        private void OnSubscribeRoomGroupError(BaseEvent evt)
        {
            LogSFSEvent(evt);

            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, evt);
            serverCommands.Add(cmd);
        }

        private void OnUnsubscribeRoomGroup(BaseEvent evt)
        {
            LogSFSEvent(evt);

            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.ROOM_GROUP_UNSUBSCRIBE, evt);
            serverCommands.Add(cmd);
        }

        private void OnUnsubscribeRoomGroupError(BaseEvent evt)
        {
            LogSFSEvent(evt);

            // Add event
            ServerCommand cmd = new ServerCommand(SFSEvent.ROOM_GROUP_UNSUBSCRIBE_ERROR, evt);
            serverCommands.Add(cmd);
        }

        public void SetCredentials(TalsavikCredentials credentials)
        {
            Credentials = credentials;
        }

        public void SetConfiguration(TalsavikConfiguration configuration)
        {
            Configuration = configuration;
        }
        
        public void Connect()
        {
            // The configured host may be redirected by GameController.GetRoutedHost. The log shows
            // both values.
            string host = GameController.GetRoutedHost(Host);
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "CONNECT {0}:{1} => {2}", Host, Port, host));
            if (smartfox != null)
            {
                smartfox.Connect(host, Port);
            } else
            {
                PSLog.E(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Can not Connect: NO SFS INSTANCE!"));
            }
        }
        public bool SendLogin()
        {
            // Uses the stored credentials and configuration, so SetCredentials and
            // SetConfiguration must have run first.
            return SendLogin(LoginUsername, LoginPassword, Zone);
        }

        private bool SendLogin(string username, string password, string zone)
        {
            // Build login parameter object.
            SFSObject loginParameters = SFSObject.NewInstance();
            
            loginParameters.PutUtfString("locale", Locales.GetInstance().LocaleCode);
            loginParameters.PutUtfString("environment", Credentials.Environment);
            loginParameters.PutUtfString("authType", Credentials.AuthType);
            // Device data is sent alongside the credentials so the server can identify the
            // installation.
            loginParameters.PutUtfString("idDevice", DeviceIdentification.DeviceIdentification.GetInstance().GetTalsaVikDeviceId() );

            // Advertising ID
            string advertisingId = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FindAdvertisingId();
            // The advertising id is only added when one is available.
            if( !string.IsNullOrEmpty(advertisingId) )
            {
                loginParameters.PutUtfString("advertisingIdentifier", advertisingId);
            }

            loginParameters.PutInt("deviceType", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.DeviceType);
            loginParameters.PutInt("deviceGameVersion", GameVersion);

            DeepLink dlink = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentDeepLink;
            // Deep link values are only added when a link exists that is not yet marked as sent.
            // Each of its three fields is optional.
            if (dlink != null && !dlink.SentToSFS) {
                PSLog.L(CommonLogCategories.Connection).Invoke(PSLog.Format(CommonLogCategories.Connection, "[SendLogin] Detected unsent deep link data, sending it"));
                if ( dlink.Affiliate != null) {
                    loginParameters.PutUtfString("psAffiliate", dlink.Affiliate);
                }
                if ( dlink.Promo != null) {
                    loginParameters.PutUtfString("psPromo", dlink.Promo);
                }
                if ( dlink.Match != null) {
                    loginParameters.PutUtfString("psMatch", dlink.Match);
                }
            } 
            // Extra authentication parameters are merged in last, after the fixed fields.
            BaseAuthentication.ExtraParams.AddServerParams(loginParameters);

            // The password goes to LogSecret as a separate argument, not inside the formatted
            // message.
            BaseAuthentication.LogSecret(CommonLogCategories.Auth, string.Format("sending login request... username:{0} zone:{1} params:{2} password:", username, zone, loginParameters.GetDump()), password);

            // Goes through SendExtensionRequest, so the login is not sent, and false is returned,
            // while either connection is down.
            return SendExtensionRequest(new LoginRequest(username, password, zone, loginParameters));
        }

        public bool SendLogout()
        {
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "LOGOUT"));
            return SendExtensionRequest(new LogoutRequest());
        }

        public void Disconnect()
        {
            PSLog.L(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "DISCONNECT"));
            if (smartfox != null)
            {
                smartfox.Disconnect();
            }
            else
            {
                PSLog.W(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Can not Disconnect: NO SFS INSTANCE!"));
            }
        }

        /// <summary>
        /// Stops reconnecting.<br/>
        /// Mainly use with <code>GetReconnectionSeconds()<code>.
        /// </summary>
        public void AbortReconnection()
        {
            // Only a reconnection in progress can be stopped. Otherwise a warning is logged.
            if (IsHrcReconnecting)
            {
                smartfox.SocketClient.StopReconnection();
            }
            else
            {
                PSLog.W(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Can not AbortReconnection: NOT RECONNECTING!"));
            }
        }

        /// <summary>
        /// Gets the remaining reconnection seconds.<br/>
        /// This should only be used for display purposes, since SFS uses an external user count down.
        /// </summary>
        /// <returns></returns>
        public int GetReconnectionSeconds()
        {
            // Zero when there is no instance or socket client.
            return (smartfox == null || smartfox.SocketClient == null) ? 0 : smartfox.SocketClient.ReconnectionSeconds;
        }

        private void KillConnection()
        {
            if (smartfox != null)
            {
                smartfox.KillConnection();
            }
            else
            {
                PSLog.W(CommonLogCategories.SmartFox).Invoke(PSLog.Format(CommonLogCategories.SmartFox, "Can not KillConnection: NO SFS INSTANCE!"));
            }
        }

        //// EXTENSION REQUESTS

        public virtual bool RequestClientReady()
        {
            SFSObject parameters = SFSObject.NewInstance();            
            return SendExtensionRequest(CreateExtensionRequest("lobby.clientready", parameters));
        }

        public virtual void RequestNewRoom(
            int numPlayers,
            long coins,
            bool privateGame,
            bool roundsGame,
            bool? pairsGame,
            bool? fastGame,
            string[] invitees,
            string gameMode = null     
            )
        {
            // The room parameters come from GetNewRoomParams, which drops unset values.
            var parameters = GetNewRoomParams(numPlayers, coins, privateGame, roundsGame, pairsGame, fastGame, invitees, gameMode);
            SendExtensionRequest(CreateExtensionRequest("room.new", parameters));
        }

        public virtual void RequestCreateGame() {            
            // For LobbyScene we display the popup
            var lobby = GameController.GetCurrentScene() as LobbyScene;
            if (lobby != null) {
                lobby.OpenPopupCreateGame();
            }            
        }        

        /// <summary>
        /// Retrieves parameter initialized with poission by client
        /// </summary>
        /// <returns>
        /// 
        /// </returns>
        public virtual SFSObject GetNewRoomParams(
            int? numPlayers,
            long? coins,
            bool? privateGame,
            bool? roundsGame,
            bool? pairsGame,
            bool? fastGame,
            string[] invitees,
            string gameMode = null
            )
        {
            SFSObject parameters = SFSObject.NewInstance();
            // Null or non-positive player counts and coin amounts are left out, so the server
            // applies its defaults.
            if (numPlayers!=null && numPlayers.Value > 0) {
                parameters.PutInt("numUsers", numPlayers.Value);
            }
            if (coins != null && coins.Value > 0)
            {
                parameters.PutLong("coinsl", coins.Value);
            }
            if (privateGame != null)
            {
                parameters.PutBool("private", privateGame.Value);
            }
            // "guest" is always sent as true.
            parameters.PutBool("guest", true);
            if (invitees != null && invitees.Length > 0)
            {
                parameters.PutUtfStringArray("invitees", invitees);
            }
            // A rounds game sends the current MaxRounds, which the login payload can update.
            if (roundsGame != null && roundsGame.Value == true)
            {
                parameters.PutInt("rounds", MaxRounds);
            }
            if (pairsGame != null)
            {
                parameters.PutBool("pairs", pairsGame.Value);
            }
            if (fastGame != null)
            {
                parameters.PutBool("fast", fastGame.Value);
            }
            if ( !string.IsNullOrEmpty(gameMode))
            {
                parameters.PutUtfString("gameMode", gameMode);
            }
            // Localized rooms also send the preferred locale when it is not empty.
            if ( FeaturesLocalizedRooms() ) {
                string localeCode = GetPreferedRoomLocale();
                if ( !string.IsNullOrEmpty(localeCode) ) {
                    parameters.PutUtfString("lang", localeCode);
                }
            }
            return parameters;
        }

        public virtual void RequestPlayNow(string preferedMode = null, int? players = null, bool? pairs = null) {
            // The request is sent from the loading popup's callback, so it goes out once the popup
            // is shown.
            PersistentSingleton<Traveler, ShowInHierarchy>.Instance.ShowLoadingPopup(delegate {
                 // Only player count, pairs and mode are forwarded. Coins, private and rounds stay
                 // null and are omitted.
                 var parameters = GetNewRoomParams(players, null, null, null, pairs, null, null, preferedMode);
                 SendExtensionRequest(CreateExtensionRequest("room.play", parameters));
            });
        }

        public virtual void RequestRoomJoin(string roomName, string password = "")
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutUtfString("nameRoom", roomName);
            // An empty password is omitted. A null password would throw here, since Equals is
            // called on it.
            if (!password.Equals(string.Empty))
            {
                parameters.PutUtfString("password", password);
            }

            SendExtensionRequest(CreateExtensionRequest("room.join", parameters));
        }
        
        public virtual void RequestRoomJoinAsSpectator(string roomName, string password = "")
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutUtfString("nameRoom", roomName);
            if (!password.Equals(string.Empty))
            {
                parameters.PutUtfString("password", password);
            }

            // The spectator variant sends the same fields to "room.guest".
            SendExtensionRequest(CreateExtensionRequest("room.guest", parameters));
        }

        public void RequestRepeat()
        {
            SFSObject parameters = SFSObject.NewInstance();            
            SendExtensionRequest(CreateExtensionRequest("room.repeat", parameters));
        }
        
        public void RequestUserVariables(long talsavikId, string z = null)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutLong("id", talsavikId);
            // The optional "z" string is only sent when not null. RequestBasicVariables also skips
            // an empty one.
            if ( z != null )
            {
                parameters.PutUtfString("z", z);
            }
            SendExtensionRequest(CreateExtensionRequest("lobby.userVariables", parameters));
        }

        public void RequestUserProfile(long talsavikId, string z = null)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutLong("id", talsavikId);
            if (z != null)
            {
                parameters.PutUtfString("z", z);
            }
            SendExtensionRequest(CreateExtensionRequest("lobby.profile", parameters));
        }

        public void RequestBasicVariables(long talsavikId, string z = null)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutLong("id", talsavikId);
            if (!string.IsNullOrEmpty(z)) {
                parameters.PutUtfString("z", z);
            }
            SendExtensionRequest(CreateExtensionRequest("lobby.basicVariables", parameters));
        }

        public void RequestDailyBonus()
        {
            // No request is sent while the daily bonus popup is flagged open.
            if (!dailyBonusOpen) {
                SFSObject parameters = SFSObject.NewInstance();
                SendExtensionRequest(CreateExtensionRequest("lobby.dailybonus", parameters));
            }
        }

        public void CollectDailyBonus()
        {
            SFSObject parameters = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("lobby.collectbonus", parameters));
        }
        
        public void RequestRanges()
        {
            SFSObject parameters = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("lobby.listRanges", parameters));
        }

        public void RequestLobbyListFriends()
        {
            // The friends list is only initialised when the game enables friends.
            if (FeaturesFriends()) {
                PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.InitFriendList();
            }
        }

        public void RequestMiniGameQuiz()
        {
            if (FeaturesMiniGameQuiz()) {
                Singleton<QuizManager, SingletonNoFeatures>.Instance.InitQuiz();
            }
        }
        
        /// <summary>
        /// Informs the extension that we're leaving the game room
        /// </summary>
        /// <param name="notPlaying"></param>
        public void RequestExitRoom(bool notPlaying)
        {
            // Leaving while playing flags the leave-game campaign to be shown later.
            if ( !notPlaying)
            {
                PendingShowLeaveGameCampaign=true;
            }
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutBool("notPlaying", notPlaying);
            Debug.Log(Time.realtimeSinceStartup+" ; RequestExitRoom notPlaying?"+notPlaying);
            SendExtensionRequest(CreateExtensionRequest("room.lobby", parameters));
        }

        public void RequestManualAbsent(bool absent)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutBool("manualAbsent", absent);
            // Sent with the last joined room, which makes it a room-level extension request.
            SendExtensionRequest(CreateExtensionRequest("game.manualAbsent", parameters, GetLastJoinedRoom()));
        }

        public void RequestInviteResponse(string inviter, bool response)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutUtfString("inviter", inviter);
            parameters.PutBool("response", response);
            SendExtensionRequest(CreateExtensionRequest("room.inviteresponse", parameters));
        }

        public void RequestHaveRewardAction(string actionName, int usages) {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutUtfString("d", actionName);
            parameters.PutInt("u", usages);
            SendExtensionRequest(CreateExtensionRequest("lobby.haveRewardAction", parameters));
        }

        public void RequestInvite(string invitee, string preferedMode = null)
        {            
            // Only the preferred mode is taken from GetNewRoomParams; the single invitee is added
            // explicitly.
            var parameters = GetNewRoomParams(null, null, null, null, null, null, null, preferedMode);

            parameters.PutUtfStringArray("invitees", new string[] { invitee });
            if (FeaturesLocalizedRooms()) {
                parameters.PutUtfString("lang", GetPreferedRoomLocale());
            }
            SendExtensionRequest(CreateExtensionRequest("room.invite", parameters));
        }
        
        /// <summary>
        /// Subscribes to the <code>chats</code> group. Usually called when the player joins a lobby
        /// </summary>
        public void RequestSubscribeChat()
        {
            RequestSubscribeGroup("chats");
        }

        /// <summary>
        /// Unsubscribes from the <code>chats</code> group. Usually called when the player leaves a lobby
        /// </summary>
        public void RequestUnsubscribeChat()
        {
            RequestUnsubscribeGroup("chats");
        }

        public void RequestSubscribeGroup(string group)
        {
            SendExtensionRequest(new SubscribeRoomGroupRequest(group));
        }

        public void RequestUnsubscribeGroup(string group)
        {
            SendExtensionRequest(new UnsubscribeRoomGroupRequest(group));
        }

        public void RequestResendValidationMail() {
            SFSObject parameters = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("lobby.resendValidationMail0", parameters));
        }
        
        public void SendChatMessage(string message, long toID=0)
        {
            // Unvalidated accounts get a popup instead; accepting it requests a new validation
            // mail and the chat message is not sent.
            if ( !Player.AccountValidated ) {
                var scene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
                scene.ShowMessage(Locales.GetInstance().Get("PopupError.ValidateMail"), null, (accept) => {
                    if (accept) {
                        RequestResendValidationMail();
                    }
                });
            } else {
                SFSObject parameters = new SFSObject();
                parameters.PutUtfString("m", message);
                // The chat locale code is derived from the current UI locale.
                parameters.PutUtfString("l", LocaleCodes.LocaleCodeChat(Locales.GetInstance().LocaleCode));
                // A positive toID addresses the message to that player. Zero or less leaves it
                // out.
                if (toID > 0)
                {
                    parameters.PutLong("id", toID);
                }
                SendExtensionRequest(CreateExtensionRequest("lobby.message", parameters));
            }
        }

        public void RequestCampaignList()
        {
            SFSObject parameters = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("campaign.list", parameters));
        }

        public void RequestCampaignShowed(int id)
        {
            SFSObject parameters = SFSObject.NewInstance();
            // Both campaign calls use "campaign.showed". Only the "a" flag (false here, true when
            // accepted) tells them apart.
            parameters.PutBool("a", false);
            parameters.PutInt("ad", id);
            SendExtensionRequest(CreateExtensionRequest("campaign.showed", parameters));
        }

        public void RequestCampaignAccepted(int id)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutBool("a", true);
            parameters.PutInt("ad", id);
            SendExtensionRequest(CreateExtensionRequest("campaign.showed", parameters));
        }

        public void RequestTimeServer()
        {
            SFSObject parameters = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("lobby.timeserver", parameters));
        }
        
        public void RequestPrivateGameItem()
        {
            RequestItemsByEquipmentType("lobby.private.game");
        }

        public void RequestPairsGameItem()
        {
            RequestItemsByEquipmentType("lobby.pair.game");
        }

        public void RequestFastGameItem()
        {
            RequestItemsByEquipmentType("lobby.fast.game");
        }

        /**
         * @param zone if the client uses several entities in SME, zone can help to select the right information
         */
        public void RequestItemsByEquipmentType(string et, string zone = "")
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutUtfString("et", et);
            // The zone is always sent, as an empty string by default.
            parameters.PutUtfString("zone", zone);
            SendExtensionRequest(CreateExtensionRequest("store.itemsByEquipmentType", parameters));
        }
        
        private void CacheItemsByEquipmentType(ServerCommand cmd)
        {
            ((cmd.SmartFoxEvent.Params["params"] as ISFSObject)).Map(parms =>
            {
                string equipmentType = parms.GetString("et", string.Empty);
                var itemsList = parms.GetArray("items", null);
                var items = itemsList != null ? SFSObjectWrapper<Item>.CreateFromArray(itemsList) : new List<Item>();

                ItemsByEquipmentType[equipmentType] = items;
            });
        }

        public readonly Dictionary<string, List<Item>> ItemsByEquipmentType = new Dictionary<string, List<Item>>();

        public bool HasItemsByEquipmentType(string equipmentType)
        {
            // True only when a non-null, non-empty list is cached for the type.
            return ItemsByEquipmentType.ContainsKey(equipmentType) && ItemsByEquipmentType[equipmentType] != null &&
                          ItemsByEquipmentType[equipmentType].Count > 0;
        }

        public void RequestInventory(ItemScope scope, string equipmentType, int requestId)
        {
            SFSObject parameters = SFSObject.NewInstance();
            // "t" is always false and "c" carries the caller's request id; "et" is optional.
            parameters.PutInt("s", Item.ToInt(scope));
            parameters.PutBool("t", false);
            parameters.PutInt("c", requestId);
            if (equipmentType != null)
            {
                parameters.PutUtfString("et", equipmentType);
            }

            SendExtensionRequest(CreateExtensionRequest("store.inventory", parameters));
        }
        
        public void RequestOpenInventory(int equipmentTypeInventory = -1, int firstResult = -1, int maxResults = -1) {
            SFSObject parameters = SFSObject.NewInstance();
            // Non-positive values mean unset and are omitted. The defaults of -1 therefore send an
            // empty object.
            if (equipmentTypeInventory > 0) {
                parameters.PutInt("equipmentTypeInventory", equipmentTypeInventory);
            }
            if (firstResult > 0) {
                parameters.PutInt("firstResult", firstResult);
            }
            if (maxResults > 0) {
                parameters.PutInt("maxResults", maxResults);
            }
            
            // Sent straight through the SmartFox instance, not SendExtensionRequest, so no
            // connection checks or lost-connection hint happen here.
            smartfox.Send(CreateExtensionRequest("store.openInventory", parameters));
        }

        public void RequestAchievementList(long talsavikId)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutLong("id", talsavikId);
            SendExtensionRequest(CreateExtensionRequest("lobby.achievedAchievements", parameters));
        }
        
        public void RequestCurrencyPacks(CurrencyType currency, string paymentMethod = null, string country = null, string zone = null)
        {
            RequestCurrencyPacks(currency.ToInt(), paymentMethod, country, zone);
        }

        private void RequestCurrencyPacks(int currency, string paymentMethod = null, string country = null, string zone = null)
        {
            SFSObject parameters = SFSObject.NewInstance();
            // A null or empty payment method falls back to the project's payment platform.
            if ( string.IsNullOrEmpty(paymentMethod) )
            {
                paymentMethod = ProjectSettings.GetPaymentPlatform();
            }
            parameters.PutUtfString("pm", paymentMethod);
            if( !string.IsNullOrEmpty(country) )
            {
                parameters.PutUtfString("country", country);
            }
            parameters.PutInt("ct", currency);
            // Unlike country, zone is sent whenever it is not null, even if empty.
            if (zone != null) {
                parameters.PutUtfString("zone", zone);
            }

            SendExtensionRequest(CreateExtensionRequest("currency.packs", parameters));
        }


        /// <summary>
        /// Same "currency.packs" command without a currency type.
        /// </summary>
        public void RequestAllPacks(string zone=null)
        {
            SFSObject parameters = SFSObject.NewInstance();
            string paymentPlatform = ProjectSettings.GetPaymentPlatform();
            parameters.PutUtfString("pm", paymentPlatform);
            if (zone != null) {
                parameters.PutUtfString("zone", zone);
            }

            SendExtensionRequest(CreateExtensionRequest("currency.packs", parameters));
        }

        public void RequestCurrencyPackByUId(string uid, string zone = null)
        {
            SFSObject parameters = SFSObject.NewInstance();
            string paymentPlatform = ProjectSettings.GetPaymentPlatform();
            parameters.PutUtfString("pm", paymentPlatform);
            if (zone!=null) {
                parameters.PutUtfString("zone", zone);
            }
            parameters.PutUtfString("uid", uid);
            SendExtensionRequest(CreateExtensionRequest("currency.pack", parameters));
        }
       
        public void RequestStoreBuy(Item item, CurrencyType currency)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutInt("id", item.Id);
            parameters.PutInt("type", currency.ToInt());

            SendExtensionRequest(CreateExtensionRequest("store.buy", parameters));
        }
        
        public void RequestStoreBuy(int id, CurrencyType currency)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutInt("id", id);
            parameters.PutInt("type", currency.ToInt());

            SendExtensionRequest(CreateExtensionRequest("store.buy", parameters));
        }

        public void RequestStoreUse(long id, int value = 0)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutLong("id", id);
            parameters.PutInt("c", value);

            SendExtensionRequest(CreateExtensionRequest("store.use", parameters));
        }

        public void RequestStoreGifts()
        {
            SFSObject parameters = SFSObject.NewInstance();
            
            SendExtensionRequest(CreateExtensionRequest("store.gifts", parameters));
        }

        public void RequestAcceptGift(long giftID, bool accept)
        {
            SFSObject parameters = SFSObject.NewInstance();

            // The gift id is narrowed to int for the "g" field.
            parameters.PutInt("g", (int)giftID);
            parameters.PutBool("a", accept);

            SendExtensionRequest(CreateExtensionRequest("store.actionGift", parameters));
        }

        /// <summary>
        /// In multi-host scenarios, signals the extension that next turn should be scheduled for this host.
        /// </summary>
        public void RequestTimeTurnEnd(  )
        {
            SFSObject parameters = SFSObject.NewInstance();

            SendExtensionRequest(CreateExtensionRequest("timeTurnEnd", parameters, GetLastJoinedRoom()));
        }
        
        public void RequestRankingStatus()
        {
            SFSObject parameters = SFSObject.NewInstance();

            SendExtensionRequest(CreateExtensionRequest("ranking.rankingstatus", parameters));
        }

        /// <param name="prev">0 current week, 1 last week, 2 etc</param>
        public void RequestRankingRanking(short prev = 0)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutShort("prev", prev);
            parameters.PutBool("total", false);

            SendExtensionRequest(CreateExtensionRequest("ranking.ranking", parameters));
        }

        public void RequestGameStart()
        {
            SFSObject parameters = SFSObject.NewInstance();
            SendExtensionRequest(CreateExtensionRequest("game.start", parameters, GetLastJoinedRoom()));
        }

        public void RequestGameConfirm(bool confirm)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutBool("confirm", confirm);
            SendExtensionRequest(CreateExtensionRequest("game.confirm", parameters, GetLastJoinedRoom()));
        }

        public void RequestGamePartner(long talsavikId)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutLong("id", talsavikId);
            SendExtensionRequest(CreateExtensionRequest("game.partner", parameters, GetLastJoinedRoom()));
        }

        public void RequestGuestRoom(string name, string password)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutUtfString("roomName", name);
            if (!string.IsNullOrEmpty(password))
            {
                parameters.PutUtfString("password", password);
            }
            SendExtensionRequest(CreateExtensionRequest("room.guest", parameters));
        }

        public void RequestRoomMatch(string psMatch)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutUtfString("psMatch", psMatch);
            SendExtensionRequest(CreateExtensionRequest("room.match", parameters));
        }

        public void RequestLobbyAction(string action, int n, int idBen = -1)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutUtfString("d", action);
            parameters.PutInt("u", n);
            if ( idBen > -1)
            {
                parameters.PutInt("idBenefit", idBen);
            }
            // This action first sends a separate "social.invite" action with the same count, then
            // the requested one.
            if ( action.Equals("inviteAllFriendsDirectPrize") )
            {
                RequestLobbyAction("social.invite", n, -1);
            }
            RequestLobbyAction(action, parameters);
        }

        public void RequestLobbyAction(string action, ISFSObject parameters)
        {
            // The action name travels inside the parameters ("d"); only the object is sent.
            SendExtensionRequest(CreateExtensionRequest("lobby.action", parameters));
        }       

        public void RequestGrantFastPromo(string uid)
        {
            SFSObject parameters = new SFSObject();
            parameters.PutUtfString("promo", uid);

            SendExtensionRequest(CreateExtensionRequest("campaign.grantFastPromo", parameters));
        }
        public void RequestDoubleOrNothingStatus()
        {
            SFSObject parameters = SFSObject.NewInstance();

            SendExtensionRequest(CreateExtensionRequest("doubleOrNothing.status", parameters, GetLastJoinedRoom()));
        }

        public void RequestDoubleOrNothingExecute(bool accept,
            int attempts = 1)
        {
            SFSObject parameters = SFSObject.NewInstance();
            parameters.PutBool("play", accept);
            parameters.PutInt("attempts", attempts);

            SendExtensionRequest(CreateExtensionRequest("doubleOrNothing.execute", parameters, GetLastJoinedRoom()));
        }

        public void RequestDeleteCurrency(string reason, long tip, CurrencyType currency)
        {
            SFSObject parameters = SFSObject.NewInstance();

            parameters.PutUtfString("reason", reason);
            parameters.PutLong("amount", tip);
            // The currency enum is sent as its int value.
            parameters.PutInt("currencyType", (int)currency);

            SendExtensionRequest(CreateExtensionRequest("lobby.deleteCurrency", parameters));
        }

        public void SendLobbyReport(string userMessage, string chatText)
        {
            SFSObject parameters = SFSObject.NewInstance();

            parameters.PutUtfString("m", userMessage);
            parameters.PutUtfString("h", chatText);

            SendExtensionRequest(CreateExtensionRequest("lobby.report",parameters));
        }

        public void RequestChangeNickName(string newNick, bool test=false)
        {
            SFSObject parameters = SFSObject.NewInstance();

            parameters.PutUtfString("nickname", newNick);
            parameters.PutBool("test", test);

            SendExtensionRequest(CreateExtensionRequest("lobby.changeNickname", parameters));
        }

        public void RequestTournamentInfo(int idRound)
        {
            SFSObject parameters = SFSObject.NewInstance();

            parameters.PutInt("idRound", idRound);

            SendExtensionRequest(CreateExtensionRequest("tournament.info", parameters));
        }

        public void RequestTournamentInfo()
        {
            SFSObject parameters = SFSObject.NewInstance();

            SendExtensionRequest(CreateExtensionRequest("tournament.info", parameters));
        }

        public void RequestTournamentNext()
        {
            SFSObject parameters = SFSObject.NewInstance();

            SendExtensionRequest(CreateExtensionRequest("tournament.next", parameters));
        }

        public void RequestTournamentJoin()
        {
            SFSObject parameters = SFSObject.NewInstance();

            SendExtensionRequest(CreateExtensionRequest("tournament.join", parameters));
        }

        public void RequestRoomPlayTournament()
        {
            SFSObject parameters = SFSObject.NewInstance();

            SendExtensionRequest(CreateExtensionRequest("room.playTournament", parameters));
        }


        // Static helpers

        public static int GetTournamentNextRound(Tournament tournament)
        {
            int nextRound = -1;
            GameClient gc = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
            // Determine the next round
            if (tournament != null && tournament.Rounds != null && tournament.Rounds.Count > 0)
            {
                // Rounds are compared with the adjusted server clock.
                var now = gc.AdjustedServerTime;
                nextRound = 0; // By default, it's the next one to play!
                // Ends up one past the last round that has already ended. With ends 100, 200 and
                // 300 and now 250, it returns 2. With all ended, it returns Rounds.Count. Without
                // rounds it returns -1.
                for (int i = 0; i < tournament.Rounds.Count; i++)
                {
                    TournamentRound round = tournament.Rounds[i];
                    if (round.End < gc.AdjustedServerTime)
                    {
                        // Update with the next if the round has ended.
                        // If it only ends in a few minutes, it doesn't update and it's the next round
                        nextRound = i+1;
                    }
                }
            }

            return nextRound;
        }
        
        public void PalomasTips() {
            var currency = GetPalomasTipCurrency();
            var price = GetPalomasTipPrice();
            // Pays the tip when the player can afford it; otherwise opens the currency packs for
            // that currency.
            if ( Player.UserVariables.HasEnoughCurrency(currency, price)) {
                RequestDeleteCurrency(DEL_CURRENCY_TIPS, price, currency);
            } else {
               RequestCurrencyPacks(currency);
            }
        }

        public int GetPalomasTipPrice() {
            var dictVal = GameController.GetGlobalDict("game.palomastips");
            if ( dictVal != null) {
                // The global may list several amounts. GetTestANIndex picks one per player, so
                // with [900, 1200] each player consistently gets one of them.
                List<int> list = dictVal.GetList("amount", new List<int>() {900});
                return list[Player.UserVariables.GetTestANIndex(list.Count)];
            }
            // 900 is the fallback when the global dictionary is absent.
            return 900;
        }


        public CurrencyType GetPalomasTipCurrency() {
            var dictVal = GameController.GetGlobalDict("game.palomastips");
            if ( dictVal != null) {
                // Stored as ints and converted to CurrencyType. Coins is the default.
                List<CurrencyType> list = dictVal.GetList("currency", new List<int>() {CurrencyType.Coins.ToInt()}).ToEnumList<CurrencyType>();
                return list[Player.UserVariables.GetTestANIndex(list.Count)];
            }
            return CurrencyType.Coins;
        }

        public long GetDelCurrencyPrice(string reason, long defaultValue) {
            // Keyed by reason: reason "x" reads "game.deletecurrency.x". The amount and currency
            // lists are indexed with the same per-player choice.
            var dictVal = GameController.GetGlobalDict(string.Format("game.deletecurrency.{0}",reason));
            if ( dictVal != null) {
                List<long> list = dictVal.GetList("amount", new List<long>() {defaultValue});
                return list[Player.UserVariables.GetTestANIndex(list.Count)];
            }
            return defaultValue;
        }

        public CurrencyType GetDelCurrencyCurrency(string reason, CurrencyType defaultValue) {
            var dictVal = GameController.GetGlobalDict(string.Format("game.deletecurrency.{0}", reason));
            if ( dictVal != null) {
                List<CurrencyType> list = dictVal.GetList("currency", new List<int>() { defaultValue.ToInt() }).ToEnumList<CurrencyType>();
                return list[Player.UserVariables.GetTestANIndex(list.Count)];
            }
            return defaultValue;
        }


        public Benefit FindBenefit(string description)
        {
            // A missing Player yields null; HasBenefit returns false in the same case.
            return Player == null ? null : Player.FindBenefit(description);
        }

        public Benefit FindBenefit(Benefit.BenefitDesc description) {
            return Player == null ? null : Player.FindBenefit(description);
        }

        public bool HasBenefit(string description)
        {
            return Player != null && Player.HasBenefit(description);
        }

        public bool HasBenefit(Benefit.BenefitDesc description)
        {
            return Player != null && Player.HasBenefit(description);
        }

        /// <summary>
        /// Hook called when the Player reports changed benefits. The default does nothing.
        /// </summary>
        protected virtual void OnPlayerBenefitsUpdated()
        {
            
        }
        
        /// <summary>
        /// Subclasses return their own shouter; the default null only triggers a warning in
        /// StartupSubsystems.
        /// </summary>
        protected virtual IShouter SpawnShouter() {
            return null;
        }

        protected virtual IAnimationManager SpawnAnimationManager() {
            return null;
        }

        protected virtual ISettingsManager SpawnUserSettingsManager() {
            // Unlike the other factories, the default returns the shared default settings manager.
            return DefaultUserSettingsManager.GetInstance();
        }

        /// <summary>
        /// Each subsystem is created by its overridable factory. A null result is logged but not
        /// treated as fatal.
        /// </summary>
        private void StartupSubsystems() {
            // Init shouter
            Shouter = SpawnShouter();
            if (Shouter == null) {
                PSLog.W(CommonLogCategories.Shouter).Invoke(PSLog.Format(CommonLogCategories.Shouter, "Failed to spawn shouter for game. Common shouter logic won't run!"));
            }

            // Init animation manager
            AnimManager = SpawnAnimationManager();
            if (AnimManager == null) {
                Debug.LogWarning(":AnimationManager: Failed to spawn AnimationManager for game. Common animation logic won't run!");
            }

            // Init user settings manager
            UserSettingsManager = SpawnUserSettingsManager();
            if (UserSettingsManager == null) {
                Debug.LogWarning(":UserSettingsManager: Failed to spawn UserSettingsManager for game. User settings might be broken or unusable!");
            }
        }

        public static void SaveUserSettings(Action<bool> onFinished = null) {
            // Saves only, through the singleton's settings manager; onFinished receives the
            // result.
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.UserSettingsManager.SyncSettings(SyncSettingsState.SaveOnly, onFinished);
        }

        public void StartAdminServer()
        {
            // Reuses an existing but closed server by calling Init again instead of creating a new
            // one.
            if (adminServer == null || !adminServer.IsListening)
            {
                if (adminServer == null) {
                    adminServer = new NetAdminServer("AdminServer");
                }
                adminServer.Init();
            }
        }

        public void StopAdminServer()
        {
            // The reference is only cleared when the server was listening.
            if (adminServer != null && adminServer.IsListening)
            {
                adminServer.Close();
                adminServer = null;
            }
        }

        public bool IsAdminServerActive()
        {
            return (adminServer != null && adminServer.IsListening);
        }

        public bool IsRemoteLogActive()
        {
            return (adminServer != null && adminServer.EnableRemoteLog);
        }

        public void EnableRemoteLog(bool enable)
        {
            if (adminServer != null)
            {
                // No-op when no admin server exists, so ToggleRemoteLog then has no effect.
                adminServer.EnableRemoteLog = enable;
            }
        }
        
        public void ToggleRemoteLog()
        {
            EnableRemoteLog(!IsRemoteLogActive());
        }
        
        private void OpenAdminMenu()
        {            
            // Instantiates the menu only for admins and only once. It records in PlayerPrefs that
            // it was open.
            if (adminMenu == null && IsPlayerAdmin())
            {
                adminMenu = Instantiate(Redirector.LoadResource("Prefabs/Admin/OldAdminMenu")) as GameObject;
                PlayerPrefs.SetInt(ADMIN_MENU_PREF, 1);
                enableAdminMenu = true;
            }
        }
        
        private void CloseAdminMenu(bool forceClose=false)
        {
            if (adminMenu != null)
            {
                // A forced close (login/logout) destroys the menu but keeps the saved preference.
                // A normal close stores 0.
                Utils.Destroy(adminMenu, 0f);
                if (!forceClose)
                {
                    PlayerPrefs.SetInt(ADMIN_MENU_PREF, 0);
                }
            }
            // The flag is cleared even when no menu existed.
            enableAdminMenu = false;
        }

        public struct AdminCommandResponse
        {
            public AdminCommandResponseType Type;
            public Hashtable Data;

            public AdminCommandResponse(AdminCommandResponseType type, Hashtable data)
            {
                Type = type;
                Data = data;
            }

            public static AdminCommandResponse FromHash(Hashtable hash)
            {
                try
                {
                    // The type is read as an enum with UnkownResponse as the default. A missing
                    // "data" becomes an empty table.
                    AdminCommandResponseType type = hash.GetEnum<AdminCommandResponseType>("type", AdminCommandResponseType.UnkownResponse);
                    Hashtable data = hash.GetHash("data", new Hashtable());
                    return new AdminCommandResponse(type, data);
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                    // Any exception while reading is logged and gives an unknown response with
                    // null data.
                    return new AdminCommandResponse(AdminCommandResponseType.UnkownResponse, null);
                }
            }

            public Hashtable ToHash()
            {
                try
                {
                    Hashtable hash = new Hashtable();
                    // ToHash stores the enum as an int, the form FromHash reads back.
                    hash.Add("type", Convert.ToInt32(Type));
                    hash.Add("data", Data);
                    return hash;
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                    return new Hashtable();
                }
            }
        }

        public struct AdminCommand
        {
            public AdminCommandType Type;
            public Hashtable Data;
            public NetSocketAdmin Client;
            public int Id;

            /// <summary>
            /// The constructors leave Id at 0; the response sent by FinishCommand carries that Id.
            /// </summary>
            public AdminCommand(AdminCommandType commandType)
            {
                Type = commandType;
                Data = null;
                Client = null;
                Id = 0;
            }

            public AdminCommand(AdminCommandType commandType, Hashtable data)
            {
                Type = commandType;
                Data = data;
                Client = null;
                Id = 0;
            }

            public AdminCommand(AdminCommandType commandType, Hashtable data, NetSocketAdmin client)
            {
                Type = commandType;
                Data = data;
                Client = client;
                Id = 0;
            }

            public static AdminCommand FromHash(Hashtable hash,NetSocketAdmin client = null)
            {
                try
                {
                    // Parsed like AdminCommandResponse.FromHash. A failure gives UnkownCommand
                    // with null data and no client.
                    AdminCommandType type = hash.GetEnum<AdminCommandType>("type", AdminCommandType.UnkownCommand);
                    Hashtable data = hash.GetHash("data", new Hashtable());
                    return new AdminCommand(type, data, client);
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                    return new AdminCommand(AdminCommandType.UnkownCommand, null);
                }
            }

            public Hashtable ToHash()
            {
                try
                {
                    Hashtable hash = new Hashtable();
                    hash.Add("type", Convert.ToInt32(Type));
                    hash.Add("data", Data);
                    return hash;
                } catch (Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                    return new Hashtable();
                }
            }


            /// <summary>
            /// This needs to be executed after a command has been completed and you need to send a response
            /// </summary>
            /// <param name="response"></param>
            /// <param name="data"></param>
            /// <returns></returns>
            public bool FinishCommand(AdminCommandResponseType response, Hashtable data)
            {
                // Sends the response only when a socket client is attached; the completion is
                // logged either way.
                if (Client != null)
                {
                    Client.Send(new NetAdminServer.NetAdminMessage(Id, NetAdminServer.AdminServerMessageType.Command_Response, new AdminCommandResponse(response, data).ToHash()));
                }

                UnityEngine.Debug.Log(String.Format("Admin Command finished: {0} response {1}", Type, response));

                // Returns false after sending and logging.
                return false;
            }

            public bool FinishCommand(AdminCommandResponseType response)
            {
                return FinishCommand(response, null);
            }

        }


        /// <summary>
        /// Int values written by ToHash; -1 marks an unreadable response.
        /// </summary>
        public enum AdminCommandResponseType
        {
            UnkownResponse = -1,
            Success = 0,
            Error = 1,
            NoAdminMenu = 2,
        }

        /// <summary>
        /// Values from GameCommand1 on follow ToggleRemoteLogging, so GameCommand1 is 2 and
        /// GameCommand10 is 11.
        /// </summary>
        public enum AdminCommandType
        {
            UnkownCommand = -1,
            KillConnection = 0,
            ToggleRemoteLogging = 1,
            GameCommand1,
            GameCommand2,
            GameCommand3,
            GameCommand4,
            GameCommand5,
            GameCommand6,
            GameCommand7,
            GameCommand8,
            GameCommand9,
            GameCommand10
        }

        // Admin commands: Deferred execution. That's why it's a proper class
        private List<AdminCommand> deferredAdminCommands = new List<AdminCommand>();

        public void SendAdminCommand(AdminCommand command)
        {
            // Only queues the command; it runs on a later update if the player is an admin.
            lock(deferredAdminCommands)
            {
                deferredAdminCommands.Add(command);
            }
        }

        public delegate void OnAdminCommandDelegate(AdminCommand command);


        /// <summary>
        /// Dictionary with registered admin commands. This allows both game client and this code to perform admin commands that are game specific, 
        /// as well as universal commands 
        /// </summary>
        private Dictionary<AdminCommandType, OnAdminCommandDelegate> adminCommandListeners = new Dictionary<AdminCommandType, OnAdminCommandDelegate>();

        public void RegisterAdminCommand(AdminCommandType command, OnAdminCommandDelegate listener)
        {
            // Removing first means the same delegate registered twice is invoked once.
            UnregisterAdminCommand(command, listener);

            if (!adminCommandListeners.ContainsKey(command))
            {
                adminCommandListeners.Add(command, listener);
            }
            else
            {
                // Delegate += works even when the stored value is null after earlier removals.
                adminCommandListeners[command] += listener;
            }
        }

        public void UnregisterAdminCommand(AdminCommandType command, OnAdminCommandDelegate listener)
        {
            if (adminCommandListeners.ContainsKey(command))
            {
                adminCommandListeners[command] -= listener;
            }
        }

        /// <summary>
        /// Determines if the Admin Menu should be allowed in builds
        /// </summary>
        /// <returns></returns>
        public bool IsAdminMenuEnabled()
        {
            // Both the menu flag and admin rights are required.
            return (EnableAdminMenu && IsPlayerAdmin());
        }

        private void HandleAdminCommands()
        {
            // For non-admin players the queued commands stay in the list until a frame where the
            // player is an admin.
            if (IsPlayerAdmin())
            {
                // Extract current commands in a local variable. Prevents commands from being lost if an exception occur,
                // and prevents new commands from being appended in the middle of the process (they will be processed on the next update loop)
                List<AdminCommand> dca = null;

                lock (deferredAdminCommands)
                {
                    // Copies and clears under the lock. Commands queued during execution wait for
                    // the next update, and one failing command does not re-run the earlier ones.
                    dca = deferredAdminCommands.Count > 0 ? new List<AdminCommand>(deferredAdminCommands) : null;
                    deferredAdminCommands.Clear();

                }

                if (dca != null)
                {

                    foreach (var adminCommand in dca)
                    {
                        {
                            OnAdminCommandDelegate del;
                            if (adminCommandListeners.TryGetValue(adminCommand.Type, out del))
                            {
                                // A type whose listeners were all removed keeps a null entry, so
                                // the delegate is checked before the call.
                                if (del != null)
                                {
                                    del(adminCommand);
                                }
                            }
                        }
                    }
                }
            }
        }


        public void AdminKillConnection(AdminCommand command)
        {
            // Non-admins get NoAdminMenu and the connection is left alone.
            if (!IsPlayerAdmin())
            {
                command.FinishCommand(AdminCommandResponseType.NoAdminMenu);
                return;
            }

            AdminCommandResponseType resp = AdminCommandResponseType.Error;

            if (smartfox != null)
            {
                // Reports Success only when a connection existed or was being made. Otherwise the
                // response stays Error.
                if (smartfox.IsConnected || smartfox.IsConnecting)
                {
                    Debug.Log("DEBUG: Killing Connection");
                    smartfox.KillConnection();
                    resp = AdminCommandResponseType.Success;
                }
            }

            command.FinishCommand(resp);

        }

        public void AdminToggleSFSDebug()
        {
            if (smartfox!=null)
            {
                smartfox.Debug = !smartfox.Debug;
            }
        }

        public void ToggleAdminMenu()
        {
            EnableAdminMenu = !EnableAdminMenu;
        }

        public virtual void OpenPopupCurrencyAdded(CurrencyType type, int amount = 0)
        {
            Scene scene = GameController.GetCurrentScene();

            // Coins, credits and experience each open their own unique popup with the amount;
            // other currency types show nothing.
            switch (type)
            {
                case CurrencyType.Coins:
                    scene.OpenPopupUnique<PopupCoinsAdded>(p =>
                    {
                        p.Init(amount);
                    });
                    break;

                case CurrencyType.Credits:
                    scene.OpenPopupUnique<PopupCreditsAdded>(p =>
                    {
                        p.Init(amount);
                    });
                    break;
                
                case CurrencyType.Exp:
                    scene.OpenPopupUnique<PopupExpAdded>(p =>
                    {
                        p.Init(amount);
                    });
                    break;
            }
        }

        protected override void OnTravelToSceneStarted(string prevScene, string newScene) {
            base.OnTravelToSceneStarted(prevScene, newScene);
            // Each scene change unloads the initial master bundle, passing false.
            if (InitialMasterBundle != null) {
                InitialMasterBundle.Unload(false);
            }
        }

        public virtual void OnInitialBundleDownloaded(AssetBundleManager.MasterBundleConfig masterBundle)
        {
            InitialMasterBundle = masterBundle;
        }

        public static AssetBundleManager.MasterBundleConfig GetMasterBundle(string masterBundle) {
            // The key is "bundle_config.<name>", so BUNDLE_INITIAL_MASTER_BUNDLE_NAME gives
            // "bundle_config.initial". CreateOrNull turns the dictionary into a config or null.
            var hash = GameClient.GetBundleGameDict(string.Format("{0}.{1}", BUNDLE_CONFIG_PROP, masterBundle));
            return AssetBundleManager.MasterBundleConfig.CreateOrNull(hash);
        }

        public static Hashtable GetLocalGamePropDict() {
            // Returns null, so the bundle lookups below get no local dictionary.
            return null;
        }

	    public static Hashtable GetBundleGameDict(string path, Hashtable defaultValue = null) {
	        // The bundle lookups query GameController's globals under the BUDNLE_PROPERTIES
	        // source, with the given default when the path is missing.
	        return GameController.GetGlobalDict(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
	    }

        public static ArrayList GetBundleGameArray(string path, ArrayList defaultValue = null) {
	        return GameController.GetGlobalArray(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
	    }
        public static String GetBundleGameString(string path, String defaultValue = "") {
            return GameController.GetGlobalString(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
        }

        public static int GetBundleGameInt(string path, int defaultValue = 0) {
            return GameController.GetGlobalInt(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
        }

        public static float GetBundleGameFloat(string path, float defaultValue = 0f) {
            return GameController.GetGlobalFloat(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
        }

        public static bool GetBundleGameFlag(string path, bool defaultValue = false) {
            return GameController.GetGlobalFlag(path, defaultValue, BUDNLE_PROPERTIES, GetLocalGamePropDict());
        }
    }    
}
