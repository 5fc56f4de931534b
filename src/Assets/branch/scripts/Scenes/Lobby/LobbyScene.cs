/*
 * A lobby scene. At wake-up it decides whether game creation is locked by player level. At start
 * it requests the daily-gift reward state and the create-game items, sets up the lobby widget's
 * buttons, wires the coin lock button, and schedules the lobby tutorial popup. The lock flag is
 * set in OnAwake and read in OnStart by NewLobbyWidget.InitButtons, so it must be computed first.
 * The create-game popup gets this scene's rounds flag and game modes.
 */
using UnityEngine;
using TaldaRio.Extensions;
using PriroVio;

using TaldaRio;
using TaldaRio.UI;
using TaldaRio.Settings;

namespace TaldaRio
{
    public class LobbyScene : BaseLobbyScene
    {
        private bool lockCreateButton = false;
        public bool GameHasRounds;
        public bool GameNeedsMinimumLevelToCreateGame = true;

        public PopupCreateGame.GameMode[] GameModes;

        private NewLobbyWidget newLobbyWidget;
        private int tutorialTrys = 0;

        protected override void OnAwake()
        {
            base.OnAwake();

            if (gameClient != null && gameClient.LevelRanges != null)
            {
                // With LevelRanges {0, 5}, a player at level 3 and the option on, 5 > 3 locks the
                // button. With only one range, it never locks.
                lockCreateButton = gameClient.LevelRanges.Length > 1 && gameClient.LevelRanges[1] > gameClient.Player.UserVariables.Level && GameNeedsMinimumLevelToCreateGame;
            }
        }

        protected override PopupCreateGame.GameMode[] DefaultGameModes()
        {
            // Gives the base class the GameModes array set on this scene.
            return GameModes;
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Requests the private, pairs and fast game items through the client, ahead of any
            // create-game popup.
            CacheCreateGameConfigItems();


            gameClient.RequestHaveRewardAction("social.dailyGift", 0);

            // If no child named NewLobbyWidget exists, newLobbyWidget stays null and no buttons
            // are set up.
            if (GetChildGameObject("NewLobbyWidget") != null)
            {
                newLobbyWidget = GetChildGameObject("NewLobbyWidget").GetComponent<NewLobbyWidget>();
                newLobbyWidget.InitButtons(lockCreateButton);
            }

            // Clears any pending ShowLobbyTutorial call before scheduling it at 0.8 s, then every
            // 0.8 s.
            CancelInvoke("ShowLobbyTutorial");
            InvokeRepeating("ShowLobbyTutorial", 0.8f, 0.8f);

            Button quickCoinsButton = GetChildButton("ButtonLockCoins");
            if (quickCoinsButton)
            {
                // Players with MaxCoins above zero get the lock-limit message. For everyone else
                // the button is hidden.
                if (gameClient.Player.UserVariables.MaxCoins > 0)
                {
                    quickCoinsButton.OnTouched = (Button b) =>
                    {
                        // The callback ignores the accept flag and always requests coin packs.
                        ShowMessage(Locales.Instance.Get("LockLimit.Message"), Locales.Instance.Get("LockLimit.Title"), (bool accept) =>
                        {
                            gameClient.RequestCurrencyPacks(CurrencyType.Coins);
                        }, null, true);
                    };
                    var grid = GetChildWidget<GridLayout>("GridCoins");
                    // Re-layout is deferred and happens only in the branch that keeps the button
                    // shown.
                    grid.LayoutLater();
                }
                else
                {
                    quickCoinsButton.SetActive(false);
                }
            }
        }

        public virtual void OpenPopupCreateGame()
        {
            OpenPopup<PopupCreateGame>(CreateGameInit);
        }

        protected virtual void CreateGameInit(PopupCreateGame popupCreateGame)
        {
            // The rounds flag comes from this scene. The minimum coins and the default mode come
            // from the game client.
            popupCreateGame.Init(GameHasRounds, gameClient.MinCoinsGame, FinalGameModes, gameClient.GetDefaultGameMode());
        }

        private void CacheCreateGameConfigItems()
        {
            gameClient.Map((GameClient c) =>
                {

                    c.RequestPrivateGameItem();
                    c.RequestPairsGameItem();
                    c.RequestFastGameItem();


                }
            );
        }

        private void DownloadPlayerProfilePicture()
        {

            Avatar avatar = GetAvatar("PlayerAvatar");
            float scaleX;
            scaleX = avatar.GetComponent<Renderer>().bounds.size.x;
            float scaleY = avatar.GetComponent<Renderer>().bounds.size.y;
            // The image offset is 5% and 5.5% of the renderer's bounds, so a bounds width of 2
            // gives an x offset of 0.1. The image is drawn one sorting order below the avatar's
            // renderer.
            avatar.InitImage(gameClient.GetPlayerTalsavikId(), 0.56f, 0.56f, 0.0f, new Vector3(scaleX * 0.05f, scaleY * 0.055f, 0), "UI", avatar.GetComponent<Renderer>().sortingOrder - 1);

        }


        public override void OnQuizzUpdated()
        {
            newLobbyWidget.UpdateButtonQuizz();
        }

        private void ShowLobbyTutorial()
        {
            if (tutorialTrys > 10)
            {
                CancelInvoke("ShowLobbyTutorial");
                return;
            }
            
            // Because this cancels unconditionally, each InvokeRepeating schedule runs this method
            // only once.
            CancelInvoke("ShowLobbyTutorial");

            // Step 0 highlights the top bar, step 1 the middle buttons and step 2 the bottom
            // buttons. Any other step opens nothing.
            var step = TutorialUserSettings.Step;

            switch (step)
            {
                case 0:
                {
                    GameObject userInfo = GetChildGameObject("WidgetUserCircleAvatar");
                    GameObject economyInfo = GetChildGameObject("EconomyInfo");
                    GameObject dailyButtons = GetChildGameObject("DailyButtons");
                    OpenPopupUnique<PopupLobbyTutorial>(p => p.Init(new GameObject[] { userInfo, economyInfo, dailyButtons }, PopupLobbyTutorial.InfoType.TopBar));
                    break;
                }
                case 1:
                {
                    GameObject buttonPlayNow = GetChildGameObject("ButtonPlayNow");
                    GameObject buttonCreateGame = GetChildGameObject("ButtonCreateGame");
                    OpenPopupUnique<PopupLobbyTutorial>(p => p.Init(new GameObject[] { buttonPlayNow, buttonCreateGame }, PopupLobbyTutorial.InfoType.MiddleButtons));
                    break;
                }
                case 2:
                {
                    GameObject minislots = GetChildGameObject("MiniGameViewBounds");
                    GameObject buttonBuyCoins = GetChildGameObject("ButtonBuyCoins");
                    GameObject dailyOffer = GetChildGameObject("ButtonDailyOffer");
                    // Unity appends "(Clone)" to instantiated objects, so this matches a spawned
                    // copy of the metro button.
                    GameObject metroButton = GetChildGameObject("MenuMetroButton(Clone)");
                    OpenPopup<PopupLobbyTutorial>(p => p.Init(new GameObject[] { minislots, buttonBuyCoins, dailyOffer, metroButton }, PopupLobbyTutorial.InfoType.BottomButtons));
                    break;
                }
            }
        }
    }
}
