using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaldaRio
{
    public static class LocaleCodes
    {
        public readonly static string[] Locales = new string[] { "es", "de", "en", "fr", "nl", "pl", "pt", "it" };
        public readonly static string[] LocalesChat = new string[] { "es", "en", "fr", "pt", "it" };
        public readonly static string[] LocalesImages = new string[] { "es", "en", "pt" };

        public readonly static Dictionary<string, string> LocaleCulturesFallbacks = new Dictionary<string, string>
        {
            { "en_GB", null },
            { "en_US", "en_GB" },
            { "en_AU", "en_GB" },
            { "en_CA", "en_GB" },
            { "es_ES", "en_GB" },
            { "es_MX", "es_ES" },
            { "es_VE", "es_MX" },
            { "es_AR", "es_MX" },
            { "es_CO", "es_MX" },
            { "es_PE", "es_MX" },
            { "es_CL", "es_MX" },
            { "es_EC", "es_MX" },
            { "es_UY", "es_MX" },
            { "es_PY", "es_MX" },
            { "de_DE", "en_GB" },
            { "fr_FR", "en_GB" },
            { "nl_NL", "en_GB" },
            { "nl_BE", "nl_NL" },
            { "pl_PL", "en_GB" },
            { "pt_BR", "en_GB" },
            { "pt_PT", "pt_BR" },
            { "it_IT", "en_GB" }
        };

        public readonly static string[] LocaleCultures = new string[] 
        {
            "en_GB",
            "en_US",
            "en_AU",
            "en_CA",
            "es_ES",
            "es_MX",
            "es_VE",
            "es_AR",
            "es_CO",
            "es_PE",
            "es_CL",
            "es_GT",
            "es_EC",
            "es_UY",
            "es_PY",
            "de_DE",
            "fr_FR",
            "nl_NL",
            "nl_BE",
            "pl_PL",
            "pt_BR",
            "pt_PT",
            "it_IT"
        };

        public readonly static Dictionary<SystemLanguage, string> LocaleCodeByLanguageName = new Dictionary<SystemLanguage, string> {
            {SystemLanguage.German, "de"},
            {SystemLanguage.English, "en"},
            {SystemLanguage.Catalan, "es"},
            {SystemLanguage.Basque, "es"},
            {SystemLanguage.Spanish, "es"},
            {SystemLanguage.French, "fr"},
            {SystemLanguage.Dutch, "nl"},
            {SystemLanguage.Polish, "pl"},
            {SystemLanguage.Portuguese, "pt" },
            {SystemLanguage.Italian, "it" },
            {SystemLanguage.Unknown, "en" }
        };

        private readonly static Dictionary<string, string> LanguageCultureNameByLanguageCode = new Dictionary<string, string> {
            {"es", "es_ES"},
            {"de", "de_DE"},
            {"en", "en_GB"},
            {"fr", "fr_FR"},
            {"nl", "nl_NL"},
            {"pl", "pl_PL"},
            {"pt", "pt_BR"},
            {"it", "it_IT"}
        };

        /// <summary>
        /// Validates the locale code.
        /// </summary>
        /// <returns>The locale code.</returns>
        /// <param name="localeCode">Locale code.</param>
        public static string ValidateLocaleCode(string localeCode)
        {
            return BaseSettings<ProjectSettings>.GetInstance().GameSettings.LocalizationSettings.ValidateLocaleCode(localeCode);
        }

        /// <summary>
        /// Validates the culture.
        /// </summary>
        /// <returns>The culture.</returns>
        /// <param name="culture">Culture.</param>
        public static string ValidateCulture(string culture)
        {
            return BaseSettings<ProjectSettings>.GetInstance().GameSettings.LocalizationSettings.ValidateCulture(culture);
        }

        /// <summary>
        /// Validates the locale image.
        /// </summary>
        /// <returns>The locale image.</returns>
        /// <param name="localeCode">Locale code.</param>
        public static string ValidateLocaleImage(string localeCode)
        {
            return LocalesImages.Contains(localeCode) ? localeCode : GetFallbackLocaleCode();
        }

        public static string GetFallbackLocaleCode()
        {
            return BaseSettings<ProjectSettings>.GetInstance().GameSettings.LocalizationSettings.FallbackLocaleCode;
        }

        public static string GetFallbackLangCultureName()
        {
            return BaseSettings<ProjectSettings>.GetInstance().GameSettings.LocalizationSettings.FallbackLangCultureName;
        }

        /// <summary>
        /// Get the locale code of a language code, validating against the available ones.
        /// </summary>
        /// <returns>The code.</returns>
        /// <param name="language">Language.</param>
        public static string LocaleCode(SystemLanguage language)
        {
            return ValidateLocaleCode(!LocaleCodeByLanguageName.ContainsKey(language) ? GetFallbackLocaleCode() : LocaleCodeByLanguageName[language]);
        }

        /// <summary>
        /// Locale code for chat, ensuring that it always has a valid value afterwards, no matter the input (or lack thereof).
        /// </summary>
        /// <param name="localeCode"></param>
        /// <returns></returns>
        public static string LocaleCodeChat(string localeCode)
        {
            var validatedLocaleCode = ValidateLocaleCode(localeCode);
            return Array.IndexOf(LocalesChat, validatedLocaleCode) == -1 ? GetFallbackLocaleCode() : validatedLocaleCode;
        }

        /// <summary>
        /// Get the locale code of a culture name, validating against the available ones.
        /// </summary>
        /// <returns>The code.</returns>
        /// <param name="cultureName">Culture name.</param>
        public static string LocaleCode(string cultureName)
        {
            string validatedCultureName = ValidateCulture(cultureName);
            string onlyLanguageCode = validatedCultureName.Split(new char[] {'_'})[0];
            return Array.IndexOf(Locales, onlyLanguageCode) == -1 ? GetFallbackLocaleCode() : onlyLanguageCode;
        }

        /// <summary>
        /// Gets the culture name of a language code.
        /// </summary>
        /// <returns>The culture name.</returns>
        /// <param name="language">Language.</param>
        public static string LanguageCultureName(SystemLanguage language)
        {
            string languageCode = LocaleCode(language);
            return !LanguageCultureNameByLanguageCode.ContainsKey(languageCode) ? LanguageCultureName(LocaleCode(language)) : LanguageCultureNameByLanguageCode[languageCode];
        }

        public static string LanguageCultureName(string localeCode)
        {
            string validatedLocaleCode = ValidateLocaleCode(localeCode);
            return !LanguageCultureNameByLanguageCode.ContainsKey(validatedLocaleCode) ? GetFallbackLangCultureName() : LanguageCultureNameByLanguageCode[validatedLocaleCode];
        }

        /// <summary>
        /// Devlices the locale name to culture name.
        /// </summary>
        /// <returns>The name.</returns>
        /// <param name="language">Language.</param>
        public static string DevliceLocaleName(SystemLanguage language)
        {
            return LanguageCultureName(language);
        }

        /// <summary>
        /// Validate the culture name.
        /// </summary>
        /// <returns>The culture name.</returns>
        /// <param name="cultureName">Culture name.</param>
        public static string ValidateCultureName(string cultureName)
        {
            string validatedCulture = ValidateCulture(cultureName);
            return Array.IndexOf(LocaleCultures, validatedCulture) == -1 ? LanguageCultureName(LocaleCode(cultureName)) : validatedCulture;
        }

        /// <summary>
        /// Language culture info.
        /// </summary>
        /// <returns>The culture info.</returns>
        /// <param name="language">Language.</param>
        public static System.Globalization.CultureInfo LanguageCultureInfo(SystemLanguage language)
        {
            return LanguageCultureInfo(LanguageCultureName(language));
        }

        /// <summary>
        /// Language culture info.
        /// </summary>
        /// <returns>The culture info.</returns>
        /// <param name="languageCultureName">Language culture name (example: en_GB)</param>
        public static System.Globalization.CultureInfo LanguageCultureInfo(string languageCultureName)
        {
            return new System.Globalization.CultureInfo(languageCultureName.Replace("_", "-"));
        }
    }
}
