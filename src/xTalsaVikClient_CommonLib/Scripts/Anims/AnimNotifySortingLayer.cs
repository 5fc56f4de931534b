/*
 * Changes the sorting layer and order of a target Transform's game object and its children when
 * the notify fires. The base class resolves the target, which is cast to Transform. The layer is
 * applied first. The order is then either raised by Order or set to Order.
 */
using System;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;



namespace TaldaRio
{


    public class AnimNotifySortingLayer : AnimNotifyGameObjectTarget
    {

        [Serializable]
        public class SortingLayerNotifyData
        {
            public int Order = 0;
            public bool UpdateLayer = true;
            public string LayerName = "UI";

            public bool UpdateOrder = true;
            public bool Increment = true;
        }

        public SortingLayerNotifyData SortingLayerData = new SortingLayerNotifyData();

        protected override System.Type GetTargetType()
        {
            return typeof(Transform);
        }

        protected override void TriggerOnTarget()
        {
            // The cast yields null if the resolved target is not a Transform.
            var xform = Target as Transform;

            if (SortingLayerData.UpdateLayer)
            {
                xform.gameObject.SetSortingLayerRecursively(SortingLayerData.LayerName);
            }

            if (SortingLayerData.UpdateOrder)
            {
                // Increment chooses the recursive increase by Order over setting every order to
                // Order.
                if (SortingLayerData.Increment)
                {
                    xform.gameObject.IncSortingOrderRecursively(SortingLayerData.Order);
                }
                else
                {
                    xform.gameObject.SetSortingOrderRecursively(SortingLayerData.Order);
                }
            }
        }

    }

}
