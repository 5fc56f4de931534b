/*
 * Makes a button that stays selected only while input holds it. It does not scale on touch,
 * registers for per-frame updates, and releases the touch on late update or deactivation once the
 * checked inputs stop.
 */
using UnityEngine;

namespace TaldaRio
{
    public class PressedButton : Button
    {
        protected override void OnAwake()
        {
            base.OnAwake();

            ScaleOnTouch = false;

            if (SelectedPreset == null) SelectedPreset = NormalPreset;

            GameController.RegisterUpdateCallback(this, true);
        }

        public override bool ContainsPoint(Vector2 point)
        {
            // A disabled button still accepts hits while selected, so a held press can finish.
            return (!Disabled || Selected) && CheckContainsPoint(point);
        }

        protected override bool CanTouchEnded()
        {
            return Selected;
        }

        protected override void OnActiveChanged(bool bEnable)
        {
            base.OnActiveChanged(bEnable);
            
            if (Selected && !bEnable) 
            {
                UnTouch();
            }
        }
        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            if (Selected && !CheckInputs())
            {
                UnTouch();
            }
        }
    }
}
