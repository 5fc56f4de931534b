/*
 * Reads a bingo game status message from an SFS object, exposing each short wire key as a typed
 * property or getter with a fallback when the key is absent. Card data arrives as flat byte arrays
 * that GetCardsIds slices into fixed-size records. Winners are wrapped into BingoWinners objects
 * built with the caller's room type.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

public class BingoStatus : SFSObjectWrapper<BingoStatus> {
    /// <summary>
    /// Size of one card record in the purchased and remaining card byte arrays; the card id is the
    /// record's first byte.
    /// </summary>
    public const int BYTES_PER_CARD = 16;

    public BingoStatus(object obj) : base(obj) {
    }

    public bool HasParams { get { return rawObj.ContainsKey("p"); } }
    public bool IsGamePlaying { get { return rawObj.GetBool("u", false); } }
    public bool IsPlayerPlaying { get { return rawObj.GetBool("p", false); } }
    public bool HasBallPrizes { get { return rawObj.ContainsKey("bp"); } }
    public bool HasPrizes { get { return rawObj.ContainsKey("pzl"); } }
    public bool HasWinners { get { return rawObj.ContainsKey("wn"); } }
    public int FreeCardsAmount { get { return rawObj.GetInt("freeCardsAmount", 0); } }

    public long GetTimeInit() {
        return rawObj.GetLong("tI", 0L);
    }

    public long getTimeServer() {
        return rawObj.GetLong("ts", 0L);
    }

    public int[] GetPurchasedCardsIds() {
        byte[] rawCards = GetPurchasedCards();
        return GetCardsIds(rawCards);
    }

    public int[] GetRemainingCardsIds() {
        byte[] rawCards = GetRemainingCards();
        return GetCardsIds(rawCards);
    }

    /// <summary>
    /// Counts whole records only: 40 bytes gives 40 / 16 = 2 cards with ids cards[0] and cards[16],
    /// and the 8 leftover bytes are ignored. An empty array gives no ids, and each id is a byte, so
    /// it lies in 0 to 255.
    /// </summary>
    private int[] GetCardsIds(byte[] cards) {
        int numCards = cards.Length / BYTES_PER_CARD;
        int[] ids = new int[numCards];
        for (int i = 0; i < numCards; i++) {
            ids[i] = cards[i * BYTES_PER_CARD];
        }
        return ids;
    }

    public byte[] GetPurchasedCards() {
        // A missing key gives an empty array rather than null, so the id helpers can take its
        // length without a check.
        ByteArray cardsArray = rawObj.GetByteArray("c", null);
        return cardsArray == null ? new byte[0] : cardsArray.Bytes;
    }

    public byte[] GetRemainingCards() {
        ByteArray cardsArray = rawObj.GetByteArray("cl", null);
        return cardsArray == null ? new byte[0] : cardsArray.Bytes;
    }

    public int GetRemainingGifts() {
        return rawObj.GetInt("gc", 0);
    }

    public int[] GetBallPrizes() {
        return rawObj.GetIntArray("bp", new int[0]);
    }

    public long[] GetPrizes() {
        return rawObj.GetLongArray("pzl", new long[0]);
    }

    public int? GetLuckyBall() {
        return rawObj.GetInt("luckyBall", default(int?));
    }

    /// <summary>
    /// On success both refs are overwritten, with 0 for a missing field; without an autoBuyData
    /// object they keep the caller's values and false is returned.
    /// </summary>
    public bool GetAutoBuyConfig(ref int games, ref int cards) {
        ISFSObject abData = rawObj.GetObject("autoBuyData", null);
        if (abData != null) {
            games = abData.GetInt("games", 0);
            cards = abData.GetInt("cards", 0);
            return true;
        }
        return false;
    }

    public BingoWinners[] GetWinners(BingoRoom.RoomType roomType) {
        ISFSArray winnersArray = rawObj.GetArray("wn", null);
        if (winnersArray == null) {
            return new BingoWinners[0];
        }
        // One slot per wire entry, and entries that are not objects stay null, so indices match
        // the message and callers must skip null slots.
        BingoWinners[] winners = new BingoWinners[winnersArray.Size()];
        for (int i = 0; i < winnersArray.Size(); i++) {
            ISFSObject winner = winnersArray.GetObject(i, null);
            if (winner != null) {
                winners[i] = new BingoWinners(winner, roomType);
            } else {
                winners[i] = null;
            }
        }
        return winners;
    }
};
