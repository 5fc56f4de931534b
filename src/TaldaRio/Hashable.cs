/*
 * Maps members marked with HashableFieldAttribute to and from Hashtable keys by reflection.
 * GetFields builds the member list once per instance and caches it. ToHash reads values through
 * that list. FromHash and ResetDefaults write through SetValue, which first converts each incoming
 * value to the member's type. CreateOrNull builds an instance, which may have a non-public
 * constructor, fills it from a hash, and logs and returns null on any failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace TaldaRio
{
	// An object whose [HashableField] members are read from and written to a Hashtable.
	public abstract class Hashable
	{
		/// <summary>
		/// DeclaredOnly makes each level of the type walk yield only its own members, so no member
		/// is listed twice; NonPublic picks up private fields too.
		/// </summary>
		private const BindingFlags FIELD_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// Filled lazily on the first GetFields call and never rebuilt.
		/// </summary>
		private List<Pair<HashableFieldAttribute, MemberInfo>> fields;

		public string Name
		{
			get
			{
				var attr = (NameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NameAttribute), true);
				// Without the attribute the lowercased class name is used, e.g. PlayerSettings
				// becomes "playersettings".
				return attr != null ? attr.Name : GetType().Name.ToLowerInvariant();
			}
		}

		public List<Pair<HashableFieldAttribute, MemberInfo>> GetFields()
		{
			if (fields == null)
			{
				fields = new List<Pair<HashableFieldAttribute, MemberInfo>>();
				// Walks from the runtime type up to, but not including, Hashable, so the most
				// derived class's members come first.
				for (Type type = GetType(); type != null && type != typeof(Hashable); type = type.BaseType)
				{
					foreach (MemberInfo member in type.GetMembers(FIELD_FLAGS))
					{
						if (member is FieldInfo || member is PropertyInfo)
						{
							var attr = (HashableFieldAttribute)Attribute.GetCustomAttribute(member, typeof(HashableFieldAttribute));
							if (attr != null)
							{
								fields.Add(new Pair<HashableFieldAttribute, MemberInfo>(attr, member));
							}
						}
					}
				}
			}
			return fields;
		}

		public Hashtable ToHash(bool lowerKeys = false, bool includeNulls = true)
		{
			var hash = new Hashtable();
			foreach (var field in GetFields())
			{
				object value = GetValue(field.Second);
				// With includeNulls false, null members are left out of the hash entirely instead
				// of stored as null.
				if (value == null && !includeNulls)
				{
					continue;
				}
				// Keys come from the attribute name; two members with the same name write the same
				// key and the later one wins.
				hash[lowerKeys ? field.First.Name.ToLowerInvariant() : field.First.Name] = value;
			}
			return hash;
		}

		// Sets every field from the hash (a missing key gives the field's default); returns whether all keys were present.
		public bool FromHash(Hashtable hash, bool ignoreCase = true)
		{
			bool complete = true;
			foreach (var field in GetFields())
			{
				object value;
				// A null hash finds no keys, so every member gets its default and the method
				// returns false.
				if (TryGet(hash, field.First.Name, ignoreCase, out value))
				{
					SetValue(field.Second, value);
				}
				else
				{
					complete = false;
					SetValue(field.Second, field.First.Default);
				}
			}
			return complete;
		}

		public void ResetDefaults()
		{
			foreach (var field in GetFields())
			{
				SetValue(field.Second, field.First.Default);
			}
		}

		public static T CreateOrNull<T>(Hashtable hash, bool ignoreCase = true) where T : Hashable
		{
			if (hash == null)
			{
				return null;
			}
			try
			{
				// The true argument allows a non-public parameterless constructor.
				var result = (T)Activator.CreateInstance(typeof(T), true);
				result.FromHash(hash, ignoreCase);
				return result;
			}
			catch (Exception e)
			{
				// Conversion errors from FromHash, such as an unparsable enum or bool, land here
				// too.
				PSLog.W(CommonLogCategories.Core, true)(PSLog.Format(CommonLogCategories.Core, "Could not create {0} from hash: {1}", typeof(T).Name, e.Message));
				return null;
			}
		}

		private static bool TryGet(Hashtable hash, string key, bool ignoreCase, out object value)
		{
			value = null;
			if (hash == null)
			{
				return false;
			}
			// An exact match is tried first; the case-insensitive pass is a linear scan that skips
			// non-string keys and takes the first match in enumeration order.
			if (hash.ContainsKey(key))
			{
				value = hash[key];
				return true;
			}
			if (ignoreCase)
			{
				foreach (DictionaryEntry entry in hash)
				{
					if (string.Equals(entry.Key as string, key, StringComparison.OrdinalIgnoreCase))
					{
						value = entry.Value;
						return true;
					}
				}
			}
			return false;
		}

		private object GetValue(MemberInfo member)
		{
			var field = member as FieldInfo;
			return field != null ? field.GetValue(this) : ((PropertyInfo)member).GetValue(this, null);
		}

		private void SetValue(MemberInfo member, object value)
		{
			var field = member as FieldInfo;
			Type type = field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
			object converted = Convert(value, type);
			if (field != null)
			{
				field.SetValue(this, converted);
			}
			else
			{
				((PropertyInfo)member).SetValue(this, converted, null);
			}
		}

		private static object Convert(object value, Type type)
		{
			if (value == null)
			{
				// Null becomes the type's default for value types, e.g. 0 for int and false for
				// bool.
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type.IsInstanceOfType(value))
			{
				return value;
			}
			// Nullable targets convert to their underlying type, so a long 5 fills an int? member
			// with 5.
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if (target.IsEnum)
			{
				// Strings are matched to enum names ignoring case; numbers go through Int64, so 2
				// maps to the member with value 2, even if no member has that value.
				return value is string ? Enum.Parse(target, (string)value, true) : Enum.ToObject(target, System.Convert.ToInt64(value));
			}
			if (target == typeof(bool) && value is string)
			{
				// Only "true" or "false" in any case parse; any other string throws.
				return bool.Parse((string)value);
			}
			// Invariant culture keeps "1.5" parsing as 1.5 whatever the device locale.
			return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
