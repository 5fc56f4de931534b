using System;

namespace TaldaRio
{
	public interface IAdProvider
	{
		string ProviderName { get; }
		event OnAdProviderReadyDelegate OnProviderReady;
		void Start();
		void OnLoginCompleted(bool firstLogin);
		// Requests an ad for the zone; callback(true) when one was available (and shown if shouldShowAd allows it).
		void ShowAd(string zone, bool reward, Func<bool> shouldShowAd, Action<bool> callback);
		bool IsShowingAd();
		void NotifyAdFinished(bool success);
	}

	public interface IHideableAdProvider
	{
		void HideAd();
	}

	public class AdProviderInitException : Exception
	{
		public AdProviderInitException(string message) : base(message)
		{
		}
	}
}
