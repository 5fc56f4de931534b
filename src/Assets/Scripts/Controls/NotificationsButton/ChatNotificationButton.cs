/*
 * A notifications button tied to the current scene's chat widget. It looks the widget up at start,
 * toggles the full chat when touched, and reports unread messages only while a widget exists and
 * the button is active.
 */
using UnityEngine;
using TaldaRio;

namespace TaldaRio
{
    public class ChatNotificationButton : NotificationsButton
    {
        public WidgetChat OwnerChat { get; private set; }

        protected override void OnStart()
        {
            base.OnStart();

            OwnerChat = Node.CurrentScene.ChatWidget;
        }

        protected override void NotifyTouched()
        {
            base.NotifyTouched();

            if (OwnerChat != null)
            {
                OwnerChat.RequestToggleFullChat();
            }
        }

        protected override int GetNotificationNumber()
        {
            return OwnerChat && IsActive ? OwnerChat.UnreadMessages : 0;
        }
    }
}
