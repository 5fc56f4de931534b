// Stand-in for the game's SmartFox extension, rooms area: play now, new game, join, invites, back to the lobby, start votes.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class Rooms
	{
		public const string Group = "games";
		// Error ids the client shows as PopupSystem.ErrorMessage.<id>.
		public const int ErrorCoins = 2, ErrorRoom = 3;

		readonly State state;
		readonly SfsServer sfs;
		// Invites waiting for an answer: (inviter nick, invitee account id) -> room.
		readonly Dictionary<(string, long), Room> invites = new Dictionary<(string, long), Room>();
		// Start votes of a room whose owner asked to start before it filled: account id -> answer (null: not yet).
		readonly Dictionary<Room, Dictionary<long, bool?>> votes = new Dictionary<Room, Dictionary<long, bool?>>();
		// Account ids of the players away from their game (game.manualAbsent).
		readonly HashSet<long> away = new HashSet<long>();

		public int PlayNowSeats = 50;

		public Rooms(State state, SfsServer sfs, WebApi web)
		{
			this.state = state;
			this.sfs = sfs;
			web.Routes.Add((method, seg, args) => seg.Length == 6 && seg[0] == "api" && seg[1] == "user" && seg[2] == "match" && seg[5] == "link"
				? ShareLink(web.Port, seg[3], seg[4], args) : null);
			sfs.On("game.partner", Partner);
			sfs.On("room.play", Play);
			sfs.On("room.new", New);
			sfs.On("room.join", JoinByName);
			sfs.On("room.match", Match);
			sfs.On("room.invite", Invite);
			sfs.On("room.inviteresponse", InviteResponse);
			sfs.On("room.lobby", BackToLobby);
			sfs.On("game.start", GameStart);
			sfs.On("game.confirm", GameConfirm);
			sfs.On("game.manualAbsent", ManualAbsent);
		}

		static long Millis(DateTime time)
		{
			return (long)(time - DateTime.UnixEpoch).TotalMilliseconds;
		}

		public static ISFSObject Settings(Room room)
		{
			return room.Vars.GetSFSObject("r");
		}

		void Error(Session s, int id)
		{
			var res = SFSObject.NewInstance();
			res.PutInt("idMessage", id);
			sfs.Reply(s, "error", res);
		}

		// A game room: "r" as GameClient.GetRoom* read it (the bingo area adds its own fields and "bingo" when the room is first joined).
		Room Create(Session owner, ISFSObject p, int seats, long bet)
		{
			Room room = state.AddRoom("", Group, true, seats);
			room.Name = "Bingo " + room.Id;
			var r = SFSObject.NewInstance();
			r.PutUtfString("roomName", room.Name);
			r.PutBool("private", p.GetBool("private"));
			r.PutBool("pairs", p.GetBool("pairs"));
			r.PutBool("fast", p.GetBool("fast"));
			r.PutInt("ro", Math.Max(1, p.GetInt("rounds")));
			r.PutInt("mp", 0);
			r.PutLong("bel", bet);
			r.PutLong("bal", 0);
			r.PutInt("o", owner == null ? -1 : owner.Id);
			r.PutUtfString("lang", p.GetUtfString("lang") ?? string.Empty);
			r.PutUtfString("gameMode", p.GetUtfString("gameMode") ?? string.Empty);
			room.Vars.PutSFSObject("r", r);
			return room;
		}

		void Enter(Session s, Room room)
		{
			sfs.Join(s, room);
			if (Settings(room).GetLong("bel") > 0 && room.Users.Count == room.MaxUsers)
			{
				StartGame(room);
			}
		}

		// Play now: the first open public room of the mode with a seat, or a new one.
		void Play(Session s, ISFSObject p, Room ignored)
		{
			string mode = p.GetUtfString("gameMode") ?? string.Empty;
			Room room = state.Rooms.FirstOrDefault(r => r.GroupId == Group && Settings(r) != null && r.Users.Count < r.MaxUsers && !Settings(r).GetBool("private")
				&& Settings(r).GetLong("bel") == 0 && Settings(r).GetUtfString("gameMode") == mode);
			Enter(s, room ?? Create(null, p, PlayNowSeats, 0));
		}

		// A new game with a bet: the owner waits in it for the players (invitees are told).
		void New(Session s, ISFSObject p, Room ignored)
		{
			long bet = Math.Max(p.GetLong("coinsl"), state.MinCoinsGame);
			if (bet > s.Account.Coins)
			{
				Error(s, ErrorCoins);
				return;
			}
			int seats = Math.Clamp(p.GetInt("numUsers"), 2, 4);
			Room room = Create(s, p, seats, bet);
			Console.WriteLine("GameServer: " + s.Name + " waits in " + room.Name);
			Enter(s, room);
			SendInvites(s, room, p.GetUtfStringArray("invitees"));
		}

		void JoinByName(Session s, ISFSObject p, Room ignored)
		{
			Room room = state.Rooms.FirstOrDefault(r => r.GroupId == Group && r.Name == p.GetUtfString("nameRoom"));
			if (room == null || room.Users.Count >= room.MaxUsers || !room.Vars.IsNull("$GS"))
			{
				Error(s, ErrorRoom);
				return;
			}
			if (Settings(room).GetLong("bel") > s.Account.Coins)
			{
				Error(s, ErrorCoins);
				return;
			}
			Enter(s, room);
		}

		// A match (the admin's Match page, a push or a deep link's psMatch) names the waiting room to join.
		void Match(Session s, ISFSObject p, Room ignored)
		{
			p.PutUtfString("nameRoom", p.GetUtfString("psMatch"));
			JoinByName(s, p, ignored);
		}

		// room.invite to each invitee online: who invites, the bet, the seats and this server.
		void SendInvites(Session inviter, Room room, string[] invitees)
		{
			foreach (string nick in invitees ?? new string[0])
			{
				Session to = sfs.Sessions.FirstOrDefault(o => o.Name == nick && o != inviter);
				if (to == null)
				{
					continue;
				}
				invites[(inviter.Name, to.Account.Id)] = room;
				var server = SFSObject.NewInstance();
				server.PutUtfString("host", "127.0.0.1");
				server.PutInt("port", sfs.Port);
				server.PutShort("id", 1);
				var res = SFSObject.NewInstance();
				res.PutUtfString("inviter", inviter.Name);
				res.PutLong("coinsl", Settings(room).GetLong("bel"));
				res.PutInt("players", room.MaxUsers);
				res.PutUtfString("nameRoom", room.Name);
				res.PutSFSObject("server", server);
				sfs.Reply(to, "room.invite", res);
			}
		}

		// A challenge to one player: a two-seat game at the minimum bet, the inviter waiting in it.
		void Invite(Session s, ISFSObject p, Room ignored)
		{
			if (state.MinCoinsGame > s.Account.Coins)
			{
				Error(s, ErrorCoins);
				return;
			}
			Room room = Create(s, p, 2, state.MinCoinsGame);
			Enter(s, room);
			SendInvites(s, room, p.GetUtfStringArray("invitees"));
		}

		void InviteResponse(Session s, ISFSObject p, Room ignored)
		{
			var key = (p.GetUtfString("inviter"), s.Account.Id);
			Room room;
			if (!invites.TryGetValue(key, out room))
			{
				Error(s, ErrorRoom);
				return;
			}
			invites.Remove(key);
			if (!p.GetBool("response"))
			{
				return;
			}
			if (!state.Rooms.Contains(room) || room.Users.Count >= room.MaxUsers)
			{
				Error(s, ErrorRoom);
			}
			else if (Settings(room).GetLong("bel") > s.Account.Coins)
			{
				Error(s, ErrorCoins);
			}
			else
			{
				Enter(s, room);
			}
		}

		// Back to the lobby room; an emptied created game is closed.
		void BackToLobby(Session s, ISFSObject p, Room ignored)
		{
			Room room = s.Rooms.FirstOrDefault(r => r.IsGame);
			away.Remove(s.Account.Id);
			sfs.Join(s, state.Lobby);
			if (room != null && room.Users.Count == 0 && Settings(room).GetLong("bel") > 0)
			{
				state.Rooms.Remove(room);
				votes.Remove(room);
			}
			else if (room != null && votes.ContainsKey(room))
			{
				CancelStart(room);
			}
		}

		// The bets are taken and the game starts ($GS); the bag is the sum of the bets.
		void StartGame(Room room)
		{
			votes.Remove(room);
			long bet = Settings(room).GetLong("bel");
			foreach (Session u in room.Users)
			{
				u.Account.Coins -= bet;
				sfs.PushUserVars(u);
			}
			ISFSObject r = Settings(room);
			r.PutLong("bal", bet * room.Users.Count);
			sfs.SetRoomVariable(room, "r", new SFSDataWrapper(SFSDataType.SFS_OBJECT, r));
			sfs.SetRoomVariable(room, "$GS", new SFSDataWrapper(SFSDataType.UTF_STRING, Millis(DateTime.UtcNow).ToString()));
		}

		// The owner asks to start before the room is full: the others are asked (game.start), each answers game.confirm.
		void GameStart(Session s, ISFSObject p, Room room)
		{
			room = room ?? s.Rooms.FirstOrDefault(r => r.IsGame);
			if (room == null || Settings(room).GetInt("o") != s.Id || room.Users.Count < 2 || !room.Vars.IsNull("$GS"))
			{
				return;
			}
			votes[room] = room.Users.Where(u => u != s).ToDictionary(u => u.Account.Id, u => (bool?)null);
			foreach (Session u in room.Users.Where(u => u != s))
			{
				sfs.Reply(u, "game.start", SFSObject.NewInstance(), room);
			}
		}

		void GameConfirm(Session s, ISFSObject p, Room room)
		{
			room = room ?? s.Rooms.FirstOrDefault(r => r.IsGame);
			Dictionary<long, bool?> pending;
			if (room == null || !votes.TryGetValue(room, out pending) || !pending.ContainsKey(s.Account.Id))
			{
				return;
			}
			if (!p.GetBool("confirm"))
			{
				CancelStart(room);
				return;
			}
			pending[s.Account.Id] = true;
			if (pending.Values.All(v => v == true))
			{
				StartGame(room);
			}
		}

		// A pairs game's owner picks the partner (id: account id of a player in the room) before it starts: "r".pa.
		void Partner(Session s, ISFSObject p, Room room)
		{
			room = room ?? s.Rooms.FirstOrDefault(r => r.IsGame);
			long id = p.GetLong("id");
			if (room == null || !Settings(room).GetBool("pairs") || Settings(room).GetInt("o") != s.Id || !room.Vars.IsNull("$GS")
				|| id == s.Account.Id || !room.Users.Any(u => u.Account.Id == id))
			{
				return;
			}
			ISFSObject r = Settings(room);
			r.PutLong("pa", id);
			sfs.SetRoomVariable(room, "r", new SFSDataWrapper(SFSDataType.SFS_OBJECT, r));
		}

		// The share link of a game to create (web API /api/user/match/{game}/{platform}/link?coins=&players=): {url} to open it.
		Tuple<int, object> ShareLink(int port, string game, string platform, Dictionary<string, string> args)
		{
			long coins;
			int players;
			string value;
			if (game != state.GameName || !args.TryGetValue("coins", out value) || !long.TryParse(value, out coins) || coins < state.MinCoinsGame
				|| !args.TryGetValue("players", out value) || !int.TryParse(value, out players) || players < 2 || players > 4)
			{
				return Tuple.Create(400, (object)"{\"error\":\"invalid match\"}");
			}
			string url = string.Format("http://127.0.0.1:{0}/home/game/{1}/match?platform={2}&coins={3}&players={4}", port, game, Uri.EscapeDataString(platform), coins, players);
			return Tuple.Create(200, (object)("{\"url\":\"" + url + "\"}"));
		}

		// manualAbsent: the player leaves its game for a while (true) or is back (false); answered with the state kept.
		void ManualAbsent(Session s, ISFSObject p, Room room)
		{
			room = room ?? s.Rooms.FirstOrDefault(r => r.IsGame);
			if (room == null)
			{
				return;
			}
			if (p.GetBool("manualAbsent"))
			{
				away.Add(s.Account.Id);
			}
			else
			{
				away.Remove(s.Account.Id);
			}
			var res = SFSObject.NewInstance();
			res.PutBool("manualAbsent", away.Contains(s.Account.Id));
			sfs.Reply(s, "game.manualAbsent", res, room);
		}

		void CancelStart(Room room)
		{
			votes.Remove(room);
			foreach (Session u in room.Users)
			{
				sfs.Reply(u, "game.startcancel", SFSObject.NewInstance(), room);
			}
		}
	}
}
