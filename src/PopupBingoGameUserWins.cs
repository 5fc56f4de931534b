/*
 * Shows the local player's win with the prize text shared with PopupBingoGameWinners, the coins
 * won and a sound for that prize, then closes itself after AutoCloseTime seconds.
 */
using TaldaRio;
using TaldaRio.Extensions;

// The local player won a prize of the round: the prize and what it pays.
public class PopupBingoGameUserWins : Popup
{
	public float AutoCloseTime = 5f;

	public void Init(BingoWinners winners)
	{
		GetChildButton("ButtonClose").OnTouched = b => Close();
		GetChildLabel("LabelInfo").text = PopupBingoGameWinners.PrizeText(winners.PriceType);

		long me = gameClient.Player.UserVariables.TalsavikId;
		long prize = 0;
		// The prize is the local player's winning cards times CoinsPerCard, so 2 cards at 500
		// gives 1000. It stays 0 when the player's id is absent or has no card count.
		for (int i = 0; i < winners.IdWinners.Length; i++)
			if (winners.IdWinners[i] == me && i < winners.NumCardsWinners.Length)
				prize = winners.NumCardsWinners[i] * winners.CoinsPerCard;
		GetChildLabel("LabelCoins").text = prize.ToStringLocale();

		switch (winners.PriceType)
		{
			case BingoWinners.Type.DoubleLine:
				BingoSFX.PlayWin2Lines();
				break;
			case BingoWinners.Type.Bingo:
			case BingoWinners.Type.Tombola:
				BingoSFX.PlayWinBingo();
				BingoVoices.PlayBingo();
				break;
			default:
				BingoSFX.PlayWinLine();
				break;
		}
		Invoke("Close", AutoCloseTime);
	}
}
