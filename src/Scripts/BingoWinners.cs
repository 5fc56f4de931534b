/*
 * Unpacks one winners message from a SmartFoxServer ISFSObject into read-only properties, using
 * zero or empty arrays for missing keys. Nicknames, levels, awarded card counts and ids are
 * parallel arrays indexed by winner. The room type shifts the prize code so that one Type enum
 * covers both bingo and tombola prizes.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

public class BingoWinners
{
    public long CoinsPerCard { get; private set; }

    public long PointsPerCard { get; private set; }

    public int Ball { get; private set; }

    public int BallPosition { get; private set; }

    public string[] NickWinners { get; private set; }

    public int[] LevelWinners { get; private set; }

    public byte[] NumCardsWinners { get; private set; }

    public Type PriceType { get; private set; }

    public BingoRoom.RoomType RoomType { get; private set; }

    public long[] IdWinners { get; private set; }

    public BingoWinners(ISFSObject data, BingoRoom.RoomType roomType)
    {
        CoinsPerCard = data.GetLong("prizeAmountPerPlayerCard", 0L);
        PointsPerCard = data.GetLong("pointsPerPlayer", 0L);
        Ball = data.GetInt("ballNumber", 0);
        NickWinners = data.GetStringArray("playersNicks", new string[0]);
        BallPosition = data.GetInt("ballPosition", 0);
        LevelWinners = data.GetIntArray("playersLevels", new int[0]);
        ByteArray numCards = data.GetByteArray("playersNumCardsAwarded", (ByteArray)null);
        NumCardsWinners = numCards == null ? new byte[0] : numCards.Bytes;
        RoomType = roomType;
        // Tombola rooms add 3, so prize 1 there becomes 4 (Terna), while prize 1 elsewhere stays
        // DoubleLine.
        PriceType = (Type)(data.GetInt("prize", 0) + (roomType != BingoRoom.RoomType.Tombola ? 0 : 3));
        IdWinners = data.GetLongArray("playersIds", new long[0]);
    }

    public override string ToString()
    {
        // string.Format prints the array properties by their type name, not their elements.
        return string.Format(
            "CoinsPerCard: {0}, PointsPerCard: {1}, Ball: {2}, BallPosition: {3}, NickWinners: {4}, " +
            "LevelWinners: {5}, NumCardsWinners: {6}, PriceType: {7}, IdWinners: {8}",
            CoinsPerCard, PointsPerCard, Ball, BallPosition, NickWinners, LevelWinners, NumCardsWinners,
            PriceType, IdWinners);
    }

    /// <summary>
    /// Order matters: prize codes are cast into this enum, with the tombola range starting at Duplo
    /// = 3.
    /// </summary>
    public enum Type
    {
        Line,
        DoubleLine,
        Bingo,
        Duplo,
        Terna,
        Cuarta,
        Quinta,
        Tombola,
        Tombolino
    }
}
