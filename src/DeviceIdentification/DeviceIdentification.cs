using System;
using System.Collections.Generic;
using TaldaRio;
using UnityEngine;

namespace DeviceIdentification
{
	// The id of this device for the TalsaVik backend: made once, kept in the player prefs.
	public class DeviceIdentification : SingletonDefault<DeviceIdentification>
	{
		public const string DEVICE_ID_PREF = "talsavik.device.id";

		public string GetTalsaVikDeviceId()
		{
			string id = PlayerPrefs.GetString(DEVICE_ID_PREF, string.Empty);
			if (string.IsNullOrEmpty(id))
			{
				string hardware = SystemInfo.deviceUniqueIdentifier;
				id = !string.IsNullOrEmpty(hardware) ? hardware : Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(DEVICE_ID_PREF, id);
				PlayerPrefs.Save();
			}
			return id;
		}

		public void WithTalsaVikDeviceId(Action<string> callback)
		{
			callback(GetTalsaVikDeviceId());
		}

		// Tells the backend another identifier of this device (e.g. the AppsFlyer id).
		public void SetTalsaVikIdentifier(string kind, string identifier, Action<bool> callback)
		{
			var url = string.Format("{0}/api/device/{1}/identifier", GameController.Instance.GameHost, GetTalsaVikDeviceId());
			var form = new Dictionary<string, string>
			{
				{ "kind", kind },
				{ "identifier", identifier ?? string.Empty },
				{ "gameName", ProjectSettings.GetGameName() },
			};
			PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.SendForm(url, form, response =>
			{
				if (callback != null)
				{
					callback(!response.HasError);
				}
			});
		}
	}
}
