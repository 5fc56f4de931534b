/*
 * Shows the most voted result's nickname, votes and avatar. With no results it shows empty text
 * and "0" and hides the avatar.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

// The nominations voting is over: the most voted player.
public class PopupBingoNominatedEnd : Popup
{
	public void Init(BingoNominatedVoting voting)
	{
		GetChildButton("ButtonClose").OnTouched = b => Close();
		BingoNominatedVotingResult best = null;
		// The strict greater-than keeps the first of any tied results.
		foreach (BingoNominatedVotingResult result in voting.results)
			if (best == null || result.Votes > best.Votes)
				best = result;

		GetChildLabel("LabelNickname").text = best == null ? string.Empty : best.Nickname;
		GetChildLabel("LabelVotes").text = best == null ? "0" : best.Votes.ToString();
		Avatar avatar = GetChildAvatar("Avatar");
		avatar.gameObject.SetActive(best != null);
		if (best != null)
			avatar.InitImage(best.Id, 1f, 1f, 0f, Vector3.zero, "Game popups", avatar.gameObject.GetSortingOrder() - 1);
	}
}
