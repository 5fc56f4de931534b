/*
 * Holds the configuration as nested serializable entry classes, plus static accessors that read
 * the instance from GetInstance and derive values from it. Environment and host lookups pass
 * through AdminGameMenu, which may replace the asset's values; platform lookups map
 * Application.platform to an entry of Platforms. Locale file URLs are built from the current host,
 * so they follow the environment choice. List lookups take the first matching entry and, for
 * platforms and scenes, build a default entry when none matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	// The game's settings asset (Resources/Settings/ProjectSettings): names, scenes, hosts, platforms, locale files.
	public class ProjectSettings : BaseSettings<ProjectSettings>
	{
		public enum SpinnerType { None, Default }

		public enum SupportedPlatforms { Android, Ios, Unsupported }

		/// <summary>
		/// GetDeviceType returns only Phone or Tablet, never Unknown.
		/// </summary>
		public enum DeviceType { Unknown, Phone, Tablet }

		#region Entries

		/// <summary>
		/// Nested entries are created inline so a new instance has no null sub-entry; the numeric
		/// initializers are defaults for assets that don't set them.
		/// </summary>
		[Serializable]
		public class GameSettingsEntry
		{
			public string GameName;
			public string ParentName;
			public int GameId;
			public int GameVersion;
			public int MaxRounds;
			public int MaxPointsRounds;
			public int MinCoinsGame;
			public bool HasLobbyChat;
			public int MaxActiveDownloads = 4;
			public int PurgeRate = 60;
			public int MemCacheSize = 64;
			public int PropertiesVersionCode;
			public PushNotificationsEntry PushNotifications = new PushNotificationsEntry();
			public CloneSettingsEntry CloneSettings = new CloneSettingsEntry();
			public AdminMenuSettingsEntry AdminMenuSettings = new AdminMenuSettingsEntry();
			public LogSettingsEntry LogSettings = new LogSettingsEntry();
			public ResourceSettingsEntry ResourceSettings = new ResourceSettingsEntry();
			public AnalyticsSettingsEntry AnalyticsSettings = new AnalyticsSettingsEntry();
			public LocalizationSettingsEntry LocalizationSettings = new LocalizationSettingsEntry();
		}

		[Serializable]
		public class PushNotificationsEntry
		{
			public string GoogleConsoleProjectId;
		}

		[Serializable]
		public class CloneSettingsEntry
		{
			public string AffiliateId;
		}

		[Serializable]
		public class AdminMenuSettingsEntry
		{
			public List<AdminMenu.Category> Categories = new List<AdminMenu.Category>();
			public bool OpenOnStartup;
			// The address NetUtils.GetPrivateIp probes to find this machine's address (the admin server listens there).
			public string PrivateIpProbeHost;
		}

		[Serializable]
		public class LogSettingsEntry
		{
			public List<LogCatItem> LogCategories = new List<LogCatItem>();
		}

		[Serializable]
		public class ResourceSettingsEntry
		{
			public List<string> AvailableResources = new List<string>();
		}

		[Serializable]
		public class AnalyticsSettingsEntry
		{
			public bool EnableCrashReporting;
			public bool EnableAnalytics;
		}

		[Serializable]
		public class LocalizationSettingsEntry
		{
			public List<LocaleFileSettingsEntry> LocaleFileSettings = new List<LocaleFileSettingsEntry>();
			/// <summary>
			/// ValidateLocaleCode returns FallbackLocaleCode for empty or unknown codes;
			/// ValidateCulture returns FallbackLangCultureName only for empty input.
			/// </summary>
			public string FallbackLocaleCode = "en";
			public string FallbackLangCultureName = "en_GB";

			// A language code ("es", "pt-BR", "EN") reduced to one of the game's locale codes, else the fallback.
			public string ValidateLocaleCode(string localeCode)
			{
				if (string.IsNullOrEmpty(localeCode))
				{
					return FallbackLocaleCode;
				}
				// Only the language part is kept, e.g. "pt-BR" gives "pt" and "EN" gives "en", and
				// it is returned only if LocaleCodes.Locales lists it.
				string code = localeCode.Split('_', '-')[0].Trim().ToLowerInvariant();
				return Array.IndexOf(LocaleCodes.Locales, code) != -1 ? code : FallbackLocaleCode;
			}

			// A culture name ("es-mx", "en_GB", "pt") written as "xx_YY" (or "xx" when it has no region).
			public string ValidateCulture(string culture)
			{
				if (string.IsNullOrEmpty(culture))
				{
					return FallbackLangCultureName;
				}
				// The input is trimmed once before splitting, so the language part itself is not
				// trimmed again.
				string[] parts = culture.Trim().Split('_', '-');
				string lang = parts[0].ToLowerInvariant();
				// "es-mx" gives "es_MX"; "pt" and "en_" (empty region) both give just the
				// lower-cased language.
				return parts.Length > 1 && parts[1].Length > 0 ? lang + "_" + parts[1].ToUpperInvariant() : lang;
			}
		}

		// One locale file: shipped as Resources/<LocalPath>_<culture> and refreshed from the web API.
		[Serializable]
		public class LocaleFileSettingsEntry
		{
			public string Name;
			public string LocalPath;

			/// <summary>
			/// Not written by the serializer, so this value exists only at run time.
			/// </summary>
			[NonSerialized]
			public int LocaleIndex;

			public string GetCachePrefKey()
			{
				return Name;
			}

			public string GetLocalFilePath()
			{
				return LocalPath;
			}

			public string GetRemoteFileUpdatePath()
			{
				// Gives host/api/locales/category/Name/lastUpdate, where the host already has its
				// trailing slash removed.
				return string.Format("{0}/api/locales/{1}/{2}/lastUpdate", GetGameHost(), Locales.GetLocaleCategory(), Name);
			}

			public string GetRemoteFilePath(string localeCode = null)
			{
				// A given locale code overrides the current culture code from Locales, e.g. for
				// fetching another language.
				string culture = !string.IsNullOrEmpty(localeCode) ? localeCode : Locales.Instance.LocaleCultureCode;
				return string.Format("{0}/api/locales/{1}/{2}/{3}", GetGameHost(), Locales.GetLocaleCategory(), Name, culture);
			}
		}

		[Serializable]
		public class GameStyleSettingsEntry
		{
			public float AutoMoveDuration = 0.3f;
			public Tweener.EasingFunction AutoMoveFunction = Tweener.EasingFunction.Circ;
		}

		[Serializable]
		public class SceneSettingsEntry
		{
			public string LoginSceneName;
			public string LobbySceneName;
			public string GameSceneName;
			public string TabletGameSceneName;
			public string AspectRatio4x3GameSceneName;
			public List<SceneItemSettingsEntry> Scenes = new List<SceneItemSettingsEntry>();
		}

		[Serializable]
		public class SceneItemSettingsEntry
		{
			public string SceneName;
			public string BackgroundMusic;
			public float DefaultBackgroundVolume = 1f;
		}

		[Serializable]
		public class MusicSettingsEntry
		{
			public float DefaultBackgroundVolume = 1f;
			public float DefaultSFXVolume = 1f;
			public string BackgroundMusicPath;
			public string GameBackgroundMusicPath;
		}

		[Serializable]
		public class FacebookSettingsEntry
		{
			public string AppId;
			public string GraphAPIVersion;
			public string LoginPermissions;
		}

		[Serializable]
		public class GooglePlusSettingsEntry
		{
			public string ServerOAuthClientId;
		}

		[Serializable]
		public class EnvironmentEntry
		{
			public GameController.EnvironmentType Environment;
			public string Label;
			/// <summary>
			/// May end with '/'; GetGameHost(env) trims it so the "{0}/api/..." formats produce a
			/// single slash.
			/// </summary>
			public string Host;
		}

		[Serializable]
		public class PlatformSettingsEntry
		{
			public SupportedPlatforms Platform;
			public string Label;
			public string BundleIdentifier;
			public string BundleVersion;
			public string PaymentPlatform;
			public string PaymentEndpoint;
		}

		[Serializable]
		public class SpinnerEntry
		{
			public SpinnerType Type;
			public string Resource;
		}

		#endregion

		#region Fields

		public GameSettingsEntry GameSettings = new GameSettingsEntry();
		public GameStyleSettingsEntry GameStyleSettings = new GameStyleSettingsEntry();
		public SceneSettingsEntry SceneSettings = new SceneSettingsEntry();
		public MusicSettingsEntry MusicSettings = new MusicSettingsEntry();
		public FacebookSettingsEntry FacebookSettings = new FacebookSettingsEntry();
		public GooglePlusSettingsEntry GooglePlusSettings = new GooglePlusSettingsEntry();

		public bool IsAffiliate;
		public bool IsOriginal = true;

		public GameController.EnvironmentType Environment;
		public List<EnvironmentEntry> Environments = new List<EnvironmentEntry>();

		// Platform used when the player runs on neither Android nor iOS (editor, desktop).
		public SupportedPlatforms DefaultPlatform = SupportedPlatforms.Android;
		public List<PlatformSettingsEntry> Platforms = new List<PlatformSettingsEntry>();

		public string GameResourceFolder;
		public string CommonResourceFolder;
		public string CDNIconUrl;
		public string CDNWelcomeUrl;
		public string UnityProjectId;
		public List<SpinnerEntry> Spinners = new List<SpinnerEntry>();

		#endregion

		#region Instance

		public PlatformSettingsEntry GetCurrentPlatformSettings()
		{
			SupportedPlatforms platform;
			// Any other platform (editor, desktop) uses DefaultPlatform.
			switch (Application.platform)
			{
				case RuntimePlatform.Android: platform = SupportedPlatforms.Android; break;
				case RuntimePlatform.IPhonePlayer: platform = SupportedPlatforms.Ios; break;
				default: platform = DefaultPlatform; break;
			}
			// The first entry for the platform wins; with none, a fresh Unsupported entry is built
			// on each call, and its bundle and payment fields are null.
			var entry = Platforms.Find(p => p.Platform == platform);
			return entry ?? new PlatformSettingsEntry { Platform = SupportedPlatforms.Unsupported, Label = "unsupported" };
		}

		public DeviceType GetDeviceType()
		{
			// Screen.dpi is 0 when the device doesn't report it, and such devices count as phones.
			if (Screen.dpi <= 0f)
			{
				return DeviceType.Phone;
			}
			// Diagonal in inches: 1920x1080 at 320 dpi gives about 6.9, a phone; 2048x1536 at 264
			// dpi gives about 9.7, a tablet.
			float inches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
			return inches >= 7f ? DeviceType.Tablet : DeviceType.Phone;
		}

		#endregion

		#region Static accessors

		public static string GetGameName()
		{
			return GetInstance().GameSettings.GameName;
		}

		public static int GetGameId()
		{
			return GetInstance().GameSettings.GameId;
		}

		public static int GetGameVersion()
		{
			return GetInstance().GameSettings.GameVersion;
		}

		public static string GetGameVersionLabel()
		{
			// E.g. BundleVersion "1.2" and GameVersion 15 give "1.2 (15)".
			return string.Format("{0} ({1})", GetPlatformSettings().BundleVersion, GetGameVersion());
		}

		public static string GetParentName()
		{
			var settings = GetInstance().GameSettings;
			// An empty ParentName means the game is its own parent, so GameName is returned.
			return string.IsNullOrEmpty(settings.ParentName) ? settings.GameName : settings.ParentName;
		}

		// The environment of the settings asset unless the admin menu saved another one.
		public static GameController.EnvironmentType GetEnvironment()
		{
			return AdminGameMenu.ValidateEnvironment(GetInstance().Environment);
		}

		public static string GetEnvironmentLabel()
		{
			var env = GetEnvironment();
			var entry = GetInstance().Environments.Find(e => e.Environment == env);
			// Without an entry or label, the enum name in lower case is used.
			return entry != null && !string.IsNullOrEmpty(entry.Label) ? entry.Label : env.ToString().ToLowerInvariant();
		}

		// The web API host of the current environment, or the host saved in the admin menu.
		public static string GetGameHost()
		{
			return AdminGameMenu.ValidateHost(GetGameHost(GetEnvironment()));
		}

		public static string GetGameHost(GameController.EnvironmentType env)
		{
			var entry = GetInstance().Environments.Find(e => e.Environment == env);
			// Returns an empty string when no entry matches; a null Host on a matching entry is
			// not guarded.
			return entry != null ? entry.Host.TrimEnd('/') : string.Empty;
		}

		public static string GetResourceFolder(bool common)
		{
			return common ? GetInstance().CommonResourceFolder : GetInstance().GameResourceFolder;
		}

		public static PlatformSettingsEntry GetPlatformSettings()
		{
			return GetInstance().GetCurrentPlatformSettings();
		}

		public static string GetPlatformLabel()
		{
			return GetPlatformSettings().Label;
		}

		public static string GetPaymentPlatform()
		{
			return GetPlatformSettings().PaymentPlatform;
		}

		public static string GetPaymentEndpoint()
		{
			return GetPlatformSettings().PaymentEndpoint;
		}

		public static string GetFacebookAppId()
		{
			return GetInstance().FacebookSettings.AppId;
		}

		public static string GetFacebookGraphAPIVersion()
		{
			return GetInstance().FacebookSettings.GraphAPIVersion;
		}

		public static string GetUPID()
		{
			return GetInstance().UnityProjectId;
		}

		public static string GetCDNIconUrl(string game, string type)
		{
			// CDNIconUrl is a composite format string, with {0} filled by the game and {1} by the
			// type; GetCDNWelcomeUrl fills CDNWelcomeUrl the same way.
			return string.Format(GetInstance().CDNIconUrl, game, type);
		}

		public static string GetCDNWelcomeUrl(string game, string kind)
		{
			return string.Format(GetInstance().CDNWelcomeUrl, game, kind);
		}

		public static UnityEngine.Object GetSpinner(SpinnerType type)
		{
			var entry = GetInstance().Spinners.Find(s => s.Type == type);
			// Returns null when no spinner entry exists for the type.
			return entry != null ? Redirector.LoadResource(entry.Resource) : null;
		}

		// The entry of a scene; a scene without one plays the default music at the default volume.
		public static SceneItemSettingsEntry GetSceneSettings(string scene)
		{
			var settings = GetInstance();
			var entry = settings.SceneSettings.Scenes.Find(s => s.SceneName == scene);
			// The built entry is not added to Scenes, so every call for an unlisted scene makes a
			// new one, with no BackgroundMusic set.
			return entry ?? new SceneItemSettingsEntry { SceneName = scene, DefaultBackgroundVolume = settings.MusicSettings.DefaultBackgroundVolume };
		}

		#endregion
	}
}
