/*
 * Provides the shared base for third-party SDK proxies. Each subclass becomes a singleton and
 * supplies its name and version data, and the base logs those versions when the singleton
 * initializes. IntegrationVersions maps each supported platform to the SDK version used there.
 */
using System.Text;
using System.Collections.Generic;

namespace TaldaRio
{
    public class IntegrationVersions : Dictionary<ProjectSettings.SupportedPlatforms, SemVer> 
    {
        public IntegrationVersions()
        {
        }

        /// <summary>
        /// Copy constructor that adds each platform/version pair of the source map to the new one.
        /// </summary>
        public IntegrationVersions(IntegrationVersions other)
        {
            foreach(KeyValuePair<ProjectSettings.SupportedPlatforms, SemVer> pair in other)
            {
                Add(pair.Key, pair.Value);
            }
        }
    }

    /// <summary>
    /// T is the concrete proxy itself, so SingletonDefault&lt;T&gt; gives one instance per
    /// integration type.
    /// </summary>
    public abstract class IntegrationProxy<T> : SingletonDefault<T>, IIntegrationProxy where T : IntegrationProxy<T>
    {
        const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Integrations;

        protected IntegrationProxy() {
        }

        public abstract string Name { get; }
        public abstract IntegrationVersions SdkVersions { get; }
        public abstract SemVer UnityPackageVersion { get; }
        public abstract SemVer ProxyVersion { get; }

        //---- SingletonDefault --------------------------------------------------
        
        protected override void Initialize()
        {
            StringBuilder logBuilder = StringUtils.GetTempStringBuilder();
            logBuilder.Append("Initializing integration {0}, version {1}\n");
            logBuilder.Append("\tiOS version: {2}\n");
            logBuilder.Append("\tAndroid version: {3}\n");
            
            string iosVersion = "unsupported";
            string androidVersion = "unsupported";

            SemVer version;
            // A platform with no entry keeps the "unsupported" text; the same out variable is
            // reused for both lookups.
            if (SdkVersions.TryGetValue(ProjectSettings.SupportedPlatforms.Android, out version))
            {
                androidVersion = version.ToString();
            }
            if (SdkVersions.TryGetValue(ProjectSettings.SupportedPlatforms.Ios, out version))
            {
                iosVersion = version.ToString();
            }
            string logString = logBuilder.ToString();

            // The arguments follow the placeholders {0} to {3}: name, proxy version, iOS, then
            // Android. UnityPackageVersion is not part of this log.
            PSLog.D(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, logString, Name, ProxyVersion, iosVersion, androidVersion));
        }
    }
}
