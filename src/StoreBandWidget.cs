/*
 * Draws one currency pack in the store and starts its purchase when the band is touched. Init
 * computes the shown amount from the pack's amount, discount and multiplier. The price label comes
 * from either the BOACOMPRA pack data or the platform store. A touch goes to BeginPurchase, which
 * picks a provider. On PLAYSTORE or ITUNES, when the payment method list offers BOACOMPRA for the
 * player's country, BeginPurchase first asks the server for that provider's packs. The request is
 * tagged with a zone string built by SetupPurchaseParameters, and the reply must carry that same
 * zone. The pack with the nearest amount is then offered next to the platform store in a choice
 * popup.
 */
using System;
using System.Linq;
using TaldaRio.Extensions;
using TaldaRio;
using UnityEngine;
using Sfs2X.Entities.Data;
using Math = System.Math;

/// <summary>
/// StoreBandWidget. This widget represents each pack on the screen.
/// </summary>
public class StoreBandWidget : WidgetContainer
{
    /// <summary>
    /// The request zone in case BoaCompra is available, so we can
    /// get the products of this pack.
    /// </summary>
    private string boacompraRequestZone;
    
	/// <summary>
	/// Inits the specified pack in a specified pos on screen band.
	/// </summary>
	/// <param name="pack">Pack.</param>
	/// <param name="pos">Position.</param>
	public virtual void Init(string paymentMethod, ISFSArray paymentMethods, ISFSObject pack, int pos)
	{
        // This must run first: the zone string it builds is what RequestBoaCompraPacks later
        // checks replies against.
        SetupPurchaseParameters(paymentMethod, pos);

        GetChildSprite("SpriteGiftBg").gameObject.SetActive(false);
                   
        // Only positions 1 and 3 carry a badge, best offer and top seller; any other position
        // hides it.
        if(pos == 1){
            GetChildSprite("SpriteBestValue").SetSprite("estrella_mejor-oferta");
            GetChildLabel("LabelBestValue").text = SingletonDefault<Locales>.GetInstance().Get("PopupStore.bestOffer");
        }
        else if(pos == 3){
            GetChildSprite("SpriteBestValue").SetSprite("estrella_mas-vendido");
            GetChildLabel("LabelBestValue").text = SingletonDefault<Locales>.GetInstance().Get("PopupStore.topSeller");
        }else{
            GetChildSprite("SpriteBestValue").gameObject.SetActive(false);
        }
		
		// The sprite name is "creditos" when currencyType is nonzero and "monedas" otherwise,
		// followed by pos, so a zero type at pos 2 gives "monedas2".
		GetChildSprite("SpriteImage").SetSprite(((pack.GetByte("currencyType") != 0) ? "creditos" : "monedas") + pos);
		
		int amount = pack.GetInt("amount");
        
        int price = amount;
        // discount is a percentage and counts as 0 when the key is absent, which hides the gift
        // label.
        int discount = pack.ContainsKey("discount") ? (int) pack.GetShort ("discount") : 0;
        
        tk2dTextMesh lFreeValue = GetChildLabel ("LabelFreeValue");
        if (discount == 0) {
            lFreeValue.gameObject.SetActive (false);
        } else {
            price -= amount * discount / 100;
            
            // From 1000 up the price is rounded to a multiple of 10^(round(log10(price)) - 1). For
            // amount 12000 with discount 15: 12000 - 1800 = 10200, log10 is about 4.009 and rounds
            // to 4, so cut = 1000, 10.2 rounds to 10 and the price becomes 10000.
            if (price >= 1000) {
                int cut = Convert.ToInt32 (Mathf.Pow (10, Mathf.RoundToInt (Mathf.Log10 (price)) - 1));
                price = Mathf.RoundToInt ((float) price / cut) * cut;
            }
            
            // The gift is taken from the rounded price, so rounding changes it too; in the example
            // above it becomes 12000 - 10000 = 2000.
            int gift = amount - price;
            lFreeValue.text = "+ " + gift.ToStringLocale();
        }
        
        // A multiplier of 0, or none at all, uses the normal panel. Otherwise the new-value panel
        // shows price, an old value of price / multiplier with integer division, and "NX1". For
        // example, 4000 with multiplier 2 shows 2000 and "2X1".
        int multiplier = pack.ContainsKey("multiplier") ? pack.GetInt("multiplier") : 0;
        
        tk2dTextMesh lOldValue = GetChildLabel ("LabelOldValue");
        if (multiplier == 0) {
            GameObject newValuePanel = GetChildGameObject ("NewValuePanel");
            newValuePanel.SetActive (false);
            GetChildLabel ("NormalValuePanel/LabelValue").text = price.ToStringLocale();
            GetChildSprite("Sprite2x1").gameObject.SetActive(false);
        } else {
            GameObject normalValuePanel = GetChildGameObject ("NormalValuePanel");
            normalValuePanel.SetActive (false);
            GetChildLabel ("NewValuePanel/LabelValue").text = price.ToStringLocale();
            int oldPrice = price / multiplier;
            lOldValue.text = oldPrice.ToStringLocale();
            GetChildLabel ("Label2x1").text = multiplier + "X1";
        }
		
		Button buttonPacks = GetComponent<Button>();
		
        tk2dTextMesh lPrice = buttonPacks.GetChildLabel ("LabelPrice");
		// The price text comes from the payment provider, not from the price computed above.
		lPrice.text = GetLabelPriceText(paymentMethod, pack);
		
        // Assigning with = replaces any handler set by an earlier Init on this band.
        buttonPacks.OnTouched = _ => {
            BeginPurchase(paymentMethod, paymentMethods, pack);
		};
	}

    /// <summary>
    /// Setups the purchase parameters.
    /// </summary>
    /// <param name="paymentMethod">Payment method.</param>
    /// <param name="pos">Position.</param>
    protected void SetupPurchaseParameters(string paymentMethod, int pos)
    {
        // The zone joins the payment method and pos, so each band of each method tags its request
        // differently; method "X" at pos 2 gives
        // "StoreBandWidget.BoaCompraCurrencyPacksRequest_X_2".
        boacompraRequestZone = string.Format("StoreBandWidget.BoaCompraCurrencyPacksRequest_{0}_{1}",
            paymentMethod, pos);
    }
    
    /// <summary>
    /// Retrieves the label price text.
    /// </summary>
    /// <returns>The label price text.</returns>
    /// <param name="paymentMethod">Payment method.</param>
    /// <param name="pack">Pack.</param>
    protected string GetLabelPriceText(string paymentMethod, ISFSObject pack)
    {
        // BOACOMPRA packs format their own price. Other methods need a paymentUid for the platform
        // store to price. With neither, an error is logged and "???" is shown.
        if (paymentMethod == PaymentMethods.BOACOMPRA) {
            var boaCompraProduct = new BoaCompraPayments.CurrencyPack(pack);
            return boaCompraProduct.FormatPrice;
        }

        if (pack.ContainsKey("paymentUid")) {
            string paymentUid = pack.GetUtfString("paymentUid");
            var platformProduct = new PlatformPayments.GenericProduct(paymentUid);
            return PersistentSingleton<PlatformPayments, HideInHierarchy>.Instance.GetProductPriceLabel(platformProduct);
        }
        
        Debug.LogError("StoreBandWidget: Unknown payment method (" + paymentMethod + ")");
        return "???";
    }

    /// <summary>
    /// Begins the purchase.
    /// </summary>
    /// <param name="paymentMethod">Payment method.</param>
    /// <param name="paymentMethods">Payment methods.</param>
    /// <param name="pack">Pack.</param>
    protected void BeginPurchase(string paymentMethod, ISFSArray paymentMethods, ISFSObject pack)
    {
        // The player's country decides which BOACOMPRA entries apply, and it is sent with the pack
        // request.
        string country = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.Player.UserVariables.Country;
        
        // Every purchase route below shares this callback, which only reaches OnPurchase.
        var callback = new StoreController.StorePurchaseCallback((result, receipt) => OnPurchase(
            paymentMethod, paymentMethods, country, pack, result));

        // When the method is not BOACOMPRA and the pack has no paymentUid, no purchase starts.
        if (paymentMethod == PaymentMethods.BOACOMPRA) {
            var boaCompraProduct = new BoaCompraPayments.CurrencyPack(pack);
            BoaCompraPayments.Instance.BeginPurchase(boaCompraProduct, callback, null, null, true);
        }
        else if (pack.ContainsKey("paymentUid")) {
            string paymentUid = pack.GetUtfString("paymentUid");
            var platformProduct = new PlatformPayments.GenericProduct(paymentUid);    
            // The choice popup appears only for PLAYSTORE or ITUNES when BOACOMPRA is listed for
            // this country; otherwise the platform purchase starts directly.
            if (ShouldShowPaymentMethodOptionsBeforePurchase(paymentMethod, paymentMethods, country)) {
                // Cont.Run starts the server request. The delegate runs with the matched pack once
                // the reply arrives, or at once with null when the currency type is unknown.
                Cont.Run(Cont.MapCont(RequestBoaCompraProduct(country, pack), delegate(BoaCompraPayments.CurrencyPack boaCompraProduct) {
                    if (boaCompraProduct != null) {
                        var title = SingletonDefault<Locales>.Instance.Get("PopupPaymentMethod.ChoosePaymentMethod");
                        var buy1 = SingletonDefault<Locales>.Instance.GetDefault("PopupPaymentMethod.GooglePlay", "Google Play");
                        var buy2 = SingletonDefault<Locales>.Instance.GetDefault("PopupPaymentMethod.BoaCompra", "BoaCompra");
                        var paymentMethodInfo = SingletonDefault<Locales>.GetInstance().GetDefault("PopupPaymentMethod.GooglePlayInfo", string.Empty);
                        var boacompraMoreInfo = SingletonDefault<Locales>.GetInstance().GetDefault("PopupPaymentMethod.BoaCompraMoreInfo", string.Empty);
                        // The first choice buys the platform product and the second buys the
                        // matched BOACOMPRA pack; both report through the same callback.
                        PopupPaymentMethod.Ask(
                            title, buy1, buy2, 
                            () => { PersistentSingleton<PlatformPayments, HideInHierarchy>.Instance.BeginPurchase(platformProduct, callback, null, null, true); },
                            () => { BoaCompraPayments.Instance.BeginPurchase(boaCompraProduct, callback, null, null, true); },
                            paymentMethodInfo,
                            boacompraMoreInfo);
                    }
                    else {
                        // With no matching pack, the platform store is used without asking.
                        Debug.LogWarning("StoreBandWidget: Could not find matching BoaCompra currency pack");
                        PersistentSingleton<PlatformPayments, HideInHierarchy>.Instance.BeginPurchase(platformProduct, callback, null, null, true);    
                    }
                }));
            }
            else {
                PersistentSingleton<PlatformPayments, HideInHierarchy>.Instance.BeginPurchase(platformProduct, callback, null, null, true);    
            }
        }
    }

    #region Purchase Callbacks
    
     /// <summary>
     /// On the purchase.
     /// </summary>
     /// <param name="paymentMethod">Payment method.</param>
     /// <param name="paymentMethods">Payment methods.</param>
     /// <param name="country">Country.</param>
     /// <param name="pack">Pack.</param>
     /// <param name="result">Result.</param>
     private void OnPurchase(string paymentMethod, ISFSArray paymentMethods, string country, ISFSObject pack, string result)
     {
         // The result is only logged; nothing else here reacts to it.
         Debug.Log("StoreBandWidget: OnPurchase " + result);
     }
     
    #endregion

    #region BoaCompra
    
    private static bool IsDefaultStore(string paymentMethod)
    {
        return paymentMethod == PaymentMethods.PLAYSTORE
            || paymentMethod == PaymentMethods.ITUNES;
    }
    
    private static bool ShouldShowPaymentMethodOptionsBeforePurchase(string paymentMethod,
        ISFSArray paymentMethods, string country)
    {
        return IsDefaultStore(paymentMethod)
            && IsBoaCompraAvailable(paymentMethods, country);
    }
    
    private static bool IsBoaCompraAvailable(ISFSArray paymentMethods, string country)
    {
        // An entry counts when its method uid is BOACOMPRA and it either has no "country" key or
        // its country iso equals the player's country. The first such entry returns true.
        foreach (ISFSObject paymentMethod in paymentMethods) {
            string uid = paymentMethod
                .GetObject ("method", null)
                .NullChain(obj => obj.GetString ("uid", string.Empty));

            if (uid == PaymentMethods.BOACOMPRA) {
                if (paymentMethod.ContainsKey ("country")) {
                    if (country != paymentMethod.GetObject ("country", null)
                        .NullChain (co => co.GetString ("iso", string.Empty))) {
                        continue;
                    }
                }
                
                Debug.Log ("StoreBandWidget: BoaCompra is available");
                return true;
            }
        }

        Debug.Log ("StoreBandWidget: BoaCompra not available");
        return false;
    }
    
    private Cont.ContT<ISFSArray> RequestBoaCompraPacks(string country, CurrencyType currencyType)
    {
        // The listener is registered before the request is sent, so the reply finds it in place.
        return new Cont.ContT<ISFSArray> (callback => {
            SubscribeToServerExtension ("currency.packs", parameters => {
                // The first reply unregisters the listener, so a single reply, matching or not,
                // completes the request.
                GameController.GetInstance().Client.UnregisterServerListener (this, "currency.packs");

                // A reply without this band's zone completes with null, so the purchase falls back
                // to the platform store.
                if (!parameters.ContainsKey ("zone") || 
                    parameters.GetString ("zone", string.Empty) != boacompraRequestZone) {
                    callback (null);
                    return;
                }

                // Packs are read from "cp", with an empty array when the key is missing; a reply
                // for another method gives null.
                if (parameters.GetString ("pm", string.Empty) == PaymentMethods.BOACOMPRA) {
                    Debug.Log (":StoreBandWidget: Received BOACOMPRA packs");
                    var packs = parameters.GetArray ("cp", new SFSArray ());
                    callback (packs);
                }
                else {
                    Debug.LogWarning ("Received currency.packs with zone " + boacompraRequestZone
                        + " but pm is not " + PaymentMethods.BOACOMPRA);
                    callback (null);
                }
            });

            GameController.GetInstance().Client.RequestCurrencyPacks (currencyType, PaymentMethods.BOACOMPRA, 
                country, boacompraRequestZone);
        });
    }

    private Cont.ContT<BoaCompraPayments.CurrencyPack> RequestBoaCompraProduct(string country, ISFSObject pack)
    {
        // -1 stands in for a missing amount or currency type.
        int packAmount = pack.GetInt ("amount", -1);
        var currencyType = CurrencyTypeConv.FromInt (pack.GetInt ("currencyType", -1));

        // An unmapped currency type completes at once with null, which BeginPurchase treats as no
        // match.
        if (!currencyType.HasValue) {
            return new Cont.ContT<BoaCompraPayments.CurrencyPack> (k => k (null));
        }
        
        // Picks the server pack whose amount is closest to this pack's. For amount 5000 and packs
        // of 1000, 4800 and 6000, the differences are 4000, 200 and 1000, so 4800 is wrapped as a
        // CurrencyPack.
        return Cont.MapCont<ISFSArray, BoaCompraPayments.CurrencyPack> (RequestBoaCompraPacks (country, currencyType.Value),
            packs => packs == null ? null : packs.Cast<ISFSObject> ().MinOnOrDef (null, otherPack =>
                Math.Abs (packAmount - otherPack.GetInt ("amount", -1)))
                .NullChain (p => new BoaCompraPayments.CurrencyPack (p)));
    }
    
    #endregion
}
