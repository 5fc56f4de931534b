/*
 * Stops the shout of each AnimNotifyPlayShout notify found under the target tags.
 */
using UnityEngine;



namespace TaldaRio
{
    public class AnimNotifyStopShout : AnimNotifyTarget<AnimNotifyPlayShout>
    {


        protected override void TriggerOnTarget(AnimNotifyPlayShout target)
        {
            target.StopShout();
        }
    }

}
