/*
 * Shows a header and a list of friend-notification rows for one FriendsNotificationType, which is
 * set in the inspector. PostSpawn hands that type to every spawned row. UpdateHeader sets the
 * title, the count badge and the header sprites. LayoutFinished sizes a background behind the rows
 * once the layout completes. That handler is subscribed in OnAwake and removed in OnDie.
 */
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
	[UIWidget(null, null, false, true)]
    public class FriendsNotificationSection : NotificationSection<UserNotifcationListProvider, FriendsNotificationElement>
	{
        [Header("Notification Section")]
        public FriendsNotificationType NotificationType = FriendsNotificationType.Received;

        private tk2dBaseSprite ArrowSprite;
        private tk2dBaseSprite LeftSprite;
        private tk2dBaseSprite RightSprite;
        private tk2dTextMesh HeaderLabel;

        private NotificationIcon NotificationIcon;

        private tk2dSlicedSprite ContentBackground;


        /// <summary>
        /// Member names become parts of localization keys here and in the rows, so renaming one
        /// changes which keys are looked up.
        /// </summary>
        public enum FriendsNotificationType
        {
            Received,
            Sent,
            Blocked
        }

        public void Init(WidgetFriendList friendList)
        {

        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Removing before adding keeps a single subscription even if OnAwake runs more than
            // once.
            OnLayoutFinished -= LayoutFinished;
            OnLayoutFinished += LayoutFinished;
        }

        protected override void OnReset()
        {
            base.OnReset();

            PropagateTouch = true;
        }

        protected override void OnDie()
        {
            base.OnDie();

            OnLayoutFinished -= LayoutFinished;
        }

        protected override void CacheUiElements()
        {
            base.CacheUiElements();

            ArrowSprite = GetChildBaseSprite("ArrowSprite");
            LeftSprite = GetChildBaseSprite("LeftSprite");
            RightSprite = GetChildBaseSprite("RightSprite");
            ContentBackground = GetChildWidget<tk2dSlicedSprite>("ContentBackground");
            // Stays hidden until LayoutFinished finds at least one row.
            ContentBackground.SetActive(false);
            ContentBackground.color = NotificationType == FriendsNotificationType.Blocked ? new Color32(51, 51, 51, 255) : new Color32(237, 237, 237, 255);
            NotificationIcon = GetChildWidget<NotificationIcon>("NotificationIcon");
            HeaderLabel = GetChildLabel("LabelHeader");
            HeaderLabel.color = NotificationType == FriendsNotificationType.Blocked ? new Color32(51, 51, 51, 255) : new Color32(102, 102, 102, 255);

        }

        protected override void UpdateElements()
        {
            base.UpdateElements();
        }

        override protected void UpdateHeader()
        {
            base.UpdateHeader();

            // The key comes from the enum name, for example Sent gives "Friends.Requests.Sent".
            HeaderLabel.text = Locales.Instance.Get(string.Format("Friends.Requests.{0}", NotificationType.ToString()));

            if (NotificationType == FriendsNotificationType.Blocked)
            {
                NotificationIcon.SetActive(false);
                ArrowSprite.SetActive(false);
                LeftSprite.SetActive(true);
                RightSprite.SetActive(true);
            }
            else
            {
                NotificationIcon.SetActive(true);
                // The badge shows 0 when no data provider is bound.
                NotificationIcon.SetCount(Data == null ? 0 : Data.Count());
                ArrowSprite.SetActive(true);
                // The Sent arrow is rotated 180 degrees and the Received arrow is left at 0.
                ArrowSprite.transform.localRotation = Quaternion.Euler(0f, 0f, NotificationType == FriendsNotificationType.Sent ? 180 : 0);
                LeftSprite.SetActive(false);
                RightSprite.SetActive(false);
            }
        }

        void LayoutFinished(NotificationSection<UserNotifcationListProvider, FriendsNotificationElement> screen)
        {
            if (Data.Count() > 0)
            {
                Bounds bounds = Content.GetMaxBounds();

                // Centers the background on the rows' combined bounds, shifted down one row
                // spacing, and keeps its width. The height adds two spacings, so bounds 3 high
                // with spacing 0.1 give 3.2.
                ContentBackground.transform.position = bounds.center + new Vector3(0, -ContentGridLayout.RowSpacing, 0);
                ContentBackground.dimensions = new Vector2(ContentBackground.dimensions.x, bounds.size.y + ContentGridLayout.RowSpacing * 2);
                ContentBackground.SetActive(true);
            }
            else
            {
                ContentBackground.SetActive(false);
            }
        }

        protected override FriendsNotificationElement PostSpawn(FriendsNotificationElement item)
        {
            // The type is given before base.PostSpawn runs, so the row carries it from the start.
            item.UpdateButtonState(NotificationType);
            return base.PostSpawn(item);
        }


    }
}
