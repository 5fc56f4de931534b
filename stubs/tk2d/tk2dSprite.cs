// Stand-in for 2D Toolkit (tk2d, a renderer): plain and sliced sprites, state only.
using UnityEngine;

public class tk2dSprite : tk2dBaseSprite
{
	// Moves the local bounds' min and max by the given deltas, changing the scale and the position.
	public void ReshapeBounds(Vector3 dMin, Vector3 dMax)
	{
		var native = NativeSize;
		var b = GetBounds();
		Vector3 min = b.min + dMin, max = b.max + dMax;
		Vector3 size = max - min;
		_scale = new Vector3(native.x != 0 ? size.x / native.x : _scale.x, native.y != 0 ? size.y / native.y : _scale.y, _scale.z);
		Vector3 shift = (min + max) * 0.5f - b.center;
		var ls = transform.localScale;
		transform.localPosition += new Vector3(shift.x * ls.x, shift.y * ls.y, 0);
		Build();
	}
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
	// size of the sliced sprite in local units before scale; from the view when not given
	public Vector2 _dimensions;

	public Vector2 dimensions
	{
		get { EnsureInit(); return _dimensions; }
		set { _dimensions = value; if (Initialized) Build(); }
	}

	protected override void OnInit()
	{
		if (_dimensions == Vector2.zero)
		{
			_dimensions = NativeSize;
		}
	}

	protected override Vector2 MeshSize
	{
		get { return new Vector2(_dimensions.x * _scale.x, _dimensions.y * _scale.y); }
	}
}
