/*
 * Loads an ad page into a hidden webview and reacts to the page's messages by showing the ad,
 * closing it or reporting whether an ad is available. Init must run first: it sets up the webview,
 * hides the popup, stores the callbacks with no-op or always-true defaults for null, then loads
 * the URL. An "ad" message with skiped closes the popup and reports false only for info "noad" or
 * "timeout"; one with started and no skip_time shows the ad if shouldShowAd allows it, else
 * closes, and reports true in both cases. An external-link message logs the URL and closes.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class PopupAdWebview : PopupWebview
	{
		private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Advertising;

		private AdAvailabilityHandler onAdAvailable;
		private Func<bool> shouldShowAd;

		protected override void OnAwake()
		{
            // No dim while the ad is hidden; Show turns dimming on and adds it.
            applyDim = false;
		}

		public void Init(string url, Func<bool> shouldShowAd, AdAvailabilityHandler onAdAvailable)
		{
			ConfigureWidgetWebview();
			Hide();

			this.onAdAvailable = onAdAvailable ?? (_ => {});
            this.shouldShowAd = shouldShowAd ?? (() => true);
			widgetWebview.LoadUrl(url);
		}

		private void Show()
		{
			widgetWebview.Visible = true;
			this.SetVisible(true);
            EatInput = true;
            applyDim = true;
            AddDim();
		}

		private void Hide()
		{
			widgetWebview.Visible = false;
			this.SetVisible(false);
            EatInput = false;
		}

		private void ConfigureWidgetWebview()
		{
			widgetWebview = GetChildWidget<WidgetWebview>("WidgetWebview");

			widgetWebview.Init(true, null, false);

			widgetWebview.Transparent = true;
			widgetWebview.BackButtonEnable = false;
			widgetWebview.ImmersiveMode = true;
			widgetWebview.ShowSpinnerWhenLoading = false;
            widgetWebview.UseWideViewport = true;
            widgetWebview.BouncesEnable = false;

			widgetWebview.OnMessageReceived += HandleMessageReceived;
		}

		void HandleMessageReceived(string message, Dictionary<string, string> parameters)
		{
			PSLog.L(LOG_CATEGORY)(PSLog.Format(LOG_CATEGORY, "Handling message from webview: {0}", message));

			if(message.Equals("ad"))
			{
				ProcessAdMessage(parameters);
			}
			else if(message.Equals("openingLinkInExternalBrowser"))
			{
				ProcessExternalLinkMessage(parameters);
			}
		}

		private void ProcessAdMessage(Dictionary<string, string> parameters)
		{
			// Each flag is true only when its key exists and its value is exactly "true"; a
			// missing skip_time becomes -1.
			bool started = parameters.ContainsKey("started") && parameters["started"].Equals("true");
			bool skiped = parameters.ContainsKey("skiped") && parameters["skiped"].Equals("true");
			string info = parameters.ContainsKey("info") ? parameters["info"] : string.Empty;
			int skipTime = parameters.ContainsKey("skip_time") ? Convert.ToInt32(parameters["skip_time"]) : -1;

			PSLog.L(LOG_CATEGORY)(PSLog.Format(LOG_CATEGORY, "Message parameters: (started: {0}), (skipped: {1}), (info: {2}), (skipTime: {3})", started, skiped, info, skipTime));

			if(skiped)
			{
				CleanUpAndClose();
				if(info.Equals("noad") || info.Equals("timeout"))
				{
					onAdAvailable(false);
				}
			}
			else if(started && skipTime == -1)
			{
			    if (shouldShowAd())
			    {
			        Show();
			    }
			    else
			    {
                    PSLog.W(LOG_CATEGORY)(PSLog.Format(LOG_CATEGORY, "Disposing ad because we are not allowed to show ads."));
                    CleanUpAndClose();
                }

				// Availability is reported as true even when the ad was closed because showing it
				// was not allowed.
				onAdAvailable(true);
			}
		}

		private void ProcessExternalLinkMessage(Dictionary<string, string> parameters)
		{
			string url = parameters.ContainsKey("url") ? parameters["url"] : string.Empty;

			PSLog.L(LOG_CATEGORY)(PSLog.Format(LOG_CATEGORY, "Message parameters: (url: {0})", url));

			CleanUpAndClose();
		}

		public delegate void AdAvailabilityHandler(bool available);
	}
}
