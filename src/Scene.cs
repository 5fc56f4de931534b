/*
 * Base behaviour for every game scene. On wake it registers itself as the current scene with
 * GameController, reads the GameCamera, spawns the corner menu button and loading screen, settles
 * the game modes and hooks up the chat widget. After travel, a job queue runs the completion tasks
 * (bundle loading by default), reports success or failure, and only then does the scene become
 * ready and start its music. Server events and extension responses are subscribed in
 * RegisterServerCommands and turned into popups, toasts or updates on the game client. OnUpdate
 * carries out the work that was flagged for the next tick, ticks the active nodes and polls
 * Escape. Errors, the campaign list and the gift count are static, so every scene shares them.
 */
using FyberPlugin;
using TaldaRio;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using TaldaRio.Jobs;
using TaldaRio.Model;
using TaldaRio.Model.Friend;
using TaldaRio.Tournaments;
using static TaldaRio.UI.UITypes;
using PriroVio;
using Sfs2X.Core;
using BaseEvent = Sfs2X.Core.BaseEvent;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TaldaRio
{
	/// <summary>
	/// Abstract base that each concrete scene derives from. Subclasses must supply GetSceneType and
	/// can override the virtual hooks for game modes, chat, music, travel tasks and server
	/// responses.
	/// </summary>
	public abstract class Scene : WidgetContainer
	{
		/// <summary>
		/// Bit values used as flags. Entry is 0x09, which shares the 0x01 bit with Login and adds
		/// 0x08. Test sets the sign bit, so its int value is negative.
		/// </summary>
		[System.Flags]
		public enum SceneType
		{
			Login = 0x01,
			Lobby = 0x02,
			Game = 0x04,
			Entry = 0x09,
			Test = unchecked((int)0x80000000)
		}

		/// <summary>
		/// Each subscriber returns its own unread count, and UpdateNotificationsWorker adds up what
		/// every subscriber returns.
		/// </summary>
		public delegate int OnGatherUnreadCountDelegate();

		/// <summary>
		/// Receives the new total only when it differs from the previous NotificationsCount.
		/// </summary>
		public delegate void OnNoticicationsUpdatedDelegate(int newNotifications);

		[Header("Scene Config")]
		[Tooltip("The scene name is used to identify a scene itself, if left empty it will be just the plain type of the scene")]
		public string SceneName;

		public int TopMenuBaseSortingLayer;

		[HideInInspector]
		public List<UserVariables> PlayerList = new List<UserVariables>();
		[HideInInspector]
		public List<TaldaRio.Node> ActiveNodes = new List<TaldaRio.Node>();

		public GameObject LoadingScreenTemplate;
		public int CornerMenuBaseSortlingLayer = 200;
		public int ChatBaseSortlingLayer = 300;

		public string SpecialPackUId = "PACK-ITEMPACK-GENERIC-LABEL";

		public bool IsLoadingPopupOpen;

		protected bool updatePlayersOnNextTick;

		public abstract Scene.SceneType GetSceneType();

		/// <summary>
		/// Falls back to the type name when SceneName is empty, and is lower-cased either way. For
		/// example, an empty name on a Lobby scene gives "lobby", and "MainMenu" gives "mainmenu".
		/// </summary>
		public virtual string GetSceneName()
	    {
	        return string.IsNullOrEmpty(SceneName) ? GetSceneType().ToString().ToLowerInvariant(): SceneName.ToLowerInvariant();
	    }

	    /// <summary>
	    /// Passes this scene's own type and the asked-for value to the IsEnumFlagPresent extension.
	    /// The IsLogin, IsLobby, IsGame and IsEntry properties below each call this with one
	    /// SceneType value.
	    /// </summary>
	    public bool IsScene(Scene.SceneType scene)
		{
	        return GetSceneType().IsEnumFlagPresent(scene);
		}

        public bool IsLogin
        {
            get
            {
                return IsScene(Scene.SceneType.Login);
            }
        }

        public bool IsLobby
        {
            get
            {
                return IsScene(Scene.SceneType.Lobby);
            }
        }

        public bool IsGame
        {
            get
            {
                return IsScene(Scene.SceneType.Game);
            }
        }

        public bool IsEntry
        {
            get
            {
                return IsScene(Scene.SceneType.Entry);
            }
        }

		/// <summary>
		/// Runs once for this scene, because OnAwake registers it with AddListenerOnce. It unloads
		/// each bundle recorded by OnLoadRequiredAssetBundles and empties the record even when no
		/// AssetBundleManager instance exists, so the next load starts from an empty list.
		/// </summary>
		public virtual void NotifyTravelStart(TaldaRio.Events.AppLifeCycleTravelStartedEvent e)
		{
			AssetBundleManager assetBundleManager = PersistentSingleton<AssetBundleManager, ReuseGameObject>.Instance;
			if (assetBundleManager)
			{
				foreach (TaldaRio.AssetBundleManager.BundleConfig bundle in loadedBundles)
				{
					assetBundleManager.UnLoadAssetBundle(bundle, false);
				}
			}
			loadedBundles.Clear();
		}

		/// <summary>
		/// Input handlers registered for this scene. RegisterInputProcessor keeps out null and
		/// duplicates, and PreTravelToScene empties the list.
		/// </summary>
		private System.Collections.Generic.List<TaldaRio.UI.UITypes.IInputHandler> globalInputProcessors = new System.Collections.Generic.List<TaldaRio.UI.UITypes.IInputHandler>();

		/// <summary>
		/// Bundles loaded for this scene by OnLoadRequiredAssetBundles; NotifyTravelStart unloads
		/// them when travel begins.
		/// </summary>
		private System.Collections.Generic.List<TaldaRio.AssetBundleManager.BundleConfig> loadedBundles = new System.Collections.Generic.List<TaldaRio.AssetBundleManager.BundleConfig>();

		public UnityEngine.Camera CurrentCamera
		{
			get;
			private set;
		}

		public tk2dCamera MainCamera
		{
			get;
			private set;
		}

		/// <summary>
		/// Filled by CacheSceneAnchors when a camera shake starts. sceneAnchorOffsets holds each
		/// anchor's original pixel offset at the same index, so the two lists must stay the same
		/// length.
		/// </summary>
		protected System.Collections.Generic.List<tk2dCameraAnchor> sceneAnchors
		{
			get;
			private set;
		}

		protected System.Collections.Generic.List<Vector2> sceneAnchorOffsets
		{
			get;
			private set;
		}

		public ScreenAspectRatio AspectRatio
		{
			get;
			private set;
		}

		public MenuMetroButton MenuMetroButton
		{
			get;
			private set;
		}

		/// <summary>
		/// Order matters here. The scene registers itself with GameController before the rest can
		/// look it up, the camera must be found before initialCameraPos and AspectRatio are read
		/// from it, and InitGameModes and CacheChatWidget run once the child widgets exist. Both
		/// camera components come from the object named GameCamera, so a scene needs one.
		/// </summary>
		protected override void OnAwake()
		{
			base.OnAwake();
			// Lobby scenes clear the client's cached id lookups each time they wake.
			if (IsLobby)
			{
				gameClient.ClearTalsavikIdCache();
			}
			GameController.SetCurrentScene(GetComponent<Scene>());
			GlobalEventManager.AddListenerOnce<AppLifeCycleTravelStartedEvent>(NotifyTravelStart);
			CurrentCamera = UnityEngine.GameObject.Find("GameCamera").GetComponent<UnityEngine.Camera>();
			MainCamera = UnityEngine.GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
			initialCameraPos = MainCamera.transform.position;
			AspectRatio = ScreenUtils.GetAspectRatio(MainCamera.GetComponent<UnityEngine.Camera>().aspect);
			tk2dTextMesh textMesh = GetChildLabel("BuildVersionLabel");
			textMesh.Map(delegate(tk2dTextMesh label)
			{
				label.text = ProjectSettings.GetGameVersionLabel();
			});
			PSLog.L(CommonLogCategories.Scene, true)(PSLog.Format(CommonLogCategories.Scene, "Base Scene OnAwake; AspectRatio: {0}, TK2DPlatform: {1}", () => new object[]
			{
				AspectRatio,
				ScreenUtils.CurrentScreenTk2dPlatform()
			}));
			// Starting at -1 means the first gathered count, even 0, differs from it, so
			// OnNoticicationsUpdated fires once after the scene starts.
			NotificationsCount = -1;
			if (HasMenuMetroButton())
			{
				// The corner menu button comes from a resource prefab. It is parented under the
				// LowerLeft anchor with that anchor's scale and placed at its origin. Its sorting
				// orders are raised by CornerMenuBaseSortlingLayer (200 by default) so it draws
				// above the scene.
				UnityEngine.GameObject menuMetroButtonObj = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(Redirector.LoadResource("Prefabs/Widgets/MenuMetroButton"));
				tk2dCameraAnchor lowerLeftAnchor = this.GetChildWidget<tk2dCameraAnchor>("Anchor (LowerLeft)");
				if (menuMetroButtonObj != null && lowerLeftAnchor != null)
				{
					menuMetroButtonObj.transform.parent = lowerLeftAnchor.transform;
					menuMetroButtonObj.transform.localScale = lowerLeftAnchor.transform.localScale;
					menuMetroButtonObj.transform.localPosition = Vector3.zero;
					menuMetroButtonObj.IncSortingOrderRecursively(CornerMenuBaseSortlingLayer);
					MenuMetroButton = menuMetroButtonObj.GetComponent<MenuMetroButton>();
					MenuMetroButton.UpdateMinSortingOrder();
				}
			}
			// The loading screen instance is kept only if it carries a LoadingSreenManager.
			// Otherwise it is destroyed and LoadingSreen stays null.
			if(LoadingScreenTemplate)
			{
				GameObject loadingScreenObj = GameObject.Instantiate(LoadingScreenTemplate);
				LoadingSreen = loadingScreenObj.GetComponent<TaldaRio.LoadingSreenManager>();
				if(LoadingSreen == null)
				{
					Utils.Destroy(loadingScreenObj, 0f);
				}
			}
			// PostStart runs when the base raises OnPostStart, and it requests the first
			// notification count.
			OnPostStart += this.PostStart;
			InitGameModes();
			CacheChatWidget();
            CampaignManager.GetInstance();
		}

        public TaldaRio.LoadingSreenManager LoadingSreen
        {
            get;
            private set;
        }

		[System.NonSerialized]
		[HideInInspector]
		public PopupCreateGame.GameMode[] FinalGameModes;

        /// <summary>
        /// Subclasses supply their own modes. The base list is empty, which sends InitGameModes to
        /// its fallback when the client also returns nothing.
        /// </summary>
        protected virtual PopupCreateGame.GameMode[] DefaultGameModes()
		{
			return new PopupCreateGame.GameMode[0];
		}

		/// <summary>
		/// Passes the scene's defaults through the client. If the result is empty, a single default
		/// mode allowing 2 or 4 players is used, so FinalGameModes is not left empty.
		/// </summary>
		protected void InitGameModes()
		{
			FinalGameModes = gameClient.InitGameModes(this.DefaultGameModes());
			if (FinalGameModes.Length == 0)
			{
				this.FinalGameModes = new PopupCreateGame.GameMode[]
				{
					new PopupCreateGame.GameMode
					{
						AllowedNumPlayers = new int[]
						{
							2,
							4
						}
					}
				};
			}
		}
		
		public System.Collections.Generic.List<TaldaRio.UI.UITypes.IInputHandler> GetInputProcessors()
		{
			return globalInputProcessors;
		}

		/// <summary>
		/// Null and already registered handlers are ignored, so each handler appears in the list at
		/// most once.
		/// </summary>
		public void RegisterInputProcessor(TaldaRio.UI.UITypes.IInputHandler inputProcessor)
		{
			if (inputProcessor != null && !globalInputProcessors.Contains(inputProcessor))
			{
				globalInputProcessors.Add(inputProcessor);
			}
		}

		/// <summary>
		/// Returns false for null and for a handler that was never registered.
		/// </summary>
		public bool UnregisterInputProcessor(TaldaRio.UI.UITypes.IInputHandler inputProcessor)
		{
			return inputProcessor != null && globalInputProcessors.Remove(inputProcessor);
		}

		/// <summary>
		/// Does nothing until IsSceneReady is set by TravelTransitionFinished. When no theme
		/// overrides the music and a shouter exists, AudioManager's background track is stopped and
		/// the shouter plays the track chosen by scene type. In every other case (a theme override,
		/// or no shouter) the track is resolved from the theme, the active scene's settings entry
		/// or the project music defaults, and AudioManager plays it.
		/// </summary>
		protected virtual void CheckForBackgroundMusic()
		{
			if (IsSceneReady)
			{
				if (!ThemeManager.ShouldThemeOverrideBackgroundMusic() && CurrentShouter != null)
				{
					if (AudioManager.Instance.IsBackgroundPlaying())
					{
					   AudioManager.Instance.StopBackgroundMusic();
					}
					this.CurrentShouter.EnableMusic(true);
					// Game scenes shout the game track, Entry scenes the login track, and any
					// other scene the lobby track.
					this.CurrentShouter.ShoutMusic((!this.IsGame) ? ((!this.IsEntry) ? CommonShouterKeys.MusicLobby : CommonShouterKeys.MusicLogin) : CommonShouterKeys.MusicGame, -1f);
				}
				else
				{
				    TaldaRio.ProjectSettings.SceneItemSettingsEntry sceneSettings;
				    UnityEngine.SceneManagement.Scene scene = SceneManager.GetActiveScene();
				    sceneSettings = TaldaRio.ProjectSettings.GetSceneSettings(scene.name);
					string backgroundMusic;
					float backgroundVolume;
					// With a theme override, the theme's track plays, after shouter music is
					// stopped if it is running. The volume comes from the active scene's settings
					// entry when one exists, else from the project music defaults.
					if (ThemeManager.ShouldThemeOverrideBackgroundMusic())
					{
						if(CurrentShouter != null && CurrentShouter.IsMusicPlaying())
						{
						    AudioManager.Instance.StopBackgroundMusic();
						}
						backgroundVolume = (sceneSettings != null) ? sceneSettings.DefaultBackgroundVolume : BaseSettings<TaldaRio.ProjectSettings>.GetInstance().MusicSettings.DefaultBackgroundVolume;
						backgroundMusic = ThemeManager.Instance.CurrentBackgroundMusic;
					}
					else
					{
						// Without an override this branch is reached only when there is no
						// shouter. A scene entry with its own track wins; otherwise the project's
						// default path is used, the game path for game scenes and the general path
						// for all others.
						if (sceneSettings != null && !string.IsNullOrEmpty(sceneSettings.BackgroundMusic))
						{
							backgroundVolume = sceneSettings.DefaultBackgroundVolume;
							backgroundMusic = sceneSettings.BackgroundMusic;
						}
						else
						{
							var musicSettings = BaseSettings<TaldaRio.ProjectSettings>.GetInstance().MusicSettings;
							backgroundVolume = musicSettings.DefaultBackgroundVolume;
							backgroundMusic = (!this.IsGame) ? musicSettings.BackgroundMusicPath : musicSettings.GameBackgroundMusicPath;
						}
					}
				    AudioManager.Instance.PlayBackgroundMusic(backgroundMusic, backgroundVolume);
				}
			}
		}

		protected virtual string GetChatWidgetName()
		{
			return null;
		}

		/// <summary>
		/// Looks up the child widget named by GetChatWidgetName. A null or empty name, or no such
		/// child, leaves ChatWidget null and logs a warning. Only a found widget gets the locale
		/// filter, which OnDie removes again.
		/// </summary>
		private void CacheChatWidget()
		{
			string chatWidgetInChildren = GetChatWidgetName();
			ChatWidget = string.IsNullOrEmpty(chatWidgetInChildren) ? null : this.GetChildWidget<WidgetChat>(chatWidgetInChildren);
			if (ChatWidget == null)
			{
				PSLog.W(CommonLogCategories.Scene, true)(PSLog.Format(CommonLogCategories.Scene, "Current scene does not have a chat spawned, chat wont be supported", new object[0]));
				return;
			}
			ChatWidget.OnCheckValidMessage += OnCheckValidMessage;
		}

		/// <summary>
		/// Accepts a message whose lower-cased locale starts with chatLocale, or equals it ignoring
		/// case. For example, "es_AR" becomes "es_ar", which starts with "es" and passes; "fr_FR"
		/// against "es" fails both tests.
		/// </summary>
		protected virtual bool OnCheckValidMessage(WidgetChat.LoggedChatMessage msg, string chatLocale)
		{
			bool result = msg.Locale.ToLower().StartsWith(chatLocale) || msg.Locale.EqualsIgnoreCase(chatLocale);
			return result;
		}

		public WidgetChat ChatWidget
		{
			get;
			protected set;
		}

		/// <summary>
		/// Resets the shared stack of open containers to this scene alone, so the back button
		/// starts from here. It then listens once for an ad to finish; a successful ad opens the
		/// no-ads popup on whichever scene is current at that moment.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart();
			Node.openWidgetContainers.Clear();
			Node.openWidgetContainers.Add(this);
			GlobalEventManager.AddListenerOnce<AdFinishedEvent>(delegate (AdFinishedEvent adFinishedEvent)
			{
				if (adFinishedEvent.Success)
				{
					PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OpenPopupUnique<PopupNoAds>(null, null, null);
				}
			});
		}

		public event Scene.OnGatherUnreadCountDelegate OnGatherUnreadCount;

		public event Scene.OnNoticicationsUpdatedDelegate OnNoticicationsUpdated;

		public int NotificationsCount
		{
			get;
			private set;
		}

		public bool IsPaused
		{
			get;
			private set;
		}

		/// <summary>
		/// Blocked while the counter is above zero. Nested BlockInputMutex calls each need a
		/// matching unblock.
		/// </summary>
		public bool IsInputBlocked
		{
			get
			{
				return blockedInputMutex > 0;
			}
		}

		public bool IsSceneReady
		{
			get;
			protected set;
		}

		/// <summary>
		/// The base set is the "CommonAudio" collection from the client's master bundle. A missing
		/// or empty collection gives an empty list, which makes OnLoadRequiredAssetBundles skip the
		/// download.
		/// </summary>
		protected virtual System.Collections.Generic.List<TaldaRio.AssetBundleManager.BundleConfig> GetRequiredBundles()
		{
			System.Collections.Generic.List<TaldaRio.AssetBundleManager.BundleConfig> result = new System.Collections.Generic.List<TaldaRio.AssetBundleManager.BundleConfig>();
			System.Collections.Generic.List<TaldaRio.AssetBundleManager.BundleConfig> bundlesFromCollection = PersistentSingleton<TaldaRio.GameClient, ShowInHierarchyNoSpawn>.Instance.InitialMasterBundle.GetBundlesFromCollection("CommonAudio");
			if (bundlesFromCollection != null && bundlesFromCollection.Count > 0)
			{
				result.AddRange(bundlesFromCollection);
			}
			return result;
		}

		/// <summary>
		/// Skips everything when the client has no master bundle, which also keeps
		/// GetRequiredBundles from reading it. The coroutine waits for the download. On success,
		/// the bundles' audio banks are registered with the client's shouter when there is one, and
		/// the bundles replace whatever loadedBundles held. On failure, StopTravelCompleteTasks
		/// switches the remaining queue to the failure path.
		/// </summary>
		protected virtual IEnumerator OnLoadRequiredAssetBundles()
		{
			if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.InitialMasterBundle != null)
			{
				List<AssetBundleManager.BundleConfig> requiredBundles = new List<AssetBundleManager.BundleConfig>();
				requiredBundles = GetRequiredBundles();

				if (requiredBundles != null && requiredBundles.Count > 0)
				{

					PSLog.L(CommonLogCategories.AssetBundles, true)(PSLog.Format(CommonLogCategories.AssetBundles, "Loading required scene bundles", new object[0]));
					yield return StartCoroutine(PersistentSingleton<AssetBundleManager, ReuseGameObject>.Instance.DownloadAssetBundles(requiredBundles, delegate(bool success)
					{
						if (success)
						{
							List<CommonShouterBankFromBundle> shouterBanks = ShouterBankFromBundle<CommonShouterBankFromBundle>.CreateBanksFromBundleList(requiredBundles);
							if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter != null)
							{
								foreach (CommonShouterBankFromBundle bank in shouterBanks)
								{
									PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.RegisterBank(bank);
								}
							}
							loadedBundles.Clear();
							loadedBundles.AddRange(requiredBundles);
							PSLog.L(CommonLogCategories.AssetBundles, true)(PSLog.Format(CommonLogCategories.AssetBundles, "Required scene bundles loaded", new object[0]));
						}
						else
						{
						    StopTravelCompleteTasks();
						}
					}, null));
				}
			}
		}

		/// <summary>
		/// Called with true after all tasks succeed, or with false from StopTravelCompleteTasks.
		/// Failure logs the active scene name and shows an error dialog whose callback reloads that
		/// same scene.
		/// </summary>
		protected virtual void OnTravelCompleteTasksFinished(bool success)
		{
			if (!success)
			{
				PSLog.E(CommonLogCategories.AssetBundles, true)(PSLog.Format(CommonLogCategories.AssetBundles, "Failed to download required bundles for scene: {0}", () => new object[]
				{
					SceneManager.GetActiveScene().name
				}));
				ShowErrorDialog(delegate
				{
					ReloadScene();
				}, "PopupError.GenericTitle", "PopupGeneric.FailedToLoadRequiredContent", true, null);
			}
		}

		protected virtual void PlayWelcome(bool initialLogin)
		{
		}

		/// <summary>
		/// Setting IsSceneReady first is needed because CheckForBackgroundMusic does nothing until
		/// it is true. The welcome hook learns whether this is the initial connection.
		/// </summary>
		public virtual void TravelTransitionFinished()
		{
			IsSceneReady = true;
			PlayWelcome(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().IsInitialConnection());
			CheckForBackgroundMusic();
		}

		public void RefreshBackgroundMusic()
		{
			CheckForBackgroundMusic();
		}

		/// <summary>
		/// Each enumerator runs in turn in the job queue, and overrides can add tasks. A null or
		/// empty list makes StartTravelCompleteTasks call onFinished at once.
		/// </summary>
		protected virtual System.Collections.Generic.List<System.Collections.IEnumerator> GetTravelCompleteTasks()
		{
			System.Collections.Generic.List<System.Collections.IEnumerator> result = new System.Collections.Generic.List<System.Collections.IEnumerator>();
			result.Add(OnLoadRequiredAssetBundles());
			return result;
		}

		private TaldaRio.Jobs.CoroutineJobQueue InitialJobQueue;

		/// <summary>
		/// Takes the last entry of the queue's Jobs, stops the queue, and rebuilds it as a failure
		/// report followed by that entry. For a queue built by StartTravelCompleteTasks, the last
		/// job is the step that drops the queue and calls onFinished, so travel still finishes
		/// after reporting false. With no queue or no jobs, nothing is restarted.
		/// </summary>
		protected void StopTravelCompleteTasks()
		{
			if (InitialJobQueue != null)
			{
				System.Collections.IEnumerator jobCB = null;
				IEnumerator[] jobs = InitialJobQueue.Jobs;
				if (jobs.Length > 0)
				{
					jobCB = jobs[jobs.Length - 1];
				}
				InitialJobQueue.Stop();
				if (jobCB != null)
				{
					InitialJobQueue.EnqueueJob(CoroutineExt.Do(delegate
					{
						OnTravelCompleteTasksFinished(false);
					}));
					InitialJobQueue.EnqueueJob(jobCB);
					InitialJobQueue.Start();
				}
			}
		}

		/// <summary>
		/// Builds one queue: the scene's tasks, a step reporting success, then a last step that
		/// stops and drops the queue and calls onFinished. Stopping before enqueuing keeps anything
		/// from running before Start. For example, with the default single task the order is: load
		/// bundles, OnTravelCompleteTasksFinished(true), then cleanup and onFinished.
		/// </summary>
		public virtual void StartTravelCompleteTasks(System.Action onFinished)
		{
			List<IEnumerator> travelCompleteTasks = this.GetTravelCompleteTasks();
			if (travelCompleteTasks != null && travelCompleteTasks.Count > 0)
			{
				InitialJobQueue = new CoroutineJobQueue(this);
				InitialJobQueue.Stop();
				InitialJobQueue.EnqueueJobs(travelCompleteTasks);
				InitialJobQueue.EnqueueJob(CoroutineExt.Do(delegate
				{
					OnTravelCompleteTasksFinished(true);
				}));
				InitialJobQueue.EnqueueJob(CoroutineExt.Do(delegate
				{
					InitialJobQueue.Stop();
					InitialJobQueue = null;
					onFinished.Invoke();
				}));
				InitialJobQueue.Start();
			}
			else
			{
				onFinished.Invoke();
			}
		}

		public override int GetUpdateOrder()
		{
			return 2147482647;
		}

		public virtual void OnConnectionJobChanged()
		{

		}
		
		protected virtual bool HasMenuMetroButton()
		{
			return true;
		}

		/// <summary>
		/// Hooked to OnPostStart in OnAwake. It only flags a notification update, which runs on the
		/// next OnUpdate.
		/// </summary>
		protected virtual void PostStart(Node scene)
		{
			UpdateNotifications();
		}

		/// <summary>
		/// Set by UpdateNotifications, so several requests in one frame lead to a single gathering
		/// in the next OnUpdate.
		/// </summary>
		private bool UpdateNotificationsOnNextTick;

		/// <summary>
		/// Set by PreTravelToScene; OnUpdate then calls ClearServerListeners.
		/// </summary>
		private bool ClearListenersOnNextTick;

		/// <summary>
		/// Null entries are removed from ActiveNodes before the loop, so UpdateActions is never
		/// called on one. Nodes get unscaled delta time and keep running when Time.timeScale is
		/// zero. The Escape check runs every frame after this.
		/// </summary>
		protected override void OnUpdate()
		{
			base.OnUpdate();
			if (UpdateNotificationsOnNextTick)
			{
				UpdateNotificationsWorker();
			}
			if (ClearListenersOnNextTick)
			{
				ClearServerListeners();
			}
			if (ActiveNodes != null && ActiveNodes.Count > 0)
			{
				float deltaTime = UnityEngine.Time.unscaledDeltaTime;
				this.ActiveNodes.RemoveAll((TaldaRio.Node node) => node == null);
				for (int i = 0; i < this.ActiveNodes.Count; i++)
				{
					this.ActiveNodes[i].UpdateActions(deltaTime);
				}
			}
			CheckForBackButton();
		}

		/// <summary>
		/// On Escape, walks the open containers from the most recent down and stops at the first
		/// that handles the press. The index is checked again inside the loop because a handler may
		/// close containers and shrink the list while it is being walked.
		/// </summary>
		private void CheckForBackButton()
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				for(int i = TaldaRio.Node.openWidgetContainers.Count - 1; i >= 0; i--)
				{
					if(i >= 0 && i < TaldaRio.Node.openWidgetContainers.Count && TaldaRio.Node.openWidgetContainers[i].OnBackButtonPressed())
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// When nothing in the base handles back, an unrolled chat is collapsed and the press
		/// counts as handled.
		/// </summary>
		public override bool OnBackButtonPressed()
		{
			bool baseResult = base.OnBackButtonPressed();
			if(!baseResult)
			{
				if(ChatWidget != null && ChatWidget.IsChatUnrolled)
				{
					ChatWidget.RequestToggleFullChat();
					baseResult = true;
				}
			}
			return baseResult;
		}

		public void UpdateNotifications()
		{
			UpdateNotificationsOnNextTick = true;
		}

		/// <summary>
		/// Clears the flag first, then sums every subscriber's count. For example, returns of 2 and
		/// 3 give 5. If NotificationsCount was already 5 no event fires; otherwise it becomes 5 and
		/// OnNoticicationsUpdated receives 5.
		/// </summary>
		private void UpdateNotificationsWorker()
		{
			UpdateNotificationsOnNextTick = false;
			int totalUnread = 0;
			if (this.OnGatherUnreadCount != null)
			{
				Delegate[] invocationList = this.OnGatherUnreadCount.GetInvocationList();
				for (int i = 0; i < invocationList.Length; i++)
				{
					Scene.OnGatherUnreadCountDelegate onGatherUnreadCountDelegate = invocationList[i] as Scene.OnGatherUnreadCountDelegate;
					if (onGatherUnreadCountDelegate != null)
					{
						totalUnread += onGatherUnreadCountDelegate();
					}
				}
			}
			if (totalUnread != this.NotificationsCount)
			{
				this.NotificationsCount = totalUnread;
				if (this.OnNoticicationsUpdated != null)
				{
					this.OnNoticicationsUpdated(this.NotificationsCount);
				}
			}
		}

		/// <summary>
		/// Ignores a node that is already listed, so each node is ticked once per frame.
		/// </summary>
		public void AddNode(TaldaRio.Node node)
		{
			if (ActiveNodes != null && !ActiveNodes.Contains(node))
			{
				ActiveNodes.Add(node);
			}
		}

		public bool RemoveNode(TaldaRio.Node node)
		{
			return ActiveNodes != null && ActiveNodes.Remove(node);
		}

		/// <summary>
		/// Stops the travel job queue so no task or callback runs on a dead scene, unhooks the chat
		/// filter added in CacheChatWidget, and puts the camera and anchors back to their resting
		/// positions.
		/// </summary>
		protected override void OnDie()
		{
		    base.OnDie();
			ActiveNodes.Clear();
			if (InitialJobQueue != null)
			{
				InitialJobQueue.Stop();
			}
			if (ChatWidget != null)
			{
				ChatWidget.OnCheckValidMessage -= OnCheckValidMessage;
			}
			StopCameraShake();
		}

		protected virtual void OnApplicationPause(bool pauseStatus)
		{
			IsPaused = pauseStatus;
		}

		/// <summary>
		/// Extension subscriptions hand their handler the response object, while event
		/// subscriptions hand over the whole ServerCommand, whose SmartFox event parameters each
		/// handler unpacks. Friend online and offline events share OnFriendUpdate and are told
		/// apart by the bool.
		/// </summary>
		protected override void RegisterServerCommands()
		{
			base.RegisterServerCommands();
			PSLog.L(CommonLogCategories.Scene, true)(PSLog.Format(CommonLogCategories.Scene, "RegisterServerCommands Scene", new object[0]));
			SubscribeToServerEvent(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
			SubscribeToServerEvent(SFSEvent.ROOM_JOIN, OnReceivedRoomJoin);
			SubscribeToServerEvent(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
			SubscribeToServerEvent("UserVariablesInitialized", OnUserVariablesInitialized);
			SubscribeToServerEvent("lobby.listfriends", OnReceivedListFriends);
			SubscribeToServerEvent("friend.online", delegate (ServerCommand command)
			{
				OnFriendUpdate(command, true);
			});
			SubscribeToServerEvent("friend.offline", delegate (ServerCommand command)
			{
				OnFriendUpdate(command, false);
			});
			SubscribeToServerEvent("lobby.levelUp", OnReceivedLevelUp);
			SubscribeToServerExtension("lobby.payment", OnReceivedPayment);
			SubscribeToServerEvent("lobby.userVariables", OnReceivedLobbyUserVariables);
			SubscribeToServerEvent("playerStatus", OnReceivedPlayerStatus);
			SubscribeToServerEvent("currency.packs", OnReceivedCurrencyPacks);
			SubscribeToServerEvent("campaign.list", OnReceivedCampaignList);
			SubscribeToServerEvent("lobby.og", OnReceivedLobbyOG);
			SubscribeToServerEvent("lobby.achievement", OnReceivedAchievement);
			SubscribeToServerEvent("lobby.achievedAchievements", OnReceivedAchievedAchievements);
			SubscribeToServerEvent("error", OnReceivedError);
			SubscribeToServerEvent("store.gifts", OnReceivedGifts);
			SubscribeToServerEvent(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
			SubscribeToServerEvent(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
			SubscribeToServerEvent("lobby.profile", OnReceivedProfile);
			SubscribeToServerExtension("store.itemsByEquipmentType", OnReceivedItemsByEquipmentType);
			SubscribeToServerExtension("store.openInventory", OnReceivedOpenInventory);
			SubscribeToServerExtension("store.inventory", OnReceivedInventory);
			SubscribeToServerEvent("lobby.listUsers", OnReceivedLobbyUsers);
			SubscribeToServerExtension("lobby.listRanges", OnReceivedListRanges);
			SubscribeToServerEvent("lobby.deleteCurrency", OnReceivedDeleteCurrencyEvent);
			SubscribeToServerEvent("ranking.rankingstatus", OnReceivedRankingStatus);
		}
		
		/// <summary>
		/// Passes on only a payload marked valid that has a non-empty reason; a missing amount
		/// becomes 0.
		/// </summary>
		private void OnReceivedDeleteCurrencyEvent(ServerCommand command)
		{
			SFSObject infoObj = (SFSObject)command.SmartFoxEvent.Params["params"];
			if (infoObj != null && infoObj.GetBool("valid", false))
			{
				string reason = infoObj.GetString("reason", string.Empty);
				if (!string.IsNullOrEmpty(reason) && infoObj.GetBool("valid", false))
				{
					OnReceivedDeleteCurrency(reason, infoObj.GetLong("amount", 0L));
				}
			}
		}

		public delegate bool OnReceivedDeleteCurrencyDelegate(string reason, long amount);

		public event OnReceivedDeleteCurrencyDelegate OnReceivedDeleteCurrencyCallback;

		/// <summary>
		/// Asks subscribers in order and stops at the first one that returns true, which becomes
		/// the result. No subscribers, or none claiming the event, gives false.
		/// </summary>
		protected virtual bool OnReceivedDeleteCurrency(string reason, long amount)
		{
			if (this.OnReceivedDeleteCurrencyCallback != null)
			{
				Delegate[] invocationList = this.OnReceivedDeleteCurrencyCallback.GetInvocationList();
				for (int i = 0; i < invocationList.Length; i++)
				{
					Scene.OnReceivedDeleteCurrencyDelegate onReceivedDeleteCurrencyDelegate = invocationList[i] as Scene.OnReceivedDeleteCurrencyDelegate;
					if (onReceivedDeleteCurrencyDelegate != null && onReceivedDeleteCurrencyDelegate(reason, amount))
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Missing loyalty or status arrays are replaced by empty arrays before the lists are
		/// built.
		/// </summary>
		protected virtual void OnReceivedListRanges(ISFSObject obj)
		{
			gameClient.Player.UpdateRanges(SFSObjectWrapper<RangeInfo>.CreateFromArray(obj.GetArray("loyalty", new SFSArray())), SFSObjectWrapper<RangeInfo>.CreateFromArray(obj.GetArray("status", new SFSArray())));
		}

		protected virtual void OnReceivedInventory(ISFSObject obj)
		{
			// Replaces the client's inventory with one built from the whole response.
			gameClient.PlayerInventory = new Inventory(obj);
		}

		protected virtual void OnReceivedOpenInventory(ISFSObject obj)
		{
		}

		/// <summary>
		/// Collected (zone, item) pairs from both equipment responses; each RequestPowerUpItems
		/// starts a new list.
		/// </summary>
		private List<Pair<string, Item>> powerUpItems;

		/// <summary>
		/// True from the two requests until the gate opens. The one-second check uses it to decide
		/// whether to show the loading popup.
		/// </summary>
		private bool waitingTooMuch;

		private MultiGate powerUpsGate;

		/// <summary>
		/// Sends two requests, tagged "coins" and "exp", and builds a gate created with a count of
		/// 2. OnReceivedItemsByEquipmentType knocks it once per matching response, and its callback
		/// closes the tagged loading popup if it is open and shows the power-ups. If the gate has
		/// not opened after one second, the loading popup tagged "PopupLoadingPowerups" is opened
		/// so the callback can find and close it.
		/// </summary>
		public void RequestPowerUpItems()
		{
			this.powerUpItems = new List<Pair<string, Item>>();
			this.powerUpsGate = new MultiGate(2, delegate
			{
				this.waitingTooMuch = false;
				if (this.IsPopupOpen<PopupLoading>("PopupLoadingPowerups"))
				{
					this.ClosePopup<PopupLoading>("PopupLoadingPowerups");
				}
				this.OpenPopup<PopupPowerUps>(delegate(PopupPowerUps p)
				{
					p.Init(this.powerUpItems);
				}, null, null);
			}, null);
			this.gameClient.RequestItemsByEquipmentType("coinsmultiplicator", "coins");
			this.gameClient.RequestItemsByEquipmentType("pointsmultiplicator", "exp");
			this.waitingTooMuch = true;
			CoroutineExt.WaitForSecondAndExec(this, 1f, delegate(object[] _)
			{
				if (this.waitingTooMuch)
				{
					this.OpenPopup<PopupLoading>(delegate(PopupLoading p)
					{
						p.SetText(Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupLoading.loading", new object[0]), string.Empty);
					}, null, "PopupLoadingPowerups");
				}
			}, new object[0]);
		}

		/// <summary>
		/// Only responses tagged "coins" or "exp", the zones used by RequestPowerUpItems, are
		/// accepted. An item must have exactly one equipment type: a coin multiplier also needs at
		/// least one coin-multiplier benefit, while a points multiplier needs nothing more. Matches
		/// are added with the response's zone, then the gate is knocked once.
		/// </summary>
		protected virtual void OnReceivedItemsByEquipmentType(ISFSObject obj)
		{
			string zone = obj.GetString("zone", string.Empty);
			if (zone != "coins" && zone != "exp")
			{
				return;
			}
			List<Item> items = SFSObjectWrapper<Item>.CreateFromArray(obj.GetArray("items", new SFSArray()));
			List<Item> powerUps = new List<Item>();
			foreach (Item item in items)
			{
				if (item.EquipmentTypes.Length == 1 && item.EquipmentTypes.Contains("coinsmultiplicator") && item.Benefits != null && item.Benefits.Count > 0 && item.Benefits.Find((Benefit benefit) => benefit.IsMultiplicatorCoins()) != null)
				{
					powerUps.Add(item);
				}
				if (item.EquipmentTypes.Length == 1 && item.EquipmentTypes.Contains("pointsmultiplicator"))
				{
					powerUps.Add(item);
				}
			}
			foreach (Item powerUp in powerUps)
			{
				this.powerUpItems.Add(new Pair<string, Item>(zone, powerUp));
			}
			this.powerUpsGate.Map((MultiGate gate) => gate.Knock());
		}

		/// <summary>
		/// Stores the gift count from the pong and lets the gift controller check it on every pong,
		/// changed or not.
		/// </summary>
		public virtual void OnReceivedLobbyPong(int games, int players, int gifts)
		{
			if (gifts != Gifts)
			{
				Gifts = gifts;
			}
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().GiftController.CheckForGifts(gifts);
		}

		/// <summary>
		/// Static, so the last pong's gift count is shared by every scene and outlasts a scene
		/// change.
		/// </summary>
		public static int Gifts
		{
			get;
			protected set;
		}

		public void DumpPlayerList()
		{
			UnityEngine.Debug.Log("> Player List [" + this.PlayerList.Count + "]:\n\n");
			for (int i = 0; i < this.PlayerList.Count; i++)
			{
				UnityEngine.Debug.Log("[" + i + "]:" + this.PlayerList[i].ToString());
			}
			UnityEngine.Debug.Log("-----------------------------\n\n");
		}

		/// <summary>
		/// Static pending error shared across scenes, so a message set in one scene can be shown by
		/// CheckForFrontendError in a later one.
		/// </summary>
		protected static int lastErrorCode;

		protected static string lastErrorMsg;

		/// <summary>
		/// Always logs and stores the error. With logout, the connection is forced back to login
		/// and nothing is shown here. With showNow, the popup opens at once. Otherwise the message
		/// waits for a later CheckForFrontendError.
		/// </summary>
		public void SetFrontendError(string errorMsg, int errorCode, bool logout = false, bool showNow = false)
		{
			PSLog.E(CommonLogCategories.Scene, true)(PSLog.Format(CommonLogCategories.Scene, "SetFrontendError: {0}", new object[]
			{
				errorMsg
			}));
			lastErrorCode = errorCode;
			lastErrorMsg = errorMsg;
			if (logout)
			{
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin, null);
				return;
			}
			if (showNow)
			{
				CheckForFrontendError();
			}
		}

		/// <summary>
		/// Returns false when no message is pending. Otherwise it closes any loading popup and
		/// opens an error popup; the stored message and code are cleared inside the popup's init
		/// callback, once the popup has taken the text.
		/// </summary>
		protected bool CheckForFrontendError()
		{
			if (!string.IsNullOrEmpty(lastErrorMsg))
			{
				PSLog.D(CommonLogCategories.Scene, true)(PSLog.Format(CommonLogCategories.Scene, "CheckForFrontendError: {0} [{1}]", new object[]
				{
					lastErrorMsg,
					lastErrorCode
				}));
				this.ClosePopup<PopupLoading>(null);
				this.OpenPopup<PopupError>(delegate(PopupError p)
				{
					p.SetText(lastErrorMsg);
					p.SetFeedback(PopupError.FeedbackType.Error);
					lastErrorMsg = string.Empty;
					lastErrorCode = 0;
				}, null, null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Shows the server's text as a simple system message popup.
		/// </summary>
		protected virtual void OnAdminMessage(ServerCommand command)
		{
			BaseEvent baseEvent = command.SmartFoxEvent;
			string message = (string)baseEvent.Params["message"];
			this.OpenPopup<PopupSystem>(delegate(PopupSystem p)
			{
				p.Init(message, PopupSystem.CustomType.SimpleMessage, null, false, null, true, null, false);
			}, null, null);
		}

		/// <summary>
		/// A game room leads to OnRoomJoin and any other room to OnLobbyJoin, which decides the
		/// chat subscription.
		/// </summary>
		protected virtual void OnReceivedRoomJoin(ServerCommand command)
		{
			BaseEvent baseEvent = command.SmartFoxEvent;
			Room room = (Room)baseEvent.Params["room"];
			if (room.IsGame)
			{
				OnRoomJoin();
				return;
			}
			OnLobbyJoin();
		}

		/// <summary>
		/// Chat is dropped in a game room and requested again on joining any other room, each only
		/// when the current subscription state differs.
		/// </summary>
		protected virtual void OnRoomJoin()
		{
			if (gameClient.ChatSubscribed)
			{
				gameClient.RequestUnsubscribeChat();
			}
		}

		protected virtual void OnLobbyJoin()
		{
			if (!gameClient.ChatSubscribed)
			{
				gameClient.RequestSubscribeChat();
			}
		}

		/// <summary>
		/// A failed join only hides the traveler's loading popup.
		/// </summary>
		protected virtual void OnRoomJoinError(ServerCommand command)
		{
			PersistentSingleton<Traveler, ShowInHierarchy>.Instance.HideLoadingPopup(null);
		}

		/// <summary>
		/// Stores the whole command on the client instead of reading fields here.
		/// </summary>
		protected virtual void OnReceivedPlayerStatus(ServerCommand command)
		{
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			PSLog.D(CommonLogCategories.Scene, true)(PSLog.Format(CommonLogCategories.Scene, "player status: ", () => new object[]
			{
				parameters.GetDump(true)
			}));
			gameClient.CachedPlayerStatusCommand = command;
		}

		/// <summary>
		/// An empty "f" array asks the server for lobby users instead; OnReceivedLobbyUsers adds
		/// those through the same AddFriends call.
		/// </summary>
		private void OnReceivedListFriends(ServerCommand command)
		{
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			ISFSArray friends = parameters.GetSFSArray("f");
			if (friends.Count <= 0)
			{
				gameClient.RequestLobbyUsers();
				return;
			}
			gameClient.Player.AddFriends(parameters);
		}

		/// <summary>
		/// Refreshes the friend request count first, then, when the list is empty, shows the
		/// no-friends label and stops. A friend goes into FriendsConnected only when it has a
		/// server, is not the player and plays a different video game. The no-friends label is
		/// hidden afterwards if it is showing.
		/// </summary>
		public void OnReceivedNewListFriends(List<FriendExtract> friends)
		{
			FriendListManager.Instance.RequestFriendRequestsCount();
			if (friends.Count <= 0)
			{
				PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.WidgetFriendList.SetActiveFriendsLabel(true);
				return;
			}
			gameClient.Player.AddFriends(friends);
			if (gameClient.FriendsConnected == null)
			{
				gameClient.FriendsConnected = new Dictionary<long, bool>();
			}
			for (int i = 0; i < friends.Count; i++)
			{
				bool isMe = friends[i].Relationship.Friend.Id == gameClient.Player.UserVariables.TalsavikId;
				bool inOtherGame = friends[i].VideoGame.Id != gameClient.IdVideoGame;
				if (friends[i].Server != null && !isMe && inOtherGame)
				{
					gameClient.FriendsConnected[friends[i].Relationship.Friend.Id] = true;
				}
			}
			PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.WidgetFriendList.NoFriendsLabel.Map(delegate(GameObject noFriendsLabel)
			{
				if (noFriendsLabel.IsActive())
				{
					PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.WidgetFriendList.SetActiveFriendsLabel(false);
				}
			});
		}

		/// <summary>
		/// Works only when the friends feature is on. A missing idUser reads as -1 and is ignored;
		/// otherwise full friend info is requested, with the online flag from the event.
		/// </summary>
		private void OnFriendUpdate(ServerCommand command, bool online)
		{
			if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends())
			{
				SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
				long userId = parameters.GetLong("idUser", -1L);
				if (userId > 0L)
				{
					FriendListManager.Instance.RequestFriendInfo(userId, online);
				}
			}
		}

		/// <summary>
		/// Ignores the player's own entry and friends in this same game. For others, the id leaves
		/// FriendsConnected and every matching entry in the player's friend list is marked offline.
		/// </summary>
		public void OnFriendOffline(FriendExtract friend)
		{
			bool isMe = friend.Relationship.Friend.Id == gameClient.Player.UserVariables.TalsavikId;
			bool inOtherGame = friend.VideoGame.Id != gameClient.IdVideoGame;
			if (isMe || !inOtherGame)
			{
				return;
			}
			long id = friend.Relationship.Friend.Id;
			gameClient.FriendsConnected.Remove(id);
			for (int i = 0; i < gameClient.Player.Friends.Count; i++)
			{
				Friend playerFriend = gameClient.Player.Friends[i];
				if (playerFriend.TalsavikId == id)
				{
					playerFriend.Online = false;
				}
			}
		}

		/// <summary>
		/// A friend without a server, or the player themself, is ignored, and so is the whole
		/// update while the friend list is empty. A friend not yet in FriendsConnected is added,
		/// and raises a toast under its nickname (or real name when the nickname is null) if
		/// connection toasts are enabled.
		/// </summary>
		public void OnReceivedNewFriend(FriendExtract friend)
		{
			bool isMe = friend.Relationship.Friend.Id == gameClient.Player.UserVariables.TalsavikId;
			if (friend.Server == null || isMe)
			{
				return;
			}
			if (gameClient.FriendsConnected == null)
			{
				gameClient.FriendsConnected = new Dictionary<long, bool>();
			}
			if (gameClient.Player.Friends.Count > 0)
			{
				gameClient.Player.UpdateFriend(friend);
				bool online = friend.Server != null;
				TaldaRio.Model.Friend.User friendUser = friend.Relationship.Friend;
				long id = friendUser.Id;
				string notificationFriendName = friendUser.Nickname ?? friendUser.RealName;
				bool newlyConnected = false;
				bool wasConnected = gameClient.FriendsConnected.ContainsKey(id);
				if (!wasConnected)
				{
					gameClient.FriendsConnected.Add(id, online);
					newlyConnected = true;
				}
				if (online)
				{
					if (newlyConnected && gameClient.FeaturesFriendsConnectionToasts())
					{
						FriendToastData data = new FriendToastData(id, notificationFriendName, 10f, null);
						PersistentSingleton<ToastManager, ReuseGameObject>.Instance.AddNewToastData<FriendToastData>(data);
						return;
					}
				}
				else if (!online && wasConnected)
				{
					gameClient.FriendsConnected.Remove(id);
				}
			}
		}

		private void OnReceivedUpdateFriends(ServerCommand command)
		{
			if (gameClient.FriendsConnected == null)
			{
				gameClient.FriendsConnected = new Dictionary<long, bool>();
			}
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			if (gameClient.Player.Friends.Count > 0)
			{
				gameClient.Player.UpdateFriend(parameters);
				bool online = parameters.GetBool("online", false);
				long friendId = parameters.GetLong("id", -1L);
				string nickname = parameters.GetUtfString("nickname");
				bool newlyConnected = false;
				if (!gameClient.FriendsConnected.ContainsKey(friendId))
				{
					gameClient.FriendsConnected.Add(friendId, online);
					newlyConnected = true;
				}
				else if (!online && gameClient.FriendsConnected.ContainsKey(friendId))
				{
					gameClient.FriendsConnected.Remove(friendId);
				}
				if (online)
				{
					if (newlyConnected)
					{
						FriendToastData data = new FriendToastData(friendId, nickname, 10f, null);
						PersistentSingleton<ToastManager, ReuseGameObject>.Instance.AddNewToastData<FriendToastData>(data);
						return;
					}
				}
			}
		}

		private void OnReceivedLobbyUsers(ServerCommand command)
		{
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			ISFSArray users = parameters.GetSFSArray("ud");
			gameClient.Player.AddFriends(users);
		}

		/// <summary>
		/// Kept between OnReceivedLevelUp and the delayed OpenPopupLevelUp; a newer level-up
		/// replaces it before the popup reads it.
		/// </summary>
		protected SFSObject paramsLevelUp;

		/// <summary>
		/// Opens the popup two seconds later through Invoke, which looks the method up by the name
		/// string, so renaming OpenPopupLevelUp requires changing this string too.
		/// </summary>
		protected virtual void OnReceivedLevelUp(ServerCommand command)
		{
			BaseEvent baseEvent = command.SmartFoxEvent;
			SFSObject paramsLevelUp = (SFSObject)baseEvent.Params["params"];
			this.paramsLevelUp = paramsLevelUp;
			Invoke("OpenPopupLevelUp", 2f);
		}

		protected virtual void OnReceivedPayment(ISFSObject obj)
		{
		}

		/// <summary>
		/// Closes any open level-up popup before opening a new one, filled with the stored
		/// parameters and the player's friends.
		/// </summary>
		protected virtual void OpenPopupLevelUp()
		{
			this.ClosePopup<PopupLevelUp>(null);
			this.OpenPopup<PopupLevelUp>(delegate(PopupLevelUp p)
			{
				p.InitPopup(this.paramsLevelUp, this.gameClient.Player.Friends);
			}, null, null);
		}

		/// <summary>
		/// OpenPopupUnique keeps a single profile popup, filled from the response.
		/// </summary>
		private void OnReceivedProfile(ServerCommand command)
		{
			BaseEvent baseEvent = command.SmartFoxEvent;
			SFSObject parameters = (SFSObject)baseEvent.Params["params"];
			this.OpenPopupUnique<PopupUserProfile>(delegate(PopupUserProfile p)
			{
				p.InitPopup(parameters);
			}, null, null);
		}

		/// <summary>
		/// Only a response without a "zone" key reopens the store; zoned responses are left to
		/// other handlers.
		/// </summary>
		protected virtual void OnReceivedCurrencyPacks(ServerCommand command)
		{
			BaseEvent baseEvent = command.SmartFoxEvent;
			SFSObject parameters = (SFSObject)baseEvent.Params["params"];
			if (!parameters.ContainsKey("zone"))
			{
				this.ClosePopup<PopupStore>(null);
				this.OpenPopup<PopupStore>(delegate(PopupStore p)
				{
					p.Init(parameters);
				}, null, null);
			}
		}

		/// <summary>
		/// Once user variables exist, requests friends, the quiz, ranges, server time and the
		/// campaign list. The campaign reply arrives in OnReceivedCampaignList.
		/// </summary>
		private void OnUserVariablesInitialized(ServerCommand command)
		{
			this.gameClient.RequestLobbyListFriends();
			this.gameClient.RequestMiniGameQuiz();
			this.gameClient.RequestRanges();
			this.gameClient.RequestTimeServer();
			this.gameClient.RequestCampaignList();
		}

		protected virtual void OnReceivedLobbyUserVariables(ServerCommand command)
		{
		}

		/// <summary>
		/// Handles only POST messages that carry both an action and params. The params array holds
		/// keys and values in turn; for example ["a","1","b","2"] becomes {a:1, b:2}. A missing
		/// graphApiVersion is passed on as -1.
		/// </summary>
		protected virtual void OnReceivedLobbyOG(ServerCommand command)
		{
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			PSLog.D(CommonLogCategories.Facebook, true)(PSLog.Format(CommonLogCategories.Facebook, ": Received lobby.og : ", () => new object[]
			{
				parameters.GetDump()
			}));
			if (!parameters.ContainsKey("method"))
			{
				return;
			}
			if (parameters.GetUtfString("method") == "POST" && parameters.ContainsKey("action") && parameters.ContainsKey("params"))
			{
				string action = parameters.GetUtfString("action");
				string[] paramPairs = parameters.GetUtfStringArray("params");
				Dictionary<string, string> ogParams = new Dictionary<string, string>(paramPairs.Length);
				for (int i = 0; i < paramPairs.Length; i += 2)
				{
					ogParams[paramPairs.GetValue(i) as string] = (paramPairs.GetValue(i + 1) as string);
				}
				float graphApiVersion = parameters.GetFloat("graphApiVersion", -1f);
				FacebookController.PostOpenGraphStory(action, ogParams, graphApiVersion);
			}
		}

		/// <summary>
		/// Every achievement gets a toast. Only type "A" with an "fb" key is also posted to
		/// Facebook.
		/// </summary>
		protected virtual void OnReceivedAchievement(ServerCommand command)
		{
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			PersistentSingleton<ToastManager, ReuseGameObject>.Instance.AddNewToastData(new Achievement(parameters));
			string achievementType = parameters.GetUtfString("t");
			if (achievementType == "A" && parameters.ContainsKey("fb"))
			{
				FacebookController.PostAchievement(parameters.GetUtfString("fb"));
			}
		}

		protected virtual void OnReceivedAchievedAchievements(ServerCommand command)
		{
		}

		/// <summary>
		/// True while a campaign popup is open. ShowCampaigns waits on it, so campaigns appear one
		/// at a time.
		/// </summary>
		protected bool showingCampaign;

		/// <summary>
		/// The zone of the last ShowCampaigns run that opened no popup, or -1 when none is pending.
		/// OnReceivedCampaignList retries this zone once a new list arrives.
		/// </summary>
		protected int lastCampaignZoneFail = -1;

		/// <summary>
		/// Marks a campaign as showing before the popup opens, and clears the flag in the popup's
		/// close callback.
		/// </summary>
		protected void OpenCampaignPopup<T>(System.Action<T> onLoaded) where T : PopupCampaign
		{
			showingCampaign = true;
			this.OpenPopup<T>(delegate(T p)
			{
				onLoaded.Invoke(p);
			}, delegate(Popup p)
			{
				showingCampaign = false;
			}, null);
		}

		/// <summary>
		/// Numbered from 0 in order, from Login 0 to NoCredits 9. The int value is compared with
		/// the ts byte of a campaign's data.
		/// </summary>
		public enum CampaignZone : int
		{
			Login,
			Lobby,
			Game,
			GameEnd,
			LastChance,
			GameEndWin,
			GameEndLose,
			GameEndLeave,
			NoCoins,
			NoCredits
		}

		public bool CanShowCampaign(Scene.CampaignZone campaignZone)
		{
			return CanShowCampaign((int)campaignZone);
		}

		/// <summary>
		/// Looks only at the first campaign in the sorted list whose data ts matches the zone. It
		/// is showable when it has started (di not after server time), its z is 0 and it has at
		/// most one pack. A missing ts reads as 255, so it matches no zone.
		/// </summary>
		public bool CanShowCampaign(int campaignZone)
		{
			if (campaignList != null && campaignList.Count > 0)
			{
				for (int i = 0; i < campaignList.Count; i++)
				{
					ISFSObject campaign = campaignList[i];
					ISFSObject campaignData = campaign.GetObject("a", null);
					if (campaignData == null)
					{
						continue;
					}
					byte campaignType = campaignData.GetByte("ts", byte.MaxValue);
					if (campaignType == campaignZone)
					{
						byte zone = campaignData.GetByte("z", byte.MaxValue);
						long dateInit = campaign.GetLong("di", 0L);
						ISFSArray packs = campaign.GetArray("pk", null);
						return dateInit <= gameClient.ServerTime && zone == 0 && (packs == null || packs.Size() <= 1);
					}
				}
			}
			return false;
		}

		public bool IsShowingCampaign
		{
			get
			{
				return showingCampaign;
			}
		}

		/// <summary>
		/// Static and sorted by "ord", so a list received in one scene is still used after travel.
		/// ShowCampaigns removes Login-zone entries once they have been shown.
		/// </summary>
		protected static List<ISFSObject> campaignList;

		/// <summary>
		/// Does nothing when the newer campaign system is enabled; otherwise it runs the int
		/// overload to completion.
		/// </summary>
		public IEnumerator ShowCampaigns(Scene.CampaignZone campaignZone, bool forceOpen = false)
		{
			if (CampaignManager.GameFeaturesV2Campaigns)
			{
				yield break;
			}
			yield return StartCoroutine(ShowCampaigns((int)campaignZone, forceOpen));
			yield break;
		}

		/// <summary>
		/// Waits until no campaign is showing, the server time is known (above 0) and the store is
		/// initialized. Then it records the zone as pending, in case no popup opens.
		/// </summary>
		public IEnumerator ShowCampaigns(int campaignZone, bool forceOpen = false)
		{
			if (CampaignManager.GameFeaturesV2Campaigns)
			{
				yield break;
			}
			while (this.showingCampaign || (gameClient.ServerTime <= 0L || !StoreController.IsInitialized))
			{
				yield return null;
			}
			this.lastCampaignZoneFail = campaignZone;
			if (campaignList != null && campaignList.Count > 0)
			{
				List<ISFSObject> zoneCampaignList = new List<ISFSObject>(campaignList.Count);
				// Walks the list backwards, which allows Login-zone (0) campaigns to be removed as
				// they are collected so they are shown only once. It also leaves zoneCampaignList
				// in reverse sorted order.
				for (int i = campaignList.Count - 1; i >= 0; i--)
				{
					ISFSObject campaign = campaignList[i];
					ISFSObject campaignData = campaign.GetObject("a", null);
					if (campaignData == null)
					{
						continue;
					}
					byte campaignType = campaignData.GetByte("ts", byte.MaxValue);
					if (campaignType == campaignZone)
					{
						zoneCampaignList.Add(campaign);
						if (campaignType == 0)
						{
							campaignList.RemoveAt(i);
						}
					}
				}
				// Walking the collected list backwards again restores the sorted "ord" order. Each
				// entry waits for the previous popup to close.
				for (int i = zoneCampaignList.Count - 1; i >= 0; i--)
				{
					ISFSObject campaign = zoneCampaignList[i];
					ISFSObject campaignData = campaign.GetObject("a", null);
					byte zone = campaignData.GetByte("z", byte.MaxValue);
					long dateInit = campaign.GetLong("di", 0L);
					ISFSArray packs = campaign.GetArray("pk", null);
					while (this.showingCampaign)
					{
						yield return null;
					}
					// Only a started campaign with z 0 and at most one pack opens; a campaign with
					// more packs is logged and skipped.
					if (dateInit <= gameClient.ServerTime)
					{
						if (zone == 0)
						{
							if (packs == null || packs.Size() <= 1)
							{
								this.OpenCampaignPopup<PopupCampaignSingle>(delegate(PopupCampaignSingle p)
								{
									p.Init(campaign, gameClient.ServerTime, forceOpen);
								});
							}
							else
							{
								PSLog.W(CommonLogCategories.Campaigns, true)(PSLog.Format(CommonLogCategories.Campaigns, "Received a campaign with more than 1 pack.", new object[0]));
							}
						}
						// A popup opened, so the zone is no longer pending for a retry.
						if (this.showingCampaign)
						{
							this.lastCampaignZoneFail = -1;
						}
					}
					while (this.showingCampaign)
					{
						yield return null;
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Rebuilds the static list from three arrays: campaigns in "c", campaign data in "a" and
		/// packs in "pk". Each campaign gets the first data entry whose "c" id list contains the
		/// campaign id, stored as "a". It also gets every pack whose "ad" list contains that data
		/// entry's id, stored as "pk" only if at least one matches.
		/// </summary>
		protected virtual void OnReceivedCampaignList(ServerCommand command)
		{
			BaseEvent baseEvent = command.SmartFoxEvent;
			SFSObject parameters = (SFSObject)baseEvent.Params["params"];
			ISFSArray campaignArray = parameters.GetSFSArray("c");
			ISFSArray campaignDataArray = parameters.GetSFSArray("a");
			ISFSArray packArray = parameters.GetSFSArray("pk");
			if (campaignList == null)
			{
				campaignList = new List<ISFSObject>();
			}
			campaignList.Clear();
			for (int i = 0; i < campaignArray.Size(); i++)
			{
				ISFSObject campaign = campaignArray.GetObject(i, null);
				int campaignDataId = 0;
				int j = 0;
				while (j < campaignDataArray.Size())
				{
					ISFSObject campaignData = campaignDataArray.GetObject(j, null);
                    int[] gamecampaignlist = campaignData.GetIntArray("c", null);
                    if (gamecampaignlist == null)
                        gamecampaignlist = new int[0];

                    foreach (int campaignId in gamecampaignlist)
					{
						if (campaignId == campaign.GetInt("id", -1))
						{
							campaign.PutSFSObject("a", campaignData);
							campaignDataId = campaignData.GetInt("id", -1);
							break;
						}
					}
					if (campaignDataId != 0)
					{
						break;
					}
					j++;
				}
				SFSArray packs = SFSArray.NewInstance();
				for (int k = 0; k < packArray.Size(); k++)
				{
					ISFSObject pack = packArray.GetObject(k, null);
                    int[] campaignidlistids = pack.GetIntArray("ad", null);
                    if (campaignidlistids == null)
                        campaignidlistids = new int[0];

                    foreach (int dataId in campaignidlistids)
					{
						if (dataId == campaignDataId)
						{
							packs.AddSFSObject(pack);
							break;
						}
					}
				}
				if (packs.Size() > 0)
				{
					campaign.PutSFSArray("pk", packs);
				}
				campaignList.Add(campaign);
			}
			// Campaigns without "ord" sort as 99. For example, orders 1, missing and 5 end up as
			// 1, 5, missing.
			campaignList.Sort(delegate(ISFSObject x, ISFSObject y)
			{
				int orderX = (!x.ContainsKey("ord")) ? 99 : x.GetInt("ord");
				int orderY = (!y.ContainsKey("ord")) ? 99 : y.GetInt("ord");
				return orderX.CompareTo(orderY);
			});
			// Retries the zone that last showed nothing. The retry runs on the GameController so
			// it survives this scene.
			if (this.lastCampaignZoneFail >= 0)
			{
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().StartCoroutine(GameController.GetCurrentScene().ShowCampaigns(this.lastCampaignZoneFail, false));
			}
		}

		/// <summary>
		/// A missing gifts array becomes empty and a missing send time becomes -1 before both go to
		/// the gift controller.
		/// </summary>
		protected virtual void OnReceivedGifts(ServerCommand command)
		{
			SFSObject parameters = (SFSObject)command.SmartFoxEvent.Params["params"];
			long sendTime = parameters.GetLong("t", -1L);
			ISFSArray giftArray = parameters.GetArray("gifts", null);
			if (giftArray == null)
			{
				giftArray = new SFSArray();
			}
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().GiftController.HandlePendingGifts(sendTime, SFSObjectWrapper<Gift>.CreateFromArray(giftArray));
		}

		public virtual void OnGiftsReceived(List<Gift> pendingGifts)
		{
		}

		public virtual void OnQuizzUpdated()
		{
		}

		/// <summary>
		/// Error id 27 opens LastChance campaigns instead of the error popup when one can show. Any
		/// other id, or 27 without a showable campaign, shows the localized message keyed by the
		/// id. Either way the traveler's loading popup is hidden.
		/// </summary>
		protected virtual void OnReceivedError(ServerCommand command)
		{
			SFSObject parameters = command.SmartFoxEvent.Params["params"] as SFSObject;
			int messageId = parameters.GetInt("idMessage");
			if (messageId == 27 && this.CanShowCampaign(Scene.CampaignZone.LastChance))
			{
				StartCoroutine(this.ShowCampaigns(Scene.CampaignZone.LastChance, false));
			}
			else
			{
				this.OpenPopup<PopupSystem>(delegate(PopupSystem p)
				{
					p.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.ErrorMessage." + messageId, new object[0]), messageId, null, false, null, true, null, false);
				}, null, null);
			}
			PersistentSingleton<Traveler, ShowInHierarchy>.Instance.HideLoadingPopup(null);
		}

		/// <summary>
		/// For each changed name, passes the user's current variable to the OnUserChangedVariable
		/// hook; names that no longer resolve to a variable are skipped.
		/// </summary>
		protected virtual void OnUserVariablesUpdate(ServerCommand command)
		{
			SFSUser user = (SFSUser)command.SmartFoxEvent.Params["user"];
			System.Collections.ArrayList changedVars = (System.Collections.ArrayList)command.SmartFoxEvent.Params["changedVars"];
			if (user != null && changedVars != null)
			{
				foreach (object changedVar in changedVars)
				{
					string varName = (string)changedVar;
					UserVariable userVariable = user.GetVariable(varName);
					if (userVariable != null)
					{
						this.OnUserChangedVariable(userVariable, varName);
					}
				}
			}
		}

		protected virtual void OnUserChangedVariable(UserVariable var, string varName)
		{
		}

		/// <summary>
		/// Same as the user variant, but for room variables, which go to OnRoomChangedVariable.
		/// </summary>
		protected virtual void OnRoomVariablesUpdate(ServerCommand command)
		{
			SFSRoom room = (SFSRoom)command.SmartFoxEvent.Params["room"];
			System.Collections.ArrayList changedVars = (System.Collections.ArrayList)command.SmartFoxEvent.Params["changedVars"];
			if (room != null && changedVars != null)
			{
				foreach (object changedVar in changedVars)
				{
					string varName = (string)changedVar;
					RoomVariable roomVariable = room.GetVariable(varName);
					if (roomVariable != null)
					{
						this.OnRoomChangedVariable(roomVariable, varName);
					}
				}
			}
		}

		protected virtual void OnRoomChangedVariable(RoomVariable var, string varName)
		{
		}

		/// <summary>
		/// Flags listener clearing for the next tick, drops all input handlers, destroys every
		/// object tagged TransitionManager and records this scene's type as the previous one.
		/// </summary>
		private void PreTravelToScene()
		{
		    ClearListenersOnNextTick = true;
		    globalInputProcessors.Clear();
		    GameObject[] transitionManagerObjects = GameObject.FindGameObjectsWithTag("TransitionManager");
		    for (int i = transitionManagerObjects.Length - 1; i >= 0; i--)
		    {
		        transitionManagerObjects[i].Destroy(0f);
		    }
		    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.PreviousSceneType = GetSceneType();
		}

		/// <summary>
		/// Virtual, so subclasses can change how travel happens; TravelToScene calls it only after
		/// PreTravelToScene.
		/// </summary>
		public virtual void FinishTravelToScene(string sceneName, string loadingMessage = null, params object[] messageArgs)
		{
		    Traveler.TravelToScene(Traveler.TravelConfig.Default(sceneName).SetMessage(loadingMessage, messageArgs));
		}

		public void TravelToScene(string sceneName, string loadingMessage = null, params object[] messageArgs)
		{
		    PreTravelToScene();
		    FinishTravelToScene(sceneName, loadingMessage, messageArgs);
		}

		/// <summary>
		/// Reloads the active Unity scene through the current scene's TravelToScene, so the same
		/// cleanup runs. Nothing happens without a controller or current scene.
		/// </summary>
		public static void ReloadScene()
		{
			if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene != null)
			{
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.TravelToScene(SceneManager.GetActiveScene().name, null, new object[0]);
			}
		}

		/// <summary>
		/// Returns true for a Facebook login. Otherwise it replaces any open reminder popup tagged
		/// "FacebookLoginReminer" with a new one and returns false; onAccept later receives the
		/// user's choice.
		/// </summary>
		public bool CheckFacebookLoginOrError(string localKey = "PopupSystem.FacebookLoginReminder", Action<bool> onAccept = null)
		{
			if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType != TalsavikConnection.LoginType.Facebook)
			{
				this.ClosePopup<PopupSystem>("FacebookLoginReminer");
				this.OpenPopup<PopupSystem>(delegate(PopupSystem p)
				{
					p.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get(localKey, new object[0]), PopupSystem.CustomType.FacebookLoginReminer, null, false, delegate(bool accept, bool remember)
					{
						if (onAccept != null)
						{
							onAccept(accept);
						}
					}, true, null, false);
				}, null, "FacebookLoginReminer");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Any failure while reading the status (missing params, a wrong type) is caught and logged
		/// with the response dump, so no toast appears.
		/// </summary>
		protected virtual void OnReceivedCampaignGrantFastPromo(ServerCommand command)
		{
			BaseEvent baseEvent = command.SmartFoxEvent;
			SFSObject sfs = null;
			try
			{
				sfs = (SFSObject)baseEvent.Params["params"];
				string status = sfs.GetUtfString("status");
				ToastManager.FireInfoToast(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.PSPromoTitle", new object[0]), Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupPSPromo.Status." + status, new object[0]));
			}
			catch (Exception ex)
			{
				string paramStr = "No params";
				if (sfs != null)
				{
					paramStr = sfs.GetDump();
				}
				PSLog.E(CommonLogCategories.Campaigns, true)(PSLog.Format(CommonLogCategories.Campaigns, "Failed to read promo from server.\n Response: {0}\n Error: {1}", () => new object[]
				{
					paramStr,
					ex.ToString()
				}));
			}
		}

		/// <summary>
		/// With localized rooms or game modes enabled, a remembered choice in PlayerPrefs starts
		/// play directly. Otherwise the popup offers the client's modes, or a single mode allowing
		/// 2, 3 or 4 players when none come back. Without those features, play is requested with no
		/// choice.
		/// </summary>
		public virtual void OnPlayNowRequest()
		{
			if (gameClient.FeaturesLocalizedRooms() || gameClient.FeaturesGameModes())
			{
				if (PlayerPrefs.HasKey("lobby.playnow.remember"))
				{
					gameClient.RequestPlayNow(PlayerPrefs.GetString("lobby.playnow.remember"), null, null);
				}
				else
				{
					PopupCreateGame.GameMode[] gameModes = gameClient.InitGameModes(this.FinalGameModes);
					if (gameModes.Length == 0)
					{
						gameModes = new PopupCreateGame.GameMode[]
						{
							new PopupCreateGame.GameMode
							{
								AllowedNumPlayers = new int[]
								{
									2,
									3,
									4
								}
							}
						};
					}
					this.OpenPopup<PopupPlayNow>(delegate(PopupPlayNow p)
					{
						p.Init(gameModes);
					}, null, null);
				}
			}
			else
			{
				this.gameClient.RequestPlayNow(null, null, null);
			}
		}

		/// <summary>
		/// A missing ranking table shows a neutral message and no popup. The reward object is
		/// optional, and its absence passes a null benefit.
		/// </summary>
		private void OnReceivedRankingStatus(ServerCommand command)
		{
			BaseEvent baseEvent = command.SmartFoxEvent;
			SFSObject parameters = (SFSObject)baseEvent.Params["params"];
			ISFSArray rankingTable = parameters.GetSFSArray("rt");
			if (rankingTable == null)
			{
				ShowErrorMessage("There is not enough data to show the ranking", PopupError.FeedbackType.Neutral, false, null);
				return;
			}
			long nextRanking = parameters.GetLong("nr");
			ISFSObject rewardData = parameters.GetObject("rw", null);
			Benefit nextBenefit = (rewardData == null) ? null : new Benefit(rewardData);
			this.OpenPopup<PopupRanking>(delegate(PopupRanking p)
			{
				p.Init(nextRanking, nextBenefit);
			}, null, null);
		}

		/// <summary>
		/// Works only in lobby and game scenes, and closes an open inbox first so a fresh one
		/// opens.
		/// </summary>
		public void OpenInbox()
		{
			if (IsLobby || IsGame)
			{
				this.ClosePopup<PopupInbox>(null);
				base.OpenPopup<PopupInbox>(null, null, null);
			}
		}

		/// <summary>
		/// Clears HasTournamentNext before asking for both the next tournament and the tournament
		/// info.
		/// </summary>
		public void RequestTournamentData()
		{
			this.HasTournamentNext = false;
			gameClient.RequestTournamentNext();
			gameClient.RequestTournamentInfo();
		}

		public bool HasTournamentNext;

		/// <summary>
		/// Subscribes a one-shot handler that unsubscribes itself on the first reply. No popup
		/// opens when the reply has no tournament or a tournament info popup is already open.
		/// </summary>
		public void RequestTournamentNext()
		{
			SubscribeToServerEvent("tournament.next", delegate(ServerCommand e)
			{
				UnsubscribeToServerEvent("tournament.next");
				SFSObject parameters = (SFSObject)e.SmartFoxEvent.Params["params"];
				UnityEngine.Debug.LogError(parameters.GetDump());
				ISFSObject tournamentData = parameters.GetSFSObject("tournament");
				if (tournamentData == null || this.IsPopupOpen<PopupTournamentInfo>(null))
				{
					UnityEngine.Debug.Log("RequestTournamentNext arrived but no tournament available or popup already open.");
					return;
				}
				bool joined = parameters.GetBool("joined");
				bool playing = parameters.GetBool("playing");
				bool winner = parameters.GetBool("winner");
				bool free = parameters.GetBool("free");
				Tournament activeTournament = new Tournament(tournamentData);
				this.OpenPopup<PopupTournamentInfo>(delegate(PopupTournamentInfo popup)
				{
					popup.Init(activeTournament, joined, playing, winner, free, GameClient.GetTournamentNextRound(activeTournament));
				}, null, null);
			});
			gameClient.RequestTournamentNext();
		}

		/// <summary>
		/// Camera position recorded in OnAwake; shakes and StopCameraShake return the camera to it.
		/// </summary>
		private Vector3 initialCameraPos;

		public void PlayCameraShake(float duration = 1f, float magnitude = 2f)
		{
			StartCoroutine(Shake(duration, magnitude));
		}

		/// <summary>
		/// Puts the camera back at initialCameraPos and restores the anchors to their cached
		/// offsets; a scene without MainCamera skips this.
		/// </summary>
		public void StopCameraShake()
		{
			if (MainCamera != null)
			{
				MainCamera.transform.position = initialCameraPos;
				ResetSceneAnchorOffsets();
			}
			StopCoroutine(Shake(1f, 2f));
		}

		/// <summary>
		/// The int overload of Random.Range excludes its upper bound, so the factor is -1 or 0 and
		/// the result is either -baseDamp or 0.
		/// </summary>
		private float GetRandDamp(float baseDamp)
		{
			return ((float)UnityEngine.Random.Range(-1, 1)) * baseDamp;
		}

		/// <summary>
		/// Resets any earlier shake, caches the anchors, and then each frame moves the main camera
		/// by -pos and the anchors by +pos. With magnitude 2, dampStr stays 1 until 75% of the
		/// duration, then falls to 1-2 = -1 at the end; at 87.5% it is 1-0.5*2 = 0. At the end the
		/// camera and anchors are restored.
		/// </summary>
		private IEnumerator Shake(float duration = 1f, float magnitude = 2f)
		{
			StopCameraShake();
			this.CacheSceneAnchors();
			float elapsed = 0.0f;
			while (elapsed < duration)
			{
				elapsed += Time.unscaledDeltaTime;
				float percentComplete = elapsed / duration;
				float dampStr = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f) * magnitude;
				Vector2 pos = new Vector2(this.GetRandDamp(dampStr), this.GetRandDamp(dampStr));
				UnityEngine.Camera.main.transform.position = initialCameraPos - (Vector3)pos;
				IncrementSceneAnchorOffsets(pos);
				yield return null;
			}
			MainCamera.transform.position = initialCameraPos;
			this.ResetSceneAnchorOffsets();
			yield break;
		}

		/// <summary>
		/// Records every child camera anchor and, at the same index, its current pixel offset;
		/// later resets and increments rely on that pairing.
		/// </summary>
		protected virtual void CacheSceneAnchors()
		{
			sceneAnchors = this.GetAllChildrenWidgetRecursive<tk2dCameraAnchor>(this.gameObject);

			sceneAnchorOffsets = new System.Collections.Generic.List<Vector2>(sceneAnchors.Count);
			foreach (var anchor in sceneAnchors)
			{
				this.sceneAnchorOffsets.Add(anchor.AnchorOffsetPixels);
			}
		}

		/// <summary>
		/// Restores each anchor's cached offset; nothing happens before the first
		/// CacheSceneAnchors.
		/// </summary>
		protected virtual void ResetSceneAnchorOffsets()
		{
			if (this.sceneAnchorOffsets != null && this.sceneAnchors != null)
			{
				for (int i = 0; i < this.sceneAnchors.Count; i++)
				{
					this.sceneAnchors[i].AnchorOffsetPixels = this.sceneAnchorOffsets[i];
				}
			}
		}

		/// <summary>
		/// Offsets are set from the cached originals plus the increment, not added up, so each
		/// frame's shake replaces the previous one instead of drifting.
		/// </summary>
		protected virtual void IncrementSceneAnchorOffsets(Vector2 increment)
		{
			if (this.sceneAnchorOffsets != null && this.sceneAnchors != null)
			{
				for (int i = 0; i < this.sceneAnchors.Count; i++)
				{
					this.sceneAnchors[i].AnchorOffsetPixels = this.sceneAnchorOffsets[i] + increment;
				}
			}
		}

		/// <summary>
		/// Count of active blocks; IsInputBlocked is true while it is above zero.
		/// </summary>
		private int blockedInputMutex = 0;

		public void BlockInputMutex()
		{
			blockedInputMutex = System.Math.Max(0, blockedInputMutex + 1);
		}

		/// <summary>
		/// Clamped at zero, so extra unblocks cannot push the count negative. For example, two
		/// blocks then three unblocks leave 0, not -1.
		/// </summary>
		public void UnblockInputMutex()
		{
			blockedInputMutex = System.Math.Max(0, blockedInputMutex - 1);
		}

		/// <summary>
		/// Adds one block and starts a coroutine that removes it after blockTime seconds. Two calls
		/// overlap as two separate blocks.
		/// </summary>
		public void BlockInput(float blockTime)
		{
			BlockInputMutex();
			StopCoroutine(BlockInpuCorutine(blockTime));
			StartCoroutine(BlockInpuCorutine(blockTime));
		}

		private IEnumerator BlockInpuCorutine(float blockTime)
		{
			yield return new WaitForSeconds(blockTime);
			UnblockInputMutex();
			yield break;
		}

		private tk2dTextMesh versionLabel;

		public GameObject NotifyIconTemplate;
	}
}
