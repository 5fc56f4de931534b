/*
 * Runs the login screen. On start it shows a loading label, loads scene names from project
 * settings, and then does one of two things. If a connection is already up, it forwards to the
 * lobby or game scene. Otherwise it requests global properties and then probes saved logins in a
 * fixed order: Facebook, TalsaVik, AccountKit, then GooglePlus. The first provider that reports
 * ready is retried, and a successful join leaves through OnLobbyJoin or OnRoomJoin. If none is
 * ready, SetLoading(false) swaps the loading label for the laid-out login buttons, which include
 * an optional guest button that registers or reuses a generated account stored in PlayerPrefs.
 */
using System.Security.Cryptography;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio;
using PriroVio;
using TaldaRio.UI;

namespace TaldaRio
{
    public class LoginScene : Scene
    {
        /// <summary>
        /// These defaults are overwritten from ProjectSettings in OnStart. An empty configured name
        /// falls back to the literal scene name when travelling in GoToLobby or GoToGame.
        /// </summary>
        public string LobbySceneName = "LobbyScene";
        public string GameSceneName = "GameScene";
        public string TabletGameSceneName = "GameScene";
        public string AspectRatio4x3GameSceneName = "GameScene";

        /// <summary>
        /// Set only by the success callback of the global properties request. If that request
        /// fails, hasGPlus stays false, so GooglePlus is neither probed nor shown.
        /// </summary>
        private bool globalPropertiesLoaded = false;
        private GameObject labelLoading;
        private GameObject loginButtons;

        /// <summary>
        /// GooglePlus needs both loaded global properties and the "gplus_login_enabled" global
        /// flag. Reading the flag before the properties arrive therefore yields false.
        /// </summary>
        private bool hasGPlus
        {
            get { return this.globalPropertiesLoaded && GameController.GetGlobalFlag("gplus_login_enabled"); }
        }

        private bool hasGuest
        {
            get { return GameClient.HasGuestButton; }
        }

        public override SceneType GetSceneType()
        {
            return SceneType.Login;
        }

        protected override bool HasMenuMetroButton()
        {
            return false;
        }

        protected override void OnStart()
        {
            base.OnStart();

            Instantiate(Redirector.LoadResource("Prefabs/Widgets/ToastManager"));

            this.GetChildSprite("WITH_NEW_UI").SetActive(false);

            this.labelLoading = this.GetChildGameObject("LabelLoading");
            this.loginButtons = this.GetChildGameObject("LoginButtons");

            gameClient.ClearPlayerCache();

            var settings = ProjectSettings.GetInstance();
            this.LobbySceneName = settings.SceneSettings.LobbySceneName;
            this.GameSceneName = settings.SceneSettings.GameSceneName;
            this.TabletGameSceneName = settings.SceneSettings.TabletGameSceneName;
            this.AspectRatio4x3GameSceneName = settings.SceneSettings.AspectRatio4x3GameSceneName;

            // Buttons stay hidden until a login path either travels away or gives up through
            // SetLoading(false) or OnConnectionJobChanged.
            this.SetLoading(true);

            // With a ready connection the scene does not authenticate again. It forwards according
            // to whether the last joined room is a game room.
            if (GameController.Instance.Connection.IsConnectionReady())
            {
                if (GameController.Instance.Client.GetLastJoinedRoom().IsGame)
                {
                    this.OnRoomJoin();
                }
                else
                {
                    this.OnLobbyJoin();
                }
            }
            else if (!ConnectionUI.IsReconnectPending)
            {
                // This runs only when no reconnect is pending; during a pending reconnect the
                // scene stays in the loading state until a connection callback changes it. Both
                // callbacks continue the flow, and only the success callback marks properties as
                // loaded.
                GameController.Instance.Connection.TryRequestGlobalProperties(() =>
                {
                    this.globalPropertiesLoaded = true;
                    this.OnGlobalPropertiesRequestFinished();
                }, () =>
                {
                    this.OnGlobalPropertiesRequestFinished();
                });
            }
        }

        public override void OnConnectionJobChanged()
        {
            // Buttons stay hidden while a connection job runs or the connection is ready. They
            // become visible only when neither holds.
            this.SetLoading(GameController.Instance.Connection.HasRunningJob() || GameController.Instance.Connection.IsConnectionReady());
        }

        protected override void OnLobbyJoin()
        {
            base.OnLobbyJoin();

            this.GoToLobby();
        }

        protected override void OnRoomJoin()
        {
            base.OnRoomJoin();

            this.GoToGame();
        }

        public override bool OnBackButtonPressed()
        {
            // Back opens an exit confirmation, and only the Accept result quits the application.
            // Returning true reports the press as handled.
            this.ShowDialog("PopupError.GenericTitle", "PopupGeneric.Exit", (c) =>
            {
                if (c == PopupGeneric.ResultCode.Accept)
                {
                    Application.Quit();
                }
            },
            true, true, null, null, null, true);

            return true;
        }

        /// <summary>
        /// Buttons are wired before probing so that they work as soon as SetLoading(false) reveals
        /// them. If a connection job is already running, loading is left unchanged here and
        /// OnConnectionJobChanged takes over.
        /// </summary>
        private void OnGlobalPropertiesRequestFinished()
        {
            this.InitLoginButtons();

            var conn = GameController.Instance.Connection;
            if (!conn.HasRunningJob())
            {
                // A frontend error skips all automatic login probing and shows the buttons at
                // once.
                if (!this.CheckForFrontendError())
                {
                    // Each Status call nests inside the previous callback, so a provider is asked
                    // only after the one before it reported not ready. Retry on the first ready
                    // type starts that login.
                    conn.Status(TalsavikConnection.LoginType.Facebook, (bool fbReady) =>
                    {
                        if (fbReady)
                        {
                            conn.Retry(TalsavikConnection.LoginType.Facebook);
                        }
                        else
                        {
                            conn.Status(TalsavikConnection.LoginType.TalsaVik, (bool psReady) =>
                            {
                                if (psReady)
                                {
                                    conn.Retry(TalsavikConnection.LoginType.TalsaVik);
                                }
                                else
                                {
                                    conn.Status(TalsavikConnection.LoginType.AccountKit, (bool akReady) =>
                                    {

                                    if (akReady)
                                    {
                                            conn.Retry(TalsavikConnection.LoginType.AccountKit);
                                        }

                                    else if (this.hasGPlus)
                                        {
                                            // Reached only when AccountKit is not ready and
                                            // GooglePlus is enabled. This is the last provider in
                                            // the chain.
                                            conn.Status(TalsavikConnection.LoginType.GooglePlus, (bool gpReady) =>
                                            {
                                                if (gpReady)
                                                {
                                                    conn.Retry(TalsavikConnection.LoginType.GooglePlus);
                                                }
                                                else
                                                {
                                                    // No saved login was usable, so the buttons are
                                                    // shown.
                                                    this.SetLoading(false);
                                                }
                                            });
                                        }
                                        else
                                        {
                                            this.SetLoading(false);
                                        }
                                    });
                                }
                            });
                        }
                    });
                }
                else
                {
                    this.SetLoading(false);
                }
            }
        }

        private void InitLoginButtons()
        {
            // Handlers are assigned with "=", so repeated calls replace earlier handlers instead
            // of stacking them.
            Button buttonFbLogin = this.GetChildButton("ButtonFbLogin");
            buttonFbLogin.OnTouched = (x) =>
            {
                GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Facebook);
            };

            Button buttonGPlusLogin = this.GetChildButton("ButtonGPlusLogin");
            buttonGPlusLogin.OnTouched = (Button _) =>
            {
                GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.GooglePlus);
            };

            Button buttonSignUp = this.GetChildButton("ButtonSignUp");
            buttonSignUp.OnTouched = (Button _) =>
            {
                this.OpenPopup<PopupSignUp>();
            };

            Button buttonLogin = this.GetChildButton("ButtonLogin");
            buttonLogin.OnTouched = (Button _) =>
            {
                this.OpenPopup<PopupLogin>((PopupLogin x) =>
                {
                    // The Facebook button inside the login popup reuses the scene's Facebook
                    // handler, so both start the same Retry.
                    x.GetChildButton("ButtonFacebook").OnTouched = buttonFbLogin.OnTouched;
                });
            };

            if (AspectRatio == ScreenAspectRatio.Ratio3X4)
            {
                // Shrinks the button panel to 80% on 3:4 screens. The multiplication applies again
                // on each call to InitLoginButtons.
                this.loginButtons.transform.localScale *= 0.8f;
            }

            this.PositionLoginButtons();
        }

        private void PositionLoginButtons()
        {
            // The layout has slots for GooglePlus or guest but not both. When both are enabled,
            // this only logs an error and then the GooglePlus branch positions the groups.
            if (this.hasGPlus && this.hasGuest)
            {
                Debug.LogError(string.Format("Invalid login button setup: hasGPlus:{0}, hasGuest:{1}", this.hasGPlus, this.hasGuest));
            }

            var posFarLeft = this.GetChildTransform("FarLeftVirtualPosition");
            var posCenter = this.GetChildTransform("CenterVirtualPosition");
            var posFarRight = this.GetChildTransform("FarRightVirtualPosition");
            var posLeft = this.GetChildTransform("LeftVirtualPosition");
            var posRight = this.GetChildTransform("RightVirtualPosition");

            var groupFb = this.GetChildTransform("FbGroup");
            var groupGPlus = this.GetChildTransform("GPlusGroup");
            var groupEmail = this.GetChildTransform("EmailGroup");
            var groupGuest = this.GetChildTransform("GuestGroup");

            bool noSocialNetworkFlag = false;

            groupGPlus.SetActive(this.hasGPlus && !noSocialNetworkFlag);
            groupGuest.SetActive(this.hasGuest && !noSocialNetworkFlag);
            groupEmail.SetActive(!noSocialNetworkFlag);

            // Layouts: with GooglePlus, Facebook, GooglePlus and email take the far-left, center
            // and far-right slots. With neither GooglePlus nor guest, Facebook and email sit at
            // left and right. With guest only, Facebook and email take the far sides and the guest
            // group keeps its own position.
            if (noSocialNetworkFlag)
            {
                groupFb.transform.localPosition = posCenter.transform.localPosition;
            }
            else if (this.hasGPlus)
            {
                groupFb.transform.localPosition = posFarLeft.transform.localPosition;
                groupGPlus.transform.localPosition = posCenter.transform.localPosition;
                groupEmail.transform.localPosition = posFarRight.transform.localPosition;
            }
            else if (!this.hasGuest)
            {
                groupFb.transform.localPosition = posLeft.transform.localPosition;
                groupEmail.transform.localPosition = posRight.transform.localPosition;
            }
            else
            {
                groupFb.transform.localPosition = posFarLeft.transform.localPosition;
                groupEmail.transform.localPosition = posFarRight.transform.localPosition;

                Button buttonGuestLogin = this.GetChildButton("ButtonGuestLogin");
                // The guest handler is wired only in the guest layout branch.
                buttonGuestLogin.OnTouched = (Button _) =>
                {
                    // A stored "guest.email" key decides between logging in with the saved
                    // credentials and registering a new account.
                    bool hasGuestCredentials = PlayerPrefs.HasKey("guest.email");
                    SetLoading(true);
                    if (hasGuestCredentials)
                    {
                        TalsavikAuthentication.Login(PlayerPrefs.GetString("guest.email"), PlayerPrefs.GetString("guest.pass"), (TalsavikCredentials credentials) =>
                        {
                            Debug.Log("Login ok");
                            // Authentication succeeded, so the TalsaVik connection login is
                            // retried to actually join.
                            GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.TalsaVik);
                        },
                        (TalsavikCredentials.Error error) =>
                        {
                            SetLoading(false);
                        });
                    }
                    else
                    {
                        // Keeps the last four digits of the millisecond timestamp. For example,
                        // "...98765432" becomes "5432", giving the nickname "guest5432".
                        string currentTimestamp = Utils.GetCurrentUnixTimestampMillis().ToString();
                        currentTimestamp = currentTimestamp.Substring(currentTimestamp.Length - 4);
                        // The email and the password each call CreateGuestPassword separately, so
                        // they hold two independent random strings.
                        var email = "guest." + currentTimestamp + CreateGuestPassword() + "@yopmail.com";
                        var nickname = "guest" + currentTimestamp;
                        var pass = CreateGuestPassword();
                        TalsavikAuthentication.Register(email, nickname, pass, "MALE", (TalsavikCredentials credentials) =>
                        {
                            Debug.Log("Registration OK");
                            // Credentials are saved only after registration succeeds. After a
                            // failed registration no key exists, so the next tap registers again.
                            PlayerPrefs.SetString("guest.email", email);
                            PlayerPrefs.SetString("guest.pass", pass);
                            GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.TalsaVik);
                        },
                        (TalsavikCredentials.Error error) =>
                        {
                            Debug.Log("Registration ERROR: " + error.DebugText());
                            this.SetLoading(false);
                        });
                    }
                };
            }
        }

        /// <summary>
        /// Fills 16 cryptographically random bytes and maps each byte onto a 32-character alphabet.
        /// Because 256 is divisible by 32, every character is equally likely. For example, byte 200
        /// gives 200 % 32 = 8, which is 'i'.
        /// </summary>
        private static string CreateGuestPassword()
        {
            const string chars = "abcdefghijkmnpqrstuvwxyz23456789";
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            var result = new char[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                result[i] = chars[bytes[i] % chars.Length];
            }
            return new string(result);
        }

        /// <summary>
        /// The loading label and the button panel are shown as exact opposites, so exactly one of
        /// the two is active at a time.
        /// </summary>
        private void SetLoading(bool loading)
        {
            this.labelLoading.SetActive(loading);
            this.loginButtons.SetActive(!loading);
        }

        protected void GoToLobby()
        {
            // A push endpoint is created before travelling, in both GoToLobby and GoToGame.
            PSPluginController.Instance.PushController.CreateEndPoint(true);
            this.TravelToScene(!string.IsNullOrEmpty(this.LobbySceneName) ? this.LobbySceneName : "LobbyScene", "PopupLoading.connecting");
        }

        protected void GoToGame()
        {
            PSPluginController.Instance.PushController.CreateEndPoint(true);
            // Square devices are checked before tablets, so a device matching both gets the 4:3
            // scene. Each branch falls back to "GameScene" when its configured name is empty.
            var gameSceneName = TaldaRio.ScreenUtils.IsSquareDevice() ?
                (!string.IsNullOrEmpty(this.AspectRatio4x3GameSceneName) ? this.AspectRatio4x3GameSceneName : "GameScene") :
                (TaldaRio.ScreenUtils.IsTabletDevice() ?
                    (!string.IsNullOrEmpty(this.TabletGameSceneName) ? this.TabletGameSceneName : "GameScene") :
                    (!string.IsNullOrEmpty(this.GameSceneName) ? this.GameSceneName : "GameScene"));
            this.TravelToScene(gameSceneName, "PopupLoading.connecting");
        }
    }
}
