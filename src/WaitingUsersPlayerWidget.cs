using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;

// The seats of a game room while it fills: one WaitingUsersPlayerBoxWidget a player, in player order.
public class WaitingUsersPlayerWidget : Node
{
	private WaitingUsersPlayerBoxWidget[] boxes = new WaitingUsersPlayerBoxWidget[0];
	private int hostIndex = -1;

	public void InitWidget(int maxPlayers, int z)
	{
		boxes = GetComponentsInChildren<WaitingUsersPlayerBoxWidget>(true);
		defaultZ = z;
		for (int i = 0; i < boxes.Length; i++)
		{
			boxes[i].Init(z);
			boxes[i].gameObject.SetActive(i < maxPlayers);
		}
		if (boxes.Length > maxPlayers)
			System.Array.Resize(ref boxes, maxPlayers);
	}

	public void UpdatePlayers(List<UserVariables> players)
	{
		for (int i = 0; i < boxes.Length; i++)
		{
			if (i < players.Count)
				boxes[i].SetPlayerData(players[i]);
			else
				boxes[i].SetEmptyUser();
		}
	}

	public void UpdateHost(int sfsOwnerId)
	{
		hostIndex = -1;
		for (int i = 0; i < boxes.Length; i++)
		{
			bool host = IsTaken(i) && boxes[i].GetPlayerId() == sfsOwnerId;
			if (host)
				hostIndex = i;
			boxes[i].SetHost(host);
		}
	}

	// Pairs: the host's partner sits across (two seats on) unless the host picked another player (game.partner: "pa" of the room).
	public void UpdatePartner()
	{
		int partner = hostIndex < 0 || boxes.Length == 0 ? -1 : (hostIndex + 2) % boxes.Length;
		long picked = gameClient.GetRoomVariables("r").GetLong("pa", 0L);
		for (int i = 0; i < boxes.Length; i++)
			if (picked != 0 && IsTaken(i) && boxes[i].GetTalsavikId() == picked)
				partner = i;
		for (int i = 0; i < boxes.Length; i++)
		{
			boxes[i].ShowSelect(IsTaken(i) && i != hostIndex);
			boxes[i].SelectPartner(i == partner && IsTaken(i));
		}
	}

	public int GetNumPlayers()
	{
		int count = 0;
		for (int i = 0; i < boxes.Length; i++)
			if (IsTaken(i))
				count++;
		return count;
	}

	private bool IsTaken(int i)
	{
		return boxes[i].GetTalsavikId() != 0;
	}
}
