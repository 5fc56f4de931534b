/*
 * Keeps listeners per exact event type; TriggerEvent runs them at once on the caller's thread,
 * while QueueEvent defers the same call through TaskRunner. Each listener wraps its typed handler
 * in a casting delegate so that one list can hold them all.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Jobs;

namespace TaldaRio.Events
{
	// Event bus: listeners by event type; TriggerEvent delivers now, QueueEvent on the next main-thread tick.
	public static class GlobalEventManager
	{
		private class Listener
		{
			public Delegate Handler;
			public Action<IEvent> Invoke;
			public bool Once;
		}

		private static readonly Dictionary<Type, List<Listener>> listeners = new Dictionary<Type, List<Listener>>();

		public static void AddListener<T>(Action<T> handler) where T : IEvent
		{
			Add(handler, false);
		}

		public static void AddListenerOnce<T>(Action<T> handler) where T : IEvent
		{
			Add(handler, true);
		}

		public static void RemoveListener<T>(Action<T> handler) where T : IEvent
		{
			List<Listener> list;
			if (handler != null && listeners.TryGetValue(typeof(T), out list))
			{
				// Removes both permanent and once registrations of an equal delegate.
				list.RemoveAll(l => l.Handler.Equals(handler));
			}
		}

		public static void TriggerEvent(IEvent e)
		{
			if (e == null)
			{
				return;
			}

			List<Listener> list;
			if (!listeners.TryGetValue(e.GetType(), out list))
			{
				return;
			}
			// Iterates a copy so handlers can add or remove listeners during delivery;
			// once-listeners are removed before their call, so a handler that triggers the same
			// event again does not rerun them.
			foreach (Listener listener in list.ToArray())
			{
				if (listener.Once)
				{
					list.Remove(listener);
				}
				listener.Invoke(e);
			}
		}

		public static void QueueEvent(IEvent e)
		{
			TaskRunner.QueueOnMainThread(() => TriggerEvent(e));
		}

		private static void Add<T>(Action<T> handler, bool once) where T : IEvent
		{
			if (handler == null)
			{
				return;
			}
			List<Listener> list;
			if (!listeners.TryGetValue(typeof(T), out list))
			{
				list = new List<Listener>();
				listeners[typeof(T)] = list;
			}
			// A second permanent registration of an equal delegate is ignored, while
			// once-listeners can be added repeatedly.
			if (!once && list.Exists(l => !l.Once && l.Handler.Equals(handler)))
			{
				return;
			}
			list.Add(new Listener { Handler = handler, Invoke = e => handler((T)e), Once = once });
		}
	}
}
