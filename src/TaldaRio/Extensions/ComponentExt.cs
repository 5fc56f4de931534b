using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TaldaRio.Extensions
{
	// Extensions on components, game objects and transforms: activity, visibility (renderers enabled),
	// components, destruction, sorting of renderers, world bounds of renderers, child placement.
	public static class ComponentExt
	{
		#region Active, visible, valid

		// Its own active flag (callers set it with SetActive and read it back, also inside a hidden parent).
		public static bool IsActive(this Component c)
		{
			return !c.IsNull() && c.gameObject.activeSelf;
		}

		public static bool IsActive(this GameObject go)
		{
			return !go.IsNull() && go.activeSelf;
		}

		public static void SetActive(this Component c, bool active)
		{
			if (!c.IsNull())
				c.gameObject.SetActive(active);
		}

		// Not null and not destroyed.
		public static bool IsValid(this GameObject go)
		{
			return !go.IsNull();
		}

		// Active and showing: some renderer of it or its children enabled (or none to hide).
		public static bool IsVisible(this GameObject go)
		{
			if (go.IsNull() || !go.activeInHierarchy)
				return false;
			var renderers = go.GetComponentsInChildren<Renderer>(true);
			return renderers.Length == 0 || renderers.Any(r => r.enabled);
		}

		public static bool IsVisible(this Component c)
		{
			return !c.IsNull() && c.gameObject.IsVisible();
		}

		// Shows or hides every renderer of the object and its children without deactivating them.
		public static void SetVisible(this Component c, bool visible)
		{
			if (c.IsNull())
				return;
			foreach (var r in c.gameObject.GetComponentsInChildren<Renderer>(true))
				r.enabled = visible;
		}

		#endregion

		#region Components, paths, destruction

		public static T GetOrAddComponent<T>(this GameObject go) where T : Component
		{
			T component = go.GetComponent<T>();
			return component != null ? component : go.AddComponent<T>();
		}

		public static T GetOrAddComponent<T>(this Component c) where T : Component
		{
			return c.gameObject.GetOrAddComponent<T>();
		}

		public static bool HasComponent<T>(this Component c) where T : Component
		{
			return !c.IsNull() && c.GetComponent<T>() != null;
		}

		public static GameObject GetGameObjectSafe(this Component c)
		{
			return c.IsNull() ? null : c.gameObject;
		}

		// "Root/Parent/Name" of the object the component is on.
		public static string GetGameObjectPath(this Component c)
		{
			if (c.IsNull())
				return "null";
			var names = new List<string>();
			for (Transform t = c.transform; t != null; t = t.parent)
				names.Add(t.name);
			names.Reverse();
			return string.Join("/", names);
		}

		public static void DestroySafe(this UnityEngine.Object obj)
		{
			if (!obj.IsNull())
				UnityEngine.Object.Destroy(obj);
		}

		public static void Destroy(this GameObject go, float delay = 0f)
		{
			if (!go.IsNull())
				UnityEngine.Object.Destroy(go, delay);
		}

		public static void DestroyNow(this GameObject go)
		{
			if (!go.IsNull())
				UnityEngine.Object.DestroyImmediate(go);
		}

		public static bool isPlayingSafe(this AudioSource source)
		{
			return !source.IsNull() && source.isPlaying;
		}

		#endregion

		#region Sorting (renderer of the object, else the first one in its children)

		static Renderer FindRenderer(GameObject go)
		{
			if (go.IsNull())
				return null;
			var r = go.GetComponent<Renderer>();
			return r != null ? r : go.GetComponentInChildren<Renderer>();
		}

		public static string GetSortingLayer(this GameObject go)
		{
			var r = FindRenderer(go);
			return r != null ? r.sortingLayerName : "Default";
		}

		public static string GetSortingLayer(this Component c)
		{
			return c.GetGameObjectSafe().GetSortingLayer();
		}

		public static int GetSortingOrder(this GameObject go)
		{
			var r = FindRenderer(go);
			return r != null ? r.sortingOrder : 0;
		}

		public static int GetSortingOrder(this Component c)
		{
			return c.GetGameObjectSafe().GetSortingOrder();
		}

		public static void SetSortingLayer(this GameObject go, string layer)
		{
			var r = FindRenderer(go);
			if (r != null)
				r.sortingLayerName = layer;
		}

		public static void SetSortingOrder(this GameObject go, int order)
		{
			var r = FindRenderer(go);
			if (r != null)
				r.sortingOrder = order;
		}

		public static void SetSortingLayerRecursively(this GameObject go, string layer)
		{
			foreach (var r in go.GetComponentsInChildren<Renderer>(true))
				r.sortingLayerName = layer;
		}

		public static void SetSortingOrderRecursively(this GameObject go, int order)
		{
			foreach (var r in go.GetComponentsInChildren<Renderer>(true))
				r.sortingOrder = order;
		}

		// Adds delta to the order of every renderer below (those the filter accepts).
		public static void IncSortingOrderRecursively(this GameObject go, int delta, Func<Renderer, bool> filter = null)
		{
			foreach (var r in go.GetComponentsInChildren<Renderer>(true))
				if (filter == null || filter(r))
					r.sortingOrder += delta;
		}

		public static void IncSortingOrderRecursively(this Component c, int delta, Func<Renderer, bool> filter = null)
		{
			c.gameObject.IncSortingOrderRecursively(delta, filter);
		}

		public static int GetLowestSortingOrderInChildren(this GameObject go)
		{
			var renderers = go.GetComponentsInChildren<Renderer>(true);
			return renderers.Length == 0 ? 0 : renderers.Min(r => r.sortingOrder);
		}

		public static int GetLowestSortingOrderInChildren(this Component c)
		{
			return c.gameObject.GetLowestSortingOrderInChildren();
		}

		#endregion

		#region Bounds (world space, from renderers)

		static readonly ConditionalWeakTable<GameObject, object> ignoredBounds = new ConditionalWeakTable<GameObject, object>();

		// Leaves the object and its children out of GetMaxBounds of its parents.
		public static void SetIgnoreBounds(this Component c, bool ignore)
		{
			if (ignore)
				ignoredBounds.AddOrUpdate(c.gameObject, true);
			else
				ignoredBounds.Remove(c.gameObject);
		}

		static bool IsIgnored(GameObject go)
		{
			object flag;
			return ignoredBounds.TryGetValue(go, out flag);
		}

		// Bounds of the object's own renderer; an empty box at its position when it has none.
		public static Bounds GetBounds(this GameObject go)
		{
			var r = go.GetComponent<Renderer>();
			return r != null ? r.bounds : new Bounds(go.transform.position, Vector3.zero);
		}

		public static Bounds GetBounds(this Component c)
		{
			return c.gameObject.GetBounds();
		}

		// Bounds enclosing the renderers of the object and its active children, skipping children named in ignore.
		public static Bounds GetMaxBounds(this GameObject go, params string[] ignore)
		{
			bool found = false;
			var bounds = new Bounds(go.transform.position, Vector3.zero);
			AddBounds(go.transform, ignore, true, ref bounds, ref found);
			return bounds;
		}

		public static Bounds GetMaxBounds(this Component c, params string[] ignore)
		{
			return c.gameObject.GetMaxBounds(ignore);
		}

		static void AddBounds(Transform t, string[] ignore, bool root, ref Bounds bounds, ref bool found)
		{
			if (!root && (!t.gameObject.activeSelf || IsIgnored(t.gameObject) || (ignore != null && ignore.Contains(t.name))))
				return;
			var r = t.GetComponent<Renderer>();
			if (r != null)
			{
				if (found)
					bounds.Encapsulate(r.bounds);
				else
					bounds = r.bounds;
				found = true;
			}
			for (int i = 0; i < t.childCount; i++)
				AddBounds(t.GetChild(i), ignore, false, ref bounds, ref found);
		}

		public static Bounds GetScaledBounds(this Component c, float scale)
		{
			var b = c.GetBounds();
			return new Bounds(b.center, b.size * scale);
		}

		public static Bounds GetScaledMaxBounds(this Component c, float scale)
		{
			var b = c.GetMaxBounds();
			return new Bounds(b.center, b.size * scale);
		}

		public static Vector3 GetSize(this GameObject go)
		{
			return go.GetBounds().size;
		}

		public static bool Contains2D(this Bounds b, Vector2 p)
		{
			return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
		}

		public static bool ContainsOther2D(this Bounds b, Bounds other)
		{
			return b.Contains2D(other.min) && b.Contains2D(other.max);
		}

		// The bounds divided by scale (world bounds back to the units of a scaled parent).
		public static Bounds ScaleInverse(this Bounds b, Vector3 scale)
		{
			return new Bounds(Divide(b.center, scale), Divide(b.size, scale));
		}

		static Vector3 Divide(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x != 0 ? v.x / s.x : v.x, s.y != 0 ? v.y / s.y : v.y, s.z != 0 ? v.z / s.z : v.z);
		}

		#endregion

		#region Transform, vectors

		public static IEnumerable<Transform> Children(this Transform t)
		{
			for (int i = 0; i < t.childCount; i++)
				yield return t.GetChild(i);
		}

		// Parent, grandparent ... up to the root.
		public static IEnumerable<Transform> Parents(this Transform t)
		{
			for (Transform p = t.parent; p != null; p = p.parent)
				yield return p;
		}

		// Active children that have a renderer in them and are not left out of bounds.
		public static IEnumerable<Transform> ActiveChildrenWithBounds(this Transform t)
		{
			return t.Children().Where(c => c.gameObject.activeSelf && !IsIgnored(c.gameObject)
				&& c.GetComponentsInChildren<Renderer>(false).Length > 0);
		}

		// Makes the object a child keeping its local position, rotation and scale.
		public static void AppendChild(this Transform parent, GameObject child)
		{
			child.transform.SetParent(parent, false);
		}

		// Appends the object after the last child: placed from it opposite to dir, padding apart.
		public static void AppendChildExt(this Transform parent, GameObject child, Vector2 dir, Vector2 padding)
		{
			Transform last = parent.childCount > 0 ? parent.GetChild(parent.childCount - 1) : null;
			parent.AppendChild(child);
			if (last == null)
			{
				child.transform.localPosition = Vector3.zero;
				return;
			}
			Bounds lastBounds = last.GetMaxBounds().ScaleInverse(parent.lossyScale);
			Bounds newBounds = child.transform.GetMaxBounds().ScaleInverse(parent.lossyScale);
			Vector2 d = dir.normalized;
			float step = Mathf.Abs(d.x) * (lastBounds.extents.x + newBounds.extents.x + padding.x)
				+ Mathf.Abs(d.y) * (lastBounds.extents.y + newBounds.extents.y + padding.y);
			child.transform.localPosition = last.localPosition - new Vector3(d.x * step, d.y * step, 0f);
		}

		// Turns around z so that the x axis points at the target.
		public static void LookAt2D(this Transform t, Vector3 target)
		{
			Vector3 d = target - t.position;
			float angle = (float)(Math.Atan2(d.y, d.x) * 180.0 / Math.PI);
			t.rotation = Quaternion.Euler(0f, 0f, angle);
		}

		// Angle from a to b in the xy plane, in degrees, counter-clockwise positive.
		public static float AngleSigned(this Vector3 a, Vector3 b)
		{
			return (float)(Math.Atan2(a.x * b.y - a.y * b.x, a.x * b.x + a.y * b.y) * 180.0 / Math.PI);
		}

		public static (int x, int y, int z, int w) CeilToInt(this Vector4 v)
		{
			return (Mathf.CeilToInt(v.x), Mathf.CeilToInt(v.y), Mathf.CeilToInt(v.z), Mathf.CeilToInt(v.w));
		}

		#endregion
	}
}
