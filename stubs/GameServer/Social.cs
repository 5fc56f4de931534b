// Stand-in for the game's social services: friends, requests, blocks, favourites and matches (web API), the avatar picture,
// and the SmartFox commands lobby.profile, lobby.achievedAchievements and lobby.changeNickname.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class Social
	{
		// From asked To (request), From blocked To (ban), or From has To as a friend (one each way).
		public class Link
		{
			public long From;
			public long To;
			public bool Favourite;
			public DateTime Since = DateTime.UtcNow;
		}

		// A game played in a room: its players with the coins they paid for cards and the coins they won.
		public class Match
		{
			public long Id;
			public string RoomName;
			public long Coins;
			public bool Pairs;
			public bool Fast;
			public int Rounds = 1;
			public readonly List<Tuple<long, long, long>> Players = new List<Tuple<long, long, long>>();
		}

		// An achievement: achieved when the account's value reaches Goal.
		class Goal
		{
			public string Id, Category, Subcategory;
			public int CategoryOrder, Order, Points, Coins;
			public long Target;
			public Func<Account, Social, long> Value;
		}

		public const int MinNickLength = 2;

		readonly State state;
		readonly SfsServer sfs;
		public readonly List<Link> Friends = new List<Link>();
		public readonly List<Link> Requests = new List<Link>();
		public readonly List<Link> Bans = new List<Link>();
		public readonly List<Match> Matches = new List<Match>();
		readonly List<Goal> goals;

		public Social(State state, SfsServer sfs, WebApi web)
		{
			this.state = state;
			this.sfs = sfs;
			web.Routes.Add(Route);
			sfs.On("lobby.profile", Profile);
			sfs.On("lobby.achievedAchievements", Achievements);
			sfs.On("lobby.changeNickname", ChangeNickname);
			sfs.Presence += (a, online) =>
			{
				foreach (long friend in FriendsOf(a.Id).ToList())
				{
					Tell(friend, online ? "friend.online" : "friend.offline", a.Id);
				}
			};
			goals = new List<Goal>
			{
				new Goal { Id = "play1", Category = "Games", Subcategory = "Played", CategoryOrder = 1, Order = 1, Points = 10, Coins = 100, Target = 1, Value = (a, s) => a.GamesPlayed },
				new Goal { Id = "play10", Category = "Games", Subcategory = "Played", CategoryOrder = 1, Order = 1, Points = 20, Coins = 500, Target = 10, Value = (a, s) => a.GamesPlayed },
				new Goal { Id = "win1", Category = "Games", Subcategory = "Won", CategoryOrder = 1, Order = 2, Points = 20, Coins = 200, Target = 1, Value = (a, s) => a.GamesWon },
				new Goal { Id = "friend1", Category = "Social", Subcategory = "Friends", CategoryOrder = 2, Order = 1, Points = 10, Coins = 100, Target = 1, Value = (a, s) => s.FriendsOf(a.Id).Count() },
				new Goal { Id = "level5", Category = "Levels", Subcategory = "Level", CategoryOrder = 3, Order = 1, Points = 30, Coins = 300, Target = 5, Value = (a, s) => a.Level },
			};
		}

		public IEnumerable<long> FriendsOf(long id)
		{
			return Friends.Where(f => f.From == id).Select(f => f.To);
		}

		public bool AreFriends(long a, long b)
		{
			return Friends.Any(f => f.From == a && f.To == b);
		}

		bool Blocked(long a, long b)
		{
			return Bans.Any(x => (x.From == a && x.To == b) || (x.From == b && x.To == a));
		}

		void Unfriend(long a, long b)
		{
			Friends.RemoveAll(f => (f.From == a && f.To == b) || (f.From == b && f.To == a));
			Requests.RemoveAll(r => (r.From == a && r.To == b) || (r.From == b && r.To == a));
		}

		// Tells a user's client, when online, an extension event ({idUser} of the other user).
		void Tell(long to, string command, long idUser)
		{
			Session s = sfs.FindSession(to);
			if (s != null)
			{
				var p = SFSObject.NewInstance();
				p.PutLong("idUser", idUser);
				sfs.Reply(s, command, p);
			}
		}

		// Records a game of a room (Bingo.cs calls it when a round ends).
		public void RecordMatch(Room room, long pot, IEnumerable<Tuple<long, long, long>> players, bool pairs, bool fast, int rounds)
		{
			var match = new Match { Id = Matches.Count + 1, RoomName = room.Name, Coins = pot, Pairs = pairs, Fast = fast, Rounds = rounds };
			match.Players.AddRange(players);
			Matches.Add(match);
		}

		static long Millis(DateTime time)
		{
			return (long)(time - DateTime.UnixEpoch).TotalMilliseconds;
		}

		static string Json(JToken token)
		{
			return token.ToString(Formatting.None);
		}

		JObject UserJson(long id)
		{
			Account a = state.FindById(id);
			return new JObject { ["id"] = id, ["nickname"] = a == null ? string.Empty : a.Nick, ["locale"] = "en" };
		}

		JObject FriendJson(Link link)
		{
			Account a = state.FindById(link.To);
			var friend = new JObject
			{
				["relationship"] = new JObject
				{
					["friend"] = UserJson(link.To), ["favourite"] = link.Favourite, ["banned"] = false,
					["lastUpdate"] = Millis(link.Since), ["authType"] = a != null && a.Guest ? "Unkown" : "Talsavik"
				},
				["videoGame"] = new JObject { ["id"] = state.GameId },
				["videoGameType"] = new JObject { ["id"] = state.GameId, ["uid"] = state.GameName },
				["lastLogin"] = Millis(link.Since),
			};
			Session online = sfs.FindSession(link.To);
			if (online != null)
			{
				friend["server"] = new JObject { ["id"] = online.Host };
			}
			return friend;
		}

		JObject NoticeJson(Link link, long me)
		{
			long other = link.From == me ? link.To : link.From;
			return new JObject { ["user"] = UserJson(other), ["lastUpdate"] = Millis(link.Since), ["sent"] = link.From == me };
		}

		static string Page(IEnumerable<JObject> all, Dictionary<string, string> args, int total)
		{
			var list = all.ToList();
			int start = Math.Max(0, Int(args, "start", 0)), max = Int(args, "max", -1);
			var page = list.Skip(start);
			if (max >= 0)
			{
				page = page.Take(max);
			}
			return Json(new JObject { ["values"] = new JArray(page), ["totalAmount"] = total });
		}

		static int Int(Dictionary<string, string> args, string key, int fallback)
		{
			string v;
			int n;
			return args.TryGetValue(key, out v) && int.TryParse(v, out n) ? n : fallback;
		}

		static Tuple<int, object> Fail(int status, string code)
		{
			return Tuple.Create(status, (object)Json(new JObject { ["error"] = code }));
		}

		static Tuple<int, object> Ok(string body)
		{
			return Tuple.Create(200, (object)body);
		}

		// The web routes: /api/friends..., /api/matches, /api/game/{id}/user/{tid}/picture; null for other paths.
		Tuple<int, object> Route(string method, string[] seg, Dictionary<string, string> args)
		{
			if (seg.Length == 6 && seg[0] == "api" && seg[1] == "game" && seg[3] == "user" && seg[5] == "picture")
			{
				return Tuple.Create(200, (object)BlankPng(Math.Clamp(Int(args, "width", 1), 1, 512), Math.Clamp(Int(args, "height", 1), 1, 512)));
			}
			if (seg.Length < 2 || seg[0] != "api" || (seg[1] != "friends" && seg[1] != "matches"))
			{
				return null;
			}
			string token;
			Account me = state.FindByToken(args.TryGetValue("talsavikToken", out token) ? token : null);
			if (me == null)
			{
				return Fail(401, "invalid_token");
			}
			if (seg[1] == "matches")
			{
				var mine = Matches.Where(m => m.Players.Any(p => p.Item1 == me.Id)).Reverse().ToList();
				return Ok(Page(mine.Select(MatchJson), args, mine.Count));
			}
			string what = seg.Length > 2 ? seg[2] : null;
			long id;
			if (what == "requests" || what == "bans")
			{
				List<Link> links = what == "requests" ? Requests : Bans;
				if (seg.Length == 3 && method == "GET")
				{
					var mine = what == "requests" ? Requests.Where(r => r.From == me.Id || r.To == me.Id).ToList() : Bans.Where(b => b.From == me.Id).ToList();
					string type = args.TryGetValue("type", out type) ? type : "All";
					mine = mine.Where(r => type == "All" || (type == "Sent") == (r.From == me.Id)).ToList();
					int total = what == "requests" ? Requests.Count(r => r.To == me.Id) : mine.Count;
					return Ok(Page(mine.Select(r => NoticeJson(r, me.Id)), args, total));
				}
				if (seg.Length != 4 || !long.TryParse(seg[3], out id) || state.FindById(id) == null || id == me.Id)
				{
					return Fail(404, "user_not_found");
				}
				return what == "requests" ? RequestAction(method, me.Id, id, args) : BanAction(method, me.Id, id);
			}
			if (seg.Length == 2 && method == "GET")
			{
				string type = args.TryGetValue("type", out type) ? type : "All";
				var mine = Friends.Where(f => f.From == me.Id && (type != "Favourites" || f.Favourite)).Select(FriendJson)
					.Where(f => type != "Online" || f["server"] != null).ToList();
				return Ok(Page(mine, args, mine.Count));
			}
			if (!long.TryParse(what, out id))
			{
				return Fail(404, "not_found");
			}
			Link link = Friends.FirstOrDefault(f => f.From == me.Id && f.To == id);
			if (link == null)
			{
				return Fail(404, "not_friends");
			}
			if (seg.Length == 4 && seg[3] == "favourite" && method == "PUT")
			{
				link.Favourite = args.TryGetValue("favourite", out string fav) && fav == "true";
				return Ok(Json(FriendJson(link)));
			}
			if (seg.Length == 3 && method == "DELETE")
			{
				Unfriend(me.Id, id);
				return Ok(Json(new JObject { ["deleted"] = id }));
			}
			return seg.Length == 3 && method == "GET" ? Ok(Json(FriendJson(link))) : Fail(404, "not_found");
		}

		// POST asks (a request the other already sent makes them friends), PUT answers one received (accept=true|false), DELETE withdraws one sent.
		Tuple<int, object> RequestAction(string method, long me, long other, Dictionary<string, string> args)
		{
			Link received = Requests.FirstOrDefault(r => r.From == other && r.To == me);
			switch (method)
			{
				case "POST":
					if (Blocked(me, other))
					{
						return Fail(403, "blocked");
					}
					if (AreFriends(me, other) || Requests.Any(r => r.From == me && r.To == other))
					{
						return Fail(409, "already_requested");
					}
					if (received != null)
					{
						return Accept(received);
					}
					Requests.Add(new Link { From = me, To = other });
					Tell(other, "friend.request", me);
					return Ok(Json(new JObject { ["requested"] = other }));
				case "PUT":
					if (received == null)
					{
						return Fail(404, "no_request");
					}
					if (args.TryGetValue("accept", out string accept) && accept == "true")
					{
						return Accept(received);
					}
					Requests.Remove(received);
					return Ok(Json(new JObject { ["rejected"] = other }));
				case "DELETE":
					return Requests.RemoveAll(r => r.From == me && r.To == other) > 0 ? Ok(Json(new JObject { ["deleted"] = other })) : Fail(404, "no_request");
			}
			return Fail(405, "method");
		}

		Tuple<int, object> Accept(Link request)
		{
			Requests.RemoveAll(r => (r.From == request.From && r.To == request.To) || (r.From == request.To && r.To == request.From));
			Friends.Add(new Link { From = request.From, To = request.To });
			Friends.Add(new Link { From = request.To, To = request.From });
			Tell(request.From, "friend.accept", request.To);
			return Ok(Json(new JObject { ["accepted"] = request.From }));
		}

		// POST blocks (ends the friendship and the requests between them), DELETE unblocks.
		Tuple<int, object> BanAction(string method, long me, long other)
		{
			if (method == "POST")
			{
				if (!Bans.Any(b => b.From == me && b.To == other))
				{
					Bans.Add(new Link { From = me, To = other });
				}
				Unfriend(me, other);
				return Ok(Json(new JObject { ["blocked"] = other }));
			}
			if (method == "DELETE")
			{
				return Bans.RemoveAll(b => b.From == me && b.To == other) > 0 ? Ok(Json(new JObject { ["unblocked"] = other })) : Fail(404, "not_blocked");
			}
			return Fail(405, "method");
		}

		JObject MatchJson(Match m)
		{
			return new JObject
			{
				["id"] = m.Id, ["coins"] = m.Coins, ["videoGame"] = new JObject { ["id"] = state.GameId },
				["gameConfig"] = new JObject { ["roomName"] = m.RoomName, ["pairs"] = m.Pairs, ["fast"] = m.Fast, ["rounds"] = m.Rounds },
				["userGameCoins"] = new JArray(m.Players.Select(p => new JObject { ["user"] = UserJson(p.Item1), ["coins"] = p.Item2, ["wonCoins"] = p.Item3 })),
			};
		}

		// A transparent PNG of the asked size (the stand-in has no pictures).
		internal static byte[] BlankPng(int width, int height)
		{
			var raw = new byte[height * (width * 4 + 1)];
			var data = new MemoryStream();
			using (var z = new ZLibStream(data, CompressionLevel.Fastest, true))
			{
				z.Write(raw, 0, raw.Length);
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			var ihdr = new byte[13];
			BigEndian(ihdr, 0, width);
			BigEndian(ihdr, 4, height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", data.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void BigEndian(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			BigEndian(head, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte x in head.Skip(4).Concat(data))
			{
				crc ^= x;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			var tail = new byte[4];
			BigEndian(tail, 0, (int)~crc);
			s.Write(tail, 0, 4);
		}

		// lobby.profile {id}: id, n and realName (the player's name), p (points, level, next level %), cl (coins), wg (games played, won).
		void Profile(Session s, ISFSObject p, Room room)
		{
			Account a = state.FindById(p.GetLong("id"));
			if (a == null || (a.Id != s.Account.Id && Bans.Any(b => b.From == a.Id && b.To == s.Account.Id)))
			{
				var error = SFSObject.NewInstance();
				error.PutUtfString("message", "Unknown user " + p.GetLong("id"));
				sfs.Reply(s, "error", error);
				return;
			}
			ISFSObject res = sfs.UserValues(a);
			res.PutLong("id", a.Id);
			res.PutUtfString("n", a.Nick);
			res.PutUtfString("realName", a.Nick);
			res.PutIntArray("wg", new[] { a.GamesPlayed, a.GamesWon });
			sfs.Reply(s, "lobby.profile", res);
		}

		// lobby.achievedAchievements {id}: every achievement (t "A") with achieved computed from that user's values.
		void Achievements(Session s, ISFSObject p, Room room)
		{
			Account a = state.FindById(p.GetLong("id")) ?? s.Account;
			var list = SFSArray.NewInstance();
			foreach (Goal g in goals)
			{
				var obj = SFSObject.NewInstance();
				obj.PutUtfString("t", "A");
				obj.PutUtfString("id", g.Id);
				obj.PutUtfString("title", "Achievements." + g.Id);
				obj.PutUtfString("description", g.Category + " " + g.Subcategory + " " + g.Target);
				obj.PutUtfString("category", g.Category);
				obj.PutInt("c_ord", g.CategoryOrder);
				obj.PutUtfString("subcategory", g.Subcategory);
				obj.PutInt("ord", g.Order);
				obj.PutInt("points", g.Points);
				obj.PutUtfString("image", string.Empty);
				obj.PutBool("directShare", false);
				var ben = SFSArray.NewInstance();
				ben.AddSFSObject(State.Benefit(1, 2, "lobby.coins", g.Coins));
				obj.PutSFSArray("ben", ben);
				obj.PutBool("achieved", g.Value(a, this) >= g.Target);
				list.AddSFSObject(obj);
			}
			var res = SFSObject.NewInstance();
			res.PutLong("id", a.Id);
			res.PutSFSArray("achievements", list);
			sfs.Reply(s, "lobby.achievedAchievements", res);
		}

		// lobby.changeNickname {nickname, test}: success, or error when too short or taken; test only checks.
		void ChangeNickname(Session s, ISFSObject p, Room room)
		{
			string nick = (p.GetUtfString("nickname") ?? string.Empty).Trim();
			string error = nick.Length < MinNickLength ? "The nickname needs at least " + MinNickLength + " characters"
				: state.Accounts.Any(a => a != s.Account && string.Equals(a.Nick, nick, StringComparison.OrdinalIgnoreCase)) ? "The nickname " + nick + " is taken"
				: null;
			var res = SFSObject.NewInstance();
			res.PutBool("success", error == null);
			if (error != null)
			{
				res.PutUtfString("error", error);
			}
			else if (!p.GetBool("test"))
			{
				s.Account.Nick = nick;
				sfs.PushUserVars(s);
			}
			sfs.Reply(s, "lobby.changeNickname", res);
		}
	}
}
