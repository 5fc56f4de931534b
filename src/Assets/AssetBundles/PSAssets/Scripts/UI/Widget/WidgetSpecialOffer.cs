/*
 * Shows a special-offer sticker whose pack and price come from the server, and reports
 * interactions as analytics events. OnAwake removes the widget when the
 * "show_special_offer_sticker" flag is off. OnStart wires the offer button to start a purchase and
 * runs an opening scale action, then waits for the store to initialise before calling SetButton.
 * SetButton loads the remote background, and only after it succeeds requests the currency pack
 * tagged "specialOffer". The "currency.pack" reply builds the product, fills the labels, runs the
 * bounce action and sends a Show event. A purchase result of "completed" sends Buy.
 */
using TaldaRio;
using TaldaRio.Events;
using TaldaRio.Extensions;
using static TaldaRio.PlatformPayments;
using static TaldaRio.UI.UITypes;
using Sfs2X.Entities.Data;
using TaldaRio.DeltaDNA;

public class WidgetSpecialOffer : Widget
{
    /// <summary>
    /// {0} is replaced with the game name from ProjectSettings.
    /// </summary>
    private const string REMOTE_BG_URL = "graphicsResources/mobile/{0}/widgets/special_offer_bg";

    /// <summary>
    /// Built from the pack's paymentUid when the server reply arrives; it is what the offer button
    /// passes to BeginPurchase.
    /// </summary>
    private GenericProduct product;
    private Button buttonOffer;

    private bool isStoreInitialized;

    public enum EventType
    {
        Show,
        Hide,
        Press,
        Buy
    }


    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerExtension("currency.pack", OnReceivedCurrencyPack);
    }

    void OnReceivedCurrencyPack(ISFSObject obj)
    {
        var zone = obj.GetString("zone", string.Empty);
        // Replies tagged with any other zone are ignored.
        if (zone.Equals("specialOffer"))
        {
            var currencyPack = obj.GetObject("cp", null);
            if (currencyPack != null)
            {
                var paymentUid = currencyPack.GetString("paymentUid", string.Empty);
                product = new GenericProduct(paymentUid);

                var benefits = currencyPack.GetArray("be", new SFSArray());

                // Only the first benefit is read; its IntValue fills the reward label and the loop
                // exits.
                foreach (SFSObject benefitObj in benefits)
                {
                    var benefit = SFSObjectWrapper<Benefit>.CreateOrNull(benefitObj);
                    GetChildLabel("WidgetRewardLabel").text = benefit.IntValue.ToString();
                    break;
                }

                var formatPrice = currencyPack.GetString("formatPrice", string.Empty);

                GetChildLabel("WidgetCostLabel").text = formatPrice;

                var action = new NodeActionScaleTo(0.5f, 0.85f)
                {
                    Interpolator = new Interpolator.BounceOut()
                };

                // The bounce action runs only when a formatted price arrived, so without a price
                // the widget keeps the scale set by the action started in OnStart.
                if (!formatPrice.Equals(string.Empty))
                    RunAction(new NodeActionSequence(action));

                DeltaDNAEvent(EventType.Show);
            }
            return;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        if (!GameController.GetGlobalFlag("show_special_offer_sticker", false))
        {
            // Destruction is deferred to OnPostAwake, and the early return also skips hiding the
            // buy-coins button.
            OnPostAwake += (n) =>
            {
                Utils.Destroy(gameObject);
            };
            return;
        }

        var buyCoinsButton = GetButton("ButtonBuyCoins");

        if (buyCoinsButton)
        {
            buyCoinsButton.SetActive(false);
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        buttonOffer = GetChildButton("ButtonOffer");
        buttonOffer.OnTouched += _ =>
        {
            DeltaDNAEvent(EventType.Press);
            PlatformPayments.Instance.BeginPurchase(product, OnPurchaseCompleted);
        };

        RunAction(new NodeActionScaleTo(0.2f, 0f) { Interpolator = new Interpolator.BounceIn() });

        isStoreInitialized = StoreController.IsInitialized;
        if (!isStoreInitialized)
        {
            // If the store is not ready yet, SetButton waits for the single
            // StoreControllerInitializedEvent, so the pack request always follows store
            // initialisation.
            GlobalEventManager.AddListenerOnce<StoreControllerInitializedEvent>((e) =>
            {
                isStoreInitialized = true;
                SetButton();
            });
        }
        else
        {
            SetButton();
        }
    }

    private void SetButton()
    {
        buttonOffer.GetComponent<RemoteSprite>().SetSprite(string.Format(REMOTE_BG_URL, ProjectSettings.GetGameName()), success =>
        {
            if (success)
            {
                // The pack is requested only after the background sprite loads; a failed load
                // means no pack, no labels and no Show event.
                gameClient.RequestCurrencyPackByUId(GameController.Instance.CurrentScene.SpecialPackUId, "specialOffer");
            }
        });
    }

    private void OnPurchaseCompleted(string result, PaymentReceipt receipt)
    {
        PSLog.L(CommonLogCategories.UI).Invoke(PSLog.Format(CommonLogCategories.UI, ":PURCHASE: specialOffer => {0}", result));

        if (result == "completed")
        {
            DeltaDNAEvent(EventType.Buy);
        }
    }

    void DeltaDNAEvent(EventType eventType)
    {
        string eventPress;
        // Show, Hide, Buy and Press map to the upper-case strings sent as
        // "specialOfferInteractionType"; anything unmatched falls to "SHOW".
        switch (eventType)
        {
            case EventType.Hide:
                eventPress = "HIDE";
                break;
            case EventType.Buy:
                eventPress = "BUY";
                break;
            case EventType.Press:
                eventPress = "PRESS";
                break;
            default:
                eventPress = "SHOW";
                break;
        }

        var playerParams = new EventBuilder().AddParam("specialOfferInteractionType", eventPress);
        PSDeltaDNA.Instance.SendEvent("specialOfferButton", playerParams);
    }
}
