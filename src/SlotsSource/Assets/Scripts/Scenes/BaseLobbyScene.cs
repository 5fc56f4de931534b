/*
 * Runs the lobby scene: it shows the online player and game counts, opens the welcome and rate-app
 * popups, reacts to lobby, invite, server-change and tournament server events, and moves to a game
 * scene when a room is joined. Start-up goes OnAwake, then OnStart, then the travel-complete tasks
 * with the campaign wait first, then TravelTransitionFinished, which plays an entry ad, shows
 * rate-limited campaigns and calls PostDelayedStart. Room invites and server-change orders both
 * end in host migration through the shared connection. Every frame OnUpdate checks for an idle ad,
 * using lastInteraction, which input and ads keep resetting.
 */
using TaldaRio.Extensions;
using TaldaRio.Tournaments;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    public class BaseLobbyScene : Scene
    {
        /// <summary>
        /// These three defaults are replaced in OnStart by the project's scene settings. OnRoomJoin
        /// falls back to "GameScene" for any that end up empty.
        /// </summary>
        public string GameSceneName = "GameScene";
        public string TabletGameSceneName = "GameScene";
        public string AspectRatio4x3GameSceneName = "GameScene";

        private tk2dTextMesh labelNumPlayers;
        private tk2dTextMesh labelNumGames;
        /// <summary>
        /// Holds the Time.time of the last touch, mouse press or showing ad. CheckForIdleAd
        /// measures idle time from it.
        /// </summary>
        float lastInteraction;
        
        protected WidgetSpecialOffer specialOffer;

        public override SceneType GetSceneType()
        {
            return SceneType.Lobby;
        }

        protected override string GetChatWidgetName()
        {
            return "LobbyChat";
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Starts the idle clock at scene load, so an idle ad can't fire on the first frame.
            lastInteraction = Time.time;

            labelNumPlayers = GetChildWidget<tk2dTextMesh>("LabelNumPlayers");
            labelNumGames = GetChildWidget<tk2dTextMesh>("LabelNumGames");
            // Both labels must exist. A scene layout lacking either one never shows counts, here
            // or in OnReceivedLobbyPong.
            if (labelNumPlayers != null && labelNumGames != null)
            {
                labelNumPlayers.text = gameClient.LastPLayers.ToString();
                labelNumGames.text = gameClient.LastGames.ToString();
            }
        }

        /// <summary>
        /// Yields one frame at a time until campaignList is set or about 4 seconds of frame time
        /// have passed, whichever comes first.
        /// </summary>
        protected virtual IEnumerator WaitForCampaigns()
        {
            float timer = 0;
            while(campaignList == null && timer < 4)
            {
                yield return null;
                timer += Time.deltaTime;
            }
            if(campaignList == null && timer < 4)
                campaignList = new List<ISFSObject>();
        }

        protected override List<IEnumerator> GetTravelCompleteTasks()
        {
            List<IEnumerator> tasks = base.GetTravelCompleteTasks();
            // Inserted at index 0 so the campaign wait runs before every task the base class
            // supplies.
            tasks.Insert(0, WaitForCampaigns());
            return tasks;
        }

        protected override void PlayWelcome(bool initialLogin)
        {
            base.PlayWelcome(initialLogin);
            // just intro welcome on login, not after a game ends
            if (initialLogin && CurrentShouter != null)
                CurrentShouter.Shout(CommonShouterKeys.Welcome);
        }

        protected override void OnStart()
        {
            base.OnStart();


            ProjectSettings settings = BaseSettings<ProjectSettings>.GetInstance();
            GameSceneName = settings.SceneSettings.GameSceneName;
            TabletGameSceneName = settings.SceneSettings.TabletGameSceneName;
            AspectRatio4x3GameSceneName = settings.SceneSettings.AspectRatio4x3GameSceneName;
            // Both popups run their own feature and state checks, so these calls may open nothing.
            OpenPopupWelcome();
            OpenPopupRateApp();
            
            // if user is running and updating the friends match while re-entering the lobby
            // make sure that the update is done
            if (GameClient.Instance.FeaturesFriends() &&
                Utils.IsEnumFlagPresent(GameController.Instance.PreviousSceneType, SceneType.Game) &&
                FriendListManager.Instance.MatchList.Count() > 0)
                FriendListManager.Instance.RequestMatchList(0, 20);
        }

        /// <summary>
        /// Gives the base class the first chance to handle Back. If it doesn't, the Android
        /// activity is sent to the background instead of closing the app, and true is returned so
        /// the press counts as handled.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            bool result = base.OnBackButtonPressed();
            if (!result)
            {
                AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
                    .GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call<bool>("moveTaskToBack", true);
                result = true;
            }
            return result;
        }

        #region Server commands
        /// <summary>
        /// Server events are bound to their handlers by key. The store extension gets an empty
        /// handler.
        /// </summary>
        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();
            SubscribeToServerEvent("lobby.window", OnReceivedLobbyWindow);
            SubscribeToServerEvent("campaign.grantFastPromo", OnReceivedCampaignGrantFastPromo); 

            SubscribeToServerEvent("room.invite", OnReceivedRoomInvite);
            SubscribeToServerEvent("lobby.changeServer", OnReceivedLobbyChangeServer);

            SubscribeToServerEvent("tournament.next", OnReceivedTournamentNext);
            SubscribeToServerEvent("tournament.winTournament", OnReceivedTournamentWinTournament);
            SubscribeToServerEvent("tournament.winRound", OnReceivedTournamentWinRound);
            SubscribeToServerEvent("tournament.loseRound", OnReceivedTournamentLoseRound);

            SubscribeToServerExtension("store.itemsByEquipmentType", parms => { });
        }

        private void OnReceivedLobbyWindow(ServerCommand command)
        {
            BaseEvent evt = command.SmartFoxEvent;
            var parms = (SFSObject)evt.Params["params"];

            // "t" must be a non-empty type and "x" must hold at least one string, or the message
            // is dropped.
            string type = parms.GetString("t", string.Empty);
            string[] vals = parms.GetStringArray("x", null);

            if (string.IsNullOrEmpty(type) || vals == null || vals.Length < 1)
                return;

            string msg = vals[0];
            // The second entry is optional and only logged. For x = ["Hello"], msg is "Hello", val
            // is empty and the popup shows "Hello".
            string val = vals.Length > 1 ? vals[1] : string.Empty;

            Debug.Log(string.Format("Type {0} -  Msg {1} - Value {2}", type, msg, val));

            OpenPopup<PopupSystem>((p) => p.Init(msg, PopupSystem.CustomType.SimpleMessage));
        }

        private void OnReceivedRoomInvite(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            var parameters = (SFSObject)evt.Params["params"];

            var inviter = parameters.GetUtfString("inviter");
            // The coin amount is read from "coinsl" as a long and defaults to 0 when missing. It
            // fills the localized description together with inviter and players.
            var coins = parameters.GetLong("coinsl", 0L);
            var players = parameters.GetInt("players");

            OpenPopup<PopupGeneric>(p =>
            {
                p.Init(Locales.GetInstance().Get("PopupGeneric.ChallengeReceiveTitle"),
                    Locales.GetInstance().Get("PopupGeneric.ChallengeReceiveDesc", inviter, players, coins),
                    2);
                // Accepting first makes sure the client is on the invite's server. The acceptance
                // is sent only if that succeeds; on failure only the discard error popup is shown
                // and no response goes to the server.
                p.buttonAccept.OnTouched = _ =>
                {
                    var hostItem = GetHostItemFromParameters(parameters);
                    CheckOrChangeServer(hostItem, ok =>
                    {
                        if (ok)
                            gameClient.RequestInviteResponse(inviter, true);
                        else 
                        {
                            OpenPopup<PopupError>(pp => {
                                pp.SetText(Locales.GetInstance().Get("PopupGeneric.ChallengeReceiveDiscard"));
                                pp.SetFeedback(PopupError.FeedbackType.Error);
                            });                             
                        }
                    });                  
                };
                // Cancel and Close behave the same: decline to the server, close the popup, show
                // the discard notice.
                p.buttonCancel.OnTouched = _ =>
                {
                    gameClient.RequestInviteResponse(inviter, false);
                    p.Close();
                    OpenPopup<PopupError>(pp => {
                        pp.SetText(Locales.GetInstance().Get("PopupGeneric.ChallengeReceiveDiscard"));
                        pp.SetFeedback(PopupError.FeedbackType.Error);
                    }); 
                };
                p.buttonClose.OnTouched = _ =>
                {
                    gameClient.RequestInviteResponse(inviter, false);
                    p.Close();
                    OpenPopup<PopupError>(pp => {
                        pp.SetText(Locales.GetInstance().Get("PopupGeneric.ChallengeReceiveDiscard"));
                        pp.SetFeedback(PopupError.FeedbackType.Error);
                    }); 
                };
            });
        }

        private HostItem GetHostItemFromParameters(SFSObject parameters)
        {
            // Host data may sit in a nested "server" object or directly in the parameters. Any
            // missing host, port or id key yields null, which callers treat as "cannot join".
            var serverObject = parameters.GetObject("server", null) ?? parameters;
            if (!serverObject.ContainsKey("host")) return null;
            if (!serverObject.ContainsKey("port")) return null;
            if (!serverObject.ContainsKey("id")) return null;

            var id = serverObject.GetShort("id", -1);
            // The display name is the localized "Generic.Room" pattern formatted with the short
            // id.
            var name = string.Format(Locales.Instance.GetRaw("Generic.Room"), id);
            return new HostItem(name, serverObject.GetString("host", string.Empty), serverObject.GetInt("port", -1), id);
        }

        /// <summary>
        /// Reports false for a null host and true at once when the host is already the current one.
        /// Otherwise it hands the callback to MigrateHost.
        /// </summary>
        private void CheckOrChangeServer(HostItem hostItem, System.Action<bool> Callback)
        {
            if (hostItem == null)
            {
                Callback.Invoke(false);
                return;
            }
            
            if (hostItem.IsCurrentHost())
            {
                Callback.Invoke(true);
                return;
            }

            GameController.Instance.Connection.MigrateHost(hostItem, Callback);
        }

        private void OnReceivedLobbyChangeServer(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            var parms = (SFSObject)evt.Params["params"];

            var host = GetHostItemFromParameters(parms);
            if (host == null) return;

            // The server's "loginParams" are stored for the re-login on the new host. They are
            // cleared in the migration callback whatever its result, so they are not reused by a
            // later login.
            BaseAuthentication.ExtraParams.ServerLoginParams = parms.GetObject("loginParams", null);
            GameController.Instance.Connection.MigrateHost(host, ok =>
            {
                BaseAuthentication.ExtraParams.ServerLoginParams = null;
            });
        }

        protected virtual void ShowCampaigns()
        {
            int timeMinProm = GameController.GetGlobalInt("seconds_between_campaigns", 60);
            // Elapsed seconds since campaigns were last shown. For example, last shown at 1000 s
            // and now 1045 s gives 45, below the default 60, so nothing is shown.
            long currentCampaignTime = (TimeUtils.CurrentTimeMillis() / 1000) - gameClient.lastCampaignShowSeconds;
            if (currentCampaignTime >= timeMinProm)
            {
                // The leave-game flag is read and cleared before the chain starts, so that
                // campaign zone is queued at most once.
                bool compaignLeaveGameNotShowed = gameClient.PendingShowLeaveGameCampaign;
                gameClient.PendingShowLeaveGameCampaign = false;

                // Login and Lobby campaigns run in order. The GameEndLeave entry is null unless
                // the flag was set.
                StartCoroutine(this.Chain(new IEnumerator[] { ShowCampaigns(CampaignZone.Login, false),
                                                   ShowCampaigns(CampaignZone.Lobby, false),
                                                   compaignLeaveGameNotShowed ? ShowCampaigns(CampaignZone.GameEndLeave, false) : null  }));

                // The timestamp is recorded when the chain starts, not when it finishes.
                gameClient.lastCampaignShowSeconds = TimeUtils.CurrentTimeMillis() / 1000;

            }

        }
        #endregion

        #region server handled pongs
        /// <summary>
        /// Live counts from the pong replace the cached values shown in OnAwake.
        /// </summary>
        public override void OnReceivedLobbyPong(int games, int players, int gifts)
        {
            base.OnReceivedLobbyPong(games, players, gifts);
            if (labelNumPlayers != null && labelNumGames != null)
            {
                labelNumPlayers.text = players.ToString();
                labelNumGames.text = games.ToString();
            }
        }
        #endregion

        #region Tournaments

        private void OnReceivedTournamentNext(ServerCommand command)
        {
            // Only sets a flag. Nothing else happens here.
            HasTournamentNext = true;
        }

        private void OnReceivedTournamentWinTournament(ServerCommand command)
        {
           OpenPopupUnique<PopupTournamentResult>(p =>
                p.Init(PopupTournamentResult.Result.WinTournament, -1));
        }

        private void OnReceivedTournamentWinRound(ServerCommand command)
        {
            var evt = command.SmartFoxEvent;
            var parameters = (SFSObject)evt.Params["params"];

            // Only the round-win result carries the "nextRound" value. The other results pass -1.
            OpenPopupUnique<PopupTournamentResult>(p =>
                p.Init(PopupTournamentResult.Result.WinRound, parameters.GetLong("nextRound")));
        }

        private void OnReceivedTournamentLoseRound(ServerCommand command)
        {
            OpenPopupUnique<PopupTournamentResult>(p =>
                p.Init(PopupTournamentResult.Result.LoseRound, -1));
        }
        #endregion

        public override void TravelTransitionFinished()
        {
            base.TravelTransitionFinished();
            // The ad placement depends on the scene left behind: "login" after Login, "back" after
            // Game, no ad for any other scene. The value is compared for equality, unlike the flag
            // test in OnStart.
            switch (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.PreviousSceneType)
            {
                case SceneType.Login:
                    PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd("login", onFinish: ok => { });
                    break;
                case SceneType.Game:
                    PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd("back", onFinish: ok => { });
                    break;
            }
            // Campaigns and PostDelayedStart run after the ad is requested, and each time a travel
            // transition finishes.
            ShowCampaigns();
            PostDelayedStart();
        }

        /// <summary>
        /// Subclasses can override this to add post-travel steps. The base version checks for a
        /// frontend error.
        /// </summary>
        protected virtual void PostDelayedStart()
        {
            CheckForFrontendError();
        }

        protected override void OnLobbyJoin()
        {
            base.OnLobbyJoin();

            PopupCreateGame popupInvites = FindPopup<PopupCreateGame>();
            if (popupInvites != null)
                popupInvites.RefreshSocialUI();

            // The loading popup is left open while a travel is in progress.
            if (!Traveler.IsTraveling)
                ClosePopup<PopupLoading>();
        }

        protected override void OnRoomJoin()
        {
            base.OnRoomJoin();
            // Square screens are checked before tablets, so a device that is both gets the 4:3
            // scene.
            if (ScreenUtils.IsSquareDevice())
                TravelToScene(string.IsNullOrEmpty(AspectRatio4x3GameSceneName) ? "GameScene" : AspectRatio4x3GameSceneName);
            else if (ScreenUtils.IsTabletDevice())
                TravelToScene(string.IsNullOrEmpty(TabletGameSceneName) ? "GameScene" : TabletGameSceneName);
            else
                TravelToScene(string.IsNullOrEmpty(GameSceneName) ? "GameScene" : GameSceneName);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            CheckForIdleAd();
        }

        protected virtual void OpenPopupWelcome()
        {
            if (gameClient.FeaturesWelcomePopup())
            {
                // Shown only to new players when the feature is enabled, with their starting coin
                // amount.
                if (gameClient.IsNewPlayer)
                    OpenPopup<PopupWelcome>(p => p.InitPopup(gameClient.InitialCoins));
            }
        }

        protected virtual void OpenPopupRateApp()
        {
            if (gameClient.FeaturesRatePopup())
            {
                if (gameClient.ShowRatePopup)
                {
                    // The popup opens when no version was ever stored under "popupRateShowed" or
                    // the stored one differs from GameVersion. For example, stored 12 with current
                    // 13 shows it.
                    if (!PlayerPrefs.HasKey("popupRateShowed"))
                    {
                        OpenPopup<PopupRate>();
                    }
                    else if (PlayerPrefs.GetInt("popupRateShowed") != gameClient.GameVersion)
                    {
                        OpenPopup<PopupRate>();
                    }

                    // Cleared whether or not the popup opened, so the check runs once per request
                    // from the client.
                    gameClient.ShowRatePopup = false;
                }
            }
        }

        void CheckForIdleAd()
        {
            if (!PersistentSingleton<AdController, ShowInHierarchy>.Instance.SceneAllowsAds)
                return;

            // Any touch, a held left mouse button or an ad on screen counts as activity, so idle
            // time doesn't build up while an ad plays.
            if (Input.touchCount > 0 || Input.GetMouseButton(0) || PersistentSingleton<AdController, ShowInHierarchy>.Instance.ShowingAd())
                lastInteraction = Time.time;

            // Idle limit in seconds from the global "idle_ad_timer" (default 60). With
            // lastInteraction at 100 s and Time.time at 161 s, 61 > 60 plays the "idle" ad and
            // restarts the clock.
            if (Time.time - lastInteraction > GameController.GetGlobalInt("idle_ad_timer", 60))
            {
                PersistentSingleton<AdController, ShowInHierarchy>.Instance.PlayAd("idle", onFinish: ok => { });
                lastInteraction = Time.time;
            }
        }
    }
}
