// Stand-in for the SmartFox client API (Sfs2X): the client. Talks to the game-server stand-in over TCP in the wire format of
// Sfs2X.Protocol.WireCodec; a reader thread queues what arrives and ProcessEvents() dispatches it on the caller's thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Protocol;
using Sfs2X.Requests;

namespace Sfs2X
{
	public class SmartFox
	{
		readonly EventDispatcher dispatcher;
		readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		readonly List<KeyValuePair<LogLevel, EventListenerDelegate>> logListeners = new List<KeyValuePair<LogLevel, EventListenerDelegate>>();
		readonly Dictionary<int, User> users = new Dictionary<int, User>();
		volatile Connection conn;
		volatile bool connecting;
		volatile User me;

		public SmartFox() : this(false) { }

		public SmartFox(bool debug)
		{
			Debug = debug;
			dispatcher = new EventDispatcher(this);
			RoomManager = new SFSRoomManager();
			SocketClient = new SocketClient();
			LagMonitor = new LagMonitor(this);
		}

		public bool Debug { get; set; }
		/// <summary>
		/// This gives the assembly version of this stub, not the version of the SmartFox API that
		/// the real client reports.
		/// </summary>
		public string Version { get { return typeof(SmartFox).Assembly.GetName().Version.ToString(); } }
		public bool IsConnected { get { var c = conn; return c != null && !c.Closed; } }
		public bool IsConnecting { get { return connecting; } }
		public string CurrentIp { get; private set; }
		public int CurrentPort { get; private set; }
		public string CurrentZone { get; private set; }
		/// <summary>
		/// This is fixed here; the real client can also report an HTTP tunnel mode when it cannot
		/// open a socket.
		/// </summary>
		public string ConnectionMode { get { return "socket"; } }
		public User MySelf { get { return me; } private set { me = value; } }
		public Room LastJoinedRoom { get; private set; }
		public SFSRoomManager RoomManager { get; private set; }
		public SocketClient SocketClient { get; private set; }
		public LagMonitor LagMonitor { get; private set; }

		public void AddEventListener(string eventType, EventListenerDelegate listener) { dispatcher.AddEventListener(eventType, listener); }
		public void RemoveEventListener(string eventType, EventListenerDelegate listener) { dispatcher.RemoveEventListener(eventType, listener); }

		public void RemoveAllEventListeners()
		{
			dispatcher.RemoveAll();
			logListeners.Clear();
		}

		// The listener gets the client's log messages of this level and above (Params "message").
		public void AddLogListener(LogLevel level, EventListenerDelegate listener)
		{
			logListeners.Add(new KeyValuePair<LogLevel, EventListenerDelegate>(level, listener));
		}

		/// <summary>
		/// There is no thread-safe-mode switch here as in the real client: every event and log
		/// message is always queued, so listeners run only inside this call.
		/// </summary>
		public void ProcessEvents()
		{
			Action action;
			while (queue.TryDequeue(out action))
			{
				action();
			}
		}

		public void Connect(string host, int port)
		{
			if (IsConnected || connecting)
			{
				Log(LogLevel.WARN, "Connect: already connected or connecting");
				return;
			}
			CurrentIp = host;
			CurrentPort = port;
			connecting = true;
			Log(LogLevel.DEBUG, "Connecting to " + host + ":" + port);
			new Thread(() =>
			{
				string error;
				Connection c = Open(host, port, out error);
				conn = c;
				connecting = false;
				if (c == null)
				{
					Log(LogLevel.WARN, "Connection failed: " + error);
					Fire(SFSEvent.CONNECTION, new Hashtable { { "success", false }, { "errorMessage", error } });
					return;
				}
				Fire(SFSEvent.CONNECTION, new Hashtable { { "success", true } });
				Run(c);
			}) { IsBackground = true, Name = "SmartFox reader" }.Start();
		}

		public void Disconnect()
		{
			SocketClient.StopReconnection();
			Connection c = conn;
			if (c == null || c.Closed)
			{
				Log(LogLevel.WARN, "Disconnect: not connected");
				return;
			}
			c.Manual = true;
			c.Close();
			Lost("manual");
		}

		// Drops the socket as a network failure would (reconnection is tried when the login allowed it).
		public void KillConnection()
		{
			Connection c = conn;
			if (c != null)
			{
				c.Close();
			}
		}

		public void Send(IRequest request)
		{
			if (!IsConnected)
			{
				Log(LogLevel.WARN, "Send: not connected, dropped " + request);
				return;
			}
			Log(LogLevel.DEBUG, "Send " + request);
			Write(request.Message);
		}

		public void EnableLagMonitor(bool enabled, int interval = 4, int queueSize = 10)
		{
			if (enabled && IsConnected && MySelf != null)
			{
				LagMonitor.Start(interval, queueSize);
			}
			else
			{
				LagMonitor.Stop();
			}
		}

		internal void Write(ISFSObject message)
		{
			Connection c = conn;
			if (c == null || c.Closed)
			{
				return;
			}
			string line = WireCodec.Encode(message);
			lock (c)
			{
				try
				{
					c.Writer.WriteLine(line);
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					Log(LogLevel.WARN, "Write failed: " + e.Message);
				}
			}
		}

		static Connection Open(string host, int port, out string error)
		{
			var tcp = new TcpClient { NoDelay = true };
			try
			{
				tcp.Connect(host, port);
			}
			catch (SocketException e)
			{
				tcp.Close();
				error = e.Message;
				return null;
			}
			error = null;
			var stream = tcp.GetStream();
			var utf8 = new UTF8Encoding(false);
			return new Connection { Tcp = tcp, Reader = new StreamReader(stream, utf8), Writer = new StreamWriter(stream, utf8) { AutoFlush = true, NewLine = "\n" } };
		}

		// Reader thread: reads lines until the socket drops, then reconnects when allowed.
		void Run(Connection c)
		{
			while (c != null)
			{
				try
				{
					string line;
					while ((line = c.Reader.ReadLine()) != null)
					{
						ISFSObject msg;
						try
						{
							msg = WireCodec.Decode(line);
						}
						catch (Exception e)
						{
							Log(LogLevel.ERROR, "Undecodable message: " + e.Message + ": " + line);
							continue;
						}
						Connection from = c;
						queue.Enqueue(() => Handle(from, msg));
					}
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
				{
				}
				c.Close();
				if (c.Manual)
				{
					return;
				}
				c = Reconnect();
			}
		}

		Connection Reconnect()
		{
			User user = me;
			if (SocketClient.ReconnectionSeconds <= 0 || user == null)
			{
				Lost("unknown");
				return null;
			}
			SocketClient.Begin();
			Fire(SFSEvent.CONNECTION_RETRY, new Hashtable());
			DateTime deadline = DateTime.UtcNow.AddSeconds(SocketClient.ReconnectionSeconds);
			while (!SocketClient.StopRequested && DateTime.UtcNow < deadline)
			{
				string error;
				Connection c = Open(CurrentIp, CurrentPort, out error);
				if (c != null)
				{
					conn = c;
					var msg = SFSObject.NewInstance();
					msg.PutUtfString("c", "reconnect");
					var p = SFSObject.NewInstance();
					p.PutUtfString("user", user.Name);
					p.PutInt("id", user.Id);
					msg.PutSFSObject("p", p);
					Write(msg);
					SocketClient.IsReconnecting = false;
					// The server answers "reconnect" when it still holds the session; one it refuses closes the socket: the connection is lost.
					if (Answer(c) != "reconnect")
					{
						c.Close();
						Lost("unknown");
						return null;
					}
					Fire(SFSEvent.CONNECTION_RESUME, new Hashtable());
					return c;
				}
				Thread.Sleep(1000);
			}
			SocketClient.IsReconnecting = false;
			Lost("unknown");
			return null;
		}

		// The command of the first message that arrives on the connection; null when it closes first.
		static string Answer(Connection c)
		{
			try
			{
				string line = c.Reader.ReadLine();
				return line == null ? null : WireCodec.Decode(line).GetUtfString("c");
			}
			catch (Exception)
			{
				return null;
			}
		}

		void Lost(string reason)
		{
			queue.Enqueue(() =>
			{
				ResetSession();
				dispatcher.DispatchEvent(new SFSEvent(SFSEvent.CONNECTION_LOST, new Hashtable { { "reason", reason } }));
			});
		}

		void Fire(string type, Hashtable args)
		{
			queue.Enqueue(() => dispatcher.DispatchEvent(new SFSEvent(type, args)));
		}

		void Log(LogLevel level, string message)
		{
			if (level == LogLevel.DEBUG && !Debug)
			{
				return;
			}
			queue.Enqueue(() =>
			{
				foreach (var entry in logListeners.ToArray().Where(e => level >= e.Key))
				{
					entry.Value(new BaseEvent(level.ToString(), new Hashtable { { "message", message } }));
				}
			});
		}

		void ResetSession()
		{
			LagMonitor.Stop();
			MySelf = null;
			CurrentZone = null;
			LastJoinedRoom = null;
			RoomManager.Clear();
			users.Clear();
		}

		// Main thread: applies a server message to the client's state, then dispatches its event (see WireCodec for shapes).
		void Handle(Connection c, ISFSObject msg)
		{
			if (c.Manual)
			{
				return;
			}
			string type = msg.GetUtfString("c");
			ISFSObject p = msg.GetSFSObject("p") ?? SFSObject.NewInstance();
			Log(LogLevel.DEBUG, "Received " + type + " " + p.GetDump(false));
			var args = new Hashtable();
			Room room;
			User user;
			switch (type)
			{
				case SFSEvent.LOGIN:
					ISFSObject userObj = p.GetSFSObject("user");
					MySelf = SFSUser.FromSFSObject(userObj, Convert.ToInt32(userObj.GetData("id").Data));
					users[MySelf.Id] = MySelf;
					CurrentZone = p.GetUtfString("zone");
					SocketClient.ReconnectionSeconds = p.ContainsKey("reconnectionSeconds") ? Convert.ToInt32(p.GetData("reconnectionSeconds").Data) : 0;
					args["user"] = MySelf;
					args["zone"] = CurrentZone;
					args["data"] = p.GetSFSObject("data") ?? SFSObject.NewInstance();
					break;
				case SFSEvent.LOGOUT:
					ResetSession();
					break;
				case SFSEvent.EXTENSION_RESPONSE:
					args["cmd"] = p.GetUtfString("cmd");
					args["params"] = p.GetSFSObject("params") ?? SFSObject.NewInstance();
					if (p.ContainsKey("room"))
					{
						args["sourceRoom"] = Convert.ToInt32(p.GetData("room").Data);
					}
					break;
				case SFSEvent.ROOM_JOIN:
					room = StoreRoom(p.GetSFSObject("room"));
					room.IsJoined = true;
					LastJoinedRoom = room;
					args["room"] = room;
					break;
				case SFSEvent.USER_ENTER_ROOM:
				case SFSEvent.USER_EXIT_ROOM:
				case SFSEvent.ROOM_VARIABLES_UPDATE:
					room = RoomManager.GetRoomById(Convert.ToInt32(p.GetData("room").Data));
					if (room == null)
					{
						Log(LogLevel.WARN, type + ": unknown room " + p.GetData("room").Data);
						return;
					}
					args["room"] = room;
					if (type == SFSEvent.USER_ENTER_ROOM)
					{
						user = StoreUser(p.GetSFSObject("user"));
						room.AddUser(user);
						args["user"] = user;
					}
					else if (type == SFSEvent.USER_EXIT_ROOM)
					{
						int id = Convert.ToInt32(p.GetData("user").Data);
						user = room.GetUserById(id) ?? (users.ContainsKey(id) ? users[id] : new SFSUser(id, null));
						room.RemoveUser(user);
						if (user.IsItMe)
						{
							room.IsJoined = false;
							if (LastJoinedRoom == room)
							{
								LastJoinedRoom = RoomManager.GetJoinedRooms().LastOrDefault();
							}
							if (!RoomManager.ContainsGroup(room.GroupId))
							{
								RoomManager.RemoveRoom(room);
							}
						}
						args["user"] = user;
					}
					else
					{
						args["changedVars"] = new ArrayList(((SFSRoom)room).SetVariables(p.GetSFSObject("vars")));
					}
					break;
				case SFSEvent.USER_VARIABLES_UPDATE:
					ISFSObject changedObj = p.GetSFSObject("user");
					user = StoreUser(changedObj, false);
					args["user"] = user;
					args["changedVars"] = new ArrayList(((SFSUser)user).SetVariables(changedObj.GetSFSObject("vars")));
					break;
				case SFSEvent.ROOM_GROUP_SUBSCRIBE:
					string groupId = p.GetUtfString("groupId");
					RoomManager.AddGroup(groupId);
					var newRooms = new List<Room>();
					ISFSArray roomArr = p.GetSFSArray("newRooms");
					for (int i = 0; roomArr != null && i < roomArr.Size(); i++)
					{
						newRooms.Add(StoreRoom(roomArr.GetSFSObject(i)));
					}
					args["groupId"] = groupId;
					args["newRooms"] = newRooms;
					break;
				case SFSEvent.ROOM_GROUP_UNSUBSCRIBE:
					RoomManager.RemoveGroup(p.GetUtfString("groupId"));
					args["groupId"] = p.GetUtfString("groupId");
					break;
				case SFSEvent.PING_PONG:
					args["lagValue"] = LagMonitor.OnPong();
					break;
				default:
					foreach (string key in p.GetKeys())
					{
						object data = p.GetData(key).Data;
						args[key] = key == "errorCode" && data != null ? Convert.ToInt16(data) : data;
					}
					break;
			}
			dispatcher.DispatchEvent(new SFSEvent(type, args));
		}

		// A room from its wire form, kept in the room manager (replacing an older copy) with its users.
		Room StoreRoom(ISFSObject obj)
		{
			SFSRoom room = SFSRoom.FromSFSObject(obj);
			Room old = RoomManager.GetRoomById(room.Id);
			if (old != null)
			{
				room.IsJoined = old.IsJoined;
				if (LastJoinedRoom == old)
				{
					LastJoinedRoom = room;
				}
			}
			RoomManager.AddRoom(room);
			ISFSArray list = obj.GetSFSArray("users");
			for (int i = 0; list != null && i < list.Size(); i++)
			{
				room.AddUser(StoreUser(list.GetSFSObject(i)));
			}
			return room;
		}

		// The one User object of that id (MySelf for the client's own), updated from the wire form.
		User StoreUser(ISFSObject obj, bool withVars = true)
		{
			int id = Convert.ToInt32(obj.GetData("id").Data);
			User user;
			if (!users.TryGetValue(id, out user))
			{
				users[id] = user = SFSUser.FromSFSObject(obj, MySelf == null ? -1 : MySelf.Id);
				return user;
			}
			if (obj.ContainsKey("privilegeId"))
			{
				user.PrivilegeId = Convert.ToInt16(obj.GetData("privilegeId").Data);
			}
			if (withVars)
			{
				((SFSUser)user).SetVariables(obj.GetSFSObject("vars"));
			}
			return user;
		}

		class Connection
		{
			public TcpClient Tcp;
			public StreamReader Reader;
			public StreamWriter Writer;
			public volatile bool Closed;
			public volatile bool Manual;

			public void Close()
			{
				Closed = true;
				Tcp.Close();
			}
		}
	}

	public class SocketClient
	{
		volatile bool reconnecting;
		volatile bool stop;

		public bool IsReconnecting { get { return reconnecting; } internal set { reconnecting = value; } }
		// How long a dropped connection is retried; given by the server at login (0: not retried).
		public int ReconnectionSeconds { get; set; }
		internal bool StopRequested { get { return stop; } }

		public void StopReconnection()
		{
			stop = true;
		}

		internal void Begin()
		{
			stop = false;
			reconnecting = true;
		}
	}

	public class LagMonitor
	{
		readonly SmartFox sfs;
		readonly List<int> values = new List<int>();
		Timer timer;
		int queueSize;
		long lastPingTicks;

		public LagMonitor(SmartFox sfs)
		{
			this.sfs = sfs;
		}

		public bool IsRunning { get { return timer != null; } }

		// Sends a ping every interval seconds; the server answers each with pingPong.
		internal void Start(int interval, int queueSize)
		{
			Stop();
			this.queueSize = Math.Max(1, queueSize);
			timer = new Timer(_ =>
			{
				Interlocked.Exchange(ref lastPingTicks, DateTime.UtcNow.Ticks);
				var msg = SFSObject.NewInstance();
				msg.PutUtfString("c", "ping");
				msg.PutSFSObject("p", SFSObject.NewInstance());
				sfs.Write(msg);
			}, null, interval * 1000, interval * 1000);
		}

		internal void Stop()
		{
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
			values.Clear();
		}

		// The average round trip in milliseconds over the last queueSize answers.
		internal int OnPong()
		{
			values.Add((int)((DateTime.UtcNow.Ticks - Interlocked.Read(ref lastPingTicks)) / TimeSpan.TicksPerMillisecond));
			while (values.Count > queueSize)
			{
				values.RemoveAt(0);
			}
			return (int)values.Average();
		}
	}

	public class SFSRoomManager
	{
		readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
		readonly List<string> groups = new List<string>();

		public bool ContainsGroup(string groupId) { return groups.Contains(groupId); }
		public Room GetRoomById(int id) { Room room; return rooms.TryGetValue(id, out room) ? room : null; }
		public Room GetRoomByName(string name) { return rooms.Values.FirstOrDefault(r => r.Name == name); }
		public List<Room> GetRoomList() { return rooms.Values.ToList(); }
		public List<Room> GetJoinedRooms() { return rooms.Values.Where(r => r.IsJoined).ToList(); }
		public void AddRoom(Room room) { rooms[room.Id] = room; }
		public void RemoveRoom(Room room) { rooms.Remove(room.Id); }

		public void AddGroup(string groupId)
		{
			if (!groups.Contains(groupId))
			{
				groups.Add(groupId);
			}
		}

		// Forgets the rooms of the group, except those the client has joined.
		public void RemoveGroup(string groupId)
		{
			groups.Remove(groupId);
			foreach (Room room in rooms.Values.Where(r => r.GroupId == groupId && !r.IsJoined).ToList())
			{
				rooms.Remove(room.Id);
			}
		}

		internal void Clear()
		{
			rooms.Clear();
			groups.Clear();
		}
	}
}
