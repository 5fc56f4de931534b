/*
 * Shows one friend row with an avatar loaded from the friend's image URL, the name, and a checkbox
 * that reflects and toggles the friend's selected flag.
 */
using TaldaRio;

public class InviteFriendsFriendWidget : Node
{
    private FacebookFriend friend;
    private CheckBox checkBoxSelect;

    private Avatar avatar;

    protected override void OnAwake()
    {
        base.OnAwake();
        checkBoxSelect = GetComponent<CheckBox>();
        avatar = GetChildAvatar("Avatar");
        // Touching the checkbox toggles the stored friend's flag, so Init must run before any
        // touch.
        checkBoxSelect.OnTouched += (Button CheckBox) =>
        {
            friend.ToggleSelected();
        };
    }

    public void Init(FacebookFriend friend, int defaultZ, int pos)
    {
        this.friend = friend;
        
        avatar.InitImage(friend.urlImage, 1.15f, 1.15f, 0, UnityEngine.Vector3.zero, "Game popups", defaultZ + 1 ,100, pos);

        GetChildLabel("LabelName").text = friend.name;

        // Syncs the checkbox to the friend's current flag; IsSelected reads the checkbox, not the
        // friend.
        Select(friend.selected);
    }

    public bool IsSelected()
    {
        return checkBoxSelect.IsChecked();
    }

    public void Select(bool select)
    {
        if (select)
            checkBoxSelect.Check(true);
        else
            checkBoxSelect.Uncheck(true);
    }
}
