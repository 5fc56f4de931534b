/*
 * Parses the room's nominated-players voting from a SmartFox object into plain fields. It builds
 * one BingoNominatedVotingResult for each element of the results array.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

// The voting of the room's nominated players: {finish (ms), finished, results: [{id, nickname, votes}]}.
public class BingoNominatedVoting
{
	public long Finish;
	public bool Finished;
	public List<BingoNominatedVotingResult> results = new List<BingoNominatedVotingResult>();

	public BingoNominatedVoting(ISFSObject obj)
	{
		// A missing "finish" gives 0 and a missing "finished" gives false. A missing "results"
		// leaves the list empty because the loop also checks for a null array.
		Finish = obj.ContainsKey("finish") ? obj.GetLong("finish") : 0;
		Finished = obj.ContainsKey("finished") && obj.GetBool("finished");
		ISFSArray array = obj.ContainsKey("results") ? obj.GetSFSArray("results") : null;
		for (int i = 0; array != null && i < array.Size(); i++)
			results.Add(new BingoNominatedVotingResult(array.GetSFSObject(i)));
	}
}

public class BingoNominatedVotingResult
{
	public long Id;
	public string Nickname;
	public int Votes;

	public BingoNominatedVotingResult(ISFSObject obj)
	{
		Id = obj.GetLong("id");
		Nickname = obj.GetUtfString("nickname");
		Votes = obj.GetInt("votes");
	}
}
