/*
 * Tracks the active visual theme and its background-music path, and re-skins the current scene by
 * pointing its RemoteSprite components at theme-specific image paths. Initialize reads the
 * starting theme from the "game.theme" global setting and calls UpdateTheme. After that,
 * UpdateTheme (when the name changes) and every completed scene travel call RefreshTheme, which
 * dispatches on the scene type. Login and lobby scenes get a background and a logo, game scenes
 * get only a background, and entry scenes are left alone. The static checks let other code ask
 * whether a theme should take over right now, which can only be true outside game scenes.
 */
namespace TaldaRio
{
    using TaldaRio.Events;

    using System;

    using UnityEngine;

    using TaldaRio.Extensions;

    public class ThemeManager : SingletonDefault<ThemeManager>
    {
        /// <summary>
        /// The placeholders are filled in order with the project's game name, the current theme and
        /// the scene name; the logo path adds a locale code as a fourth segment.
        /// </summary>
        private const string REMOTE_BG_URL = "graphicsResources/mobile/{0}/themes/{1}/{2}/bg";
        private const string REMOTE_LOGO_URL = "graphicsResources/mobile/{0}/themes/{1}/{2}/logo/{3}";

        public const string DEFAULT_THEME = "default";

        public enum PredefinedThemes { defaultTheme, christmas, halloween, sanvalentin }
        /// <summary>
        /// Only defaultTheme maps to a different string ("default"); every other member uses its
        /// enum name unchanged, e.g. christmas gives "christmas".
        /// </summary>
        public static string GetThemeName(PredefinedThemes theme) { return theme == PredefinedThemes.defaultTheme ? DEFAULT_THEME : theme.ToString(); }

        public string CurrentTheme { get; private set; }
        public string CurrentBackgroundMusic { get; private set; }

        public bool IsDefaultTheme { get { return CurrentTheme.EqualsIgnoreCase(DEFAULT_THEME); } }

        public void UpdateTheme(string theme)
        {
            // The previous theme is compared with the incoming name before the admin override is
            // applied, and the comparison ignores case, so "Christmas" after "christmas" does not
            // count as a change.
            bool changed = !CurrentTheme.EqualsIgnoreCase(theme);
            CurrentTheme = AdminGameMenu.GetThemeOverride(theme);
            // Unless the global string "game.thememusic" supplies a path, the music path is built
            // from the theme, e.g. theme "halloween" gives "Common/Audio/background-halloween".
            CurrentBackgroundMusic = GameController.GetGlobalString(
                    "game.thememusic",
                    "Common/Audio/background-" + CurrentTheme
                );

            if (changed)
            {
                RefreshTheme();
            }
        }

        /// <summary>
        /// Returns true only when a GameController instance exists, a theme name is set, and a
        /// current scene exists and is not a game scene; it returns false in every other case.
        /// </summary>
        public static bool ShouldThemeOverride()
        {
            if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance)
            {
                var themer = ThemeManager.Instance;
                var currentScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;

                return !String.IsNullOrEmpty(themer.CurrentTheme) && currentScene != null && !currentScene.IsGame;
            }

            return false;
        }

        /// <summary>
        /// On top of ShouldThemeOverride, this also requires the theme's music path to pass
        /// Redirector.Exists.
        /// </summary>
        public static bool ShouldThemeOverrideBackgroundMusic()
        {
            var themer = ThemeManager.Instance;

            return ThemeManager.ShouldThemeOverride() && Redirector.Exists(themer.CurrentBackgroundMusic);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Re-skinning on travel completion is how newly loaded scenes pick up the theme.
            GlobalEventManager.AddListener<AppLifeCycleTravelCompletedEvent>(OnTravelToSceneCompleted);

            CurrentTheme = GameController.GetGlobalString("game.theme", DEFAULT_THEME);
            // CurrentTheme was just set to the same value passed here, so changed is false and no
            // refresh runs now. This call only applies the admin override and fills
            // CurrentBackgroundMusic, and scenes are first skinned by the travel-completed
            // listener.
            UpdateTheme(CurrentTheme);
        }

        private void OnTravelToSceneCompleted(AppLifeCycleTravelCompletedEvent e)
        {
            RefreshTheme();
        }

        private void RefreshTheme()
        {
            var scene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
            // With no current scene there is nothing to re-skin.
            if (scene == null)
            {
                return;
            }

            var type = scene.GetSceneType();
            switch (type)
            {
                case Scene.SceneType.Entry:
                    break;
                case Scene.SceneType.Login:
                    UpdateLoginTheme(scene);
                    break;
                case Scene.SceneType.Lobby:
                    UpdateLobbyTheme(scene);
                    break;
                case Scene.SceneType.Game:
                    UpdateGameTheme(scene);
                    break;
                default:
                // Any scene type without a case here triggers this assertion instead of being
                // themed.
                DebugUtils.Assert("Missing theme handling for scene {0}", type);
                    break;
            }
        }

        private void UpdateLoginTheme(Scene scene)
        {
            // Login scenes name their background and logo children "GameBg" and "GameLogo", while
            // lobby and game scenes use "Background" and "SpriteLogo".
            ApplyRemoteBackgroundTo(scene.GetChildGameObject("GameBg"), scene.GetSceneName());
            ApplyRemoteLogoTo(scene.GetChildGameObject("GameLogo"), scene.GetSceneName());
        }

        private void UpdateLobbyTheme(Scene scene)
        {
            ApplyRemoteBackgroundTo(scene.GetChildGameObject("Background"), scene.GetSceneName());
            ApplyRemoteLogoTo(scene.GetChildGameObject("SpriteLogo"), scene.GetSceneName());
        }

        private void UpdateGameTheme(Scene scene)
        {
            ApplyRemoteBackgroundTo(scene.GetChildGameObject("Background"), scene.GetSceneName());
        }

        private void ApplyRemoteBackgroundTo(GameObject go, string sceneName)
        {
            // A scene without this child gives null here, and GetComponent is not called on it.
            var remoteImg = (go == null) ? null : go.GetComponent<RemoteSprite>();
            remoteImg.Map(r =>
            {
                r.CacheType = DownloadController.CacheType.Version;
                // For example, game name G, theme "christmas" and a scene named Lobby give
                // "graphicsResources/mobile/G/themes/christmas/Lobby/bg".
                r.SetSprite(string.Format(REMOTE_BG_URL,
                            BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName,
                            CurrentTheme,
                            sceneName
                        ), null);
            });
        }

        private void ApplyRemoteLogoTo(GameObject go, string sceneName)
        {
            var remoteImg = (go == null) ? null : go.GetComponent<RemoteSprite>();
            remoteImg.Map(r =>
            {
                r.CacheType = DownloadController.CacheType.Version;
                r.SetSprite(string.Format(REMOTE_LOGO_URL,
                            BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName,
                            CurrentTheme,
                            sceneName,
                            LocaleCodes.ValidateLocaleImage(Locales.Instance.LocaleCode)
                        ), null);
            });
        }
    }
}
