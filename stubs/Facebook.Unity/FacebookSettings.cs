// Stand-in for Facebook.Unity.Settings (Facebook SDK for Unity): the SDK's settings asset, as statics.
using System.Collections.Generic;

namespace Facebook.Unity.Settings
{
	public static class FacebookSettings
	{
		public static List<string> AppIds { get; set; } = new List<string>();
		public static List<string> AppLabels { get; set; } = new List<string>();
		public static List<string> ClientTokens { get; set; } = new List<string>();
		public static List<UrlSchemes> AppLinkSchemes { get; set; } = new List<UrlSchemes>();
		public static int SelectedAppIndex { get; set; }
		public static bool Cookie { get; set; } = true;
		public static bool Logging { get; set; } = true;
		public static bool Status { get; set; } = true;
		public static bool Xfbml { get; set; }
		public static bool FrictionlessRequests { get; set; } = true;

		public static string AppId { get { return At(AppIds); } }
		public static string ClientToken { get { return At(ClientTokens); } }

		static string At(List<string> list)
		{
			return list != null && SelectedAppIndex >= 0 && SelectedAppIndex < list.Count ? list[SelectedAppIndex] : string.Empty;
		}

		public class UrlSchemes
		{
			public UrlSchemes(List<string> schemes = null)
			{
				Schemes = schemes ?? new List<string>();
			}

			public List<string> Schemes { get; set; }
		}
	}
}
