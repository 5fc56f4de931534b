/*
 * Coins or credits store popup whose content comes from a server parameter object. OnAwake decides
 * whether the TrialPay offerwall button and the Fortumo button are shown. When only one of the two
 * is visible, it moves that button to a placeholder position. Init reads the payment data, and
 * DrawBands fills the band slots and sets storeType from the packs' currency type. DrawBands then
 * refreshes the title, balance and icons for that type. Campaign decision points are knocked on
 * open and close. The popup follows the player's user-variable updates from OnStart until OnDie.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio;
using Fortumo;

[AddComponentMenu("PopupMenu/Store"), ExecuteInEditMode]
public class PopupStore : Popup
{
    /// <summary>
    /// Prefab instantiated into each band slot filled by DrawBands.
    /// </summary>
    public GameObject StoreBandWidget;
    /// <summary>
    /// Reassigned in OnAwake from the child named ButtonBuyFortumo, so any inspector value is
    /// replaced.
    /// </summary>
    public Button ButtonBuyFortumo;

    /// <summary>
    /// 0 selects coins and 1 selects credits in the switch below; DrawBands sets it from the packs,
    /// and it stays 0 until then.
    /// </summary>
    private int storeType = 0;

    protected override void OnAwake()
    {
        base.OnAwake();

        Button bClose = GetChildButton("ButtonClose");
        if (bClose)
        {
            bClose.OnTouched = x => Close();
        }

        var buttonTrialPay = GetChildButton ("ButtonBuyTrialPay");
        ButtonBuyFortumo = GetChildButton("ButtonBuyFortumo");

        var trialPayProvider = AdController.Instance.Find<TrialPayProvider>();

        // The offerwall button shows only if it exists, the TrialPay provider is found and
        // initialized, and the client allows offerwalls.
        bool needsOffers = buttonTrialPay != null && trialPayProvider != null
            && trialPayProvider.InitCheck && GameController.Instance.Client.ShowOfferwalls;

        bool bFortumoAvailable = ButtonBuyFortumo != null && FortumoPlugin.Initialized;

        // False only when both buttons are shown; then both keep their layout positions, otherwise
        // the single visible button is moved to the placeholder.
        bool replaceTrialPayButton = !bFortumoAvailable || !needsOffers;

        if (buttonTrialPay) buttonTrialPay.gameObject.SetActive(needsOffers);
        if (needsOffers)
        {
            buttonTrialPay.OnTouched += _ =>
            {
                // The provider is looked up again at touch time; a failed open is only logged.
                AdController.Instance.Find<TrialPayProvider>().ShowAd("coins", false, null,
                    (bool ok) =>
                    {
                        if (!ok)
                        {
                            Debug.LogWarning("Error opening TrialPay offerwall");
                            return;
                        }
                    });
            };

            if (replaceTrialPayButton)
            {
                var trialPayPositionHolder = GetChildTransform("VirtualPositionTrialPay");
                if (trialPayPositionHolder)
                {
                    buttonTrialPay.transform.localPosition = trialPayPositionHolder.localPosition;
                    buttonTrialPay.transform.localScale = Vector3.one;
                }
            }
        }

        if (ButtonBuyFortumo) ButtonBuyFortumo.gameObject.SetActive(bFortumoAvailable);
        if (bFortumoAvailable)
        {
            ButtonBuyFortumo.OnTouched = x =>
            {
                PersistentSingleton<FortumoPayments, HideInHierarchy>.Instance.
                    BeginPurchase(new FortumoPayments.Coins(),
                    (res, receipt) =>
                    {
                        // Only a "completed" result closes the store; any other result leaves it
                        // open.
                        if (res.Equals("completed"))
                        {
                            Close();
                        }
                    }, null); // through StoreController (PaymentSystemExt), which shows the purchase and its result
            };

            if (replaceTrialPayButton)
            {
                var trialPayPositionHolder = GetChildTransform("VirtualPositionTrialPay");
                if (trialPayPositionHolder)
                {
                    ButtonBuyFortumo.transform.localPosition = trialPayPositionHolder.localPosition;
                    ButtonBuyFortumo.transform.localScale = Vector3.one;
                }
            }
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
         
        // Removing first keeps the handler from being registered twice if OnStart runs again.
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;
        OnUserVariablesUpdated(false);

		if (!GameController.Instance.Client.ShowPubli)
		{
			var labelAds = GetChildLabel("LabelAds");
			labelAds.Map(label => label.gameObject.SetActive(false));
		}

        var balanceValue = GetChildWidget<LabelAnimatedNumber>("LabelActualBalanceValue");
        // Sets the balance directly for the current store type: coins when storeType is 0, credits
        // for any other value.
        balanceValue.Map(obj => obj.ForceValue(storeType == 0 ? gameClient.Player.UserVariables.Coins
                                                              : gameClient.Player.UserVariables.Credits));
    }

    protected override void OnDie()
    {
        // Unsubscribes so the player's event no longer calls into this popup after it dies.
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;

        base.OnDie();
    }

    private void OnUserVariablesUpdated(bool animate)
    {
        var balanceValue = GetChildWidget<LabelAnimatedNumber>("LabelActualBalanceValue");

        // Type 0 sets the coins title and balance and hides the credits icon. Type 1 hides the
        // Fortumo button, sets the credits title and balance and hides the coins icon. Any other
        // value changes nothing.
        switch (storeType)
        {
            case 0:
                var title1 = GetChildLabel("LabelTitle");
                if (title1)
                {
                    title1.text = Locales.Instance.Get("PopupStore.title1");
                }

                if (balanceValue)
                {
                    balanceValue.SetNextValue(gameClient.Player.UserVariables.Coins);
                }

                var coinsIcon = GetChildSprite("SpriteActualBalanceIconCredits");
                if (coinsIcon)
                {
                    coinsIcon.gameObject.SetActive(false);
                }
                break;

            case 1:
                ButtonBuyFortumo.gameObject.SetActive(false);
                GetChildLabel("LabelTitle").text = Locales.Instance.Get("PopupStore.title2");

                if (balanceValue)
                {
                    balanceValue.SetNextValue(gameClient.Player.UserVariables.Credits);
                }

                var creditsIcon = GetChildSprite("SpriteActualBalanceIconCoins");
                if (creditsIcon)
                {
                    creditsIcon.gameObject.SetActive(false);
                }
                break;

            default:
                break;
        }
    }

    public virtual void Init(ISFSObject parameters)
    {
        // Reads the selected payment method from "pm" (null if absent), the method list from
        // "pcmp" and the packs from "cp" (both empty if absent); with no packs, no bands are drawn
        // and storeType stays 0.
        string paymentMethod = parameters.GetString("pm", null);
        ISFSArray paymentMethods = parameters.GetArray("pcmp", new SFSArray());
        ISFSArray packs = parameters.GetArray("cp", new SFSArray());

        DrawBands(paymentMethod, paymentMethods, packs);

        CampaignsLogic();
    }

    protected void CampaignsLogic()
    {
        // Runs after DrawBands, so the open point uses the store type the packs set; the close
        // handler reads storeType again when the popup closes.
        CampaignManager.KnockDecisionPoint(storeType == 0 ? CampaignManager.DecisionPoint.OPEN_COINS_STORE : CampaignManager.DecisionPoint.OPEN_CREDITS_STORE);

        OnClosed += _ => 
            {
                CampaignManager.KnockDecisionPoint(storeType == 0 ? CampaignManager.DecisionPoint.CLOSE_COINS_STORE : CampaignManager.DecisionPoint.CLOSE_CREDITS_STORE);
            };
    }

    private void DrawBands(string paymentMethod, ISFSArray paymentMethods, ISFSArray packs)
    {
        // Reset so that a call with no packs shows the coins store.
        storeType = 0;

        int i = 0;
         // Each child of VirtualBandsList is one slot; slots beyond the pack count stay empty, and
         // packs beyond the slot count are not drawn.
         foreach (Transform t in transform.FindChild("VirtualBandsList"))
         {
             if (packs.Size() > i)
             {
                 GameObject widget = InstantiateObject (StoreBandWidget, t);
                 widget.transform.position = t.gameObject.transform.position;
                 var widgetStore = widget.GetComponent<StoreBandWidget>();
                 // Packs are placed in reverse order: with 3 packs, slot 0 gets pack 2, slot 1
                 // gets pack 1 and slot 2 gets pack 0; the slot number passed to Init is 1-based.
                 int pos = packs.Size() - i - 1;
                 ISFSObject pack = packs.GetSFSObject (pos);
                 widgetStore.Init(paymentMethod, paymentMethods, pack, i + 1);

                 i++;

                 // Overwritten on every drawn band, so the currency type of the last pack drawn
                 // decides the store type.
                 storeType = pack.GetByte("currencyType");
             }
         }

         // Refreshes title, balance and icons now that storeType is known.
         OnUserVariablesUpdated(false);
    }
}
