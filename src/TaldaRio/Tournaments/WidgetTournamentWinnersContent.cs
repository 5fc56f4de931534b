using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Tournaments
{
	// The last tab of the tournament winners popup: the tournament title and prizes, and the winners of the final round
	// ("LabelWinner0" ...), read from the games of that round.
	public class WidgetTournamentWinnersContent : WidgetTournamentRoundContent
	{
		public void Init(int roundId, int defaultZ, Tournament tournament)
		{
			GetChildLabel("LabelTitle").Map(l => l.text = tournament.Title);
			List<Benefit> prizes = tournament.Prizes ?? new List<Benefit>();
			for (int i = 0; ; i++)
			{
				tk2dTextMesh label = GetChildLabel("LabelPrize" + i);
				if (label == null)
				{
					break;
				}
				label.gameObject.SetActive(i < prizes.Count);
				if (i < prizes.Count)
				{
					label.text = prizes[i].IsItem() ? prizes[i].GetLocalText() : prizes[i].StringValue;
				}
			}
			Init(roundId, defaultZ);
		}

		protected override void ShowGames(List<TournamentGame> games)
		{
			List<TournamentPlayer> winners = games.SelectMany(g => g.Players).Where(p => p.Winner).ToList();
			for (int i = 0; ; i++)
			{
				tk2dTextMesh label = GetChildLabel("LabelWinner" + i);
				if (label == null)
				{
					break;
				}
				label.gameObject.SetActive(i < winners.Count);
				if (i < winners.Count)
				{
					label.text = winners[i].Nickname;
				}
			}
		}
	}
}
