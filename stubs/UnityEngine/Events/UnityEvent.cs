// Stand-in for UnityEngine.Events (Unity engine, run headless): UnityAction delegates and UnityEvent listener lists.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// A call set in the view (a prefab's inspector wiring): the method of that name on the target (or on a component
	// of the target object that has it), with no arguments.
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;

		internal void Invoke()
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var targets = target is GameObject go ? (IEnumerable<object>)go.GetComponents<Component>() : new object[] { target };
			foreach (object t in targets)
				for (Type type = t?.GetType(); type != null; type = type.BaseType)
				{
					MethodInfo m = type.GetMethod(method, flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (m != null)
					{
						m.Invoke(t, null);
						return;
					}
				}
			Debug.LogError("UnityEvent: no method " + method + " on " + target);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		protected void InvokePersistent()
		{
			foreach (var call in m_PersistentCalls.ToArray())
				if (call.target)
					call.Invoke();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => listeners.Add(call);
		public void RemoveListener(UnityAction call) => listeners.Remove(call);
		public void RemoveAllListeners() => listeners.Clear();

		public void Invoke()
		{
			InvokePersistent();
			foreach (var l in listeners.ToArray())
				l();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => listeners.Add(call);
		public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
		public void RemoveAllListeners() => listeners.Clear();

		public void Invoke(T0 arg0)
		{
			InvokePersistent();
			foreach (var l in listeners.ToArray())
				l(arg0);
		}
	}
}
