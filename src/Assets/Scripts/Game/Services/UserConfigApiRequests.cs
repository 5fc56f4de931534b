/*
 * Reads and writes the user's stored prefs through the REST client, at a path built from the game
 * id and name with the parameter property=prefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio {
    public class UserConfigApiRequests {
        public const string API_URL = "/user/config/{0}/{1}";

        /// <summary>
        /// Both values are built on first use and then reused, so every call shares one parameter
        /// dictionary, and RESTClient writes the current token into it each time.
        /// </summary>
        private static string resolvedApiUrl;
        private static Dictionary<string, string> resolvedExtraParams;

        private static RESTClient client {
            get { return PersistentSingleton<RESTClient, ReuseGameObject>.Instance; }
        }

        private static string GenerateApiUrl() {
            if (resolvedApiUrl == null) {
                resolvedApiUrl = string.Format(API_URL, ProjectSettings.GetGameId(), ProjectSettings.GetGameName());
            }

            return resolvedApiUrl;
        }

        private static Dictionary<string, string> GenerateExtraParams() {
            if (resolvedExtraParams == null) {
                resolvedExtraParams = new Dictionary<string, string> { { "property", "prefs" } };
            }

            return resolvedExtraParams;
        }

        public static void GetUserPrefs(Action<Hashtable> onSuccess, Action<string> onError) {
            // A null or empty response becomes an empty Hashtable instead of being parsed as JSON.
            client.Get(GenerateApiUrl(), GenerateExtraParams(), json => onSuccess(!string.IsNullOrEmpty(json) ? json.FromJSONString() : new Hashtable()), onError);
        }

        [Obsolete("USe PostUserPrefs(action, action, hashtable), this one does nothing")]
        public static void PostUserPrefs(Action<string> onSuccess, Action<string> onError) {}

        public static void PostUserPrefs(Action<string> onSuccess, Action<string> onError, Hashtable userPrefs) {
            // Passing null headers lets Post create them with the JSON Accept and Content-Type
            // headers.
            client.Post(GenerateApiUrl(), null, GenerateExtraParams(), onSuccess, onError, userPrefs.ToJSONString());
        }
    }
}
