/*
 * Fires each notify found by tag, but only if it accepts its own NotifyName through
 * CanTriggerNotify.
 */
using UnityEngine;



namespace TaldaRio
{
    public class AnimNotifyTrigger : AnimNotifyTarget<AnimNotify>
    {


        protected override void TriggerOnTarget(AnimNotify target)
        {
            if (target.CanTriggerNotify(target.NotifyName))
            {
                target.TiggerNotify();
            }
        }
    }

}
