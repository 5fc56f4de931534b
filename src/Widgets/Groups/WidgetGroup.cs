/*
 * Broadcasts changes to a group's layer order, rotation and released child to subscribers. Each
 * notification passes the previously stored value together with the new one, then stores the new
 * value for the next call. The first call therefore reports the field defaults: 0, a zero
 * quaternion or null.
 */
using TaldaRio;
using UnityEngine;

namespace TaldaRio {
    public class WidgetGroup : Node
    {
        public OnGroupOrderInLayerChangedDelegate OnGroupOrderInLayerChanged;
        public OnGroupRotationChangedDelegate OnGroupRotationChanged;
        public OnChildReleasedDelegate OnChildReleased;

        private int oldGroupOrderInLayer;
        private Quaternion oldRotation;
        public GameObject oldFocus;

        public enum OrderProgationMode {
            Increment,
            Set, 
        }
        public delegate void OnGroupOrderInLayerChangedDelegate(int old, int groupsCurrent, int propagationValue, OrderProgationMode mode);
        public delegate void OnGroupRotationChangedDelegate(Quaternion old, Quaternion current);
        public delegate void OnChildReleasedDelegate(GameObject old, GameObject current);

        public void OnGroupRotationChangedNotification(Quaternion current) {
            if (OnGroupRotationChanged != null) {
                OnGroupRotationChanged(oldRotation, current);
            }
            oldRotation = current;
        }

        public void OnChildReleasedNotification(GameObject current){
            if (OnChildReleased != null) {
                OnChildReleased(oldFocus,current);
            }
            oldFocus = current;
        }

        public void OnGroupOrderInLayerChangedNotification(int groupsCurrent, int propagationValue = 1, OrderProgationMode mode = OrderProgationMode.Increment)
        {
            if (OnGroupOrderInLayerChanged != null)
            {
                // After a call with 3, a call with 5 reports old 3 and new 5, together with the
                // propagation value and mode, which default to 1 and Increment.
                OnGroupOrderInLayerChanged(oldGroupOrderInLayer, groupsCurrent, propagationValue, mode);
            }
            oldGroupOrderInLayer = groupsCurrent;
        }

        /// <summary>
        /// registers Delegates for this Group
        /// </summary>
        public void RegisterDelegate( OnChildReleasedDelegate onGroupChildReleased)
        {
            // Removing the handler before adding it keeps it from being subscribed twice when it
            // is registered repeatedly.
            OnChildReleased -= onGroupChildReleased;
            OnChildReleased += onGroupChildReleased;
        }
    }
}
