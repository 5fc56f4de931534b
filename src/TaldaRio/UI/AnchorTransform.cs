using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI
{
	/// <summary>
	/// A rectangle of the 2D UI: the Size around the Pivot (0..1) when Size is set, else the bounds of the
	/// renderers under it. AnchoredPosition and LocalPosition are the transform's local x/y.
	/// </summary>
	public class AnchorTransform : MonoBehaviour
	{
		public Vector2 Size;
		public Vector2 Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 LocalPosition
		{
			get { return transform.localPosition; }
			set { transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z); }
		}

		public Vector2 AnchoredPosition
		{
			get { return LocalPosition; }
			set { LocalPosition = value; }
		}

		public Bounds AnchoredBounds
		{
			get { return GetMaxBounds(); }
		}

		public int ChildCount
		{
			get { return transform.childCount; }
		}

		public Bounds GetMaxBounds()
		{
			if (Size == Vector2.zero)
			{
				return gameObject.GetMaxBounds();
			}

			var scale = transform.lossyScale;
			var size = new Vector3(Mathf.Abs(Size.x * scale.x), Mathf.Abs(Size.y * scale.y), 0f);
			var center = transform.position + new Vector3((0.5f - Pivot.x) * size.x, (0.5f - Pivot.y) * size.y, 0f);
			return new Bounds(center, size);
		}
	}
}
