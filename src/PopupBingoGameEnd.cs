using TaldaRio;

// End of the round: one column a prize with its ball and winners.
public class PopupBingoGameEnd : Popup
{
	public float AutoCloseTime = 6f;

	public void Init(BingoWinners[] winners)
	{
		GetChildButton("ButtonClose").OnTouched = b => Close();
		for (int i = 0; ; i++)
		{
			BingoGameEndColumnWidget column = GetChildWidget<BingoGameEndColumnWidget>("Column" + i);
			if (column == null)
				break;
			bool used = i < winners.Length && winners[i] != null && winners[i].IdWinners.Length > 0;
			column.gameObject.SetActive(used);
			if (used)
				column.Init(winners[i]);
		}
		Invoke("Close", AutoCloseTime);
	}
}
