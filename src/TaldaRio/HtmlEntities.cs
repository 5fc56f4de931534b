using System.Net;

namespace TaldaRio
{
	public static class HtmlEntities
	{
		// Character of a named HTML entity ("amp" -> '&'), or (char)0 when the name is unknown.
		public static char Lookup(string entity)
		{
			if (string.IsNullOrEmpty(entity))
				return (char)0;
			string encoded = "&" + entity + ";";
			string decoded = WebUtility.HtmlDecode(encoded);
			return decoded != encoded && decoded.Length == 1 ? decoded[0] : (char)0;
		}
	}
}
