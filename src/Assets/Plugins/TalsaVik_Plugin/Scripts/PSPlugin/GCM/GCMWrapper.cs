/*
 * Forwards push registration and notification settings to a static Java class over Unity's Android
 * bridge. Each method opens an AndroidJavaClass for CLASS_NAME, makes one static call and disposes
 * it, so no C# state is shared between calls.
 */
using System;

using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class GCMWrapper
    {
        private const string CLASS_NAME = "unity.talsavik.com.psplugin.gcm.PSGcmWrapper";

        private const string FAKE_DEVICE_ID = "FAKE_DEVICE_ID";

        public GCMWrapper()
        {
        }

        /// <summary>
        /// Skips Java and returns false when CheckPlayServices fails. Otherwise it joins the sender
        /// ids with commas, so ("12","34") becomes "12,34", calls Java Register, and hands its
        /// string result to the callback before returning true.
        /// </summary>
        public static bool Register(Action<string> OnRegisterCallback, params string[] senderId)
        {
            if (PSPluginController.CheckPlayServices())
            {
                using (var pluginclass = new AndroidJavaClass(CLASS_NAME))
                {
                    string ids = string.Join(",", senderId);
                    var result = pluginclass.CallStatic<string>("Register", ids);

                    if (OnRegisterCallback != null)
                    {
                        OnRegisterCallback(result);
                    }

                    return true;
                }
            }

            return false;
        }

        public static void Unregister()
        {
            using (var pluginclass = new AndroidJavaClass(CLASS_NAME))
            {
                pluginclass.CallStatic("Unregister");
            }
        }

        /// <summary>
        /// Chooses between two separate Java methods rather than passing the flag to Java.
        /// </summary>
        public static void EnableNotifications(bool enbale)
        {
            using (var pluginclass = new AndroidJavaClass(CLASS_NAME))
            {
                if (enbale)
                {
                    pluginclass.CallStatic("EnableNotifications");
                }
                else
                {
                    pluginclass.CallStatic("DisableNotifications");
                }
            }
        }

        public static void SetLastIDUser(string IDUser)
        {
            using (var pluginclass = new AndroidJavaClass(CLASS_NAME))
            {
                pluginclass.CallStatic("SetLastIDUser", IDUser);
            }
        }
    }
}
