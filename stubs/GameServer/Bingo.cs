// Stand-in for the game's SmartFox extension, bingo area: the round of each game room (buy phase, balls, line / two
// lines / bingo paid from the pot), cards, gift cards, auto-buy, lucky ball info and nominations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace GameServer
{
	public class Bingo
	{
		// A player of a room: the cards dealt to it this round (card id = index + 1) and those it bought.
		class Player
		{
			public Account Account;
			public readonly List<byte[]> Pool = new List<byte[]>();
			public readonly List<byte> Bought = new List<byte>();
			public int FreeUsed;
			public int AutoCards;
			public int AutoGames;
			// The number of the lucky ball bought this round, drawn before the others.
			public int? Lucky;
			// This round: coins paid for cards, coins won, points won.
			public long Paid, Won;
			public int Points;
			// The prizes (by index) that a power-up in use multiplied for it, as it is told them: with what it was paid.
			public readonly Dictionary<int, ISFSObject> OwnWinners = new Dictionary<int, ISFSObject>();
		}

		class Round
		{
			public Room Room;
			public bool Playing;
			public DateTime Start;
			public DateTime NextBall;
			public DateTime? NextRound;
			public readonly List<byte> Drawn = new List<byte>();
			public readonly List<byte> Bag = new List<byte>();
			public int NextPrize;
			public long Pot;
			public long[] Prizes = new long[0];
			public ISFSArray Winners = SFSArray.NewInstance();
			public readonly Dictionary<long, Player> Players = new Dictionary<long, Player>();
			public readonly List<Session> ToTell = new List<Session>();
			// Nominations: the voted players and who voted whom.
			public readonly List<Account> Nominated = new List<Account>();
			public readonly Dictionary<long, long> Votes = new Dictionary<long, long>();
			public bool VotingOpen;
		}

		const int Prizes = 3;

		readonly State state;
		readonly SfsServer sfs;
		readonly Dictionary<Room, Round> rounds = new Dictionary<Room, Round>();
		readonly Random random = new Random();
		readonly Timer timer;
		readonly StoreItem luckyBallItem;

		// Keeps each played round as a match of its players (set by the server).
		public Social Social;
		// Offers double or nothing on a bingo prize.
		public Bonus Bonus;
		// Game rooms opened from now on hold nominations (set from the console).
		public bool Nominations;

		// Told when a room's round ends, with the ids of its bingo winners (a room no longer listed is then closed, not replayed).
		public event Action<Room, long[]> RoundOver;

		public Bingo(State state, SfsServer sfs)
		{
			this.state = state;
			this.sfs = sfs;
			sfs.Joining += (s, room) => { if (room.IsGame) { Open(room).ToTell.Add(s); } };
			sfs.On("bingo.buyCards", (s, p, room) => Buy(s, p, room, false));
			sfs.On("bingo.useGiftCards", (s, p, room) => Buy(s, p, room, true));
			sfs.On("bingo.autoBuy", AutoBuy);
			sfs.On("bingo.luckyBallInfo", LuckyBallInfo);
			sfs.On("utils.voteNominated", Vote);
			lock (state.Sync)
			{
				luckyBallItem = state.AddItem("Lucky ball", new[] { "bingo.luckyBall" }, state.BingoLuckyBallPrice, null);
				luckyBallItem.Scope = 2;
			}
			timer = new Timer(_ => Tick(), null, 20, 20);
		}

		public void Stop()
		{
			timer.Dispose();
		}

		static long Millis(DateTime time)
		{
			return (long)(time - DateTime.UnixEpoch).TotalMilliseconds;
		}

		// A game room plays bingo: its variables "r" (the bingo fields added to those already set) and "bingo", and its round.
		Round Open(Room room)
		{
			Round round;
			if (rounds.TryGetValue(room, out round))
			{
				return round;
			}
			ISFSObject r = room.Vars.ContainsKey("r") ? room.Vars.GetSFSObject("r") : SFSObject.NewInstance();
			if (!r.ContainsKey("roomName")) r.PutUtfString("roomName", room.Name);
			if (!r.ContainsKey("type")) r.PutUtfString("type", "bingo");
			if (!r.ContainsKey("maxCards")) r.PutInt("maxCards", state.BingoMaxCards);
			if (!r.ContainsKey("cardPrice")) r.PutInt("cardPrice", state.BingoCardPrice);
			if (!r.ContainsKey("maxFreeCards")) r.PutInt("maxFreeCards", state.BingoMaxFreeCards);
			if (!r.ContainsKey("nominations")) r.PutBool("nominations", Nominations);
			if (!r.ContainsKey("nominationsCost")) r.PutInt("nominationsCost", 100);
			room.Vars.PutSFSObject("r", r);
			round = new Round { Room = room };
			rounds[room] = round;
			StartBuying(round);
			return round;
		}

		ISFSObject Config(Round round)
		{
			return round.Room.Vars.GetSFSObject("r");
		}

		void StartBuying(Round round)
		{
			round.Playing = false;
			round.Start = DateTime.UtcNow;
			round.NextRound = null;
			round.Drawn.Clear();
			round.Bag.Clear();
			for (int n = 1; n <= 90; n++)
			{
				round.Bag.Add((byte)n);
			}
			round.NextPrize = 0;
			round.Pot = 0;
			round.Prizes = new long[Prizes];
			round.Winners = SFSArray.NewInstance();
			foreach (Player p in round.Players.Values)
			{
				p.Pool.Clear();
				p.Bought.Clear();
				p.FreeUsed = 0;
				p.Lucky = null;
				p.Paid = p.Won = p.Points = 0;
				p.OwnWinners.Clear();
			}
			StartVoting(round);
			SetRoundVariable(round);
		}

		void SetRoundVariable(Round round)
		{
			var v = SFSObject.NewInstance();
			v.PutBool("s", round.Playing);
			v.PutLong("tI", Millis(round.Start));
			v.PutInt("dS", (int)state.BingoBuyTime.TotalMilliseconds);
			v.PutInt("dG", (int)(state.BingoBallInterval.TotalMilliseconds * 90));
			sfs.SetRoomVariable(round.Room, "bingo", new SFSDataWrapper(SFSDataType.SFS_OBJECT, v));
		}

		Player PlayerOf(Round round, Account a)
		{
			Player p;
			if (!round.Players.TryGetValue(a.Id, out p))
			{
				p = new Player { Account = a };
				round.Players[a.Id] = p;
			}
			if (p.Pool.Count == 0 && !round.Playing)
			{
				int max = Config(round).GetInt("maxCards");
				for (int i = 0; i < max; i++)
				{
					p.Pool.Add(NewCard((byte)(i + 1)));
				}
			}
			return p;
		}

		// A 90-ball card: id, then 3 lines of 5 numbers, each number in its column (1-9, 10-19 ... 80-90), none twice.
		byte[] NewCard(byte id)
		{
			var card = new List<byte> { id };
			var used = new HashSet<int>();
			for (int line = 0; line < 3; line++)
			{
				foreach (int col in Enumerable.Range(0, 9).OrderBy(_ => random.Next()).Take(5).OrderBy(c => c))
				{
					int low = col == 0 ? 1 : col * 10, high = col == 8 ? 90 : col * 10 + 9;
					int n;
					do
					{
						n = random.Next(low, high + 1);
					}
					while (!used.Add(n));
					card.Add((byte)n);
				}
			}
			return card.ToArray();
		}

		static ByteArray Bytes(IEnumerable<byte[]> cards)
		{
			return new ByteArray(cards.SelectMany(c => c).ToArray());
		}

		// bingo.status for one player: phase, its cards, the cards still for sale, gifts, pot, winners, auto-buy.
		ISFSObject Status(Round round, Session s)
		{
			Player p = PlayerOf(round, s.Account);
			var res = SFSObject.NewInstance();
			res.PutBool("u", round.Playing);
			res.PutBool("p", p.Bought.Count > 0);
			res.PutLong("tI", Millis(round.Start));
			res.PutLong("ts", Millis(DateTime.UtcNow));
			res.PutByteArray("c", Bytes(p.Pool.Where(c => p.Bought.Contains(c[0]))));
			res.PutByteArray("cl", Bytes(round.Playing ? new byte[0][] : p.Pool.Where(c => !p.Bought.Contains(c[0]))));
			res.PutInt("gc", s.Account.GiftCards);
			res.PutInt("freeCardsAmount", p.FreeUsed);
			res.PutLongArray("pzl", round.Prizes);
			if (p.Lucky.HasValue)
			{
				res.PutInt("luckyBall", p.Lucky.Value);
			}
			if (round.Winners.Size() > 0)
			{
				res.PutSFSArray("wn", WinnersOf(round, s.Account));
			}
			if (p.AutoGames > 0)
			{
				var ab = SFSObject.NewInstance();
				ab.PutInt("games", p.AutoGames);
				ab.PutInt("cards", p.AutoCards);
				res.PutSFSObject("autoBuyData", ab);
			}
			return res;
		}

		void TellStatus(Round round)
		{
			foreach (Session s in round.Room.Users)
			{
				sfs.Reply(s, "bingo.status", Status(round, s), round.Room);
				sfs.Reply(s, "game.points", Points(round), round.Room);
			}
		}

		// game.points: the points each player of the room won this round, players in join (session id) order.
		ISFSObject Points(Round round)
		{
			Player p;
			var res = SFSObject.NewInstance();
			res.PutIntArray("points", round.Room.Users.OrderBy(s => s.Id).Select(s => s.Account != null && round.Players.TryGetValue(s.Account.Id, out p) ? p.Points : 0).ToArray());
			return res;
		}

		// Buys the asked cards (coins at the room's card price) or takes them as gifts; answers what was dealt.
		void Buy(Session s, ISFSObject p, Room room, bool gift)
		{
			string command = gift ? "bingo.useGiftCards" : "bingo.buyCards";
			Round round;
			if (room == null || !rounds.TryGetValue(room, out round))
			{
				return;
			}
			string error = BuyCards(round, PlayerOf(round, s.Account), p.GetIntArray("cards") ?? new int[0], gift);
			var res = SFSObject.NewInstance();
			if (error != null)
			{
				res.PutUtfString("error", error);
				sfs.Reply(s, command, res, room);
				return;
			}
			Player player = PlayerOf(round, s.Account);
			res.PutIntArray("cards", p.GetIntArray("cards"));
			res.PutIntArray("remaining", player.Pool.Select(c => (int)c[0]).Where(id => !player.Bought.Contains((byte)id)).ToArray());
			res.PutInt("gc", s.Account.GiftCards);
			res.PutInt("freeCardsAmount", player.FreeUsed);
			sfs.Reply(s, command, res, room);
			sfs.PushUserVars(s);
		}

		string BuyCards(Round round, Player p, int[] ids, bool gift)
		{
			ISFSObject r = Config(round);
			if (round.Playing)
			{
				return "time";
			}
			if (ids.Length == 0 || ids.Distinct().Count() != ids.Length || ids.Any(id => id < 1 || id > p.Pool.Count || p.Bought.Contains((byte)id)))
			{
				return "cards";
			}
			if (p.Bought.Count + ids.Length > r.GetInt("maxCards"))
			{
				return "maxCards";
			}
			long cost = (long)ids.Length * r.GetInt("cardPrice");
			if (gift)
			{
				if (ids.Length > p.Account.GiftCards || p.FreeUsed + ids.Length > r.GetInt("maxFreeCards"))
				{
					return "gifts";
				}
				p.Account.GiftCards -= ids.Length;
				p.FreeUsed += ids.Length;
			}
			else
			{
				if (p.Account.Coins < cost)
				{
					return "coins";
				}
				p.Account.Coins -= cost;
				p.Paid += cost;
			}
			round.Pot += cost;
			p.Bought.AddRange(ids.Select(id => (byte)id));
			return null;
		}

		void AutoBuy(Session s, ISFSObject p, Room room)
		{
			Round round;
			if (room == null || !rounds.TryGetValue(room, out round))
			{
				return;
			}
			Player player = PlayerOf(round, s.Account);
			player.AutoCards = Math.Clamp(p.GetInt("cards"), 0, Config(round).GetInt("maxCards"));
			player.AutoGames = player.AutoCards == 0 ? 0 : Math.Max(0, p.GetInt("games"));
			if (player.AutoGames == 0)
			{
				player.AutoCards = 0;
			}
			var res = SFSObject.NewInstance();
			res.PutInt("cards", player.AutoCards);
			res.PutInt("games", player.AutoGames);
			sfs.Reply(s, "bingo.autoBuy", res, room);
		}

		void LuckyBallInfo(Session s, ISFSObject p, Room room)
		{
			var res = SFSObject.NewInstance();
			res.PutInt("price", luckyBallItem.CostCoins ?? 0);
			res.PutInt("currency", 0);
			res.PutInt("item", luckyBallItem.Id);
			sfs.Reply(s, "bingo.luckyBallInfo", res, room);
		}

		// A lucky ball bought in the store (its item held, not yet used) becomes the player's number: one of its cards' numbers not
		// drawn yet (any left in the bag without cards), told with bingo.luckyBall and drawn before the others.
		void GiveLuckyBall(Round round, Session s)
		{
			OwnedItem owned = s.Account == null ? null : s.Account.Inventory.FirstOrDefault(o => o.Item == luckyBallItem && !o.InUse);
			if (owned == null || round.Bag.Count == 0)
			{
				return;
			}
			owned.InUse = true;
			Player p = PlayerOf(round, s.Account);
			List<byte> numbers = p.Pool.Where(c => p.Bought.Contains(c[0])).SelectMany(c => c.Skip(1)).Where(round.Bag.Contains).ToList();
			if (numbers.Count == 0)
			{
				numbers = round.Bag;
			}
			p.Lucky = numbers[random.Next(numbers.Count)];
			var res = SFSObject.NewInstance();
			res.PutInt("luckyBall", p.Lucky.Value);
			sfs.Reply(s, "bingo.luckyBall", res, round.Room);
		}

		void Tick()
		{
			lock (state.Sync)
			{
				DateTime now = DateTime.UtcNow;
				foreach (Round round in rounds.Values.ToList())
				{
					if (round.Room.Users.Count == 0 && !state.Rooms.Contains(round.Room))
					{
						rounds.Remove(round.Room);
						continue;
					}
					foreach (Session s in round.ToTell.Where(s => round.Room.Users.Contains(s)).ToList())
					{
						round.ToTell.Remove(s);
						sfs.Reply(s, "bingo.status", Status(round, s), round.Room);
						sfs.Reply(s, "game.points", Points(round), round.Room);
						if (round.VotingOpen)
						{
							sfs.Reply(s, "utils.nominations", Voting(round, false), round.Room);
						}
					}
					foreach (Session s in round.Room.Users)
					{
						GiveLuckyBall(round, s);
					}
					if (round.NextRound != null)
					{
						if (now >= round.NextRound.Value && !state.Rooms.Contains(round.Room))
						{
							round.Room.Users.ToList().ForEach(u => sfs.Join(u, state.Lobby));
							rounds.Remove(round.Room);
						}
						else if (now >= round.NextRound.Value)
						{
							StartBuying(round);
							TellStatus(round);
						}
					}
					else if (!round.Playing && now >= round.Start + state.BingoBuyTime)
					{
						StartPlaying(round);
					}
					else if (round.Playing && now >= round.NextBall)
					{
						DrawBall(round);
						round.NextBall = now + state.BingoBallInterval;
					}
				}
			}
		}

		// End of the buy phase: auto-buys, then the balls if any card was bought (else a new buy phase).
		void StartPlaying(Round round)
		{
			foreach (Session s in round.Room.Users)
			{
				Player p = PlayerOf(round, s.Account);
				if (p.AutoGames > 0 && p.Bought.Count == 0)
				{
					int[] ids = p.Pool.Select(c => (int)c[0]).Take(p.AutoCards).ToArray();
					if (BuyCards(round, p, ids, false) == null)
					{
						p.AutoGames--;
						sfs.PushUserVars(s);
					}
				}
			}
			if (!round.Players.Values.Any(p => p.Bought.Count > 0))
			{
				StartBuying(round);
				TellStatus(round);
				return;
			}
			EndVoting(round);
			round.Playing = true;
			for (int i = 0; i < Prizes; i++)
			{
				round.Prizes[i] = round.Pot * state.BingoPrizeShares[i] / 100;
			}
			foreach (Player p in round.Players.Values.Where(p => p.Bought.Count > 0))
			{
				p.Account.GamesPlayed++;
			}
			round.NextBall = DateTime.UtcNow + state.BingoBallInterval;
			SetRoundVariable(round);
			TellStatus(round);
		}

		// Lines of a card whose 5 numbers are all drawn.
		static int Lines(byte[] card, List<byte> drawn)
		{
			int lines = 0;
			for (int line = 0; line < 3; line++)
			{
				if (Enumerable.Range(1 + line * 5, 5).All(i => drawn.Contains(card[i])))
				{
					lines++;
				}
			}
			return lines;
		}

		// Balls still needed for the next prize on a card: the fewest missing numbers of the lines it needs.
		static int BallsLeft(byte[] card, List<byte> drawn, int prize)
		{
			return Enumerable.Range(0, 3).Select(line => Enumerable.Range(1 + line * 5, 5).Count(i => !drawn.Contains(card[i])))
				.OrderBy(n => n).Take(prize + 1).Sum();
		}

		void DrawBall(Round round)
		{
			int lucky = round.Players.Values.Where(p => p.Lucky.HasValue && p.Bought.Count > 0).Select(p => round.Bag.IndexOf((byte)p.Lucky.Value)).FirstOrDefault(i => i >= 0, -1);
			int index = lucky >= 0 ? lucky : random.Next(round.Bag.Count);
			byte ball = round.Bag[index];
			round.Bag.RemoveAt(index);
			round.Drawn.Add(ball);

			bool won = false;
			while (round.NextPrize < Prizes && PayPrize(round, ball))
			{
				won = true;
				round.NextPrize++;
			}
			bool over = round.NextPrize >= Prizes || round.Bag.Count == 0;

			var playing = round.Players.Values.Where(p => p.Bought.Count > 0).ToList();
			var res = SFSObject.NewInstance();
			res.PutByteArray("d", new ByteArray(round.Drawn.ToArray()));
			res.PutLong("t", Millis(DateTime.UtcNow));
			res.PutLong("ts", Millis(DateTime.UtcNow));
			res.PutByte("np", (byte)Math.Min(round.NextPrize, Prizes - 1));
			res.PutLongArray("pzl", round.Prizes);
			res.PutInt("playersPurchased", playing.Count);
			if (!over)
			{
				var ranking = playing.Select(p => new { p.Account, Left = p.Pool.Where(c => p.Bought.Contains(c[0])).Min(c => BallsLeft(c, round.Drawn, round.NextPrize)) })
					.OrderBy(x => x.Left).ToList();
				var r = SFSArray.NewInstance();
				foreach (var x in ranking)
				{
					r.AddUtfString(x.Account.Nick);
					r.AddByteArray(new ByteArray(new[] { (byte)x.Left }));
				}
				res.PutSFSArray("r", r);
				res.PutLongArray("rid", ranking.Select(x => x.Account.Id).ToArray());
			}
			if (won)
			{
				res.PutBool("w", true);
			}
			foreach (Session s in round.Room.Users)
			{
				if (won)
				{
					res.PutSFSArray("wn", WinnersOf(round, s.Account));
				}
				sfs.Reply(s, "bingo.ball", res, round.Room);
				if (won)
				{
					sfs.Reply(s, "game.points", Points(round), round.Room);
				}
			}
			if (over)
			{
				round.NextRound = DateTime.UtcNow + state.BingoEndTime;
				ISFSObject r = Config(round);
				Social?.RecordMatch(round.Room, round.Pot, playing.Select(p => Tuple.Create(p.Account.Id, p.Paid, p.Won)), r.GetBool("pairs"), r.GetBool("fast"), Math.Max(1, r.GetInt("ro")));
				RoundOver?.Invoke(round.Room, round.Winners.Size() < Prizes ? new long[0] : round.Winners.GetSFSObject(round.Winners.Size() - 1).GetLongArray("playersIds"));
			}
		}

		// Pays the next prize when cards hold it after this ball: the prize split by winning card, coins and points to the winners.
		bool PayPrize(Round round, byte ball)
		{
			int prize = round.NextPrize;
			var winners = new List<Tuple<Player, int>>();
			foreach (Player p in round.Players.Values)
			{
				int cards = p.Pool.Count(c => p.Bought.Contains(c[0]) && Lines(c, round.Drawn) >= prize + 1);
				if (cards > 0)
				{
					winners.Add(Tuple.Create(p, cards));
				}
			}
			if (winners.Count == 0)
			{
				return false;
			}
			long perCard = round.Prizes[prize] / winners.Sum(w => w.Item2);
			long points = 50L * (prize + 1);
			var multiplied = new List<Tuple<Player, long, long>>();
			foreach (var w in winners)
			{
				// A power-up in use (Coins x2, Points x2) multiplies the coins or points that its player wins by the benefit's value.
				long coinsPerCard = (long)(perCard * Multiplier(w.Item1.Account, "lobby.multiplicator.coins"));
				long wonPoints = (long)(points * Multiplier(w.Item1.Account, "lobby.multiplicator"));
				if (coinsPerCard != perCard || wonPoints != points)
				{
					multiplied.Add(Tuple.Create(w.Item1, coinsPerCard, wonPoints));
				}
				w.Item1.Account.Coins += coinsPerCard * w.Item2;
				w.Item1.Won += coinsPerCard * w.Item2;
				w.Item1.Points += (int)wonPoints;
				Bonus.AddExperience(w.Item1.Account, wonPoints);
				w.Item1.Account.WeekPoints += wonPoints;
				if (prize == Prizes - 1)
				{
					w.Item1.Account.GamesWon++;
				}
				sfs.PushUserVars(w.Item1.Account);
				if (prize == Prizes - 1 && Bonus != null)
				{
					Bonus.Offer(w.Item1.Account, coinsPerCard * w.Item2, round.Room);
				}
			}
			Func<long, long, ISFSObject> winnersObject = (coinsPerCard, wonPoints) =>
			{
				var wn = SFSObject.NewInstance();
				wn.PutInt("prize", prize);
				wn.PutInt("ballNumber", ball);
				wn.PutInt("ballPosition", round.Drawn.Count);
				wn.PutLong("prizeAmountPerPlayerCard", coinsPerCard);
				wn.PutLong("pointsPerPlayer", wonPoints);
				wn.PutLongArray("playersIds", winners.Select(w => w.Item1.Account.Id).ToArray());
				wn.PutUtfStringArray("playersNicks", winners.Select(w => w.Item1.Account.Nick).ToArray());
				wn.PutIntArray("playersLevels", winners.Select(w => w.Item1.Account.Level).ToArray());
				wn.PutByteArray("playersNumCardsAwarded", new ByteArray(winners.Select(w => (byte)w.Item2).ToArray()));
				return wn;
			};
			round.Winners.AddSFSObject(winnersObject(perCard, points));
			foreach (var m in multiplied)
			{
				m.Item1.OwnWinners[prize] = winnersObject(m.Item2, m.Item3);
			}
			return true;
		}

		// The value of that account's benefit in use of that description (lobby.multiplicator.coins ...), 1 without one.
		static double Multiplier(Account a, string description)
		{
			ISFSObject benefit = a.Benefits.FirstOrDefault(b => b.GetUtfString("de") == description);
			return benefit == null ? 1 : benefit.GetDouble("d");
		}

		// The round's winners as that player is told them: a prize that a power-up multiplied for it with what it was paid.
		ISFSArray WinnersOf(Round round, Account a)
		{
			Player p;
			if (a == null || !round.Players.TryGetValue(a.Id, out p) || p.OwnWinners.Count == 0)
			{
				return round.Winners;
			}
			var wn = SFSArray.NewInstance();
			for (int i = 0; i < round.Winners.Size(); i++)
			{
				ISFSObject own;
				wn.AddSFSObject(p.OwnWinners.TryGetValue(i, out own) ? own : round.Winners.GetSFSObject(i));
			}
			return wn;
		}

		// Nominations (rooms with r.nominations): the players in the room are voted during the buy phase.
		void StartVoting(Round round)
		{
			round.Nominated.Clear();
			round.Votes.Clear();
			round.VotingOpen = Config(round).GetBool("nominations") && round.Room.Users.Count > 0;
			if (!round.VotingOpen)
			{
				return;
			}
			round.Nominated.AddRange(round.Room.Users.Select(u => u.Account).Take(3));
			PushVoting(round, false);
		}

		void EndVoting(Round round)
		{
			if (round.VotingOpen)
			{
				round.VotingOpen = false;
				PushVoting(round, true);
			}
		}

		ISFSObject Voting(Round round, bool finished)
		{
			var results = SFSArray.NewInstance();
			foreach (Account a in round.Nominated)
			{
				var r = SFSObject.NewInstance();
				r.PutLong("id", a.Id);
				r.PutUtfString("nickname", a.Nick);
				r.PutInt("votes", round.Votes.Values.Count(v => v == a.Id));
				results.AddSFSObject(r);
			}
			var res = SFSObject.NewInstance();
			res.PutLong("finish", Millis(round.Start + state.BingoBuyTime));
			res.PutBool("finished", finished);
			res.PutSFSArray("results", results);
			return res;
		}

		void PushVoting(Round round, bool finished)
		{
			ISFSObject res = Voting(round, finished);
			foreach (Session s in round.Room.Users)
			{
				sfs.Reply(s, "utils.nominations", res, round.Room);
			}
		}

		// A vote (one a player and round, at the room's nominations cost); the voter gets the results, the room too.
		void Vote(Session s, ISFSObject p, Room room)
		{
			Round round;
			if (room == null || !rounds.TryGetValue(room, out round) || !round.VotingOpen)
			{
				return;
			}
			long id = p.GetLong("id");
			int cost = Config(round).GetInt("nominationsCost");
			if (round.Nominated.Any(a => a.Id == id) && !round.Votes.ContainsKey(s.Account.Id) && s.Account.Coins >= cost)
			{
				s.Account.Coins -= cost;
				round.Votes[s.Account.Id] = id;
				sfs.PushUserVars(s);
			}
			ISFSObject res = Voting(round, false);
			sfs.Reply(s, "utils.voteNominated", res, room);
			foreach (Session other in room.Users.Where(u => u != s))
			{
				sfs.Reply(other, "utils.nominations", res, room);
			}
		}
	}
}
