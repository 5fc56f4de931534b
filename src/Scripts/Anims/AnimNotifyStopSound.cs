/*
 * Stops the sound of each AnimNotifySound notify found under the target tags.
 */
using UnityEngine;



namespace TaldaRio
{
    public class AnimNotifyStopSound : AnimNotifyTarget<AnimNotifySound>
    {


        protected override void TriggerOnTarget(AnimNotifySound target)
        {
            target.StopSound();
        }
    }

}
