using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public static class GPlusAuthentication
    {
        public class GPlusCredentials
        {
            public string Scope;
            public string AccountId;
            public string AccountName;
            public string IdToken;
            public string Token;
        }

        static AndroidJavaObject _gplusLogin;

        static AndroidJavaObject gplusLogin
        {
            get
            {
                if (_gplusLogin == null)
                {
                    using (var pluginClass = new AndroidJavaClass("unity.talsavik.com.psplugin.login.GooglePlusLogin"))
                    {
                        _gplusLogin = pluginClass.CallStatic<AndroidJavaObject>("GetInstance");
                        _gplusLogin.SetStatic("ServerClientId", BaseSettings<ProjectSettings>.GetInstance().GooglePlusSettings.ServerOAuthClientId);
                    }
                }
                return _gplusLogin;
            }
        }

        static void Connect(bool silent, System.Action<GPlusCredentials> callback)
        {
            gplusLogin.Call("Connect", silent, PriroVio.PSPluginController.AddCallback(response =>
            {
                var gpc = new GPlusCredentials();
				var success = false;
                if (response.TryGet("success", ref success) && success &&
                    response.TryGet("scope", ref gpc.Scope) && !string.IsNullOrEmpty(gpc.Scope) &&
                    response.TryGet("accountId", ref gpc.AccountId) && !string.IsNullOrEmpty(gpc.AccountId) &&
                    response.TryGet("accountName", ref gpc.AccountName) && !string.IsNullOrEmpty(gpc.AccountName) &&
                    response.TryGet("idToken", ref gpc.IdToken) && !string.IsNullOrEmpty(gpc.IdToken) &&
                    response.TryGet("token", ref gpc.Token) && !string.IsNullOrEmpty(gpc.Token))
                {
                    callback(gpc);
                }
                else
                {
                    callback(null);
                }
            }));
        }

        /// <summary>
        /// Gets a callback with the google plus credentials
        /// </summary>
        /// <param name="onSuccess">Callback that will be called when the process is successful</param>
        /// <param name="onError">Callback that will be called if there are any problems in the process</param>
        public static void WithLoggedInAccount(System.Action<GPlusCredentials> onSuccess, System.Action<TalsavikCredentials.Error> onError)
        {
            Connect(false, res => {
                if (res != null)
                {
                    onSuccess(res);
                }
                else
                {
                    onError(TalsavikCredentials.Error.PlatformError("GooglePlus error"));
                }
            });
        }

        /// <summary>
        /// Get if is connected to the platform
        /// </summary>
        /// <returns><c>true</c> if is connected to the platform; otherwise, <c>false</c>.</returns>
        public static bool IsConnected()
        {
            return gplusLogin.Call<bool>("IsConnected");
        }

        /// <summary>
        /// Disconnect from the platform
        /// </summary>
        public static void Disconnect()
        {
            gplusLogin.Call("Disconnect");
        }

        /// <summary>
        /// Test the connection status
        /// </summary>
        /// <param name="onSuccess">Callback that will be called when the process is successful</param>
        /// <param name="onError">Callback that will be called if there are any problems in the process</param>
        public static void Status(System.Action<GPlusCredentials> onSuccess, System.Action onError)
        {
            Connect(true, res => {
                if (IsConnected() && res != null)
                {
                    onSuccess(res);
                }
                else
                {
                    onError();
                }
            });
        }

        /// <summary>
        /// Gets the talsavik credentials
        /// </summary>
        /// <param name="gpc">The previous google plus token</param>
        /// <param name="onSuccess">Callback that will be called when the process is successful</param>
        /// <param name="onError">Callback that will be called when there was some problem in the process</param>
        public static void RequestCredentials(GPlusCredentials gpc, System.Action<TalsavikCredentials> onSuccess, System.Action<TalsavikCredentials.Error> onError)
        {
            RequestCredentials (gpc, null, onSuccess, onError);
        }
            
        public static void MatchGPlusAccount(GPlusCredentials gpc, string talsavikToken, System.Action<TalsavikCredentials> onSuccess, System.Action<TalsavikCredentials.Error> onError )
        {
            RequestCredentials (gpc, talsavikToken, onSuccess, onError);
        }

        static void RequestCredentials(GPlusCredentials gpc, string talsavikToken, System.Action<TalsavikCredentials> onSuccess, System.Action<TalsavikCredentials.Error> onError)
        {
            var host = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
            long currentExpiration;
            var curTime = System.DateTime.Now;
            currentExpiration = (curTime.AddHours (2)).GetUnixTimestampMilliseconds ();
            
                var url = string.Format("{0}/api/google/login/token/{1}/{2}/", host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Environment);
                BaseAuthentication.LogSecret(CommonLogCategories.GooglePlayAuth, "Credentials", url);

                var postData = new Dictionary<string, string>
                    {
                        { "id_token", gpc.IdToken },
                        { "access_token", gpc.Token },
                        { "token_type", "Bearer" },
                        { "expires_in", (2 * 60 * 60 * 1000).ToString() }, //Expire Play Services login in 2 hours in milliseconds
                        { "expires_at", currentExpiration.ToString() },
                        { "scope", gpc.Scope }
                    };

                foreach (var keyVal in BaseAuthentication.ExtraParams.Dict)
                {
                    postData[keyVal.Key] = keyVal.Value;
                }

                if (!string.IsNullOrEmpty(talsavikToken))
                {
                    postData["talsavikToken"] = System.Uri.EscapeUriString(talsavikToken);
                }

                PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.SendForm(url, postData, response =>
                {
                    if (response.HasError)
                    {
                        Debug.Log(":GPAUTH: Talsavik credentials error response: " + response.DisplayError);
                        onError(TalsavikCredentials.Error.HTTPError(response.Error));
                    }
                    else
                    {
                        BaseAuthentication.LogSecret (CommonLogCategories.GooglePlayAuth, "Talsavik credentials", response.Data);
                        TalsavikCredentials.Parse(response.Data)
                            .Match(error => onError(error), credentials => onSuccess(credentials));
                    }
                }, 60);

        }
    }
}
