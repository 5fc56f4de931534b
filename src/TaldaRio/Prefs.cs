/*
 * Wraps Unity PlayerPrefs so every value is stored as a string, with a secure mode that stores the
 * key as its MD5 hash and encrypts the value with a fixed cipher key. Get turns missing,
 * undecryptable or unconvertible entries into the caller's default. Each write or delete also
 * updates a nested KnownKeys tracker, which queues changes and, on every Save, commits them into a
 * key list that is itself stored securely. On first use the static initializer loads that list and
 * then runs a version check that removes a fixed set of outdated keys when the stored version is
 * 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using TaldaRio.Extensions;

namespace TaldaRio
{
    public static class Prefs
    {

        private const string PREF_KEY = "PREF_ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Keys removed by the version-0 migration; each value is the secure flag passed to
        /// DeleteKey, so false means the key is stored under its plain name.
        /// </summary>
        private static readonly Dictionary<string, bool> OBSOLETE_KEYS = new Dictionary<string, bool>()
        {
            {"PSKochava.registration_date", false},
            {"PSKochava_sent_first_purchase", false},
            {"PSKochava_sent_new_user", false},
            {"PSKochava_sent_login_3d", false},
            {"PSKochava_sent_login_7d", false},
        };

        private const string PREFS_VERSION_KEY = "_internal.version_number";
        private const long PREFS_VERSION = 1;

        /// <summary>
        /// This runs before the static constructor body, so the key list is loaded before the
        /// migration writes through Set. The KnownKeys constructor only reads through Get, which
        /// never touches this field; calling Set or DeleteKey there would reach it while it is
        /// still null.
        /// </summary>
        private static KnownKeys knownKeys = new KnownKeys(true);

        private static void DeleteObsoleteKeys()
        {
            foreach(KeyValuePair<string, bool> kvp in OBSOLETE_KEYS)
            {
                // Passing save as false lets the whole batch be written by the single Save that
                // follows.
                DeleteKey(kvp.Key, kvp.Value, false);
            }

            Save();
        }

        static Prefs()
        {
            InitializeVersionNumber();
        }

        private static void InitializeVersionNumber()
        {
            // A missing version key reads as 0, which covers both fresh installs and data written
            // before versioning. For example, the first launch reads 0, deletes the obsolete keys
            // and stores 1; later launches read 1 and skip the update.
            long versionNumber = Get<long>(PREFS_VERSION_KEY, 0, true);
            if(versionNumber != PREFS_VERSION)
            {
                UpdatePrefsFromVersion(versionNumber);
            }
        }

        private static void UpdatePrefsFromVersion(long oldVersion)
        {
            // Any stored version other than 0 or 1 is overwritten with 1 without running a
            // migration.
            if (oldVersion == 0)
            {
                DeleteObsoleteKeys();
            }

            Set(PREFS_VERSION_KEY, PREFS_VERSION, true, true);
        }

        /// <summary>
        /// The value is stored as its ToString() text, or as JSON for a Hashtable, so it must not
        /// be null. Secure writes put the encrypted text under the hashed key, and the hashed form
        /// is what KnownKeys records. Pass save as false to batch several writes before one Save.
        /// </summary>
        public static void Set(string key, object value, bool secure = false, bool save = true)
        {
            String strValue = value.ToString();

            // If a hashtable, convert to JSon
            Hashtable hashtableValue = value as Hashtable;
            if (hashtableValue != null)
            {
                strValue = hashtableValue.ToJSONString();
            }

            // Convert the key
            String newKey = GenerateKey(key, secure);

            // Save the new KEY
            PlayerPrefs.SetString(newKey, (!secure) ? strValue : Cipher.Encrypt(strValue, PREF_KEY));
            knownKeys.AddKey(newKey);

            if (save)
            {
                Save();
            }
        }

        public static T Get<T>(string key, T defaultValue, bool secure = false)
        {
            try
            {
                if (secure)
                {
                    // The key is hashed here and then passed to HasKey with secure false, so it is
                    // not hashed twice.
                    string sKey = GenerateKey(key, secure);

                    if (HasKey(sKey))
                    {
                        string sValue = string.Empty;
                        if (Cipher.TryDecrypt(PlayerPrefs.GetString(sKey, string.Empty), PREF_KEY, out sValue))
                        {
                            return sValue.ConvertValue<T>();
                        }
                    }
                }
                else
                {
                    return (HasKey(key)) ? PlayerPrefs.GetString(key).ConvertValue<T>() : defaultValue;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // A missing key, a failed decryption and a conversion exception all end here; only
            // exceptions are logged.
            return defaultValue;
        }

        public static String GenerateKey(string key, bool secure = false)
        {
            // Secure keys are stored only in their hashed form, so callers must pass the same
            // secure flag when reading, testing or deleting.
            return (!secure) ? key : key.GenerateMD5();
        }

        public static bool HasKey(string key, bool secure = false)
        {
            return PlayerPrefs.HasKey(GenerateKey(key, secure));
        }

        public static void DeleteKey(string key, bool secure = false, bool save = true)
        {
            PlayerPrefs.DeleteKey(GenerateKey(key, secure));
            knownKeys.DeleteKey(GenerateKey(key, secure));

            if (save)
            {
                Save();
            }
        }

        public static void DeleteAll(bool save = true)
        {
            // This wipes every entry, including the version and known-keys entries. The version
            // key is not rewritten, so the next type initialization reads 0 and runs the migration
            // again.
            PlayerPrefs.DeleteAll();
            knownKeys.DeleteAll();

            if (save)
            {
                Save();
            }
        }

        public static void Save()
        {
            // PlayerPrefs is flushed first; the tracker then commits its pending changes and
            // writes its list, which flushes again.
            PlayerPrefs.Save();
            knownKeys.Save();
        }

        public static Hashtable Get(string key, Hashtable defaultValue, bool secure = false)
        {
            // The default is turned into JSON so it can act as the fallback text for Get<string>.
            // Whatever string comes back, stored or default, is then parsed into a Hashtable.
            return Get<string>(key, defaultValue.ToJSONString(), secure).FromJSONString();
        }

        #region Known Keys

        /// <summary>
        /// Class that handles the known keys.
        /// </summary>
        private class KnownKeys
        {
            private const string KNOWN_KEYS_KEY = "_internal.known_keys";

            // Canonical list of keys.
            //    This is the truth.
            private HashSet<string> keys = new HashSet<string>();

            // Uncomitted deletions.
            //    This is IN ADITION to what the class knows.  We won't see deletions until a Save() happens.
            private HashSet<string> uncommitedDeletions = new HashSet<string>();

            // Uncommitted new keys.
            //    This is IN ADDITION to what the class knows.  We won't see new keys until a Save() happens.
            private HashSet<string> uncommitedAdditions = new HashSet<string>();

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="initializeFromPlayerPrefs">if true, initialize the known data from player prefs</param>
            public KnownKeys(bool initializeFromPlayerPrefs)
            {
                if (initializeFromPlayerPrefs)
                {
                    InitializeFromPlayerPrefs();
                }
            }

            /// <summary>
            /// Initializes the known data from player prefs.
            /// </summary>
            private void InitializeFromPlayerPrefs()
            {
                // A missing or undecryptable list yields the empty default, leaving the set empty.
                // Entries that are not non-empty strings are logged and skipped. A parse failure
                // is logged and keeps whatever keys were added before it.
                string jsonList = Prefs.Get(KNOWN_KEYS_KEY, string.Empty, true);
                if (string.IsNullOrEmpty(jsonList) == false)
                {
                    try
                    {
                        ArrayList keyList = jsonList.ArrayFromJSONString();
                        foreach (object key in keyList) //means I have to hope the key is proper type here...avoid throwing exceptions
                        {
                            string sKey = key as string;
                            if (string.IsNullOrEmpty(sKey)) {
                                PSLog.E(CommonLogCategories.Core)(PSLog.Format(CommonLogCategories.Core, "Known key '{0}' is not a string", key.ToString()));
                                continue;
                            }

                            keys.Add(sKey);
                        }
                    }
                    catch
                    {
                        PSLog.E(CommonLogCategories.Core)(PSLog.Format(CommonLogCategories.Core, "Error parsing the known keys list"));
                    }
                }
            }

            public void AddKey(string key)
            {
                // AddKey and DeleteKey each cancel the opposite pending change, so for any one key
                // the last call before Save wins.
                uncommitedAdditions.Add(key);
                uncommitedDeletions.Remove(key);
            }

            public void DeleteKey(string key)
            {
                uncommitedAdditions.Remove(key);
                uncommitedDeletions.Add(key);
            }

            public void DeleteAll()
            {
                keys.Clear();
                ClearUncommited();
            }

            private void ClearUncommited()
            {
                uncommitedDeletions.Clear();
                uncommitedAdditions.Clear();
            }

            public void Save()
            {
                // Commit changes
                keys.ExceptWith(uncommitedDeletions);
                // The pending sets are kept disjoint, so applying deletions and then additions
                // gives each key its last requested state.
                keys.UnionWith(uncommitedAdditions);
                ClearUncommited();

                // Save
                SaveToPlayerPrefs(ToJson());
            }

            private string ToJson()
            {
                // The set holds stored key forms, so secure entries appear as hashes.
                ArrayList jsonList = new ArrayList(new List<string>(keys));
                return jsonList.ToJSONString();
            }

            private void SaveToPlayerPrefs(string keyValue)
            {
                // Passing save as false stops Prefs.Set from calling back into this Save without
                // end. Set also queues this list's own hashed key as a pending addition after the
                // commit, so that key joins the committed set only on the following Save.
                Prefs.Set(KNOWN_KEYS_KEY, keyValue, true, false);
                PlayerPrefs.Save();
            }

            public IEnumerable<string> GetAllKeys()
            {
                // Returns a copy of the committed keys only; changes queued since the last Save
                // are not included.
                return new List<string>(keys);
            }
        };
        #endregion
    }
}
