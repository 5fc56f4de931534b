/*
 * Keeps an on/off flag for each ad integration type in a static map. The static constructor first
 * enables every type, then overlays any flags saved as JSON in Prefs under the admin integrations
 * menu's "settings" key. Each SetEnabled call writes the whole map back to that same key, so reads
 * and writes share one format: enum member names mapped to booleans.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public static class IntegrationSettings
    {
        public enum IntegrationType
        {
            IMADS,
            ADMOB,
            FYBER,
            CHARTBOOST,
            VIDCOIN,
            TRIALPAY,
            OGURY,
        };

        static Dictionary<IntegrationType, bool> integrationSettings;

        static IntegrationSettings()
        {
            integrationSettings = new Dictionary<IntegrationType, bool>();

            InitializeToDefaultValue();

			Hashtable savedSettings = ReadSavedSettings();
			ParseSavedSettings(savedSettings);
        }

        /// <summary>
        /// Replaces the map and sets every enum member to true, so any type absent from the saved
        /// JSON stays enabled.
        /// </summary>
        private static void InitializeToDefaultValue()
        {
            integrationSettings = new Dictionary<IntegrationType, bool>();

            foreach (IntegrationType integration in (IntegrationType[]) Enum.GetValues(typeof(IntegrationType)))
            {
                // By default all integrations are enabled
                integrationSettings[integration] = true;
            }
        }

        private static Hashtable ReadSavedSettings()
        {
			var adminKey = "settings";
            // With no stored value, the default "{}" holds no integration names, so the defaults
            // stay in place.
            string jsonSettings = Prefs.Get<string>(AdminMenuCategory<AdminIntegrationsMenu>.GetPropKey(adminKey), "{}", true);
			return jsonSettings.FromJSONString();
        }

		private static void ParseSavedSettings(Hashtable settings)
        {
            // A null parse result leaves the defaults untouched.
            if (settings == null)
            {
                return;
            }

            foreach (IntegrationType integration in (IntegrationType[])Enum.GetValues(typeof(IntegrationType)))
            {
                // Looks entries up by enum member name, for example "ADMOB". Keys in the JSON that
                // match no member are ignored, and Convert.ToBoolean turns each stored value into
                // the flag.
                string key = Enum.GetName(typeof(IntegrationType), integration);
                if (settings.ContainsKey(key))
                {
                    integrationSettings[integration] = Convert.ToBoolean(settings[key]);
                }
            }
        }

        public static Dictionary<IntegrationType, bool> GetSettings()
        {
            // Returns a copy, so a caller that changes it neither alters the stored flags nor
            // triggers a save.
            return new Dictionary<IntegrationType, bool>(integrationSettings);
        }

        public static bool IsEnabled(IntegrationType integration)
        {
            // TryGetValue sets enabled to false when the key is missing. The static constructor
            // seeds every named member, so only a value outside the enum returns false here.
            bool enabled = true;
            integrationSettings.TryGetValue(integration, out enabled);
            return enabled;
        }

        public static void SetEnabled(IntegrationType integration, bool enabled)
        {
            // Saves immediately; every call rewrites all the flags, not just the one that changed.
            integrationSettings[integration] = enabled;
            SaveSettings();
        }

        private static void SaveSettings()
        {
			var settings = ExportSettings();
			WriteSettings(settings);
        }

		private static Hashtable ExportSettings() {
			var settings = new Hashtable();

            foreach (KeyValuePair<IntegrationType, bool> kvPair in integrationSettings)
            {
                settings.Add(Enum.GetName(typeof(IntegrationType), kvPair.Key), kvPair.Value);
            }

			return settings;
		}

		private static void WriteSettings(Hashtable settings) {
			string jsonSettings = XUPorterJSON.MiniJsonExtensions.toJson(settings);
			var adminKey = "settings";
			Prefs.Set(AdminMenuCategory<AdminIntegrationsMenu>.GetPropKey(adminKey), jsonSettings, true, true);
		}
    }
}
