/*
 * Shows a system popup with the push title and text, asking whether to join the match named in the
 * message's "psMatch" field. On acceptance it requests that room match from GameClient.
 */
using System;

using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionPlayMatch : PushAction
    {
        /// <summary>
        /// Kept from Execute so that OnAccepted, which runs later, still has the match id.
        /// </summary>
        private string psMatch;

        public PushActionPlayMatch(PushMessage message)
            : base(message)
        {
        }

        public override PushMessage.PushActionResult Execute()
        {
            string text = message.GetMessage();
            string title = message.GetTitle();

            psMatch = message.Data.GetString("psMatch", String.Empty);

            // Without a match id, no popup opens and Error is returned.
            if (string.IsNullOrEmpty(psMatch))
            {
                return PushMessage.PushActionResult.Error;
            }

            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OpenPopup<PopupSystem>(delegate (PopupSystem p)
            {
                p.Init(text, PopupSystem.CustomType.SimpleMessage, title, false, OnAccepted);
            });

            return PushMessage.PushActionResult.Success;
        }

        private void OnAccepted(bool accepted, bool remember)
        {
            if (accepted)
            {
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestRoomMatch(psMatch);
            }
        }
    }
}
