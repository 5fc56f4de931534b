using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace TaldaRio.Extensions
{
	// Typed getters with defaults on Hashtables decoded from JSON (numbers come as long/double, enums as names or numbers).
	public static class HashtableExt
	{
		// value converted to T; def when it is missing or does not convert.
		static bool TryConvert<T>(object value, out T result)
		{
			result = default(T);
			if (value == null)
				return false;
			if (value is T)
			{
				result = (T)value;
				return true;
			}
			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			try
			{
				if (type.IsEnum)
					result = (T)(value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture)));
				else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
					result = (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				else
					return false;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static T Get<T>(this Hashtable hash, string key, T def = default(T))
		{
			T value;
			return hash != null && key != null && TryConvert(hash[key], out value) ? value : def;
		}

		public static T GetOrDefault<T>(this Hashtable hash, string key, T def = default(T))
		{
			return hash.Get(key, def);
		}

		// Sets value and returns true only when the key holds a value of that type.
		public static bool TryGet<T>(this Hashtable hash, string key, ref T value)
		{
			T result;
			if (hash == null || key == null || !TryConvert(hash[key], out result))
				return false;
			value = result;
			return true;
		}

		public static Hashtable GetHash(this Hashtable hash, string key, Hashtable def = null)
		{
			return hash.Get(key, def);
		}

		public static string GetString(this Hashtable hash, string key, string def = null)
		{
			return hash.Get(key, def);
		}

		public static int GetInt(this Hashtable hash, string key, int def = 0)
		{
			return hash.Get(key, def);
		}

		public static long GetLong(this Hashtable hash, string key, long def = 0)
		{
			return hash.Get(key, def);
		}

		public static bool GetBool(this Hashtable hash, string key, bool def = false)
		{
			return hash.Get(key, def);
		}

		public static TEnum GetEnum<TEnum>(this Hashtable hash, string key, TEnum def) where TEnum : struct, Enum
		{
			return hash.Get(key, def);
		}

		public static ArrayList GetList(this Hashtable hash, string key, ArrayList def = null)
		{
			return hash.Get(key, def);
		}

		// The array under key with each element converted to T; def when missing or an element does not convert.
		public static List<T> GetList<T>(this Hashtable hash, string key, List<T> def)
		{
			var array = hash.Get<ArrayList>(key, null);
			if (array == null)
				return def;
			var list = new List<T>(array.Count);
			foreach (var item in array)
			{
				T value;
				if (!TryConvert(item, out value))
					return def;
				list.Add(value);
			}
			return list;
		}

		// Copy with lower-cased keys, nested Hashtables too.
		public static Hashtable ToLowerKeys(this Hashtable hash)
		{
			var result = new Hashtable();
			foreach (DictionaryEntry entry in hash)
			{
				var nested = entry.Value as Hashtable;
				string key = entry.Key as string;
				result[key != null ? key.ToLowerInvariant() : entry.Key] = nested != null ? nested.ToLowerKeys() : entry.Value;
			}
			return result;
		}

		// The entries whose key and value convert to K and V.
		public static Dictionary<K, V> ToDictionary<K, V>(this Hashtable hash)
		{
			var dict = new Dictionary<K, V>();
			foreach (DictionaryEntry entry in hash)
			{
				K key;
				V value;
				if (!TryConvert(entry.Key, out key))
					continue;
				if (entry.Value == null)
					dict[key] = default(V);
				else if (TryConvert(entry.Value, out value))
					dict[key] = value;
			}
			return dict;
		}
	}
}
