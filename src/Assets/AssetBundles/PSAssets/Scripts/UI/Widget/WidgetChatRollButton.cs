/*
 * Widens or narrows the touch area of a chat button based on the state of the enclosing
 * WidgetChat. OnAwake caches the chat and two limit transforms, and ContainsPoint re-fetches the
 * chat if it was missing. When the chat is rolled up with a message box open and the scene has a
 * MenuMetroButton, hit testing uses a custom area. Otherwise it falls back to the base test.
 */
using UnityEngine;
using TaldaRio;
using static TaldaRio.UI.UITypes;
using TaldaRio.Extensions;

public class WidgetChatRollButton : Button
{
	WidgetChat parentChat;

	/// <summary>
	/// The two limit markers mark an x-range that is not touchable while the chat is rolled up;
	/// only their x positions are read.
	/// </summary>
	Transform limitLeft;
	Transform limitRight;

	protected override void OnAwake()
	{
		base.OnAwake();
		parentChat = GetComponentInParent<WidgetChat>();
		limitLeft = GetTransform("VirtualLimitLeft");
		limitRight = GetTransform("VirtualLimitRight");
	}


	public override bool ContainsPoint(Vector2 point)
	{
		if(!this.IsVisible() || Disabled)
			return false;

		if(parentChat == null)
			parentChat = GetComponentInParent<WidgetChat>();
			
		Bounds maxBounds = GetMaxBounds();
		if(parentChat != null && CurrentScene.MenuMetroButton != null && parentChat.CurrentMessageBox != null && !parentChat.IsChatUnrolled)
		{
			// This x check ignores y, so any point in the band between the two markers is
			// rejected, whatever its height.
			if(point.x >= limitLeft.position.x && point.x <= limitRight.position.x)
				return false;

			Bounds metroBounds = CurrentScene.MenuMetroButton.GetBounds();
			// A zero-size bounds at the metro button's right edge (center.x + extents.x) stretches
			// the hit area to reach it. For example, center x 5 and extent 2 grow the box to
			// include x 7.
			maxBounds.Encapsulate(new Bounds(new Vector3(metroBounds.center.x + metroBounds.extents.x, metroBounds.center.y, metroBounds.center.z), Vector3.zero));

			
			return maxBounds.Contains2D(point);
		}
		else
			return base.ContainsPoint(point);
	}
}
