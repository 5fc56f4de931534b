/*
 * Hashes the UTF-8 bytes of a string with SHA-1 and returns the 20-byte digest as 40 lowercase hex
 * characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace TaldaRio.Helpers.CrossPlatform {
	public static class CryptographyHelper {
		public static string GenerateSHA1 (string s) {
			using (SHA1Managed sha1 = new SHA1Managed ()) {
				var hash = sha1.ComputeHash (Encoding.UTF8.GetBytes (s));
				var sb = new StringBuilder ();
				foreach (var b in hash) {
					sb.AppendFormat ("{0:x2}", b);
				}
				return sb.ToString ();
			}
		}
	}
}
