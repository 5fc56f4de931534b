/*
 * Pairs duel intro: slides the left and right backgrounds and animates one vs sprite, which
 * appears at 2.5, bounces to 1 and then closes the popup.
 */
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

public class PopupGameDuelVsPairs : PopupGameDuel
{
    protected override void OnStart()
    {
        base.OnStart();

        tk2dSprite backgroundLeftImage = GetSprite("BgLeft");
        RunBgAnimation(backgroundLeftImage);

        tk2dSprite backgroundRightImage = GetSprite("BgRight");
        RunBgAnimation(backgroundRightImage);

        tk2dSprite vsSprite = GetSprite("SpriteVs");
        vsSprite.transform.localScale = new Vector2(2.5f, 2.5f);
        RunVsAnimation(vsSprite, 1, true);
    }

}
