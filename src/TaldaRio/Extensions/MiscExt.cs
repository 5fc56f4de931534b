/*
 * Gathers extension helpers used across the game: null checks that treat destroyed Unity objects
 * as null, enum names with an optional lock-guarded cache, number and currency text formatted
 * through Locales.Instance, string helpers for URLs, hex colors, hashing and conversion, and JSON
 * parsing. JSON text is read by Newtonsoft into a token tree, and FromToken rebuilds that tree as
 * Hashtable, ArrayList and primitive values, which is the shape HashtableExt's typed getters
 * convert from. ConvertValue reuses FromJSONString for Hashtable targets. The only shared mutable
 * state is nameCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TaldaRio.Extensions
{
	// Extensions on any value, delegates, enums, numbers, strings, dates and JSON text.
	public static class MiscExt
	{
		#region Any value

		// Null check that also sees destroyed Unity objects as null.
		public static bool IsNull(this object obj)
		{
			// The pattern test is needed because Unity overloads == for UnityEngine.Object. A
			// destroyed object is still a live C# reference, so obj == null on the object-typed
			// parameter is false, but the overloaded comparison reports it as null.
			return obj == null || (obj is UnityEngine.Object uo && uo == null);
		}

		// Runs f on obj unless it is null; returns obj.
		public static T Map<T>(this T obj, Action<T> f)
		{
			// obj is returned even when it is null, so calls can keep chaining.
			if (!obj.IsNull())
				f(obj);
			return obj;
		}

		public static R Map<T, R>(this T obj, Func<T, R> f)
		{
			// A null or destroyed obj gives default(R), which is null, 0 or false. A caller
			// therefore cannot tell a null input from f returning that same default.
			return obj.IsNull() ? default(R) : f(obj);
		}

		public static R NullChain<T, R>(this T obj, Func<T, R> f)
		{
			// Behaves exactly as Map<T, R>.
			return obj.IsNull() ? default(R) : f(obj);
		}

		public static void Match<T>(this T obj, Action none, Action<T> some) where T : class
		{
			// Because IsNull is used, a destroyed Unity object takes the none branch.
			if (obj.IsNull())
				none();
			else
				some(obj);
		}

		public static void Match<T>(this T? obj, Action none, Action<T> some) where T : struct
		{
			if (obj.HasValue)
				some(obj.Value);
			else
				none();
		}

		// Fluent: runs f on obj and returns obj.
		public static T Do<T>(this T obj, Action<T> f)
		{
			// Unlike Map, f also runs when obj is null.
			f(obj);
			return obj;
		}

		public static T? Box<T>(this T value) where T : struct
		{
			// Wrapping the value as T? lets it reach the struct overload of Match.
			return value;
		}

		public static T ThrowIfNull<T>(this T obj)
		{
			// Destroyed Unity objects throw as well. The message names the static type, for
			// example "GameObject is null".
			if (obj.IsNull())
				throw new NullReferenceException(typeof(T).Name + " is null");
			return obj;
		}

		public static R Then<T, R>(this T value, Func<T, R> f)
		{
			return f(value);
		}

		public static void SafeInvoke<A, B>(this Action<A, B> action, A a, B b)
		{
			if (action != null)
				action(a, b);
		}

		#endregion

		#region Enums

		/// <summary>
		/// The key is the boxed enum value plus the lower flag. Enum equality compares both type
		/// and value, so equal numbers from different enum types do not collide.
		/// </summary>
		static readonly Dictionary<(Enum, bool), string> nameCache = new Dictionary<(Enum, bool), string>();

		// Name of the enum value, lower-cased if asked; cache keeps the result for the next calls (log and shout keys).
		public static string Name(this Enum value, bool lower = false, bool cache = false)
		{
			string name;
			// The lock is not held while the name is computed. Two threads that miss at once both
			// build the same string, and the later write stores an equal value.
			if (cache)
			{
				lock (nameCache)
				{
					if (nameCache.TryGetValue((value, lower), out name))
						return name;
				}
			}
			// A value with no matching member gives its number as text, and a [Flags] combination
			// gives a comma-separated list of names.
			name = lower ? value.ToString().ToLowerInvariant() : value.ToString();
			if (cache)
			{
				lock (nameCache)
					nameCache[(value, lower)] = name;
			}
			return name;
		}

		public static string[] EnumNames(this Type enumType, bool lower = false)
		{
			return Enum.GetNames(enumType).Select(n => lower ? n.ToLowerInvariant() : n).ToArray();
		}

		public static IEnumerable EnumValues(this Type enumType)
		{
			return Enum.GetValues(enumType);
		}

		public static bool IsEnumFlagPresent<T>(this T value, T flag) where T : struct, Enum
		{
			return Utils.IsEnumFlagPresent(value, flag);
		}

		public static T ToEnum<T>(this string value)
		{
			// Parsing ignores case and throws on an unknown name. A numeric string parses even
			// when no member has that value.
			return (T)Enum.Parse(typeof(T), value, true);
		}

		public static bool Has(this TalsavikConnection.JobType jobType, byte flag)
		{
			// This is true only when every bit of flag is set. For example, jobType 0b0110 with
			// flag 0b0010 gives 0b0010, so it is true; flag 0b0011 gives 0b0010, so it is false. A
			// flag of 0 is always true.
			return ((byte)jobType & flag) == flag;
		}

		public static PSLog.DebugLogger L(this CommonLogCategories category, bool cond = true)
		{
			return PSLog.L(category, cond);
		}

		public static PSLog.DebugLogger E(this CommonLogCategories category, bool cond = true)
		{
			return PSLog.E(category, cond);
		}

		public static string Format(this CommonLogCategories category, string format, params object[] args)
		{
			return PSLog.Format(category, format, args);
		}

		public static int ToInt(this CurrencyType currency)
		{
			return (int)currency;
		}

		// Localized currency name ("Generic.Currency.Coins"); the ".Singular" key when singular and present.
		public static string ToStringLocale(this CurrencyType currency, bool singular)
		{
			string key = "Generic.Currency." + currency;
			string text;
			// The plain key is used when singular is false or the ".Singular" key is missing.
			if (singular && Locales.Instance.TryGet(key + ".Singular", out text))
				return text;
			return Locales.Instance.Get(key);
		}

		#endregion

		#region Numbers

		static CultureInfo LocaleCulture()
		{
			// CurrentCulture is used when Locales has no culture.
			return Locales.Instance.CI ?? CultureInfo.CurrentCulture;
		}

		// Number with the thousands separators of the current locale.
		public static string ToStringLocale(this int value, int decimals = 0)
		{
			return ((double)value).ToStringLocale(decimals);
		}

		public static string ToStringLocale(this long value, int decimals = 0)
		{
			return ((double)value).ToStringLocale(decimals);
		}

		public static string ToStringLocale(this double value, int decimals = 0)
		{
			// The "N" format adds group separators and fixes the number of decimals. Negative
			// decimals are clamped to 0.
			return value.ToString("N" + Math.Max(0, decimals), LocaleCulture());
		}

		public static bool InRange(this int value, int min, int max)
		{
			// Both ends are inclusive.
			return value >= min && value <= max;
		}

		public static bool InRange(this float value, float min, float max)
		{
			return value >= min && value <= max;
		}

		// value in [from1, to1] mapped linearly to [from2, to2].
		public static float Remap(this float value, float from1, float to1, float from2, float to2)
		{
			// For example, 5 in [0,10] mapped to [100,200] gives 100 + 5 * 100 / 10 = 150. Values
			// outside [from1,to1] are extrapolated, not clamped.
			return from2 + (value - from1) * (to2 - from2) / (to1 - from1);
		}

		// A ratio (0..1) as a percentage text: 0.455f -> "46%".
		public static string Percentage(this float ratio, int decimals = 0)
		{
			// Invariant culture keeps the decimal point as '.' on every device.
			return (ratio * 100f).ToString("F" + Math.Max(0, decimals), CultureInfo.InvariantCulture) + "%";
		}

		public static TimeSpan Minutes(this int minutes)
		{
			return TimeSpan.FromMinutes(minutes);
		}

		// start, start + 1 ... end - 1
		public static IEnumerable<int> Range(this int start, int end)
		{
			// When end <= start the result is empty, because Enumerable.Range would throw on a
			// negative count. For example, 3.Range(6) yields 3, 4, 5.
			return Enumerable.Range(start, Math.Max(0, end - start));
		}

		public static string ToHumanReadableSize(this int bytes)
		{
			return ((long)bytes).ToHumanReadableSize();
		}

		public static string ToHumanReadableSize(this long bytes)
		{
			string[] units = { "B", "KB", "MB", "GB", "TB" };
			double size = bytes;
			int unit = 0;
			// The size is divided by 1024 until it drops below 1024 or reaches TB. For example,
			// 1536 becomes 1.5 with unit KB, and 500 stays in B. Math.Abs lets negative sizes
			// scale the same way.
			while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
			{
				size /= 1024;
				unit++;
			}
			// Bytes are shown as whole numbers, and larger units show up to two decimals with
			// trailing zeros dropped, for example "1.5 KB".
			return size.ToString(unit == 0 ? "0" : "0.##", CultureInfo.InvariantCulture) + " " + units[unit];
		}

		#endregion

		#region Dates

		public static long GetUnixTimestampMilliseconds(this DateTime date)
		{
			return TimeUtils.GetUnixTimestampMilliseconds(date);
		}

		public static long GetStraightOuttaComptom(this DateTime date)
		{
			return TimeUtils.GetStraightOuttaComptom(date);
		}

		#endregion

		#region Strings

		public static string Fmt(this string format, params object[] args)
		{
			// string.Format throws FormatException when a placeholder index has no matching
			// argument.
			return string.Format(format, args);
		}

		// "*.png" -> "^.*\.png$"
		public static string WildcardToRegex(this string pattern)
		{
			// Escape turns '*' and '?' into "\*" and "\?", and these are then replaced with
			// wildcard patterns. For example, "a?.txt" becomes "^a.\.txt$".
			return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
		}

		// The url with the parameters appended to its query as given (a caller may pass "value&more=..." as one value, as
		// PopupMiniGameWebview does); includePublicKey adds the game's public id (UPID).
		public static string BuildURL(this string url, Dictionary<string, string> parameters, bool includePublicKey = true)
		{
			// Parameters are copied into a new dictionary, so the caller's dictionary does not
			// gain publicKey. A publicKey passed by the caller is overwritten when the UPID is
			// non-empty.
			var all = new Dictionary<string, string>();
			if (parameters != null)
				foreach (var p in parameters)
					all[p.Key] = p.Value;
			if (includePublicKey)
			{
				string upid = ProjectSettings.GetUPID();
				if (!string.IsNullOrEmpty(upid))
					all["publicKey"] = upid;
			}
			if (all.Count == 0)
				return url;
			// '&' is used when the url already has a query. Parameter order follows dictionary
			// enumeration.
			return url + (url.Contains("?") ? "&" : "?") + string.Join("&", all.Select(p => p.Key + "=" + p.Value));
		}

		public static bool EqualsIgnoreCase(this string s, string other)
		{
			return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
		}

		public static bool ContainsIgnoreCase(this string s, string part)
		{
			// A null on either side gives false instead of throwing.
			return s != null && part != null && s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public static bool EndsWith(this string s, string[] suffixes, StringComparison comparison)
		{
			return s != null && suffixes.Any(suffix => s.EndsWith(suffix, comparison));
		}

		public static bool IsEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		public static string Copy(this string s)
		{
			return s == null ? null : new string(s.ToCharArray());
		}

		public static string Capitalize(this string s)
		{
			return string.IsNullOrEmpty(s) ? s : StringUtils.Capitalize(s);
		}

		// The text converted to T: enums by name, other types through IConvertible (invariant culture).
		public static T ConvertValue<T>(this string value)
		{
			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			// A string target returns the text unchanged, including null.
			if (type == typeof(string))
				return (T)(object)value;
			if (type.IsEnum)
				return (T)Enum.Parse(type, value, true);
			// A Hashtable target parses the text as JSON, and text that is not a JSON object gives
			// null.
			if (type == typeof(Hashtable))
				return (T)(object)value.FromJSONString();
			// Invariant culture means "1.5" converts to float the same on every locale. Text that
			// does not convert throws.
			return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		// Lower-case hex MD5 of the UTF-8 text.
		public static string GenerateMD5(this string s)
		{
			using (var md5 = MD5.Create())
			{
				// Null is hashed as empty text.
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s ?? string.Empty));
				var sb = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}

		// "#ff00aa", "0xFF00AA" -> "ff00aa"
		public static string TrimHexColor(this string s)
		{
			if (s == null)
				return null;
			// Whitespace is trimmed first, then every leading '#'.
			s = s.Trim().TrimStart('#');
			return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s.Substring(2) : s;
		}

		// RRGGBB or RRGGBBAA (with or without '#'/0x); def when it is not a color.
		public static Color? HexToColor(this string hex, Color def)
		{
			hex = hex.TrimHexColor();
			uint value;
			// Lengths other than 6 or 8 are rejected. def is returned wrapped as a Color?, so this
			// method never returns null.
			if (string.IsNullOrEmpty(hex) || (hex.Length != 6 && hex.Length != 8)
				|| !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
				return def;
			if (hex.Length == 6)
				value = (value << 8) | 0xff;
			return new Color(((value >> 24) & 0xff) / 255f, ((value >> 16) & 0xff) / 255f, ((value >> 8) & 0xff) / 255f, (value & 0xff) / 255f);
		}

		// HTML form: "#RGB", "#RRGGBB", "#RRGGBBAA".
		public static Color? HexToColorHTML(this string hex, Color def)
		{
			string h = hex.TrimHexColor();
			if (h != null && h.Length == 3)
				h = new string(new[] { h[0], h[0], h[1], h[1], h[2], h[2] });
			// A null h reaches HexToColor, where TrimHexColor keeps it null and def is returned.
			return h.HexToColor(def);
		}

		public static string FromUnicodeToStringByteLevel(this string s)
		{
			return UnicodeUtils.FromUnicodeToStringByteLevel(s);
		}

		public static string FromHtmlEncodeToString(this string s)
		{
			return UnicodeUtils.FromHtmlEncodeToString(s);
		}

		public static StringBuilder AppendLineFormat(this StringBuilder sb, string format, params object[] args)
		{
			// With no args the text is appended literally, so braces are not read as placeholders.
			return sb.AppendLine(args == null || args.Length == 0 ? format : string.Format(format, args));
		}

		#endregion

		#region JSON

		// JSON object text as a Hashtable (nested objects Hashtable, arrays ArrayList, numbers long/double); null if not one.
		public static Hashtable FromJSONString(this string json)
		{
			return ParseJson(json) as Hashtable;
		}

		public static ArrayList ArrayFromJSONString(this string json)
		{
			return ParseJson(json) as ArrayList;
		}

		public static Hashtable FromJSONByteArray(this byte[] bytes)
		{
			return bytes == null ? null : Encoding.UTF8.GetString(bytes).FromJSONString();
		}

		public static string ToJSONString(this Hashtable hash)
		{
			return JsonConvert.SerializeObject(hash);
		}

		public static string ToJSONString(this ArrayList list)
		{
			return JsonConvert.SerializeObject(list);
		}

		public static byte[] ToJSONByteArray(this Hashtable hash)
		{
			return Encoding.UTF8.GetBytes(hash.ToJSONString());
		}

		static object ParseJson(string json)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			try
			{
				// DateParseHandling.None keeps date-like strings as strings instead of DateTime,
				// and floats are read as double.
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
					return FromToken(JToken.ReadFrom(reader));
			}
			catch (JsonException)
			{
				// Malformed text is caught as JsonException and gives null.
				return null;
			}
		}

		static object FromToken(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var hash = new Hashtable();
					foreach (var property in (JObject)token)
						hash[property.Key] = FromToken(property.Value);
					return hash;
				case JTokenType.Array:
					var list = new ArrayList();
					foreach (var item in (JArray)token)
						list.Add(FromToken(item));
					return list;
				case JTokenType.Integer:
					var integer = ((JValue)token).Value;
					// Integers that fit in a long stay long. Larger ones come as a non-long value
					// and are parsed to double, so 18446744073709551615 becomes about 1.8e19.
					return integer is long ? integer : double.Parse(token.ToString(), CultureInfo.InvariantCulture);
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined:
					// The key still exists in the parent Hashtable, with a null value.
					return null;
				default:
					// Strings come back as their raw text without quotes.
					return token.ToString();
			}
		}

		#endregion
	}
}
