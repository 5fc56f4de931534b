/*
 * Popup that offers a special currency pack. On awake it hides itself at zero scale and asks the
 * server for the pack with the current scene's SpecialPackUId, tagged with the zone "popupNoAds".
 * The reply arrives through the "currency.pack" server-extension subscription. Its handler fills
 * the benefit and price labels, wires the buy button to start a platform purchase, and scales the
 * popup up. A reply for another zone, or one without a pack, closes the popup instead. IntroTween
 * is empty, so the popup only appears through OpenPop.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

    public class PopupNoAds : Popup
    {
        private Button buttonBuy;

        private tk2dTextMesh labelPrice;

        private tk2dTextMesh labelBenefits;
        public PopupNoAds()
        {
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            this.buttonBuy = base.GetChildButton("ButtonBuy");
            this.labelPrice = base.GetChildLabel("LabelBuy");
            this.labelBenefits = base.GetChildLabel("LabelBenefits");
            base.GetChildButton("ButtonClose").OnTouched = delegate(Button _)
            {
                this.Close();
            };
            // Zero scale keeps the popup invisible until the server answers, and OpenPop then
            // grows it to full size.
            base.transform.localScale = Vector3.zero;

		gameClient.RequestCurrencyPackByUId(GameController.Instance.CurrentScene.SpecialPackUId, "popupNoAds");
        }

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();
            // The subscription made here is how the request from OnAwake gets its answer.
            base.SubscribeToServerExtension("currency.pack", new Action<ISFSObject>(this.OnReceivedCurrencyPack));
        }

        void OnReceivedCurrencyPack(ISFSObject obj)
        {
            string zone = obj.GetString("zone", string.Empty);
            // The same command can carry packs for other zones. Any zone other than this popup's
            // own tag closes the popup.
            if (zone.Equals("popupNoAds"))
            {
                ISFSObject packObject = obj.GetObject("cp", null);
                if (packObject != null)
                {
                    string productId = packObject.GetString("paymentUid", string.Empty);
                    PlatformPayments.GenericProduct product = new PlatformPayments.GenericProduct(productId);
                    ISFSArray benefits = packObject.GetArray("be", new SFSArray());
                    // Only the first benefit's "tr" translation is shown, because the loop breaks
                    // after one. An empty array leaves the label unchanged.
                    foreach (SFSObject benefit in benefits)
                    {
                        Benefit currencyBenefit = Benefit.CreateOrNull(benefit);
                        string translation = currencyBenefit.GetRawObject().GetString("tr", string.Empty);
                        labelBenefits.text = translation;
                        break;
                    }
                    string formatPrice = packObject.GetString("formatPrice", string.Empty);
                    labelPrice.text = formatPrice;
                    // The handler captures product, so each touch starts a purchase for the
                    // paymentUid received in this reply.
                    this.GetChildButton("ButtonBuy").OnTouched = (_) =>
                    {
                        PersistentSingleton<PlatformPayments, HideInHierarchy>.Instance.BeginPurchase(product, OnPurchaseCompleted);
                    };
                    this.OpenPop();
                }
                else
                {
                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// The purchase result is only logged here, and the popup is left as it is.
        /// </summary>
        private void OnPurchaseCompleted(string result, PaymentReceipt receipt)
        {
            PSLog.L(CommonLogCategories.UI, true)(PSLog.Format(CommonLogCategories.UI, ":PURCHASE: Popup No more Ads => {0}", new object[]
                {
                    result
                }));
        }

        public override void IntroTween()
        {
            
        }

        public virtual void OpenPop()
        {
            // Scales to 1 over 0.8 s with an elastic overshoot. This is the popup's only entrance
            // animation.
            NodeActionScaleTo a = new NodeActionScaleTo(0.8f, 1f, false);
            a.Interpolator = new Interpolator.ElasticOut(0.6f);
            base.RunAction(a);
        }
    }
