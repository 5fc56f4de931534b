/*
 * Aims the particles at the coins button with y negated, then emits one particle per coin and
 * plays the coins sound.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

// Coins flying to the coins button of the top menu.
public class PopupCoinsAdded : PopupCurrencyAdded
{
    protected override void InitDestinationPos()
    {
        var coinsButton = GetButton("ButtonCoins");
        if (coinsButton)
        {
            var pos = coinsButton.transform.position;
            pos.y *= -1;

            destinationPos = pos;
        }

        base.InitDestinationPos();
    }

    public override void Init(int amount = 0)
    {
        base.Init(amount);

        // One particle per coin, so an amount of 0 emits none.
        particles.Emit(amount);

        AudioManager.Instance.PlaySoundFadeIn("coinsAdded", true, -1, true, true);
    }
}
