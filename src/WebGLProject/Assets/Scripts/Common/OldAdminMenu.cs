/*
 * A persistent on-screen debug panel that looks up its widgets by child name when it wakes and
 * wires each button to a toggle or action on GameClient, StoreController or AdController. After
 * each toggle, UpdateButtonState rewrites the button captions from the live state, so each caption
 * names the action the next click will take. Every frame, Update rebuilds one large text block of
 * environment, time, device, SmartFox, push and advertising details. The ad test field takes
 * "provider" or "provider:zone" and shows the result of the request through its normal tint: gray
 * for an unknown provider, green or red for the ad result.
 */
using System;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

using TaldaRio.Extensions;

namespace TaldaRio {
    public class OldAdminMenu: PersistentSingleton<OldAdminMenu, ShowInHierarchyNoSpawn> {

        public string SortingLayer = "System popups";
        public int SortingOrder = 1000;

        private Transform mainPanel;
        private UnityEngine.UI.Button buttonHideShow;
        private Text labelHideShow;
        private UnityEngine.UI.Button buttonClose;

        private UnityEngine.UI.Button buttonButtonAdminServer;
        private Text labelAdminServer;

        private UnityEngine.UI.Button buttonLogger;
        private Text labelLogger;

        private UnityEngine.UI.Button buttonSFSLog;
        private Text labelSFSLog;

        private UnityEngine.UI.Button buttonFSFDebug;
        private Text labeFSFDebug;

        private UnityEngine.UI.Button buttonKillConnection;

        private UnityEngine.UI.Button buttonDebugFailPurchases;
        private Text labelDebugFailPurchases;

        private UnityEngine.UI.Button buttonDebugBreakSignature;
        private Text labelDebugBreakSignature;

        private UnityEngine.UI.Button buttonVerifyPurchases;

        private Text labelInfo;

        private UnityEngine.UI.Button buttonProvidersStatus;

        private UnityEngine.UI.Button buttonShowAd;
        private InputField inputAdProvider;

        /// <summary>
        /// Starts true to match the expanded layout: OnAwake places the hide/show button at y -300,
        /// which is where Toggle puts it while showing.
        /// </summary>
        private bool showing = true;
        private Node node;
        private Vector3 initialPos;

        protected override void OnAwake() {
            base.OnAwake();

            // Every widget lookup below goes through this Node, so it must be obtained first.
            node = this.GetOrAddComponent<Node>();

            mainPanel = node.GetChildTransform("MainPanel");

            buttonHideShow = node.GetChildWidget<UnityEngine.UI.Button>("ButtonHideShow");
            buttonHideShow.onClick.AddListener(() => Toggle());
            // Sets the expanded-panel position used while showing is true.
            buttonHideShow.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -300);

            labelHideShow = node.GetChildWidget<Text>("LabelHideShow");
            buttonClose = node.GetChildWidget<UnityEngine.UI.Button>("ButtonClose");
            buttonClose.onClick.AddListener(() => Close());

            buttonButtonAdminServer = node.GetChildWidget<UnityEngine.UI.Button>("ButtonAdminServer");
            buttonButtonAdminServer.onClick.AddListener(() => ToggleAdminServer());
            labelAdminServer = node.GetChildWidget<Text>("LabelAdminServer");

            buttonLogger = node.GetChildWidget<UnityEngine.UI.Button>("ButtonLogger");
            buttonLogger.onClick.AddListener(() => ToggleLogger());
            labelLogger = node.GetChildWidget<Text>("LabelLogger");

            buttonSFSLog = node.GetChildWidget<UnityEngine.UI.Button>("ButtonSFSLog");
            buttonSFSLog.onClick.AddListener(() => ToggleSFSLog());
            labelSFSLog = node.GetChildWidget<Text>("LabelSFSLog");

            buttonFSFDebug = node.GetChildWidget<UnityEngine.UI.Button>("ButtonFSFDebug");
            buttonFSFDebug.onClick.AddListener(() => ToggleSFSDebug());
            // Both the field and the looked-up child name are spelled "labe". The lookup only
            // works if the child object carries that exact name.
            labeFSFDebug = node.GetChildWidget<Text>("LabeFSFDebug");


            buttonKillConnection = node.GetChildWidget<UnityEngine.UI.Button>("ButtonKillConnection");
            buttonKillConnection.onClick.AddListener(() => KillConnection());
            
            buttonDebugFailPurchases = node.GetChildWidget<UnityEngine.UI.Button>("ButtonDebugFailPurchases");
            buttonDebugFailPurchases.onClick.AddListener(() => ToggleFailPurchases());
            labelDebugFailPurchases = node.GetChildWidget<Text>("LabelDebugFailPurchases");
            
            buttonDebugBreakSignature = node.GetChildWidget<UnityEngine.UI.Button>("ButtonDebugBreakSignature");
            buttonDebugBreakSignature.onClick.AddListener(() => ToggleBreakSignature());
            labelDebugBreakSignature = node.GetChildWidget<Text>("LabelDebugBreakSignature");
            
            buttonVerifyPurchases = node.GetChildWidget<UnityEngine.UI.Button>("ButtonVerifyPurchases");
            buttonVerifyPurchases.onClick.AddListener(() => VerifyPurchases());
            
            // Wired through the helper, and the button itself is not kept, because nothing later
            // changes its state.
            OnButtonClick("ButtonShowAd", ShowAd);
            inputAdProvider = node.GetChildWidget<InputField>("InputAdProvider");

            labelInfo = node.GetChildWidget<Text>("LabelInfo");
            
            // Runs last because it writes to the labels assigned above. Run earlier, it would fail
            // on unassigned labels.
            UpdateButtonState();
        }

        /// <summary>
        /// Finds a child Button by name and attaches the click action, for buttons that need no
        /// other handling.
        /// </summary>
        private void OnButtonClick(string buttonName, UnityEngine.Events.UnityAction action) {
            var button = node.GetChildWidget<UnityEngine.UI.Button>(buttonName);
            button.onClick.AddListener(action);
        }
        
        public void Toggle() {
            // Does nothing if MainPanel was not found. The showing flag then stays unchanged as
            // well.
            if (mainPanel) {
                showing = !showing;
                mainPanel.SetActive(showing);
                // Moves the hide/show tab between y -300 while expanded and y -25 while collapsed.
                buttonHideShow.GetComponent<RectTransform>().anchoredPosition = showing ?  new Vector3(0, -300) : new Vector3(0, -25);
                // Rotates the tab label to +90 degrees while showing and -90 degrees while hidden,
                // turning its arrow around.
                labelHideShow.GetComponent<RectTransform>().rotation = Quaternion.Euler(0, 0, showing ? 90 : -90);
            }
        }

        public void Close() {
            // Only clears GameClient.EnableAdminMenu. This method does not hide or destroy the
            // panel itself.
            GameClient.EnableAdminMenu = false;
        }

        private void Update() {
            // Rebuilds the whole info text every frame, so values such as time and connection
            // state stay live while the panel is open.
            UpdateInfoPanel();
        }

        private void ToggleAdminServer() {
            // Starts or stops based on the live server state, not on a cached flag, so the button
            // stays correct if the server was changed elsewhere.
            if (!GameClient.Instance.IsAdminServerActive()) {
                GameClient.Instance.StartAdminServer();
            } else {
                GameClient.Instance.StopAdminServer();
            }
            // Refreshing after each toggle keeps the caption and the logger button's enabled state
            // in line. The logger button is only usable while the admin server is running.
            UpdateButtonState();
        }

        private void ToggleLogger() {
            GameClient.Instance.ToggleRemoteLog();
            UpdateButtonState();
        }

        private void ToggleSFSLog() {
            TaldaRio.GameClient.EnableSFSLog = !TaldaRio.GameClient.EnableSFSLog;
            UpdateButtonState();
        }

        private void ToggleSFSDebug() {
            GameClient.Instance.ToggleSmartfoxDebug();
            UpdateButtonState();
        }

        private void KillConnection() {
            // Sends one KillConnection admin command. There is no state to toggle, so the labels
            // are not refreshed.
            GameClient.Instance.SendAdminCommand(new GameClient.AdminCommand(GameClient.AdminCommandType.KillConnection));
        }

        private void ToggleFailPurchases() {
            // A store validation setting. The caption refreshed next shows whether it is on.
            StoreController.Instance.FailValidation = !StoreController.Instance.FailValidation;
            UpdateButtonState();
        }

        private void ToggleBreakSignature() {
            StoreController.Instance.BreakSignatureValidation = !StoreController.Instance.BreakSignatureValidation;
            UpdateButtonState();
        }

        private void VerifyPurchases() {
            // Checks pending receipts first, then asks the IAP layer to restore purchases.
            StoreController.Instance.VerifyPendingReceipts();
            StoreController.Instance.unityIap.RestorePurchases();
        }

        private Pair<string, string> ParseProviderAndZone() {
            string provider = null;
            string zone = null;
            
            // Split always returns at least one element, so the provider text is parts[0]. Text
            // after a second colon is ignored.
            string[] parts = inputAdProvider.text.Split(':');
            if (parts.Length >= 1) {
                foreach (string s in AdController.Instance.GetProviderNames()) {
                    // Stops scanning once a provider matches. The match is exact and
                    // case-sensitive against AdController's provider names.
                    if (provider != null) {
                        break;
                    }
                    if (parts[0] == s) {
                        provider = s;
                    }
                }
                if (provider == null) {
                    Debug.LogWarning(":ADMIN: Provider not found: '" + parts[0] + "'");
                }
                // Zone falls back to "test" when no colon is given. For example, "x" gives
                // provider x with zone "test", and "x:reward" gives zone "reward".
                zone = parts.Length == 1 ? "test" : parts[1];
            }

            var colors = inputAdProvider.colors;
            if (provider == null || zone == null) {
                // Gray tint marks the field as invalid. The caller then shows nothing.
                colors.normalColor = Color.gray;
                inputAdProvider.colors = colors;
                return null;
            } else {
                colors.normalColor = Color.white;
                return TupleFactory.Create(provider, zone);
            }
        }
        
        private void ShowAd() {
            var providerZone = ParseProviderAndZone();
            if (providerZone != null) {
                var adController = AdController.Instance;
                var provider = adController.Find(providerZone.First);
                var zone = providerZone.Second;

                var colors = inputAdProvider.colors;
                colors.normalColor = Color.white;
                inputAdProvider.colors = colors;
                
                // A zone named exactly "reward" is passed as true for the second argument. The
                // callback tints the field green when ok is true and red otherwise.
                provider.ShowAd(zone, zone == "reward", null, ok => {
                    var colorsX = inputAdProvider.colors;
                    colorsX.normalColor = ok ? Color.green : Color.red;
                    inputAdProvider.colors = colorsX;
                });
            }
        }
        
        private void UpdateInfoPanel() {
            var infoPanelText = new StringBuilder();
            infoPanelText.Append("GENERAL:");
            infoPanelText.AppendFormat("\n - Env: {0}", ProjectSettings.GetEnvironmentLabel());
            infoPanelText.AppendFormat("\n - Platform: {0}", ProjectSettings.GetPlatformLabel());
            infoPanelText.AppendFormat("\n - Locale: {0}", Locales.Instance.LocaleCode);
            infoPanelText.AppendFormat("\n - ParentName: {0}", ProjectSettings.GetParentName());
            infoPanelText.AppendFormat("\n - GameName: {0}", ProjectSettings.GetGameName());
            infoPanelText.AppendFormat("\n - Game Host: {0}", ProjectSettings.GetGameHost());
            // A fixed value written into the text, not read from the running admin server.
            infoPanelText.AppendFormat("\n - Admin Port: {0}", 5050);
            infoPanelText.AppendFormat("\n - PublicIp: {0}", NetUtils.GetPublicIp());
            infoPanelText.AppendFormat("\n - PrivateIp: {0}", NetUtils.GetPrivateIp());
            infoPanelText.AppendFormat("\n - Version: v{0} [{1}]", GameClient.Instance.GameVersionLabel, GameClient.Instance.GameVersion);
            infoPanelText.AppendFormat("\n - IdUser: {0}", GameClient.Instance.IdUser);
            infoPanelText.AppendFormat("\n - Chat Active: {0}", GameClient.Instance.ChatSubscribed);
            infoPanelText.AppendFormat("\n - Unity version: {0}", Application.unityVersion);

            infoPanelText.Append("\n\nTIME:");
            // One client timestamp is read and reused, so Client Time and Adjusted Server Time
            // below describe the same instant.
            long clientUnixTimeMillis = TimeUtils.CurrentTimeMillis();
            infoPanelText.AppendFormat("\n - Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(clientUnixTimeMillis).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            infoPanelText.AppendFormat("\n - Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.ServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            // Client time minus TimeOffset. For example, client 1,000,000 ms with offset 2,000 ms
            // shows the instant 998,000 ms.
            infoPanelText.AppendFormat("\n - Adjusted Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(clientUnixTimeMillis - GameClient.Instance.TimeOffset).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            infoPanelText.AppendFormat("\n - Raw Client Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.RawClientTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            infoPanelText.AppendFormat("\n - Raw Server Time: {0}", TimeUtils.DateTimeFromUnixTimestampMilliseconds(GameClient.Instance.RawServerTime).ToString("yyyy/MM/dd H:mm:ss (zzz)"));
            infoPanelText.AppendFormat("\n - Offset secs: {0}", GameClient.Instance.TimeOffsetSeconds);

            infoPanelText.Append("\n\nDEVICE:");
            infoPanelText.AppendFormat("\n - DPI: {0}", Screen.dpi);
            infoPanelText.AppendFormat("\n - Resolution: {0}x{1}", Screen.width, Screen.height);
            infoPanelText.AppendFormat("\n - ttk2d Platform: {0}", tk2dSystem.CurrentPlatform);
            infoPanelText.AppendFormat("\n - Memory: {0}", SystemInfo.systemMemorySize);
            infoPanelText.AppendFormat("\n - GPU Memory: {0}", SystemInfo.graphicsMemorySize);
            infoPanelText.AppendFormat("\n - CPU: {0} ({1})", SystemInfo.processorType, SystemInfo.processorCount);
            infoPanelText.AppendFormat("\n - Model: {0} ({1} - {2})", SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceType);
            infoPanelText.AppendFormat("\n - UID: {0}", SystemInfo.deviceUniqueIdentifier);
            infoPanelText.AppendFormat("\n - OS: {0}", SystemInfo.operatingSystem);

            infoPanelText.Append("\n\nFACEBOOK:");
            infoPanelText.AppendFormat("\n - AppId: {0}", GameController.Instance.FacebookAppId);

            infoPanelText.Append("\n\nSMARTFOX:");
            infoPanelText.AppendFormat("\n - Connected: {0}", GameClient.Instance.IsConnected);
            infoPanelText.AppendFormat("\n - Debug: {0}", GameClient.Instance.IsSmartfoxDebug());
            infoPanelText.AppendFormat("\n - Host: {0}:{1}", GameClient.Instance.GetSmartfoxIP(), GameClient.Instance.GetSmartfoxPort());
            infoPanelText.AppendFormat("\n - Version: {0}", GameClient.Instance.GetSmartfoxVersion());
            infoPanelText.AppendFormat("\n - Zone: {0}", GameClient.Instance.GetSmartfoxZone());
            infoPanelText.AppendFormat("\n - Connection mode: {0}", GameClient.Instance.GetSmartfoxConnectionMode());
            Sfs2X.Entities.Room lastJoinedRoom = GameClient.Instance.GetLastJoinedRoom();
            // Shows "---" when no room has been joined, to avoid reading Name from null.
            infoPanelText.AppendFormat("\n - Room: {0}", lastJoinedRoom == null ? "---" : lastJoinedRoom.Name);

            infoPanelText.Append("\n\nPUSH NOTIFICATIONS:");
            infoPanelText.AppendFormat("\n - DeviceToken: {0}", PriroVio.PSPluginController.Instance.PushController.DeviceToken);
            infoPanelText.AppendFormat("\n - ARN: {0}", PriroVio.PSPluginController.Instance.PushController.ARN);
            infoPanelText.AppendFormat("\n - UID: {0}", PriroVio.PSPluginController.Instance.PushController.UID);
            infoPanelText.AppendFormat("\n - Idfa: {0}", PriroVio.PSPluginController.Instance.PushController.Idfa);
            infoPanelText.AppendFormat("\n - Initialized: {0}", PriroVio.PSPluginController.Instance.PushController.Initialized);
            infoPanelText.AppendFormat("\n - HasEndpoint: {0}", PriroVio.PSPluginController.Instance.PushController.HasEndpoint);
            infoPanelText.AppendFormat("\n - IsServiceActive: {0}", PriroVio.PSPluginController.Instance.PushController.IsServiceActive);
            infoPanelText.AppendFormat("\n - InAppNotifications: {0}", PriroVio.PSPluginController.Instance.PushController.EnableInAppNotifications);

            // Only the section heading is written. No advertising lines follow it.
            infoPanelText.Append("\n\nADVERTISING:");
            
            labelInfo.text = infoPanelText.ToString();
        }

        private void UpdateButtonState() {
            // Each caption names the action the next click will take. For example, a running
            // server shows "Stop Service".
            labelAdminServer.text = (GameClient.Instance.IsAdminServerActive() ? "Stop" : "Start") + " Service";
            labelLogger.text = (GameClient.Instance.IsRemoteLogActive() ? "Stop" : "Start") + " Logger";
            labelSFSLog.text = (TaldaRio.GameClient.EnableSFSLog ? "Stop" : "Start") + " SFS Log";
            labeFSFDebug.text = (GameClient.Instance.IsSmartfoxDebug() ? "Disable" : "Enable") + " SFS Debug";
            labelDebugFailPurchases.text = (StoreController.Instance.FailValidation ? "Disable" : "Enable") + " Fail Purchases";
            labelDebugBreakSignature.text = (StoreController.Instance.BreakSignatureValidation ? "Disable" : "Enable") + " Break Signature";
            // Remote logging can only be toggled while the admin server is active.
            buttonLogger.interactable = GameClient.Instance.IsAdminServerActive();
        }
    }
}
