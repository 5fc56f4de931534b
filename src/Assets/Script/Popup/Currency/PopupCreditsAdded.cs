/*
 * Credits variant of the currency popup: emits one particle per credit, plays a sound, and steers
 * particles toward the credits button.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupCreditsAdded : PopupCurrencyAdded
{
    protected override void InitDestinationPos()
    {
        var credsButton = GetButton("ButtonCredits");
        if (credsButton)
        {
            var pos = credsButton.transform.position;
            pos.y *= -1;

            destinationPos = pos;
        }

        // The base call marks positions as set, so OnUpdate stops calling this every frame.
        base.InitDestinationPos();
    }

    public override void Init(int amount = 0)
    {
        base.Init(amount);

        particles.Emit(amount);

        AudioManager.Instance.PlaySoundFadeIn("creditsAdded", true, -1, true, true);
    }
}
