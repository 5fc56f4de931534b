/*
 * Wraps the shared HTTP client for calls to the game's REST API. URLs are built as the game host
 * plus "/api" plus a path, and the session token from the game controller is added to the request
 * parameters. JSON headers are set, and each response is routed to a success or an error callback.
 * PUT and DELETE go out as POST with a method-override header. When the token is empty no request
 * is made, and onError receives "EMPTY_TOKEN".
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio {
    public class RESTClient : PersistentSingleton<RESTClient, ReuseGameObject> {
        HTTPClient client {
            get { return PersistentSingleton<HTTPClient, ReuseGameObject>.Instance; }
        }

        /// <summary>
        /// For api "shop" and game name g this returns the host followed by "/api/shop/g".
        /// </summary>
        public static string GetGameApiUrl(string api) {
            return GetApiUrl(string.Format("/{0}/{1}", api, ProjectSettings.GetGameName()));
        }

        static string GetApiUrl(string extraUrl) {
            System.Text.StringBuilder urlBuilder = new System.Text.StringBuilder();
            urlBuilder.Append(ProjectSettings.GetGameHost());

            urlBuilder.Append("/api");
            urlBuilder.Append(extraUrl);

            return urlBuilder.ToString();
        }

        /// <summary>
        /// Reads the token held by the game controller's client; an empty value stops every request
        /// before it is sent.
        /// </summary>
        public string GetPSToken() {
            return PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.TalsavikToken;
        }

        public virtual void Get(string extraUrl, Action<string> onSuccess, Action<string> onError) {
            Get(extraUrl, new Dictionary<string, string>(), onSuccess, onError);
        }

        public virtual void Get(string extraUrl, Dictionary<string, string> extraParams, Action<string> onSuccess, Action<string> onError) {
            string talsavikToken = GetPSToken();

            if (string.IsNullOrEmpty(talsavikToken)) {
                Debug.LogError("EMPTY TOKEN");
                if (onError != null) {
                    onError("EMPTY_TOKEN");
                }
                return;
            }

            Dictionary<string, string> headers = new Dictionary<string, string> {
                { "Accept", "application/json;charset=utf-8" }
            };

            // The token is written into the caller's dictionary, so a dictionary that is reused
            // across calls keeps the latest token.
            extraParams["talsavikToken"] = talsavikToken;

            string url = GetApiUrl(extraUrl);

            // Get passes a timeout of 30 to the HTTP client, while Post passes 60.
            client.Get(url,
                extraParams,
                response => { ProcessResponse(onSuccess, onError, response, url, extraParams); },
                30, headers);
        }

        public virtual void Post(string extraUrl, Action<string> onSuccess, Action<string> onError, string data = null) {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            Post(extraUrl, headers, headers, onSuccess, onError, data);
        }

        public virtual void Post(string extraUrl, Dictionary<string, string> header, Dictionary<string, string> extraParams, Action<string> onSuccess, Action<string> onError, string data = null) {
            string talsavikToken = GetPSToken();

            if (string.IsNullOrEmpty(talsavikToken)) {
                Debug.LogError("EMPTY TOKEN");
                if (onError != null) {
                    onError("EMPTY_TOKEN");
                }
                return;
            }

            // Null dictionaries are replaced here, so only Post accepts them; Put and Delete write
            // a header first and need a non-null headers dictionary.
            if (extraParams == null) {
                extraParams = new Dictionary<string, string>();
            }

            extraParams["talsavikToken"] = talsavikToken;

            if (header == null) {
                header = new Dictionary<string, string>();
            }

            header["Accept"] = "application/json;charset=utf-8";
            header["Content-Type"] = "application/json";

            string url = GetApiUrl(extraUrl);

            client.Post(url,
                response => { ProcessResponse(onSuccess, onError, response, url, extraParams); },
                data ?? "\0",
                header,
                extraParams,
                60);
        }

        public virtual void Put(string extraUrl, Action<string> onSuccess, Action<string> onError) {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            Put(extraUrl, headers, headers, onSuccess, onError);
        }

        public virtual void Put(string extraUrl, Dictionary<string, string> headers, Dictionary<string, string> extraParams, Action<string> onSuccess, Action<string> onError) {
            // The request travels as a POST, and this header asks the server to treat it as a PUT.
            headers["X-HTTP-Method-Override"] = "PUT";
            Post(extraUrl, headers, extraParams, onSuccess, onError);
        }

        public virtual void Delete(string extraUrl, Action<string> onSuccess, Action<string> onError) {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            Delete(extraUrl, headers, headers, onSuccess, onError);
        }

        public virtual void Delete(string extraUrl, Dictionary<string, string> headers, Dictionary<string, string> extraParams, Action<string> onSuccess, Action<string> onError) {
            headers["X-HTTP-Method-Override"] = "DELETE";
            Post(extraUrl, headers, extraParams, onSuccess, onError);
        }

        /// <summary>
        /// On error the response body is passed on in preference to the error text when the
        /// response has one. When the matching callback is missing, the outcome is logged as a
        /// warning listing the URL, the response and the parameters, with the token value shown as
        /// "***".
        /// </summary>
        void ProcessResponse(Action<string> onSuccess, Action<string> onError, HTTPClient.ResponseData response, string url, Dictionary<string, string> extraParams) {
            if (response.HasError) {
                if (onError != null) {
                    onError(response.HasData ? response.Data : response.Error);
                } else {
                    System.Text.StringBuilder extraParamsLog = new System.Text.StringBuilder();
                    foreach (KeyValuePair<string, string> param in extraParams) {
                        extraParamsLog.AppendFormat("[{0}:{1}]", param.Key, param.Key == "talsavikToken" ? "***" : param.Value);
                    }
                    PSLog.W(CommonLogCategories.HTTP, true)(PSLog.Format(CommonLogCategories.HTTP, ":REST: Post ended with error but callback onError is null. Url: {0}, Response: {1}, ExtraParams: [{2}]", url, response.ToString(), extraParamsLog));
                }
            } else {
                if (onSuccess != null) {
                    onSuccess(response.Data);
                } else {
                    System.Text.StringBuilder extraParamsLog = new System.Text.StringBuilder();
                    foreach (KeyValuePair<string, string> param in extraParams) {
                        extraParamsLog.AppendFormat("[{0}:{1}]", param.Key, param.Key == "talsavikToken" ? "***" : param.Value);
                    }
                    PSLog.W(CommonLogCategories.HTTP, true)(PSLog.Format(CommonLogCategories.HTTP, ":REST: Post ended with success but callback onSuccess is null. Url: {0}, Response: {1}, ExtraParams: [{2}]", url, response.ToString(), extraParamsLog));
                }
            }
        }
    }
}
