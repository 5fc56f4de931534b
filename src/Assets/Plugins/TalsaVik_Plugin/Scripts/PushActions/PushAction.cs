/*
 * Base class for push-message actions. Execute performs the action, and the virtual checks default
 * to true so subclasses can narrow them.
 */
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public abstract class PushAction
    {
        protected PushMessage message;

        public abstract PushMessage.PushActionResult Execute();

        public PushAction(PushMessage message)
        {
            this.message = message;
        }

        /// <summary>
        /// True only when all bits of flags are set. With Location 6 and flags 2, 6 &amp; 2 = 2, so
        /// true; with Location 4 the result is 0, so false.
        /// </summary>
        public bool CheckLocation(int flags)
        {
            return (message.Location & flags) == flags;
        }

        public virtual bool IsAutoCallback()
        {
            return true;
        }

        public virtual bool ConsumeOnProcess()
        {
            return true;
        }

        public virtual bool CanBeProcessed()
        {
            return true;
        }

        public virtual bool IsValid()
        {
            return true;
        }
    }
}
