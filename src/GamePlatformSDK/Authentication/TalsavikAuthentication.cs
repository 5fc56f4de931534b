using System;
using System.Collections.Generic;
using System.Text;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public static class TalsavikAuthentication
    {
        public static string GetSavedTalsavikToken()
        {
            return PlayerPrefs.GetString("talsavikToken", string.Empty);
        }

        public static bool HasSavedTalsavikToken()
        {
            return !string.IsNullOrEmpty(GetSavedTalsavikToken());
        }

        public static void ClearToken()
        {
            PlayerPrefs.SetString("talsavikToken", string.Empty);
        }
            
        /// <summary>
        /// Tests a talsavik token to see if it's still valid
        /// </summary>
        /// <param name="onSuccess">Callback that will be called when the token is valid</param>
        /// <param name="onError">Callback that will be called when there is some problem with the token</param>
        public static void Status(Action onSuccess, Action onError)
        {
            Status(_ => onSuccess(), _ => onError());
        }

        public static void Status(Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            BaseAuthentication.TalsavikTokenStatus (GetSavedTalsavikToken (), onSuccess, onError);
        }

        /// <summary>
        /// Registers a user on the talsavik backend using a form
        /// </summary>
        /// <param name="email">The player email</param>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        /// <param name="gender">The gender of the player</param>
        /// <param name="onSuccess">Callback that will be called when the process is successful</param>
        /// <param name="onError">Callback that will be called if there are any problems in the process</param>
        public static void Register(string email, string username, string password, string gender, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            var host = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
            var url = string.Format("{0}/api/platform/register/{1}/{2}", host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device);

            var form = new Dictionary<string, string>
            {
                { "email", email },
                { "username", username },
                { "password", password },
                { "gender", gender }
            };
            url = BaseAuthentication.ExtraParams.AddToUrl(url);
            
            PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance().SendForm(url, form, response =>
            {
                if (response.HasError)
                {
                    onError(TalsavikCredentials.Error.HTTPError(response.Error));
                }
                else
                {
                    TalsavikCredentials.Parse(response.Data)
                        .Match(error => onError(error), credentials =>
                        {
                            Save(credentials, email, password);
                            onSuccess(credentials);
                        });
                }
            }, 30);
        }

        /// <summary>
        /// Logins the player to the talsavik backend using the saved email and password from the players.
        /// </summary>
        /// <returns><c>true</c>, if there is a saved email/password, <c>false</c> otherwise.</returns>
        /// <param name="onSuccess">Callback that will be called when the process is successful</param>
        /// <param name="onError">Callback that will be called if there are any problems in the process</param>
        public static bool Login(Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            string email, password;
            LoadSaves(out email, out password);

            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
            {
                Login(email, password, onSuccess, onError);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Logins the player to the talsavik backend
        /// </summary>
        /// <param name="email">Saved email</param>
        /// <param name="password">Saved password</param>
        /// <param name="onSuccess">Callback that will be called when the process is successful</param>
        /// <param name="onError">Callback that will be called if there are any problems in the process</param>
        public static void Login(string email, string password, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            var host = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
            var url = string.Format("{0}/api/platform/login/{1}/{2}", host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device);
            var form = new Dictionary<string, string>
            {
                { "email", email },
                { "password", password }
            };
            url = BaseAuthentication.ExtraParams.AddToUrl(url);

            BaseAuthentication.LogSecret(CommonLogCategories.TalsavikAuth, "Login credentials", url);
            PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance().SendForm(url, form, response =>
            {
                if (response.HasError)
                {
                    onError(TalsavikCredentials.Error.HTTPError(response.Error));
                }
                else
                {
                    TalsavikCredentials.Parse(response.Data)
                        .Match(error => onError(error), credentials =>
                        {
                            Save(credentials, email, password);
                            onSuccess(credentials);
                        });
                }
            }, 30);
        }

        /// <summary>
        /// Logout from the talsavik backend
        /// </summary>
        /// <param name="onSuccess">Callback that will be called when the process is successful</param>
        /// <param name="onError">Callback that will be called if there are any problems in the process</param>
        public static void Logout(Action onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            var host = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
            var url = string.Format("{0}/api/platform/logout", host);

            if (HasSavedTalsavikToken())
            {
                url = url.BuildURL(new Dictionary<string, string>
                {
                    { "talsavikToken", GetSavedTalsavikToken() }
                });
            }
            
            BaseAuthentication.LogSecret(CommonLogCategories.TalsavikAuth, "Logout", url);

            // Make sure that we don't have a login request pending
            ClearSaves();
            PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance().Get(url, response =>
            {
                if (response.HasError)
                {
                    onError(TalsavikCredentials.Error.HTTPError(response.Error));
                }
                else
                {
                    TalsavikCredentials.GetError(response.Data).Match(() => onSuccess(), error => onError(error));
                }
            }, 30);
        }

        /// <summary>
        /// Sends an email with the password to the talsavik user
        /// </summary>
        /// <param name="email">The player email</param>
        /// <param name="onSuccess">Callback that will be called when the process is successful</param>
        /// <param name="onError">Callback that will be called if there are any problems in the process</param>
        public static void Recover(string email, Action onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            var host = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
            var url = string.Format("{0}/api/platform/recover/{1}/{2}", host, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Device);

            url = url.BuildURL(new Dictionary<string, string>
            {
                { "email", email }
            });

            BaseAuthentication.LogSecret(CommonLogCategories.TalsavikAuth, "Recovery", url);
            PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance().Get(url, response =>
            {
                if (response.HasError)
                {
                    onError(TalsavikCredentials.Error.HTTPError(response.Error));
                }
                else
                {
                    TalsavikCredentials.GetError(response.Data).Match(() => onSuccess(), error => onError(error));
                }
            }, 30);
        }

        static void LoadSaves(out string email, out string password)
        {
            email = PlayerPrefs.GetString("PlayerEmail", string.Empty);
            password = PlayerPrefs.GetString("PlayerPassword", string.Empty);
        }

        static void Save(TalsavikCredentials credentials, string email, string password)
        {
            PlayerPrefs.SetString("PlayerEmail", email);
            PlayerPrefs.SetString("PlayerPassword", password);
            PlayerPrefs.SetString("talsavikToken", credentials == null ? string.Empty : credentials.TalsavikToken);
        }

        static void ClearSaves()
        {
            Save(null, string.Empty, string.Empty);
        }
    }
}
