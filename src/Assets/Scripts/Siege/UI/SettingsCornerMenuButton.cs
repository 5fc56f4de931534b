using System;
using TaldaRio;
using TaldaRio.UI;
using TaldaRio.UI.Behaviours;

using UnityEngine;
using Random = UnityEngine.Random;
using UITypes = TaldaRio.UI.UITypes;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// Special corner menu checkbox that will change the settings of the game based on a key stored in playerpref when you press it.
    /// By default its enabled and will write ones or zeroes to playerprefs under a key made of SETTINGS_PROP followed by SettingsKey.
    /// </summary>
    public class SettingsCornerMenuButton : CornerMenuCheckbox
    {
        public const string SETTINGS_PROP = "game.conf.settings.{0}";
        /// <summary>
        /// The settigns key to prefix
        /// </summary>
        public string SettingsKey;

        /// <summary>
        /// Callback for when the value has been changed
        /// </summary>
        public OnValueChangedDelegate OnValueChanged;
        public delegate void OnValueChangedDelegate(SettingsCornerMenuButton button, bool value);

        /// <summary>
        /// Get us the full key for the asociated settings value...
        /// </summary>
        /// <returns></returns>
        private string GetSettingsKey()
        {
            return string.Format("{0}{1}", SETTINGS_PROP, SettingsKey);
        }

        /// <summary>
        /// Modifies the value
        /// </summary>
        public bool SettingsValue
        {
            get
            {
                return PlayerPrefs.GetInt(GetSettingsKey(), 1) == 1;
            }
            set
            {
                PlayerPrefs.SetInt(GetSettingsKey(), value == true ? 1 : 0);
                if (OnValueChanged != null)
                {
                    OnValueChanged(this,value);
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetChecked(SettingsValue, true);
        }

        protected override void NotifyTouched()
        {
            base.NotifyTouched();
            SettingsValue = IsChecked();
        }
    }
}
