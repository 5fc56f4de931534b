/*
 * Aims at the first UserLevelInfoWidget found in the scene with y negated, then emits one particle
 * per experience point and plays the experience sound.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

// Experience stars flying to the level widget of the top menu.
public class PopupExpAdded : PopupCurrencyAdded
{
    protected override void InitDestinationPos()
    {
        var levelWidget = Object.FindObjectOfType<UserLevelInfoWidget>();
        // Without a level widget, destinationPos is left unchanged before the base method runs.
        if (levelWidget)
        {
            var pos = levelWidget.transform.position;
            pos.y *= -1;

            destinationPos = pos;
        }

        base.InitDestinationPos();
    }

    public override void Init(int amount = 0)
    {
        base.Init(amount);

        particles.Emit(amount);

        AudioManager.Instance.PlaySoundFadeIn("expAdded", true, -1, true, true);
    }
}
