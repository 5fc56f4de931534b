/*
 * Reads bingo draw state from a server data object by short keys: drawn balls, draw and server
 * times, prize list, ranking, winners and purchase count. Missing keys give empty arrays, zero or
 * null instead of failing. UpdateObject caches the ball time and next prize each time the wrapped
 * data changes.
 */
using Sfs2X.Entities.Data;
using System.Runtime.InteropServices;
using TaldaRio.Extensions;

public class BingoBall : SFSObjectWrapper<BingoBall>
{
	public BingoBall(object obj) : base(obj)
	{
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct BingoBallRanking
	{
		public BingoBallRanking(long talsavikId, string userNickName, byte[] balls) : this()
		{
			TalsavikId = talsavikId;
			UserNickName = userNickName;
			Balls = balls;
		}

		public long TalsavikId { get; private set; }
		public string UserNickName { get; private set; }
		public byte[] Balls { get; private set; }

		public override string ToString()
		{
			return string.Format("<id: {0} player: {1} balls [{2}]: {3}>", TalsavikId, UserNickName, Balls.Length, Balls.ToString());
		}
	}

	public BingoWinners.Type NextPrize { get; private set; }
	public bool HasPrizes { get { return rawObj.ContainsKey("pzl"); } }
	public bool HasWinners { get { return rawObj.ContainsKey("w"); } }

	public long CachedBallTime { get; private set; }

	public override void UpdateObject()
	{
		base.UpdateObject();
		this.CachedBallTime = this.GetTimeBall();
		// A missing key reads as prize type 0.
		this.NextPrize = (BingoWinners.Type)rawObj.GetByte("np", (byte)0);
	}

	public byte[] GetDrum()
	{
		var bytes = rawObj.GetByteArray("d", null);
		return bytes == null ? new byte[0] : bytes.Bytes;
	}

	public byte GetCurrentDrum()
	{
		var balls = GetDrum();
		// The last ball in the drum is the most recent draw. For example, a drum of 5, 12, 40
		// returns 40. An empty drum returns 0.
		return balls.Length > 0 ? balls[balls.Length - 1] : (byte)0;
	}

	public long GetTimeBall()
	{
		return rawObj.GetLong("t", 0L);
	}

	public long GetTimeServer()
	{
		return rawObj.GetLong("ts", 0L);
	}

	public long[] GetPrizes()
	{
		return rawObj.GetLongArray("pzl", new long[0]);
	}

	public BingoBallRanking[] GetRanking()
	{
		var balls = rawObj.GetArray("r", null);
		if (balls == null)
		{
			return new BingoBallRanking[0];
		}
		var playerIds = rawObj.GetLongArray("rid", null);
		if (playerIds == null)
		{
			return new BingoBallRanking[0];
		}
		// The row count comes from the id list. The "r" array interleaves entries: the nickname
		// sits at index 2i and that player's balls at 2i+1, so player 2 reads indexes 4 and 5.
		var result = new BingoBallRanking[playerIds.Length];
		for (var i = 0; i < playerIds.Length; ++i)
		{
			var offset = i * 2;
			var ballsArr = balls.GetByteArray(offset + 1, null);
			result[i] = new BingoBallRanking(playerIds[i], balls.GetString(offset, string.Empty), ballsArr == null ? new byte[0] : ballsArr.Bytes);
		}
		return result;
	}

	public BingoWinners[] GetWinners(BingoRoom.RoomType type)
	{
		var arr = rawObj.GetArray("wn", null);
		if (arr == null)
		{
			return new BingoWinners[0];
		}
		var result = new BingoWinners[arr.Size()];
		for (var i = 0; i < arr.Size(); ++i)
		{
            var obj = arr.GetObject(i, null);
			if (obj != null)
			{
				result[i] = new BingoWinners(obj, type);
			}
			else
			{
				// A null slot keeps its index, so the result always has the source array's size
				// and callers must allow for null entries.
				result[i] = null;
			}
		}
		return result;
	}

	public int GetPlayersPurchased()
	{
		return rawObj.GetInt ("playersPurchased", 0);
	}
}
