/*
 * Converts escaped text back to plain characters. It handles backslash-u hex escapes with a
 * regular expression, a byte-level re-encoding that is read back as UTF-8, and HTML entities. HTML
 * entities go through HttpUtility.HtmlDecode, which scans the string once and writes decoded
 * characters to a TextWriter.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Text;
using TaldaRio.Helpers.CrossPlatform;

namespace TaldaRio
{
	public class UnicodeUtils
	{
		public UnicodeUtils()
		{
		}

		public static String FromUnicodeToString(string input)
		{
			return new Regex(@"\\[uU]([0-9A-Fa-f]{4})").Replace(input, match => ((char)Int32.Parse(match.Groups[1].Value, NumberStyles.HexNumber)).ToString());
		}
		
		public static String FromUnicodeToStringByteLevel(string input)
		{
			byte[] encodedBytes = EncodingHelpers.EncodeDefaultX(input);
			// The bytes from EncodingHelpers.EncodeDefaultX are interpreted as UTF-8, whatever
			// encoding produced them.
			return Encoding.UTF8.GetString(encodedBytes);
		}
		public static String FromHtmlEncodeToString(string input)
		{
			return HttpUtility.HtmlDecode(input);
		}

	}
}

namespace TaldaRio
{
	public sealed class HttpUtility
	{
		static char[] s_entityEndingChars = new char[] { ';', '&' };
		
		public static string HtmlDecode (string s)
		{
			if (s == null)
				return null;
			
			// A string with no ampersand is returned unchanged, skipping the writer.
			if (s.IndexOf ('&') < 0)
				return s;
			
			StringBuilder output = new StringBuilder ();
			StringWriter writer = new StringWriter (output);
			HtmlDecode (s, writer);
			return output.ToString ();
		}
		
		public static void HtmlDecode (String s, System.IO.TextWriter output)
		{
			if (s != null) {
				if (s.IndexOf ('&') < 0) {
					output.Write (s);
				} else {
					int l = s.Length;
					for (int i = 0; i < l; i++) {
						char ch = s [i];
						if (ch == '&') {
							// The entity ends at the next ';' or '&'. If an '&' comes first, or
							// neither appears, the current '&' is written literally and scanning
							// resumes after it, so "a & b" passes through.
							int index = s.IndexOfAny (s_entityEndingChars, i + 1);
							if (index > 0 && s [index] == ';') {
								string entity = s.Substring (i + 1, index - i - 1);
								if (entity.Length > 1 && entity [0] == '#') {
									try {
										if (entity [1] == 'x' || entity [1] == 'X') {
											// "#x41" and "#65" both decode to 'A'; the parsed
											// value is cast to a single char.
											ch = (char)Int32.Parse (entity.Substring (2), NumberStyles.AllowHexSpecifier);
										} else {
											ch = (char)Int32.Parse (entity.Substring (1));
										}
										i = index;
									} catch (FormatException) {
										i++;
									} catch (ArgumentException) {
										i++;
									}
								} else {
									i = index;
									// Named entities are resolved by HtmlEntities.Lookup. A zero
									// result means the name is unknown, and the text "&name;" is
									// copied back out unchanged.
									char entityChar = HtmlEntities.Lookup (entity);
									if (entityChar != (char)0) {
										ch = entityChar;
									} else {
										output.Write ('&');
										output.Write (entity);
										output.Write (';');
										continue;
									}
								}
							}
						}
						output.Write (ch);
					}
				}
			}
		}
	}
}
