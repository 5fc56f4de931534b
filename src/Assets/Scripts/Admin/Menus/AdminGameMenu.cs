/*
 * Category page for overriding the game environment, host and theme through stored preferences.
 * Saving environment settings writes them to prefs, then forces a logout and quits the
 * application; theme changes apply live when playing. The static Validate and theme-override
 * methods read those prefs back, returning the caller's value when no override is stored. Dropdown
 * listeners only refresh the text fields; nothing is stored until a save button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;

namespace TaldaRio
{
    public class AdminGameMenu: AdminMenuCategory<AdminGameMenu>
    {
        public const string MENU_TITLE = "Game Settings";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminGameMenu";

        /// <summary>
        /// Key suffixes appended by GetPropKey under this class's root.
        /// </summary>
        const string ENV_PROP = "environment";
        const string HOST_URL_PROP = "hosturl";

        public Dropdown environmentDropdown;
        public InputField environmentHost;
        public UnityEngine.UI.Button environmentSaveButton;
        public UnityEngine.UI.Button environmentResetButton;

        const string THEME_PROP = "theme.override";
        public Dropdown themeDropdown;
        public InputField themeCustom;
        public UnityEngine.UI.Button themeSaveButton;
        public UnityEngine.UI.Button themeResetButton;

        public AdminGameMenu() : base()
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
        /// Returns the stored environment index, or currentEnv when none is stored.
        /// </summary>
        public static GameController.EnvironmentType ValidateEnvironment(GameController.EnvironmentType currentEnv)
        {
            return (GameController.EnvironmentType)Prefs.Get<int>(GetPropKey(ENV_PROP), (int)currentEnv);
        }

        /// <summary>
        /// An empty stored host also falls back, e.g. a saved blank field yields currentHost.
        /// </summary>
        public static string ValidateHost(string currentHost)
        {
            string url = Prefs.Get<string>(GetPropKey(HOST_URL_PROP), currentHost);
            return !string.IsNullOrEmpty(url) ? url : currentHost;
        }

        public override void OnOpen()
        {
            base.OnOpen();

            environmentDropdown.AddOptions(typeof(GameController.EnvironmentType).EnumNames().ToList());
            // Initial values are set before the listeners are attached, so filling the form does
            // not trigger OnEnvChanged or OnThemeChanged.
            environmentDropdown.value = (int)ProjectSettings.GetEnvironment();
            environmentDropdown.onValueChanged.AddListener(OnEnvChanged);

            environmentHost.text = ProjectSettings.GetGameHost();
            environmentSaveButton.onClick.AddListener(SaveEnvironment);
            environmentResetButton.onClick.AddListener(ResetEnvironment);

            themeDropdown.AddOptions(typeof(ThemeManager.PredefinedThemes).EnumNames().ToList());
            // Any exception while mapping the current theme name to a predefined theme leaves the
            // first option selected.
            try { themeDropdown.value = ((int)ThemeManager.Instance.CurrentTheme.ToEnum<ThemeManager.PredefinedThemes>()); } catch (System.Exception) { themeDropdown.value = 0;  }
            themeDropdown.onValueChanged.AddListener(OnThemeChanged);

            themeCustom.text = ThemeManager.Instance.CurrentTheme;
            themeSaveButton.onClick.AddListener(SaveTheme);
            themeResetButton.onClick.AddListener(ResetTheme);
        }

        void OnEnvChanged(int value)
        {
            // Replaces whatever host was typed with the default host of the newly chosen
            // environment.
            environmentHost.text = ProjectSettings.GetGameHost((GameController.EnvironmentType)environmentDropdown.value);
        }

        void SaveEnvironment()
        {
            // The dropdown index is stored as the environment's int value, matching the cast in
            // ValidateEnvironment.
            Prefs.Set(GetPropKey(ENV_PROP), environmentDropdown.value);
            Prefs.Set(GetPropKey(HOST_URL_PROP), environmentHost.text);

            ReloadGame();
        }

        void ResetEnvironment()
        {
            Prefs.DeleteKey(GetPropKey(ENV_PROP));
            Prefs.DeleteKey(GetPropKey(HOST_URL_PROP));

            ReloadGame();
        }

        void ReloadGame()
        {
            // The quit callback ignores the success flag, so the app quits after either outcome of
            // the logout.
            GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.Logout, (bool success) =>
            {
                Application.Quit();
            });
        }

        void OnThemeChanged(int value)
        {
            themeCustom.text = ThemeManager.GetThemeName((ThemeManager.PredefinedThemes)themeDropdown.value);
        }

        void SaveTheme()
        {
            SetThemeOverride(themeCustom.text);
        }

        void ResetTheme()
        {
            ClearThemeOverride();
            // The listener is attached by now, so a changed dropdown value here also runs
            // OnThemeChanged and rewrites the custom text field.
            try { themeDropdown.value = ((int)ThemeManager.Instance.CurrentTheme.ToEnum<ThemeManager.PredefinedThemes>()); }
            catch (System.Exception) { themeDropdown.value = 0; }
        }

        void BackToEntry()
        {
            GameController.GetCurrentScene().TravelToScene("EntryScene");
        }

        public static string GetThemeOverride(string currentTheme)
        {
            return Prefs.Get<string>(GetPropKey(THEME_PROP), currentTheme);
        }

        /// <summary>
        /// The pref is always written; the live theme and background music are refreshed only in
        /// play mode, so this can run without the runtime managers.
        /// </summary>
        public static void SetThemeOverride(string theme)
        {
            Prefs.Set(GetPropKey(THEME_PROP), theme);

            if (Application.isPlaying)
            {
                ThemeManager.Instance.UpdateTheme(theme);
                GameController.GetCurrentScene().RefreshBackgroundMusic();
            }
        }

        public static void ClearThemeOverride()
        {
            Prefs.DeleteKey(GetPropKey(THEME_PROP));

            if (Application.isPlaying)
            {
                // After clearing, the live theme goes to "default" rather than to any other
                // previous theme.
                ThemeManager.Instance.UpdateTheme("default");
                GameController.GetCurrentScene().RefreshBackgroundMusic();
            }
        }
    }
}
