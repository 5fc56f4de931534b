/*
 * Puts a user's avatar on the child sprite, either for a caller-given id or for the local player
 * on start when UseLocalPlayerAvatar is set.
 */
using TaldaRio;
using UnityEngine;
public class WidgetUserCircleAvatar : Node
{
	public bool UseLocalPlayerAvatar;

	protected override void OnStart()
	{
		base.OnStart();
		if(UseLocalPlayerAvatar) Init(gameClient.GetPlayerTalsavikId());
	}

	public void Init(long userId)
	{
		var avatarObj = GetChildGameObject("SpriteRemoteUserAvatar");
		if (avatarObj)
		{
			var spriteRemoteUserAvatar = avatarObj.GetComponent<AvatarRemoteSprite>();
			if (spriteRemoteUserAvatar != null)
			{
				spriteRemoteUserAvatar.SetAvatarSprite(userId, AvatarRemoteSprite.AvatarType.MediumAvatar, null);
			}
		}
	}
}
