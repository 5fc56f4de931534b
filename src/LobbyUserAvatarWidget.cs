/*
 * Shows the current player's avatar, looked up by the client's player id, one sorting order below
 * the thumb's renderer.
 */
using UnityEngine;
using TaldaRio;

public class LobbyUserAvatarWidget : UserAvatarWidget
{
    protected override void SetAvatar()
    {
        AvatarThumb.InitImage(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GetPlayerTalsavikId(), 0.75f, 0.75f, 0, new Vector3(2.7f, 2.7f, 0), "Top", AvatarThumb.GetComponent<Renderer>().sortingOrder - 1);
    }
}
