/*
 * Three-player duel intro: slides three backgrounds and animates two vs sprites, and only the
 * right sprite's sequence closes the popup.
 */
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

public class PopupGameDuelVs3 : PopupGameDuel
{
    protected override void OnStart()
    {
        base.OnStart();

        tk2dSprite backgroundLeftImage = this.GetChildSprite("BgLeft");
        RunBgAnimation(backgroundLeftImage);

        tk2dSprite backgroundCenterImage = this.GetChildSprite("BgCenter");
        RunBgAnimation(backgroundCenterImage);

        tk2dSprite backgroundRightImage = this.GetChildSprite("BgRight");
        RunBgAnimation(backgroundRightImage);

        tk2dSprite vsLeftSprite = this.GetChildSprite("SpriteVsLeft");
        // The 1.8 set here is captured by RunVsAnimation as the restore scale; the sprite then
        // bounces down to 0.7.
        vsLeftSprite.transform.localScale = new Vector2(1.8f, 1.8f);
        RunVsAnimation(vsLeftSprite, .7f, false);

        tk2dSprite vsRightSprite = this.GetChildSprite("SpriteVsRight");
        vsRightSprite.transform.localScale = new Vector2(1.8f, 1.8f);
        RunVsAnimation(vsRightSprite, .7f , true);
 }

}
