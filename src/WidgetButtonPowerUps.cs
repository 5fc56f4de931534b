/*
 * Touching the button asks the current scene to request power-up items.
 */
using UnityEngine;

public class WidgetButtonPowerUps : TaldaRio.Button {
  protected override void OnStart() {     
    base.OnStart();     

    OnTouched = (button) => {     
      CurrentScene.RequestPowerUpItems();     
    };     
  }     
}
