/*
 * Shows one received daily-gift benefit: a lobby item with its title and downloaded store image,
 * or a coins or credits amount with a fixed sprite, closed by the accept button. OnAwake fetches
 * the label and sprite that Init writes to, so Init must run after it.
 */
using UnityEngine;
using TaldaRio;

public class PopupDailyGiftReceived : Popup
{
    private tk2dSprite spriteItem;
    private tk2dTextMesh labelDescription;
    private Button acceptButton;

    int itemId;

    public void Init(Benefit benefit, DailyGiftWidget.RewardType typeOfReward)
    {
        var type = benefit.Description;
        // Other benefit descriptions leave the label and sprite as they were.
        switch (type)
        {
            case Benefit.BenefitDesc.LobbyItem:
                Item triangulatedItem = benefit.GetValue() as Item;
                labelDescription.text = triangulatedItem.Title;

                // The image is downloaded into the Item sprite's GameObject with an expiring cache
                // entry.
                DownloadImage(triangulatedItem.StoreGraphic, spriteItem.gameObject, DownloadController.CacheType.ExpireTime, null, default(Vector2), (result, go) =>
                {

                });
                break;

            case Benefit.BenefitDesc.LobbyCoins:
                labelDescription.text = Locales.Instance.Get("Generic.Currency.Coins") + "\n" + benefit.GetValue().ToString();
                spriteItem.SetSprite("coins");
                break;

            case Benefit.BenefitDesc.LobbyCredits:
                labelDescription.text = Locales.Instance.Get("Generic.Currency.Credits") + "\n" + benefit.GetValue().ToString();
                spriteItem.SetSprite("credits");
                break;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        labelDescription = GetChildLabel("LabelDescription");
        spriteItem = GetChildSprite("Item");

        acceptButton = GetChildButton("ButtonAccept");
        acceptButton.OnTouched = (_) => { Close(); };
    }
}
