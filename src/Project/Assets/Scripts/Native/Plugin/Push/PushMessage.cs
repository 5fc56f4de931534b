/*
 * Wraps one push-notification payload: SerializePayload reads its fields, builds a per-type
 * PushAction and works out where and how the message may run. The inbox and push controllers then
 * call the validity and processing checks (IsValid, CanBeProcessed, IsCorrectLocation) before
 * Execute. Execute either opens a confirmation popup through ViewMessage or runs the action, then
 * may send the server callback and Consume the message. Two private flags carry state between
 * these calls: partiallyConsumed, set from the notification hooks, and consumed, set by Consume,
 * which makes any later Execute fail.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

namespace PriroVio
{
    public class PushMessage : PSPayLoad, InboxController.IInboxMessageData
    {
        public enum PushActionResult
        {
            Success,
            Error,
            Pending
        }

        /// <summary>
        /// Numeric codes read from the payload's "action" field. UnknownAction (255) is passed as
        /// the default when the action is read and marks the message as rejected by IsValid and
        /// Execute.
        /// </summary>
        public enum PushActionType
        {
            UnknownAction = 255,
            Message = 0,
            OpenPopup = 1,
            BuyItem = 2,
            PlayNow = 3,
            ServerAction = 4,
            Openlink = 5,
            OpenAppStore = 6,
            Store = 7,
            Gift = 8,
            PlayMatch = 9,
        }

        /// <summary>
        /// Bit flags that can be combined; DEFAULT_FLAGS is 0x1 | 0x2 | 0x4 = 0x7, all three set.
        /// </summary>
        public const int FLAGS_WITH_VIBRATION = 0x1;
        public const int FLAGS_WITH_SOUND = 0x2;
        public const int FLAGS_WITH_LIGHTS = 0x4;
        public const int DEFAULT_FLAGS = 0x7;

        public int ID { get; private set; }
        
        public string UUID { get; private set; }

        public string IDPush { get; private set; }

        public long IDUser { get; private set; }

        public string Promo { get; private set; }

        public string From { get; private set; }

        public string Message { get; private set; }

        public string Title { get; private set; }

        public string Ticker { get; private set; }

        public long Expire { get; private set; }

        public bool ShouldCallBack { get; private set; }

        public bool IsStartupMessage { get; private set; }

        public bool IsViewOnProcess { get; private set; }

        public int Flags { get; private set; }

        public PushActionType ActionType { get; private set; }

        /// <summary>
        /// A bitmask of Scene.SceneType values that is tested with bitwise AND against the current
        /// scene, not a single scene value.
        /// </summary>
        public int Location { get; private set; }

        public Hashtable Data { get; private set; }

        /// <summary>
        /// Chosen in SerializePayload from ActionType. It stays null for Gift, for unmatched values
        /// and when reading the action throws.
        /// </summary>
        private PushAction action;

        public PushMessage(Hashtable hash) : base(hash) { }

        public PushMessage(string json) : base(json) { }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            ID = GetInt("id");
            UUID = GetString("uuid");
            IDPush = GetString("idPush");
            IDUser	= GetLong("idUser");
            Promo = GetString("psPromo");

            From = GetString("from");
            Message = GetString("body");
            Title = GetString("title");
            Ticker = GetString("ticker");

            ShouldCallBack = GetBool("cb");

            Expire = GetLong("expirationDate");

            IsStartupMessage = GetBool("startup");

            // DEFAULT_FLAGS and -1 are passed as the default arguments of GetInt.
            Flags = GetInt("flags", DEFAULT_FLAGS);
            Location = GetInt("location", -1);
            // A missing or non-positive location falls back to the lobby. A location that includes
            // the login scene also gets the lobby bit, so it can still match once the lobby loads.
            if (Location <= 0)
                Location = (int) Scene.SceneType.Lobby;
            if (CheckSceneType(Scene.SceneType.Login))
                Location |= (int) Scene.SceneType.Lobby;

            // Data is never left null, so the later Data.GetString and Data.GetBool calls need no
            // null check.
            Data = GetHash("data");
            if (Data == null)
                Data = new Hashtable();

            try
            {
                ActionType = (PushActionType) GetInt("action", (int) PushActionType.UnknownAction);
                switch (ActionType)
                {
                    case PushActionType.Message:
                    {
                        action = new PushActionMessage(this);
                        break;
                    }

                    case PushActionType.OpenPopup:
                    {
                        action = new PushActionOpenPopup(this);
                        break;
                    }

                    case PushActionType.BuyItem:
                    {
                        action = new PushActionBuyItem(this);
                        break;
                    }

                    case PushActionType.PlayNow:
                    {
                        action = new PushActionPlayNow(this);
                        break;
                    }

                    case PushActionType.ServerAction:
                    {
                        action = new PushActionServerAction(this);
                        break;
                    }

                    case PushActionType.Openlink:
                    {
                        action = new PushActionOpenLink(this);
                        break;
                    }

                    case PushActionType.OpenAppStore:
                    {
                        action = new PushActionOpenAppStore(this);
                        break;
                    }

                    case PushActionType.Store:
                    {
                        action = new PushActionStore(this);
                        break;
                    }
                    case PushActionType.PlayMatch:
                    {
                        action = new PushActionPlayMatch(this);
                        break;
                    }

                    // Gift has no case here, so it lands in default along with any unmatched code.
                    // ActionType keeps that value, but action stays null.
                    default:
                    {
                        Debug.LogWarning(string.Format("No action implementation for type {0}", ActionType));
                        break;
                    }
                }
            }
            catch (InvalidCastException e)
            {
                // Falling back to UnknownAction makes IsValid return false and Execute return
                // Error for this message.
                Debug.LogWarning(string.Format("Invalid action type, using unknown. Message will get rejected. Error {0}", e));
                this.ActionType = PushActionType.UnknownAction;
            }

            // Only startup messages with a non-Message action go through the confirmation popup in
            // ViewMessage, and only when "autoview" is not false (true is passed as the default).
            IsViewOnProcess = IsStartupMessage && ActionType != PushActionType.Message && GetBool("autoview", true);
        }

        public bool IsCorrectLocation()
        {
            // Matches only if Location contains every bit of the current scene type. For example,
            // Location 5 with scene type 4 gives 5 & 4 = 4, a match; scene type 2 gives 0, a
            // mismatch.
            int sceneType = (int)PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.GetSceneType();

            bool res = (((int)Location & sceneType) == sceneType);

            if (!res)
            {
                Warn(string.Format("Invalid push location: SceneType({0}) but providing {1}", sceneType, Location));
            }

            return res;
        }

        public bool CheckSceneType(Scene.SceneType sceneType)
        {
            return ((int) Location & (int) sceneType) == (int) sceneType;
        }

        /// <summary>
        /// An Expire of zero or less means the message never expires; otherwise it is compared
        /// against the current time in milliseconds.
        /// </summary>
        public bool Expired()
        {
            return Expire > 0 && TimeUtils.CurrentTimeMillis() > Expire;
        }

        /// <summary>
        /// Set by ProcessOnNotifation or OnNotify for Message actions. It makes Execute report
        /// Success without calling action.Execute, and makes the callback and consume checks skip
        /// the action.
        /// </summary>
        private bool partiallyConsumed = false;
        private bool consumed = false;
        public PushActionResult Execute()
        {
            // Checks run in a fixed order: the consumed flag, expiry, then location. A wrong
            // location on a startup message returns Pending, so it can be retried later; on other
            // messages it returns Error.
            if (ActionType != PushActionType.UnknownAction)
            {
                if (consumed)
                {
                    Warn("Push message already consumed!");
                    return PushActionResult.Error;
                }

                if (Expired())
                {
                    Warn("Push message expired!");
                    return PushActionResult.Error;
                }

                if (!IsCorrectLocation())
                {
                    PushActionResult code = IsStartupMessage ? PushActionResult.Pending : PushActionResult.Error;
                    return code;
                }

                // A null action skips this block and falls through to the final warning, returning
                // Error.
                if (action != null)
                {
                    if (IsViewOnProcess)
                    {
                        // The popup route returns Success as soon as the popup is opened. The
                        // action itself runs only later, once the user accepts and the message is
                        // queued again.
                        return ViewMessage() ? PushActionResult.Success : PushActionResult.Error;
                    }
                    else
                    {
                        PushActionResult result = partiallyConsumed ? PushActionResult.Success : action.Execute();
                        // Pending results skip both branches, so the message is neither called
                        // back nor consumed and can be executed again.
                        if (result == PushActionResult.Success)
                        {
                            if (IsAutoCallback())
                                ExecuteCallback();

                            if (ConsumeOnProcess())
                                Consume();
                        }
                        else if (result == PushActionResult.Error && ConsumeOnProcess())
                        {
                            // We consume if needed because the notification can not be processed AND execution "failed".
                            // If the user explicitly opens the notification, then consume will get called either when the action
                            // is completed OR attempt to process again if it went wrong earlier (if user enters features)
                            Consume();
                        }

                        return result;
                    }
                }
            }

            Debug.LogWarning(string.Format("Can not execute push action of type {0}, missing implementation", ActionType));
            return PushActionResult.Error;
        }

        /// <summary>
        /// Sends the push identifiers to the game host's callback endpoint. It removes the
        /// "PUSHMESSAGE:" text from the id and adds idUser only when the client has a non-zero user
        /// id.
        /// </summary>
        public void ExecuteCallback()
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>
			{
				{"uuid", UUID},
			    {"idPush", GetId().Replace("PUSHMESSAGE:", string.Empty)}
			};

		    if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser != 0)
				parameters.Add("idUser", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser.ToString());
			parameters.Add("environment", ProjectSettings.GetPlatformLabel());

            PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.Get(string.Format("{0}/api/mailing/pushNotification/callback", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost),
				parameters, null, 30);
		}

        #region Consume

        /// <summary>
        /// The callback needs the payload's "cb" flag. After that, a partially consumed message
        /// always qualifies, and any other message defers to its action.
        /// </summary>
        private bool IsAutoCallback()
        {
            return ShouldCallBack && (partiallyConsumed || action.IsAutoCallback());
        }

        private bool ConsumeOnProcess()
        {
            return partiallyConsumed || action.ConsumeOnProcess();
        }

        /// <summary>
        /// Removes the message from the inbox by IDPush and sets consumed, so any later Execute
        /// returns Error straight away.
        /// </summary>
        public void Consume()
        {
            PersistentSingleton<PSPluginController, ShowInHierarchy >.Instance.InboxController.RemoveMessage(GetId());
            consumed = true;
        }

        #endregion

        #region IInboxMessageData

        public void Init(InboxController.InboxMessage message) {}

        /// <summary>
        /// Prefers the "msg" entry in Data over the top-level body, then runs the text through the
        /// two decoding extensions.
        /// </summary>
        public string GetMessage()
        {
            string msg = Data.GetString("msg");
            if (string.IsNullOrEmpty(msg))
                msg = this.Message;            
            return msg.FromUnicodeToStringByteLevel().FromHtmlEncodeToString();
        }

        public string GetTitle()
	    {
	        string title = Data.GetString("title");
            if (string.IsNullOrEmpty(title))
                title = this.Title;
            return title.FromUnicodeToStringByteLevel().FromHtmlEncodeToString();
        }

        /// <summary>
        /// Each check stops at the first failure and logs why: push controller state, location,
        /// action presence and the action's own check, then the scene-level conditions in
        /// SceneCanProcess.
        /// </summary>
        public bool CanBeProcessed()
        {
            if (!PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.PushController.CanProcessMessages())
            {
                Warn("[Scene] Can not process push because push controller can not process messages.");
                return false;
            }

            if (!IsCorrectLocation())
            {
                Warn("[Scene] Can not process push because the location is invalid");
                return false;
            }

			if (action == null)
			{
				Warn("[Scene] Can not process push because no action was provided");
				return false;
			}

            if (!action.CanBeProcessed())
            {
                Warn(string.Format("[Scene] Can not process push because action '{0}' rejected it.", action));
                return false;
            }

            return SceneCanProcess();
        }

        private bool SceneCanProcess()
        {
            // If true, a system popup will open that will prevent us from showing the popup where we want...
            GameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as GameScene;
            if (gameScene)
            {
                // Any GameScene is blocked while manual absent is active or it is waiting for
                // users. Other scene types skip this check.
                if (gameScene.ManualAbsentActive || gameScene.IsWaitingForUsers)
                {
                    Warn("[GameScene] Can not process push if manual absent is active or the scene is waiting for users to join.");
                    return false;
                }
            }

            if(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsLoadingPopupOpen)
            {
                Warn("[Scene] Can not process push because a loading popup is open.");
                return false;
            }

            // The user check applies to startup messages only here. IsValid does the reverse and
            // exempts startup messages, so they are only rejected once the scene is ready.
            if (IsStartupMessage && !IsValidUser())
            {
                Warn("[Scene] Can not process push because the startup message as an invalid user or is still logging in. Check the log for additional info.");
                return false;
            }

            return true;
        }

        public bool IsValidUser()
        {
            // An IDUser of 0 makes the message valid for any logged-in user.
            return IDUser == 0 || PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser == IDUser;
        }

        public bool IsValid()
		{
		    if (Expired())
		    {
                Debug.Log("Invalid Push Message: expired");
                return false;
            }

		    if (ActionType == PushActionType.UnknownAction)
		    {
                Warn("Invalid Push Message: no action");
		        return false;
		    }

			// A null action does not fail validation here; CanBeProcessed and Execute reject it
			// later.
			if (action != null)
			{
			    if (!action.IsValid())
			    {
                    Warn("Invalid Push Message: invalid action");
                    return false;
                }
            }

			if (!IsValidUser() && !IsStartupMessage)
			{
				Warn(string.Format("Invalid Push Message: wrong user id {0} while {1} was expected.", IDUser, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser));
				return false;
			}

            return true;
		}

		/// <summary>
		/// A Message action whose Data has "toast" set is the only non-persistent kind.
		/// </summary>
		public bool IsPersistent()
        {
            return !(ActionType == PushActionType.Message && Data.GetBool("toast"));
        }

        /// <summary>
        /// Returns false for toast messages, which are handled in OnNotify instead. Non-toast
        /// Message actions are marked partially consumed, so the next Execute treats them as
        /// already run and only does the callback and consume steps.
        /// </summary>
        public bool ProcessOnNotifation()
        {
            bool process = !(ActionType == PushActionType.Message && Data.GetBool("toast"));
            if (process && ActionType == PushActionType.Message)
                partiallyConsumed = true;
            return process;
        }

        public InboxController.MessageType GetMessageType()
        {
            return InboxController.MessageType.Push;
        }

        public string GetId()
        {
            return IDPush;
        }

        /// <summary>
        /// Toast messages get partiallyConsumed here and are queued straight away through
        /// ProcessMessage.
        /// </summary>
        public void OnNotify()
        {
            if (ActionType == PushActionType.Message && Data.GetBool("toast"))
            {
                partiallyConsumed = true;
                ProcessMessage();
            }
        }

        public void OnDelete()
        {
        }

        public bool CanBeDeleted()
        {
            return true;
        }

        /// <summary>
        /// An expired message shows an error and is consumed. A wrong location shows an error keyed
        /// by the lobby or game scene but leaves the message in place. Plain Message actions are
        /// queued directly; any other action asks for confirmation first.
        /// </summary>
        public bool ViewMessage()
        {
            if (Expired())
            {
                ShowError("PushController.Expired", true);
                return false;
            }

            if (!IsCorrectLocation())
            {
                ShowError(string.Format("PushController.Location.{0}", CheckSceneType(Scene.SceneType.Lobby) ? Scene.SceneType.Lobby : Scene.SceneType.Game), false);
                return false;
            }

            if (ActionType == PushActionType.Message)
            {
                ProcessMessage();
                return true;
            }

            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OpenPopup<PopupSystem>(p => p.Init(Message, PopupSystem.CustomType.SimpleMessage, Title, false, (accepted, remember) =>
            {
                if (accepted)
                {
                    // Clearing IsViewOnProcess before queuing makes the next Execute run the
                    // action itself instead of opening this popup again. Declining leaves the
                    // message unchanged.
                    IsViewOnProcess = false;
                    ProcessMessage();
                }
            }));

            return true;
        }

		/// <summary>
		/// Expired messages are reported and consumed. Otherwise the message is handed to the push
		/// controller's pending queue, and Execute runs it from there.
		/// </summary>
		public bool ProcessMessage()
		{
			if (Expired())
			{
                ShowError("PushController.Expired", true);
                return false;
			}

			PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.PushController.AddPendingPushMessage(this);

            return true;
        }

        #endregion

        #region Serialization

		public bool ShouldSerializeToDisk()
		{
			return true;
		}

		/// <summary>
		/// Returns the rawData hashtable held by the base class, not a copy rebuilt from the parsed
		/// properties.
		/// </summary>
		public Hashtable ToHash()
		{
			return rawData;
		}
        
        #endregion

        #region Debug

        /// <summary>
        /// All three log helpers print only in debug builds.
        /// </summary>
        private bool EnableLogs()
		{
			return Debug.isDebugBuild;
		}

		private string BuildLogMessage(string msg)
		{
			// Prefixes each line with ":PUSH:" and the seconds since startup, to help order push
			// events in the log.
			return string.Format(":PUSH: [{0}] => {1}", Time.realtimeSinceStartup, msg);
		}

        private void Log(string msg)
		{
			if (!EnableLogs())
				return;
			Debug.Log(BuildLogMessage(msg));
		}

		private void Warn(string msg)
		{
			if (!EnableLogs())
				return;
			Debug.LogWarning(BuildLogMessage(msg));
		}

		private void Error(string msg)
		{
			if (!EnableLogs())
				return;
			Debug.LogError(BuildLogMessage(msg));
		}

        /// <summary>
        /// The error text is shown only if a scene is loaded. Consume still runs when asked, even
        /// with no scene to show the message in.
        /// </summary>
        private void ShowError(string message, bool consume, bool locale = true)
        {
            Scene currentScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
            if (currentScene != null)
                currentScene.ShowErrorMessage(message, PopupError.FeedbackType.Error, locale);
            if (consume)
                Consume();
        }

        #endregion
    }
}
