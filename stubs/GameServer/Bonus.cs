// Stand-in for the game's SmartFox extension, bonus area: double or nothing on a prize won, and the level up told to the player.
using System;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class Bonus
	{
		readonly State state;
		readonly SfsServer sfs;
		readonly Random random = new Random();

		// Coins given on reaching a level, times the level.
		public long LevelUpCoinsPerLevel = 100;

		public Bonus(State state, SfsServer sfs)
		{
			this.state = state;
			this.sfs = sfs;
			sfs.On("doubleOrNothing.status", Status);
			sfs.On("doubleOrNothing.execute", Execute);
		}

		static ISFSObject StakeState(Account a)
		{
			var res = SFSObject.NewInstance();
			res.PutLong("nextWinl", a.DoubleStake);
			return res;
		}

		// A prize won (already in the player's coins) becomes the stake; the client is offered double or nothing on it.
		public void Offer(Account a, long prize, Room room = null)
		{
			a.DoubleStake = prize;
			Session s = sfs.FindSession(a.Id);
			if (s != null)
			{
				sfs.Reply(s, "doubleOrNothing.status", StakeState(a), room);
			}
		}

		// nextWinl: the stake that can be played now (0: none).
		void Status(Session s, ISFSObject p, Room room)
		{
			sfs.Reply(s, "doubleOrNothing.status", StakeState(s.Account), room);
		}

		// play: stake the prize (drawn: win doubles it, lose takes it back) or keep it and stop.
		// result: won; winl: the prize now held; nextWinl: what the next play stakes.
		void Execute(Session s, ISFSObject p, Room room)
		{
			Account a = s.Account;
			if (!p.GetBool("play") || a.DoubleStake <= 0)
			{
				a.DoubleStake = 0;
				return;
			}
			bool won = random.Next(2) == 0;
			long stake = a.DoubleStake;
			a.Coins += won ? stake : -Math.Min(stake, a.Coins);
			a.DoubleStake = won ? stake * 2 : 0;
			var res = SFSObject.NewInstance();
			res.PutBool("result", won);
			res.PutLong("winl", a.DoubleStake);
			res.PutLong("nextWinl", a.DoubleStake);
			sfs.Reply(s, "doubleOrNothing.execute", res, room);
			sfs.PushUserVars(s);
		}

		// Experience gained; on reaching a new level its coins are given and lobby.levelUp tells the player
		// (l: the new level, ben: the benefits given).
		public void AddExperience(Account a, long experience)
		{
			int before = a.Level;
			a.Experience += experience;
			int level = a.Level;
			if (level > before)
			{
				long coins = LevelUpCoinsPerLevel * level;
				a.Coins += coins;
				var benefits = SFSArray.NewInstance();
				benefits.AddSFSObject(State.Benefit(1, 2, "lobby.coins", coins));
				var res = SFSObject.NewInstance();
				res.PutInt("l", level);
				res.PutSFSArray("ben", benefits);
				Session s = sfs.FindSession(a.Id);
				if (s != null)
				{
					sfs.Reply(s, "lobby.levelUp", res);
				}
			}
			sfs.PushUserVars(a);
		}
	}
}
