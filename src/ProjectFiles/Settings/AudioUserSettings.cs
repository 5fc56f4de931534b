/*
 * Holds the audio settings group, with music and sound-effect toggles exposed as static properties
 * over one shared instance. Reads fall back to true while no instance exists. Writes pass the
 * field's name, the field and the new value to the inherited SetProperty.
 */
using TaldaRio.Helpers;
using TaldaRio.Events;

namespace TaldaRio.Settings
{
    [Name("audio")]
    [Setting(true)]
    public class AudioUserSettings : SettingsGroup<AudioUserSettings, AudioUserSettingsChangedEvent>
    {
        #region Private Fields
        [HashableField("music", true, "IsMusicEnabled")]
        private bool _isMusicEnabled;

        [HashableField("fx", true, "IsSfxEnabled")]
        private bool _isSfxEnabled;
        #endregion
        #region Public Properties
        public static bool IsMusicEnabled
        {
            get
            {
                // With no instance loaded yet, music counts as enabled, so callers get true by
                // default.
                return ((instance == null) || instance._isMusicEnabled);
            }
            set
            {
                // Unlike the getter, the setter has no null check, so an instance must exist
                // before a value is assigned.
                instance.SetProperty(instance.GetPropertyName<AudioUserSettings, bool>(s => s._isMusicEnabled), ref instance._isMusicEnabled, value);
            }
        }

        public static bool IsSfxEnabled
        {
            get
            {
                return ((instance == null) || instance._isSfxEnabled);
            }
            set
            {
                instance.SetProperty(instance.GetPropertyName<AudioUserSettings, bool>(s => s._isSfxEnabled), ref instance._isSfxEnabled, value);
            }
        }
        #endregion
    }
}
