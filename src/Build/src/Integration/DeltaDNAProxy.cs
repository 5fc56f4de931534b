/*
 * Wraps the DeltaDNA Unity SDK behind this project's integration layer. EventBuilder holds an SDK
 * event builder and lets callers chain parameters, including other wrappers as nested objects,
 * until GetParameters turns it into a dictionary for RecordEvent. DeltaDNAProxy is a singleton
 * through IntegrationProxy and reports fixed SDK, package and proxy versions, which its base logs
 * on initialization. It forwards settings, device details and the start, stop and record calls
 * straight to the SDK's shared DDNA instance and ClientInfo.
 */
using System;
using System.Collections.Generic;

using DeltaDNA;

namespace TaldaRio.DeltaDNA
{
    public class EventBuilder
    {
        /// <summary>
        /// The SDK builder that every AddParam call writes into; nested wrappers expose theirs here
        /// so an outer builder can embed it.
        /// </summary>
        private global::DeltaDNA.EventBuilder eventBuilder;

        public EventBuilder()
        {
            eventBuilder = new global::DeltaDNA.EventBuilder();
        }

        public EventBuilder AddParam(string paramName, object paramValue)
        {
            // A nested wrapper is passed on as its inner SDK builder, so the SDK receives its own
            // builder type rather than this wrapper. This branch leaves the field as it is, while
            // the other branch stores whatever builder the SDK call returns.
            if (paramValue is EventBuilder)
            {
                eventBuilder.AddParam(paramName, (paramValue as EventBuilder).eventBuilder);
            }
            else
            {
                eventBuilder = eventBuilder.AddParam(paramName, paramValue);
            }
            
            // Returning the wrapper allows chains such as new EventBuilder().AddParam("a",
            // 1).AddParam("b", inner).
            return this;
        }

        public Dictionary<string, object> GetParameters()
        {
            return eventBuilder.ToDictionary();
        }
    }

    /// <summary>
    /// Singleton through IntegrationProxy&lt;DeltaDNAProxy&gt;; the static version fields are
    /// shared by all instances and are built on first read.
    /// </summary>
    public class DeltaDNAProxy : IntegrationProxy<DeltaDNAProxy>
    {
        private const string name = "DeltaDNA";

        private static IntegrationVersions sdkVersions;
        private static SemVer unityPackageVersion;
        private static SemVer proxyVersion;

        public DeltaDNAProxy() 
        {
        }

        public override string Name
        {
            get
            {
                return name;
            }
        }

        public override IntegrationVersions SdkVersions
        {
            get
            {
                // Built once: Android is pinned to 3.4.0, and iOS gets an entry with
                // SemVer.Unknown, so the base class's startup log does not fall back to
                // "unsupported" for iOS.
                if (sdkVersions == null)
                {
                    sdkVersions = new IntegrationVersions();
                    sdkVersions.Add(ProjectSettings.SupportedPlatforms.Android, new SemVer(3, 4, 0));
                    sdkVersions.Add(ProjectSettings.SupportedPlatforms.Ios, SemVer.Unknown);
                }
                return sdkVersions;
            }
        }

        public override SemVer UnityPackageVersion
        {
            get
            {
                if (unityPackageVersion == null)
                {
                    unityPackageVersion = new SemVer(3, 6, 0);
                }
                return unityPackageVersion;
            }
        }

        public override SemVer ProxyVersion
        {
            get
            {
                if (proxyVersion == null)
                {
                    proxyVersion = new SemVer(1, 0, 0);
                }
                return proxyVersion;
            }
        }

        /// <summary>
        /// DebugMode and the three On* flags below read and write DDNA.Instance.Settings directly;
        /// the proxy keeps no copy of its own.
        /// </summary>
        public bool DebugMode
        {
            get
            {
                return DDNA.Instance.Settings.DebugMode;
            }
            set
            {
                DDNA.Instance.Settings.DebugMode = value;
            }
        }

        public string ClientVersion
        {
            get
            {
                return DDNA.Instance.ClientVersion;
            }
            set
            {
                DDNA.Instance.ClientVersion = value;
            }
        }

        public bool OnFirstRunSendNewPlayerEvent
        {
            get
            {
                return DDNA.Instance.Settings.OnFirstRunSendNewPlayerEvent;
            }
            set
            {
                DDNA.Instance.Settings.OnFirstRunSendNewPlayerEvent = value;
            }
        }

        public bool OnInitSendGameStartedEvent
        {
            get
            {
                return DDNA.Instance.Settings.OnInitSendGameStartedEvent;
            }
            set
            {
                DDNA.Instance.Settings.OnInitSendGameStartedEvent = value;
            }
        }

        public bool OnInitSendClientDeviceEvent
        {
            get
            {
                return DDNA.Instance.Settings.OnInitSendClientDeviceEvent;
            }
            set
            {
                DDNA.Instance.Settings.OnInitSendClientDeviceEvent = value;
            }
        }

        public string CountryCode { get { return global::DeltaDNA.ClientInfo.CountryCode; } }

        /// <summary>
        /// Maps the SDK's platform string by substring, checking "IOS" before "ANDROID". The match
        /// is case-sensitive, so "ios" or any other platform text yields Unsupported.
        /// </summary>
        public ProjectSettings.SupportedPlatforms Platform {
            get {
                if (global::DeltaDNA.ClientInfo.Platform.Contains("IOS")) {
                    return ProjectSettings.SupportedPlatforms.Ios;
                } else if (global::DeltaDNA.ClientInfo.Platform.Contains("ANDROID")) {
                    return ProjectSettings.SupportedPlatforms.Android;
                } else {
                    return ProjectSettings.SupportedPlatforms.Unsupported;
                }
            }
        }

        public string PushNotificationToken { get { return DDNA.Instance.PushNotificationToken; } }
        public string AndroidRegistrationID { get { return DDNA.Instance.AndroidRegistrationID; } }

        public string Locale { get { return global::DeltaDNA.ClientInfo.Locale; } }
        public string DeviceName { get { return global::DeltaDNA.ClientInfo.DeviceName; } }
        public string DeviceType { get { return global::DeltaDNA.ClientInfo.DeviceType; } }
        public string DeviceModel { get { return global::DeltaDNA.ClientInfo.DeviceModel; } }
        public string OperatingSystem { get { return global::DeltaDNA.ClientInfo.OperatingSystem; } }
        public string OperatingSystemVersion { get { return global::DeltaDNA.ClientInfo.OperatingSystemVersion; } }
        public string Manufacturer { get { return global::DeltaDNA.ClientInfo.Manufacturer; } }
        public string TimezoneOffset { get { return global::DeltaDNA.ClientInfo.TimezoneOffset; } }
        public string LanguageCode { get { return global::DeltaDNA.ClientInfo.LanguageCode; } }


        /// <summary>
        /// Passes the key, collect URL, engage URL and id unchanged, in that order, to
        /// DDNA.Instance.StartSDK.
        /// </summary>
        public void StartSdk(string key, string collectUrl, string engageUrl, string id)
        {
            DDNA.Instance.StartSDK(key, collectUrl, engageUrl, id);
        }

        public void StopSdk()
        {
            DDNA.Instance.StopSDK();
        }

        public void RecordEvent(string eventName, Dictionary<string, object> eventParameters)
        {
            DDNA.Instance.RecordEvent(eventName, eventParameters);
        }

        /// <summary>
        /// Converts the builder with GetParameters and sends the result through the dictionary
        /// overload, so both overloads end in the same DDNA.Instance.RecordEvent call.
        /// </summary>
        public void RecordEvent(string eventName, EventBuilder builder)
        {
            Dictionary<string, object> eventParameters = builder.GetParameters();
            RecordEvent(eventName, eventParameters);
        }
    }
}
