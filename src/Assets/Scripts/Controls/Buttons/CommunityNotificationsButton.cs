/*
 * A notifications button that reports its UnreadNotifications property as its count, with
 * BlockInput turned on once the base wake-up has run.
 */
using UnityEngine;

public class CommunityNotificationsButton : TaldaRio.NotificationsButton
{
    public int UnreadNotifications { get; private set; }

    protected override void OnAwake()
    {
        base.OnAwake();

        BlockInput = true;
    }

    protected override int GetNotificationNumber()
    {
        return UnreadNotifications;
    }
}
