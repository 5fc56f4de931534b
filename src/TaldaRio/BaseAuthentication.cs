using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	// What every login way shares: the token status check, the extra parameters sent with each login, secret-safe logging.
	public static class BaseAuthentication
	{
		public static class ExtraParams
		{
			public static string GameName { get { return ProjectSettings.GetGameName(); } }

			public static string Device { get { return ProjectSettings.GetPlatformLabel(); } }

			public static string Environment { get { return ProjectSettings.GetEnvironmentLabel(); } }

			// Parameters added to every login request of the web API
			public static Dictionary<string, string> Dict
			{
				get
				{
					var dict = new Dictionary<string, string>
					{
						{ "gameVersion", ProjectSettings.GetGameVersion().ToString() },
						{ "locale", Locales.Instance.LocaleCode ?? string.Empty },
						{ "idDevice", DeviceIdentification.DeviceIdentification.Instance.GetTalsaVikDeviceId() },
					};
					if (ProjectSettings.GetInstance().IsAffiliate)
					{
						dict["idAffiliate"] = ProjectSettings.GetInstance().GameSettings.CloneSettings.AffiliateId;
					}
					return dict;
				}
			}

			// Parameters the server asked to get back on the next SmartFox login (e.g. when it moves us to another host)
			public static ISFSObject ServerLoginParams { get; set; }

			public static string AddToUrl(string url)
			{
				return url.BuildURL(Dict);
			}

			public static void AddServerParams(SFSObject loginParameters)
			{
				if (ServerLoginParams != null)
				{
					loginParameters.PutSFSObject("loginParams", ServerLoginParams);
				}
			}
		}

		// Logs a label and a secret (URL with tokens, password); outside development the secret is masked.
		public static void LogSecret(Enum category, string label, string secret)
		{
			bool reveal = ProjectSettings.GetEnvironment() == GameController.EnvironmentType.Dev;
			PSLog.L(category, true)(PSLog.Format(category, "{0} {1}", label, reveal ? secret : "***"));
		}

		public static void TalsavikTokenStatus(string token, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
		{
			if (string.IsNullOrEmpty(token))
			{
				onError(TalsavikCredentials.Error.Cancelled("No saved token"));
				return;
			}

			var host = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
			var url = string.Format("{0}/api/platform/status/{1}/{2}", host, ExtraParams.GameName, ExtraParams.Device);
			url = AddToUrlWithToken(url, token);

			LogSecret(CommonLogCategories.TalsavikAuth, "Token status", url);
			PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance().Get(url, response =>
			{
				if (response.HasError)
				{
					onError(TalsavikCredentials.Error.HTTPError(response.Error));
				}
				else
				{
					TalsavikCredentials.Parse(response.Data).Match(error => onError(error), credentials => onSuccess(credentials));
				}
			}, GameController.PS_WWW_TIMEOUT);
		}

		private static string AddToUrlWithToken(string url, string token)
		{
			return ExtraParams.AddToUrl(url).BuildURL(new Dictionary<string, string> { { "talsavikToken", token } });
		}
	}
}
