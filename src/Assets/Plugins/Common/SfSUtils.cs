/*
 * Reads typed values out of SmartFox ISFSObject maps by key and ISFSArray lists by index. Every
 * typed lookup goes through TryGet, which runs one SDK getter and turns any exception it throws
 * into a logged warning and a false result, leaving the target untouched. The TryGet* methods
 * chain several getters so that a value stored under a narrower or wider numeric type can still be
 * read. The Get* overloads wrap them to return a caller default when nothing could be read. Keyed
 * lookups first require the key to exist; indexed lookups only require a non-null array.
 */
using System;

using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace TaldaRio
{
    public static class SmartFoxUtils
    {
        /// <summary>
        /// Generic guard around one getter: f is a bound method such as obj.GetLong, and res is
        /// assigned only if f returns. On failure res keeps whatever value the caller put in, which
        /// is what lets the Get* methods pass their default straight in by ref. The catch is
        /// untyped, so any exception from f counts as a failed read.
        /// </summary>
        public static bool TryGet<K, T>(K key, Func<K, T> f, ref T res)
        {
            try
            {
                res = f(key);
                return true;
            }
            catch
            {
                // Logs a warning naming the requested type and key; for example, a long read of
                // key score gives "Error getting Int64 value: score". W returns a delegate, which
                // is then invoked with the formatted text.
                TaldaRio.PSLog.W(TaldaRio.CommonLogCategories.SmartFox, true)(
                    TaldaRio.PSLog.Format(
                        TaldaRio.CommonLogCategories.SmartFox, 
                        "Error getting {0} value: {1}",
                        typeof(T).Name, key
                    )
                );
                return false;
            }
        }

        #region long

        /// <summary>
        /// Reads a long by trying GetLong, then GetInt, then GetByte, and widens whichever one
        /// succeeds. Each getter that throws logs its own warning, so a value that only GetByte can
        /// read produces two warnings before it is returned. Returns false and leaves res unchanged
        /// for a null object, a missing key, or when all three getters throw.
        /// </summary>
        public static bool TryGetLong(ISFSObject obj, string key, ref long res)
        {
            // A null object or an absent key returns false here, before any getter runs or logs
            // anything.
            if (obj == null || !obj.ContainsKey(key))
                return false;

            // Separate temporaries are needed because TryGet's ref parameter must have exactly the
            // getter's return type.
            byte byteTmp = 0;
            int intTmp = 0;
            long longTmp = 0;

            if (TryGet(key, obj.GetLong, ref longTmp))
                res = longTmp;
            else if (TryGet(key, obj.GetInt, ref intTmp))
                res = intTmp;
            else if (TryGet(key, obj.GetByte, ref byteTmp))
                res = byteTmp;
            else
                return false;

            return true;
        }

        /// <summary>
        /// Tries GetInt, then GetByte, then GetLong. A long is narrowed with Convert.ToInt32, which
        /// throws OverflowException outside the int range (for example, 3000000000). That call sits
        /// outside TryGet, so the exception reaches the caller instead of becoming a false result.
        /// </summary>
        public static bool TryGetInt(ISFSObject obj, string key, ref int res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;

            byte byteTmp = 0;
            int intTmp = 0;
            long longTmp = 0;

            if (TryGet(key, obj.GetInt, ref intTmp))
                res = intTmp;
            else if (TryGet(key, obj.GetByte, ref byteTmp))
                res = byteTmp;
            else if (TryGet(key, obj.GetLong, ref longTmp))
                res = Convert.ToInt32(longTmp);
            else
                return false;

            return true;
        }

        /// <summary>
        /// Short has no fallback: only GetShort is tried, so a value it cannot read yields a
        /// warning and false.
        /// </summary>
        public static bool TryGetShort(ISFSObject obj, string key, ref short res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;
            
            short sc = 0;

            if (TryGet(key, obj.GetShort, ref sc))
                res = sc;
            else
                return false;

            return true;
        }

        /// <summary>
        /// Tries GetByte, then GetLong, then GetInt. Either fallback is narrowed with
        /// Convert.ToByte, so a stored 200 reads as 200, while 300 or -1 throws OverflowException
        /// to the caller instead of returning false.
        /// </summary>
        public static bool TryGetByte(ISFSObject obj, string key, ref byte res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;

            byte byteTmp = 0;
            int intTmp = 0;
            long longTmp = 0;

            if (TryGet(key, obj.GetByte, ref byteTmp))
                res = byteTmp;
            else if (TryGet(key, obj.GetLong, ref longTmp))
                res = Convert.ToByte(longTmp);
            else if( TryGet(key, obj.GetInt, ref intTmp))
                res = Convert.ToByte(intTmp);
            else
                return false;

            return true;
        }

        /// <summary>
        /// Accepts a real bool or any integer form. If GetBool throws, TryGetInt is tried with its
        /// own byte and long fallbacks, and any non-zero value maps to true, so 0 gives false while
        /// 2 or -1 give true. TryGetInt repeats the null and key checks, which have already passed
        /// here.
        /// </summary>
        public static bool TryGetBoolean(ISFSObject obj, string key, ref bool res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;
            
            bool boolTmp = false;
            int intTmp = 0;

            if (TryGet(key, obj.GetBool, ref boolTmp))
                res = boolTmp;
            else if (TryGetInt(obj, key, ref intTmp))
                res = (intTmp != 0);
            else
                return false;

            return true;
        }

        /// <summary>
        /// Prefers GetDouble and otherwise widens a float. The widening is exact, so a stored 0.1f
        /// comes back as about 0.10000000149 rather than 0.1.
        /// </summary>
        public static bool TryGetDouble(ISFSObject obj, string key, ref double res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;
                
            float floatTmp = 0;
            double doubleTmp = 0;

            if (TryGet(key, obj.GetDouble, ref doubleTmp))
                res = doubleTmp;
            else if (TryGet(key, obj.GetFloat, ref floatTmp))
                res = floatTmp;
            else
                return false;

            return true;
        }

        /// <summary>
        /// Prefers GetFloat and otherwise narrows a double with Convert.ToSingle. That rounds to
        /// the nearest float, so digits beyond about seven significant places are lost.
        /// </summary>
        public static bool TryGetFloat(ISFSObject obj, string key, ref float res)
        {
            if (obj == null || !obj.ContainsKey(key))
                return false;
            
            float floatTmp = 0;
            double doubleTmp = 0;

            if (TryGet(key, obj.GetFloat, ref floatTmp))
                res = floatTmp; 
            else if (TryGet(key, obj.GetDouble, ref doubleTmp))
                res = Convert.ToSingle(doubleTmp);
            else
                return false;

            return true;
        }

        /// <summary>
        /// Every scalar Get* overload runs the matching TryGet* and returns either the value it
        /// read or defaultValue. With a plain default, a missing value cannot be told apart from a
        /// stored value equal to the default; the nullable twin lets callers pass null to
        /// distinguish the two cases.
        /// </summary>
        public static bool GetBool(ISFSObject obj, string key, bool defaultValue)
        {
            bool res = false;
            return (TryGetBoolean(obj, key, ref res)) ? res : defaultValue;
        }

        /// <summary>
        /// A literal null default makes C# overload resolution choose this nullable version, so
        /// GetBool(obj, "ready", null) returns null when the key is absent.
        /// </summary>
        public static bool? GetBool(ISFSObject obj, string key, bool? defaultValue)
        {
            bool res = false;
            return (TryGetBoolean(obj, key, ref res)) ? res : defaultValue;
        }

        public static byte GetByte(ISFSObject obj, string key, byte defaultValue)
        {
            byte res = 0;
            return (TryGetByte(obj, key, ref res)) ? res : defaultValue;
        }

        public static byte? GetByte(ISFSObject obj, string key, byte? defaultValue)
        {
            byte res = 0;
            return (TryGetByte(obj, key, ref res)) ? res : defaultValue;
        }

        /// <summary>
        /// Inherits TryGetInt's conversions: a stored byte 7 reads as 7, while a long beyond the
        /// int range throws instead of falling back to defaultValue.
        /// </summary>
        public static int GetInt(ISFSObject obj, string key, int defaultValue)
        {
            int res = 0;
            return (TryGetInt(obj, key, ref res)) ? res : defaultValue;
        }

        public static int? GetInt(ISFSObject obj, string key, int? defaultValue)
        {
            int res = 0;
            return (TryGetInt(obj, key, ref res)) ? res : defaultValue;
        }

        public static short GetShort(ISFSObject obj, string key, short defaultValue)
        {
            short res = 0;
            return (TryGetShort(obj, key, ref res)) ? res : defaultValue;
        }

        public static short? GetShort(ISFSObject obj, string key, short? defaultValue)
        {
            short res = 0;
            return (TryGetShort(obj, key, ref res)) ? res : defaultValue;
        }

        /// <summary>
        /// No conversion here can throw, because every fallback in TryGetLong widens into long.
        /// </summary>
        public static long GetLong(ISFSObject obj, string key, long defaultValue)
        {
            long res = 0;
            return (TryGetLong(obj, key, ref res)) ? res : defaultValue;
        }

        public static long? GetLong(ISFSObject obj, string key, long? defaultValue)
        {
            long res = 0;
            return (TryGetLong(obj, key, ref res)) ? res : defaultValue;
        }

        public static float GetFloat(ISFSObject obj, string key, float defaultValue)
        {
            float res = 0;
            return (TryGetFloat(obj, key, ref res)) ? res : defaultValue;
        }

        public static float? GetFloat(ISFSObject obj, string key, float? defaultValue)
        {
            float res = 0;
            return (TryGetFloat(obj, key, ref res)) ? res : defaultValue;
        }

        public static double GetDouble(ISFSObject obj, string key, double defaultValue)
        {
            double res = 0;
            return (TryGetDouble(obj, key, ref res)) ? res : defaultValue;
        }

        public static double? GetDouble(ISFSObject obj, string key, double? defaultValue)
        {
            double res = 0;
            return (TryGetDouble(obj, key, ref res)) ? res : defaultValue;
        }

        /// <summary>
        /// Non-numeric reads have a single getter and no fallback. defaultValue itself is passed by
        /// ref to TryGet, so it is replaced only when GetUtfString returns and is kept when it
        /// throws.
        /// </summary>
        public static string GetString(ISFSObject obj, string key, string defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;            

            TryGet(key, obj.GetUtfString, ref defaultValue);
            return defaultValue;
        }

        public static ByteArray GetByteArray(ISFSObject obj, string key, Sfs2X.Util.ByteArray defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;            

            TryGet(key, obj.GetByteArray, ref defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Unlike the scalar reads, array reads try only their exact getter. If GetIntArray throws
        /// for a value stored with another element type, the default is returned and no converted
        /// array is built.
        /// </summary>
        public static int[] GetIntArray(ISFSObject obj, string key, int[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;            

            TryGet(key, obj.GetIntArray, ref defaultValue);
            return defaultValue;
        }

        public static short[] GetShortArray(ISFSObject obj, string key, short[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;            

            TryGet(key, obj.GetShortArray, ref defaultValue);
            return defaultValue;
        }

        public static long[] GetLongArray(ISFSObject obj, string key, long[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;            

            TryGet(key, obj.GetLongArray, ref defaultValue);
            return defaultValue;
        }

        public static float[] GetFloatArray(ISFSObject obj, string key, float[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;            

            TryGet(key, obj.GetFloatArray, ref defaultValue);
            return defaultValue;
        }

        public static double[] GetDoubleArray(ISFSObject obj, string key, double[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;            

            TryGet(key, obj.GetDoubleArray, ref defaultValue);
            return defaultValue;
        }

        public static string[] GetStringArray(ISFSObject obj, string key, string[] defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;            

            TryGet(key, obj.GetUtfStringArray, ref defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Returns the nested ISFSObject so that callers can chain further lookups on it. A null
        /// default lets a missing branch flow into the next call, whose own null check then returns
        /// that call's default.
        /// </summary>
        public static ISFSObject GetObject(ISFSObject obj, string key, ISFSObject defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;

            TryGet(key, obj.GetSFSObject, ref defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// A nested array read here feeds the ISFSArray overloads below, which treat a null array
        /// the same way.
        /// </summary>
        public static ISFSArray GetArray(ISFSObject obj, string key, ISFSArray defaultValue)
        {
            if (obj == null || !obj.ContainsKey(key))
                return defaultValue;

            TryGet(key, obj.GetSFSArray, ref defaultValue);
            return defaultValue;
        }

        #endregion // long

        #region array

        /// <summary>
        /// Indexed twin of the keyed TryGetLong, with the same long, int, byte order. Nothing here
        /// plays the part of ContainsKey: the index goes straight to the getters, and anything they
        /// throw for it is caught by TryGet and becomes a warning plus false.
        /// </summary>
        public static bool TryGetLong(ISFSArray arr, int index, ref long res)
        {
            // Only a null array is rejected up front.
            if (arr == null)
                return false;

            byte byteTmp = 0;
            int intTmp = 0;
            long longTmp = 0;

            if (TryGet(index, arr.GetLong, ref longTmp))
                res = longTmp;
            else if (TryGet(index, arr.GetInt, ref intTmp))
                res = intTmp;
            else if (TryGet(index, arr.GetByte, ref byteTmp))
                res = byteTmp;
            else
                return false;

            return true;
        }

        /// <summary>
        /// Same int, byte, long order as the keyed version, and Convert.ToInt32 still throws past
        /// the int range.
        /// </summary>
        public static bool TryGetInt(ISFSArray arr, int index, ref int res)
        {
            if (arr == null)
                return false;

            byte byteTmp = 0;
            int intTmp = 0;
            long longTmp = 0;

            if (TryGet(index, arr.GetInt, ref intTmp))
                res = intTmp;
            else if (TryGet(index, arr.GetByte, ref byteTmp))
                res = byteTmp;
            else if (TryGet(index, arr.GetLong, ref longTmp))
                res = Convert.ToInt32(longTmp);
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// As in the keyed version, only GetShort is tried.
        /// </summary>
        public static bool TryGetShort(ISFSArray arr, int index, ref short res)
        {
            if (arr == null)
                return false;
            
            short sc = 0;
            
            if (TryGet(index, arr.GetShort, ref sc))
                res = sc;
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// Tries byte, then long, then int. Convert.ToByte accepts 0 through 255 and throws for
        /// anything else.
        /// </summary>
        public static bool TryGetByte(ISFSArray arr, int index, ref byte res)
        {
            if (arr == null)
                return false;

            byte byteTmp = 0;
            int intTmp = 0;
            long longTmp = 0;

            if (TryGet(index, arr.GetByte, ref byteTmp))
                res = byteTmp;
            else if (TryGet(index, arr.GetLong, ref longTmp))
                res = Convert.ToByte(longTmp);
            else if( TryGet(index, arr.GetInt, ref intTmp))
                res = Convert.ToByte(intTmp);
            else
                return false;

            return true;
        }

        /// <summary>
        /// Falls back to the indexed TryGetInt, so a stored 1 reads as true and 0 as false.
        /// </summary>
        public static bool TryGetBoolean(ISFSArray arr, int index, ref bool res)
        {
            if (arr == null)
                return false;
            
            bool boolTmp = false;
            int intTmp = 0;
            
            if (TryGet(index, arr.GetBool, ref boolTmp))
                res = boolTmp;
            else if (TryGetInt(arr, index, ref intTmp))
                res = (intTmp != 0);
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// Same float-then-double order as the keyed TryGetFloat.
        /// </summary>
        public static bool TryGetFloat(ISFSArray arr, int index, ref float res)
        {
            if (arr == null)
                return false;
            
            float floatTmp = 0;
            double doubleTmp = 0;
            
            if (TryGet(index, arr.GetFloat, ref floatTmp))
                res = floatTmp; 
            else if (TryGet(index, arr.GetDouble, ref doubleTmp))
                res = Convert.ToSingle(doubleTmp);
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// Same double-then-float order as the keyed TryGetDouble.
        /// </summary>
        public static bool TryGetDouble(ISFSArray arr, int index, ref double res)
        {
            if (arr == null)
                return false;
            
            float floatTmp = 0;
            double doubleTmp = 0;
            
            if (TryGet(index, arr.GetDouble, ref doubleTmp))
                res = doubleTmp;
            else if (TryGet(index, arr.GetFloat, ref floatTmp))
                res = floatTmp;
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// The indexed Get* overloads mirror the keyed ones: defaultValue comes back for a null
        /// array or when every getter in the chain throws.
        /// </summary>
        public static bool GetBool(ISFSArray arr, int index, bool defaultValue)
        {
            bool res = false;
            return (TryGetBoolean(arr, index, ref res)) ? res : defaultValue;
        }

        public static bool? GetBool(ISFSArray arr, int index, bool? defaultValue)
        {
            bool res = false;
            return (TryGetBoolean(arr, index, ref res)) ? res : defaultValue;
        }

        public static byte GetByte(ISFSArray arr, int index, byte defaultValue)
        {
            byte res = 0;
            return (TryGetByte(arr, index, ref res)) ? res : defaultValue;
        }

        public static byte? GetByte(ISFSArray arr, int index, byte? defaultValue)
        {
            byte res = 0;
            return (TryGetByte(arr, index, ref res)) ? res : defaultValue;
        }

        public static int GetInt(ISFSArray arr, int index, int defaultValue)
        {
            int res = 0;
            return (TryGetInt(arr, index, ref res)) ? res : defaultValue;
        }

        public static int? GetInt(ISFSArray arr, int index, int? defaultValue)
        {
            int res = 0;
            return (TryGetInt(arr, index, ref res)) ? res : defaultValue;
        }

        public static short GetShort(ISFSArray arr, int index, short defaultValue)
        {
            short res = 0;
            return (TryGetShort(arr, index, ref res)) ? res : defaultValue;
        }

        public static short? GetShort(ISFSArray arr, int index, short? defaultValue)
        {
            short res = 0;
            return (TryGetShort(arr, index, ref res)) ? res : defaultValue;
        }

        public static long GetLong(ISFSArray arr, int index, long defaultValue)
        {
            long res = 0;
            return (TryGetLong(arr, index, ref res)) ? res : defaultValue;
        }

        public static long? GetLong(ISFSArray arr, int index, long? defaultValue)
        {
            long res = 0;
            return (TryGetLong(arr, index, ref res)) ? res : defaultValue;
        }

        public static float GetFloat(ISFSArray arr, int index, float defaultValue)
        {
            float res = 0;
            return (TryGetFloat(arr, index, ref res)) ? res : defaultValue;
        }

        public static float? GetFloat(ISFSArray arr, int index, float? defaultValue)
        {
            float res = 0;
            return (TryGetFloat(arr, index, ref res)) ? res : defaultValue;
        }

        public static double GetDouble(ISFSArray arr, int index, double defaultValue)
        {
            double res = 0;
            return (TryGetDouble(arr, index, ref res)) ? res : defaultValue;
        }

        public static double? GetDouble(ISFSArray arr, int index, double? defaultValue)
        {
            double res = 0;
            return (TryGetDouble(arr, index, ref res)) ? res : defaultValue;
        }

        /// <summary>
        /// As with the keyed string read, defaultValue is passed by ref and is kept only when
        /// GetUtfString throws.
        /// </summary>
        public static string GetString(ISFSArray arr, int index, string defaultValue)
        {
            if (arr == null)
                return defaultValue;            

            TryGet(index, arr.GetUtfString, ref defaultValue);
            return defaultValue;
        }

        public static ByteArray GetByteArray(ISFSArray arr, int index, Sfs2X.Util.ByteArray defaultValue)
        {
            if (arr == null)
                return defaultValue;            

            TryGet(index, arr.GetByteArray, ref defaultValue);
            return defaultValue;
        }

        public static int[] GetIntArray(ISFSArray arr, int index, int[] defaultValue)
        {
            if (arr == null)
                return defaultValue;            

            TryGet(index, arr.GetIntArray, ref defaultValue);
            return defaultValue;
        }

        public static long[] GetLongArray(ISFSArray arr, int index, long[] defaultValue)
        {
            if (arr == null)
                return defaultValue;            

            TryGet(index, arr.GetLongArray, ref defaultValue);
            return defaultValue;
        }

        public static float[] GetFloatArray(ISFSArray arr, int index, float[] defaultValue)
        {
            if (arr == null)
                return defaultValue;            

            TryGet(index, arr.GetFloatArray, ref defaultValue);
            return defaultValue;
        }

        public static double[] GetDoubleArray(ISFSArray arr, int index, double[] defaultValue)
        {
            if (arr == null)
                return defaultValue;            

            TryGet(index, arr.GetDoubleArray, ref defaultValue);
            return defaultValue;
        }

        public static string[] GetStringArray(ISFSArray arr, int index, string[] defaultValue)
        {
            if (arr == null)
                return defaultValue;            

            TryGet(index, arr.GetUtfStringArray, ref defaultValue);
            return defaultValue;
        }

        public static ISFSObject GetObject(ISFSArray arr, int index, ISFSObject defaultValue)
        {
            if (arr == null)
                return defaultValue;

            TryGet(index, arr.GetSFSObject, ref defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Supports chained reads: GetArray(GetArray(root, 0, null), 1, null) yields null rather
        /// than throwing when the outer read fails, because each call checks for a null array
        /// first.
        /// </summary>
        public static ISFSArray GetArray(ISFSArray arr, int index, ISFSArray defaultValue)
        {
            if (arr == null)
                return defaultValue;

            TryGet(index, arr.GetSFSArray, ref defaultValue);
            return defaultValue;
        }

        #endregion // array
    }
}
