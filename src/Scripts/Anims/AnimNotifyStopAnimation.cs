/*
 * Stops an AnimationInstance's player when the notify fires. If UseTarget is off, it stops the
 * instance this notify belongs to. If UseTarget is on, the base class resolves a target object,
 * and that object is used as the AnimationInstance.
 */
using System;
using UnityEngine;

using UnityEngine.Serialization;




namespace TaldaRio
{
    public class AnimNotifyStopAnimation : AnimNotifyGameObjectTarget
    {
        [Serializable]
        public class PlayAnimNotifyData
        {
            public bool UseTarget = false;
        }

        public PlayAnimNotifyData PlayAnimData = new PlayAnimNotifyData();


        protected override System.Type GetTargetType()
        {
            return typeof(AnimationInstance);
        }

        protected override void TriggerOnTarget()
        {
            StopAnimation(Target as AnimationInstance);
        }

        protected override void OnTiggerNotify()
        {
            if (PlayAnimData.UseTarget)
            {
                base.OnTiggerNotify();
            }
            else
            {
                // The base targeting is skipped here, so no target object is looked up.
                StopAnimation(AnimInstance);
            }

        }


        private void StopAnimation(AnimationInstance instance)
        {
            if (instance != null)
            {
                // Null instances are ignored; false is passed to the player's StopAnimation
                // unchanged.
                instance.Player.StopAnimation(false);
            }
        }
    }
   
}
