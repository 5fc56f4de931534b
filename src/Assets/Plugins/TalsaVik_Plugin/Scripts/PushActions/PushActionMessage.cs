/*
 * Shows a push message's title and text either as an info toast or as a system popup, chosen by
 * the "toast" flag in the message data. For a popup, the callback and consume steps wait for
 * OnAccepted. The overrides therefore report auto-callback and consume-on-process only for toasts.
 */
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionMessage : PushAction
    {
        public PushActionMessage(PushMessage message)
            : base(message)
        {

        }

        public override PushMessage.PushActionResult Execute()
        {
            string text = message.GetMessage();
            string title = message.GetTitle();
            bool toast = message.Data.GetBool("toast", false);

            if (toast)
            {
                MessageToastData toastData = new MessageToastData(MessageToastData.MessageType.Info, title, text, 3, null);
                PersistentSingleton<ToastManager, ReuseGameObject>.Instance.AddNewToastData(toastData);
            }
            else
            {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OpenPopup<PopupSystem>(delegate (PopupSystem p)
                {
                    p.Init(text, PopupSystem.CustomType.SimpleMessage, title, false, OnAccepted);
                });
            }

            return PushMessage.PushActionResult.Success;
        }

        /// <summary>
        /// Runs when the popup closes. A declined popup leaves the message unconsumed and its
        /// callback uncalled.
        /// </summary>
        private void OnAccepted(bool accepted, bool remember)
        {
            if (accepted)
            {
                if (message.ShouldCallBack)
                {
                    message.ExecuteCallback();
                }

                message.Consume();
            }
        }

        /// <summary>
        /// Popups return false here because OnAccepted runs the callback itself.
        /// </summary>
        public override bool IsAutoCallback()
        {
            return base.IsAutoCallback() && message.Data.GetBool("toast", false);
        }

        public override bool ConsumeOnProcess()
        {
            return base.IsAutoCallback() && message.Data.GetBool("toast", false);
        }
    }
}
