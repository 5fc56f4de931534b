/*
 * Renders one friend-request notification as a pooled row. After spawning it, the owning section
 * passes its FriendsNotificationType through UpdateButtonState. That stored type picks which
 * buttons UpdateElements shows, the text colors and the subtitle. It also picks the
 * FriendListManager call each button makes. The button handlers are wired once in CacheUiElements
 * but read notificationType when touched, so a reused row always acts on its current type.
 */
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;

namespace TaldaRio.UI.Friends
{
    [UIWidget("UICoreLib", "Friends", false, false)]
    [UIWidgetPooled(false, false, 10, -1, GameObjectPool.PoolBehaviorType.AutoGrow)]
    public class FriendsNotificationElement : NotificationElement<UserNotifcation>
    {
        private Avatar avatar;

        private Button butttonAccept;
        private Button buttonReject;
        private Button buttonBlock;

        private tk2dTextMesh labelRealName;
        private tk2dTextMesh labelDate;

        private GridLayout gridButtons;

        /// <summary>
        /// Holds Received, the first enum member, until UpdateButtonState sets it.
        /// </summary>
        private FriendsNotificationSection.FriendsNotificationType notificationType;

        protected override void CacheUiElements()
        {
            base.CacheUiElements();

            avatar = GetChildAvatar("Avatar");
            butttonAccept = GetChildButton("ButtonAccept");
            buttonReject = GetChildButton("ButtonReject");
            buttonBlock = GetChildButton("ButtonBlock");
            gridButtons = GetChildWidget<GridLayout>("GridButtons");

            labelRealName = GetChildLabel("LabelRealName");
            labelDate = GetChildLabel("LabelDate");

            butttonAccept.OnTouched = _ =>
            {
                // Accept only acts on received requests. UpdateElements also hides the button for
                // the other types.
                if (notificationType == FriendsNotificationSection.FriendsNotificationType.Received)
                {
                    FriendListManager.AcceptFriendRequest(Data.User.Id);
                }
            };

            buttonReject.OnTouched = _ =>
            {
                // On a received request this rejects it. On a sent request it deletes the user's
                // own request instead. On a blocked entry it does nothing.
                if (notificationType == FriendsNotificationSection.FriendsNotificationType.Received)
                {
                    FriendListManager.RejectFriendRequest(Data.User.Id);
                }
                else if (notificationType == FriendsNotificationSection.FriendsNotificationType.Sent)
                {
                    FriendListManager.DeleteFriendRequest(Data.User.Id);
                }
            };

            buttonBlock.OnTouched = _ =>
            {
                if (notificationType == FriendsNotificationSection.FriendsNotificationType.Received ||
                    notificationType == FriendsNotificationSection.FriendsNotificationType.Blocked)
                {
                    // The second argument is true for a received request and false for an already
                    // blocked user.
                    FriendListManager.HandleBlockFriend(Data.User.Id, notificationType == FriendsNotificationSection.FriendsNotificationType.Received);
                }
            };
        }

        public virtual void UpdateButtonState(FriendsNotificationSection.FriendsNotificationType type)
        {
            // Only stores the type. The buttons and labels change on the next UpdateElements.
            notificationType = type;
        }

        protected override void UpdateElements()
        {
            base.UpdateElements();

            // Uses a fixed scale of 0.496 and a fixed offset. The sorting order is one below the
            // avatar's current order.
            avatar.InitImage(Data.User.Id,
                             0.496f,
                             0.496f,
                             0f,
                             new Vector3(0, -0.46f),
                             avatar.GetSortingLayer(),
                             avatar.GetSortingOrder() - 1);

            // Received shows all three buttons, Sent shows only Reject, and Blocked shows only
            // Block. The grid layout then packs the buttons that remain visible.
            butttonAccept.SetActive(notificationType == FriendsNotificationSection.FriendsNotificationType.Received);
            buttonReject.SetActive(notificationType == FriendsNotificationSection.FriendsNotificationType.Received ||
                                   notificationType == FriendsNotificationSection.FriendsNotificationType.Sent);
            buttonBlock.SetActive(notificationType == FriendsNotificationSection.FriendsNotificationType.Received ||
                                  notificationType == FriendsNotificationSection.FriendsNotificationType.Blocked);
            gridButtons.Layout();

            // Blocked rows use a light name color and a lighter grey date color. The other types
            // use dark text.
            labelRealName.color = notificationType != FriendsNotificationSection.FriendsNotificationType.Blocked ? new Color32(51, 51, 51, 255) : new Color32(237, 237, 237, 255);
            labelDate.color = notificationType == FriendsNotificationSection.FriendsNotificationType.Blocked ? new Color32(123, 123, 123, 255) : new Color32(94, 94, 94, 255);

            labelRealName.text = Data.User.Nickname;
            if (notificationType == FriendsNotificationSection.FriendsNotificationType.Blocked)
            {
                // The key is built from the enum name, so Blocked reads
                // "Friends.Requests.BlockedSubtitle" with no date.
                labelDate.text = Locales.Instance.Get(string.Format("Friends.Requests.{0}Subtitle", notificationType.ToString()));
            }
            else
            {
                // LastUpdate is read as Unix milliseconds, formatted as yyyy/MM/dd and passed into
                // the key for Received or Sent, such as "Friends.Requests.SentDate".
                labelDate.text = Locales.Instance.Get(string.Format("Friends.Requests.{0}Date", notificationType.ToString()), TimeUtils.DateTimeFromUnixTimestampMilliseconds(Data.LastUpdate).ToString("yyyy/MM/dd"));
            }


        }
    }
}
