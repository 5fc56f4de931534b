/*
 * Stops the particles of each AnimNotifyPlayParticles notify found under the target tags.
 */
using UnityEngine;



namespace TaldaRio
{
    public class AnimNotifyStopParticles : AnimNotifyTarget<AnimNotifyPlayParticles>
    {


        protected override void TriggerOnTarget(AnimNotifyPlayParticles target)
        {
            target.StopParticles();
        }
    }
}
