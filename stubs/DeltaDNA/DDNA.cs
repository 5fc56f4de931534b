// Stand-in for the deltaDNA analytics SDK (namespace DeltaDNA): events are accepted and logged with Debug.Log, nothing is sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace DeltaDNA
{
	public class Settings
	{
		public bool DebugMode;
		/// <summary>
		/// Never read in this stub, so no newPlayer event is recorded; the SDK records one on a
		/// first run when this is set.
		/// </summary>
		public bool OnFirstRunSendNewPlayerEvent = true;
		public bool OnInitSendGameStartedEvent = true;
		public bool OnInitSendClientDeviceEvent = true;
	}

	public class DDNA
	{
		static DDNA instance;

		public static DDNA Instance { get { return instance ?? (instance = new DDNA()); } }

		public Settings Settings { get; private set; } = new Settings();
		public string ClientVersion { get; set; }
		// no push service on this platform
		public string PushNotificationToken { get; set; }
		public string AndroidRegistrationID { get; set; }
		public string UserID { get; private set; }
		public bool HasStarted { get; private set; }

		/// <summary>
		/// The environment key and the collect and engage URLs are ignored here; the SDK needs them
		/// to send events.
		/// </summary>
		public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
		{
			UserID = userID;
			HasStarted = true;
			Log("started for user " + userID);
			if (Settings.OnInitSendGameStartedEvent)
			{
				RecordEvent("gameStarted", new Dictionary<string, object> { { "clientVersion", ClientVersion } });
			}
			if (Settings.OnInitSendClientDeviceEvent)
			{
				RecordEvent("clientDevice", new Dictionary<string, object> { { "platform", ClientInfo.Platform }, { "operatingSystem", ClientInfo.OperatingSystem } });
			}
		}

		public void StopSDK()
		{
			if (HasStarted)
			{
				RecordEvent("gameEnded", new Dictionary<string, object>());
			}
			HasStarted = false;
			Log("stopped");
		}

		public void RecordEvent(string eventName, Dictionary<string, object> eventParams)
		{
			Log(string.Format("event {0} {1} (nothing sent)", eventName, Newtonsoft.Json.JsonConvert.SerializeObject(eventParams)));
		}

		void Log(string message)
		{
			if (Settings.DebugMode)
			{
				Debug.Log("DeltaDNA: " + message);
			}
		}
	}

	public class EventBuilder
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public EventBuilder AddParam(string key, object value)
		{
			parameters[key] = value is EventBuilder nested ? nested.ToDictionary() : value;
			return this;
		}

		public Dictionary<string, object> ToDictionary()
		{
			return new Dictionary<string, object>(parameters);
		}
	}

	// What the SDK reports about the device: this machine.
	public static class ClientInfo
	{
		public static string Platform
		{
			get { return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "MAC_CLIENT" : "PC_CLIENT"; }
		}

		public static string CountryCode { get { return RegionOrNull(r => r.TwoLetterISORegionName); } }
		public static string Locale { get { return CultureInfo.CurrentCulture.Name.Replace('-', '_'); } }
		public static string LanguageCode { get { return CultureInfo.CurrentCulture.TwoLetterISOLanguageName; } }
		public static string DeviceName { get { return Environment.MachineName; } }
		public static string DeviceType { get { return "PC"; } }
		public static string DeviceModel { get { return RuntimeInformation.OSArchitecture.ToString(); } }
		public static string OperatingSystem { get { return RuntimeInformation.OSDescription.Split(' ').First(); } }
		public static string OperatingSystemVersion { get { return Environment.OSVersion.Version.ToString(); } }
		public static string Manufacturer { get { return null; } }

		public static string TimezoneOffset
		{
			get
			{
				var o = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
				return (o < TimeSpan.Zero ? "-" : "+") + o.ToString("hhmm");
			}
		}

		static string RegionOrNull(Func<RegionInfo, string> f)
		{
			try
			{
				return f(new RegionInfo(CultureInfo.CurrentCulture.Name));
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
