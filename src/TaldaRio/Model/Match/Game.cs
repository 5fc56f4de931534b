/*
 * UpdateObject copies id and coins from the raw hash and builds wrappers for the nested video
 * game, config and player list. Missing keys fall back to defaults or empty collections.
 * GameConfig instead reads its values from the hash each time they are accessed.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;

namespace TaldaRio.Model.Match
{
	// A game played with friends, as the matches endpoint lists it:
	// {id, coins, videoGame:{id}, gameConfig:{roomName, pairs, fast, rounds}, userGameCoins:[{user:{id, nickname}, coins, wonCoins}]}.
	public class Game : SFSObjectWrapper<Game>
	{
		public long Id { get; private set; }
		public long Coins { get; private set; }
		public VideoGame VideoGame { get; private set; }
		public GameConfig GameConfig { get; private set; }
		public List<UserGameCoins> UserGameCoinsList { get; private set; }

		public Game(object obj) : base(obj) { }

		public override void UpdateObject()
		{
			base.UpdateObject();
			// A missing id reads as -1 and missing coins as 0.
			Id = rawHash.Get<long>("id", -1);
			Coins = rawHash.Get<long>("coins", 0);
			VideoGame = SFSObjectWrapper<VideoGame>.CreateOrNull(rawHash.GetHash("videoGame", new Hashtable()));
			GameConfig = SFSObjectWrapper<GameConfig>.CreateOrNull(rawHash.GetHash("gameConfig", new Hashtable()));
			// A missing player list becomes an empty ArrayList, so the resulting list is empty
			// rather than null.
			UserGameCoinsList = SFSObjectWrapper<UserGameCoins>.CreateFromArray(rawHash.GetList("userGameCoins", new ArrayList()));
		}

		public override string ToString()
		{
			return string.Format("<Game id: {0}, videoGame: {1}, coins: {2}, players: {3}>", Id, VideoGame.Id, Coins, UserGameCoinsList.Count);
		}
	}

	public class GameConfig : SFSObjectWrapper<GameConfig>
	{
		public string RoomName { get { return rawHash.Get<string>("roomName", string.Empty); } }
		public bool Pairs { get { return rawHash.Get<bool>("pairs", false); } }
		public bool Fast { get { return rawHash.Get<bool>("fast", false); } }
		/// <summary>
		/// A missing rounds value counts as one round.
		/// </summary>
		public int Rounds { get { return rawHash.Get<int>("rounds", 1); } }

		public GameConfig(object obj) : base(obj) { }
	}
}
