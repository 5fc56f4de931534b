/*
 * Shows the local player's outcome for a tournament round together with the next step. OnAwake
 * wires the buttons, centres them and hides them. Init takes the Result and, for a won round, a
 * time in nextRound, then chooses titles and shows either the train or the share button. While the
 * result is WinRound, OnUpdate counts down to that time; once it passes, it swaps Share for a
 * play-next-round button that sends a tournament room request. Share posts a feed entry through
 * the Facebook controller, but only after the scene's login check succeeds.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Tournaments
{
    public class PopupTournamentResult : Popup
    {
        public enum Result
        {
            LoseRound,
            WinRound,
            WinTournament
        }

        private Result result;

        private Button buttonShare;
        private Button buttonTrain;
        private Button buttonPlayNextRound;

        private tk2dTextMesh labelTitle;
        private tk2dTextMesh labelSubtitle;

        /// <summary>
        /// Unlike the info popup, this is a time compared against AdjustedServerTime, not a round
        /// index.
        /// </summary>
        private long nextRound;

        protected override void OnAwake()
        {
            base.OnAwake();

            GetChildLabel("LabelPlayerName").text = gameClient.GetPlayerName();

            GetChildButton("ButtonClose").OnTouched = _ =>
            {
                Close();
            };

            buttonTrain = GetChildButton("ButtonTrain");
            buttonTrain.OnTouched = _ =>
            {
                Node.CurrentScene.OnPlayNowRequest();
            };
            buttonTrain.transform.localPosition = Vector2.zero;
            buttonTrain.SetActive(false);

            buttonShare = GetChildButton("ButtonShare");
            buttonShare.OnTouched = _ =>
            {
                Share();
            };
            buttonShare.transform.localPosition = Vector2.zero;
            buttonShare.SetActive(false);

            buttonPlayNextRound = GetChildButton("ButtonPlayNextRound");
            buttonPlayNextRound.OnTouched = _ =>
            {
                PlayTournamentRound();
            };
            buttonPlayNextRound.transform.localPosition = Vector2.zero;
            buttonPlayNextRound.SetActive(false);

            labelTitle = GetChildLabel("LabelTitle");
            labelSubtitle = GetChildLabel("LabelSubtitle");

            // These defaults hold until Init runs.
            result = Result.LoseRound;
            nextRound = -1;
        }

        public void Init(Result result, long nextRound = -1)
        {
            this.result = result;
            this.nextRound = nextRound;

            // The winner sprite shows only for a tournament win.
            GetChildSprite("SpriteWinner").SetActive(result == Result.WinTournament);

            switch (result)
            {
                case Result.LoseRound:
                    buttonTrain.SetActive(true);
                    labelTitle.text = Locales.Instance.Get("PopupTournamentResult.TitleLoseRound");
                    labelSubtitle.text = Locales.Instance.Get("PopupTournamentResult.SubTitleTrain");
                    break;
                case Result.WinRound:
                    buttonShare.SetActive(true);
                    labelTitle.text = Locales.Instance.Get("PopupTournamentResult.TitleWinRound");
                    break;
                case Result.WinTournament:
                    buttonShare.SetActive(true);
                    labelTitle.text = Locales.Instance.Get("PopupTournamentResult.TitleWinTournament");
                    // The tournament win hides the subtitle. For WinRound it is left visible
                    // because OnUpdate fills it with the countdown.
                    labelSubtitle.SetActive(false);
                    break;
                // An int cast to Result outside the three values closes the popup.
                default:
                    Close();
                    break;
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (result == Result.WinRound)
            {
                long timeRemaining = 0;

                // If Init was given the default -1, this is negative at once and the popup goes
                // straight to the next-round-started state. A nextRound 125000 ahead of server
                // time passes 125 to ParseTime.
                timeRemaining = nextRound - gameClient.AdjustedServerTime;

                if (timeRemaining >= 0)
                {
                    string formatedTime = TimeUtils.ParseTime(timeRemaining / 1000, TimeUtils.DisplayType.IgnoreZeros);
                    labelSubtitle.text = Locales.Instance.Get("PopupTournamentResult.TimeRemaining", formatedTime);
                }
                else
                {
                    labelSubtitle.text = Locales.Instance.Get("PopupTournamentResult.NextRoundStarted");
                    // This branch repeats on every update after the time passes, setting the same
                    // state each time.
                    buttonShare.SetActive(false);
                    buttonPlayNextRound.SetActive(true);
                }
            }
        }

        private void Share()
        {
            // When the check fails, nothing is posted; the key names the message used for that
            // case.
            if (Node.CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookShareReminder"))
            {
                string title = Locales.Instance.Get("game.presentationName");
                // Share is reachable only after a win, so the non-WinRound keys serve
                // WinTournament.
                string subtitle = Locales.Instance.Get(result == Result.WinRound ? "PopupTournamentResult.ShareTitleWonRound" : "PopupTournamentResult.ShareTitleWonTournament", gameClient.GetPlayerName());
                string description = Locales.Instance.Get(result == Result.WinRound ? "PopupTournamentResult.ShareDescriptionWonRound" : "PopupTournamentResult.ShareDescriptionWonTournament", gameClient.GetPlayerName());

                FacebookSDK.FacebookController.PostFeed(subtitle, description);
            }
        }

        private void PlayTournamentRound()
        {
            gameClient.RequestRoomPlayTournament();
        }
    }
}
