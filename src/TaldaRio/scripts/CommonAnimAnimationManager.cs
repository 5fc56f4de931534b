/*
 * Generic manager subclass whose InitBanks override only calls the base implementation.
 */
using UnityEngine;

namespace TaldaRio
{
    public class CommonAnimAnimationManager<T> : AnimationManager<T> where T : CommonAnimAnimationManager<T> 
    {
        #region base overrides

        protected override void InitBanks()
        {
            base.InitBanks();
        }
        #endregion
    }
}
