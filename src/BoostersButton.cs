/*
 * Touching this corner button also asks the current scene for power-up items.
 */
using UnityEngine;

public class BoostersButton : TaldaRio.CornerMenuButton
{
    protected override void NotifyTouched(){
        base.NotifyTouched();
        TaldaRio.Node.CurrentScene.RequestPowerUpItems();
    }
}
