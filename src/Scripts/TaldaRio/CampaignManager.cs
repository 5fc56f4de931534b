/*
 * Routes named decision points in the game's flow to the campaign server and runs the campaign it
 * returns. KnockDecisionPoint sends one request at a time and queues other points while a request
 * is pending or a campaign is running. ParseCampaign builds the campaign and StartCampaign begins
 * it, opening a web popup first when it has HTML steps. ProcessActionDecision then walks its
 * action decisions until one yields no successor. EndCampaign and OnCampaignRequestFinished
 * dequeue the next waiting point. Scene changes knock login or exit points, and a game's result is
 * held in LastGameResult until the lobby is reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalsaVik.Actors.Campaign;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using TaldaRio.Model.Campaign;
using UnityEngine;

namespace TaldaRio
{
    public class CampaignManager : PersistentSingleton<CampaignManager, ShowInHierarchy>
    {
        /// <summary>
        /// True only when the global V2 flag is on and the player passes the A/B gate.
        /// </summary>
        public static bool GameFeaturesV2Campaigns
        {
            get
            {
                return
                    GameController.GetGlobalFlag(V2Property) &&
                    EntersTestAB;
            }
        }

        /// <summary>
        /// When the A/B flag is off every player enters. When it is on, only players whose user
        /// variables mark them as group A enter.
        /// </summary>
        private static bool EntersTestAB
        {
            get {
                var testAbApplies = GameController.GetGlobalFlag(TestABProperty);
                return
                    !testAbApplies ||
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.Player.UserVariables.TestABIsPlayerA();
            }
        }

        public enum DecisionPoint
        {
            LOGIN,
            LINK,
            GAME_JOIN,
            GAME_JOIN_LONG_WAIT,
            GAME_START,
            GAME_EXIT,
            GAME_EXIT_ENDED,
            GAME_EXIT_WIN,
            GAME_EXIT_LOSE,
            GAME_LEAVE,
            GAME_END,
            GAME_END_WIN,
            GAME_END_LOSE,
            GAME_RUNNING,
            GAME_RUNNING_OTHER_TURN,
            GAME_RUNNING_CHANCE_TO_WIN,
            NO_COINS,
            NO_CREDITS,
            MAX_COINS,
            OPEN_COINS_STORE,
            OPEN_CREDITS_STORE,
            OPEN_OFFERS_LOBBY,
            CLOSE_COINS_STORE,
            CLOSE_CREDITS_STORE,
            AFTER_BUY,
            AFTER_BUY_OK,
            AFTER_BUY_CANCEL,
            AFTER_BUY_ERROR,
            NONE
        }

        public static readonly string V2Property = "game.conf.uses_campaigns_v2";
        public static readonly string TestABProperty = "game.conf.testab_campaigns_v2";

        /// <summary>
        /// The only values LastGameResult will hold besides NONE.
        /// </summary>
        private static readonly DecisionPoint[] LastGameResultAvailableDecisions = new []
        {
            DecisionPoint.GAME_EXIT_WIN, DecisionPoint.GAME_EXIT_LOSE, DecisionPoint.GAME_LEAVE
        };

        /// <summary>
        /// Decision points knocked while a campaign was running or a request was in flight. They
        /// are replayed one at a time, in arrival order.
        /// </summary>
        private readonly Queue<DecisionPoint> queuedDecisions = new Queue<DecisionPoint>();
        
        private DecisionPoint _lastGameResult = DecisionPoint.NONE;

        public DecisionPoint LastGameResult
        {
            get { return _lastGameResult; }
            // Any other value is stored as NONE. For example, assigning GAME_END_WIN leaves the
            // result at NONE.
            set
            {
                _lastGameResult = LastGameResultAvailableDecisions.Contains(value) ? value : DecisionPoint.NONE;
            }
        }

        public static void KnockDecisionPoint(DecisionPoint decisionPoint, Hashtable clientData = null)
        {
            if (decisionPoint == DecisionPoint.NONE)
            {
                PSLog.W(LOG_CATEGORY, true)(
                    PSLog.Format(LOG_CATEGORY,
                        "({0}) Tryied to knock an unsuported decision point.", decisionPoint));
                return;
            }
            if (!GameFeaturesV2Campaigns)
            {
                PSLog.W(LOG_CATEGORY, true)(
                    PSLog.Format(LOG_CATEGORY,
                        "({0}) Game does not feature campaignsV2. Check {1} property.", decisionPoint, V2Property));
                return;
            }
            // Both checks are needed because awaitingCampaign covers the gap before the server
            // answers, when campaign is still null.
            if (PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.campaign != null ||
                PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.awaitingCampaign)
            {
                PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.queuedDecisions.Enqueue(decisionPoint);
                return;
            }
            // Set before the request so that knocks arriving before the reply go to the queue.
            PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.awaitingCampaign = true;
            CampaignApiRequests.GetCampaign(decisionPoint, clientData,
                result => PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.ParseCampaign(result, clientData),
                error =>
                {
                    // Clears the pending flag and starts the next queued point, so one failed
                    // request does not stall the queue.
                    PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.OnCampaignRequestFinished();
                    Debug.LogError(error);
                });
        }

        /// <summary>
        /// Records the matching exit result for KnockGameExitDecisionPoint to send later, and
        /// knocks the end point now.
        /// </summary>
        public static void KnocGameEndDecisionPoint(bool imWinner, string roomName=null)
        {
            var inst = PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance;
            inst.LastGameResult = imWinner ? DecisionPoint.GAME_EXIT_WIN : DecisionPoint.GAME_EXIT_LOSE;
            KnockDecisionPoint(imWinner ? DecisionPoint.GAME_END_WIN : DecisionPoint.GAME_END_LOSE);
        }

        public static void KnockLoginDecisionPoint()
        {
            // A pending Facebook deep link turns the login point into LINK.
            KnockDecisionPoint(FacebookController.DeepLink == null ? DecisionPoint.LOGIN : DecisionPoint.LINK);
        }

        public static void KnockGameExitDecisionPoint()
        {
            var inst = PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance;
            // Read and then reset, so a later exit without a new game result knocks NONE.
            // KnockDecisionPoint logs and ignores NONE.
            DecisionPoint decisionPoint = inst.LastGameResult;
            inst.LastGameResult = DecisionPoint.NONE;
            KnockDecisionPoint(decisionPoint);
        }

        /// <summary>
        /// Reports the player's choice for the given action to the server, then asks the campaign
        /// for the following action. A null follow-up finishes the campaign. The call does nothing
        /// when no campaign is active.
        /// </summary>
        public void DecisionWasMade(int idActionDecision, ActionDecisionType decisionType, Hashtable decisionData = null)
        {
            if (campaign == null)
                return;
            CampaignApiRequests.PostDecision(campaign.FindActionDecisionById(idActionDecision), decisionType);
            var newDecision = campaign.DecisionWasMade(decisionType, decisionData);
            if (newDecision != null)
                ProcessActionDecision(newDecision);
            else
                EndCampaign();
        }

        private void ParseCampaign(string text, Hashtable clientData)
        {
            Debug.Log("Received campaign data: " + text);
            // Cleared before the empty check, so both an empty reply and a real campaign end the
            // pending state.
            awaitingCampaign = false;
            // The server answers "{}" when no campaign applies to the point. That reply only
            // triggers the next queued knock.
            if (text == "{}")
            {
                PSLog.D(LOG_CATEGORY, true)(
                    PSLog.Format(LOG_CATEGORY, "DecisionPoint came empty."));
                OnCampaignRequestFinished();
                return;
            }
            // Parses the text a second time, only to log the resulting model.
            TestModel(text);
            Hashtable ht = text.FromJSONString();
            campaign = new Campaign(SFSObjectWrapper<CampaignData>.CreateOrNull(ht), clientData);
            StartCoroutine(StartCampaign(campaign));
        }

        private IEnumerator StartCampaign(Campaign campaign)
        {
            // Polls once per frame until the opened HTML popup can be retrieved.
            // ProcessHtmlActionDecision needs popupWebview to be set.
            if (campaign.HasHtmlActionDecisions)
            {
                Utils.OpenHtmlCampaign(campaign.HtmlActionDecisions);
                while (popupWebview == null)
                {
                    popupWebview = Utils.RetrieveHtmlCampaignWebview();
                    yield return new WaitForEndOfFrame();
                }
            }
            var firstActionDecision = campaign.CurrentDecision;
            ProcessActionDecision(firstActionDecision);
        }

        private void OnCampaignRequestFinished()
        {
            awaitingCampaign = false;
            // The queue is not drained here while a campaign is active, because EndCampaign does
            // that when the campaign finishes.
            if (campaign == null && queuedDecisions.Count > 0)
                KnockDecisionPoint(queuedDecisions.Dequeue());
        }

        /// <summary>
        /// Drops the campaign and closes any popup. It then knocks the next queued point, which may
        /// start a new request immediately.
        /// </summary>
        private void EndCampaign()
        {
            campaign = null;
            if (popupWebview != null)
            {
                popupWebview.Close();
                popupWebview = null;
            }
            if (queuedDecisions.Count > 0)
                KnockDecisionPoint(queuedDecisions.Dequeue());
        }

        private void ProcessActionDecision(ActionDecision actionDecision)
        {
            PSLog.W(LOG_CATEGORY, true)(
                    PSLog.Format(LOG_CATEGORY, "Processing new decisionPoint. Id: {0}, Type: {1}.",
                        actionDecision.Id, actionDecision.Type));
            // NATIVE, HTML and COMMAND steps each lead either to a choice or to a displayed popup.
            // UNDEFINED ends the campaign.
            switch (actionDecision.Type)
            {
                case ActionType.NATIVE:
                    ProcessNativeActionDecision(actionDecision);
                    break;
                case ActionType.HTML:
                    ProcessHtmlActionDecision(actionDecision);
                    break;
                case ActionType.COMMAND:
                    ProcessCommandActionDecision(actionDecision);
                    break;
                case ActionType.UNDEFINED:
                    EndCampaign();
                    break;
            }
        }

        /// <summary>
        /// Native actions are answered with an immediate REJECT, which advances the campaign at
        /// once.
        /// </summary>
        private void ProcessNativeActionDecision(ActionDecision actionDecision)
        {
            DecisionWasMade(actionDecision.Id, ActionDecisionType.REJECT);
        }

        private void ProcessHtmlActionDecision(ActionDecision actionDecision)
        {
            // When the popup shows the action, only a show event is posted. The campaign then
            // waits for a DecisionWasMade call. A failed show counts as a rejection.
            popupWebview.ShowActionDecision(actionDecision, result =>
            {
                if (result)
                    CampaignApiRequests.PostShow(actionDecision);
                else
                    DecisionWasMade(actionDecision.Id, ActionDecisionType.REJECT);
            });
        }

        /// <summary>
        /// Command actions are auto-accepted, which advances the campaign to the next action.
        /// </summary>
        private void ProcessCommandActionDecision(ActionDecision actionDecision)
        {
            DecisionWasMade(actionDecision.Id, ActionDecisionType.ACCEPT);
        }

        protected override void OnTravelToSceneCompleted(string a, string __)
        {
            base.OnTravelToSceneCompleted(a, __);
            var psm = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;
            // Reaching the lobby from login or entry knocks LOGIN or LINK. Reaching it from a game
            // knocks the stored exit result.
            if (psm.PreviousSceneType == Scene.SceneType.Login || psm.PreviousSceneType == Scene.SceneType.Entry)
            {
                if (psm.CurrentScene.GetSceneType() == Scene.SceneType.Lobby)
                    KnockLoginDecisionPoint();
            }
            else if(psm.PreviousSceneType == Scene.SceneType.Game)
            {
                if (psm.CurrentScene.GetSceneType() == Scene.SceneType.Lobby)
                    KnockGameExitDecisionPoint();
            }
        }

        protected Hashtable BuildGameClientData(string roomName)
        {
            var clientData = new Hashtable() {{"roomName", roomName}};
            return clientData;
        }

        private void TestModel(string text)
        {
            PSLog.W(LOG_CATEGORY, true)(
                PSLog.Format(LOG_CATEGORY, "Testing campaign model: {0}", text));
            var ht = text.FromJSONString();
            var cd = SFSObjectWrapper<CampaignData>.CreateOrNull(ht);
            PSLog.W(LOG_CATEGORY, true)(
                PSLog.Format(LOG_CATEGORY, "{0}", cd.ToString()));
        }

        /// <summary>
        /// Leaving a scene closes the popup and drops the running campaign without posting a
        /// decision. The queue and awaitingCampaign are left unchanged.
        /// </summary>
        protected override void OnTravelToSceneStarted(string prevScene, string newScene)
        {
            base.OnTravelToSceneStarted(prevScene, newScene);
            if (popupWebview != null)
                popupWebview.Close();
            popupWebview = null;
            campaign = null;
        }

        /// <summary>
        /// Non-null while a campaign is running. While it is set, new knocks go to the queue.
        /// </summary>
        private Campaign campaign;
        /// <summary>
        /// True between sending a campaign request and receiving its reply or error.
        /// </summary>
        private bool awaitingCampaign;
        /// <summary>
        /// The web popup used for HTML actions. It is set by StartCampaign and closed on campaign
        /// end or scene change.
        /// </summary>
        private PopupCampaignWebview popupWebview;

        private static readonly Enum LOG_CATEGORY = CommonLogCategories.Campaigns;
    }
}
