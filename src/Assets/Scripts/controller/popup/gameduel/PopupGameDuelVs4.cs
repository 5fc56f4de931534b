/*
 * Four-player duel intro: slides four corner backgrounds and animates one vs sprite, whose
 * sequence closes the popup.
 */
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

public class PopupGameDuelVs4 : PopupGameDuel
{
    protected override void OnStart()
    {
        base.OnStart();

        tk2dSprite backgroundUpLeftImage = GetSprite("BgUpLeft");
        RunBgAnimation(backgroundUpLeftImage);

        tk2dSprite backgroundUpRightImage = GetSprite("BgUpRight");
        RunBgAnimation(backgroundUpRightImage);

        tk2dSprite backgroundDownLeftImage = GetSprite("BgDownLeft");
        RunBgAnimation(backgroundDownLeftImage);

        tk2dSprite backgroundDownRightImage = GetSprite("BgDownRight");
        RunBgAnimation(backgroundDownRightImage);

        tk2dSprite vsSprite = GetSprite("SpriteVs");
        // This 2.5 becomes the size the sprite reappears at before it bounces down to scale 1.
        vsSprite.transform.localScale = new Vector2(2.5f, 2.5f);
        RunVsAnimation(vsSprite, 1, true);
    }

}
