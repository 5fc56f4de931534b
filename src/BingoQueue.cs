// The waiting queue of a bingo room when it is full, as the room list sends it.
public class BingoQueue : SFSObjectWrapper<BingoQueue>
{
	public BingoQueue(object obj) : base(obj)
	{
	}
}
