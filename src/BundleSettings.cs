/*
 * Settings asset holding URL options and a list of bundle names with versions, which
 * FindBundleMeta searches by name.
 */
using System;
using System.Collections.Generic;

// Asset bundle settings asset (Resources/Settings/BundleSettings): URL layout and the versions of pre-installed bundles.
public class BundleSettings : TaldaRio.BaseSettings<BundleSettings>
{
	[Serializable]
	public class SettingsEntry
	{
		public bool UseVersionURL;
		public bool UseStaticCDN;
	}

	[Serializable]
	public class BundleMeta
	{
		public string BundleName;
		public int BundleVersion;
	}

	public SettingsEntry Settings = new SettingsEntry();
	public List<BundleMeta> BundleMetaData = new List<BundleMeta>();

	public int FindBundleMeta(string bundleName)
	{
		// Returns the list index, not the entry, or -1 when no name matches. Names match ignoring
		// case, so "Menu" finds an entry named "menu".
		return BundleMetaData.FindIndex(m => string.Equals(m.BundleName, bundleName, StringComparison.OrdinalIgnoreCase));
	}
}
