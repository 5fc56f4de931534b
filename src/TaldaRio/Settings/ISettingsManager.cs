using System;

namespace TaldaRio.Settings
{
	public interface ISettingsManager
	{
		TSettings GetSettings<TSettings>() where TSettings : ISettingsGroup;
        

        void SetToDefaults(bool wipe);

        // needed a call back since we are deleing the screen (probably) upon logoff
        void SyncSettings(SyncSettingsState syncState, Action<bool> onFinished = null);
        
    }
}
