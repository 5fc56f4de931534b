/*
 * Corner button that, after the base touch handling, triggers the current scene's back-button
 * behaviour when a scene exists.
 */
using UnityEngine;
using TaldaRio;

namespace TaldaRio
{
    public class ExitGameCornerButton : CornerMenuButton
    {
        protected override void NotifyTouched()
        {
            base.NotifyTouched();

            if (Node.CurrentScene != null)
            {
                Node.CurrentScene.OnBackButtonPressed();
            }
        }
    }
}
