/*
 * Loads, caches and serves localized strings, looked up by trimmed, lowercased keys. InitLocales
 * picks the culture from the device locale and saved prefs. It then builds one raw dictionary per
 * configured locale file, from the PlayerPrefs cache or from bundled resource files with their
 * culture fallbacks, and merges them all into the dictionary that Get, GetRaw, TryGet and HasKey
 * read. Unless local-only mode is set, it asks the server for each file's last-update stamp,
 * downloads newer files, layers them over the bundled strings, caches the result and raises
 * OnLocalesUpdated. A game-version change, a device-locale change or ReloadLocales wipes the
 * caches and rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TaldaRio.Extensions;
using PriroVio;
using UnityEngine;

namespace TaldaRio
{
    public class Locales : SingletonDefault<Locales>
    {
        /// <summary>
        /// Receives LocaleCode, the pack code, not the full culture code.
        /// </summary>
        public delegate void OnLocalesUpdatedDelegate(string localeCode);


        // PREFS and CO
        public const string LOCALE_VERSION_PREF = "game.locale.version";
        /// <summary>
        /// Device locale stored on the previous run; FetchConfig compares against it to detect that
        /// the device language changed.
        /// </summary>
        public const string LOCALE_DEVICE_PREF = "game.locale.devicelocale";
        public const string LOCALE_FORCE_LOCAL_PREF = "game.locale.forcelocal";
        /// <summary>
        /// Culture code last chosen. FetchConfig reuses it while the device locale is unchanged,
        /// and ReloadLocales writes it.
        /// </summary>
        public const string LOCALE_CURRENT_PREF = "game.locale.current";

        /// <summary>
        /// Per-file keys filled with the entry's GetCachePrefKey. Content holds the serialized
        /// merged strings of that file; update holds the server timestamp they came from.
        /// </summary>
        public const string LOCALE_CACHE_CONTENT_PREF = "game.locale.cache.{0}.content";
        public const string LOCALE_CACHE_UPDATE_PREF = "game.locale.cache.{0}.update";
        /// <summary>
        /// Stripped from both ends of every lookup key and handed to the properties parser, so
        /// padded keys and CRLF files still match.
        /// </summary>
        public static readonly char[] TRIM_CHARS = {' ', '\r'};

        // Variables
        private string _currentSelectedLanguage;

        private Dictionary<string, string> commonBackupLocalizations;
        private Dictionary<string, string> commonLocalizations;
        private Dictionary<string, string> gameBackupLocalizations;
        private Dictionary<string, string> gameLocalizations;
        /// <summary>
        /// Merged lookup read by every getter. NotifyLocalesUpdated only merges into it and never
        /// removes keys, so it starts empty only after ClearDicts and InitCollections.
        /// </summary>
        private Dictionary<string, string> localizations;
        /// <summary>
        /// One dictionary per locale file, at the index GetLocaleList writes into LocaleIndex; a
        /// slot is replaced as a whole when that file's content changes.
        /// </summary>
        private List<Dictionary<string, string>> rawLocalizations;
        /// <summary>
        /// Set by FetchConfig, which must run before InitCollections and CheckLastUpdate iterate
        /// it.
        /// </summary>
        private List<ProjectSettings.LocaleFileSettingsEntry> localeList;
        private bool TriedFallbackCommon;

        public OnLocalesUpdatedDelegate OnLocalesUpdated;

        /// <summary>
        /// When true, InitLocales skips the server check and keeps what the cache and bundled files
        /// gave.
        /// </summary>
        private bool forceLocal;

        /// <summary>
        /// Assigning runs a full ReloadLocales, including the cache wipe and a new server check.
        /// </summary>
        public string CurrentSelectedLanguage
        {
            get { return _currentSelectedLanguage; }
            set
            {
                _currentSelectedLanguage = value;
                ReloadLocales(_currentSelectedLanguage);
            }
        }

        /// <summary>
        /// Pack code derived by LocaleCodes from the culture; LocalizedSprite reads it to pick
        /// sprite variants.
        /// </summary>
        public string LocaleCode { get; protected set; }
        public string LocaleCultureCode { get; protected set; }

        public CultureInfo CI { get; private set; }

        #region Init & Update

        public Locales()
        {
        }

        /// <summary>
        /// Order matters. FetchConfig fixes the culture and locale list and may wipe caches.
        /// InitCollections then reads the cache and bundled files for that culture. Only afterwards
        /// do the server checks start, and their callbacks index the slots InitCollections created.
        /// </summary>
        public void InitLocales()
        {
            int gameVersion = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersion;
            // A missing pref reads as -1, so the first run, and any run after ClearPrefs, counts
            // as a new version and drops cached downloads.
            if (gameVersion != PlayerPrefs.GetInt(LOCALE_VERSION_PREF, -1))
            {
                ClearDicts();
                ClearPrefs();
                PlayerPrefs.SetInt(LOCALE_VERSION_PREF, gameVersion);
            }

            FetchConfig();

            InitCollections();


            if (!forceLocal)
            {
                CheckLastUpdate();
            }
            else
            {
                PSLog.W(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                    "Using local localization files only!"));
                // The merged dictionary is already filled by InitCollections; this pass re-merges
                // it and fires the delegate so listeners refresh.
                NotifyLocalesUpdated(true);
            }
        }

        /// <summary>
        /// Saving the code to LOCALE_CURRENT_PREF is what makes the choice stick: ClearPrefs keeps
        /// that pref, and FetchConfig reads it back while the device locale is unchanged. With null
        /// or empty, the saved choice is reloaded as it is.
        /// </summary>
        public void ReloadLocales(string newLocale = null)
        {
            if (!string.IsNullOrEmpty(newLocale))
            {
                _currentSelectedLanguage = newLocale;
                LocaleCode = LocaleCodes.LocaleCode(_currentSelectedLanguage);
                LocaleCultureCode = _currentSelectedLanguage;
                CI = LocaleCodes.LanguageCultureInfo(_currentSelectedLanguage);
                PlayerPrefs.SetString(LOCALE_CURRENT_PREF, LocaleCultureCode);
            }

            // ClearPrefs also deletes the version pref and the cached timestamps. InitLocales then
            // takes its version-mismatch branch, and any positive server stamp triggers a new
            // download.
            ClearPrefs();
            ClearDicts();
            InitLocales();
        }

        /// <summary>
        /// Three cases. With no stored device locale (first run), the device locale is used. If the
        /// device locale changed, it is also used, and the caches built for the old language are
        /// dropped. If it is unchanged, the player's saved choice is kept, defaulting to the device
        /// locale.
        /// </summary>
        private void FetchConfig()
        {
            // We'll get this device locale from the plugin. It comes with it's weirdness, like the
            // ability of breaking the  standard "en-US"
            string systemLocale = PSPluginController.GetDeviceLocale();

            string prevSystemLocale = PlayerPrefs.GetString(LOCALE_DEVICE_PREF, string.Empty);

            PSLog.L(CommonLogCategories.Locales)
                .Invoke(
                    PSLog.Format(CommonLogCategories.Locales,
                        "Fetching locales config:\n- Previous system locale: {0}\n- Current system locale: {1}",
                        () => new object[] {prevSystemLocale, systemLocale}));

            if (prevSystemLocale == string.Empty)
            {
                PlayerPrefs.SetString(LOCALE_DEVICE_PREF, systemLocale);
                _currentSelectedLanguage = systemLocale;
            }
            else if (prevSystemLocale != string.Empty && systemLocale != prevSystemLocale)
            {
                PlayerPrefs.SetString(LOCALE_DEVICE_PREF, systemLocale);
                _currentSelectedLanguage = systemLocale;
                ClearPrefs();
                ClearDicts();
            }
            else
            {
                // System Locale didn't change use the last used pref, or new locale
                string usedLocale = PlayerPrefs.GetString(LOCALE_CURRENT_PREF, systemLocale);
                _currentSelectedLanguage = usedLocale;
            }

            // Validate, incase we got a wrong culture code, like pt (AFTER SPLIT) or es-es
            _currentSelectedLanguage = LocaleCodes.ValidateCultureName(_currentSelectedLanguage);

            // Set the locale pack code and the new name
            LocaleCode = LocaleCodes.LocaleCode(_currentSelectedLanguage);
            LocaleCultureCode = _currentSelectedLanguage;
            CI = LocaleCodes.LanguageCultureInfo(_currentSelectedLanguage);


            PSLog.L(CommonLogCategories.LocalesStartup)
                .Invoke(PSLog.Format(CommonLogCategories.LocalesStartup,
                    "Fetching locales config ended: {0} [{1}]", LocaleCode, LocaleCultureCode));

            // GetLocaleList also rewrites LocaleIndex on every entry, so the indexes match the
            // slots InitCollections creates in the same order.
            localeList = GetLocaleList();
        }

        private void InitCollections()
        {
            // Create collections
            localizations = new Dictionary<string, string>();
            rawLocalizations = new List<Dictionary<string, string>>();
            // Fills rawLocalizations in localeList order and merges it, without firing
            // OnLocalesUpdated.
            LoadDeviceLocales();
        }

        /// <summary>
        /// Returns the template without string.Format, so braces stay as written. A miss logs a
        /// warning and returns a marker with the normalized key, e.g. " Menu.Title\r" gives
        /// "KEY_NOT_FOUND - menu.title".
        /// </summary>
        public string GetRaw(string key)
        {
            key = key.Trim(TRIM_CHARS).ToLowerInvariant();
            if (localizations != null && localizations.ContainsKey(key))
            {
                return localizations[key];
            }

            PSLog.W(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                "Key not found: {0}", key));
            return "KEY_NOT_FOUND - " + key;
        }

        /// <summary>
        /// A missing key returns def without formatting. A template that string.Format rejects is
        /// retried by TryToFormat instead of throwing.
        /// </summary>
        public string GetDefault(string key, string def, params object[] args)
        {
            key = key.Trim(TRIM_CHARS).ToLowerInvariant();
            string result;

            if (localizations != null && localizations.ContainsKey(key))
            {
                try
                {
                    result = string.Format(localizations[key], args);
                }
                catch (Exception e)
                {
                    PSLog.E(CommonLogCategories.Locales)
                        .Invoke(PSLog.Format(CommonLogCategories.Locales,
                            "Error formating the Locale key: {0} e: {1}", key, e));
                    result = TryToFormat(key, args);
                }
            }
            else
            {
                PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                    "Key not found: {0}", key));
                return def;
            }

            return result;
        }

        /// <summary>
        /// The marker here uses the key as passed, not the trimmed, lowercased one that GetRaw
        /// shows.
        /// </summary>
        public string Get(string key, params object[] args)
        {
            return GetDefault(key, "KEY_NOT_FOUND - " + key, args);
        }

        /// <summary>
        /// Pads args with "??" placeholders. Example: template "Hi {0}, {2} left" with args
        /// ["Ann"]. The first try with two args still throws. The regex then finds indexes 0 and 2,
        /// so needed is 3, and the recursive call with two placeholders returns "Hi Ann, ?? left".
        /// </summary>
        private string TryToFormat(string key, object[] args, int paramsToAdd = 1)
        {
            key = key.Trim(TRIM_CHARS).ToLowerInvariant();
            var newArgs = new object[args.Length + paramsToAdd];
            for (int i = 0; i < args.Length; i++)
            {
                newArgs[i] = args[i];
            }

            for (int i = args.Length; i < newArgs.Length; i++)
            {
                newArgs[i] = "??";
            }

            try
            {
                return string.Format(localizations[key], newArgs);
            }
            catch
            {
                int needed = 0;
                foreach (Match m in Regex.Matches(localizations[key], @"\{(\d+)"))
                {
                    needed = Math.Max(needed, int.Parse(m.Groups[1].Value) + 1);
                }

                // If the highest index is already covered, the failure has another cause, such as
                // a stray brace, and the raw template is returned; this also stops the recursion
                // after one extra call.
                if (needed > newArgs.Length)
                {
                    return TryToFormat(key, args, needed - args.Length);
                }

                return localizations[key];
            }
        }


        /// <summary>
        /// Unlike GetDefault there is no try/catch here, so a template that string.Format rejects
        /// throws to the caller instead of returning false.
        /// </summary>
        public bool TryGet(string key, out string localized, params object[] args)
        {
            key = key.Trim(TRIM_CHARS).ToLowerInvariant();
            if (localizations != null && localizations.ContainsKey(key))
            {
                localized = string.Format(localizations[key], args);
                return true;
            }

            localized = string.Empty;
            return false;
        }

        /// <summary>
        /// Returns values, not keys, in dictionary enumeration order. The regex is tested against
        /// the keys as stored, which are lowercase when loaded with the parser's lowercase flag.
        /// </summary>
        public List<string> GetMatching(Regex regex)
        {
            var ret = new List<string>();
            foreach (var kp in localizations)
            {
                if (regex.IsMatch(kp.Key))
                {
                    ret.Add(kp.Value);
                }
            }

            return ret;
        }

        public bool HasKey(string key)
        {
            key = key.Trim(TRIM_CHARS).ToLowerInvariant();
            return (localizations != null && localizations.ContainsKey(key));
        }

        #endregion

        #region Exposed Cache Methods

        /// <summary>
        /// Removes the cached content and timestamp of every configured file, plus the version
        /// pref; LOCALE_DEVICE_PREF and LOCALE_CURRENT_PREF are kept.
        /// </summary>
        private static void ClearPrefs()
        {
            List<ProjectSettings.LocaleFileSettingsEntry> localeFiles = GetLocaleList();

            foreach (ProjectSettings.LocaleFileSettingsEntry localeFile in localeFiles)
            {
                PlayerPrefs.DeleteKey(GetCacheContentKey(localeFile));
                PlayerPrefs.DeleteKey(GetCacheUpdateKey(localeFile));
            }

            PlayerPrefs.DeleteKey(LOCALE_VERSION_PREF);
        }

        /// <summary>
        /// Until InitCollections recreates them, the null-checked getters treat every key as
        /// missing.
        /// </summary>
        private void ClearDicts()
        {
            rawLocalizations = null;
            localizations = null;
        }

        #endregion

        #region Store - PlayerPrefs

        /// <summary>
        /// Returns "unity", or "unity-" plus the game name for affiliate builds, e.g. a game named
        /// Foo gives "unity-Foo".
        /// </summary>
        public static string GetLocaleCategory()
        {
            ProjectSettings settings = ProjectSettings.GetInstance() as ProjectSettings;
            return settings.IsAffiliate ? string.Format("unity-{0}", settings.GameSettings.GameName) : "unity";
        }

        /// <summary>
        /// Writes each entry's position into its LocaleIndex; that index is the slot each file uses
        /// in rawLocalizations.
        /// </summary>
        public static List<ProjectSettings.LocaleFileSettingsEntry> GetLocaleList()
        {
            List<ProjectSettings.LocaleFileSettingsEntry> retList =
                ProjectSettings.GetInstance().GameSettings.LocalizationSettings.LocaleFileSettings;

            for (int i = 0; i < retList.Count; i++)
            {
                retList[i].LocaleIndex = i;
            }

            if (retList.Count == 0)
            {
                PSLog.E(CommonLogCategories.Locales)
                    .Invoke(PSLog.Format(CommonLogCategories.Locales,
                        "Current ProjectSettings does not have any locale file settings set! Missing a GameConfig update?"));
            }

            return retList;
        }


        /// <summary>
        /// Example: an entry whose GetCachePrefKey is "common" maps to
        /// "game.locale.cache.common.content".
        /// </summary>
        public static string GetCacheContentKey(ProjectSettings.LocaleFileSettingsEntry localeFile)
        {
            return string.Format(LOCALE_CACHE_CONTENT_PREF, localeFile.GetCachePrefKey());
        }

        public static string GetCacheContent(ProjectSettings.LocaleFileSettingsEntry localeFile)
        {
            // An empty string means nothing is cached, and UpdateLocaleContent treats it so.
            return Prefs.Get(GetCacheContentKey(localeFile), string.Empty);
        }

        public static void SetCacheContent(ProjectSettings.LocaleFileSettingsEntry localeFile, string value)
        {
            Prefs.Set(GetCacheContentKey(localeFile), value);
        }


        public static string GetCacheUpdateKey(ProjectSettings.LocaleFileSettingsEntry localeFile)
        {
            return string.Format(LOCALE_CACHE_UPDATE_PREF, localeFile.GetCachePrefKey());
        }


        public static long GetCacheUpdate(ProjectSettings.LocaleFileSettingsEntry localeFile)
        {
            // Defaults to 0, so any positive server stamp triggers a download when nothing is
            // cached.
            return Prefs.Get<long>(GetCacheUpdateKey(localeFile), 0L);
        }


        public static void SetCacheUpdate(ProjectSettings.LocaleFileSettingsEntry localeFile, long value)
        {
            Prefs.Set(GetCacheUpdateKey(localeFile), value);
        }

        #endregion

        #region Server Communication

        /// <summary>
        /// Starts one request per file. Callbacks may finish in any order, and each writes only its
        /// own slot before re-merging all of them.
        /// </summary>
        private void CheckLastUpdate()
        {
            foreach (ProjectSettings.LocaleFileSettingsEntry localeFile in localeList)
            {
                CheckLocale(localeFile);
            }
        }

        /// <summary>
        /// The reply must be a plain integer timestamp, since long.Parse throws on anything else.
        /// An equal or older server stamp keeps the cache already loaded by LoadDeviceLocales, and
        /// that file raises no update event.
        /// </summary>
        private void CheckLocale(ProjectSettings.LocaleFileSettingsEntry localeFile)
        {
            string url = localeFile.GetRemoteFileUpdatePath();
            HTTPClient.GetStatic(url, delegate(HTTPClient.ResponseData response)
            {
                if (response.HasError)
                {
                    PSLog.E(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                        "Error CheckingLastUpdate locale lastUpdate: {0}\n-{1}",
                        url, response.DisplayError));
                    // On a network error, the cache is reapplied with update=true, which layers it
                    // over the bundled files and notifies listeners; with no cache, nothing
                    // changes.
                    UseCachedLocales(localeFile);
                }
                else
                {
                    long serverLastUpdate = long.Parse(response.Data);
                    long deviceLastUpdate = GetCacheUpdate(localeFile);

                    if (deviceLastUpdate < serverLastUpdate)
                    {
                        PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                            "'{0}' Server locales has been updated, serverLU: {1} - deviceLU: {2}. Starting download.",
                            url, serverLastUpdate, deviceLastUpdate));
                        DownloadNewLocales(localeFile);
                    }
                    else
                    {
                        PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                            "'{0}' Current cache is valid, no need to download new locales.", url));
                    }
                }
            }, 30f);
        }

        private void DownloadNewLocales(ProjectSettings.LocaleFileSettingsEntry localeFile)
        {
            DownloadLocale(localeFile, delegate(HTTPClient.ResponseData response)
            {
                if (response.HasError)
                {
                    // On failure the slot keeps what LoadDeviceLocales put there and the stored
                    // timestamp is untouched, so the next check tries again.
                    PSLog.E(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                        "Download locale for file {0} failed with error {1}", localeFile.GetCachePrefKey(),
                        response.DisplayError));
                }
                else
                {
                    DownloadedLocaleSuccess(response.Data, localeFile);
                }
            });
        }

        #endregion

        #region Locales Support

        /// <summary>
        /// Serializes one slot as key=value lines. Newlines are written as backslash-n so each
        /// entry stays on one line when parsed back from the cache.
        /// </summary>
        public string GetRawLocaleContent(ProjectSettings.LocaleFileSettingsEntry localeFile)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var langPair in rawLocalizations[localeFile.LocaleIndex])
            {
                sb.AppendLineFormat("{0}={1}", langPair.Key, langPair.Value.Replace("\n", "\\n"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// The cached text is the merged slot, bundled strings plus download. Loading it later
        /// without the bundled files underneath still gives the full set.
        /// </summary>
        private void DownloadedLocaleSuccess(string downloadedLocale, ProjectSettings.LocaleFileSettingsEntry localeFile)
        {
            PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                "'{0}' Using downloaded locales",
                () => new object[] {localeFile.GetCachePrefKey()}));

            UpdateLocaleContent(localeFile, downloadedLocale);
            SetCacheContent(localeFile, GetRawLocaleContent(localeFile));

            long tempLastUpdate = 0;
            // The indexer throws if the merged content has no __last_update__ key. A non-numeric
            // or non-positive stamp leaves the old timestamp, so the file is downloaded again on
            // the next check.
            if (long.TryParse(rawLocalizations[localeFile.LocaleIndex]["__last_update__"], out tempLastUpdate) &&
                tempLastUpdate > 0)
            {
                SetCacheUpdate(localeFile, tempLastUpdate);
            }
        }

        /// <summary>
        /// Returns false when nothing is cached. update chooses between layering over bundled files
        /// with a notification and plainly replacing the slot.
        /// </summary>
        private bool UseCachedLocales(ProjectSettings.LocaleFileSettingsEntry localeFile, bool update = true)
        {
            PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                "'{0}' Using Cached locales",
                () => new object[] {localeFile.GetCachePrefKey()}));

            return UpdateLocaleContent(localeFile, GetCacheContent(localeFile), update);
        }

        /// <summary>
        /// Merges every slot into localizations in list order; existing keys are never removed
        /// here.
        /// </summary>
        private void NotifyLocalesUpdated(bool callDelegate)
        {
            foreach (Dictionary<string, string> localDir in rawLocalizations)
            {
                localizations.Merge(localDir);
            }

            if (callDelegate && OnLocalesUpdated != null)
            {
                OnLocalesUpdated(LocaleCode);
            }
        }

        /// <summary>
        /// An empty dictionary is added first, so the slot at LocaleIndex exists before anything
        /// indexes it. Cached content wins; bundled files with fallbacks are read only when the
        /// cache is empty.
        /// </summary>
        private void LoadDeviceLocales()
        {
            foreach (ProjectSettings.LocaleFileSettingsEntry localeFile in localeList)
            {
                rawLocalizations.Add(new Dictionary<string, string>());
                if (!UseCachedLocales(localeFile, false))
                {
                    rawLocalizations[localeFile.LocaleIndex] = GetDeviceLocale(localeFile);
                }
            }

            NotifyLocalesUpdated(false);
        }

        /// <summary>
        /// Empty content returns false and leaves the slot as it is. With update, the bundled files
        /// for the current culture are loaded fresh, the parsed content is merged over them, and
        /// then all slots are re-merged and listeners told.
        /// </summary>
        private bool UpdateLocaleContent(ProjectSettings.LocaleFileSettingsEntry localeFile,
            string localeContent, bool update = true)
        {
            if (string.IsNullOrEmpty(localeContent))
            {
                return false;
            }

            if (update)
            {
                // Get the Device FIRST, then merge the new content over it
                rawLocalizations[localeFile.LocaleIndex] =
                    GetDeviceLocale(localeFile, null, true, true).Merge(
                        JavaPropertiesParser.ToDiccionary(localeContent, TRIM_CHARS, true));
                NotifyLocalesUpdated(true);
            }
            else
            {
                rawLocalizations[localeFile.LocaleIndex] =
                    JavaPropertiesParser.ToDiccionary(localeContent, TRIM_CHARS, true);
            }

            return true;
        }

        #endregion

        #region Cultures and Locales

        /// <summary>
        /// Walks LocaleCulturesFallbacks, inserting each code at the front, so the requested
        /// culture ends up last and is loaded after its fallbacks. Example: if the table maps
        /// "pt-BR" to "pt" and "pt" to a code that is not a key, the list becomes ["pt", "pt-BR"].
        /// A code with no entry, including null, adds nothing.
        /// </summary>
        public static void GetCulturePriorityList(string cultureCode, ref List<string> cultureList)
        {
            if (cultureCode != null && LocaleCodes.LocaleCulturesFallbacks.ContainsKey(cultureCode))
            {
                cultureList.Insert(0, cultureCode);
                // Recursive Call
                GetCulturePriorityList(LocaleCodes.LocaleCulturesFallbacks[cultureCode], ref cultureList);
            }
        }

        /// <summary>
        /// Example: "Locales/common" and "en-US" give "Locales/common_en-US".
        /// </summary>
        public static string GetLocaleFilePath(string localFilePath, string cultureCode)
        {
            return string.Format("{0}_{1}", localFilePath, cultureCode);
        }

        /// <summary>
        /// Merges the parsed file into locales; a missing resource only logs a warning and leaves
        /// locales unchanged.
        /// </summary>
        public static void LoadLocaleFile(string localFilePath, string cultureCode,
            ref Dictionary<string, string> locales, bool keyToLower = true)
        {
            // Get full path file
            string localFileName = GetLocaleFilePath(localFilePath, cultureCode);

            // Load file
            TextAsset localeFile = Redirector.LoadResource<TextAsset>(localFileName);

            // Handle wrong locale, and let the game know one more.
            if (localeFile != null)
            {
                PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                    "Loading local file {0} [{1}]", cultureCode, localFileName));
                locales.Merge(JavaPropertiesParser.ToDiccionary(localeFile.text, TRIM_CHARS, keyToLower));
            }
            else
            {
                PSLog.W(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                    "Missing local file {0} [{1}]", cultureCode, localFileName));
            }
        }

        /// <summary>
        /// An empty cultureCode means the current LocaleCultureCode. With fallback, a culture
        /// missing from LocaleCulturesFallbacks loads no file and yields an empty dictionary.
        /// Without fallback, only the exact culture file is tried.
        /// </summary>
        public Dictionary<string, string> GetDeviceLocale(ProjectSettings.LocaleFileSettingsEntry localeFile,
            string cultureCode = null, bool useFallback = true, bool keyToLower = true)
        {
            string localFilePath = localeFile.GetLocalFilePath();
            string locale = !string.IsNullOrEmpty(cultureCode) ? cultureCode : LocaleCultureCode;

            var dict = new Dictionary<string, string>();

            if (useFallback)
            {
                var listPriorities = new List<string>();
                // Get all fallbacks
                GetCulturePriorityList(locale, ref listPriorities);

                foreach (string tempCultureCode in listPriorities)
                {
                    LoadLocaleFile(localFilePath, tempCultureCode, ref dict, keyToLower);
                }
            }
            else
            {
                LoadLocaleFile(localFilePath, locale, ref dict, keyToLower);
            }

            return dict;
        }

        /// <summary>
        /// The response goes straight to onFinished, so parsing and caching are left to the caller.
        /// </summary>
        public void DownloadLocale(ProjectSettings.LocaleFileSettingsEntry localeFile, Action<HTTPClient.ResponseData> onFinished, string localeCode = null)
        {
            string locale_file_url = localeFile.GetRemoteFilePath(localeCode);

            PSLog.L(CommonLogCategories.Locales).Invoke(PSLog.Format(CommonLogCategories.Locales,
                "'{0}' Downloading new locales.", locale_file_url));

            HTTPClient.GetStatic(locale_file_url,
                onFinished, 30f);
        }


        #endregion

        #region Locales Static Helpers

        /// <summary>
        /// Looks up "Locales.Lang.&lt;code&gt;"; when that key is missing, returns the English
        /// entry, or its KEY_NOT_FOUND marker.
        /// </summary>
        public static string LocalizedLang(string localeCode)
        {
            string localized;

            if (Singleton<Locales, SingletonNoFeatures>.Instance.TryGet(string.Format("Locales.Lang.{0}", localeCode), out localized))
            {
                return localized;
            }

            return Singleton<Locales, SingletonNoFeatures>.Instance.Get("Locales.Lang.EN");
        }

        /// <summary>
        /// Returns the translated value of "Locales.Games.&lt;id&gt;", which LocalizedGameName then
        /// uses as a game name inside another key.
        /// </summary>
        public static string LocalizedGameNameKey(int id)
        {
            return Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("Locales.Games.{0}", id));
        }

        public static string LocalizedGameString(string gameName, string key)
        {
            return Singleton<Locales, SingletonNoFeatures>.Instance.Get(string.Format("Locales.Games.{0}.{1}", gameName, key));
        }

        /// <summary>
        /// Two lookups. Example: id 5 reads "Locales.Games.5"; if that holds "slots", the result is
        /// the value of "Locales.Games.slots.Name". A missing first key feeds its KEY_NOT_FOUND
        /// marker into the second key.
        /// </summary>
        public static string LocalizedGameName(int id)
        {
            return LocalizedGameName(LocalizedGameNameKey(id));
        }

        public static string LocalizedGameName(string gameName)
        {
            return LocalizedGameString(gameName, "Name");
        }

        #endregion
    }
}
