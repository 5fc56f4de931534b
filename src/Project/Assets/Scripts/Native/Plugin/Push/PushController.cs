/*
 * Registers the device with GCMWrapper, then, once a user id and locale exist, marks itself
 * initialized and reads the advertising id. CreateEndPoint sends the token to the game host to get
 * an endpoint ARN and uid. The service counts as active only when token, initialization and
 * endpoint are all set, and any backend failure unregisters and clears them. Push messages are
 * queued under a lock by AddPendingPushMessage and run in HandleLateUpdate once CanProcessMessages
 * allows it. Inbox notifications and the native message log are passed to the plugin controller's
 * InboxController.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using XUPorterJSON;
using TaldaRio;
using static TaldaRio.UI.UITypes;

namespace PriroVio
{
    public class PushController : MonoBehaviour, IUpdateHandler
    {
        /// <summary>
        /// PlayerPrefs key holding 1 for enabled and 0 for disabled.
        /// </summary>
        public const string EnablePushKey = "ps.config.push.enable";

		#region Device

    	public string DeviceToken { get; private set; }
    	public bool Initialized { get; private set; }
    	public bool HasEndpoint { get; private set; }
    	/// <summary>
    	/// Each part is set by a different step: DeviceToken by the GCMWrapper registration
    	/// callback, Initialized by OnRegistered, and HasEndpoint only by a successful
    	/// CreateEndPoint response.
    	/// </summary>
    	public bool IsServiceActive { get { return Initialized && HasEndpoint && !string.IsNullOrEmpty(DeviceToken); } }

		#endregion

		#region Endpoints

		public string ARN { get; private set; }
		public string UID { get; private set; }
        public string Idfa { get; private set; }

		#endregion

        #region Notifications

        public bool EnableInAppNotifications { get; private set; }

        public bool NotificationsAlwaysEnbaled { get; private set; }

        public bool NotificationsEnabled
        {
            get
            {
                // The default of 1 means notifications count as enabled when the key was never
                // stored.
                return NotificationsAlwaysEnbaled || PlayerPrefs.GetInt(EnablePushKey, 1) == 1;
            }
            set
            {
                // The always-enabled flag overrides the caller, so a false value is stored and
                // sent as true.
                if (NotificationsAlwaysEnbaled)
                    value = true;

                PlayerPrefs.SetInt(EnablePushKey, value ? 1 : 0);
                // The stored preference and the native wrapper are updated together so they stay
                // in step.
                GCMWrapper.EnableNotifications(value);
            }
        }

        #endregion

		#region MonoBehaviour

		private void Start()
		{
			RegisterDevice();

            // Must run after the global flags are readable, since the NotificationsEnabled getter
            // depends on NotificationsAlwaysEnbaled set here.
            SetupNotifications();

		    GameController.RegisterUpdateCallback(this, true);
		}

        public void SetupNotifications()
        {
            NotificationsAlwaysEnbaled = GameController.GetGlobalFlag("game.notifications.alwaysenabled", true);
            EnableInAppNotifications = GameController.GetGlobalFlag("game.notifications.inappenabled", true);
            // Pushes the current effective setting to the native side at startup, combining the
            // persisted preference with the always-enabled flag.
            GCMWrapper.EnableNotifications( NotificationsEnabled );
        }

		private void OnDestroy()
		{
			// Mirrors Start: the device is unregistered before the update callback is removed.
			UnregisterDevice();

			GameController.UnregisterUpdateCallback(this, true);
		}

		#endregion

		#region IUpdateHandler

        /// <summary>
        /// Shared between AddPendingPushMessage and HandleLateUpdate, so every access locks on the
        /// list itself.
        /// </summary>
        private List<PushMessage> pendingMessages = new List<PushMessage>();

		public void HandleUpdate(){}

		public void HandleLateUpdate()
		{
			// Execute runs inside the lock, so AddPendingPushMessage calls wait until the whole
			// pass is done.
			lock (pendingMessages) 
			{
				if (CanProcessMessages() && pendingMessages.Count > 0)
	            {
	                // Walking backwards lets RemoveAt drop an item without shifting entries not
	                // yet visited; messages still Pending stay queued and are tried again on a
	                // later late update.
	                for (int i = pendingMessages.Count - 1; i >= 0; i--)
	                {
	                    PushMessage message = pendingMessages[i];
	                    PushMessage.PushActionResult result = message.Execute();
	                    if (result != PushMessage.PushActionResult.Pending)
	                        pendingMessages.RemoveAt(i);
	                }
	            }
			}            
		}

		#endregion

        #region IUpdate

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return isActiveAndEnabled;
        }
        #endregion

        #region Push

        public bool CanProcessMessages()
        {
            // Messages wait while the service is inactive, a scene travel is under way, there is
            // no current scene or it is the login scene, or the connection has a running job.
            return IsServiceActive && !Traveler.IsTraveling && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null
                && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene != null && !PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsLogin
                && !PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.HasRunningJob();
        }

		#endregion

        #region Device

        public void RegisterDevice()
        {
            PSLog.L(PSPluginLogCategories.PushController)(PSLog.Format(PSPluginLogCategories.PushController, "Registering device for push notifications"));

            // Already active means token, initialization and endpoint are all present, so nothing
            // is reset.
            if (IsServiceActive)
            {
                PSLog.L(PSPluginLogCategories.PushController)(PSLog.Format(PSPluginLogCategories.PushController, "Device already registered"));
                return;
            }

            // Starts from a clean state so a partial earlier registration cannot leave a stale
            // token or flags.
            Clear();

            ProjectSettings projectSettings = ProjectSettings.GetInstance();

            if (string.IsNullOrEmpty(projectSettings.GameSettings.PushNotifications.GoogleConsoleProjectId))
            {
                PSLog.E(PSPluginLogCategories.PushController)(PSLog.Format(PSPluginLogCategories.PushController, "Failed to register, GoogleConsoleProjectId is null"));
                Clear();

                return;
            }

            // Register returning false means registration could not start; otherwise the callback
            // later supplies the token and continues through OnRegistered.
            if (!GCMWrapper.Register((regId) =>
            {
                DeviceToken = regId;

                OnRegistered();

            }, new string[] { projectSettings.GameSettings.PushNotifications.GoogleConsoleProjectId }))
            {
                PSLog.E(PSPluginLogCategories.PushController)(PSLog.Format(PSPluginLogCategories.PushController, "Failed to register, GooglePlayService missing?"));
                Clear();
                return;
            }
        }

        private void CheckForDeviceToken()
        {
            
        }

        public void UnregisterDevice()
        {
            PSLog.L(PSPluginLogCategories.PushController)(PSLog.Format(PSPluginLogCategories.PushController, "Unregistering device from push notifications"));

            // Returns before clearing when OnRegistered has not yet set Initialized, so the native
            // unregister call is skipped in that case.
            if (!Initialized)
            {
                PSLog.L(PSPluginLogCategories.PushController)(PSLog.Format(PSPluginLogCategories.PushController, "Device is not registered"));
                return;
            }

            Clear();

            GCMWrapper.Unregister();
        }

        private void Clear()
        {
            DeviceToken = null;
            Initialized = false;
            HasEndpoint = false;
        }

        private void OnRegistered()
        {
            // Until a user id and locale are available, this retries itself through the plugin
            // controller's deferred action queue rather than failing.
            if (ReadyToStart())
            {
                // Initialized is set even when no advertising id is found; only an error is logged
                // in that case.
                Initialized = true;
                Idfa = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FindAdvertisingId();

                if (Idfa == null)
                {
                    PSLog.E(PSPluginLogCategories.PushController)(PSLog.Format(PSPluginLogCategories.PushController, "Failed to initialize SNS Push notifications because no IDFA could be found!"));
                }
            }
            else
            {
                PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.AddDeferredAction(OnRegistered, 1);
            }
        }

		#endregion

		#region Sign-In

	    public void OnTravelToSceneCompleted(string prevScene, string newScene)
	    {
	        // Arriving at the login scene re-runs registration; RegisterDevice returns early if
	        // the service is already active.
	        if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.GetSceneType() == Scene.SceneType.Login)
	        {
				RegisterDevice();
	        }
	    }

		private bool ReadyToStart()
		{
			// Ready means a nonzero user id and a non-empty locale code.
			return (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser != 0) && !string.IsNullOrEmpty(Singleton<Locales, SingletonNoFeatures>.GetInstance().LocaleCode);
		}

		#endregion

		#region Endpoints


		public void CreateEndPoint(bool isLogin)
		{
			// Without a token and Initialized this defers itself and retries with the same isLogin
			// value until registration has finished.
			if (!string.IsNullOrEmpty(DeviceToken) && Initialized)
			{
				ProjectSettings projectSettings = ProjectSettings.GetInstance();
                string url = string.Format("{0}/api/amazonSNS/createEndPoint/{1}", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdVideoGame);
				Dictionary<string,string> parameters = new Dictionary<string,string>();
				// The user id is sent only for the login endpoint; the device endpoint omits it.
				if(isLogin)
					parameters.Add("idUser", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser.ToString());   
				parameters.Add("idfa", Idfa);
				parameters.Add("environment", ProjectSettings.GetPlatformLabel());
				parameters.Add("gameName", ProjectSettings.GetGameName());
				if (projectSettings.IsAffiliate)
				{
					parameters.Add("idAffiliate", projectSettings.GameSettings.CloneSettings.AffiliateId);
				}
				parameters.Add("locale", Locales.GetInstance().LocaleCode);
				parameters.Add("deviceToken", DeviceToken);

				WWW www = HTTPClient.GetInstance().SendForm(url, parameters, response =>
				{
					if (response.HasError)
					{
						PSLog.E(PSPluginLogCategories.PushController)(PSLog.Format(PSPluginLogCategories.PushController, "Failed to setup SNS Endpoint with backend: {0}", response.DisplayError));

                        // Unregister also resets DeviceToken to null
                        UnregisterDevice();

						return;
					}
                
					Hashtable upsertResult = MiniJsonExtensions.hashtableFromJson(response.Data);
					// The success value is compared as text ignoring case, so both "true" and
					// "True" are accepted; a missing key or unparsable body falls to the else
					// branch.
					if (upsertResult != null && upsertResult.Contains("success") && upsertResult["success"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase))
					{
						Debug.Log(string.Format("SNS Endpoint created: {0}", response.Data));

						// When the response lacks endPointArn or uid, the previous ARN or UID is
						// kept rather than cleared.
						ARN = upsertResult.Contains("endPointArn")? upsertResult["endPointArn"].ToString() : ARN;
						UID = upsertResult.Contains("uid")? upsertResult["uid"].ToString() : UID;
						// This is the last flag IsServiceActive needs, which lets HandleLateUpdate
						// start processing queued messages.
						HasEndpoint = true;
					}
					else
					{
                        // The logged reason falls back to "unknown error" when the body did not
                        // parse or carries no reason.
                        object reason = upsertResult != null && upsertResult.ContainsKey("reason") ? upsertResult["reason"] : "unknown error";
						PSLog.E(PSPluginLogCategories.PushController)(PSLog.Format(PSPluginLogCategories.PushController, "Failed to setup SNS Endpoint with backend: {0}", reason));

                        UnregisterDevice();
					}
				}, 30);

				if (www != null)
				{
					// Logs the request URL with its form fields only when a request object was
					// returned.
					PSLog.L(PSPluginLogCategories.PushController)(PSLog.Format(PSPluginLogCategories.PushController, "Creating SNS {0} Endpoint: {1}?{2}", !isLogin ? "Device" : "Login", www.url, parameters.ToUrl()));
				}
			}
			else
			{
				PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.AddDeferredAction(() => CreateEndPoint(isLogin), 1);
			}
		}

		#endregion

		#region Push

		public void AddPendingPushMessage(PushMessage message)
		{
			// Null messages and ones whose action type is UnknownAction are dropped before
			// queueing.
			if (message != null && message.ActionType != PushMessage.PushActionType.UnknownAction)
            {
				lock (pendingMessages) 
				{
					// Contains skips a message already in the queue, so the same message is never
					// executed twice from one enqueue.
					if (!pendingMessages.Contains (message))
						pendingMessages.Add (message);
				}                
            }
		}

		#endregion

        #region Inbox

        public void NotifyPushMessageProcessed(PSMessage<PushMessage> message)
        {
            // Messages already handled natively go to the inbox marked for auto-processing instead
            // of showing a notification.
            if (message != null && message.PayLoad != null && message.PayLoad.IsValid())
            {
                PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.AddMessage(new InboxController.InboxMessage(message.PayLoad).SetAutoProcess(true));    
            }
        }

        public void NotifyPushMessage(PSMessage<PushMessage> message)
        {
            // Shown as an in-app notification only when the global in-app flag is on; otherwise
            // the message is not added to the inbox at all.
            if (message != null && message.PayLoad != null && message.PayLoad.IsValid() && EnableInAppNotifications)
            {
                PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.AddMessage(new InboxController.InboxMessage(message.PayLoad).SetShowNotification(true));    
            }
        }

        public void NotifyNativeInitialized(string message)
        {
            List<InboxController.InboxMessage> messages = new List<InboxController.InboxMessage>();

            Hashtable hash = message.hashtableFromJson();

            // The native side reports its stored message log under ps.push.msglog as a JSON array
            // of objects.
            if (hash.ContainsKey("ps.push.msglog"))
            {
                ArrayList msgLog = hash["ps.push.msglog"] as ArrayList;

                foreach (object obj in msgLog)
                {
                    Hashtable msgHash = obj as Hashtable;
                    // Entries that are not JSON objects are skipped instead of aborting the whole
                    // log.
                    if (msgHash != null)
                    {
                        PushMessage block = new PushMessage(msgHash);
                        InboxController.InboxMessage storedMesage = new InboxController.InboxMessage(block);
                        messages.Add(storedMesage);
                    }
                }

            }

            // The inbox is only updated when at least one message was recovered, and all of them
            // are added in one batch.
            if (messages.Count > 0)
                PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.AddMessages(messages);
        }

        #endregion

    }
}
