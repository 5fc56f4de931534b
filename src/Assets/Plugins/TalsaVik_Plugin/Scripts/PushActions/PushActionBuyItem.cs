/*
 * Starts an in-game purchase named by a push message, but only outside the login scene. The
 * "system" value in the message data picks the payment singleton, and "item" names the product.
 * CanBeProcessed and IsValid let the caller skip the action when it cannot run.
 */
using System;

using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionBuyItem : PushAction
    {
        public PushActionBuyItem(PushMessage message)
            : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            // Returns Error in the login scene, matching CanBeProcessed.
            if (!PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsLogin)
            {
                string item = message.Data.GetString("item", String.Empty);
                if (!string.IsNullOrEmpty(item))
                {
                    // A missing system reads as -1 and falls to the default branch, which returns
                    // Error.
                    int system = message.Data.GetInt("system", -1);

                    try
                    {
                        switch (system)
                        {
                            case 0:
                                // System 0 wraps the item id in a GenericProduct for
                                // PlatformPayments.
                                PlatformPayments.GenericProduct genericItem = new PlatformPayments.GenericProduct(item);
                                PersistentSingleton<PlatformPayments, HideInHierarchy>.Instance.BeginPurchase(genericItem, null, null, null, false);
                                break;

                            // Fortumo
                            case 1:
                                FortumoPayments.Coins sendItem = new FortumoPayments.Coins();
                                PersistentSingleton<FortumoPayments, HideInHierarchy>.Instance.BeginPurchase(sendItem, null, null, null, false);
                                break;

                            default:
                                return PushMessage.PushActionResult.Error;
                        }

                        // Success is returned once BeginPurchase returns without throwing.
                        return PushMessage.PushActionResult.Success;
                    }
                    catch (Exception x)
                    {
                        // An exception from either payment singleton is logged, and the method
                        // falls through to Error.
                        Debug.LogError(string.Format("Can not process buy item push message, paymemt system '{0}' not supported: {1}", system, x));
                    }
                }
                else
                {
                    Debug.LogWarning(string.Format("Failed to execute PushActionBuyItem. No item defined."));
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
            // Valid when the message Location has bit 2 or bit 4 set. For example, Location 4
            // passes and Location 1 fails.
            return base.IsValid() && (CheckLocation(2) || CheckLocation(4));
        }
    }
}
