/*
 * Exposes ScrollRegion unchanged as a concrete widget type tagged with UIWidget.
 */
using static TaldaRio.UI.UITypes;

namespace TaldaRio.UI
{
	[UIWidget(null, null, false, true)]
	public class ScrollPanel : ScrollRegion { }
}
