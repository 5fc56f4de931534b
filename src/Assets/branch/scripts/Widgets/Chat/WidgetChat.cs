/*
 * A chat widget container whose sorting order is always the constant 10.
 */
using UnityEngine;
using UnityEngine.UI;
using TaldaRio.Extensions;
using PriroVio;

using TaldaRio;

namespace TaldaRio
{
    public class ChatWidgetContainer : WidgetContainer
    {
        public override int GetContainerSortingOrder()
        {
            return 10;
        }
    }
}
