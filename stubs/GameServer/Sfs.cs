// Stand-in for the game's SmartFox server: loopback TCP, one JSON line a message in the format of Sfs2X.Protocol.WireCodec.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sfs2X.Entities.Data;
using Sfs2X.Protocol;

namespace GameServer
{
	// One logged-in (or logging-in) client; its socket may be replaced by a reconnection.
	public class Session
	{
		internal TcpClient Tcp;
		internal StreamWriter Writer;
		internal DateTime? DroppedAt;
		public int Id;
		// The host (lobby host list id) whose port the client connected to.
		public short Host;
		public Account Account;
		public readonly HashSet<string> Groups = new HashSet<string>();
		public readonly List<Room> Rooms = new List<Room>();

		public bool LoggedIn { get { return Account != null; } }
		public string Name { get { return Account == null ? null : Account.Nick; } }

		public void Send(string command, ISFSObject p)
		{
			var msg = SFSObject.NewInstance();
			msg.PutUtfString("c", command);
			msg.PutSFSObject("p", p ?? SFSObject.NewInstance());
			string line = WireCodec.Encode(msg);
			lock (this)
			{
				try
				{
					Writer.WriteLine(line);
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
				{
				}
			}
		}

		internal void Close()
		{
			Tcp.Close();
		}
	}

	public delegate void ExtensionHandler(Session session, ISFSObject parameters, Room room);

	public class SfsServer
	{
		readonly State state;
		readonly Dictionary<string, ExtensionHandler> handlers = new Dictionary<string, ExtensionHandler>();
		readonly List<Session> sessions = new List<Session>();
		readonly List<TcpListener> listeners = new List<TcpListener>();
		int nextUserId = 1;
		volatile bool stopped;

		// Seconds a dropped client may take to reconnect (told to the client at login); 0 = no reconnection.
		public int ReconnectionSeconds = 10;
		public int Port { get; private set; }

		public SfsServer(State state)
		{
			this.state = state;
		}

		public void On(string command, ExtensionHandler handler)
		{
			handlers[command] = handler;
		}

		// The logged-in clients (a dropped one waiting to reconnect included).
		public List<Session> Sessions
		{
			get { lock (state.Sync) { return sessions.Where(s => s.LoggedIn).ToList(); } }
		}

		public Session FindSession(long accountId)
		{
			lock (state.Sync)
			{
				return sessions.FirstOrDefault(s => s.Account != null && s.Account.Id == accountId);
			}
		}

		// Listens for the clients of one host on its port (0: a free one, returned); host 1's is Port.
		public int Start(int port, short host = 1)
		{
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			listeners.Add(listener);
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			if (host == 1)
			{
				Port = port;
			}
			new Thread(() => Accept(listener, host)) { IsBackground = true, Name = "SFS accept" }.Start();
			return port;
		}

		public void Stop()
		{
			stopped = true;
			listeners.ForEach(l => l.Stop());
			lock (state.Sync)
			{
				foreach (Session s in sessions.ToList())
				{
					s.Close();
				}
				sessions.Clear();
			}
		}

		void Accept(TcpListener listener, short host)
		{
			while (!stopped)
			{
				TcpClient tcp;
				try
				{
					tcp = listener.AcceptTcpClient();
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				new Thread(() => Run(tcp, host)) { IsBackground = true, Name = "SFS client" }.Start();
			}
		}

		void Run(TcpClient tcp, short host)
		{
			tcp.NoDelay = true;
			var utf8 = new UTF8Encoding(false);
			var stream = tcp.GetStream();
			var session = new Session { Tcp = tcp, Host = host, Writer = new StreamWriter(stream, utf8) { AutoFlush = true, NewLine = "\n" } };
			lock (state.Sync)
			{
				sessions.Add(session);
			}
			try
			{
				var reader = new StreamReader(stream, utf8);
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					ISFSObject msg;
					try
					{
						msg = WireCodec.Decode(line);
					}
					catch (Exception e)
					{
						Console.WriteLine("GameServer: undecodable message: " + e.Message);
						continue;
					}
					session = Handle(session, msg.GetUtfString("c"), msg.GetSFSObject("p") ?? SFSObject.NewInstance());
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
			{
			}
			tcp.Close();
			Dropped(session, tcp);
		}

		// The socket of a session closed: a logged-in user keeps the session for ReconnectionSeconds, then leaves.
		void Dropped(Session session, TcpClient tcp)
		{
			lock (state.Sync)
			{
				if (session.Tcp != tcp || !sessions.Contains(session))
				{
					return;
				}
				if (!session.LoggedIn || ReconnectionSeconds <= 0 || stopped)
				{
					Remove(session);
					return;
				}
				session.DroppedAt = DateTime.UtcNow;
			}
			// A task (not an unreferenced Timer, which the GC may collect before it fires) removes the session later.
			Task.Delay(ReconnectionSeconds * 1000).ContinueWith(_ =>
			{
				lock (state.Sync)
				{
					if (session.Tcp == tcp && sessions.Contains(session))
					{
						Remove(session);
					}
				}
			});
		}

		void Remove(Session session)
		{
			foreach (Room room in session.Rooms.ToList())
			{
				Leave(session, room, false);
			}
			sessions.Remove(session);
			if (session.Account != null && Presence != null)
			{
				Presence(session.Account, false);
			}
		}

		Session Handle(Session s, string command, ISFSObject p)
		{
			lock (state.Sync)
			{
				switch (command)
				{
					case "login":
						Login(s, p);
						break;
					case "logout":
						if (s.LoggedIn)
						{
							foreach (Room room in s.Rooms.ToList())
							{
								Leave(s, room, true);
							}
							s.Groups.Clear();
							s.Account = null;
							s.Id = 0;
							s.Send("logout", null);
						}
						break;
					case "ping":
						s.Send("pingPong", null);
						break;
					case "subscribeRoomGroup":
						Subscribe(s, p.GetUtfString("groupId"));
						break;
					case "unsubscribeRoomGroup":
						Unsubscribe(s, p.GetUtfString("groupId"));
						break;
					case "reconnect":
						return Reconnect(s, p.GetUtfString("user"), Convert.ToInt32(p.GetData("id").Data));
					case "ext":
						Extension(s, p);
						break;
					default:
						Console.WriteLine("GameServer: unknown SmartFox request " + command);
						break;
				}
				return s;
			}
		}

		void Login(Session s, ISFSObject p)
		{
			string zone = p.GetUtfString("zone");
			if (s.LoggedIn)
			{
				LoginError(s, 6, "Already logged in");
				return;
			}
			if (zone != state.GameName)
			{
				LoginError(s, 1, "Zone " + zone + " does not exist");
				return;
			}
			Account account = state.FindByToken(p.GetUtfString("pass"));
			if (account == null)
			{
				LoginError(s, 2, "Invalid credentials for user " + p.GetUtfString("user"));
				return;
			}
			Session old = sessions.FirstOrDefault(o => o.Account == account);
			if (old != null)
			{
				Remove(old);
				old.Close();
			}
			s.Account = account;
			s.Id = nextUserId++;
			var res = SFSObject.NewInstance();
			res.PutSFSObject("user", UserObject(s, true));
			res.PutUtfString("zone", zone);
			res.PutSFSObject("data", LoginData(account));
			res.PutInt("reconnectionSeconds", ReconnectionSeconds);
			account.IsNew = false;
			s.Send("login", res);
			PushUserVars(s);
			if (Presence != null)
			{
				Presence(account, true);
			}
		}

		void LoginError(Session s, short code, string message)
		{
			var res = SFSObject.NewInstance();
			res.PutUtfString("errorMessage", message);
			res.PutShort("errorCode", code);
			s.Send("loginError", res);
		}

		// What GameClient.OnLogin and TalsavikConnection.OnLogin read from the login data.
		ISFSObject LoginData(Account account)
		{
			var data = SFSObject.NewInstance();
			data.PutInt("minDeviceGameVersion", state.MinGameVersion);
			data.PutIntArray("ro", new[] { 1, state.MaxRounds, 1, state.MaxPointsRounds });
			data.PutInt("mc", state.MinCoinsGame);
			data.PutIntArray("rls", state.LevelRanges);
			data.PutBool("valid", account.Validated);
			data.PutByte("g", (byte)(account.Gender == "MALE" ? 1 : account.Gender == "FEMALE" ? 2 : 0));
			if (account.IsNew)
			{
				data.PutInt("new", (int)account.Coins);
			}
			return data;
		}

		Session Reconnect(Session s, string name, int id)
		{
			Session old = sessions.FirstOrDefault(o => o != s && o.LoggedIn && o.Id == id && o.Name == name);
			if (old == null || ReconnectionSeconds <= 0)
			{
				// Refused (unknown session, or no reconnection allowed now): the socket is closed and the client's connection is lost.
				Console.WriteLine("GameServer: reconnection of unknown user " + name);
				s.Close();
				return s;
			}
			sessions.Remove(s);
			old.Tcp.Close();
			lock (old)
			{
				old.Tcp = s.Tcp;
				old.Writer = s.Writer;
			}
			old.DroppedAt = null;
			old.Send("reconnect", null);
			Console.WriteLine("GameServer: " + name + " reconnected");
			return old;
		}

		void Subscribe(Session s, string groupId)
		{
			var res = SFSObject.NewInstance();
			if (!s.LoggedIn || !s.Groups.Add(groupId))
			{
				res.PutUtfString("errorMessage", s.LoggedIn ? "Already subscribed to group " + groupId : "Not logged in");
				res.PutShort("errorCode", 24);
				s.Send("roomGroupSubscribeError", res);
				return;
			}
			var rooms = SFSArray.NewInstance();
			foreach (Room room in state.Rooms.Where(r => r.GroupId == groupId))
			{
				rooms.AddSFSObject(RoomObject(room, false));
			}
			res.PutUtfString("groupId", groupId);
			res.PutSFSArray("newRooms", rooms);
			s.Send("roomGroupSubscribe", res);
		}

		void Unsubscribe(Session s, string groupId)
		{
			var res = SFSObject.NewInstance();
			if (!s.Groups.Remove(groupId))
			{
				res.PutUtfString("errorMessage", "Not subscribed to group " + groupId);
				res.PutShort("errorCode", 25);
				s.Send("roomGroupUnsubscribeError", res);
				return;
			}
			res.PutUtfString("groupId", groupId);
			s.Send("roomGroupUnsubscribe", res);
		}

		void Extension(Session s, ISFSObject p)
		{
			string command = p.GetUtfString("cmd");
			if (!s.LoggedIn)
			{
				Console.WriteLine("GameServer: " + command + " before login, ignored");
				return;
			}
			ExtensionHandler handler;
			if (!handlers.TryGetValue(command, out handler))
			{
				Console.WriteLine("GameServer: no handler for extension command " + command);
				return;
			}
			Room room = p.ContainsKey("room") ? state.FindRoom(Convert.ToInt32(p.GetData("room").Data)) : null;
			try
			{
				handler(s, p.GetSFSObject("params") ?? SFSObject.NewInstance(), room);
			}
			catch (Exception e)
			{
				Console.WriteLine("GameServer: " + command + " failed: " + e);
			}
		}

		// Sends an extension response to one client.
		public void Reply(Session s, string command, ISFSObject parameters, Room room = null)
		{
			var res = SFSObject.NewInstance();
			res.PutUtfString("cmd", command);
			res.PutSFSObject("params", parameters ?? SFSObject.NewInstance());
			if (room != null)
			{
				res.PutInt("room", room.Id);
			}
			s.Send("extensionResponse", res);
		}

		// The user variables the client reads (UserVariables): uc = [nick, level, country, id], ue = values, b = benefits.
		public ISFSObject UserVars(Account a)
		{
			var vars = SFSObject.NewInstance();
			var uc = SFSArray.NewInstance();
			uc.AddUtfString(a.Nick);
			uc.AddInt(a.Level);
			uc.AddUtfString(a.Country);
			uc.AddLong(a.Id);
			vars.PutSFSArray("uc", uc);
			vars.PutSFSObject("ue", UserValues(a));
			vars.PutSFSArray("b", SFSArray.NewInstance());
			return vars;
		}

		// The account's values in the shape of the lobby.userVariables answer: p = [points, level, nextLevelPct, levelPointsMax, weekPoints].
		public ISFSObject UserValues(Account a)
		{
			var ue = SFSObject.NewInstance();
			int level = a.Level;
			long start = State.LevelStart(level), next = State.LevelStart(level + 1);
			ue.PutLongArray("p", new[] { a.Experience, level, (a.Experience - start) * 100 / (next - start), next, a.WeekPoints });
			ue.PutLong("cl", a.Coins);
			ue.PutLong("cr", a.Credits);
			ue.PutLong("mc", a.MaxCoins);
			ue.PutIntArray("g", new[] { a.GamesPlayed, a.GamesWon });
			ue.PutIntArray("a", new[] { 0, 0 });
			ue.PutInt("lr", state.LoyaltyRanges.FindIndex(r => level >= r.Min && level <= r.Max));
			return ue;
		}

		public ISFSObject UserObject(Session s, bool withVars)
		{
			var user = SFSObject.NewInstance();
			user.PutInt("id", s.Id);
			user.PutUtfString("name", s.Name);
			// Privilege ids follow SmartFoxServer 2X's default profiles, where 1 is a standard
			// user and 3 an administrator. This stub gives only these two and never gives guest
			// (0) or moderator (2).
			user.PutShort("privilegeId", (short)(s.Account != null && s.Account.Admin ? 3 : 1));
			if (withVars)
			{
				user.PutSFSObject("vars", UserVars(s.Account));
			}
			return user;
		}

		public ISFSObject RoomObject(Room room, bool withUsers)
		{
			var obj = SFSObject.NewInstance();
			obj.PutInt("id", room.Id);
			obj.PutUtfString("name", room.Name);
			obj.PutUtfString("groupId", room.GroupId);
			obj.PutBool("isGame", room.IsGame);
			obj.PutInt("maxUsers", room.MaxUsers);
			obj.PutInt("userCount", room.Users.Count);
			obj.PutSFSObject("vars", room.Vars);
			if (withUsers)
			{
				var users = SFSArray.NewInstance();
				foreach (Session u in room.Users)
				{
					users.AddSFSObject(UserObject(u, true));
				}
				obj.PutSFSArray("users", users);
			}
			return obj;
		}

		// Sends the account's user variables to its client and to the clients sharing a room with it.
		public void PushUserVars(Session s)
		{
			var res = SFSObject.NewInstance();
			res.PutSFSObject("user", UserObject(s, true));
			// Each update carries the whole user object with all its variables. SmartFoxServer 2X
			// sends only the variables that changed, listed by name.
			foreach (Session other in s.Rooms.SelectMany(r => r.Users).Append(s).Distinct())
			{
				other.Send("userVariablesUpdate", res);
			}
		}

		// Pushes the new values of an account to its client, when it is online.
		public void PushUserVars(Account account)
		{
			Session s = sessions.FirstOrDefault(o => o.Account == account);
			if (s != null)
			{
				PushUserVars(s);
			}
		}

		public void SetRoomVariable(Room room, string name, SFSDataWrapper value)
		{
			room.Vars.Put(name, value);
			var vars = SFSObject.NewInstance();
			vars.Put(name, value);
			var res = SFSObject.NewInstance();
			res.PutInt("room", room.Id);
			res.PutSFSObject("vars", vars);
			foreach (Session u in room.Users)
			{
				u.Send("roomVariablesUpdate", res);
			}
		}

		// Told when a user logs in (true) or its session ends (false).
		public event Action<Account, bool> Presence;

		// Told before a client enters a room (its variables may still be set for the roomJoin).
		public event Action<Session, Room> Joining;

		// The client joins the room (leaving the rooms it was in): roomJoin to it, userEnterRoom to the others.
		public void Join(Session s, Room room)
		{
			// SmartFoxServer 2X refuses to join a full room, but this Join checks no capacity;
			// callers such as Rooms compare Users.Count with MaxUsers first. It also leaves every
			// room the client is in, where SmartFoxServer 2X leaves at most the one room named as
			// the room to leave.
			if (s.Rooms.Contains(room))
			{
				return;
			}
			Joining?.Invoke(s, room);
			foreach (Room old in s.Rooms.ToList())
			{
				Leave(s, old, true);
			}
			var enter = SFSObject.NewInstance();
			enter.PutInt("room", room.Id);
			enter.PutSFSObject("user", UserObject(s, true));
			foreach (Session u in room.Users)
			{
				u.Send("userEnterRoom", enter);
			}
			room.Users.Add(s);
			s.Rooms.Add(room);
			var res = SFSObject.NewInstance();
			res.PutSFSObject("room", RoomObject(room, true));
			s.Send("roomJoin", res);
		}

		public void Leave(Session s, Room room, bool tellSelf)
		{
			if (!room.Users.Remove(s))
			{
				return;
			}
			s.Rooms.Remove(room);
			var exit = SFSObject.NewInstance();
			exit.PutInt("room", room.Id);
			exit.PutInt("user", s.Id);
			foreach (Session u in room.Users)
			{
				u.Send("userExitRoom", exit);
			}
			if (tellSelf)
			{
				s.Send("userExitRoom", exit);
			}
		}
	}
}
