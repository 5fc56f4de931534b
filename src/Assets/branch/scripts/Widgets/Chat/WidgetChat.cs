using UnityEngine;
using UnityEngine.UI;
using TaldaRio.Extensions;
using PriroVio;
using SFS2X.Core;

using com.projectParse.common.extensions;
using com.projectParse.common.smartfox;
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
