/*
 * Attaches a notification badge to a corner-menu button and keeps its count in step with the
 * current scene. On start, the button subscribes to the scene's unread-count and
 * notification-update events. It then clones the scene's badge template under itself near a top
 * corner of its sprite and asks the scene to update notifications. Each update and each
 * corner-menu expand reads the count from GetNotificationNumber, which returns 0 here. The badge
 * shows only when that count is above zero.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class NotificationsButton : CornerMenuButton
    {
        public bool NotificationsAtRight = true;

        public NotificationIcon NotifyIcon
        {
            get;
            private set;
        }

        protected override void OnAwake()
        {
            base.OnAwake();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Removing before adding keeps a repeated OnStart from registering the same handler
            // twice.
            Node.CurrentScene.OnGatherUnreadCount -= GetUnreadCount;
            Node.CurrentScene.OnGatherUnreadCount += GetUnreadCount;

            Node.CurrentScene.OnNoticicationsUpdated -= UpdateNotificationCount;
            Node.CurrentScene.OnNoticicationsUpdated += UpdateNotificationCount;
                    
            if (Node.CurrentScene.NotifyIconTemplate != null)
            {
                var notifyIconGO = Instantiate(Node.CurrentScene.NotifyIconTemplate) as GameObject;
                notifyIconGO.name = name + "_NotifiationIconPosition";
                notifyIconGO.transform.parent = transform;
                if (CurrentSprite != null)
                {
                    var bouns = CurrentSprite.GetBounds();
                    
                    // Insets the badge 10 units from the sprite's top-right or top-left corner, as
                    // NotificationsAtRight chooses.
                    notifyIconGO.transform.localPosition = new Vector3(NotificationsAtRight ? bouns.max.x - 10.0f : bouns.min.x + 10.0f, bouns.max.y - 10.0f, 0);
                }
                notifyIconGO.SetSortingLayerRecursively(this.GetSortingLayer());
                // Puts the badge on the button's layer and raises its order by the button's order
                // plus 5, so it sorts after the button.
                notifyIconGO.IncSortingOrderRecursively((this.GetSortingOrder() + 5));

                NotifyIcon = notifyIconGO.GetComponent<NotificationIcon>();
            }

            CurrentScene.UpdateNotifications();
        }

        public override void OnCornerMenuExpand(bool expand)
        {
            base.OnCornerMenuExpand(expand);

            UpdateNotificationCount(CurrentScene.NotificationsCount);
        }

        /// <summary>
        /// The argument is not read; the count comes from GetNotificationNumber, and nothing
        /// changes while the button is inactive.
        /// </summary>
        public void UpdateNotificationCount(int newNotifications)
        {
            if (IsActive)
            {
                int count = GetNotificationNumber();

                if (NotifyIcon != null)
                {
                    NotifyIcon.SetActive(count > 0);
                    NotifyIcon.SetCount(count);
                }
            }
        }

        public int GetUnreadCount()
        {
            if (IsActive)
                return GetNotificationNumber();        
            return 0;
        }

        protected virtual int GetNotificationNumber()
        {
            return 0;
        }
    }
}
