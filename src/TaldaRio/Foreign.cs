using System.Globalization;
using System.Threading;

namespace TaldaRio
{
	// Makes the game independent of the device's (foreign) regional settings: numbers and dates in server data, settings
	// and prefs are parsed and written in the invariant culture; texts for the player go through Locales.CI.
	public static class Foreign
	{
		public static void Init()
		{
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}
	}
}
