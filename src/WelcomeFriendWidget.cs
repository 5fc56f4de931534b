/*
 * Fills a small card with a friend's level, name and avatar, taken either from a Friend object or
 * from raw values. Both Init overloads request a medium remote avatar. When its renderer exists,
 * they scale it to half size and offset it by (5, -5). The labels and the avatar are found in
 * OnAwake, so Init must come after it.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class WelcomeFriendWidget : Node {
    private tk2dTextMesh labelLevel;
    private tk2dTextMesh labelName;
    private AvatarRemoteSprite avatar;

    protected override void OnAwake() {
        base.OnAwake();

        labelLevel = GetChildLabel("LabelLevel");
        labelName = GetChildLabel("LabelName");
        avatar = GetChildSprite("Avatar").GetComponent<AvatarRemoteSprite>();
    }

    /// <summary>
    /// A null friend leaves the card unchanged. Level 0 shows an empty label and hides the star.
    /// </summary>
    public void Init(Friend friend=null) {
        if (friend != null) {
            labelLevel.text = friend.Level != 0 ? friend.Level.ToString() : string.Empty;
            GetChildSprite("SpriteStar").SetVisible(friend.Level > 0);
            labelName.text = friend.GetDisplayName();

            if (avatar != null) {
                avatar.SetAvatarSprite(friend.TalsavikId,
                    AvatarRemoteSprite.AvatarType.MediumAvatar, success => {
                        if (avatar.RemoteRenderer) {
                            avatar.RemoteRenderer.transform.localScale = new Vector3(.5f, .5f, 1f);
                            avatar.RemoteRenderer.transform.localPosition = new Vector3(5f, -5f, 0f);
                        }
                    });
            }
        }
    }

    /// <summary>
    /// Unlike the Friend overload, this one shows level 0 as "0" and does not change the star.
    /// </summary>
    public void Init(int level, string nick, long id) {
        labelLevel.text = level.ToString();
        labelName.text = nick;

        if (avatar != null) {
            avatar.SetAvatarSprite(id,
                AvatarRemoteSprite.AvatarType.MediumAvatar, success => {
                    if (avatar.RemoteRenderer) {
                        avatar.RemoteRenderer.transform.localScale = new Vector3(.5f, .5f, 1f);
                        avatar.RemoteRenderer.transform.localPosition = new Vector3(5f,-5f,0f);
                    }
                });
        }
    }
}
