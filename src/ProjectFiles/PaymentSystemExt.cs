
/*
 * Adds a BeginPurchase extension so a payment system can start a purchase of one of its own
 * products directly; every argument, including the null defaults, is passed unchanged to the
 * shared StoreController instance.
 */
namespace TaldaRio
{
    public static class PaymentSystemExt
    {
        #region Extension Methods
        /// <summary>
        /// The paired constraints make the compiler accept only a product type declared against the
        /// same payment system type.
        /// </summary>
        public static void BeginPurchase<TPaymentSystem, TProduct>(this TPaymentSystem paySystem,
                                                                    TProduct product,
                                                                    StoreController.StorePurchaseCallback callback = null,
                                                                    string customCompleteKey = null,
                                                                    string customFailedKey = null,
                                                                    bool showNotification = true)
                        where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
                        where TProduct : IProduct<TPaymentSystem, TProduct>
        {   
            // Needs StoreController.Instance to be set before the call.
            StoreController.Instance.BeginPurchase(paySystem, product, callback, customCompleteKey, customFailedKey, showNotification);
        }
        #endregion
    }
}
