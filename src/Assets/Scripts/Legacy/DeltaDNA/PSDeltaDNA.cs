/*
 * Sends the game's tracking events to the DeltaDNA SDK through DeltaDNAProxy, from one persistent
 * singleton. Each completed login starts the SDK for the player's id if the enabled flag, keys and
 * URLs allow it. A login with a different id restarts it, and stopping sends gameEnded first. Once
 * started, it sends newPlayer on the first run of this install, then gameStarted and clientDevice.
 * After that, callers use SendEvent or SendUiInteractionEvent. Every event gets a platform
 * parameter, and events are dropped with a warning while the SDK is not started.
 */
using System;

using TaldaRio.Extensions;

namespace TaldaRio.DeltaDNA
{
    /// <summary>
    /// Abstraction layer for Delta DNA.
    /// Usually you want to send all tracking events via PSDeltaDNA to log everything in same way all over the codebase.
    /// </summary>
    public class PSDeltaDNA : PersistentSingleton<PSDeltaDNA, HideInHierarchy>
    {
        private static readonly string PF_KEY_FIRST_RUN = "DDSDK_FIRST_RUN";
        private static readonly CommonLogCategories LOG_CATEGORY = CommonLogCategories.Tracking;

        /// <summary>
        /// Proxy obtained once, when the component is constructed; every SDK call, device property
        /// and log name goes through it.
        /// </summary>
        private DeltaDNAProxy proxy = DeltaDNAProxy.Instance;
		/// <summary>
		/// True only between a successful StartSdk and the next StopSdk; SendEvent drops events
		/// while it is false.
		/// </summary>
		private bool started;
		/// <summary>
		/// Player id the running session was started with, compared on each later login to detect a
		/// change of account.
		/// </summary>
		private long prevId;

        #region Initialization 
        
        protected override void OnStart ()
        {
			// The SDK starts on login rather than here because it is keyed on the player id; every
			// later login runs StartSdk again.
			GameController.Instance.OnLoginCompleted += OnLoginCompleted;
        }
        
        private void OnLoginCompleted()
        {
            StartSdk();
        }
        
        protected override void OnShutdown()
        {
            PSLog.D(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] Shutting down", proxy.Name));
            
            StopSdk();
            
            base.OnShutdown();
        }

		private void StartSdk()
		{
			// Tracking stays off unless this global flag is present and true.
			bool enabled = GameController.GetGlobalFlag("tracking.deltadna.enabled", defaultValue: false);

			if (!enabled)
			{
				return;
			}

			var id = GameController.Instance.Client.GetPlayerTalsavikId();

			// A repeat login with the same id keeps the running session; a different id ends it
			// first, sending gameEnded for the old player, then starts a new one below.
			if (started)
			{
				if (id == prevId)
				{
					return;
				} 
				else
				{
					StopSdk();
				}
			}

			// Debug builds read the key stored under tracking.deltadna.key_dev and run the SDK in
			// debug mode; release builds read key_pro.
			var isDevEnv = UnityEngine.Debug.isDebugBuild;
			var env = isDevEnv ? "dev" : "pro";
			var key = GameController.GetGlobalString("tracking.deltadna.key_" + env);
			var collectUrl = GameController.GetGlobalString("tracking.deltadna.collect_url");
			var engageUrl = GameController.GetGlobalString("tracking.deltadna.engage_url");

			// If Check fails the SDK is not started and started stays false, so every SendEvent
			// only logs a warning until a later login passes.
			if (Check(env, key, collectUrl, engageUrl, id))
			{
                proxy.DebugMode = isDevEnv;

                proxy.ClientVersion = ProjectSettings.GetPlatformSettings().BundleVersion;

                PSLog.D(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] DebugMode = {1}", proxy.Name, proxy.DebugMode));
                PSLog.D(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] ClientVersion = {1}", proxy.Name, proxy.ClientVersion));
                
                // The proxy's own newPlayer, gameStarted and clientDevice events are switched off
                // because TriggerDefaultEvents sends its versions with extra parameters.
                proxy.OnFirstRunSendNewPlayerEvent = false;
                proxy.OnInitSendGameStartedEvent = false;
                proxy.OnInitSendClientDeviceEvent = false;
                
                proxy.StartSdk(key, collectUrl, engageUrl, id.ToString());

				// started must be set before TriggerDefaultEvents, since SendEvent discards events
				// while it is false.
				started = true;
				prevId = id;

				TriggerDefaultEvents();
			}
        }

        private void StopSdk()
        {
			if (started)
			{
                // gameEnded is sent before stopping, while started is still true, so it is not
                // discarded.
                SendGameEndedEvent();

                proxy.Map(instance => instance.StopSdk());

				started = false;
			}
        }
		
		/// <summary>
		/// Checks the id, then the key, then the collect URL, then the engage URL; the first
		/// failure logs a warning naming it and returns false. An id of 0 or below is rejected.
		/// </summary>
		private bool Check(string env, string key, string collectUrl, string engageUrl, long id)
		{
			if (id <= 0)
			{
                PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] Invalid Talsavik ID: {1}", proxy.Name, id));
				return false;
			}
			
			if (string.IsNullOrEmpty(key))
			{
                PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] key_{1} not found", proxy.Name, env));
				return false;
			}
			
			if (string.IsNullOrEmpty(collectUrl))
			{
                PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] collect_url not found", proxy.Name));
				return false;
			}

			if (string.IsNullOrEmpty(engageUrl))
			{
                PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] engage_url not found", proxy.Name));
				return false;
			}
			
			return true;
		}
		
        #endregion

        #region SendEvent
        
        public void SendEvent(string name, EventBuilder eventBuilder = null)
        {
            if (started)
            {
                if (eventBuilder == null)
                {
                    eventBuilder = new EventBuilder();
                }

                // Each event gets the proxy's platform name in upper case, added to the caller's
                // builder itself.
                var platform = proxy.Platform.ToString().ToUpperInvariant();

				eventBuilder.AddParam("platform", platform);

                proxy.Map(instance =>
                    {
                        instance.RecordEvent(name, eventBuilder);
                        
                        PSLog.D(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] Sent event: {1}", proxy.Name, name));
                    });
            }
            else
            {
                PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] SDK not started", proxy.Name));
            }
        }

        #endregion

        #region Default events
        
        private void TriggerDefaultEvents()
        {
            // The flag defaults to 1 and is cleared before sending, so newPlayer goes out once per
            // preference store, not once per player id.
            if (Prefs.Get(PF_KEY_FIRST_RUN, 1) > 0)
            {
                Prefs.Set(PF_KEY_FIRST_RUN, 0);
                SendNewPlayerEvent();
            }
            SendGameStartedEvent();
            SendClientDeviceEvent();
        }
        
        private void SendNewPlayerEvent()
        {
            var eventBuilder = new EventBuilder()
                .AddParam("userCountry", proxy.CountryCode);

            AddUserCreditsAndCoins(eventBuilder);

            SendEvent("newPlayer", eventBuilder);
        }
        
        private void SendGameStartedEvent()
        {
            // Missing push identifiers only log a warning; gameStarted is still sent with whatever
            // values the proxy holds.
            if (proxy.Platform == ProjectSettings.SupportedPlatforms.Ios &&
                string.IsNullOrEmpty(proxy.PushNotificationToken))
            {
                PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] No Apple push notification token set, sending push notifications to iOS devices will be unavailable.", proxy.Name));
            }
            
            if (proxy.Platform == ProjectSettings.SupportedPlatforms.Android && 
                string.IsNullOrEmpty(proxy.AndroidRegistrationID))
            {
                PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[{0}] No Android registration id set, sending push notifications to iOS devices will be unavailable.", proxy.Name));
            }
            
            var eventBuilder = new EventBuilder()
                .AddParam("clientVersion", proxy.ClientVersion)
                .AddParam("pushNotificationToken", proxy.PushNotificationToken)
                .AddParam("androidRegistrationID", proxy.AndroidRegistrationID)
                .AddParam("userLocale", proxy.Locale);

            SendEvent("gameStarted", eventBuilder);
        }

        private void SendClientDeviceEvent()
        {
            var eventBuilder = new EventBuilder()
                .AddParam("deviceName", proxy.DeviceName)
                .AddParam("deviceType", proxy.DeviceType)
                .AddParam("hardwareVersion", proxy.DeviceModel)
                .AddParam("operatingSystem", proxy.OperatingSystem)
                .AddParam("operatingSystemVersion", proxy.OperatingSystemVersion)
                .AddParam("manufacturer", proxy.Manufacturer)
                .AddParam("timezoneOffset", proxy.TimezoneOffset)
                .AddParam("userLanguage", proxy.LanguageCode);

            SendEvent("clientDevice", eventBuilder);
        }
        
        private void SendGameEndedEvent()
        {
			var eventBuilder = new EventBuilder();
			
			AddUserCreditsAndCoins(eventBuilder);
			
            SendEvent("gameEnded", eventBuilder);
        }

        public void SendUiInteractionEvent(string uiAction, string uiLocation, string uiName, string uiType)
		{
			var eventBuilder = new EventBuilder()
				.AddParam("UIName", uiName)
				.AddParam("UIType", uiType)
				.AddParam("UIAction", uiAction)
				.AddParam("UILocation", uiLocation);
			// uiInteraction carries the A/B group and level as well as coins and credits.
			AddUserInteractionParameters(eventBuilder);
			
			AddUserCreditsAndCoins(eventBuilder);
			
			SendEvent("uiInteraction", eventBuilder);
		}

		private void AddUserCreditsAndCoins(EventBuilder builder)
		{
			var user = GameClient.Instance.Player.UserVariables;

			builder
				.AddParam("userCoins", user.Coins)
				.AddParam("userCredits", user.Credits);
		}
		
		private void AddUserInteractionParameters(EventBuilder builder)
		{
			var user = GameClient.Instance.Player.UserVariables;
			
			builder
				.AddParam("userType", user.TestABIsPlayerA() ? "A" : "B")
				.AddParam("userLevel", user.Level);
		}
        
        #endregion
    }
}
