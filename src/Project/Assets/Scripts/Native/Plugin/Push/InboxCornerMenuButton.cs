/*
 * Corner menu button whose badge number is the plugin inbox's unread count; on touch it runs the
 * base handling first and then opens the inbox in the current scene.
 */
using TaldaRio;

namespace PriroVio
{
    public class InboxCornerMenuButton : NotificationsButton
    {
        protected override void NotifyTouched()
        {
            base.NotifyTouched();

            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OpenInbox();
        }

        protected override int GetNotificationNumber()
        {
            return PersistentSingleton< PSPluginController, ShowInHierarchy >.Instance.InboxController.UnreadCount;
        }
    }
}
