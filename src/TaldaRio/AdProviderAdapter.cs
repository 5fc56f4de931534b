/*
 * Subclasses supply the name, the readiness event, ad display and the showing state. The base
 * gives empty Start and login hooks, lowercases the platform label, and turns a finished ad into a
 * debug line and a global AdFinishedEvent. The three log helpers put the provider name in brackets
 * before each message, under the advertising category.
 */
using System;
using TaldaRio.Events;

namespace TaldaRio
{
	// Base of the ad providers: platform label and logging under the provider's name.
	public abstract class AdProviderAdapter : IAdProvider
	{
		const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Advertising;

		protected AdProviderAdapter()
		{
		}

		public abstract event OnAdProviderReadyDelegate OnProviderReady;
		public abstract string ProviderName { get; }
		public abstract void ShowAd(string zone, bool reward, Func<bool> shouldShowAd, Action<bool> callback);
		public abstract bool IsShowingAd();

		protected string Platform
		{
			// Recomputed and lowercased on each read, so callers compare against lowercase labels.
			get { return ProjectSettings.GetPlatformLabel().ToLowerInvariant(); }
		}

		public virtual void Start()
		{
		}

		public virtual void OnLoginCompleted(bool firstLogin)
		{
		}

		public virtual void NotifyAdFinished(bool success)
		{
			LogD("ad finished (success: {0})", success);
			// Subscribers of AdFinishedEvent get the outcome after the debug line is logged.
			GlobalEventManager.TriggerEvent(new AdFinishedEvent(success));
		}

		protected void LogI(string format, params object[] args)
		{
			PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[" + ProviderName + "] " + format, args));
		}

		protected void LogD(string format, params object[] args)
		{
			PSLog.D(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[" + ProviderName + "] " + format, args));
		}

		protected void LogW(string format, params object[] args)
		{
			PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "[" + ProviderName + "] " + format, args));
		}
	}
}
