using TaldaRio.Extensions;
using UnityEngine;
using Xunit;

namespace Game.Tests.Core
{
	public class SortingOrderTests
	{
		// As Node.UpdateSortingOrder lifts a popup above the scene: every renderer below (inactive ones too) that the
		// filter accepts moves by the offset, overlays at 100 and up stay; Widget reads the lowest order that results.
		[Fact]
		public void RaisingAPopupMovesItsLayersButNotItsOverlays()
		{
			var popup = new GameObject("Popup");
			var back = popup.AddComponent<SpriteRenderer>();
			back.sortingOrder = 1;
			var label = new GameObject("Label");
			label.transform.parent = popup.transform;
			label.AddComponent<MeshRenderer>().sortingOrder = 4;
			// Made inactive so the walk is shown to reach renderers under inactive objects too.
			label.SetActive(false);
			var overlay = new GameObject("Overlay");
			overlay.transform.parent = label.transform;
			var overlayRenderer = overlay.AddComponent<SpriteRenderer>();
			overlayRenderer.sortingOrder = 150;

			// The filter leaves renderers at 100 or above untouched, so the overlay stays at 150
			// while 1 and 4 become 21 and 24.
			popup.IncSortingOrderRecursively(20, r => r != null && r.sortingOrder < 100);

			Assert.Equal(21, back.sortingOrder);
			Assert.Equal(24, label.GetComponent<Renderer>().sortingOrder);
			Assert.Equal(150, overlayRenderer.sortingOrder);
			// The lowest is the root's 21; the overlay's 150 does not change it.
			Assert.Equal(21, popup.GetLowestSortingOrderInChildren());
			Assert.Equal(24, label.GetSortingOrder());
		}
	}
}
