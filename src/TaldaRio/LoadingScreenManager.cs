/*
 * Drives a full-screen loading overlay built from child objects: a background sprite, a tip label,
 * a progress label and a progress bar. OnAwake caches these objects and the labels' shader colour
 * params, and OnStart hides the overlay. SetLoadingScreen applies a LoadingStyleConfig, and it
 * must run before Show(true) when the style has no collection, because Show then reads the remote
 * resource from the config. Show either switches at once or first downloads the remote background,
 * and UpdateProgress feeds the bar and label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class LoadingSreenManager : PersistentSingleton<LoadingSreenManager, ShowInHierarchyNoSpawn>
    {
        private Node node;

        private List<string> LoadingTips;

        private CustomShader.CustomParam loadingTipFill;
        private CustomShader.CustomParam loadingTipBackground;

        private CustomShader.CustomParam progressLabelFill;
        private CustomShader.CustomParam progressLabelBackground;

        LoadingStyleConfig config;

        public tk2dSprite SpriteLoadingScreen { get; private set; }
        public RemoteSprite RemoteSpriteLoadingScreen { get; private set; }
        public tk2dTextMesh LabelLoadingTips { get; private set; }
        public tk2dTextMesh LoadingProgressLabel { get; private set; }
        public ProgressBar LoadingProgress { get; private set; }

        public bool Showing { get; private set; }

        private bool usesCollection;

        protected override void OnAwake()
        {
            base.OnAwake();
            node = this.GetOrAddComponent<Node>();
            SpriteLoadingScreen = node.GetChildSprite("LoadingScreen");
            // The cache type set here is overwritten from the config each time Show loads a remote
            // background.
            RemoteSpriteLoadingScreen = SpriteLoadingScreen.GetOrAddComponent<RemoteSprite>().Do(r => r.UniformScale = false).Do(r => r.CacheType = DownloadController.CacheType.Version);

            LabelLoadingTips = node.GetChildLabel("LoadingTips");
            LoadingProgressLabel = node.GetChildLabel("LoadingProgressLabel");

            CustomShader tipShader = LabelLoadingTips.GetComponent<CustomShader>();
            // The colour params stay null when a label has no CustomShader. SetLoadingScreen
            // writes all four params, so it relies on both labels carrying a CustomShader.
            if (tipShader)
            {
                loadingTipFill = tipShader.SetParam(new CustomShader.CustomParam("_fontColor", CustomShader.ParamType.Color, Color.black));
                loadingTipBackground = tipShader.SetParam(new CustomShader.CustomParam("_secondColor", CustomShader.ParamType.Color, Color.gray));
            }
            CustomShader progressShader = LoadingProgressLabel.GetComponent<CustomShader>();
            if (progressShader)
            {
                progressLabelFill = progressShader.SetParam(new CustomShader.CustomParam("_fontColor", CustomShader.ParamType.Color, Color.black)); ;
                progressLabelBackground = progressShader.SetParam(new CustomShader.CustomParam("_secondColor", CustomShader.ParamType.Color, Color.gray));
            }

            LoadingProgress = node.GetChildWidget<ProgressBar>("LoadingProgress");

            // Starts empty, so the first tip request fetches the localized tips.
            LoadingTips = new List<string>();
            gameObject.SetSortingLayerRecursively("Top");

        }

        protected override void OnStart()
        {
            base.OnStart();
            LoadingProgress.SetProgress(0f, false, 0);
            // The overlay starts hidden with an empty bar until Show(true) is called.
            gameObject.SetActive(false);
        }

        protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted(prevScene, newScene);
            // Hides the overlay with an animation when a scene change finishes outside a game
            // scene while the overlay is still active.
            if (gameObject.IsActive() && !GameController.Instance.CurrentScene.IsGame)
            {
                this.Show(false, animate: true);
            }
        }

        void UpdateLoadingTips()
        {
            // Refetches whenever the list is empty, so tips that are missing at first are picked
            // up on a later call.
            if (LoadingTips == null || LoadingTips.Count == 0)
            {
                LoadingTips = Locales.Instance.GetMatching(new TaldaRio.Wildcard("LoadingScreen.Tips.*"));
            }

        }

        public string GetLoadingTip()
        {
            UpdateLoadingTips();
            return LoadingTips.PickRandom();
        }

        public void SetLoadingScreen(LoadingStyleConfig loadingConfig)
        {
            config = loadingConfig;
            usesCollection = false;
            // A collection takes precedence: the sprite named Loading is taken from it at
            // config.Scale, and any remote image is cleared. Without a collection, Show loads the
            // remote resource later. With neither, only a warning is logged, and the colours are
            // still applied.
            if (!string.IsNullOrEmpty(config.CollectionName))
            {
                usesCollection = true;
                tk2dSpriteCollectionData loadingCollection = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>(config.CollectionName);
                if (loadingCollection)
                {
                    SpriteLoadingScreen.transform.localScale = new Vector3(config.Scale, config.Scale, 1f);
                    SpriteLoadingScreen.SetSprite(loadingCollection, "Loading");
                }
                else
                {
                    UnityEngine.Debug.LogWarning(string.Format(":LoadingScreen: Could not set null collection {0}", config.CollectionName));
                }
                RemoteSpriteLoadingScreen.Clear();
            }
            else if (string.IsNullOrEmpty(config.RemoteSpriteResource))
            {
                UnityEngine.Debug.LogWarning(string.Format(":LoadingScreen: We need atleast a collection ref or a remote resource to function!"));
            }
            LoadingProgress.SetFillColor(config.PrimaryColor);
            LoadingProgress.SetBackColor(config.SecondaryColor);
            loadingTipFill.SetColorVal(config.FontStyle.FontColor);
            loadingTipBackground.SetColorVal(config.FontStyle.ShadowColor);

            progressLabelFill.SetColorVal(config.FontStyle.FontColor);
            progressLabelBackground.SetColorVal(config.FontStyle.ShadowColor);
        }

        public void Show(bool show, Action<bool> onShow = null, bool animate = true)
        {
            Action doShow = () =>
            {
                // Frees the remote background only if the overlay is still hidden when this runs,
                // so a Show(true) that arrives during a hide animation keeps the image.
                Action done = () =>
                {
                    if (!Showing)
                    {
                        RemoteSpriteLoadingScreen.Clear();
                    }
                };
                Showing = show;
                if (animate)
                {
                    // Grows in with a slight overshoot and fades out with an exponential ease,
                    // each over 0.5 seconds.
                    node.ShowNode(show, duration: 0.5f
                        , onFinished: done, interpolator: show ? (Interpolator)new Interpolator.BackOut(1.70158f) : Interpolator.Exp10Out);

                }
                else
                {
                    node.SetActive(show);
                }
                // Each show or hide resets the bar and the label to 0.
                UpdateProgress(0f);

                if (show)
                {
                    SetRandomTip();
                    if (onShow != null)
                    {
                        // onShow(true) fires as soon as showing starts, not when the animation
                        // ends.
                        onShow(true);
                    }
                }
                // If we were already showing, our onComplete above will never get called, so check it here as well
                if (!node.IsActive)
                {
                    done();
                }
            };
            // Hiding and collection-based styles need no download. Otherwise the remote background
            // must load first; if it fails, nothing is shown and onShow receives false.
            if (usesCollection || !show)
            {
                doShow();
            }
            else
            {
                // Remote backgrounds are scaled by the screen multiplier instead of config.Scale.
                SpriteLoadingScreen.transform.localScale = new Vector3(ScreenUtils.GetLoadingScreenSizeMultiplier(), ScreenUtils.GetLoadingScreenSizeMultiplier(), 1f);
                RemoteSpriteLoadingScreen.CacheType = config.RemoteSpriteCacheType;
                RemoteSpriteLoadingScreen.SetSprite(config.RemoteSpriteResource, success =>
                {
                    if (success)
                    {
                        doShow();
                    }
                    else if (onShow != null)
                    {
                        onShow(false);
                    }
                });
            }
        }

        private void SetRandomTip()
        {
            string tip = GetLoadingTip();
            if (!string.IsNullOrEmpty(tip))
            {
                LabelLoadingTips.SetActive(true);
                LabelLoadingTips.text = tip;
            }
            else
            {
                // A null or empty tip hides the label rather than showing a blank line.
                LabelLoadingTips.SetActive(false);
            }
        }

        public void UpdateProgress(float progress)
        {
            // Clamped, so for example 1.3 shows a full bar and -0.2 an empty one.
            progress = Mathf.Clamp01(progress);
            LoadingProgress.SetProgress(progress, false);
            LoadingProgressLabel.text = MiscExt.Percentage(progress, 0);
        }
    }
}
