/*
 * Fills a large player panel with the player's name, level, achievements, coins and avatar
 * picture. Init finds the child labels and sprites once. Each later UpdateUserVariables call first
 * lets the base classes store the variables, then writes the text and loads the avatar image,
 * sized from a placeholder sprite when one exists.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class WidgetBigPlayerBox : WidgetTimerPlayerBox
{
    protected tk2dTextMesh labelName;
    protected tk2dTextMesh labelLevel;
    protected tk2dTextMesh labelAchievements;
    protected tk2dTextMesh labelCoins;
    protected Avatar       avatar;
    protected tk2dSprite   defaultAvatar;

    public override void Init(GameScene currentGameScene)
    {
        base.Init(currentGameScene);

        InitComponents();
    }

    private void InitComponents() 
    {
        labelName = GetChildLabel("LabelName");
        labelLevel = GetChildLabel("LabelLevel");
        labelAchievements = GetChildLabel("LabelAchievements");
        labelCoins = GetChildLabel("LabelCoins");
        // Looks for the avatar among the children first and falls back to GetAvatar with the same
        // name. The placeholder sprite is accepted under either of two names.
        avatar = GetChildAvatar("SpriteBox");
        if (avatar == null)
        {
            avatar = GetAvatar("SpriteBox");
        }
        defaultAvatar = GetChildSprite("DefaultAvatar") ?? GetChildSprite("Avatar_default");
    }

    public override void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1)
    {
        base.UpdateUserVariables(userVariables, pairs, order);
        labelName.text = gameClient.GetNickname(userVariables.PlayerId);
        labelLevel.text = userVariables.Level.ToStringLocale();
        // Achievement and coin labels are optional in the prefab, so they are written only when
        // found. Unity's object-to-bool check also treats a destroyed label as absent.
        if (labelAchievements)
        {
            labelAchievements.text = userVariables.AchievementsWon.ToStringLocale();
        }
        if (labelCoins)
        {
            labelCoins.text = userVariables.Coins.ToStringLocale();
        }

        if (avatar != null)
        {
            // With a placeholder, the image takes 89% of the placeholder's scale and uses its
            // local position, so a placeholder scale of (1, 1) gives 0.89 by 0.89. Without one,
            // fixed size and offset values are used.
            if (defaultAvatar != null)
            {
                avatar.InitImage(
                    userVariables.TalsavikId,
                    defaultAvatar.scale.x * 0.89f,
                    defaultAvatar.scale.y * 0.89f,
                    0f,
                    defaultAvatar.transform.localPosition,
                    "UI",
                    -1
                    );
            }
            else
            {
                avatar.InitImage(
                userVariables.TalsavikId,
                .72f,
                1f,
                0f,
                new Vector3(2f, 5f, 0f),
                "UI",
                -1
                );
            }
        }
    }
}
