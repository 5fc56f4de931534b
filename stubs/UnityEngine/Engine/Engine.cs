// Stand-in for UnityEngine (Unity engine, run headless): the object registry and life-cycle messages behind the loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		static readonly List<GameObject> s_Roots = new List<GameObject>();
		static readonly HashSet<GameObject> s_DontDestroy = new HashSet<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static readonly List<AsyncOperation> s_PendingOps = new List<AsyncOperation>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
		static int s_Suspended;

		// Scene membership
		internal static void AddRoot(GameObject go) { if (!s_Roots.Contains(go)) s_Roots.Add(go); }
		internal static void RemoveRoot(GameObject go) { s_Roots.Remove(go); }
		internal static int RootIndex(GameObject go) { return s_Roots.IndexOf(go); }
		internal static bool IsDontDestroy(GameObject go) { return s_DontDestroy.Contains(go); }
		internal static void MarkDontDestroy(GameObject go) { s_DontDestroy.Add(go.transform.root.gameObject); }
		internal static GameObject[] SceneRoots() { return s_Roots.Where(g => g).ToArray(); }

		internal static IEnumerable<GameObject> AllSceneObjects()
		{
			foreach (GameObject r in SceneRoots())
				foreach (GameObject g in r.SelfAndDescendants(true)) yield return g;
		}

		internal static void Register(Component c)
		{
			if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
		}

		// Building trees (views, copies) suspends the life cycle until the whole tree is there.
		internal static void Suspend() { s_Suspended++; }
		internal static void Resume() { s_Suspended--; }

		// Brings Awake/OnEnable/OnDisable of the tree under go in line with its active and enabled state.
		internal static void Refresh(GameObject go, bool recursive = true)
		{
			if (s_Suspended > 0 || go == null) return;
			IEnumerable<GameObject> objs = recursive ? go.SelfAndDescendants(true).ToArray() : new[] { go };
			foreach (GameObject g in objs)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.m_Destroyed || mb.m_GameObject != g) continue;
					if (!mb.m_Awoken && g.activeInHierarchy)
					{
						mb.m_Awoken = true;
						Call(mb, "Awake");
					}
					bool on = mb.m_Enabled && !mb.m_Destroyed && g.activeInHierarchy;
					if (on && !mb.m_OnEnabled)
					{
						mb.m_OnEnabled = true;
						if (!mb.m_Started && !mb.m_StartPending) { mb.m_StartPending = true; s_PendingStart.Add(mb); }
						Call(mb, "OnEnable");
					}
					else if (!on && mb.m_OnEnabled)
					{
						mb.m_OnEnabled = false;
						Call(mb, "OnDisable");
					}
					if (!g.activeInHierarchy) Coroutines.Stop(mb, co => true);
				}
			}
		}

		// Life-cycle phases of a frame
		internal static void RunStarts()
		{
			while (s_PendingStart.Count > 0)
			{
				MonoBehaviour[] batch = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.m_StartPending = false;
					if (mb.m_Started || !mb.isActiveAndEnabled) continue;
					mb.m_Started = true;
					MethodInfo m = FindMethod(mb.GetType(), "Start", 0);
					if (m == null) continue;
					try
					{
						object r = m.Invoke(mb, null);
						if (r is IEnumerator e) mb.StartCoroutine(e);
					}
					catch (Exception e) { LogException(e); }
				}
			}
		}

		internal static void RunMessage(string message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, message);
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void RunDestroys()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				var due = s_PendingDestroy.Where(p => p.Value <= Time.time).ToList();
				if (due.Count == 0) return;
				foreach (var p in due) s_PendingDestroy.Remove(p);
				foreach (var p in due) if (p.Key) DestroyNow(p.Key);
			}
		}

		internal static void RunPendingOps()
		{
			foreach (AsyncOperation op in s_PendingOps.ToArray())
				if (op.Step()) s_PendingOps.Remove(op);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go)
			{
				GameObject[] tree = go.SelfAndDescendants(true).ToArray();
				foreach (GameObject g in tree)
					foreach (MonoBehaviour mb in g.m_Components.OfType<MonoBehaviour>().ToArray())
						if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Call(mb, "OnDisable"); }
				foreach (GameObject g in tree)
					foreach (MonoBehaviour mb in g.m_Components.OfType<MonoBehaviour>().ToArray())
						if (mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
				Transform t = go.m_Transform;
				if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
				s_Roots.Remove(go);
				s_DontDestroy.Remove(go);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.m_Components) Forget(c);
					g.m_Destroyed = true;
				}
			}
			else if (obj is Transform)
			{
				LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Call(mb, "OnDisable"); }
					if (mb.m_Awoken) Call(mb, "OnDestroy");
				}
				c.m_GameObject?.RemoveComponent(c);
				Forget(c);
			}
			else
			{
				if (obj is ScriptableObject so)
				{
					Call(so, "OnDisable");
					Call(so, "OnDestroy");
					ScriptableObject.s_Live.Remove(so);
				}
				obj.m_Destroyed = true;
			}
		}

		static void Forget(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				Coroutines.Stop(mb, co => true);
				Invokes.Cancel(mb, null);
				s_Behaviours.Remove(mb);
			}
			c.m_Destroyed = true;
		}

		// Scene change: every root not kept by DontDestroyOnLoad goes.
		internal static void DestroySceneObjects()
		{
			foreach (GameObject go in s_Roots.ToArray())
				if (!s_DontDestroy.Contains(go)) DestroyNow(go);
		}

		internal static void Reset()
		{
			foreach (GameObject r in s_Roots.ToArray())
				foreach (GameObject g in r.SelfAndDescendants(true).ToArray())
				{
					foreach (Component c in g.m_Components) c.m_Destroyed = true;
					g.m_Destroyed = true;
				}
			foreach (MonoBehaviour mb in s_Behaviours)
			{
				mb.m_Destroyed = true;
				if (mb.m_GameObject != null) mb.m_GameObject.m_Destroyed = true;
			}
			s_Roots.Clear();
			s_DontDestroy.Clear();
			s_Behaviours.Clear();
			s_PendingStart.Clear();
			s_PendingDestroy.Clear();
			s_PendingOps.Clear();
			Coroutines.s_All.Clear();
			Invokes.Clear();
			foreach (ScriptableObject so in ScriptableObject.s_Live) so.m_Destroyed = true;
			ScriptableObject.s_Live.Clear();
			s_Suspended = 0;
		}

		// Messages found by reflection on the concrete type (public or private, inherited)
		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			var key = (type, name, paramCount);
			if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition);
				if (found != null) break;
			}
			s_Methods[key] = found;
			return found;
		}

		internal static void Call(Object target, string message)
		{
			MethodInfo m = FindMethod(target.GetType(), message, 0);
			if (m == null) return;
			try { m.Invoke(target, null); }
			catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
		}

		internal static void Call(Object target, string message, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), message, 1);
			if (m == null) return;
			try { m.Invoke(target, new[] { arg }); }
			catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
		}

		// SendMessage / Invoke by name: a method with one parameter takes the value, otherwise one without.
		internal static bool CallMessage(MonoBehaviour target, string name, object value)
		{
			MethodInfo m = FindMethod(target.GetType(), name, 1);
			object[] args = new[] { value };
			if (m == null || (value == null && FindMethod(target.GetType(), name, 0) != null))
			{
				m = FindMethod(target.GetType(), name, 0);
				args = null;
			}
			if (m == null) return false;
			try
			{
				object r = m.Invoke(target, args);
				if (r is IEnumerator e && target.isActiveAndEnabled) target.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { LogException(e); }
			return true;
		}

		// The engine's own messages go through Debug, as in Unity.
		internal static void Log(object message) { Debug.Log(message); }
		internal static void LogError(string message) { Debug.LogError(message); }
		internal static void LogException(Exception e) { Debug.LogException(e); }
	}
}
