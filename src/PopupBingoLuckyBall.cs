/*
 * Offers the lucky ball at a price in coins or credits and shows only the matching currency
 * sprite. Buying checks the balance first, then sends the store request and closes.
 */
using TaldaRio;
using TaldaRio.Extensions;

// Offer of the lucky ball: its price; buying it is a store.buy of its item.
public class PopupBingoLuckyBall : Popup
{
	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = b => Close();
	}

	public void Init(int price, CurrencyType currency, int itemId)
	{
		BingoSFX.PlayLuckyBallChimes();
		GetChildLabel("LabelPrice").text = price.ToStringLocale();
		GetChildSprite("SpriteCoins").gameObject.SetActive(currency == CurrencyType.Coins);
		GetChildSprite("SpriteCredits").gameObject.SetActive(currency == CurrencyType.Credits);
		GetChildButton("ButtonBuy").OnTouched = b =>
		{
			// With too little currency it shows a dialog whose key ends in the currency name, such
			// as "PopupBingoLuckyBall.NotEnough.Coins", and the popup stays open.
			if (gameClient.Player.UserVariables.GetCurrency(currency) < price)
			{
				ShowDialog("PopupBingoLuckyBall.Title", "PopupBingoLuckyBall.NotEnough." + currency, null, false);
				return;
			}
			BingoSFX.PlayLuckyBallBuy();
			gameClient.RequestStoreBuy(itemId, currency);
			Close();
		};
	}
}
