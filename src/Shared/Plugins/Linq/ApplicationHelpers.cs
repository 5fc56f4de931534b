/*
 * Returns the app language by asking the platform plugin for the device locale.
 */
using PriroVio;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio.Helpers.CrossPlatform {
	public static class ApplicationHelpers {
		public static string GetAppLanguage () {
			return PSPluginController.GetDeviceLocale ();
		}
	}
}
