/*
 * Abstract base for multiplayer game scenes that holds seat, turn and lifecycle state for
 * subclasses to fill, and adds game-only behaviour on top of Scene. On awake it asks for a server
 * time update and wires the tips button. On start it replays any cached player-status command and
 * shows game-zone campaigns. Double-or-nothing extension messages open a popup when a positive
 * next prize arrives, and execution results go to that popup. Tip currency deletions become a
 * sound plus a random localized toast, and an unhandled back press opens the exit popup.
 */
using Sfs2X.Entities.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TaldaRio.Extensions;
using UnityEngine;
using Sfs2X.Requests;
using TaldaRio;

namespace TaldaRio
{
    public abstract class BaseGameScene : Scene
    {
        protected byte currentGameState;
        /// <summary>
        /// Byte used as an index into PlayerList and compared against playerPosition to decide
        /// whose turn it is.
        /// </summary>
        protected byte currentTurn; //current_player (current turn)
        protected byte currentStep; //current_step

        protected bool gameStarted;
        protected bool gameEnded;
        /// <summary>
        /// Starts true and is passed to PopupExitGame.Init when the exit popup opens.
        /// </summary>
        protected bool gameStopped = true;

        /// <summary>
        /// Index into PlayerList; any value outside the list, such as -1, makes LocalPlayer return
        /// null.
        /// </summary>
        protected int playerPosition; //actor position in the current game
        protected int numPlayersGame; //number of current players in the game
        protected int maxPlayersGame; //number of max players in the game

        protected float roomTimeTurn; //turn timer

        protected bool requestActive; //blocking user requests

        /// <summary>
        /// Records the argument of the latest ExitGame call.
        /// </summary>
        protected bool bLogoutOnRoomExit;

        public bool HasManualAbsent = true;

        public bool HasChatButton = true;
        public bool HasMultiLocaleChat = true;

        /// <summary>
        /// Filled lazily from locale keys by UpdatePalomasMessages and kept once it holds at least
        /// one entry.
        /// </summary>
        public List<string> PalomasMessages = new List<string>();

        public long turnTimeGoal { get; protected set; }
        public long turnTimeProgressLeft { get; protected set; }
        public long turnTimeStart { get; protected set; }

        public bool IsGameStarted()
        {
            return gameStarted;
        }

        public bool IsGameStopped()
        {
            return gameStopped;
        }

        public bool IsGameEnded()
        {
            return gameEnded;
        }

        public UserVariables LocalPlayer
        {
            get
            {
                if (playerPosition >= 0 && playerPosition < PlayerList.Count)
                    return PlayerList[playerPosition];
                return null;
            }
        }

        public UserVariables CurrentPlayer
        {
            get
            {
                // currentTurn is a byte and never negative, so only the upper bound can reject it,
                // returning null when it is at or past PlayerList.Count.
                if (currentTurn >= 0 && currentTurn < PlayerList.Count)
                    return PlayerList[currentTurn];
                return null;
            }
        }

        /// <summary>
        /// Builds a new list on each call, keeping PlayerList order and skipping every entry whose
        /// TalsavikId is 0.
        /// </summary>
        public List<UserVariables> GetUsableUserVariablesList()
        {
            List<UserVariables> list = new List<UserVariables>();
            for (int i = 0; i < PlayerList.Count; i++)
                if (PlayerList[i].TalsavikId != 0)
                    list.Add(PlayerList[i]);
            return list;
        }


        protected override string GetChatWidgetName()
        {
            return "GameChat";
        }

        protected override bool OnCheckValidMessage(WidgetChat.LoggedChatMessage msg, string chatLocale)
        {
            // Messages of type 0 pass for any locale while multi-locale chat is on; everything
            // else is left to the base check.
            if ((int)msg.Type == 0 && HasMultiLocaleChat) return true;
            return base.OnCheckValidMessage(msg, chatLocale);
        }

        public override SceneType GetSceneType()
        {
            return SceneType.Game;
        }
        

        public int NumPlayers
        {
            get { return numPlayersGame; }
        }

        public int MaxPlayers
        {
            get { return maxPlayersGame; }
        }

        public int PlayerPosition
        {
            get { return playerPosition; }
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            gameClient.RequestServerTimeUpdate();
            // A tip price of zero or less hides the button; otherwise touching it asks the client
            // for a tip.
            GetChildButton("ButtonTips").Map(b =>
            {
                if (gameClient.GetPalomasTipPrice() <= 0)
                    b.SetActive(false);
                else
                    b.OnTouched = bb => gameClient.PalomasTips();
            });
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Replays a status command the client kept, so player status that arrived before this
            // scene started is still applied.
            if (gameClient.CachedPlayerStatusCommand != null)
                OnReceivedPlayerStatus(gameClient.CachedPlayerStatusCommand);

            StartCoroutine(ShowCampaigns(CampaignZone.Game, false));
        }

        protected override void PlayWelcome(bool initialLogin)
        {
            base.PlayWelcome(initialLogin);
            if (CurrentShouter != null)
                CurrentShouter.QueueShout(CommonShouterKeys.WelcomeGame);
        }

        #region Server commands

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();
            SubscribeToServerExtension("doubleOrNothing.status", OnDoubleOrNothing);
            SubscribeToServerExtension("doubleOrNothing.execute", OnExecuteDoubleOrNothing);

            SubscribeToServerEvent("campaign.grantFastPromo", OnReceivedCampaignGrantFastPromo);
        }

        protected override bool OnReceivedDeleteCurrency(string reason, long amount)
        {
            var result = base.OnReceivedDeleteCurrency(reason, amount);
            // Only reached when the base class did not handle the deletion; the reason is matched
            // case-insensitively, and returning true marks it handled.
            if (!result && reason.Equals("tipsStewardess", StringComparison.OrdinalIgnoreCase))
            {
                OnReceivedPalomasTips(amount);
                return true;
            }
            return result;
        }

        #endregion

        #region Other events

        protected virtual void UpdatePalomasMessages()
        {
            // Reloads only when the list is null or empty, so a locale without matching keys is
            // searched again on every call.
            if (PalomasMessages == null || PalomasMessages.Count == 0)
                PalomasMessages = Locales.Instance.GetMatching(new Wildcard("PalomaTips.Messages.*", RegexOptions.IgnoreCase));
        }

        public string GetPalomasMessage()
        {
            UpdatePalomasMessages();
            // Returns an empty string when no message exists, which makes OnReceivedPalomasTips
            // skip the toast but still play the sound.
            return  (PalomasMessages.Count > 0)
                ? PalomasMessages.PickRandom<string>()
                : String.Empty;
        }

        protected virtual void OnReceivedPalomasTips(long amount)
        {
            AudioManager.Instance.PlaySound("launchTip", false);
            string msg = this.GetPalomasMessage();
            if(!string.IsNullOrEmpty(msg))
                ToastManager.FireInfoToast(Locales.Instance.Get("PalomaTips.Title"), msg);
        }
        #endregion

        #region DoubleOrNothing

        void OnDoubleOrNothing(ISFSObject obj)
        {
            var winl = obj.GetLong("nextWinl");
            // A next prize of 0 or less opens nothing; a positive one opens the popup after a
            // one-second delay.
            if (winl > 0)
            {
                StartCoroutine(OpenDoubleOrNothingPopup(winl, 1));
            }            
        }

        void OnExecuteDoubleOrNothing(ISFSObject obj)
        {
            var result = obj.GetBool("result");
            var winl = obj.GetLong("winl");
            var nextWinl = obj.GetLong("nextWinl");

            // Results go to the popup widget opened by OpenDoubleOrNothingPopup.
            var popup = this.GetWidget<PopupDoubleOrNothing>("PopupDoubleOrNothing");
            popup.HandleResult(result, winl, nextWinl);
        }

        protected virtual IEnumerator OpenDoubleOrNothingPopup(long nextPrize, float delay)
        {
            yield return new WaitForSeconds(delay);
            // Don't open the popup if its already open
            GameObject popup = GameObject.Find("PopupDoubleOrNothing");
            if (null == popup)
            {
                // The same prize is passed as both Init arguments.
                this.OpenPopupUnique<PopupDoubleOrNothing>((p) => p.Init(nextPrize, nextPrize), null, null);
            }                
        }

        #endregion

        #region exit game
        public override bool OnBackButtonPressed()
        {
            bool result = base.OnBackButtonPressed();
            // False from the base means nothing handled the press, so the exit popup opens and the
            // press is reported as handled.
            if (!result)
            {
                ExitGame();
                result = true;
            }
            return result;
        }

        public virtual void ExitGame(bool bPendingLogout = false)
        {
            // Stored before the popup opens.
            bLogoutOnRoomExit = bPendingLogout;
            OpenPopupExitGame();
        }

        protected virtual void OpenPopupExitGame()
        {
            OpenPopup<PopupExitGame>(p => p.Init(gameStopped), null, null);
        }
        #endregion

        #region required functions
        //Event functions
        protected virtual void InitGame(int maxPlayers)
        {
        }

        public bool IsLocalPlayerTurn()
        {
            // currentTurn is a byte, so this resolves to the int overload and compares seat
            // positions rather than ids.
            return IsLocalPlayerTurn(currentTurn);
        }

        public bool IsLocalPlayerTurn(int turn)
        {
            return playerPosition == turn;
        }

        /// <summary>
        /// Compares against the local player's TalsavikId instead of the seat index; for example, a
        /// long turn value of 42 matches only when that id is 42.
        /// </summary>
        public bool IsLocalPlayerTurn(long turn)
        {
            return gameClient.GetPlayerTalsavikId() == turn;
        }
        #endregion

        #region Server events

        protected override void OnReceivedLobbyUserVariables(ServerCommand command)
        {
            // A temporary UserVariables parses the command so the player id, TalsavikId and
            // nickname are cached before the base class handles it.
            UserVariables user = new UserVariables(0);
            user.UpdateUser(command);

            gameClient.SetCachedTalsavikId(user.PlayerId, user.TalsavikId, user.NickName);
            
            base.OnReceivedLobbyUserVariables(command);

            // Checked after the base handler has run; the popup hook below does nothing unless a
            // subclass overrides it.
            if("LEAVE_EMPTY_GAME".Equals(user.EconomicLogType))
            {
                ShowLeaveEmptyGamePopup();
            }
        }

        protected virtual void ShowLeaveEmptyGamePopup()
        {
        }

        #endregion
    }
}
