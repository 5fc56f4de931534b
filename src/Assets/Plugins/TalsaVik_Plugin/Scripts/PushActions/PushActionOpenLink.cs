/*
 * Opens the "url" from a push message's data with Application.OpenURL. A missing or empty url logs
 * a warning and returns Error.
 */
using System;

using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionOpenLink : PushAction
    {
        public PushActionOpenLink(PushMessage message)
            : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            string url = message.Data.GetString("url", String.Empty);

            if (!string.IsNullOrEmpty(url))
            {
                // The url goes through unchanged and must already be complete for the platform to
                // open it.
                Application.OpenURL(url);
                return PushMessage.PushActionResult.Success;
            }
            else
            {
                Debug.LogWarning(string.Format("Failed to execute PushActionOpenLink. No url defined."));
            }

            return PushMessage.PushActionResult.Error;
        }
    }
}
