/*
 * Presents the Facebook Unity SDK's stored settings as an IFacebookSettings instance. AppId comes
 * from ProjectSettings.GetFacebookAppId. Every other property reads straight through to the static
 * FacebookSettings, and the list and index properties also write to it, so all instances share one
 * state and nothing is cached here.
 */
using Facebook.Unity.Settings;
using UnityEngine;
using System.Collections.Generic;

namespace TaldaRio.FacebookSDK
{
    public class FBUnitySettingsWrapper : IFacebookSettings
    {
        public FBUnitySettingsWrapper()
        {
        }

        public string AppId
        {
            get
            {
                return ProjectSettings.GetFacebookAppId();
            }
        }
        
        public string ClientToken
        {
            get
            {
                return FacebookSettings.ClientToken;
            }
        }

        public bool Cookie 
        {
            get
            {
                return FacebookSettings.Cookie;
            }
        }

        public bool FrictionlessRequests
        {
            get
            {
                return FacebookSettings.FrictionlessRequests;
            }
        }

        public bool Logging
        {
            get
            {
                return FacebookSettings.Logging;
            }
        }

        public bool Status
        {
            get
            {
                return FacebookSettings.Status;
            }
        }

        public bool Xfbml
        {
            get
            {
                return FacebookSettings.Xfbml;
            }
        }   

        public List<string> AppIds
        {
            get 
            {
                return FacebookSettings.AppIds;
            }
            set
            {
                FacebookSettings.AppIds = value;
            }
        }    

        public List<string> AppLabels
        {
            get 
            {
                return FacebookSettings.AppLabels;
            }
            set
            {
                FacebookSettings.AppLabels = value;
            }
        }    

        public List<IUrlSchemes> AppLinkSchemes
        {
            get 
            {
                // Each SDK UrlSchemes entry is wrapped in a new FBUrlSchemes on every read, so the
                // returned list is a new list; adding or removing entries has no effect until it
                // is assigned back through the setter.
                return FacebookSettings.AppLinkSchemes.ConvertAll<IUrlSchemes>( (FacebookSettings.UrlSchemes x) => new FBUrlSchemes( x.Schemes ) );
            }
            set
            {
                // Writing converts the other way, building new SDK UrlSchemes from each entry's
                // Schemes; a null value throws when ConvertAll is called on it.
                FacebookSettings.AppLinkSchemes = value.ConvertAll( ( IUrlSchemes x ) => new FacebookSettings.UrlSchemes( x.Schemes ) );
            }
        }    

        public List<string> ClientTokens
        {
            get 
            {
                return FacebookSettings.ClientTokens;
            }
            set
            {
                FacebookSettings.ClientTokens = value;
            }
        }    

        public int SelectedAppIndex
        {
            get 
            {
                return FacebookSettings.SelectedAppIndex;
            }
            set
            {
                // No range check is made here; the value goes straight to FacebookSettings.
                FacebookSettings.SelectedAppIndex = value;
            }
        }
    }
}
