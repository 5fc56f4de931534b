/*
 * Turns a server configuration XML into host, port and zone, and keeps the last good one in
 * PlayerPrefs. Parse yields Right with the fields filled, or Left(Maintenance) when anything in
 * reading the XML fails. SaveCache stores the raw XML with the environment name and the save time.
 * LoadCache returns a configuration only if the stored environment matches the current one, the
 * timestamp is positive, the XML is non-empty and it still parses; otherwise it returns null.
 * MaintenanceExt supplies debug text for the failure case.
 */
namespace TaldaRio
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    public class TalsavikConfiguration
    {
		public enum Maintenance
		{
			Maintenance
		}

		/// <summary>
		/// Raw text is kept so SaveCache can persist it and LoadCache can parse it again.
		/// </summary>
		public string Xml { get; private set; }
        /// <summary>
        /// Milliseconds: the parse time for fresh XML, or the stored save time for a cached load.
        /// </summary>
        public long Timestamp { get; private set; }

		public string Host { get; private set; }
		public int Port { get; private set; }
		public string Zone { get; private set; }


        public static Either<Maintenance, TalsavikConfiguration> Parse(string xml)
        {
            return Parse(TimeUtils.CurrentTimeMillis(), xml);
        }

        /// <summary>
        /// Any exception is mapped to Left(Maintenance): malformed XML, a missing root (config is
        /// null), a repeated child name (Add throws), a missing ip, port or zone key, or a port
        /// like "abc" that int.Parse rejects.
        /// </summary>
        static Either<Maintenance, TalsavikConfiguration> Parse(long timestamp, string xml)
        {
            try
            {
                var result = new TalsavikConfiguration();
                result.Xml = xml;
                result.Timestamp = timestamp;

                var document = XDocument.Parse(xml);
                var config = document.Element(XName.Get("SmartFoxConfig"));
                var dic = new Dictionary<string, string>();
                foreach (var element in config.Elements())
                {
                    // XName.ToString puts any namespace in front as {ns}name, so namespaced
                    // elements will not match the plain keys read below.
                    var name = element.Name.ToString();
                    var value = element.Value;
                    dic.Add(name, value);
                }
                result.Host = dic["ip"];
                result.Port = int.Parse(dic["port"]);
                result.Zone = dic["zone"];

                return Either<Maintenance, TalsavikConfiguration>.Right(result);
            }
            catch(Exception)
            {
                return Either<Maintenance, TalsavikConfiguration>.Left(Maintenance.Maintenance);
            }
        }
        
        public static TalsavikConfiguration LoadCache()
        {
            // Check if we have a cached connection to be used. If the cached connection is for a different environment
            //  it won't even be considered.
            var env = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Env.ToString();
            if (PlayerPrefs.GetString("LAST_CONNECTION_CACHE_ENV", string.Empty) != env)
            {
                return null;
            }

            // A missing key falls back to "0", which the positive check below treats as no cache.
            var timestamp = Convert.ToInt64(PlayerPrefs.GetString("LAST_CONNECTION_CACHE_TIMESTAMP", "0"));
            // No timestamp, no cache
            if (timestamp <= 0)
            {
                return null;
            }
            
            // No xml, no cache
            var xml = PlayerPrefs.GetString("LAST_CONNECTION_CACHE_XML", string.Empty);
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            // Stored XML that no longer parses gives null, the same as having no cache.
            return Parse(timestamp, xml).Match(_ => null, cfg => cfg);
        }

        public void SaveCache()
        {
            var env = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Env.ToString();
            PlayerPrefs.SetString("LAST_CONNECTION_CACHE_ENV", env);
            PlayerPrefs.SetString("LAST_CONNECTION_CACHE_XML", Xml);
            // This stores the time of saving rather than this instance's Timestamp.
            PlayerPrefs.SetString("LAST_CONNECTION_CACHE_TIMESTAMP", TimeUtils.CurrentTimeMillis().ToString());
        }
    }

    public static class MaintenanceExt
	{
		public static string DebugText(this TalsavikConfiguration.Maintenance? error)
		{
			// Null is reported as "Network error"; any present value goes to the non-nullable
			// overload.
			return error != null ? error.Value.DebugText() : "Network error";
		}

		public static string DebugText(this TalsavikConfiguration.Maintenance error)
		{
			// Returns the same text for every value.
			return "Maintenance";
		}
	}
}
