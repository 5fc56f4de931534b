// Stand-in for UnityEngine (Unity engine, run headless): rigidbodies, 2D colliders with point tests from the transform and view size,
// and a 2D step: spinning bodies turn and slow by their angular drag, triggers entered and left are told.
using System.Collections.Generic;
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
		public float angularDrag = 0.05f;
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

		internal Vector2 Centre => transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));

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
		static readonly HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();

		// One physics step: dynamic bodies turn (degrees a second about z) and slow; a trigger pair with a body whose
		// centre lies inside the other collider enters (OnTriggerEnter2D on both objects) and leaves (OnTriggerExit2D).
		internal static void Step(float dt)
		{
			var bodies = Object.FindObjectsOfType<Rigidbody2D>();
			if (bodies.Length == 0)
			{
				s_Touching.Clear();
				return;
			}
			// Only non-kinematic bodies turn here, and no body is moved by its velocity or pulled
			// by gravity; in Unity dynamic bodies move and fall, and kinematic bodies also move by
			// their velocities.
			foreach (var body in bodies.Where(b => !b.isKinematic))
			{
				body.transform.Rotate(0f, 0f, body.angularVelocity * dt);
				body.angularVelocity *= Mathf.Clamp01(1f - body.angularDrag * dt);
			}
			var colliders = Object.FindObjectsOfType<Collider2D>().Where(c => c.Active).ToArray();
			var now = new HashSet<(Collider2D, Collider2D)>();
			// A pair is kept only when one side is a trigger, so OnCollisionEnter2D and the other
			// collision messages are never sent in this stub, unlike Unity, which sends them for
			// touching solid colliders.
			foreach (var a in colliders.Where(c => c.GetComponentInParent<Rigidbody2D>() != null))
				foreach (var b in colliders)
					if (a != b && (a.isTrigger || b.isTrigger) && b.OverlapPoint(a.Centre) && !now.Contains((b, a)))
						now.Add((a, b));
			foreach (var pair in now.Where(p => !s_Touching.Contains(p)).ToArray())
				Tell("OnTriggerEnter2D", pair);
			foreach (var pair in s_Touching.Where(p => !now.Contains(p)).ToArray())
				Tell("OnTriggerExit2D", pair);
			s_Touching.Clear();
			s_Touching.UnionWith(now);
		}

		static void Tell(string message, (Collider2D a, Collider2D b) pair)
		{
			if (pair.a) pair.a.gameObject.SendMessage(message, pair.b, SendMessageOptions.DontRequireReceiver);
			if (pair.b) pair.b.gameObject.SendMessage(message, pair.a, SendMessageOptions.DontRequireReceiver);
		}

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
