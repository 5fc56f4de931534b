using System;

namespace TaldaRio
{
	public static class PhoneUtils
	{
		// The calling code of the player's country (e.g. "34"), as the web API sees it; callback(error, code).
		public static void GetUsersCountryCode(Action<string, string> callback)
		{
			var url = string.Format("{0}/api/platform/phoneCountryCode", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost);
			PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance().Get(url, response =>
			{
				string code = response.HasData ? response.Data.Trim().TrimStart('+') : null;
				if (response.HasError || string.IsNullOrEmpty(code))
				{
					callback(response.HasError ? response.DisplayError : "No country code", null);
				}
				else
				{
					callback(null, code);
				}
			}, GameController.PS_WWW_TIMEOUT);
		}
	}
}
