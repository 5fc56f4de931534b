using UnityEngine;

namespace TaldaRio
{
	/// <summary>Bounds given by a size (and offset) around the object instead of by renderers, scaled with the object.</summary>
	public class ProceduralBounds : MonoBehaviour
	{
		public Vector2 Size = Vector2.one;
		public Vector2 Offset;

		public Bounds GetMaxBounds()
		{
			var scale = transform.lossyScale;
			var center = transform.position + new Vector3(Offset.x * scale.x, Offset.y * scale.y, 0f);
			return new Bounds(center, new Vector3(Mathf.Abs(Size.x * scale.x), Mathf.Abs(Size.y * scale.y), 0f));
		}
	}
}
