/*
 * Asks the server for one round's games and lays them out as rows. Init stores the round id,
 * subscribes to the tournament.info event and sends the request; OnTournamentInfo keeps only
 * answers for this round and passes the games to ShowGames, which subclasses may override to show
 * them differently.
 */
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.Tournaments
{
	// The games of one tournament round: asks "tournament.info" {idRound} and, from the answer
	// {idRound, games: [{id, players: [{nickname, winner ...}]}]}, fills a WidgetTournamentGame row per game at "GamePos0" ...
	// ("LabelPlayer1"/"LabelPlayer2" with the nicks, "SpriteWinner1"/"SpriteWinner2" on the winner).
	public class WidgetTournamentRoundContent : Node
	{
		public GameObject WidgetTournamentGame;

		protected int roundId;
		private readonly List<GameObject> rows = new List<GameObject>();

		public void Init(int roundId, int defaultZ)
		{
			this.roundId = roundId;
			this.defaultZ = defaultZ;
			gameClient.SubscribeToServerEvent(this, "tournament.info", OnTournamentInfo);
			gameClient.RequestTournamentInfo(roundId);
		}

		private void OnTournamentInfo(ServerCommand command)
		{
			ISFSObject resp = (ISFSObject)command.SmartFoxEvent.Params["params"];
			// An answer without idRound, or for a different round, is ignored.
			if (!resp.ContainsKey("idRound") || resp.GetInt("idRound") != roundId)
			{
				return;
			}
			// A missing games array is read as empty, which clears the rows.
			List<TournamentGame> games = TournamentGame.CreateFromArray(resp.GetArray("games", new SFSArray()));
			ShowGames(games);
		}

		protected virtual void ShowGames(List<TournamentGame> games)
		{
			// Rows from an earlier answer are destroyed first so a repeated answer does not stack
			// them.
			foreach (GameObject row in rows)
			{
				Utils.Destroy(row);
			}
			rows.Clear();
			for (int i = 0; i < games.Count; i++)
			{
				Transform pos = GetChildTransform("GamePos" + i);
				if (pos == null)
				{
					// Rows stop at the first missing GamePos child: with GamePos0 to GamePos3 and
					// six games, only four are shown.
					break;
				}
				GameObject row = InstantiateObject(WidgetTournamentGame, pos);
				row.name = "WidgetTournamentGame" + i;
				Node node = row.GetOrAddComponent<Node>();
				List<TournamentPlayer> players = games[i].Players;
				for (int p = 0; p < 2; p++)
				{
					// A game with fewer than two players shows "-" and no winner mark in the empty
					// slot.
					TournamentPlayer player = p < players.Count ? players[p] : null;
					node.GetChildLabel("LabelPlayer" + (p + 1)).Map(l => l.text = player != null ? player.Nickname : "-");
					node.GetChildSprite("SpriteWinner" + (p + 1)).Map(s => s.gameObject.SetActive(player != null && player.Winner));
				}
				rows.Add(row);
			}
		}
	}
}
