/*
 * Declares the store controller's event base, which passes optional data to BaseEvent, and the
 * event for a finished initialization.
 */
using System.Collections;

using TaldaRio.Events;

namespace TaldaRio
{
    public abstract class StoreControllerEvent : BaseEvent
    {
        protected StoreControllerEvent(Hashtable data = null) : base(data) 
        { }
    }

    public class StoreControllerInitializedEvent : StoreControllerEvent 
    {
        /// <summary>
        /// Carries no data, so the base receives null.
        /// </summary>
        public StoreControllerInitializedEvent() : base() 
        { }
    }

}
