/*
 * Fills one winner entry: the avatar image for the given ID drawn one sorting order below the
 * widget, the nickname, the locale-formatted reward, and either a coin icon or a card icon.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class GameWinnersWinnerWidget : TaldaRio.Widget {
	public void Init(long idTalsavik, string nick, long price, bool showCard) {
		GetComponent<Avatar>().InitImage(idTalsavik, 0.65f, 0.65f, 0, Vector2.zero, "Game popups", gameObject.GetSortingOrder() - 1, null);
		GetChildLabel("LabelAvatarNickname").text = nick;
		GetChildLabel("LabelAvatarReward").text = price.ToStringLocale();

		GetChildSprite("SpriteAvatarCoin").SetActive(!showCard);
		GetChildSprite("SpriteAvatarCard").SetActive(showCard);
	}
}
