/*
 * On awake it creates and starts one provider per name in "ad_service.providers". It then tells
 * every provider, on each completed login, whether that login is the first. PlayAd takes the
 * zone's listed providers, or all of them, and TryProviders asks them one at a time until one
 * succeeds or none is left.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio
{
	// Creates the ad providers named in the global settings ("ad_service.providers") and plays an ad of a zone
	// with the providers listed for it ("ad_service.zones.<zone>.providers", else every provider), first that has one.
	public class AdController : PersistentSingleton<AdController, ShowInHierarchy>
	{
		const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Advertising;

		private readonly List<IAdProvider> providers = new List<IAdProvider>();
		private bool loggedIn;

		protected override void OnAwake()
		{
			base.OnAwake();
			foreach (object entry in GameController.GetGlobalArray("ad_service.providers", new ArrayList()))
			{
				// Entries are turned into text. Unknown names and providers that throw
				// AdProviderInitException give null and are skipped.
				IAdProvider provider = CreateProvider(Convert.ToString(entry));
				if (provider != null)
				{
					providers.Add(provider);
					provider.Start();
				}
			}
			// Removing before adding keeps a single subscription if OnAwake runs again.
			GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
			GameController.Instance.OnLoginCompleted += OnLoginCompleted;
		}

		private IAdProvider CreateProvider(string name)
		{
			try
			{
				// The part after the AdMob provider name and its dot is passed to the
				// AdMobProvider constructor.
				if (name.StartsWith(AdMobProvider.PROVIDER_NAME + "."))
					return new AdMobProvider(name.Substring(AdMobProvider.PROVIDER_NAME.Length + 1));
				switch (name)
				{
					case ChartboostProvider.PROVIDER_NAME: return new ChartboostProvider();
					case FyberProvider.PROVIDER_NAME: return new FyberProvider();
					case IMAdsProvider.PROVIDER_NAME: return new IMAdsProvider();
					case TrialPayProvider.PROVIDER_NAME: return new TrialPayProvider();
					case VidCoinProvider.PROVIDER_NAME: return new VidCoinProvider();
				}
				PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "Unknown ad provider {0}", name));
			}
			catch (AdProviderInitException e)
			{
				PSLog.W(LOG_CATEGORY).Invoke(PSLog.Format(LOG_CATEGORY, "Ad provider {0} not started: {1}", name, e.Message));
			}
			return null;
		}

		private void OnLoginCompleted()
		{
			// first is true only on the first completed login seen by this controller.
			bool first = !loggedIn;
			loggedIn = true;
			foreach (IAdProvider provider in providers)
				provider.OnLoginCompleted(first);
		}

		// Ads only on game scenes other than the login, and never over another ad.
		public bool SceneAllowsAds
		{
			get
			{
				Scene scene = GameController.GetCurrentScene();
				return scene != null && !scene.IsLogin && !ShowingAd();
			}
		}

		public bool ShowingAd()
		{
			return providers.Exists(p => p.IsShowingAd());
		}

		public T Find<T>() where T : class, IAdProvider
		{
			return providers.Find(p => p is T) as T;
		}

		public IAdProvider Find(string providerName)
		{
			return providers.Find(p => p.ProviderName == providerName);
		}

		public IEnumerable<string> GetProviderNames()
		{
			return providers.ConvertAll(p => p.ProviderName);
		}

		public void PlayAd(string zone, bool reward = false, Action<bool> onFinish = null)
		{
			List<IAdProvider> candidates = new List<IAdProvider>();
			ArrayList names = GameController.GetGlobalArray(string.Format("ad_service.zones.{0}.providers", zone));
			// Zone names that match no created provider are dropped. A zone can end up with no
			// candidates and then reports false at once.
			if (names != null && names.Count > 0)
			{
				foreach (object name in names)
				{
					IAdProvider provider = Find(Convert.ToString(name));
					if (provider != null)
						candidates.Add(provider);
				}
			}
			else
			{
				candidates.AddRange(providers);
			}
			// A null onFinish becomes a no-op, so TryProviders can call it without checks.
			TryProviders(candidates, 0, zone, reward, onFinish ?? (ok => { }));
		}

		private void TryProviders(List<IAdProvider> candidates, int index, string zone, bool reward, Action<bool> onFinish)
		{
			if (index >= candidates.Count)
			{
				onFinish(false);
				return;
			}
			// Each provider gets a condition that a current scene exists. On failure the next
			// candidate is tried from the callback, so providers are asked in list order, never
			// two at once.
			candidates[index].ShowAd(zone, reward, () => GameController.GetCurrentScene() != null, ok =>
			{
				if (ok)
					onFinish(true);
				else
					TryProviders(candidates, index + 1, zone, reward, onFinish);
			});
		}
	}
}
