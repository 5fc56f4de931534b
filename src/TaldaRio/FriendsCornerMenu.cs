/*
 * Corner button that opens the friend list and badges received friend notifications, both only
 * when the friends feature is on; otherwise the count is 0.
 */
using UnityEngine;
using TaldaRio;

namespace TaldaRio
{
    public class FriendsCornerMenu : NotificationsButton
    {
        protected override void NotifyTouched()
        {
            base.NotifyTouched();

            if (GameClient.GetInstance().FeaturesFriends())
            {
                FriendListManager.GetInstance().WidgetFriendList.ShowWidget();
            }
        }

        protected override int GetNotificationNumber()
        {
            return GameClient.GetInstance().FeaturesFriends() ? FriendListManager.GetInstance().ReceivedNotificationsCount : 0;
        }
    }
}
