// Stand-in for UnityEngine (Unity engine, run headless): rigidbodies (state only), 2D colliders with point tests from the transform and view size.
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		bool sleeping;

		public bool detectCollisions = true;
		public bool isKinematic;
		public float mass = 1f;
		public Vector3 velocity;

		public void WakeUp() => sleeping = false;
		public void Sleep() => sleeping = true;
		public bool IsSleeping() => sleeping;
	}

	public class Rigidbody2D : Component
	{
		bool sleeping;

		public bool isKinematic;
		public float mass = 1f;
		public float angularVelocity;
		public Vector2 velocity;

		public void WakeUp() => sleeping = false;
		public void Sleep() => sleeping = true;
		public bool IsSleeping() => sleeping;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	// A box of transform.viewSize centred on the transform, unless a subclass gives its own shape.
	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		internal bool Active => isActiveAndEnabled;

		protected virtual Vector2 BoxSize => transform.viewSize;

		public virtual bool OverlapPoint(Vector2 point)
		{
			if (!Active)
				return false;
			var local = LocalPoint(point);
			var half = BoxSize * 0.5f;
			return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y;
		}

		protected Vector2 LocalPoint(Vector2 point)
		{
			var p = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
			return new Vector2(p.x - offset.x, p.y - offset.y);
		}

		public Bounds bounds
		{
			get
			{
				var half = BoxSize * 0.5f;
				var b = new Bounds(transform.TransformPoint(new Vector3(offset.x - half.x, offset.y - half.y, 0f)), Vector3.zero);
				b.Encapsulate(transform.TransformPoint(new Vector3(offset.x + half.x, offset.y - half.y, 0f)));
				b.Encapsulate(transform.TransformPoint(new Vector3(offset.x - half.x, offset.y + half.y, 0f)));
				b.Encapsulate(transform.TransformPoint(new Vector3(offset.x + half.x, offset.y + half.y, 0f)));
				return b;
			}
		}
	}

	public class BoxCollider2D : Collider2D
	{
		bool sizeSet;
		Vector2 m_Size;

		// The view size of the transform until set.
		public Vector2 size
		{
			get => sizeSet ? m_Size : transform.viewSize;
			set { m_Size = value; sizeSet = true; }
		}

		protected override Vector2 BoxSize => size;
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		protected override Vector2 BoxSize => new Vector2(radius * 2f, radius * 2f);

		public override bool OverlapPoint(Vector2 point) => Active && LocalPoint(point).sqrMagnitude <= radius * radius;
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public GameObject gameObject => collider != null ? collider.gameObject : null;
		public Transform transform => collider != null ? collider.transform : null;
		public Rigidbody2D rigidbody => collider != null ? collider.GetComponent<Rigidbody2D>() : null;
	}

	public static class Physics2D
	{
		static Collider2D[] Hits(Vector2 point) =>
			Object.FindObjectsOfType<Collider2D>().Where(c => c.OverlapPoint(point)).ToArray();

		public static Collider2D OverlapPoint(Vector2 point) => Hits(point).FirstOrDefault();

		public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results)
		{
			var hits = Hits(point);
			int n = Mathf.Min(hits.Length, results.Length);
			System.Array.Copy(hits, results, n);
			return n;
		}
	}
}
