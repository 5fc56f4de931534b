/*
 * Reads one leaderboard row from a server array by position: nickname at 1, week points at 3,
 * level at 4, total points at 5 and global id at 6, each with a fallback.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

public class RankExtract {
    public long GlobalId { get; private set; }
    // (Server Id is always -1 for Scratch! We want Global Ids only)
    public int ServerId { get; private set; }
    public string Nickname { get; private set; }
    public int Level { get; private set; }
    public int WeekPoints { get; private set; }
    public long TotalPoints { get; private set; }

    public RankExtract(ISFSArray data) {
        GlobalId = data.GetLong(6, -1);
        ServerId = -1;
        Nickname = data.GetString(1, "Player");
        Level = data.GetInt(4, 0);
        WeekPoints = data.GetInt(3, 0);
        TotalPoints = data.GetLong(5, 0);
    }
}
