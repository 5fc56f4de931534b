/*
 * Base for payloads read from a JSON string or an already parsed Hashtable. Both constructors
 * store the table and then call SerializePayload, which subclasses override to pull their fields.
 * The typed getters all read through GetString. They fall back to the given default when the key
 * is missing, the table is null or the value cannot be converted, logging the failure only in
 * debug builds.
 */
using System;
using System.Collections;
using UnityEngine;
using XUPorterJSON;

namespace PriroVio
{
    public abstract class PSPayLoad
    {
        /// <summary>
        /// May be null, in which case GetString's catch returns the default.
        /// </summary>
        protected Hashtable rawData;

        public PSPayLoad(Hashtable has)
        {
            rawData = has;
            SerializePayload();
        }

        public PSPayLoad(string json)
        {
            rawData = MiniJsonExtensions.hashtableFromJson(json);
            SerializePayload();
        }

        /// <summary>
        /// Called from both base constructors, so an override runs before the body of the derived
        /// constructor.
        /// </summary>
        protected virtual void SerializePayload()
        {
        }


        public string GetString(string key, string defaultValue = null)
        {
            try
            {
                // A key present with a null value throws on ToString and also yields the default.
                return rawData.ContainsKey(key) ? rawData[key].ToString() : defaultValue;
            }
#pragma warning disable 168
            catch (Exception ex)
#pragma warning restore 168
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning(string.Format("Failed to get payload data for {0} with error {1}", key, ex));
                }
                return defaultValue;
            }
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            // The default is turned into text so a missing key parses back to it; a value such as
            // "abc" fails Convert and also returns the default.
            string result = GetString(key, defaultValue.ToString());
            try
            {
                return Convert.ToInt32(result);
            }
#pragma warning disable 168
            catch (Exception ex)
#pragma warning restore 168
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning(
                        string.Format("Failed to get payload data for {0} (value {1}) with error {2}", key, result, ex));
                }
                return defaultValue;
            }
        }

        public long GetLong(string key, long defaultValue = 0)
        {
            string result = GetString(key, defaultValue.ToString());
            try
            {
                return Convert.ToInt64(result);
            }
#pragma warning disable 168
            catch (Exception ex)
#pragma warning restore 168
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning(
                        string.Format("Failed to get payload data for {0} (value {1}) with error {2}", key, result, ex));
                }
                return defaultValue;
            }
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            string result = GetString(key, defaultValue.ToString());
            try
            {
                // Convert accepts "True" or "false" in any letter case; a value like "1" throws
                // and returns the default.
                return Convert.ToBoolean(result);
            }
#pragma warning disable 168
            catch (Exception ex)
#pragma warning restore 168
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning(
                        string.Format("Failed to get payload data for {0} (value {1}) with error {2}", key, result, ex));
                }
                return defaultValue;
            }
        }

        public Hashtable GetHash(string key, Hashtable defaultValue = null)
        {
            // A nested object already parsed into a Hashtable is returned as is, not copied.
            Hashtable nested = rawData != null ? rawData[key] as Hashtable : null;
            if (nested != null)
            {
                return nested;
            }
            // Otherwise a string value is parsed as JSON; a missing key parses the default's JSON
            // instead, so a null default yields a new empty table rather than null.
            return
                MiniJsonExtensions.hashtableFromJson(GetString(key, defaultValue == null
                    ? "{}"
                    : MiniJsonExtensions.toJson(defaultValue)));
        }
    }
}
