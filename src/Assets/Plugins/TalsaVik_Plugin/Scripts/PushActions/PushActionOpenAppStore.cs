/*
 * Opens the app store page for the "id" in a push message's data. A missing or empty id logs a
 * warning and returns Error.
 */
using System;

using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionOpenAppStore : PushAction
    {
		public PushActionOpenAppStore(PushMessage message)
            : base(message)
		{
		}

		public override PushMessage.PushActionResult Execute()
		{
            string itemId = message.Data.GetString("id", String.Empty);

            if (!string.IsNullOrEmpty(itemId))
            {
                // Utils.OpenAppStore receives the id exactly as sent.
                Utils.OpenAppStore(itemId);
                return PushMessage.PushActionResult.Success;
            }
            else
            {
                Debug.LogWarning(string.Format("Failed to execute PushActionOpenAppStore. No id defined."));
            }

            return PushMessage.PushActionResult.Error;
		}
    }
}
