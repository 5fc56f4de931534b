using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;

// The game client of a bingo room: reads the room variable "r" (roomName, type, maxCards, cardPrice)
// and sends the bingo commands to the joined room.
public class BingoGameClient : GameClient
{
	public const string ROOKIE_ROOM = "rookie";

	public int GetRoomMaxCards()
	{
		ISFSObject vars = GetRoomVariables("r");
		return vars == null ? 0 : vars.GetInt("maxCards", 0);
	}

	public int GetRoomCardPrize()
	{
		ISFSObject vars = GetRoomVariables("r");
		return vars == null ? 0 : vars.GetInt("cardPrice", 0);
	}

	public BingoRoom.RoomType GetRoomType()
	{
		ISFSObject vars = GetRoomVariables("r");
		return BingoRoom.GetRoomType(vars == null ? string.Empty : vars.GetString("type", string.Empty));
	}

	public bool IsInRoockieRoom()
	{
		ISFSObject vars = GetRoomVariables("r");
		return vars != null && vars.GetString("roomName", string.Empty).ToLower() == ROOKIE_ROOM;
	}

	// The game's sounds and voices (BingoSFX, BingoVoices) shout through the bingo shouter.
	protected override IShouter SpawnShouter()
	{
		return BingoShouter.Instance;
	}

	private void SendRoomRequest(string command, ISFSObject parameters)
	{
		SendExtensionRequest(CreateExtensionRequest(command, parameters, GetLastJoinedRoom()));
	}

	// Answered by "bingo.buyCards": {cards: int[] bought, remaining: int[]} or error.
	public void BuyCards(int[] cardIds, bool onZero)
	{
		SFSObject parameters = SFSObject.NewInstance();
		parameters.PutIntArray("cards", cardIds);
		parameters.PutBool("onZero", onZero);
		SendRoomRequest("bingo.buyCards", parameters);
	}

	public void UseGiftCards(int[] cardIds)
	{
		SFSObject parameters = SFSObject.NewInstance();
		parameters.PutIntArray("cards", cardIds);
		SendRoomRequest("bingo.useGiftCards", parameters);
	}

	// Buys cards automatically for the next games (0, 0 switches it off).
	public void RequestAutoBuy(int cards, int games)
	{
		SFSObject parameters = SFSObject.NewInstance();
		parameters.PutInt("cards", cards);
		parameters.PutInt("games", games);
		SendRoomRequest("bingo.autoBuy", parameters);
	}

	// Answered by "bingo.luckyBallInfo": {price, currency}.
	public void RequestLuckyBallInfo()
	{
		SendRoomRequest("bingo.luckyBallInfo", SFSObject.NewInstance());
	}

	public void RequestUtilsVoteNominated(long idUser)
	{
		SFSObject parameters = SFSObject.NewInstance();
		parameters.PutLong("id", idUser);
		SendRoomRequest("utils.voteNominated", parameters);
	}

	public void RequestStoreBuy(int id, int currency)
	{
		CurrencyType? type = CurrencyTypeConv.FromInt(currency);
		RequestStoreBuy(id, type ?? CurrencyType.Coins);
	}
}
