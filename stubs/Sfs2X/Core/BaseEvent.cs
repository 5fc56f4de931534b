// Stand-in for the SmartFox client API (Sfs2X): events, their names and the listener registry.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		public BaseEvent(string type, Hashtable args)
		{
			Type = type;
			Params = args ?? new Hashtable();
		}

		public BaseEvent(string type) : this(type, null) { }

		public string Type { get; set; }
		public Hashtable Params { get; set; }
		public object Target { get; set; }

		public override string ToString()
		{
			return Type + " [" + string.Join(", ", Params.Keys.Cast<object>().Select(k => k + "=" + Params[k])) + "]";
		}
	}

	public class SFSEvent : BaseEvent
	{
		/// <summary>
		/// Only these event names are defined here; the SmartFox API has more, such as
		/// PUBLIC_MESSAGE and ROOM_ADD.
		/// </summary>
		public const string ADMIN_MESSAGE = "adminMessage";
		public const string CONNECTION = "connection";
		public const string CONNECTION_LOST = "connectionLost";
		public const string CONNECTION_RESUME = "connectionResume";
		public const string CONNECTION_RETRY = "connectionRetry";
		public const string EXTENSION_RESPONSE = "extensionResponse";
		public const string LOGIN = "login";
		public const string LOGIN_ERROR = "loginError";
		public const string LOGOUT = "logout";
		public const string PING_PONG = "pingPong";
		public const string ROOM_GROUP_SUBSCRIBE = "roomGroupSubscribe";
		public const string ROOM_GROUP_SUBSCRIBE_ERROR = "roomGroupSubscribeError";
		public const string ROOM_GROUP_UNSUBSCRIBE = "roomGroupUnsubscribe";
		public const string ROOM_GROUP_UNSUBSCRIBE_ERROR = "roomGroupUnsubscribeError";
		public const string ROOM_JOIN = "roomJoin";
		public const string ROOM_JOIN_ERROR = "roomJoinError";
		public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
		public const string SOCKET_ERROR = "socketError";
		public const string USER_ENTER_ROOM = "userEnterRoom";
		public const string USER_EXIT_ROOM = "userExitRoom";
		public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";

		public SFSEvent(string type, Hashtable args) : base(type, args) { }
		public SFSEvent(string type) : base(type, null) { }
	}

	public class EventDispatcher
	{
		readonly object target;
		readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();

		public EventDispatcher(object target)
		{
			this.target = target;
		}

		public void AddEventListener(string type, EventListenerDelegate listener)
		{
			List<EventListenerDelegate> list;
			if (!listeners.TryGetValue(type, out list))
			{
				listeners[type] = list = new List<EventListenerDelegate>();
			}
			if (!list.Contains(listener))
			{
				list.Add(listener);
			}
		}

		public void RemoveEventListener(string type, EventListenerDelegate listener)
		{
			List<EventListenerDelegate> list;
			if (listeners.TryGetValue(type, out list))
			{
				list.Remove(listener);
			}
		}

		public void RemoveAll()
		{
			listeners.Clear();
		}

		public void DispatchEvent(BaseEvent evt)
		{
			List<EventListenerDelegate> list;
			if (!listeners.TryGetValue(evt.Type, out list))
			{
				return;
			}
			evt.Target = target;
			foreach (var listener in list.ToArray())
			{
				listener(evt);
			}
		}
	}
}
