/*
 * Category page with a toggle for each configured log category. Each toggle stores its state in
 * prefs and immediately enables or suppresses the category in PSLog. IsEnabledPref reads the
 * stored value back and falls back to the category's configured default.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.UI;

namespace TaldaRio
{
    public class AdminLogMenu: AdminMenuCategory<AdminLogMenu>
    {
        public const string MENU_TITLE = "Log Settings";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminLogMenu";

        private const string LOG_CAT_PROP = "logcategories.{0}";

        public GameObject LogCatPrefab;

        private UnityEngine.UI.ScrollRect scrollPanel;

        public AdminLogMenu() : base()
        {
        }

        public static AdminMenu.Category CreateCategory()
        {
            var category = new AdminMenu.Category();
            category.AdminOnly = false;
            category.Title = MENU_TITLE;
            category.PrefabResource = MENU_PREFAB;

            return category;
        }

        /// <summary>
        /// E.g. category "Net" gives "game.admin.TaldaRio.AdminLogMenu.logcategories.Net".
        /// </summary>
        static string GetCategoryPropKey(string logcat)
        {
            return GetPropKey(string.Format(LOG_CAT_PROP, logcat));
        }

        /// <summary>
        /// A stored 1 means enabled and any other stored int means disabled; with no stored key,
        /// the setting's Enabled flag decides.
        /// </summary>
        public static bool IsEnabledPref(LogCatItem category)
        {
            string propKey = GetCategoryPropKey(category.Category);

            if (Prefs.HasKey(propKey))
                return Prefs.Get<int>(propKey, category.Enabled ? 1 : 0) == 1;
            else
                return category.Enabled;
        }

        public override void OnOpen()
        {
            base.OnOpen();

            scrollPanel = GetComponent<UnityEngine.UI.ScrollRect>() as UnityEngine.UI.ScrollRect;

            var settings = ProjectSettings.GetInstance().GameSettings.LogSettings;

            for (int i = 0; i < settings.LogCategories.Count; i++)
            {
                var logCatGameObject = Instantiate(LogCatPrefab);
                logCatGameObject.transform.SetParent(scrollPanel.content, false);
                
                // Fresh variable per iteration, so each toggle's listener acts on its own
                // category.
                var logCat = settings.LogCategories[i];
                var toggle = GetChild<UnityEngine.UI.Toggle>(logCatGameObject, "LogCategoryToggle");
                toggle.onValueChanged.AddListener((bool b) => { EnableLogCat(logCat, b); });
                // Shows PSLog's live state rather than the pref. Because the listener is attached
                // first, a difference from the prefab's default also writes that state to prefs.
                toggle.isOn = PSLog.IsEnabled(logCat.Category);

                var textLabel = GetChild<UnityEngine.UI.Text>(toggle.gameObject, "LogCategoryText");
                // Rich text: the friendly name in bold, the raw category name in italics.
                textLabel.text = string.Format("<b>{0}</b> <i>({1})</i>", logCat.FriendlyName, logCat.Category);
            }
        }

        void EnableLogCat(LogCatItem logCat, bool enable)
        {
            // Stored as 1 or 0 to match IsEnabledPref.
            Prefs.Set(GetCategoryPropKey(logCat.Category), enable ? 1 : 0);

            if (enable)
                PSLog.EnableLogCat(logCat.Category);
            else
                PSLog.SuppressLogCat(logCat.Category);
        }
    }
}
