using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Text;

using System.Collections.Generic;
using System.Linq;

using TaldaRio.Extensions;

namespace TaldaRio
{
    public static class StringUtils
    {
        private static ObjectCachePool<StringBuilder> _pool = new ObjectCachePool<StringBuilder>(10, () => new StringBuilder());

        /// <summary>
        /// Determines whether the specified value is a valid non-null non-empty string.
        /// </summary>
        public static bool IsValid(this string s)
        {
            return !string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Determines whether the specified value is a valid directory.
        /// </summary>
        public static bool IsValidDir(this string s)
        {
            return !string.IsNullOrEmpty(s) && Directory.Exists(s);
        }
       
        /// <summary>
        /// Determines whether the specified value is a valid file.
        /// </summary>
        public static bool IsValidFile(this string s)
        {
            return !string.IsNullOrEmpty(s) && File.Exists(s);
        }

        /// <summary>
        /// Determines whether the specified value is a valid path (can be either a directory or file).
        /// </summary>
        public static bool IsValidPath(this string s)
        {
            // A null or empty string returns false, because both checks test for it first.
            return s.IsValidDir() || s.IsValidFile();
        }

        /// <summary>
        /// Returns the represented string or "null".
        /// </summary>
        public static string ToSafeString(this object obj)
        {
            if (obj == null) return "null";
            return obj.ToString();
        }

        /// <summary>
        /// Converts the string to a boolean value.  Default false.  This will not throw exceptions, invalid 
        /// conversions return the default value.
        /// </summary>
        public static bool ToBool(this string s, bool defaultValue = false)
        {
            try
            {
                // Text other than "true" or "false" (case-insensitive), such as "1", throws and
                // returns defaultValue. A null string converts to false without throwing.
                return Convert.ToBoolean(s);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static string Capitalize(string s)
        {
            // Needs at least one character: an empty string throws, and so does null.
            return char.ToUpper(s.ToCharArray()[0]) + s.Substring(1);
        }

        /// <summary>
        /// Converts a float number to shorthanded string. For example, 14,780,000.0 will be converted to "14.78M"
        /// This method will use number decimal separator from current culture
        /// </summary>
        /// <param name="num">Number value</param>
        /// <param name="_decimals">Number of decimals to be shown. Valid value is from 0 to 3. Unexpected values will be forced to 2 decimals.</param>
        /// <returns>Short-hand representation of number value</returns>
        public static string ShortenFriendlyNumber(float num, int _decimals = 2)
        {
            string _holder = string.Empty;
            // The "#" digits drop trailing zeros, so 1,500,000 with two decimals gives "1.5M", not
            // "1.50M". Any value outside 0 to 3 uses two decimals.
            switch (_decimals)
            {
                case 0:
                    _holder = "0";
                break;
                case 1:
                    _holder = "0.#";
                break;
                case 2:
                    _holder = "0.##";
                break;
                case 3:
                    _holder = "0.###";
                break;
                default:
                    _holder = "0.##";
                break;
            }

            // Trillion: 10 ^ 12
            if (num >= 1000000000000f)
            {
                // Each branch divides by its unit and formats with the current culture, e.g.
                // 14,780,000 / 1,000,000 = 14.78, giving "14.78M".
                var _value = num / 1000000000000f;
                return _value.ToString(_holder) + "T";
            }

            // Billion: 10 ^ 9
            if (num >= 1000000000f)
            {
                var _value = num / 1000000000f;
                return _value.ToString(_holder) + "B";
            }

            // Million: 10 ^ 6
            if (num >= 1000000f)
            {
                var _value = num / 1000000f;
                return _value.ToString (_holder) + "M";
            }

            // 1K
            if (num >= 1000f)
            {
                var _value = num / 1000f;
                return _value.ToString (_holder) + "K";
            }

            // Return raw value
            return num.ToString (_holder);
        }

        public static string Concatenate(
            this ICollection<string> items, 
            string template,
            string delimited = ";"
        )
        {
            // Each item is substituted as {0}, so literal braces in the template must be written
            // as {{ and }}.
            return items.Select(s => string.Format(template, s)).ToList().Join(delimited);
        }

        /// <summary>
        /// Gets a cached string builder or creates one.  Free memory using StringUtils.Release.
        /// </summary>
        public static StringBuilder GetTempStringBuilder()
        {
            return _pool.GetInstance();
        }

        /// <summary>
        /// Returns a cached string builder to the pool to cut down on garbage.
        /// </summary>
        public static string Release(StringBuilder b)
        {
            if (b == null) return null;

            var result = b.ToString();
            // Clearing must come after ToString above, so the text is captured before it is lost.
            // Clearing it means the next GetTempStringBuilder caller starts with an empty builder.
            b.Length = 0; // very important we clean the string builder each time we return it

            _pool.Release(b);

            return result;
        }

        //http://stackoverflow.com/a/131108
        public static string ToStringHax(this StringBuilder sb)
        {
            // Reads the non-public field "_str" by reflection. If this runtime's StringBuilder has
            // no such field, it falls back to an ordinary ToString.
            FieldInfo _strField = typeof(StringBuilder).GetField("_str",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (_strField != null)
            {
                return _strField.GetValue(sb) as string;
            }
            return sb.ToString();
        }
    }
}
