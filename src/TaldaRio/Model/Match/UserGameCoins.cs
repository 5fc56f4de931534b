using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;

namespace TaldaRio.Model.Match
{
	// One player of a Game: the coins bet and the coins won.
	public class UserGameCoins : SFSObjectWrapper<UserGameCoins>
	{
		public User User { get; private set; }
		public long Coins { get { return rawHash.Get<long>("coins", 0); } }
		public long WonCoins { get { return rawHash.Get<long>("wonCoins", 0); } }

		public UserGameCoins(object obj) : base(obj) { }

		public override void UpdateObject()
		{
			base.UpdateObject();
			User = SFSObjectWrapper<User>.CreateOrNull(rawHash.GetHash("user", new Hashtable()));
		}

		// Winners first, then by coins won, then by coins bet.
		private class UserGameCoinsPreferedSort : IComparer<UserGameCoins>
		{
			public int Compare(UserGameCoins x, UserGameCoins y)
			{
				int c = y.WonCoins.CompareTo(x.WonCoins);
				return c != 0 ? c : y.Coins.CompareTo(x.Coins);
			}
		}

		public static IComparer<UserGameCoins> PreferedSort()
		{
			return new UserGameCoinsPreferedSort();
		}
	}
}
