/*
 * Converts a string to bytes using the platform's default encoding.
 */
using System.Text;

namespace TaldaRio.Helpers.CrossPlatform
{
	public static class EncodingHelpers
	{
		public static byte[] EncodeDefaultX(string s)
		{
			return Encoding.Default.GetBytes (s);
		}
	}
}
