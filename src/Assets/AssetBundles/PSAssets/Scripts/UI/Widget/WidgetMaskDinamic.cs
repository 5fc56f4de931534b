/*
 * Fits a tk2dSprite mask to the node's ProceduralBounds once at start. The sprite is reshaped to
 * span the bounds' min and max corners, and the node is moved to their center.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.UI;

public class WidgetMaskDinamic : Node
{ 
	protected override void OnStart()
	{
		base.OnStart();
		InitializeMaskRegion();
	}

	private void InitializeMaskRegion()
	{
		tk2dSprite mask = GetComponent<tk2dSprite>();
		mask.scale = new Vector2(0.1f, 0.1f);
		
		ProceduralBounds bounds = GetComponent<ProceduralBounds>();
		Bounds maxBounds = bounds.GetMaxBounds();
		
		mask.ReshapeBounds(maxBounds.min, maxBounds.max);
		transform.position = maxBounds.center;
	}
}
