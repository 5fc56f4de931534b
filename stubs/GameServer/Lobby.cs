// Stand-in for the game's SmartFox extension, lobby area: client ready (lobby join), ping, server time, ranges,
// daily bonus, reward actions and user variables.
using System;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class Lobby
	{
		readonly State state;
		readonly SfsServer sfs;

		public Lobby(State state, SfsServer sfs)
		{
			this.state = state;
			this.sfs = sfs;
			sfs.On("lobby.clientready", ClientReady);
			sfs.On("lobby.ping", Ping);
			sfs.On("lobby.timeserver", TimeServer);
			sfs.On("lobby.listRanges", ListRanges);
			sfs.On("lobby.dailybonus", DailyBonus);
			sfs.On("lobby.collectbonus", CollectBonus);
			sfs.On("lobby.haveRewardAction", HaveRewardAction);
			sfs.On("lobby.action", Action);
			sfs.On("lobby.deleteCurrency", DeleteCurrency);
			sfs.On("lobby.userVariables", UserVariables);
			sfs.On("lobby.listUsers", ListUsers);
		}

		static long Millis(DateTime time)
		{
			return (long)(time - DateTime.UnixEpoch).TotalMilliseconds;
		}

		// The lobby's hosts ("s": [name, ip, port, id] each, read by GameClient.GetAvailableHosts): this server's ports, ids 1, 2 ...
		public void SetHosts(params int[] ports)
		{
			var hosts = SFSArray.NewInstance();
			for (int i = 0; i < ports.Length; i++)
			{
				var host = SFSArray.NewInstance();
				host.AddUtfString("Room " + (i + 1));
				host.AddUtfString("127.0.0.1");
				host.AddInt(ports[i]);
				host.AddShort((short)(i + 1));
				hosts.AddSFSArray(host);
			}
			state.Lobby.Vars.PutSFSArray("s", hosts);
		}

		// The others in the lobby, "ud": each [u, nick, country, platform id, coins, credits, id, experience, level] (Friend(ISFSArray) reads 1, 3, 6, 8).
		void ListUsers(Session s, ISFSObject p, Room room)
		{
			var ud = SFSArray.NewInstance();
			foreach (Session u in state.Lobby.Users.Where(u => u != s))
			{
				var row = SFSArray.NewInstance();
				row.AddInt(u.Id);
				row.AddUtfString(u.Name);
				row.AddUtfString(u.Account.Country);
				row.AddLong(u.Account.Id);
				row.AddLong(u.Account.Coins);
				row.AddLong(u.Account.Credits);
				row.AddLong(u.Account.Id);
				row.AddLong(u.Account.Experience);
				row.AddInt(u.Account.Level);
				ud.AddSFSArray(row);
			}
			var res = SFSObject.NewInstance();
			res.PutSFSArray("ud", ud);
			sfs.Reply(s, "lobby.listUsers", res);
		}

		// An admin's message to a player (lobby.window): t its type, x [message, value].
		public void Window(Session s, string type, string message)
		{
			var res = SFSObject.NewInstance();
			res.PutUtfString("t", type);
			res.PutUtfStringArray("x", new[] { message, string.Empty });
			sfs.Reply(s, "lobby.window", res);
		}

		// Host migration (lobby.changeServer): the player is sent to the lobby host with that id (host, port, id of "s").
		public bool ChangeServer(Session s, short id)
		{
			ISFSArray hosts = state.Lobby.Vars.GetSFSArray("s");
			for (int i = 0; i < hosts.Size(); i++)
			{
				ISFSArray host = hosts.GetSFSArray(i);
				if (host.GetShort(3) == id)
				{
					var server = SFSObject.NewInstance();
					server.PutUtfString("host", host.GetUtfString(1));
					server.PutInt("port", host.GetInt(2));
					server.PutShort("id", id);
					var res = SFSObject.NewInstance();
					res.PutSFSObject("server", server);
					sfs.Reply(s, "lobby.changeServer", res);
					return true;
				}
			}
			return false;
		}

		// After the user variables: the client is put in the lobby room (TalsavikConnection waits for that room join).
		void ClientReady(Session s, ISFSObject p, Room room)
		{
			sfs.Join(s, state.Lobby);
		}

		// lobby.pong: u users online, r game rooms, cg the gifts held for the user (the scene's OnReceivedLobbyPong reads it so).
		void Ping(Session s, ISFSObject p, Room room)
		{
			var res = SFSObject.NewInstance();
			res.PutInt("u", sfs.Sessions.Count);
			res.PutInt("r", state.Rooms.Count(r => r.IsGame));
			res.PutInt("cg", s.Account.Gifts.Count);
			sfs.Reply(s, "lobby.pong", res);
		}

		void TimeServer(Session s, ISFSObject p, Room room)
		{
			var res = SFSObject.NewInstance();
			res.PutLong("t", Millis(DateTime.UtcNow));
			sfs.Reply(s, "lobby.timeserver", res);
		}

		void ListRanges(Session s, ISFSObject p, Room room)
		{
			var loyalty = SFSArray.NewInstance();
			foreach (LevelRange r in state.LoyaltyRanges)
			{
				var obj = SFSObject.NewInstance();
				obj.PutUtfString("title", r.Title);
				obj.PutUtfString("description", r.Title);
				obj.PutInt("min", r.Min);
				obj.PutInt("max", r.Max);
				obj.PutDouble("multiplier.dailyBonus", r.DailyBonusMultiplier);
				loyalty.AddSFSObject(obj);
			}
			var res = SFSObject.NewInstance();
			res.PutSFSArray("loyalty", loyalty);
			res.PutSFSArray("status", SFSArray.NewInstance());
			sfs.Reply(s, "lobby.listRanges", res);
		}

		bool BonusAvailable(Account a, DateTime now)
		{
			return a.LastBonus == null || now >= a.LastBonus.Value + state.DailyPeriod;
		}

		// The day of the streak that is (or was, once collected) today's: the streak breaks after a missed day.
		int BonusDay(Account a, DateTime now)
		{
			if (a.LastBonus == null || now >= a.LastBonus.Value + state.DailyPeriod + state.DailyPeriod)
			{
				return 1;
			}
			return BonusAvailable(a, now) ? a.BonusDay % state.DailyBonusCoins.Length + 1 : a.BonusDay;
		}

		long BonusCoins(Account a, int day)
		{
			int level = a.Level;
			LevelRange range = state.LoyaltyRanges.FirstOrDefault(r => level >= r.Min && level <= r.Max);
			return (long)(state.DailyBonusCoins[day - 1] * (range == null ? 1.0 : range.DailyBonusMultiplier));
		}

		// ncc: time (ms) from which the bonus can be collected; lcc: coins last collected; tcc: minutes left;
		// grantBonus: collectable now; db: the days, each {b: [coins benefit]}, today's with f (friends) and cf (coins a friend).
		ISFSObject DailyBonusState(Account a)
		{
			DateTime now = DateTime.UtcNow;
			bool available = BonusAvailable(a, now);
			DateTime next = available ? now : a.LastBonus.Value + state.DailyPeriod;
			int today = BonusDay(a, now);
			var days = SFSArray.NewInstance();
			for (int day = 1; day <= state.DailyBonusCoins.Length; day++)
			{
				var info = SFSObject.NewInstance();
				var benefits = SFSArray.NewInstance();
				benefits.AddSFSObject(State.Benefit(day, 2, "lobby.coins", BonusCoins(a, day)));
				info.PutSFSArray("b", benefits);
				if (day == today)
				{
					info.PutInt("f", 0);
					info.PutInt("cf", state.DailyBonusCoinsPerFriend);
				}
				days.AddSFSObject(info);
			}
			var res = SFSObject.NewInstance();
			res.PutLong("ncc", Millis(next));
			res.PutLong("lcc", a.LastBonusCoins);
			res.PutInt("tcc", (int)Math.Ceiling((next - now).TotalMinutes));
			res.PutBool("grantBonus", available);
			res.PutSFSArray("db", days);
			return res;
		}

		void DailyBonus(Session s, ISFSObject p, Room room)
		{
			sfs.Reply(s, "lobby.dailybonus", DailyBonusState(s.Account));
		}

		// Collects today's bonus when it is due (coins added, user variables pushed), then answers the new state.
		void CollectBonus(Session s, ISFSObject p, Room room)
		{
			Account a = s.Account;
			DateTime now = DateTime.UtcNow;
			if (BonusAvailable(a, now))
			{
				int day = BonusDay(a, now);
				long coins = BonusCoins(a, day);
				a.Coins += coins;
				a.LastBonus = now;
				a.BonusDay = day;
				a.LastBonusCoins = coins;
				sfs.PushUserVars(s);
			}
			sfs.Reply(s, "lobby.dailybonus", DailyBonusState(a));
		}

		TimeSpan RewardWait(Account a, string action, DateTime now)
		{
			DateTime last;
			if (!a.RewardActions.TryGetValue(action, out last))
			{
				return TimeSpan.Zero;
			}
			TimeSpan left = last + state.DailyPeriod - now;
			return left > TimeSpan.Zero ? left : TimeSpan.Zero;
		}

		ISFSArray RewardBenefits(string action)
		{
			var benefits = SFSArray.NewInstance();
			if (action == "social.dailyGift")
			{
				benefits.AddSFSObject(State.Benefit(1, 2, "lobby.coins", state.DailyGiftCoins));
			}
			else if (action == "social.share")
			{
				benefits.AddSFSObject(State.Benefit(2, 2, "lobby.coins", state.ShareCoins));
			}
			return benefits;
		}

		// d: the action; benefits: what it gives; giveUniqueBenefit: it gives them once a period; time: ms until it can be done again.
		void HaveRewardAction(Session s, ISFSObject p, Room room)
		{
			string action = p.GetUtfString("d");
			ISFSArray benefits = RewardBenefits(action);
			var res = SFSObject.NewInstance();
			res.PutUtfString("d", action);
			res.PutSFSArray("benefits", benefits);
			res.PutBool("giveUniqueBenefit", benefits.Size() > 0);
			res.PutLong("time", (long)RewardWait(s.Account, action, DateTime.UtcNow).TotalMilliseconds);
			if (action == Campaigns.LotteryAction)
			{
				// required: the highest ticket + 1 while the player has none, else the player's ticket + 1.
				res.PutInt("required", s.Account.LotteryTicket < 0 ? Campaigns.LotteryTickets + 1 : s.Account.LotteryTicket + 1);
			}
			sfs.Reply(s, "lobby.haveRewardAction", res);
		}

		// Does a reward action: when due, its coins benefits are added; lobby.onRewardAction tells the client.
		void Action(Session s, ISFSObject p, Room room)
		{
			Account a = s.Account;
			string action = p.GetUtfString("d");
			DateTime now = DateTime.UtcNow;
			if (action == Campaigns.LotteryAction)
			{
				Lottery(s, p.GetInt("u"));
				return;
			}
			ISFSArray benefits = RewardBenefits(action);
			bool granted = benefits.Size() > 0 && RewardWait(a, action, now) == TimeSpan.Zero;
			if (granted)
			{
				for (int i = 0; i < benefits.Size(); i++)
				{
					ISFSObject b = benefits.GetSFSObject(i);
					if (b.GetUtfString("de") == "lobby.coins")
					{
						a.Coins += b.GetInt("int");
					}
					else if (b.GetUtfString("de") == "lobby.credits")
					{
						a.Credits += b.GetInt("int");
					}
				}
				a.RewardActions[action] = now;
				sfs.PushUserVars(s);
			}
			var res = SFSObject.NewInstance();
			res.PutUtfString("d", action);
			res.PutBool("granted", granted);
			res.PutSFSArray("benefits", granted ? benefits : SFSArray.NewInstance());
			sfs.Reply(s, "lobby.onRewardAction", res);
		}

		// The Christmas lottery's ticket u - 1 (1..LotteryTickets): recorded once a player, when its price was paid.
		void Lottery(Session s, int u)
		{
			Account a = s.Account;
			bool granted = a.LotteryTicket < 0 && a.LotteryPaid >= Campaigns.LotteryPrice && u >= 1 && u <= Campaigns.LotteryTickets;
			if (granted)
			{
				a.LotteryTicket = u - 1;
				a.LotteryPaid -= Campaigns.LotteryPrice;
			}
			var res = SFSObject.NewInstance();
			res.PutUtfString("d", Campaigns.LotteryAction);
			res.PutBool("granted", granted);
			res.PutSFSArray("benefits", SFSArray.NewInstance());
			sfs.Reply(s, "lobby.onRewardAction", res);
		}

		// Takes amount of currencyType (0 coins, 1 credits) for reason; valid when the player has it. amount is sent back as the change.
		void DeleteCurrency(Session s, ISFSObject p, Room room)
		{
			Account a = s.Account;
			string reason = p.GetUtfString("reason") ?? string.Empty;
			long amount = p.GetLong("amount");
			bool credits = p.GetInt("currencyType") == 1;
			bool valid = amount > 0 && (credits ? a.Credits : a.Coins) >= amount;
			if (valid)
			{
				if (credits)
					a.Credits -= amount;
				else
					a.Coins -= amount;
				if (reason == Campaigns.LotteryAction && !credits)
					a.LotteryPaid += amount;
				sfs.PushUserVars(s);
			}
			var res = SFSObject.NewInstance();
			res.PutUtfString("reason", reason);
			res.PutLong("amount", valid ? -amount : 0);
			res.PutBool("valid", valid);
			sfs.Reply(s, "lobby.deleteCurrency", res);
		}

		// A player's values: id, u (SmartFox id, -1 offline), n, country and the user values (p, cl, cr, mc, g, a, lr), b.
		void UserVariables(Session s, ISFSObject p, Room room)
		{
			Account a = state.FindById(p.GetLong("id"));
			if (a == null)
			{
				var error = SFSObject.NewInstance();
				error.PutBool("error", true);
				error.PutUtfString("message", "Unknown user " + p.GetLong("id"));
				sfs.Reply(s, "lobby.userVariables", error);
				return;
			}
			Session online = sfs.FindSession(a.Id);
			ISFSObject res = sfs.UserValues(a);
			res.PutLong("id", a.Id);
			res.PutInt("u", online == null ? -1 : online.Id);
			res.PutUtfString("n", a.Nick);
			res.PutUtfString("country", a.Country);
			res.PutSFSArray("b", SFSArray.NewInstance());
			sfs.Reply(s, "lobby.userVariables", res);
		}
	}
}
