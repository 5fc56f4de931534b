using TaldaRio;

// The lucky ball needs cards: offers to buy one card first.
public class PopupBingoWarningLuckyBall : Popup
{
	public void Init(BingoBuyWidget buyWidget)
	{
		GetChildButton("ButtonClose").OnTouched = b => Close();
		GetChildButton("ButtonBuy").OnTouched = b =>
		{
			buyWidget.BuyCards(1, false);
			Close();
		};
	}
}
