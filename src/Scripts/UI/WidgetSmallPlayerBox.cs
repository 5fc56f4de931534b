/*
 * Fills a compact player panel with an avatar, an optional circular avatar, a team icon shown only
 * in pairs games, a points label and a pot marker. Init hides the team icon and the pot until
 * UpdateUserVariables or UpdatePot turns them on.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class WidgetSmallPlayerBox : WidgetTimerPlayerBox
{
    protected Avatar avatar;
    protected WidgetUserCircleAvatar circleAvatar;
    protected tk2dSprite teamIcon;
    protected tk2dTextMesh labelPoints;

    protected tk2dSprite spritePot;

    public override void Init(GameScene currentGameScene)
    {
        base.Init(currentGameScene);

        InitComponents();
    }

    private void InitComponents()
    {
        labelPoints = GetChildLabel("LabelNumPoints");
        avatar = GetChildAvatar("Avatar");
        circleAvatar = GetChildWidget<WidgetUserCircleAvatar>("WidgetUserCircleAvatar");
        teamIcon = GetChildSprite("TeamIcon");
        teamIcon.SetActive(false);
        spritePot = GetChildSprite("SpritePot");
        spritePot.Map(sprite =>
        {
            sprite.SetActive(false);
        });
    }
    public override void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1)
    {
        base.UpdateUserVariables(userVariables, pairs, order);
        InitAvatar(userVariables.TalsavikId);
        if (circleAvatar != null)
        {
            circleAvatar.Init(userVariables.TalsavikId);
        }

        if (pairs && teamIcon != null)
        {
            teamIcon.SetActive(true);
        }
    }

    protected virtual void InitAvatar(long talsavikId)
    {
        // The image keeps the avatar renderer's current sorting layer and uses the OrderInLayer
        // stored by the base UpdateUserVariables, so that call has to run first.
        avatar.InitImage(talsavikId,
            0.35f,
            1f, 
            0f,
            Vector3.zero,
            avatar.GetComponent<Renderer>().sortingLayerName,
            OrderInLayer
        );
    }

    public void UpdatePoints(int points, int totalPoints)
    {
        // A zero total hides the denominator: 3 and 0 give "3", while 3 and 10 give "3/10".
        labelPoints.text = points + (totalPoints == 0 ? string.Empty : "/" + totalPoints);
    }

    public void UpdatePot(bool hasPot)
    {
        spritePot.gameObject.SetActive(hasPot);
    }

    public override void ClearGameState()
    {
        base.ClearGameState();

        if (labelPoints != null)
        {
            // Resets the points to "0" in a rounds game, and to empty text otherwise or when no
            // game client exists.
            labelPoints.text = TaldaRio.PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null && TaldaRio.PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsRoundsGame() ? "0" : string.Empty;
        }
    }
}
