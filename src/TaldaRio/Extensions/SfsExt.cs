/*
 * Extension getters on ISFSObject by key and on ISFSArray by index. Each is one line that passes
 * the receiver, the key or index, and the default straight on to the SmartFoxUtils overload of the
 * same name. No value is read or checked here, so what counts as missing or convertible is decided
 * there. The object and array sets mirror each other, except that the array side has no nullable
 * overloads.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace TaldaRio.Extensions
{
	// Getters with defaults on SmartFox data (the SDK getters take none): they hand on to SmartFoxUtils, which also
	// reads numbers stored in another width and returns the default when the key or index is missing.
	public static class SfsExt
	{
		/// <summary>
		/// This is the one string getter on the object side whose def may be left out; a call with
		/// only a key then passes null as the default.
		/// </summary>
		public static string GetString(this ISFSObject obj, string key, string def = null)
		{
			return SmartFoxUtils.GetString(obj, key, def);
		}

		/// <summary>
		/// def has no default value, so a call with only a key never binds here. An int argument
		/// such as 0 selects this overload over the int? one under C# overload resolution, and the
		/// result is then never null.
		/// </summary>
		public static int GetInt(this ISFSObject obj, string key, int def)
		{
			return SmartFoxUtils.GetInt(obj, key, def);
		}

		/// <summary>
		/// Chosen when def is null or an int? variable. A missing key then comes back as null,
		/// which can't be confused with a stored 0.
		/// </summary>
		public static int? GetInt(this ISFSObject obj, string key, int? def)
		{
			return SmartFoxUtils.GetInt(obj, key, def);
		}

		public static long GetLong(this ISFSObject obj, string key, long def)
		{
			return SmartFoxUtils.GetLong(obj, key, def);
		}

		/// <summary>
		/// As with GetInt, a null or long? default picks this nullable overload instead of the long
		/// one.
		/// </summary>
		public static long? GetLong(this ISFSObject obj, string key, long? def)
		{
			return SmartFoxUtils.GetLong(obj, key, def);
		}

		public static short GetShort(this ISFSObject obj, string key, short def)
		{
			return SmartFoxUtils.GetShort(obj, key, def);
		}

		public static byte GetByte(this ISFSObject obj, string key, byte def)
		{
			return SmartFoxUtils.GetByte(obj, key, def);
		}

		public static bool GetBool(this ISFSObject obj, string key, bool def)
		{
			return SmartFoxUtils.GetBool(obj, key, def);
		}

		/// <summary>
		/// A null default lets a caller tell a missing flag apart from one stored as false.
		/// </summary>
		public static bool? GetBool(this ISFSObject obj, string key, bool? def)
		{
			return SmartFoxUtils.GetBool(obj, key, def);
		}

		public static double GetDouble(this ISFSObject obj, string key, double def)
		{
			return SmartFoxUtils.GetDouble(obj, key, def);
		}

		public static float GetFloat(this ISFSObject obj, string key, float def)
		{
			return SmartFoxUtils.GetFloat(obj, key, def);
		}

		public static int[] GetIntArray(this ISFSObject obj, string key, int[] def)
		{
			return SmartFoxUtils.GetIntArray(obj, key, def);
		}

		public static long[] GetLongArray(this ISFSObject obj, string key, long[] def)
		{
			return SmartFoxUtils.GetLongArray(obj, key, def);
		}

		public static string[] GetStringArray(this ISFSObject obj, string key, string[] def)
		{
			return SmartFoxUtils.GetStringArray(obj, key, def);
		}

		public static ByteArray GetByteArray(this ISFSObject obj, string key, ByteArray def)
		{
			return SmartFoxUtils.GetByteArray(obj, key, def);
		}

		/// <summary>
		/// Both nested-data getters on the object side have an optional def, so obj.GetObject(key)
		/// or obj.GetArray(key) yields null when the entry is absent.
		/// </summary>
		public static ISFSObject GetObject(this ISFSObject obj, string key, ISFSObject def = null)
		{
			return SmartFoxUtils.GetObject(obj, key, def);
		}

		public static ISFSArray GetArray(this ISFSObject obj, string key, ISFSArray def = null)
		{
			return SmartFoxUtils.GetArray(obj, key, def);
		}

		/// <summary>
		/// Array-side getters take an index instead of a key. Unlike their object-side twins,
		/// GetString and GetObject here need an explicit def.
		/// </summary>
		public static string GetString(this ISFSArray arr, int index, string def)
		{
			return SmartFoxUtils.GetString(arr, index, def);
		}

		public static int GetInt(this ISFSArray arr, int index, int def)
		{
			return SmartFoxUtils.GetInt(arr, index, def);
		}

		public static long GetLong(this ISFSArray arr, int index, long def)
		{
			return SmartFoxUtils.GetLong(arr, index, def);
		}

		public static short GetShort(this ISFSArray arr, int index, short def)
		{
			return SmartFoxUtils.GetShort(arr, index, def);
		}

		public static byte GetByte(this ISFSArray arr, int index, byte def)
		{
			return SmartFoxUtils.GetByte(arr, index, def);
		}

		public static bool GetBool(this ISFSArray arr, int index, bool def)
		{
			return SmartFoxUtils.GetBool(arr, index, def);
		}

		public static double GetDouble(this ISFSArray arr, int index, double def)
		{
			return SmartFoxUtils.GetDouble(arr, index, def);
		}

		public static float GetFloat(this ISFSArray arr, int index, float def)
		{
			return SmartFoxUtils.GetFloat(arr, index, def);
		}

		public static int[] GetIntArray(this ISFSArray arr, int index, int[] def)
		{
			return SmartFoxUtils.GetIntArray(arr, index, def);
		}

		public static long[] GetLongArray(this ISFSArray arr, int index, long[] def)
		{
			return SmartFoxUtils.GetLongArray(arr, index, def);
		}

		public static string[] GetStringArray(this ISFSArray arr, int index, string[] def)
		{
			return SmartFoxUtils.GetStringArray(arr, index, def);
		}

		public static ByteArray GetByteArray(this ISFSArray arr, int index, ByteArray def)
		{
			return SmartFoxUtils.GetByteArray(arr, index, def);
		}

		public static ISFSObject GetObject(this ISFSArray arr, int index, ISFSObject def)
		{
			return SmartFoxUtils.GetObject(arr, index, def);
		}

		/// <summary>
		/// The only array-side getter whose def may be left out.
		/// </summary>
		public static ISFSArray GetArray(this ISFSArray arr, int index, ISFSArray def = null)
		{
			return SmartFoxUtils.GetArray(arr, index, def);
		}
	}
}
