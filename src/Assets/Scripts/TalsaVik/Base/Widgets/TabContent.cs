/*
 * A tab content node that passes each completed tab activation change to an optional OnTabChanged
 * listener.
 */
using System;
using UnityEngine;

namespace TaldaRio
{
    public class TabContent : Node
    {
        public Action<bool> OnTabChanged;
        
        public virtual void OnTabChangedCompleted(bool active)
        {
            if (OnTabChanged != null)
            {
                OnTabChanged(active);
            }
        }
    }
}
