/*
 * A loading widget that takes no input and shows a progress bar, an optional percentage label and
 * a random tip. OnAwake finds the three children and hides the empty tip label. SetRandomTip loads
 * locale entries matching LoadingScreen.Tips.* (ignoring case) when the list is empty, then shows
 * one at random or hides the label if the pick is null or empty. UpdateProgress clamps its input
 * before passing it to the bar and label.
 */
using TaldaRio;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Widgets
{
    [RequireComponent(typeof(GridLayout))]
    [UIWidget]
    public class LoadingBar : Widget
    {
        public tk2dTextMesh LabelLoadingTips { get; private set; }

        // Labels
        public tk2dTextMesh LoadingProgressLabel { get; private set; }
        public ProgressBar LoadingProgress { get; private set; }

        List<string> LoadingTips;

        protected override void OnReset()
        {
            base.OnReset();

            // Turns input off and sets touches to pass through instead of being handled here.
            HasInput = false;
            PropagateTouchPassThrough = true;
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            LabelLoadingTips = GetChildLabel("LoadingTips");
            LoadingProgressLabel = GetChildLabel("LoadingProgressLabel");
            LoadingProgress = this.GetChildWidget<ProgressBar>("LoadingProgress");

            LoadingTips = new List<string>();
            LabelLoadingTips.SetActive(false);
            LabelLoadingTips.text = string.Empty;
        }

        private void UpdateLoadingTips()
        {
            // Reloads only when the list is null or empty, so a locale with no matching keys is
            // queried again on every call.
            if (LoadingTips == null || LoadingTips.Count == 0)
            {
                LoadingTips = Locales.Instance.GetMatching(new Wildcard("LoadingScreen.Tips.*", System.Text.RegularExpressions.RegexOptions.IgnoreCase));
            }
        }

        public string GetLoadingTip()
        {
            UpdateLoadingTips();
            return LoadingTips.PickRandom();
        }

        public void SetRandomTip()
        {
            var tip = GetLoadingTip();
            if (string.IsNullOrEmpty(tip) == false)
            {
                LabelLoadingTips.SetActive(true);
                LabelLoadingTips.text = tip;
            }
            else
            {
                LabelLoadingTips.SetActive(false);
            }
        }

        public void UpdateProgress(float progress)
        {
            // For example, 1.3 becomes 1 and -0.2 becomes 0, so the bar and label always get the
            // same value in the 0 to 1 range.
            progress = Mathf.Clamp01(progress);
            LoadingProgress.SetProgress(progress);

            if (LoadingProgressLabel != null)
            {
                LoadingProgressLabel.text = progress.Percentage();
            }
        }
    }
}
