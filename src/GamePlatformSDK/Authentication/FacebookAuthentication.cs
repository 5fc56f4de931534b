/*
 * Signs a player in with Facebook and exchanges the Facebook access token for platform
 * credentials. WithLoggedInAccount first makes sure the SDK is initialised. It then either reuses
 * the current session or starts a login, and passes any new token through ValidateTokenResult.
 * That method accepts a token, allows one refresh through TryRefreshToken, or reports an error.
 * The resulting AccessToken is then given to RequestCredentials or MatchFacebookAccount, which
 * call the game host over HTTP and retry once after a refresh. All SDK state is read from
 * FacebookController's static flags and from the FBController held by the GameController
 * singleton.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using UnityEngine;
using Facebook.Unity;

namespace TaldaRio
{
    public static class FacebookAuthentication
    {
        /// <summary>
        /// Both flags must be set, so this is false while Init is still pending and also after
        /// initialisation when no one is logged in.
        /// </summary>
        public static bool IsFacebookReady()
        {
            return FacebookController.IsInitialized && FacebookController.IsLoggedIn;
        }

        public static void DestroyToken()
        {
            // Logout is only requested for an initialised, logged-in session; otherwise the call
            // does nothing.
            if (IsFacebookReady())
            {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.Logout();
            }
        }

        public static void WithInitializedSDK(Action<bool> callback)
        {
            // When the SDK is already initialised, the callback runs synchronously before this
            // method returns.
            if (FacebookController.IsInitialized)
            {
                callback(true);
                return;
            }

            PSLog.L(CommonLogCategories.FacebookAuth)(
                PSLog.Format(CommonLogCategories.FacebookAuth, "Initializing facebook"));
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.Init(
                () =>
                {
                    // The Init completion callback carries no status, so success is judged by
                    // re-reading IsInitialized.
                    if (FacebookController.IsInitialized)
                    {
                        callback(true);
                    }
                    else
                    {
                        PSLog.E(CommonLogCategories.FacebookAuth)(
                            PSLog.Format(CommonLogCategories.FacebookAuth, "Error initializing the facebook SDK"));
                        callback(false);
                    }
                }, PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FacebookAppId);
        }

        /// <summary>
        /// Turns a login or refresh result into exactly one call to onSuccess or onError.
        /// Cancellation is checked before the token, so a cancelled result is reported as Cancelled
        /// even if it carries a token.
        /// </summary>
        static void ValidateTokenResult(AccessToken newToken, IResult fbresult, Action<AccessToken> onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            PSLog.L(CommonLogCategories.FacebookAuth)(PSLog.Format(CommonLogCategories.FacebookAuth,
                "Validating facebook token result."));
            if (fbresult.Cancelled)
            {
                // Facebook login cancelled
                onError(TalsavikCredentials.Error.Cancelled("Login cancelled"));
            }
            else if(newToken != null)
            {
                PSLog.L(CommonLogCategories.FacebookAuth)(PSLog.Format(CommonLogCategories.FacebookAuth, "Token expiration time: {0}", newToken.ExpirationTime));
                // Check for expiration time
                var isExpired = newToken.ExpirationTime <= (DateTime.UtcNow + 5.Minutes());
                if (isExpired)
                {
                    // A result that is already a refresh result is not refreshed again. Without
                    // this check, ValidateTokenResult and TryRefreshToken could call each other
                    // indefinitely.
                    if (fbresult is IAccessTokenRefreshResult)
                    {
                        onError(TalsavikCredentials.Error.PlatformError(fbresult.Error));
                    }
                    else
                    {
                        // An expired token from a login result gets one refresh, and the refreshed
                        // result comes back through this method.
                        TryRefreshToken(onSuccess, onError);
                    }
                }
                else
                {
                    onSuccess(newToken);
                }
            }
            else
            {
                onError(TalsavikCredentials.Error.PlatformError(fbresult.Error));
            }
        }

        static void TryRefreshToken(Action<AccessToken> onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            PSLog.L(CommonLogCategories.FacebookAuth)(PSLog.Format(CommonLogCategories.FacebookAuth,
                "Refreshing the facebook token"));
            // The refreshed token is not trusted directly; it goes through the same cancellation
            // and expiry checks.
            FBWrapper.RefreshCurrentAccessToken(fbresult => ValidateTokenResult(fbresult.AccessToken, fbresult, onSuccess, onError));
        }

        /// <summary>
        /// Always starts from WithInitializedSDK, so a caller does not need to initialise the SDK
        /// first. A failed init is reported through onError rather than by throwing.
        /// </summary>
        public static void WithLoggedInAccount(Action<AccessToken> onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            WithInitializedSDK(
                ok =>
                {
                    if (!ok)
                    {
                        onError(TalsavikCredentials.Error.PlatformError(
                            "Error initializing the facebook SDK"));
                        return;
                    }

                    if (FacebookController.IsLoggedIn)
                    {
                        // A logged-in session can still have an empty token string;
                        // WithValidAccessToken attempts a refresh in that case.
                        WithValidAccessToken(
                            tokenOk =>
                            {
                                if (tokenOk)
                                {
                                    // A failure to fetch app info is only logged and does not
                                    // block sign-in. onSuccess receives
                                    // AccessToken.CurrentAccessToken, not a token object passed
                                    // down this chain.
                                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController
                                        .RequestFacebookAppInfo(
                                            infoOk =>
                                            {
                                                if (!infoOk)
                                                {
                                                    PSLog.E(CommonLogCategories.Facebook)(PSLog.Format(
                                                                                              CommonLogCategories.Facebook,
                                                                                              "Couldn't get app info. Some functionality won't be working as expected."));
                                                }
                                                onSuccess(AccessToken.CurrentAccessToken);
                                            });
                                }
                                else
                                {
                                    PSLog.E(CommonLogCategories.Facebook)(PSLog.Format(
                                                                              CommonLogCategories.Facebook,
                                                                              "Couldn't get a valid access token."));
                                    PSLog.E(CommonLogCategories.Facebook)(PSLog.Format(
                                                                              CommonLogCategories.Facebook,
                                                                              "Couldn't get app info. Some functionality won't be working as expected."));
                                    onError(TalsavikCredentials.Error.PlatformError("Couldn't get a valid access token."));
                                }
                            });
                    }
                    else
                    {
                        PSLog.L(CommonLogCategories.FacebookAuth)(
                            PSLog.Format(CommonLogCategories.FacebookAuth, "Logging into facebook"));
                        // Not logged in: a login with the configured permissions is started, and
                        // its result is validated the same way as a refresh.
                        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController.Login(
                            BaseSettings<ProjectSettings>.GetInstance().FacebookSettings.LoginPermissions, 
                            true,
                            fbresult => ValidateTokenResult(fbresult.AccessToken, fbresult, onSuccess, onError));
                    }
                });
        }

        static void WithValidAccessToken(Action<bool> Callback)
        {
            // Only an empty token triggers a refresh. A non-empty token reports true without any
            // expiry check, and details of a refresh error are dropped in favour of false.
            if (string.IsNullOrEmpty(FacebookController.AccessToken))
            {
                TryRefreshToken((token) => Callback(true), (error) => Callback(false));
            }
            else
            {
                Callback(true);
            }
        }

        /// <summary>
        /// Gets the talsavik credentials
        /// </summary>
        /// <param name="token">The previous facebook token</param>
        /// <param name="onSuccess">Callback that will be called when the process is successful</param>
        /// <param name="onError">Callback that will be called when there was some problem in the process</param>
        public static void RequestCredentials(AccessToken token, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            // Passes a null talsavikToken, so no link parameter is added; MatchFacebookAccount
            // supplies one to tie the Facebook account to an existing token.
            RequestCredentials(token, null, onSuccess, onError);
        }

        public static void MatchFacebookAccount(AccessToken token, string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            RequestCredentials(token, talsavikToken, onSuccess, onError);
        }

        static void RequestCredentials(AccessToken token, string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError)
        {
            // The first attempt may retry once after a token refresh.
            RequestCredentials(token, talsavikToken, onSuccess, onError, true);
        }

        static void RequestCredentials(AccessToken token, string talsavikToken, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError, bool canRetry)
        {
            var host = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost;
            var exp = token.ExpirationTime;
            PSLog.L(CommonLogCategories.FacebookAuth)(PSLog.Format(CommonLogCategories.FacebookAuth, "Token expiration date: {0}", exp));
            // The expiration sent is one year after the token's expiration. Year 9999 is mapped to
            // long.MaxValue because AddYears(1) on a year-9999 DateTime would throw
            // ArgumentOutOfRangeException.
            var timestamp = exp.Year != 9999 ? exp.AddYears(1).GetStraightOuttaComptom() : long.MaxValue;
            var url = string.Format("{0}/facebook/game/token/{1}/{2}/?appId={3}", host, token.TokenString, timestamp, FacebookController.AppId);
            // Extra parameters are appended before the optional talsavikToken, so the link
            // parameter is added to a URL that already has a query string.
            url = BaseAuthentication.ExtraParams.AddToUrl(url);

            if (!string.IsNullOrEmpty(talsavikToken))
            {
                url = url.BuildURL(new Dictionary<string, string>
                {
                    {"talsavikToken", talsavikToken}
                });
            }

            BaseAuthentication.LogSecret(CommonLogCategories.FacebookAuth, "Credentials", url);
            PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance().Get(url, response =>
            {
                // On an HTTP error, the token is refreshed and the request repeated once with
                // canRetry false. A second HTTP error goes to onError as HTTPError, and a refresh
                // failure passes its own error straight through.
                if (response.HasError && canRetry)
                {
                    TryRefreshToken(newToken =>
                        RequestCredentials(newToken, talsavikToken, onSuccess, onError, false),
                        credentialsError => onError(credentialsError));
                }
                else if (response.HasError)
                {
                    onError(TalsavikCredentials.Error.HTTPError(response.Error));
                }
                else
                {
                    // A response without an HTTP error can still carry a server error; Parse
                    // decides whether onError or onSuccess runs.
                    TalsavikCredentials.Parse(response.Data)
                        .Match(error => onError(error), credentials => onSuccess(credentials));
                }
            }, 30);
        }
    }
}
