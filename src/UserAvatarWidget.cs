/*
 * Shows the local player's name and avatar. Each frame it compares the client's current player
 * name with the last one it saw, and refreshes the label and thumbnail only when they differ.
 * prevName starts empty, so the first non-empty name triggers a refresh.
 */
using TaldaRio;
using UnityEngine;

public class UserAvatarWidget : WidgetContainer
{
    protected Avatar AvatarThumb;
    protected tk2dTextMesh AvatarName;

    protected string prevName = string.Empty;

    protected override void OnStart()
    {
        base.OnStart();
        AvatarThumb = GetAvatar("ImagePlayerAvatar");
        AvatarName = GetLabel("LabelPlayerName");

    }

    protected override void OnUpdate()
    {
        bool nameChanged = prevName != PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GetPlayerName();

        if (nameChanged)
        {
            if (AvatarName)
            {
                AvatarName.text = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GetPlayerName();
            }

            if (AvatarThumb)
            {
                SetAvatar();
            }

            prevName = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GetPlayerName();
        }
    }

    /// <summary>
    /// Offsets the image by 5% of the thumbnail renderer's width and 5.5% of its height; a width of
    /// 2 gives x = 0.1. The image draws one sorting order below the thumbnail.
    /// </summary>
    protected virtual void SetAvatar()
    {
        float pivotPointX; 
        var pivotPointY = AvatarThumb.GetComponent<Renderer>().bounds.size.y; 
        Bounds bounds = AvatarThumb.GetComponent<Renderer>().bounds;     
        Vector3 size = bounds.size;                                      
        pivotPointX = size.x;                               

        AvatarThumb.InitImage(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GetPlayerTalsavikId(), 0.56f, 0.56f, 0, new Vector3(pivotPointX * 0.05f, pivotPointY * 0.055f, 0), "UI", AvatarThumb.GetComponent<Renderer>().sortingOrder - 1);
    }
}
