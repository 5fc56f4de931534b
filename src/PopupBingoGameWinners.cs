/*
 * Fills the "Winner0", "Winner1"… widgets of the prefab with each winner's coins. For a bingo or
 * tombola it plays a voice, and it closes after AutoCloseTime seconds.
 */
using TaldaRio;
using TaldaRio.Extensions;

// Who won a prize of the round (the local player did not).
public class PopupBingoGameWinners : Popup
{
	public float AutoCloseTime = 4f;

	// "PopupBingoGameEnd.Line" ... the text of a prize.
	public static string PrizeText(BingoWinners.Type type)
	{
		// DoubleLine maps to the "TwoLines" key and every other type to its enum name, so Bingo
		// gives "PopupBingoGameEnd.Bingo".
		return Locales.Instance.Get("PopupBingoGameEnd." + (type == BingoWinners.Type.DoubleLine ? "TwoLines" : type.ToString()));
	}

	public void Init(BingoWinners winners)
	{
		GetChildButton("ButtonClose").OnTouched = b => Close();
		GetChildLabel("LabelInfo").text = PrizeText(winners.PriceType);
		GetChildLabel("LabelBall").text = winners.Ball.ToString();

		bool cardPrize = winners.PriceType == BingoWinners.Type.Tombolino;
		// The loop stops at the first missing widget name. Widgets past the winner count are
		// hidden, and short nickname or card arrays fall back to an empty name or 0 coins.
		for (int i = 0; ; i++)
		{
			GameWinnersWinnerWidget widget = GetChildWidget<GameWinnersWinnerWidget>("Winner" + i);
			if (widget == null)
				break;
			bool used = i < winners.IdWinners.Length;
			widget.gameObject.SetActive(used);
			if (used)
			{
				long cardsWon = i < winners.NumCardsWinners.Length ? winners.NumCardsWinners[i] : 0;
				string nick = i < winners.NickWinners.Length ? winners.NickWinners[i] : string.Empty;
				widget.Init(winners.IdWinners[i], nick, cardsWon * winners.CoinsPerCard, cardPrize);
			}
		}

		if (winners.PriceType == BingoWinners.Type.Bingo || winners.PriceType == BingoWinners.Type.Tombola)
			BingoVoices.PlayBingoOther();
		Invoke("Close", AutoCloseTime);
	}
}
