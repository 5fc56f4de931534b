using System.Collections.Generic;
using TaldaRio.FacebookSDK;

namespace TaldaRio.Connection
{
	// The data of the deep link the game was opened with, sent once with the next SmartFox login.
	public class DeepLink
	{
		public string Affiliate { get; private set; }
		public string Promo { get; private set; }
		public string Match { get; private set; }
		public bool SentToSFS { get; set; }

		public static DeepLink GetCurrent()
		{
			Dictionary<string, string> args = FacebookController.DeepLinkArgs;
			if (args == null)
			{
				return null;
			}
			return new DeepLink
			{
				Affiliate = Arg(args, "psAffiliate", "affiliate"),
				Promo = Arg(args, "psPromo", "promo"),
				Match = Arg(args, "psMatch", "match"),
			};
		}

		private static string Arg(Dictionary<string, string> args, string key, string altKey)
		{
			string value;
			return args.TryGetValue(key, out value) || args.TryGetValue(altKey, out value) ? value : null;
		}
	}
}
