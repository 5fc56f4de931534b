/*
 * Shows one store power-up: its title, description, discounted coin and credit prices, owned count
 * and buy/use buttons. Init fills the labels and wires the buttons, and each buy or use request is
 * followed by an inventory request. The "store.inventory" reply replaces the client's
 * PlayerInventory, collapses the description box and recounts the item. Touching the widget
 * invokes the popup's OnPowerUpTouched delegate with this object's instance id. Every widget whose
 * Init added ShowDescription to that delegate then opens its own description box if the id is its
 * own, or closes it otherwise.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

using Object = UnityEngine.Object;
using Rnd = UnityEngine.Random;
using SFS = Sfs2X;
using SFSData = Sfs2X.Entities.Data;

public class PowerUpWidget : Button
{
    private tk2dTextMesh      labelTitle;
    private tk2dTextMesh      labelAmount;
    private tk2dSprite        spriteAmount;
    private tk2dSprite        spriteCheck;
    private tk2dSprite        itemSprite;
    private tk2dTextMesh      descriptionTitle;
    private tk2dTextMesh      descriptionLabel;
    private Transform         descriptionBox;
    private Button            buyWithCreditsButton;
    private Button            buyWithCoinsButton;
    private Button            useButton;
    /// <summary>
    /// Store id of the shown item, compared against each inventory entry's Item.Id and sent with
    /// buy requests; it is -1 until Init runs.
    /// </summary>
    private int               idStore = -1;
    private PopupPowerUps     popupReference;

    /// <summary>
    /// Sorting-order step per position: Init raises the description box by pos times this value, so
    /// pos 2 with 6 gives +12 and boxes of later positions draw above earlier ones.
    /// </summary>
    public int SortingOrderIncrement = 6;

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        // Every inventory reply, whichever request caused it, rebuilds the inventory and refreshes
        // this widget.
        SubscribeToServerExtension("store.inventory", (obj) => OnReceivedInventory(obj));
    }

    private void OnReceivedInventory(SFSData.ISFSObject obj)
    {
        // Replaces the client's PlayerInventory with one built from the reply before the counts
        // are recomputed from it.
        gameClient.PlayerInventory = new Inventory(obj);
        HideDescription();
        UpdateInfoWidget();
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        labelTitle          = GetChildLabel("LabelTitle");
        labelAmount         = GetChildLabel("LabelAmount");
        spriteCheck         = GetChildSprite("SpriteCheck");
        // The item icon is the sprite on this object itself, not a child.
        itemSprite          = GetComponent<tk2dSprite>();
        spriteAmount        = GetChildSprite("SpriteAmount");
        descriptionBox      = GetChildTransform("DescriptionBox");
        buyWithCoinsButton  = GetChildButton("ButtonCoins");
        buyWithCreditsButton= GetChildButton("ButtonCredits");
        useButton           = GetChildButton("ButtonUse");
        descriptionTitle    = GetChildLabel("DescriptionTitle");
        descriptionLabel    = GetChildLabel("LabelDescription");
        // The description box starts collapsed at zero scale; ShowDescription grows it.
        descriptionBox.localScale = Vector2.zero;
        // The popup is found by widget name; Init relies on its OnPowerUpTouched delegate for the
        // touch broadcast.
        popupReference      = this.GetWidget<PopupPowerUps>("PopupPowerUps");
    }

    /// <summary>
    /// Expects OnAwake to have cached the children; pos picks the icon and the description box's
    /// sorting offset.
    /// </summary>
    public void Init(Pair<string, Item> itemPair, int pos)
    {
        Item powerUp = itemPair.Second;
        idStore = powerUp.Id;

        descriptionTitle.text = powerUp.Title;
        descriptionLabel.text = powerUp.Description;
        float coinsDiscont = 0;
        float creditsDiscont = 0;
        float credits = 0;
        float coins  = 0;
        float creditsOriginal = 0;
        float coinsOriginal  = 0;

        // DiscountCoins is a percentage taken off the price: a price of 200 with 25 gives coins =
        // 50, so LabelCoins shows 150 and the original-price label shows 200.
        if (powerUp.DiscountCoins > 0)
        {
            coins =  Mathf.Round(powerUp.DiscountCoins* powerUp.CoinsPrice / 100f);
            coinsDiscont = powerUp.CoinsPrice - coins;
            GetChildLabel("LabelOriginalPriceCoins").text = powerUp.CoinsPrice.ToString();
        }
        else
        {
            // Without a discount the full price is shown and the original-price label is hidden.
            coinsDiscont = powerUp.CoinsPrice;
            GetChildGameObject("LabelOriginalPriceCoins").SetActive(false);
        }

        if (powerUp.DiscountCredits > 0)
        {
            credits = Mathf.Round(powerUp.DiscountCredits * powerUp.CreditsPrice / 100f);
            creditsDiscont = powerUp.CreditsPrice - credits;
            GetChildLabel("LabelOriginalPriceCredits").text = powerUp.CreditsPrice.ToString();
        }
        else
        {
            creditsDiscont = powerUp.CreditsPrice; 
            GetChildGameObject("LabelOriginalPriceCredits").SetActive(false);
        }

        GetChildLabel("LabelCoins").text = Mathf.Round(coinsDiscont).ToString();
        GetChildLabel("LabelCredits").text = Mathf.Round(creditsDiscont).ToString();

        

        // Positions 0 to 4 pick the icon; any other pos leaves the sprite unchanged.
        switch (pos)
        {
            case 0:
                itemSprite.SetSprite("exp3p");
                break;
            case 1:
                itemSprite.SetSprite("exp10p");
                break;
            case 2:
                itemSprite.SetSprite("exp25p");
                break;
            case 3:
                itemSprite.SetSprite("coins6h");
                break;
            case 4:
                itemSprite.SetSprite("coins5d");
                break;
        }

        OnTouched = (_) =>
        {
            StopAllActions();
            // Broadcasts this object's instance id; every subscribed widget decides for itself
            // whether to show or hide.
            popupReference.OnPowerUpTouched(gameObject.GetInstanceID());
        };

        buyWithCoinsButton.OnTouched = (_) =>
        {
            // Buy and inventory requests are sent back to back; only the inventory reply refreshes
            // the count, through OnReceivedInventory.
            gameClient.RequestStoreBuy(idStore, CurrencyType.Coins);
            gameClient.RequestInventory(ItemScope.Game, null, (int)gameClient.GetPlayerTalsavikId());            
        };

        buyWithCreditsButton.OnTouched = (_) =>
        {
            gameClient.RequestStoreBuy(idStore, CurrencyType.Credits);
            gameClient.RequestInventory(ItemScope.Game, null, (int)gameClient.GetPlayerTalsavikId());
        };

        useButton.OnTouched = (_) =>
        {
            // UseItem sends the inventory entry's own id, not idStore.
            UseItem(idStore);
            gameClient.RequestInventory(ItemScope.Game, null, (int)gameClient.GetPlayerTalsavikId());
        };

        // Without a coin price the coins button is hidden and the credits button is moved to (0,
        // -170, 0).
        if (powerUp.CoinsPrice <= 0)
            {
                buyWithCoinsButton.gameObject.SetActive(false);
                buyWithCreditsButton.gameObject.transform.localPosition = new Vector3(0f, -170f, 0f);
            }

        labelTitle.text = powerUp.Title;
        descriptionBox.gameObject.IncSortingOrderRecursively(pos * SortingOrderIncrement);

        UpdateInfoWidget();
        // Removing before adding keeps a single subscription if Init runs again on the same
        // widget, so ShowDescription is not called twice per touch.
        popupReference.OnPowerUpTouched -= ShowDescription;
        popupReference.OnPowerUpTouched += ShowDescription;
    }

    private void HideDescription()
    {
        var action = new NodeActionScaleTo(0.2f, 0f);
        action.Interpolator = new Interpolator.ElasticIn(1f);
        descriptionBox.gameObject.GetComponent<Node>().RunAction(action);

    }

    private void ShowDescription(int id)
    {
        // Compares against this object's instance id, the value the touched widget broadcasts.
        if(id == gameObject.GetInstanceID())
        {
            var action = new NodeActionScaleTo(0.6f, 1.2f);
            action.Interpolator = new Interpolator.ElasticOut(1f);
            descriptionBox.gameObject.GetComponent<Node>().RunAction(action);
        }
        else
        {
            HideDescription();
        }

    }

    private void UpdateInfoWidget()
    {
        int amountOfItem = 0;

        // Visibility is reset first and then only switched off, so once any entry hides the use
        // button it stays hidden for this pass.
        spriteCheck.gameObject.SetActive(false);
        useButton.gameObject.SetActive(true);

        if (gameClient != null && gameClient.PlayerInventory != null)
        {
            // Counts every inventory entry with this store id: two entries, one in use, give an
            // amount of 2 with the check shown and the use button hidden.
            foreach (InventoryItem inventoryItem in gameClient.PlayerInventory.Items)
            {
                if (inventoryItem.Item.Id == idStore)
                {
                    if (inventoryItem.IsBeingUsed)
                    {
                        spriteCheck.gameObject.SetActive(true);
                        useButton.gameObject.SetActive(false);
                    }
                    ++amountOfItem;
                    if(!inventoryItem.CanBeUsed)
                    {
                        useButton.gameObject.SetActive(false);
                    }
                }
            }
        }

        labelAmount.text = amountOfItem.ToString();
        if(amountOfItem > 0)
        {
            spriteAmount.SetSprite("num-items_verde");
        }
        else
        {
            spriteAmount.SetSprite("num-items_rojo");
            // Nothing owned means nothing to use, whatever the entries' flags said.
            useButton.gameObject.SetActive(false);
         }
    }

    private void UseItem(int id)
    {
        // Only the first matching entry that CanBeUsed is sent; if none matches, no request goes
        // out.
        foreach (InventoryItem inventoryItem in gameClient.PlayerInventory.Items)
        {

            if (inventoryItem.Item.Id == id && inventoryItem.CanBeUsed)
            {
                gameClient.RequestStoreUse(inventoryItem.Id, 0);
                return;
            }
        }
    }

    /// <summary>
    /// Empty override, so the base implementation is not run for this widget.
    /// </summary>
    protected override void UpdateSpriteCollection()
    {
    }
}
