/*
 * Queues scene changes and runs them one at a time as coroutines: each travel covers the screen
 * with a fading dim and/or a loading popup, lets OnPreTravelBlocked subscribers hold the load,
 * loads the scene asynchronously, waits for the GameController to report the new scene and for
 * that scene's completion tasks, then uncovers the screen and calls the config's callback.
 * TravelToScene enqueues, ProcessTravelQueue starts a worker for the queue head, and the worker's
 * completion dequeues and recurses. The static interrupt flag is shared by all of these: it cuts
 * the waits short and is cleared after each worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TaldaRio
{
	public class Traveler : PersistentSingleton<Traveler, ShowInHierarchy>
	{

		/// <summary>
		/// Tag under which the loading popup is opened and checked for, so at most one tagged popup
		/// is opened by ShowLoadingPopup.
		/// </summary>
		public const string	LOADING_POPUP_TAG				=	"Game.Travel.LoadingPopup";
		public const string DEFAULT_LOADING_MSG				=	"PopupLoading.loading";
		
		
		private TravelState travelState;
		private static bool interrupt;

		public enum TravelState
		{
			Intro,
			Outro
		}
		
		public delegate bool PreTravelBlockedDelegate(TravelConfig travelData);
		public static event PreTravelBlockedDelegate OnPreTravelBlocked;

		public class TravelStyle
		{
			public readonly int			FadeTime;
			public readonly Color		FadeColor;
			public readonly bool		ShowLoading;
			public string				LoadingMsg;
			
			public TravelStyle(int fadeTime, Color fadeColor, bool showLoading, string loadingMsg=null)
			{
				this.FadeTime					=	fadeTime;
				this.FadeColor					=	fadeColor;
				this.ShowLoading				=	showLoading;
				// A null or empty message falls back to the localized default text.
				this.LoadingMsg					=	!string.IsNullOrEmpty(loadingMsg) ? loadingMsg : Locales.Instance.Get(DEFAULT_LOADING_MSG);
			}
		}
		
		public class TravelConfig
		{
			public readonly string				SceneName;
			public readonly bool				WaitForGlobalServices;
			public readonly TravelStyle			Style;
			public readonly Action				OnFinished;
			public readonly bool				Interrupt;

			private TravelConfig(string sceneName, Action onFinished, bool waitForGlobalServices, TravelStyle style, bool interrupt = false)
			{
				this.SceneName					=	sceneName;
				this.WaitForGlobalServices		=	waitForGlobalServices;
				this.Style						=	style;
				this.OnFinished					=	onFinished;
				this.Interrupt					= 	interrupt;
			}

			private TravelConfig(string sceneName, Action onFinished, bool waitForGlobalServices, bool interrupt = false)
			{
				this.SceneName					=	sceneName;
				this.WaitForGlobalServices		=	waitForGlobalServices;
				// Default style: fade time 1, black, loading popup shown.
				this.Style						=	new TravelStyle(1, Color.black, true);
				this.OnFinished					=	onFinished;
				this.Interrupt					= 	interrupt;
			}


			/// <summary>
			/// Overwrites the message on this config's Style object and returns the config for
			/// chaining; a null or empty key keeps the current message.
			/// </summary>
			public TravelConfig SetMessage(string localeKey, params object[] args)
			{
				if (!string.IsNullOrEmpty(localeKey))
				{
					Style.LoadingMsg = Locales.Instance.Get(localeKey, args);
				}
				return this;
			}

			public static TravelConfig Default(string sceneName, Action onFinsihed=null, bool waitForGlobalServices = true)
			{
				return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices);
			}
			
			public static TravelConfig Transparent(string sceneName, Action onFinsihed=null, bool waitForGlobalServices = false)
			{
				return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices, new TravelStyle(0, Color.black, false));
			}
			
			
			/// <summary>
			/// Force travels set the static interrupt flag when submitted, which cuts short the
			/// waits of the travel already running.
			/// </summary>
			public static TravelConfig Force(string sceneName, Action onFinsihed=null, bool waitForGlobalServices = false)
			{
				return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices, true);
			}
		}
               
		
		/// <summary>
		/// The head of the queue is the travel currently running; it stays queued until its worker
		/// finishes.
		/// </summary>
		private readonly Queue<TravelConfig>	pendingTravels				=	new Queue<TravelConfig>(2);
		private TravelStyle					introStyle;


		public static bool IsTraveling { get; private set; }
		public static bool IsPreparingScene { get; private set; }

		public static void TravelToScene(TravelConfig travelData)
		{
			if (Instance != null)
			{
				if (travelData.Interrupt)
					interrupt = true;
				PSLog.D(CommonLogCategories.Traveler).Invoke(PSLog.Format(CommonLogCategories.Traveler, "TravelToScene: {0}", travelData.SceneName));
				Instance.TravelTo(travelData);
			}
		}


		/// <summary>
		/// Only clears flags; the running worker is not stopped, but its wait loops exit and the
		/// queue moves on.
		/// </summary>
		public static void Interrrupt()
		{
			if (Instance != null)
			{
				interrupt = true;
				IsTraveling = false;
				IsPreparingScene = false;
			}
		}

		private void TravelTo(TravelConfig travelData)
		{
			pendingTravels.Enqueue(travelData);
			// A count of 1 means the queue was idle; otherwise the running chain will reach this
			// entry after the current one.
			if (pendingTravels.Count == 1)
			{
				ProcessTravelQueue();
			}
		}


		private void ProcessTravelQueue()
		{
			PSLog.D(CommonLogCategories.Traveler).Invoke(PSLog.Format(CommonLogCategories.Traveler, "Processing Queue: {0}", pendingTravels.Count <= 0 ? "End" : pendingTravels.Peek().SceneName));

			if (pendingTravels.Count == 0)
			{
				IsPreparingScene = false;
				return;
			}

			// Peek rather than Dequeue keeps the count at 1 or more while working, which the check
			// after loading relies on.
			StartCoroutine(TravelToWorker(pendingTravels.Peek(), () =>
			{
				interrupt = false;
				pendingTravels.Dequeue();
				ProcessTravelQueue();
			}));
		}

		private IEnumerator TravelToWorker(TravelConfig travelData, Action onTravelFinished)
		{
			string prevScene = SceneManager.GetActiveScene().name;
			
			GameController gameController = GameController.Instance;
			// Any Outro state left from an earlier travel is reset, so the intro below runs for
			// every travel.
			if (travelState == TravelState.Outro)
			{
				travelState = TravelState.Intro;
			}
			if (travelState == TravelState.Intro)
			{
				if (gameController != null)
				{
					gameController.NotifyTravelStart(prevScene, travelData.SceneName);
				}
				
				IsTraveling = true;
                PSLog.D(CommonLogCategories.Traveler).Invoke(PSLog.Format(CommonLogCategories.Traveler, "Performing Travel Into"));
				yield return StartCoroutine(PerformIntro(travelData));
				travelState = TravelState.Outro;
			}


			PSLog.L(CommonLogCategories.Traveler).Invoke(PSLog.Format(CommonLogCategories.Traveler, "Loading scene: {0}", travelData.SceneName));

			do
			{
				bool isTravelBlocked = false;
				// Rechecked every frame: subscribers are asked in order, the first to return true
				// blocks this frame, and loading starts on the first frame none does.
				Delegate[] delegates = OnPreTravelBlocked?.GetInvocationList();
				if (delegates != null)
				{
					for (int i = 0; i < delegates.Length; i++)
					{
						PreTravelBlockedDelegate method = delegates[i] as PreTravelBlockedDelegate;
						if (method != null)
						{
							if (method(travelData))
							{
								isTravelBlocked = true;
								break;
							}
						}
					}
				}
				if (isTravelBlocked)
				{
					yield return null;
				}
				else
				{
					break;
				}
				
			} while (true);

			// Cleared so the wait after loading can see the new scene register itself.
			if (gameController != null)
			{
				gameController.CurrentScene = null;
			}				
			
			Resources.UnloadUnusedAssets();
			GC.Collect();
			
			
			yield return Redirector.LoadSceneAsync(travelData.SceneName);
			GC.Collect();
			
                       
			// With no GameController there is no wait; an interrupt also ends it.
			while (gameController != null && gameController.CurrentScene == null && !interrupt)
				yield return null;
				
			PSLog.L(CommonLogCategories.Traveler).Invoke(PSLog.Format(CommonLogCategories.Traveler, "Scene Loaded: {0}", travelData.SceneName));
			// When more travels are queued, setup and the outro are skipped, leaving the cover up
			// and IsTraveling true for the next worker.
			if (pendingTravels.Count == 1)
			{
				if (travelState == TravelState.Outro)
				{
					if (gameController && gameController.CurrentScene != null)
					{
						IsPreparingScene = true;
						bool sceneSetupFinished = false;
						// The try/catch ensures sceneSetupFinished is set even if the scene's
						// handlers throw; otherwise the wait below would never end.
						gameController.CurrentScene.StartTravelCompleteTasks(()=> 
							{
								try
								{
									if (gameController && gameController.CurrentScene != null)
									{
										gameController.CurrentScene.TravelTransitionFinished();
										gameController.ConsumeInitialConnection();
									}
								}
								catch (Exception e)
								{
									PSLog.F(CommonLogCategories.Traveler).Invoke(PSLog.Format(CommonLogCategories.Traveler, "Scene travel finished with errors: {0}", e));	
								}
								
								sceneSetupFinished = true;
							});
							
						
						while (!sceneSetupFinished && !interrupt)
							yield return null;

						Resources.UnloadUnusedAssets();
						GC.Collect();
					
						// On interrupt the outro and OnFinished are skipped.
						if (!interrupt)
						{
							if (gameController)
							{
								gameController.NotifyTravelComplete(prevScene, travelData.SceneName);
							}
							
							
							
							PSLog.D(CommonLogCategories.Traveler).Invoke(PSLog.Format(CommonLogCategories.Traveler, "Performing Travel Outro"));
							yield return StartCoroutine(PerformOutro());
							IsTraveling = false;

							if (travelData.OnFinished != null)
							{
								travelData.OnFinished();
							}
						}
					}
				}
			}
			onTravelFinished();
			yield return null;
		}

		private IEnumerator PerformIntro(TravelConfig travelData)
		{
			introStyle = travelData.Style;			
			// Counts the two cover tasks, popup and dim; each finishing or skipped task subtracts
			// one. Example: ShowLoading true with FadeTime 0 opens the popup with its own dim, the
			// dim is skipped (2 to 1), and the popup's intro brings it to 0.
			int introTasks = 2;
			if (introStyle.ShowLoading)
			{
				// The popup applies its own dim only when there is no separate fade.
				ShowLoadingPopup(()=> --introTasks, introStyle.LoadingMsg, introStyle.FadeTime <= 0);
			}
			else
			{
				introTasks -= 1;
			}
			
			if (introStyle.FadeTime > 0)
			{
				ShowLoadingDim(()=> --introTasks, introStyle.FadeTime);
			}
			else
			{
				introTasks -= 1;
			}
			
			while (introTasks > 0 || (travelData.WaitForGlobalServices && !GameController.GetInstance().globalSerivicesStarted)) yield return null;
			Popup.ResetDepth();
		}

		private IEnumerator PerformOutro()
		{
			// Only the popup's close is awaited; the dim fades out on its own.
			int introTasks = 1;
			HideLoadingPopup(()=> --introTasks);
			HideLoadingDim();
			while (introTasks > 0) yield return null;
		}
		
		private PopupLoading loadingPopup;
		public void ShowLoadingPopup(Action onFinished, string message = null, bool applyDim=true)
		{
			// Without a current scene, or with the popup already open, onFinished runs at once so
			// the intro counter is not left waiting.
			Scene scene = GameController.Instance ? GameController.Instance.CurrentScene : null;
			if (scene != null && !scene.IsPopupOpen<PopupLoading>(LOADING_POPUP_TAG))
			{
				scene.OpenPopup<PopupLoading>((popup) =>
				{
					popup.SetDim(applyDim);
					popup.SetText(message ?? Locales.Instance.Get(DEFAULT_LOADING_MSG), String.Empty);
					// Kept alive across the scene load it covers.
					DontDestroyOnLoad(popup.gameObject);
					loadingPopup = popup;
					loadingPopup.OnIntroFinished += p=>onFinished();
				}, null, LOADING_POPUP_TAG);
			}
			else
			{
				onFinished();
			}
		}

		public void HideLoadingPopup(Action onFinished=null)
		{
			// One that is already closing (a scene closed it) may have passed its OnPreDestroy: waiting for it could hang the travel.
			if (loadingPopup && !loadingPopup.IsClosing)
			{
				// The callback fires when the popup is about to be destroyed; the reference is
				// dropped right away so a later show opens a fresh popup.
				loadingPopup.OnPreDestroy += (p) => { if (onFinished != null) onFinished(); };
				loadingPopup.Close();
				loadingPopup = null;
			}
			else if (onFinished != null)
			{
				onFinished();
			}
		}


		GameObject loadingDim;
		public void ShowLoadingDim(Action onFinished, float fadeTime = 1f)
		{
			// Any earlier dim is destroyed so only one exists.
			try
			{
				if(loadingDim!=null)
				{
					Destroy(loadingDim);
					loadingDim = null;
				}
			}finally{loadingDim = null;}
			
			// A white 1x1 texture that the renderer's color tints; it starts as fully transparent
			// black and the fade-in action runs from there.
			Color c = new Color(1f, 1f, 1f, 1);
			Texture2D		t				=	new Texture2D(1,1);
			t.SetPixel(0,0, c);
			t.Apply();
			
			loadingDim						=	new GameObject("TravelerLoadingDim");
			loadingDim.tag					=	"TransitionManager";
			loadingDim.transform.parent		=	transform;
			SpriteRenderer sprRender		=	loadingDim.AddComponent<SpriteRenderer>();
			Rect rect						=	new Rect(0, 0, t.width, t.height);
			// One pixel per unit makes the sprite one world unit wide, so the scale below equals
			// the screen extents.
			Sprite sprite					=	Sprite.Create(t, rect, new Vector2(0.5f, 0.5f), 1);

			sprRender.sortingLayerName			=	"System popups";
            sprRender.sortingOrder				=	0;
			sprRender.material.mainTexture		=	t;
			sprRender.sprite					=	sprite;
			Color transparentColor				=	Color.black;
			transparentColor.a					=	0f;
			sprRender.color						= 	transparentColor;

			Vector3 coordsScreen			=	new Vector3(0f, 0f, 0f);
			loadingDim.transform.position	=	coordsScreen;
			// Requires an object named GameCamera carrying a tk2dCamera.
			tk2dCamera										tk2D	=	GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
			loadingDim.transform.localScale					=	new Vector3(tk2D.ScreenExtents.width, tk2D.ScreenExtents.height, 1f);
			Node screenDim									=	loadingDim.AddComponent<Node>();
			NodeActionFadeIn DimIn							=	new NodeActionFadeIn(fadeTime);
			// onFinished runs when the fade-in action completes, which is what the intro counter
			// waits for.
			screenDim.RunAction(DimIn.OnFinish((a) => onFinished()));
		}
		
		public void HideLoadingDim(Action onFinished=null)
		{
			if (loadingDim != null)
			{
				Node screenDim								=	loadingDim.GetComponent<Node>();
				// Uses the fade time of the most recent intro; the dim object is destroyed after
				// the fade-out, then onFinished runs.
				NodeActionFadeOut DimOut						=	new NodeActionFadeOut(introStyle.FadeTime);
				NodeActionInvoke DestroyObject					=	new NodeActionInvoke(() =>
				{
					Destroy(loadingDim);
				});
				NodeActionSequence DimSeq						=	new NodeActionSequence(DimOut, DestroyObject);
				
				screenDim.RunAction(DimSeq.OnFinish((a) =>
				{
					if (onFinished != null) onFinished();
				}));
			}
			else if (onFinished != null)
			{
				onFinished();
			}
		}
		
	}
}
