/*
 * Ties saving of user settings to the login session. On login it runs a complete sync and starts
 * listening for travel and pause lifecycle events. On logout it resets to defaults and stops
 * listening. A save at travel start that reports failure is retried once when travel completes,
 * tracked by a pending flag. A pause event whose state is false saves dirty settings.
 * DefaultUserSettingsManager is the concrete form bound to the base definition type.
 */
using TaldaRio.Events;

namespace TaldaRio.Settings
{
    public class UserSettingsManager<TManager, TDefinition> : SettingsManager<TManager, TDefinition> where TManager : UserSettingsManager<TManager, TDefinition>
                                                                                              where TDefinition : UserSettingsDefinition
    {
        #region Private Fields
        /// <summary>
        /// Set when the save at travel start returns false; cleared and retried once on travel
        /// completion.
        /// </summary>
        private bool pendingSave = false;
        #endregion
        #region Protected Methods
        protected override void Initialize()
        {
            base.Initialize();

            // The login and logout listeners stay for the manager's lifetime; the lifecycle
            // listeners are attached only between login and logout.
            GlobalEventManager.AddListener<AppLoginEvent>(OnLogin);
            GlobalEventManager.AddListener<AppLogoutEvent>(OnLogout);
        }

        protected virtual void OnLogin(AppLoginEvent e)
        {
            // Login goes through the manager's own SyncSettings with a complete sync, while the
            // lifecycle handlers call the definition directly and only save.
            SyncSettings(SyncSettingsState.CompleteSync, null);

            GlobalEventManager.AddListener<AppLifeCycleTravelStartedEvent>(OnTravelStarted);
            GlobalEventManager.AddListener<AppLifeCycleTravelCompletedEvent>(OnTravelCompleted);
            GlobalEventManager.AddListener<AppLifeCyclePauseEvent>(OnAppPause);
        }

        protected virtual void OnLogout(AppLogoutEvent e)
        {
            // Settings are reset before the lifecycle listeners are removed.
            SetToDefaults(true);
            
            GlobalEventManager.RemoveListener<AppLifeCycleTravelStartedEvent>(OnTravelStarted);
            GlobalEventManager.RemoveListener<AppLifeCycleTravelCompletedEvent>(OnTravelCompleted);
            GlobalEventManager.RemoveListener<AppLifeCyclePauseEvent>(OnAppPause);
        }

        protected void OnTravelStarted(AppLifeCycleTravelStartedEvent e)
        {
            if (!settingsDefinition.SyncSettings(SyncSettingsState.SaveOnly, null))
            {
                pendingSave = true;
            }
        }

        protected void OnTravelCompleted(AppLifeCycleTravelCompletedEvent e)
        {
            if (pendingSave)
            {
                pendingSave = false;
                // The retry's result is ignored, so a second failure does not queue another
                // attempt.
                settingsDefinition.SyncSettings(SyncSettingsState.SaveOnly, null);
            }
        }

        protected virtual void OnAppPause(AppLifeCyclePauseEvent e)
        {
            // Saves only when there are unsaved changes and PauseState is false; a true pause
            // state never saves here.
            if (settingsDefinition.IsDirty && !e.PauseState)
            {
                settingsDefinition.SyncSettings(SyncSettingsState.SaveOnly, null);
            }
        }
        #endregion
    }

    public class DefaultUserSettingsManager : UserSettingsManager<DefaultUserSettingsManager, UserSettingsDefinition>
    { }
}
