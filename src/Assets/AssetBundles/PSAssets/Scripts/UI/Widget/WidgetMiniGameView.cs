/*
 * Sets up a minigame webview node at start. For admin players only, it shows two extra buttons and
 * registers for update callbacks: one button edits the PopupMiniGameWebview URL through the touch
 * keyboard, and the other toggles a tint. The URL edit is a two-step handshake. The touch handler
 * stores the keyboard and popup in kb and minigamePopup, and OnUpdate polls them until the
 * keyboard is done or cancelled, then clears both. Unless one of its gates blocks it, OnStart ends
 * by opening the minigame view of the configured Type under this transform.
 */
using TaldaRio.Scripts.Popups;
using TaldaRio.Extensions;
using UnityEngine;
using Button = TaldaRio.Button;
using Extensions = TaldaRio.Extensions;

namespace TaldaRio
{
    public class WidgetMiniGameView : Node
    {
        public PopupMiniGameWebview.MinigameType Type = PopupMiniGameWebview.MinigameType.MiniGameLobby;
        public bool ShowingOnLobbyScene = true;

        /// <summary>
        /// Open keyboard, set on admin URL edit and cleared by OnUpdate when editing ends.
        /// </summary>
        private TouchScreenKeyboard kb;
        public PopupWebview minigamePopup { get; private set; }
        private bool debugToggled;

        protected override void OnStart()
        {
            base.OnStart();

            bool isAdmin = gameClient.IsPlayerAdmin();
            var buttonEditUrl = GetChildButton("ButtonEditUrl");
            var buttonAdminToggle = GetChildButton("ButtonToggleColor");

            buttonEditUrl.Map(b => b.SetActive(isAdmin));
            buttonAdminToggle.Map(b => b.SetActive(isAdmin));

            if (isAdmin)
            {
                GameController.RegisterUpdateCallback(this, false);
                buttonEditUrl.Map(b =>
                {
                    b.OnBeginTouch += (bb) =>
                    {
                        minigamePopup = GameController.Instance.CurrentScene.FindPopup<PopupMiniGameWebview>();
                        kb = TouchScreenKeyboard.Open(minigamePopup.CurrentUrl, TouchScreenKeyboardType.Default, false, false, false);
                        // Seeds the keyboard text with the popup's current URL so editing starts
                        // from it.
                        kb.text = minigamePopup.CurrentUrl;
                    };
                });

                buttonAdminToggle.Map(b =>
                {
                    b.OnBeginTouch += (bb) =>
                    {
                        debugToggled = !debugToggled;
                        // The toggle flips between a half-alpha yellowish tint and fully clear on
                        // this node's sprite.
                        Color debugColor = debugToggled ? new Color(0.4f, 0.4f, .0f, 0.5f) : Color.clear;
                        this.GetComponent<tk2dBaseSprite>().color = debugColor;
                    };
                });
            }

            bool showNoConnectionPopup = gameClient.FeaturesWelcomePopup() && gameClient.IsNewPlayer;
            bool isMobileNoConnection = ScreenUtils.CurrentScreenTk2dPlatform() == "1x";

            // Opening is skipped in three cases: on the lobby scene when the global flag is off,
            // for a new player when the welcome-popup feature is on, or when the tk2d platform
            // string is "1x".
            if ((ShowingOnLobbyScene && !GameController.GetGlobalFlag("game.conf.lobby_webview_show", false)) || showNoConnectionPopup || isMobileNoConnection)
                return;

            Utils.OpenMiniGameView(Type, transform);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            // Both fields must be set. On done the typed text becomes the popup's URL, while on
            // cancel nothing is copied; either way both references are released so polling stops.
            if (kb != null && minigamePopup != null)
            {
                if(kb.done)
                {
                    minigamePopup.CurrentUrl = kb.text;
                    kb = null;
                    minigamePopup = null;
                }
                else if(kb.wasCanceled)
                {
                    kb = null;
                    minigamePopup = null;
                }
            }
        }
    }
}
