using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TaldaRio.Extensions
{
	// Extensions on lists, arrays, enumerables and dictionaries.
	public static class CollectionExt
	{
		static readonly Random random = new Random();

		public static bool InRange(this IList list, int index)
		{
			return list != null && index >= 0 && index < list.Count;
		}

		// A random element; default when empty.
		public static T PickRandom<T>(this IList<T> list)
		{
			if (list == null || list.Count == 0)
				return default(T);
			lock (random)
				return list[random.Next(list.Count)];
		}

		// Adds the item unless present; true when added.
		public static bool AddUnique<T>(this List<T> list, T item)
		{
			if (list.Contains(item))
				return false;
			list.Add(item);
			return true;
		}

		public static void AddUniqueRange<T>(this List<T> list, IEnumerable<T> items)
		{
			foreach (var item in items.ToList())
				list.AddUnique(item);
		}

		// The list without repeated items (first kept); inPlace changes this list, else a new one is returned.
		public static List<T> RemoveDuplicates<T>(this List<T> list, bool inPlace)
		{
			var distinct = list.Distinct().ToList();
			if (!inPlace)
				return distinct;
			list.Clear();
			list.AddRange(distinct);
			return list;
		}

		public static bool IsEmpty<T>(this List<T> list)
		{
			return list == null || list.Count == 0;
		}

		public static List<T> GenerateListCopy<T>(this List<T> list) where T : ICopyable<T>
		{
			return list == null ? null : list.Select(item => item == null ? item : item.GenerateCopy()).ToList();
		}

		public static IEnumerable<T> NullToEmpty<T>(this IEnumerable<T> items)
		{
			return items ?? Enumerable.Empty<T>();
		}

		// The item with the smallest key; def when there is none.
		public static T MinOnOrDef<T>(this IEnumerable<T> items, T def, Func<T, int> key)
		{
			bool found = false;
			T best = def;
			int bestKey = 0;
			foreach (var item in items)
			{
				int k = key(item);
				if (!found || k < bestKey)
				{
					best = item;
					bestKey = k;
					found = true;
				}
			}
			return best;
		}

		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}

		// With the index of each item.
		public static void ForEach<T>(this IEnumerable<T> items, Action<int, T> action)
		{
			int i = 0;
			foreach (var item in items)
				action(i++, item);
		}

		// Aggregate that also passes the index of each item.
		public static TAcc Aggregate<T, TAcc>(this IEnumerable<T> items, TAcc seed, Func<TAcc, int, T, TAcc> f)
		{
			int i = 0;
			TAcc acc = seed;
			foreach (var item in items)
				acc = f(acc, i++, item);
			return acc;
		}

		// Puts the prefix in front of every item (in place).
		public static List<string> AppendPrefix(this List<string> list, string prefix)
		{
			for (int i = 0; i < list.Count; i++)
				list[i] = prefix + list[i];
			return list;
		}

		public static string Join(this List<string> list, string separator)
		{
			return string.Join(separator, list);
		}

		public static string[] ToLower(this string[] values)
		{
			return values.Select(v => v == null ? null : v.ToLowerInvariant()).ToArray();
		}

		public static List<string> ToLower(this List<string> values)
		{
			return values.Select(v => v == null ? null : v.ToLowerInvariant()).ToList();
		}

		public static List<TEnum> ToEnumList<TEnum>(this List<int> values)
		{
			return values.Select(v => (TEnum)Enum.ToObject(typeof(TEnum), v)).ToList();
		}

		public static List<T> To<T>(this ArrayList list)
		{
			return list == null ? null : list.Cast<T>().ToList();
		}

		public static V GetOrDefault<K, V>(this Dictionary<K, V> dict, K key, V def = default(V))
		{
			V value;
			return dict != null && key != null && dict.TryGetValue(key, out value) ? value : def;
		}

		// Copies the other entries into this dictionary (replacing equal keys); returns it.
		public static Dictionary<K, V> Merge<K, V>(this Dictionary<K, V> dict, Dictionary<K, V> other)
		{
			if (other != null)
				foreach (var pair in other)
					dict[pair.Key] = pair.Value;
			return dict;
		}

		// "a=1&b=2" with escaped keys and values (form body).
		public static string ToPostBody(this Dictionary<string, string> dict)
		{
			return dict.ToUrl();
		}

		// "a=1&b=2" with escaped keys and values (query string).
		public static string ToUrl(this Dictionary<string, string> dict)
		{
			if (dict == null)
				return string.Empty;
			return string.Join("&", dict.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
		}
	}
}
