/// <summary>
/// Holds one player's per-round and final scores and orders players by final score. There are
/// single-player comparisons and two-against-two team comparisons, each in ascending and descending
/// form. The descending forms suit sorts where the highest score comes first.
/// </summary>
public class PlayerPoints
{
	public long TalsavikId;
	public string Nickname;
	public int FinalPoints;
	/// <summary>
	/// Defaults to three zeroed rounds. This array stays in place whenever null is passed for the
	/// round points.
	/// </summary>
	public int[] RoundPoints = new int[3];

	public PlayerPoints(long talsavikId, string nickname, int[] roundPoints, int finalPoints)
	{
		UpdatePlayerPoints(talsavikId, nickname, roundPoints, finalPoints);
	}

	public void UpdatePlayerPoints(long talsavikId, string nickname, int[] roundPoints, int finalPoints)
	{
		TalsavikId = talsavikId;
		Nickname = nickname;
        if (roundPoints != null)
            RoundPoints = roundPoints;
		FinalPoints = finalPoints;
	}

	public void AddRoundPoints(int round, int points)
	{
		// The round must be a valid index into the current array, 0 to 2 by default, or an
		// IndexOutOfRangeException is thrown.
		RoundPoints[round] = points;
	}

	public int CompareTo(PlayerPoints rival)
	{
		// A null rival always ranks below this player, in both the ascending and descending
		// comparisons.
		if (rival == null)
			return 1;
			
	    if (FinalPoints > rival.FinalPoints)
	        return 1;
	    if (FinalPoints < rival.FinalPoints)
	        return -1;
	    return 0;
	}

    public int ReverseCompareTo(PlayerPoints rival)
    {
        if (rival == null)
            return 1;
            
        if (FinalPoints < rival.FinalPoints)
            return 1;
        if (FinalPoints > rival.FinalPoints)
            return -1;
        return 0;
    }

	public int CompareTo(PlayerPoints partner, PlayerPoints rival1, PlayerPoints rival2)
	{
		if (partner == null || rival1 == null || rival2 == null)
			return 1;
			
	    // Team totals are compared. For example, 10 + 5 = 15 against 8 + 6 = 14 returns 1. If any
	    // of the three others is null, the result is 1.
	    if (this.FinalPoints + partner.FinalPoints > rival1.FinalPoints + rival2.FinalPoints)
	        return 1;
	    if (this.FinalPoints + partner.FinalPoints < rival1.FinalPoints + rival2.FinalPoints)
	        return -1;
	    return 0;
    }

    public int ReverseCompareTo(PlayerPoints partner, PlayerPoints rival1, PlayerPoints rival2)
    {
        if (partner == null || rival1 == null || rival2 == null)
            return 1;
            
        if (this.FinalPoints + partner.FinalPoints < rival1.FinalPoints + rival2.FinalPoints)
            return 1;
        if (this.FinalPoints + partner.FinalPoints > rival1.FinalPoints + rival2.FinalPoints)
            return -1;
        return 0;
    }
}
