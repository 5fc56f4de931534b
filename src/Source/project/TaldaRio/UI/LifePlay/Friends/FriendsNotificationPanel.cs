/*
 * Scroll panel that lays out received, sent and blocked friend-request sections in a grid and
 * keeps a top notification icon's count current. Init subscribes to tab changes and registers the
 * panel with the manager's three request lists. It refreshes the count, then binds each section to
 * its list and relayouts the grid whenever any section finishes its layout. The first time the tab
 * becomes active, it asks the manager for friend requests, and also for the blocked list if that
 * has not been initiated. Updated and SetData both refresh the count through
 * UpdateNotificationCount.
 */
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
    [RequireComponent(typeof(TabContent))]
    [UIWidget(null, null, false, true)]
    public class FriendsNotificationPanel : ScrollRegion
    {
        private TabContent tabContent;
        private GridLayout gridLayout;

        private FriendsNotificationSection receivedNotifications;
        private FriendsNotificationSection sentNotifications;
        private FriendsNotificationSection blockedNotifications;

        /// <summary>
        /// Cleared on the first activation, so the manager requests are sent only once per panel.
        /// </summary>
        private bool firstActivation = true;

        public NotificationIcon TopNotificationIcon;



        public void Init(WidgetFriendList friendList)
        {
            tabContent = this.GetOrAddComponent<TabContent>();
            tabContent.OnTabChanged += OnTabChanged;

            // The grid sits on the scroll content, so the sections placed there are what it
            // arranges.
            gridLayout = Content.GetOrAddComponent<GridLayout>();
            gridLayout.RowOrientation = GridLayout.Orientation.Horizontal;

            friendList.FriendListManager.ReceivedRequestList.Register(this);
            friendList.FriendListManager.SentRequestList.Register(this);
            friendList.FriendListManager.BlockedList.Register(this);

            // At this point the sections are not assigned yet, so the null check below skips the
            // blocked-section toggle on this first call.
            UpdateNotificationCount();

            receivedNotifications = GetChildWidget<FriendsNotificationSection>("ReceivedNotifications");
            receivedNotifications.SetData(friendList.FriendListManager.ReceivedRequestList);
            // Any section finishing its layout triggers a relayout of the whole grid; the section
            // passed in is not used.
            receivedNotifications.OnLayoutFinished = OnLayoutFinished;

            sentNotifications = GetChildWidget<FriendsNotificationSection>("SentNotifications");
            sentNotifications.SetData(friendList.FriendListManager.SentRequestList);
            sentNotifications.OnLayoutFinished = OnLayoutFinished;

            blockedNotifications = GetChildWidget<FriendsNotificationSection>("BlockedNotifications");
            blockedNotifications.SetData(friendList.FriendListManager.BlockedList);
            blockedNotifications.OnLayoutFinished = OnLayoutFinished;
        }

        void OnLayoutFinished(NotificationSection<UserNotifcationListProvider, FriendsNotificationElement> screen)
        {
            gridLayout.LayoutLater();
        }

        void OnTabChanged(bool active)
        {
            if (!active)
            {
                ScrollPositionVertical = 1f;
                Vector3 oldPosition = Content.localPosition;
                float yOffset = oldPosition.y * 0.787f;
                // This is the same reset used by the other tabs: the content goes to the top and
                // its y is scaled by 0.787, so y = 50 becomes 39.35.
                Content.localPosition = new Vector3(oldPosition.x, yOffset, oldPosition.z);
            }
            else if (firstActivation)
            {
                firstActivation = false;
                // The blocked list is requested only if it has not been initiated, while friend
                // requests are requested on every first activation.
                if (!FriendListManager.Instance.BlockedListInitiated)
                {
                    FriendListManager.Instance.RequestBlockedList();
                }
                FriendListManager.Instance.RequestFriendRequests();
            }
        }

        public void UpdateNotificationCount()
        {
            // Nothing is refreshed unless a current scene exists and the client reports that the
            // friends feature is enabled.
            if (Node.CurrentScene && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends())
            {

                if (TopNotificationIcon != null)
                {
                    TopNotificationIcon.SetCount(FriendListManager.Instance.ReceivedNotificationsCount);

                    // A count of 0 or less hides the icon; for example, a count of 3 shows it with
                    // the value 3.
                    if (FriendListManager.Instance.ReceivedNotificationsCount < 1)
                    {
                        TopNotificationIcon.SetActive(false);
                    }
                    else
                    {
                        TopNotificationIcon.SetActive(true);
                    }
                }
                if (blockedNotifications != null)
                {
                    // The blocked section is shown only while the manager's blocked list has at
                    // least one entry.
                    blockedNotifications.SetActive(FriendListManager.Instance.BlockedList.Count() > 0);
                }

                Node.CurrentScene.UpdateNotifications();
            }
        }



        override public void Updated()
        {
            // The base update runs first, and then the counts and the blocked-section visibility
            // are refreshed.
            base.Updated();

            UpdateNotificationCount();
        }

        public override UITypes.IDataBinding SetData(UITypes.IDataProvider provider)
        {
            // The count is refreshed before the base binds the new provider.
            UpdateNotificationCount();
            return base.SetData(provider);

        }
    }
}
