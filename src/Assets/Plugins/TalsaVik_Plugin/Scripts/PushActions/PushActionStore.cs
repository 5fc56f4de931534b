/*
 * Opens the currency packs for the currency named in a push message, but only outside the login
 * scene. CanBeProcessed and IsValid apply the same scene and location rules as the buy-item
 * action.
 */
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionStore : PushAction
    {
        public PushActionStore(PushMessage message)
            : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            // In the login scene, Error is returned without reading the data.
            if (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsLogin)
            {
                int value = message.Data.GetInt("currency", -1);
                // If FromInt returns null, whatever the number, a warning is logged and Error is
                // returned instead of a request.
                CurrencyType? currency = CurrencyTypeConv.FromInt(value);
                if (currency != null)
                {
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestCurrencyPacks((CurrencyType) currency);
                    return PushMessage.PushActionResult.Success;
                }
                else
                {
                    Debug.LogWarning(string.Format("Failed to execute PushActionStore. Invalid currency: {0}", value));
                }
            }

            return PushMessage.PushActionResult.Error;
        }

        public override bool CanBeProcessed()
        {
            return base.CanBeProcessed() && !PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsLogin;
        }
            
        public override bool IsValid()
        {
            // Accepted when Location has bit 2 or bit 4 set.
            return base.IsValid() && (CheckLocation(2) || CheckLocation(4));
        }
    }
}
