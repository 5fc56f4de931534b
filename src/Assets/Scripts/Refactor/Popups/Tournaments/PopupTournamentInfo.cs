/*
 * Shows a tournament's details and picks the one action open to the player: register, play the
 * current round, train, or just read a status message. OnAwake finds the child widgets, wires
 * their touch handlers and hides every action control. Init must then be called with the
 * tournament and the player's state; it stores the tournament and round index and lets
 * ShowButtonInfo choose which controls to show. On each update, OnUpdate counts down to the start
 * or end of the round at nextRound while no status message is shown. Other buttons open
 * PopupTournamentBases or PopupTournamentWinners, or send join and play requests through
 * gameClient.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Tournaments
{
    public class PopupTournamentInfo : Popup
    {
        /// <summary>
        /// Set only by Init, then read by OnUpdate and by the two sub-popups.
        /// </summary>
        private Tournament tournament;

        private tk2dTextMesh labelTitle;
        private tk2dTextMesh labelPrice;

        private Button buttonRegister;
        private Button buttonTrain;
        private Button buttonPlay;

        private tk2dTextMesh labelAvailablePlayers;
        private tk2dTextMesh labelTrainNumRound;
        private tk2dTextMesh labelTimeRemaining;
        private tk2dTextMesh labelPlayNumRound;
        private tk2dTextMesh labelNoButton;

        private Button buttonTournamentBases;
        private Button buttonTournamentWinners;

        /// <summary>
        /// Index into tournament.Rounds, with -1 meaning no round. It stays -1 until Init runs, and
        /// OnUpdate's short-circuit range check then keeps it from reading the still-null
        /// tournament.
        /// </summary>
        private int nextRound;

        protected override void OnAwake()
        {
            base.OnAwake();

            GetChildButton("ButtonClose").OnTouched = _ =>
            {
                Close();
            };

            labelTitle = GetChildLabel("LabelTitle");
            labelPrice = GetChildLabel("LabelPrice");
            labelTimeRemaining = GetChildLabel("LabelTimeRemaining");
            labelTrainNumRound = GetChildLabel("LabelTrainNumRound");
            labelAvailablePlayers = GetChildLabel("LabelAvailablePlayers");

            buttonTournamentBases = GetChildButton("ButtonTournamentBases");
            buttonTournamentBases.OnTouched = _ =>
            {
                ShowTournamentBases();
            };

            buttonTournamentWinners = GetChildButton("ButtonTournamentWinners");
            buttonTournamentWinners.OnTouched = _ =>
            {
                ShowTournamentWinners();
            };

            buttonRegister = GetChildButton("ButtonRegister");
            // Register, Train and Play all sit at the centre because ShowButtonInfo activates at
            // most one of them, or labelNoButton (also centred) in their place.
            buttonRegister.transform.localPosition = Vector2.zero;
            buttonRegister.OnTouched = _ =>
            {
                JoinTournament();
            };
            buttonRegister.SetActive(false);

            buttonTrain = GetChildButton("ButtonTrain");
            buttonTrain.transform.localPosition = Vector2.zero;
            buttonTrain.OnTouched = _ =>
            {
                // Training starts an ordinary game through the scene, not a tournament request.
                Node.CurrentScene.OnPlayNowRequest();
            };
            buttonTrain.SetActive(false);

            buttonPlay = GetChildButton("ButtonPlay");
            buttonPlay.transform.localPosition = Vector2.zero;
            buttonPlay.OnTouched = _ =>
            {
                PlayTournamentRound();
            };
            buttonPlay.SetActive(false);

            labelPlayNumRound = GetChildLabel("LabelPlayNumRound");
            labelNoButton = GetChildLabel("LabelNoButton");
            labelNoButton.transform.localPosition = Vector2.zero;
            
            nextRound = -1;
        }

        public void Init(Tournament tournament, bool joined, bool playing, bool winner, bool free, int nextRound)
        {
            this.tournament = tournament;
            this.nextRound = nextRound;

            // Everything is hidden first, so a repeated Init call does not leave a button from an
            // earlier state showing.
            buttonRegister.SetActive(false);
            buttonTrain.SetActive(false);
            buttonPlay.SetActive(false);
            labelAvailablePlayers.SetActive(false);
            labelNoButton.SetActive(false);

            // The tournament's own title is used only when a next tournament exists and Title is
            // non-null; otherwise the generic localized heading is shown.
            labelTitle.text = Node.CurrentScene.HasTournamentNext && tournament.Title != null ? tournament.Title : Locales.Instance.Get("PopupTournamentInfo.Tournaments");
            labelPrice.text = free ? Locales.Instance.Get("Generic.Free") : tournament.Coins.ToStringLocale();
            // Free seats come first, then capacity. For example, MaxPlayer 32 and CountPlayers 20
            // give the arguments "12" and "32".
            labelAvailablePlayers.text = Locales.Instance.Get("PopupTournamentInfo.AvailablePlayers", (tournament.MaxPlayer - tournament.CountPlayers).ToString(), tournament.MaxPlayer.ToString());

            // With no next tournament the bases button is hidden and the winners button is moved
            // to x = 0 to centre it; its y and z are kept.
            if (!Node.CurrentScene.HasTournamentNext)
            {
                buttonTournamentBases.SetActive(false);
                Vector3 pos = buttonTournamentWinners.transform.localPosition;
                pos.x = 0;
                buttonTournamentWinners.transform.localPosition = pos;
            }

            ShowButtonInfo(joined, playing, winner);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            long timeRemaining = 0;
            // The countdown runs only when no status message is shown and the scene has a next
            // tournament. In every other case the label is cleared.
            if (!labelNoButton.IsActive() && Node.CurrentScene != null && Node.CurrentScene.HasTournamentNext)
            {
                if (nextRound > -1 && nextRound < tournament.Rounds.Count)
                {
                    bool active = tournament.Rounds[nextRound].Active;
                    // Before the round is active, the countdown targets its Start; while it is
                    // active, it targets its End. The difference is divided by 1000 before
                    // formatting, so a Start 90000 ahead of AdjustedServerTime passes 90 to
                    // ParseTime.
                    timeRemaining = (!active ? tournament.Rounds[nextRound].Start : tournament.Rounds[nextRound].End) - gameClient.AdjustedServerTime;

                    // Once the target time has passed, the difference is negative and the label
                    // goes blank rather than showing a negative time.
                    if (timeRemaining >= 0)
                    {
                        string formatedTime = TimeUtils.ParseTime(timeRemaining / 1000, TimeUtils.DisplayType.OneDataLocalized);
                        UpdateLabelTimeRemaining(Locales.Instance.Get("PopupTournamentInfo.TimeRemaining", formatedTime));
                    }
                    else
                    {
                        UpdateLabelTimeRemaining(string.Empty);
                    }
                }
                else
                {
                    UpdateLabelTimeRemaining(string.Empty);
                }
            }
            else UpdateLabelTimeRemaining(string.Empty);
        }

        private void UpdateLabelTimeRemaining(string value)
        {
            labelTimeRemaining.text = value;
        }

        /// <summary>
        /// Chooses controls from three cases: joined with a next tournament, not joined with a next
        /// tournament, and no next tournament at all.
        /// </summary>
        private void ShowButtonInfo(bool joined, bool playing, bool winner)
        {
            if (joined && Node.CurrentScene.HasTournamentNext)
            {
                if (playing || winner)
                {
                    // Play appears only when nextRound is a valid index, that round is Active, and
                    // the player is not already a winner. Winners, and players waiting for a
                    // round, get Train instead.
                    if (nextRound > -1 && nextRound < tournament.Rounds.Count && tournament.Rounds[nextRound].Active && !winner)
                    {
                        buttonPlay.SetActive(true);
                        // Ordinal keys are 1-based, so nextRound 0 reads "Generic.Ordinal.1".
                        labelPlayNumRound.text = Locales.Instance.Get("PopupTournamentInfo.Round", Locales.Instance.Get("Generic.Ordinal." + (nextRound + 1)));
                    }
                    else
                    {
                        buttonTrain.SetActive(true);
                        // Only nextRound > 0 names an upcoming round; for example, nextRound 2
                        // gives "Generic.Ordinal.3". A value of 0 or -1 shows the ToStart text.
                        labelTrainNumRound.text = nextRound > 0 ? Locales.Instance.Get("PopupTournamentInfo.ToNextRound", Locales.Instance.Get("Generic.Ordinal." + (nextRound + 1))) : Locales.Instance.Get("PopupTournamentInfo.ToStart");
                    }
                }
                else
                {
                    // Joined but neither playing nor winner means the player is out, so a Lose
                    // message replaces all buttons.
                    labelNoButton.SetActive(true);
                    labelNoButton.text = Locales.Instance.Get("PopupTournamentInfo.Lose");
                }
            }
            else if (Node.CurrentScene.HasTournamentNext)
            {
                // Registration needs both nextRound <= 0 (no later round reached yet) and a free
                // seat. A positive nextRound means registration is closed; otherwise the
                // tournament is full.
                if (nextRound <= 0 && tournament.MaxPlayer > tournament.CountPlayers)
                {
                    buttonRegister.SetActive(true);
                    labelAvailablePlayers.SetActive(true);
                }
                else if (nextRound > 0)
                {
                    labelNoButton.SetActive(true);
                    labelNoButton.text = Locales.Instance.Get("PopupTournamentInfo.Closed");
                }
                else
                {
                    labelNoButton.SetActive(true);
                    labelNoButton.text = Locales.Instance.Get("PopupTournamentInfo.Full");
                }
            }
            else
            {
                // With no next tournament, the available-players label is reused for the
                // no-tournament message and only training is offered.
                labelAvailablePlayers.SetActive(true);
                labelAvailablePlayers.text = Locales.Instance.Get("PopupTournamentInfo.NoTournamentActive");

                buttonTrain.SetActive(true);
                labelTrainNumRound.text = Locales.Instance.Get("PopupTournamentInfo.ToNextTournament");
            }
        }

        private void ShowTournamentBases()
        {
            OpenPopup<PopupTournamentBases>(delegate (PopupTournamentBases p)
            {
                p.Init(Locales.Instance.Get("PopupTournamentInfo.Info"), tournament.Description, 1);
            });
        }

        private void ShowTournamentWinners()
        {
            OpenPopup<PopupTournamentWinners>(delegate (PopupTournamentWinners p)
            {
                // The winners popup receives the same round index this popup was given.
                p.Init(tournament, nextRound);
            });
        }

        private void JoinTournament()
        {
            gameClient.RequestTournamentJoin();
        }

        private void PlayTournamentRound()
        {
            gameClient.RequestRoomPlayTournament();
        }
    }
}
