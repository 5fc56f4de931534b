/*
 * Contract for a named settings section. It loads and saves device settings, tracks a dirty flag,
 * serializes to a Hashtable and syncs according to a SyncSettingsState.
 */
using System;
using System.Collections;

namespace TaldaRio.Settings
{
	public interface ISettingsDefinition
	{
		void Initialize ();
        
		string SectionName { get; }
		bool IsDirty { get; set; }
        
		void NotifySettingsSaved (ISettingsGroup settings);
        
		TSettings GetSettings<TSettings> () where TSettings : ISettingsGroup;
        
        void LoadDeviceSettings();
        void SaveDeviceSettings();

        // return to client to post to the cloud
        bool SyncSettings(SyncSettingsState syncState, Action<bool> onFinished = null);

		/// <summary>
		/// When called without arguments, remote is true.
		/// </summary>
		Hashtable Serialize(bool remote = true);

        SyncSettingsState SyncState { get; }

        void SetToDefault(bool wipe = false);
	}
}
