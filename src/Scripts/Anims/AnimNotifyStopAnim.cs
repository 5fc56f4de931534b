/*
 * Stops the animation of each AnimNotifyPlayAnim notify found under the target tags.
 */
using UnityEngine;



namespace TaldaRio
{
    public class AnimNotifyStopAnim : AnimNotifyTarget<AnimNotifyPlayAnim>
    {


        protected override void TriggerOnTarget(AnimNotifyPlayAnim target)
        {
            target.StopAnim();
        }
    }

}
