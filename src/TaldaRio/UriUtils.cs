using System;
using System.Collections.Generic;

namespace TaldaRio
{
	public static class UriUtils
	{
		// Base URL of the static content server (global property), without a trailing slash.
		public static string GetCDNUrl()
		{
			return GameController.GetGlobalString("static_content_server_url", string.Empty).TrimEnd('/');
		}

		public static Uri TryParseUri(string uri)
		{
			Uri result;
			return !string.IsNullOrEmpty(uri) && Uri.TryCreate(uri, UriKind.Absolute, out result) ? result : null;
		}

		// Arguments of the query string; null when there are none.
		public static Dictionary<string, string> TryParseQueryArgs(Uri uri, bool unescape)
		{
			if (uri == null || string.IsNullOrEmpty(uri.Query) || uri.Query == "?")
				return null;
			var args = new Dictionary<string, string>();
			foreach (var part in uri.Query.TrimStart('?').Split('&'))
			{
				if (part.Length == 0)
					continue;
				int eq = part.IndexOf('=');
				string key = eq < 0 ? part : part.Substring(0, eq);
				string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
				if (unescape)
				{
					key = Uri.UnescapeDataString(key.Replace('+', ' '));
					value = Uri.UnescapeDataString(value.Replace('+', ' '));
				}
				args[key] = value;
			}
			return args;
		}
	}
}
