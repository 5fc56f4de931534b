/*
 * On Awake, applies LayerName as the sorting layer and adds OrderIncrememnet to the sorting order
 * through the recursive game-object extensions; call UpdateSortingLayers again after changing
 * either field.
 */
using UnityEngine;

using TaldaRio.Extensions;

namespace TaldaRio
{
    public class SortingLayer : MonoBehaviour
    {
        public int OrderIncrememnet;
        public string LayerName = "UI";

        private void Awake()
        {
            this.UpdateSortingLayers();
        }

        public void UpdateSortingLayers()
        {
            gameObject.SetSortingLayerRecursively(LayerName);
            gameObject.IncSortingOrderRecursively(OrderIncrememnet, null);
        }
    }
}
