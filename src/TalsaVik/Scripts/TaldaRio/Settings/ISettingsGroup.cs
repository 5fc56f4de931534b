/*
 * Contract for one settings group bound to a definition, persisted through prefs and round-tripped
 * through Hashtable serialization.
 */
using System.Collections;

namespace TaldaRio.Settings
{
	public interface ISettingsGroup
	{
		string Name { get; }
		SettingAttribute Info { get; }
		ISettingsDefinition Definition { get; }
		
		void LoadFromPrefs ();
		void SaveToPrefs ();
		
		ISettingsGroup Initialize (ISettingsDefinition definition);

		Hashtable Serialize();
		void Deserailize(Hashtable hash);

        void SetToDefault();
	}
}
