/*
 * Implements IFB by forwarding calls and properties to the static FB and AccessToken classes of
 * the Facebook Unity SDK, so callers can use it through an instance. Most members pass their
 * arguments through unchanged. ShareLink first forces the web share dialog. GetAppLink logs the
 * raw deep-link result, extracts a Uri from TargetUrl or from the url field of the raw JSON, and
 * gives the callback that Uri, or null when parsing fails. Results arrive through SDK callbacks,
 * so login, share and graph calls return before they complete.
 */
using Facebook.Unity;
using Facebook.Unity.Settings;
using UnityEngine.CrashLog;
using TaldaRio.Extensions;

namespace TaldaRio.FacebookSDK
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class FBUnityWrapper : IFB
    {
        public FBUnityWrapper () {}

        public bool IsLoggedIn
        {
            get
            {
                return FB.IsLoggedIn;
            }
        }

        public bool IsInitialized
        {
            get
            {
                return FB.IsInitialized;
            }
        }

        public string TokenString
        {
            get
            {
                return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.TokenString : string.Empty;
            }
        }

        public string UserId
        {
            get
            {
                // Unlike TokenString, UserId and Permissions read the current token without a null
                // check, so call them only after a successful login.
                return AccessToken.CurrentAccessToken.UserId;
            }
        }

        public IEnumerable<string> Permissions
        {
            get
            {
                return AccessToken.CurrentAccessToken.Permissions;
            }
        }

        public string GraphApiVersion
        {
            get
            {
                return FB.GraphApiVersion;
            }
            set
            {
                FB.GraphApiVersion = value;
            }
        }

        public void Init
        (
            string appId,
            string clientToken = null,
            bool cookie = true,
            bool logging = true,
            bool status = true,
            bool xfbml = false,
            bool frictionlessRequests = true,
            string authResponse = null,
            string javascriptSDKLocale = "en_US",
            HideUnityDelegate onHideUnity = null,
            InitDelegate onInitComplete = null,
            System.Action onDeepLinkArrived = null
        )
        {
            // FB.Init completes asynchronously; onInitComplete signals when IsInitialized has
            // become true.
            FB.Init( appId , clientToken , cookie , logging , status , xfbml , frictionlessRequests , authResponse , javascriptSDKLocale , onHideUnity , onInitComplete );
        }

        public void ActivateApp()
        {
            FB.ActivateApp();
        }

        public void LogInWithPublishPermissions( IEnumerable<string> scope , FacebookDelegate<ILoginResult> callback ) {
            FB.LogInWithPublishPermissions( scope , callback );
        }

        public void LogInWithReadPermissions( IEnumerable<string> scope , FacebookDelegate<ILoginResult> callback ) {
            FB.LogInWithReadPermissions( scope , callback );
        }

        public void LogOut()
        {
            FB.LogOut();
        }

        public void AppRequest
        (
            string message,
            IEnumerable<string> to = null,
            IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null,
            int? maxRecipients = null,
            string data = "",
            string title = "",
            FacebookDelegate<IAppRequestResult> callback = null )
        {
            FB.AppRequest( message , to , filters , excludeIds , maxRecipients , data , title , callback );
        }

        public void ShareLink
        (
            Uri contentURL = null,
            string contentTitle = "",
            string contentDescription = "",
            Uri photoURL = null,
            FacebookDelegate<IShareResult> callback = null
        )
        {
            // The mode is set to WEB before every share, so ShareLink uses the web dialog on
            // mobile whatever mode was set earlier.
            FB.Mobile.ShareDialogMode = ShareDialogMode.WEB;

            FB.ShareLink( contentURL , contentTitle , contentDescription , photoURL , callback );
        }

        public void FeedShare
        (
            string toId = "",
            Uri link = null,
            string linkName = "",
            string linkCaption = "",
            string linkDescription = "",
            Uri picture = null,
            string mediaSource = "",
            FacebookDelegate<IShareResult> callback = null
        )
        {
            FB.FeedShare( toId , link , linkName , linkCaption , linkDescription , picture , mediaSource , callback );
        }

        public void API(
            string query,
            HttpMethod method,
            FacebookDelegate<IGraphResult> callback = null,
            IDictionary<string, string> formData = null
        )
        {
            FB.API( query , method , callback , formData );
        }

        public void GetAppLink( Action<Uri> onParsed )
        {
            FB.GetAppLink( fbResult =>
            {
                // The target URL and raw result are logged before any parsing, so a failed parse
                // still leaves the raw data in the log.
                PSLog.L( CommonLogCategories.FacebookDeepLink , true )( PSLog.Format( CommonLogCategories.FacebookDeepLink , "Deep link received. TargetUrl:{0} RawResult:{1}" , fbResult.TargetUrl , fbResult.RawResult ) );
                try
                {
                    Uri uri = null;
                    // With an empty TargetUrl, RawResult is cast to string and parsed by
                    // FromJSONString. Its url entry, defaulting to null, is then passed to
                    // UriUtils.TryParseUri, with each step chained through NullChain.
                    if(String.IsNullOrEmpty( fbResult.TargetUrl ))
                    {
                        uri = ((string)fbResult.RawResult).FromJSONString().NullChain( ( System.Collections.Hashtable json ) => json.GetOrDefault<string>( "url" , null ) ).NullChain( (string str) => UriUtils.TryParseUri( str ) );
                    }
                    else
                    {
                        // A non-empty TargetUrl goes through the same UriUtils.TryParseUri step
                        // directly.
                        uri = fbResult.TargetUrl.NullChain( ( string str ) => UriUtils.TryParseUri( str ) );
                    }
                    PSLog.L( CommonLogCategories.FacebookDeepLink , true )( PSLog.Format( CommonLogCategories.FacebookDeepLink , "Parsed deep link: {0}" , uri ) );
                    // onParsed runs inside the try, so an exception thrown by the callback itself
                    // is caught and logged, and leads to a second call with null.
                    onParsed( uri );
                }
                catch(Exception ex)
                {
                    // Any failure, including a RawResult that is not a string, is logged with the
                    // SDK error and reported as null, so the caller still gets an answer.
                    PSLog.E( CommonLogCategories.FacebookDeepLink , true )( PSLog.Format( CommonLogCategories.FacebookDeepLink , "Deep fbResult:{0} Exception:{1}" , fbResult.Error , ex ) );
                    onParsed(null);
                }
            } );
        }

        public void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback)
        {
            // Token refresh goes through FB.Mobile, the SDK's mobile-specific API.
            FB.Mobile.RefreshCurrentAccessToken(callback);
        }
    }
}
