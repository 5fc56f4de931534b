/*
 * Shows an unread count as a sprite and a text label, hiding both renderers when the count is zero
 * or less or the node is inactive. Setting Value refreshes the label and visibility. Reactivating
 * the node reapplies the stored count.
 */
using UnityEngine;

public class CommunityNotificationsBadge : TaldaRio.Node
{
    private const int MaxDisplayedUnreadNotifications = 99;

    private int badgeValue;

    public tk2dSprite backgroundSprite;
    public tk2dTextMesh valueLabel;

    public int Value
    {
        get { return badgeValue; }
        set { UpdateBadgeValue(value); }
    }

    protected override void OnActiveChanged(bool bEnable)
    {
        SetEnabled(bEnable);

        if (bEnable)
        {
            UpdateBadgeValue(badgeValue);
        }
    }

    private void SetEnabled(bool value)
    {
        backgroundSprite.GetComponent<Renderer>().enabled = value;
        valueLabel.GetComponent<Renderer>().enabled = value;
    }

    private void UpdateBadgeValue(int value)
    {
        // A count of 150 displays as 99. The full value is still kept in badgeValue.
        valueLabel.text = System.Math.Min(value, MaxDisplayedUnreadNotifications).ToString();
        SetEnabled(enabled && value > 0);
        badgeValue = value;
    }
}
