// Stand-in for UnityEngine (Unity engine, run headless): Object, the base of every engine object (fake null after Destroy).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		internal int m_InstanceID = NewId();
		internal static int NewId() { return --s_NextId; }
		internal bool m_Destroyed;
		string m_Name = "";

		// Assets (objects outside the scene: textures, clips ...), held weakly: one nothing holds any more is unloaded.
		static readonly List<WeakReference<Object>> s_Assets = new List<WeakReference<Object>>();
		static int s_AssetsPrune = 1024;

		public Object()
		{
			if (this is GameObject || this is Component || this is ScriptableObject) return;
			lock (s_Assets)
			{
				if (s_Assets.Count >= s_AssetsPrune)
				{
					s_Assets.RemoveAll(r => !r.TryGetTarget(out Object o) || !o);
					s_AssetsPrune = Math.Max(1024, s_Assets.Count * 2);
				}
				s_Assets.Add(new WeakReference<Object>(this));
			}
		}

		internal static List<Object> LoadedAssets(Type type)
		{
			lock (s_Assets)
				return s_Assets.Select(r => r.TryGetTarget(out Object o) && o && type.IsInstanceOfType(o) ? o : null).Where(o => o is object).ToList();
		}

		public HideFlags hideFlags;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value ?? ""; }

		public int GetInstanceID() { return m_InstanceID; }

		internal bool IsAlive => !m_Destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = a is null || a.m_Destroyed, bn = b is null || b.m_Destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !(o is null) && !o.m_Destroyed; }
		public override bool Equals(object o) { return o is Object u ? this == u : o is null && m_Destroyed; }
		public override int GetHashCode() { return m_InstanceID; }
		public override string ToString() { return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		// Copies (Instantiate)
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, Vector3.zero, Quaternion.identity, false); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity, false); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, Vector3.zero, Quaternion.identity, false); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, false, position, rotation, true); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, true, position, rotation, true); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		// Destruction: Destroy takes effect at the end of the frame, DestroyImmediate now.
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (obj) Engine.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
		/// <summary>
		/// allowDestroyingAssets is dropped here and the object goes through DestroyImmediate(obj)
		/// as any other would, whereas Unity refuses to destroy an asset unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) Engine.MarkDontDestroy(go);
		}

		// Finding loaded objects (active scene objects only)
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				foreach (ScriptableObject so in ScriptableObject.s_Live) if (so && type.IsInstanceOfType(so)) found.Add(so);
				return found.ToArray();
			}
			foreach (GameObject go in Engine.AllSceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_Components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
	}
}
