// Stand-in for the game's SmartFox extension, tournaments and ranking area: the tournament (rounds with start times, players
// joined, prizes; each round's games played as bingo rooms of two), and the weekly ranking of users by the points rooms gave them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class TournamentRound
	{
		public int Id;
		public DateTime Start;
		public DateTime End;
		// Who plays the round (all joined for the first, the winners of the last for the others), its games, its winners.
		public readonly List<Account> Players = new List<Account>();
		public readonly List<TournamentGame> Games = new List<TournamentGame>();
		public readonly List<Account> Winners = new List<Account>();
		public bool Over;
	}

	public class TournamentGame
	{
		public int Id;
		public Room Room;
		public DateTime Start;
		public DateTime? Finish;
		public readonly List<Account> Players = new List<Account>();
		public Account Winner;
	}

	public class Tournament
	{
		public int Id;
		public string Title;
		public string Description;
		public int MaxPlayers;
		public long Fee;
		public long Prize;
		public readonly List<Account> Players = new List<Account>();
		public readonly List<TournamentRound> Rounds = new List<TournamentRound>();
		public readonly List<Account> Winners = new List<Account>();
	}

	public class Tournaments
	{
		public const string Group = "tournaments";

		readonly State state;
		readonly SfsServer sfs;
		readonly Timer timer;
		// Results told to a player when its client next asks tournament.next (back in the lobby): command and params.
		readonly Dictionary<long, List<Tuple<string, ISFSObject>>> pending = new Dictionary<long, List<Tuple<string, ISFSObject>>>();
		int nextId = 1;
		DateTime weekEnd;

		// The next tournament's shape: rounds, their length and the pause between them, seats, entry fee, prize to the winners.
		public TimeSpan StartDelay = TimeSpan.FromMinutes(1);
		public TimeSpan RoundTime = TimeSpan.FromMinutes(10);
		public TimeSpan RoundGap = TimeSpan.FromMinutes(1);
		public int NumRounds = 3;
		public int MaxPlayers = 8;
		public long Fee = 500;
		public long Prize = 10000;

		public Tournament Current { get; private set; }

		public Tournaments(State state, SfsServer sfs, Bingo bingo)
		{
			this.state = state;
			this.sfs = sfs;
			sfs.On("tournament.next", Next);
			sfs.On("tournament.info", Info);
			sfs.On("tournament.join", Join);
			sfs.On("room.playTournament", Play);
			sfs.On("ranking.rankingstatus", RankingStatus);
			sfs.On("ranking.ranking", Ranking);
			bingo.RoundOver += GameOver;
			lock (state.Sync)
			{
				weekEnd = NextWeek(DateTime.UtcNow);
				Schedule(DateTime.UtcNow + StartDelay);
			}
			timer = new Timer(_ => Tick(), null, 200, 200);
		}

		static long Millis(DateTime time)
		{
			return (long)(time - DateTime.UnixEpoch).TotalMilliseconds;
		}

		// A new tournament whose first round starts then.
		public Tournament Schedule(DateTime firstStart)
		{
			int id = nextId++;
			var t = new Tournament { Id = id, Title = "Tournament " + id, Description = "Win a bingo against each rival, round after round, to win the prize.", MaxPlayers = MaxPlayers, Fee = Fee, Prize = Prize };
			for (int i = 0; i < NumRounds; i++)
			{
				DateTime start = firstStart + TimeSpan.FromTicks((RoundTime + RoundGap).Ticks * i);
				t.Rounds.Add(new TournamentRound { Id = id * 100 + i + 1, Start = start, End = start + RoundTime });
			}
			Current = t;
			return t;
		}

		// The shape of the tournaments scheduled from now: seats, as many rounds as halve them to one winner, round starts that far
		// apart (the pause between rounds included). The current tournament is scheduled again in that shape while nobody has joined it.
		public Tournament Reshape(int seats, TimeSpan apart)
		{
			MaxPlayers = seats;
			NumRounds = (int)Math.Ceiling(Math.Log2(seats));
			RoundTime = apart - RoundGap;
			return Current.Players.Count == 0 ? Schedule(DateTime.UtcNow + StartDelay) : Current;
		}

		TournamentRound ActiveRound(DateTime now)
		{
			return Current.Rounds.FirstOrDefault(r => now >= r.Start && now < r.End && !r.Over);
		}

		// The player's game of the round, once played.
		static TournamentGame Played(TournamentRound r, Account a)
		{
			return r.Games.FirstOrDefault(g => g.Finish != null && g.Players.Contains(a));
		}

		// Still in: joined, no winner yet, and among the winners of the last round that ended or that it played.
		bool Playing(Account a)
		{
			TournamentRound last = Current.Rounds.LastOrDefault(r => r.Over || Played(r, a) != null);
			return Current.Players.Contains(a) && Current.Winners.Count == 0 && (last == null || last.Winners.Contains(a));
		}

		// A round whose game the player has played ends for it when that game finished.
		ISFSObject TournamentObject(Tournament t, Account a)
		{
			DateTime now = DateTime.UtcNow;
			var obj = SFSObject.NewInstance();
			obj.PutInt("id", t.Id);
			obj.PutUtfString("title", t.Title);
			obj.PutUtfString("description", t.Description);
			obj.PutInt("maxPlayers", t.MaxPlayers);
			obj.PutLong("coinsl", t.Fee);
			obj.PutInt("countPlayers", t.Players.Count);
			obj.PutBool("active", now >= t.Rounds[0].Start && now < t.Rounds.Last().End);
			var prizes = SFSArray.NewInstance();
			prizes.AddSFSObject(State.Benefit(1, 2, "lobby.coins", t.Prize));
			obj.PutSFSArray("prize", prizes);
			var rounds = SFSArray.NewInstance();
			foreach (TournamentRound r in t.Rounds)
			{
				var ro = SFSObject.NewInstance();
				ro.PutInt("id", r.Id);
				ro.PutLong("start", Millis(r.Start));
				TournamentGame played = Played(r, a);
				DateTime end = played == null ? r.End : played.Finish.Value;
				ro.PutLong("end", Millis(end));
				ro.PutBool("active", now >= r.Start && now < end && !r.Over);
				rounds.AddSFSObject(ro);
			}
			obj.PutSFSArray("rounds", rounds);
			return obj;
		}

		// tournament.next: the tournament and where the player stands in it; then the results waiting for it.
		void Next(Session s, ISFSObject p, Room room)
		{
			var res = SFSObject.NewInstance();
			res.PutSFSObject("tournament", TournamentObject(Current, s.Account));
			res.PutBool("joined", Current.Players.Contains(s.Account));
			res.PutBool("playing", Playing(s.Account));
			res.PutBool("winner", Current.Winners.Contains(s.Account));
			res.PutBool("free", Current.Fee == 0);
			sfs.Reply(s, "tournament.next", res);
			List<Tuple<string, ISFSObject>> results;
			if (pending.Remove(s.Account.Id, out results))
			{
				results.ForEach(r => sfs.Reply(s, r.Item1, r.Item2));
			}
		}

		// tournament.info: the tournament; with idRound, that round's games and their players.
		void Info(Session s, ISFSObject p, Room room)
		{
			var res = SFSObject.NewInstance();
			res.PutSFSObject("tournament", TournamentObject(Current, s.Account));
			if (p.ContainsKey("idRound"))
			{
				int id = p.GetInt("idRound");
				TournamentRound round = Current.Rounds.FirstOrDefault(r => r.Id == id);
				var games = SFSArray.NewInstance();
				foreach (TournamentGame g in round == null ? new List<TournamentGame>() : round.Games)
				{
					var go = SFSObject.NewInstance();
					go.PutLong("id", g.Id);
					go.PutLong("idGame", g.Room.Id);
					go.PutLong("start", Millis(g.Start));
					go.PutLong("finish", g.Finish == null ? 0 : Millis(g.Finish.Value));
					var players = SFSArray.NewInstance();
					foreach (Account a in g.Players)
					{
						var po = SFSObject.NewInstance();
						po.PutLong("id", a.Id);
						po.PutLong("idUser", a.Id);
						po.PutUtfString("nickname", a.Nick);
						po.PutInt("level", a.Level);
						po.PutInt("wonGames", g.Winner == a ? 1 : 0);
						po.PutInt("lossGames", g.Winner != null && g.Winner != a ? 1 : 0);
						po.PutBool("winner", g.Winner == a);
						players.AddSFSObject(po);
					}
					go.PutSFSArray("players", players);
					games.AddSFSObject(go);
				}
				res.PutInt("idRound", id);
				res.PutSFSArray("games", games);
			}
			sfs.Reply(s, "tournament.info", res);
		}

		// tournament.join: a seat until the first round ends, for the entry fee.
		void Join(Session s, ISFSObject p, Room room)
		{
			Account a = s.Account;
			if (!Current.Players.Contains(a) && Current.Players.Count < Current.MaxPlayers && DateTime.UtcNow < Current.Rounds[0].End && a.Coins >= Current.Fee)
			{
				a.Coins -= Current.Fee;
				Current.Players.Add(a);
				Current.Rounds[0].Players.Add(a);
				sfs.PushUserVars(s);
			}
			var res = SFSObject.NewInstance();
			res.PutSFSObject("tournament", TournamentObject(Current, s.Account));
			res.PutBool("joined", Current.Players.Contains(a));
			res.PutBool("playing", Playing(a));
			sfs.Reply(s, "tournament.join", res);
		}

		// room.playTournament: into the player's game of the active round; the first to come wait in a new game for a rival.
		void Play(Session s, ISFSObject p, Room ignored)
		{
			TournamentRound round = ActiveRound(DateTime.UtcNow);
			if (round == null || !round.Players.Contains(s.Account) || Played(round, s.Account) != null)
			{
				var err = SFSObject.NewInstance();
				err.PutInt("idMessage", Rooms.ErrorRoom);
				sfs.Reply(s, "error", err);
				return;
			}
			TournamentGame game = round.Games.FirstOrDefault(g => g.Players.Contains(s.Account));
			if (game == null)
			{
				game = round.Games.LastOrDefault(g => g.Players.Count < 2 && g.Finish == null);
				if (game == null)
				{
					game = new TournamentGame { Id = round.Id * 100 + round.Games.Count + 1, Start = DateTime.UtcNow };
					game.Room = state.AddRoom(Current.Title + " " + game.Id, Group, true, 2);
					var r = SFSObject.NewInstance();
					r.PutUtfString("roomName", game.Room.Name);
					r.PutBool("private", true);
					r.PutLong("bel", 0);
					r.PutInt("o", -1);
					game.Room.Vars.PutSFSObject("r", r);
					round.Games.Add(game);
				}
				game.Players.Add(s.Account);
			}
			sfs.Join(s, game.Room);
		}

		// A bingo room's round ended: in a tournament game, the first of its players with the bingo wins the game.
		void GameOver(Room room, long[] bingoWinners)
		{
			TournamentRound round = Current.Rounds.FirstOrDefault(r => r.Games.Any(g => g.Room == room));
			if (round == null)
			{
				return;
			}
			TournamentGame game = round.Games.First(g => g.Room == room);
			game.Finish = DateTime.UtcNow;
			game.Winner = game.Players.FirstOrDefault(a => bingoWinners.Contains(a.Id));
			state.Rooms.Remove(room);
			foreach (Account a in game.Players.Where(a => a != game.Winner))
			{
				Tell(a, "tournament.loseRound", SFSObject.NewInstance());
			}
			if (game.Winner == null)
			{
				return;
			}
			round.Winners.Add(game.Winner);
			int index = Current.Rounds.IndexOf(round);
			if (index == Current.Rounds.Count - 1)
			{
				Current.Winners.Add(game.Winner);
				game.Winner.Coins += Current.Prize;
				sfs.PushUserVars(game.Winner);
				Tell(game.Winner, "tournament.winTournament", SFSObject.NewInstance());
			}
			else
			{
				Current.Rounds[index + 1].Players.Add(game.Winner);
				var res = SFSObject.NewInstance();
				res.PutLong("nextRound", Millis(Current.Rounds[index + 1].Start));
				Tell(game.Winner, "tournament.winRound", res);
			}
		}

		void Tell(Account a, string command, ISFSObject p)
		{
			List<Tuple<string, ISFSObject>> list;
			if (!pending.TryGetValue(a.Id, out list))
			{
				pending[a.Id] = list = new List<Tuple<string, ISFSObject>>();
			}
			list.Add(Tuple.Create(command, p));
		}

		// A round's end: the games still open are closed (their players back to the lobby), the players without a win lose;
		// after the last round a new tournament is scheduled.
		void Tick()
		{
			lock (state.Sync)
			{
				DateTime now = DateTime.UtcNow;
				foreach (TournamentRound round in Current.Rounds.Where(r => !r.Over && now >= r.End))
				{
					round.Over = true;
					foreach (TournamentGame g in round.Games.Where(g => g.Finish == null))
					{
						g.Finish = now;
						state.Rooms.Remove(g.Room);
						g.Room.Users.ToList().ForEach(u => sfs.Join(u, state.Lobby));
					}
					foreach (Account a in round.Players.Where(a => !round.Winners.Contains(a) && !round.Games.Any(g => g.Players.Contains(a) && g.Winner != null)))
					{
						Tell(a, "tournament.loseRound", SFSObject.NewInstance());
					}
				}
				if (Current.Rounds.All(r => r.Over))
				{
					Schedule(now + StartDelay);
				}
			}
		}

		static DateTime NextWeek(DateTime now)
		{
			DateTime day = now.Date.AddDays(1);
			while (day.DayOfWeek != DayOfWeek.Monday)
			{
				day = day.AddDays(1);
			}
			return day;
		}

		// The week's points: they start over when the week ends.
		List<Account> Ranked()
		{
			if (DateTime.UtcNow >= weekEnd)
			{
				state.Accounts.ForEach(a => a.WeekPoints = 0);
				weekEnd = NextWeek(DateTime.UtcNow);
			}
			return state.Accounts.Where(a => a.WeekPoints > 0).OrderByDescending(a => a.WeekPoints).ThenBy(a => a.Id).ToList();
		}

		// rt: one row a user, [id, nick, country, week points, level, total points, id], best first.
		ISFSArray Rows(IEnumerable<Account> accounts)
		{
			var rt = SFSArray.NewInstance();
			foreach (Account a in accounts)
			{
				var row = SFSArray.NewInstance();
				row.AddLong(a.Id);
				row.AddUtfString(a.Nick);
				row.AddUtfString(a.Country);
				row.AddInt((int)a.WeekPoints);
				row.AddInt(a.Level);
				row.AddLong(a.Experience);
				row.AddLong(a.Id);
				rt.AddSFSArray(row);
			}
			return rt;
		}

		// ranking.rankingstatus: the week's ranking (none when nobody has points yet) and when it closes (nr).
		void RankingStatus(Session s, ISFSObject p, Room room)
		{
			List<Account> ranked = Ranked();
			var res = SFSObject.NewInstance();
			if (ranked.Count > 0)
			{
				res.PutSFSArray("rt", Rows(ranked));
			}
			res.PutLong("nr", Millis(weekEnd));
			sfs.Reply(s, "ranking.rankingstatus", res);
		}

		// ranking.ranking: this week's (prev 0); past weeks are not kept.
		void Ranking(Session s, ISFSObject p, Room room)
		{
			var res = SFSObject.NewInstance();
			res.PutSFSArray("rt", Rows(p.GetShort("prev") == 0 ? Ranked() : new List<Account>()));
			sfs.Reply(s, "ranking.ranking", res);
		}

		public void Stop()
		{
			timer.Dispose();
		}
	}
}
