/*
 * Posts a push message's payload as a form to the "url" in the message data. The form also carries
 * game and user identifiers and the message UUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionServerAction : PushAction
    {
        public PushActionServerAction(PushMessage message)
            : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            string url = message.Data.GetString("url", String.Empty);

            if (!string.IsNullOrEmpty(url))
            {
                // Get the payload
                Hashtable payload = message.Data.GetHash("payload", null);
                if (payload == null)
                {
                    // A missing payload becomes an empty table, so the form still carries a
                    // payload field.
                    payload = new Hashtable();
                }

                // Build the post data
                Dictionary<string, string> postData = new Dictionary<string, string>();
                // The whole payload is sent as one JSON string field rather than as separate form
                // fields.
                postData.Add("payload", payload.ToJSONString());
                postData.Add("gameName", ProjectSettings.GetGameName());
                postData.Add("gameVersion", ProjectSettings.GetGameVersion().ToString());
                postData.Add("idVideoGame", ProjectSettings.GetGameId().ToString());
                postData.Add("idUser", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser.ToString());
                postData.Add("uuid", message.UUID);

                // The outcome of the request does not affect what Execute returns.
                PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.SendForm(url, postData, null, 30f);
            }
            else
            {
                Debug.LogWarning(string.Format("Failed to execute PushActionServerAction. No url defined."));
            }

            return PushMessage.PushActionResult.Success;
        }
    }
}
