/*
 * GetInstance loads the asset on first use and keeps it for each settings type. A missing asset is
 * logged, and the load is tried again on the next call because the cached value stays null.
 */
using UnityEngine;

namespace TaldaRio
{
	// A settings asset: loaded once from Resources/Settings/<TypeName> and kept.
	public class BaseSettings<T> : ScriptableObject where T : BaseSettings<T>
	{
		public const string SETTINGS_FOLDER = "Settings";

		private static T instance;

		public static T GetInstance()
		{
			if (instance == null)
			{
				string path = SETTINGS_FOLDER + "/" + typeof(T).Name;
				instance = Resources.Load<T>(path);
				if (instance == null)
				{
					Debug.LogError(string.Format(":Settings: Missing settings asset Resources/{0}", path));
				}
			}
			return instance;
		}
	}
}
