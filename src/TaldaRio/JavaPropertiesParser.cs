/*
 * Splits the text into lines and skips blank and comment lines. Continuation lines are joined
 * before the key and value are split at the first unescaped separator. Key and value are then
 * unescaped and trimmed with the caller's characters. Later duplicates overwrite earlier ones.
 */
using System.Collections.Generic;
using System.Text;

namespace TaldaRio
{
	// Reads Java .properties text (key=value or key: value lines, # and ! comments, \ line continuations, \n \t \uXXXX escapes).
	public static class JavaPropertiesParser
	{
		public static Dictionary<string, string> ToDiccionary(string text, char[] trim, bool keyToLower)
		{
			var result = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(text))
			{
				return result;
			}

			// Only CRLF and LF end lines; a lone CR stays inside a line.
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].TrimStart(' ', '\t', '\f');
				if (line.Length == 0 || line[0] == '#' || line[0] == '!')
				{
					continue;
				}
				// Join continuation lines (an odd number of trailing backslashes)
				while (EndsWithContinuation(line) && i + 1 < lines.Length)
				{
					// Drops the trailing backslash and appends the next line without its
					// indentation, e.g. "a=1,\" plus "  2" gives "a=1,2".
					line = line.Substring(0, line.Length - 1) + lines[++i].TrimStart(' ', '\t', '\f');
				}

				// The separator search skips escaped characters, so "a\=b=c" gives key "a=b" and
				// value "c".
				int sep = FindSeparator(line);
				string key = Unescape(sep < 0 ? line : line.Substring(0, sep)).Trim(trim);
				string value = sep < 0 ? string.Empty : Unescape(line.Substring(sep + 1).TrimStart(' ', '\t', '\f')).Trim(trim);
				// Lines whose key is empty after trimming are dropped.
				if (key.Length == 0)
				{
					continue;
				}
				result[keyToLower ? key.ToLowerInvariant() : key] = value;
			}
			return result;
		}

		private static bool EndsWithContinuation(string line)
		{
			int count = 0;
			for (int i = line.Length - 1; i >= 0 && line[i] == '\\'; i--)
			{
				count++;
			}
			// An even run is escaped backslashes, so "x\\" does not continue onto the next line.
			return count % 2 == 1;
		}

		private static int FindSeparator(string line)
		{
			for (int i = 0; i < line.Length; i++)
			{
				if (line[i] == '\\')
				{
					i++;
				}
				else if (line[i] == '=' || line[i] == ':')
				{
					return i;
				}
			}
			return -1;
		}

		private static string Unescape(string s)
		{
			if (s.IndexOf('\\') < 0)
			{
				return s;
			}
			var sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				// A lone backslash at the very end is kept as a literal backslash.
				if (c != '\\' || i + 1 >= s.Length)
				{
					sb.Append(c);
					continue;
				}
				char n = s[++i];
				switch (n)
				{
					case 'n': sb.Append('\n'); break;
					case 't': sb.Append('\t'); break;
					case 'r': sb.Append('\r'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						// Needs four characters after the u; otherwise both the backslash and the
						// u are dropped, and non-hex digits make the conversion throw.
						if (i + 4 < s.Length)
						{
							sb.Append((char)System.Convert.ToInt32(s.Substring(i + 1, 4), 16));
							i += 4;
						}
						break;
					// Any other escaped character stands for itself, e.g. "\=" becomes "=".
					default: sb.Append(n); break;
				}
			}
			return sb.ToString();
		}
	}
}
