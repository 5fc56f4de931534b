using TaldaRio;
using TaldaRio.Extensions;

// One game of the studio in the more games popup: its localized name ("PopupMoreGames.<game>"), its icon sprite
// (named after the game) drawn over the popup, and a touch that opens its store page (store id: icon).
public class MoreGamesWidget : Button
{
	public void Init(string gameName, string icon, tk2dBaseSprite parent)
	{
		name = "MoreGamesWidget_" + gameName;
		GetChildLabel("LabelName").Map(l => l.text = Locales.Instance.Get("PopupMoreGames." + gameName));
		tk2dSprite sprite = GetChildSprite("SpriteIcon");
		if (sprite != null)
		{
			sprite.SetSprite(gameName);
		}
		if (parent != null)
		{
			gameObject.SetSortingLayerRecursively(parent.GetSortingLayer());
			gameObject.IncSortingOrderRecursively(parent.GetSortingOrder() + 1);
		}
		OnTouched = _ => Utils.OpenAppStore(icon);
	}
}
