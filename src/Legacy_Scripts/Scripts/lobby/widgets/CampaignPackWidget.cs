/*
 * Fills a campaign pack panel from a SmartFox object and starts a platform purchase when its buy
 * button is touched. OnAwake caches the child labels, and Init relies on them, so OnAwake must run
 * before Init. Init wires the buy button, then writes the title, description, image, benefit slots
 * and price. The purchase result comes back through OnPurchaseCompleted, which closes the parent
 * PopupCampaign when the result is "completed".
 */
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

public class CampaignPackWidget : TaldaRio.Node
{
    #region Attributes

    protected tk2dTextMesh labelBand, labelDiscount, labelPrice, labelBefore, labelDiscountValue, labelCoinsValue, labelCreditsValue, labelItemsDesc, labelDescription;

    #endregion Attributes

    protected override void OnAwake()
    {
        base.OnAwake();
        this.labelBand = GetChildLabel("LabelBandText");
        this.labelPrice = GetChildLabel("LabelPrice");
        this.labelCoinsValue = GetChildLabel("LabelCoinsValue");
        this.labelCreditsValue = GetChildLabel("LabelCreditsValue");
        this.labelItemsDesc = GetChildLabel("LabelItemsDesc");
        
        // The parent node is searched first, so a description label on the surrounding popup takes
        // precedence over one inside this widget, which is used only as a fallback.
        Node parentNode = transform.parent.GetComponent<Node>();
        
        if (parentNode)
        {
            this.labelDescription = parentNode.GetChildLabel("LabelDescription");
        }

        if (this.labelDescription == null)
        {
            this.labelDescription = GetChildLabel("LabelDescription");
        }
    }
    
    private void OnPurchaseCompleted(string result, PaymentReceipt receipt)
    {
		Debug.Log(":PURCHASE: starter pack => " + result);
        // The transform checks cover the case where this widget or its parent no longer exists
        // when the callback runs.
        if (result == "completed" && !transform.IsNull() && !transform.parent.IsNull())
        {
            transform.parent.GetComponent<PopupCampaign>().Map(pop => pop.Close(true));
        }
    }

    public void Init(ISFSObject pack)
    {
        string packId = pack.GetUtfString("paymentUid");
        PlatformPayments.GenericProduct product = new PlatformPayments.GenericProduct(packId);

        this.GetChildButton("ButtonBuyPack").OnTouched = delegate (Button _)
        {
            // OnPurchaseCompleted is passed as the result callback, and the popup is closed
            // straight after the purchase begins without waiting for that result.
            PersistentSingleton<PlatformPayments, HideInHierarchy>.Instance.BeginPurchase(product, OnPurchaseCompleted, "PopupError.StarterPackBuy");
            if (!transform.IsNull() && !transform.parent.IsNull())
            {
                transform.parent.GetComponent<PopupCampaign>().Map(pop => pop.Close(true));
            }
        };

        this.labelBand.text = pack.GetString("title", string.Empty);

        if (this.labelDescription)
        {
            this.labelDescription.text = pack.GetString("description", string.Empty);
        }
        
        string packImage = pack.GetString("imagePack", string.Empty);
        if (!string.IsNullOrEmpty(packImage))
        {
            DownloadImage(packImage, transform.FindChild("SpriteStarterImage").gameObject, DownloadController.CacheType.ExpireTime);
        }

		ISFSArray benefits = pack.GetSFSArray("be");
        int itemCount = 0;
        // Coins and credits go to their own labels, and any other benefit fills SpriteItem1 to
        // SpriteItem3 in order. For example, coins, gem, key, box and chest give the coins label
        // plus three item slots, and the chest is skipped. A coins or credits benefit also falls
        // into an item slot when its label is missing.
        for (int i = 0; i < benefits.Size(); i++)
        {
            ISFSObject benefit = benefits.GetSFSObject(i);
            string itemDropId = benefit.GetUtfString("de");
            if (itemDropId.Equals("lobby.coins") && this.labelCoinsValue)
            {
                this.labelCoinsValue.text = benefit.GetInt("int", 0).ToStringLocale();
            }
            else if (itemDropId.Equals("lobby.credits") && this.labelCreditsValue)
            {
                this.labelCreditsValue.text = benefit.GetInt("int", 0).ToStringLocale();
            }
            else if (itemCount < 3)
            {
                itemCount ++;
                CampaignPackItemWidget item = GetChildWidget<CampaignPackItemWidget>("SpriteItem" + itemCount);
                item.updateItem(benefit);
            }
        }

        if (this.labelItemsDesc)
        {
            // itemCount counts only the filled slots, so the text never exceeds "+3".
            this.labelItemsDesc.text = "+" + itemCount + " " + Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupCampaignSingle.extras");
        }

        string productPriceLabel = PersistentSingleton<PlatformPayments, HideInHierarchy>.Instance.GetProductPriceLabel(product);
        // When the platform returns "??" as the price label, the server's preformatted
        // "formatPrice" is shown instead.
        if (productPriceLabel == "??") {
            productPriceLabel = pack.GetString("formatPrice", string.Empty) ?? string.Empty;
        }
		labelPrice.text = productPriceLabel;
    }
}
