/*
 * Runs the app's entry scene. On awake it sets the frame rate and screen sleep, creates shared
 * singletons and increments a session counter. On start it requests global properties and
 * continues whatever the outcome, then requests them again with the flag set to true before
 * downloading the "initial" master bundle. A finished download, or no such bundle, leads to the
 * login scene once a device id arrives. A failed download offers a retry, and a failed second
 * request reloads this scene.
 */
using DeviceIdentification;
using UnityEngine;
using TaldaRio;
using TaldaRio.Analytics;
using TaldaRio.Extensions;
using TaldaRio.Jobs;
using TaldaRio.UI;
using TaldaRio.UI.Widgets;

namespace TaldaRio
{
    public class EntryScene : TaldaRio.Scene
    {
        private LoadingBar loadingBar;

        public EntryScene()
        { }

        protected override void OnAwake()
        {
            base.OnAwake();

            this.loadingBar = this.GetChildWidget<LoadingBar>("LoadingBar");
            loadingBar.SetActive(false);

            Application.targetFrameRate = 30;
            //	Keep screen on
            Screen.sleepTimeout = -1;

            Foreign.Init();
            AdminMenu.Init();

            // The returned instances are discarded, so these calls matter only for what each
            // GetInstance does when first called.
            Logger.GetInstance();
            HTTPClient.GetInstance();
            TaskRunner.GetInstance();
            ProjectSettings.GetInstance();
            GameObjectPool.GetInstance();
            UIWidgetManager.GetInstance();
            TalsavikAnalytics.GetInstance();
            // A missing key reads as 0, so the first launch stores 1.
            PlayerPrefs.SetInt("num_sessions", PlayerPrefs.GetInt("num_sessions", 0) + 1);
        }

        public override Scene.SceneType GetSceneType()
        {
            return Scene.SceneType.Entry;
        }

        protected override bool HasMenuMetroButton()
        {
            return false;
        }

        protected override void OnStart()
        {
            base.OnStart();
            this.IsSceneReady = true;

            this.RequestGlobalProperties();
        }

        private void RequestGlobalProperties()
        {
            // The same handler is passed for both outcomes, so the flow moves on even if this
            // request fails.
            GameController.Instance.Connection.TryRequestGlobalProperties(this.OnGlobalPropertiesRequestFinished,
                                                                          this.OnGlobalPropertiesRequestFinished,
                                                                          false);
        }

        private void OnGlobalPropertiesRequestFinished()
        {
            this.StartInitialDownload();
            ThemeManager.GetInstance();
            base.CheckForBackgroundMusic();
        }

        private void StartInitialDownload()
        {
            // Failure here shows a network error whose callback travels back to EntryScene,
            // restarting the whole sequence from awake.
            GameController.Instance.Connection.TryRequestGlobalProperties(
                () => { this.DownloadInitialBundleOrTravel(); },
                () =>
                {
                    ConnectionUI.NotifyNetworkError(
                        () => { Traveler.TravelToScene(Traveler.TravelConfig.Transparent("EntryScene")); });
                }, true);
        }

        private void DownloadInitialBundleOrTravel()
        {
            AssetBundleManager.MasterBundleConfig masterBundle = null;

            masterBundle = GameClient.GetMasterBundle("initial");

            // A null config means global properties define no initial bundle, so login proceeds
            // without one.
            if(masterBundle != null)
            {
                loadingBar.SetActive(true);

                loadingBar.SetRandomTip();
                masterBundle.Unload(false);
                masterBundle.DownloadLoad((success) =>
                {
                    if (success == true)
                    {
                        masterBundle.Unload(false);
                        this.TravelToLogin(masterBundle);
                    }
                    else
                    {
                        DownloadError();
                    }
                }, delegate(float progress)
                {
                    // Progress updates are dropped if loadingBar is null.
                    if (loadingBar != null)
                    {
                        loadingBar.UpdateProgress(progress);
                    }
                });
            }
            else
            {
                PSLog.W(CommonLogCategories.AssetBundles).Invoke(PSLog.Format(CommonLogCategories.AssetBundles, "No initial master bundle defined in global properties"));
                TravelToLogin(null);
            }
        }

        private void DownloadError()
        {
            // The dialog's retry runs DownloadInitialBundleOrTravel again, so a failed download
            // can be retried any number of times.
            ShowErrorDialog(this.DownloadInitialBundleOrTravel, "PopupError.GenericTitle", "PopupGeneric.FailedToLoadRequiredContent");
        }

        private void TravelToLogin(AssetBundleManager.MasterBundleConfig masterBundle)
        {
            GameClient.Instance.OnInitialBundleDownloaded(masterBundle);

            // Travel waits for the device id callback, and an empty or null configured login scene
            // name falls back to "LoginScene".
            DeviceIdentification.DeviceIdentification.Instance.WithTalsaVikDeviceId(delegate(string deviceId)
            {
                var loginSceneName = ProjectSettings.GetInstance().SceneSettings.LoginSceneName;
                Traveler.TravelToScene(Traveler.TravelConfig.Transparent(!string.IsNullOrEmpty(loginSceneName) ? loginSceneName : "LoginScene"));
            });
        }
    }
}
