using System;
using TaldaRio;
using UnityEngine;
using UnityEngine.Purchasing;

namespace TaldaRio {
  public class UnityIAP : IStoreListener {
    IStoreController storeController;
    IExtensionProvider storeExtensionProvider;

    public Action<bool, Product, PurchaseFailureReason> OnPurchaseComplete;
    public Action<Product[]> OnStoreInitialized;

    public Product[] Products {
      get {
        return IsInitialized() ? storeController.products.all : null;
      }
    }

    #region Initialization
    public UnityIAP Init(string[] skus) {
      // If we are already set up then just return
      if (IsInitialized()) {
        PSLog.D(CommonLogCategories.StoreSKUs, true).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs, "Already initialized, returning current instance."));
        return this;
      }
      
      var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

      foreach (string sku in skus) {
        builder.AddProduct(sku, ProductType.Consumable);
        PSLog.L(CommonLogCategories.StoreSKUs, true).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs, "Adding product: {0}", sku));
      }

      UnityPurchasing.Initialize(this, builder);

      return this;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
      // Set references to the store controller and IAP server extension.
      storeController = controller;
      storeExtensionProvider = extensions;

      Product[] products = controller.products.all;

      // Dispatch store initialized with all products loaded successfully.
      if (OnStoreInitialized != null)
        OnStoreInitialized(products);

      // Let's log all products currently supported.
      if (PSLog.IsEnabled(CommonLogCategories.StoreSKUs)) {
        foreach (var p in products) {
          PSLog.L(CommonLogCategories.StoreSKUs, true).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs, "Registered product: {0}", p.definition.id));
        }
      }
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
      PSLog.E(CommonLogCategories.Store, true).Invoke(PSLog.Format(CommonLogCategories.Store, "Initialization failed reason:{0}", error));
    }

    public bool IsInitialized() {
      // Only say we are initialized if both the Products and Extensions protocols are valid.
      return storeController != null && storeExtensionProvider != null && storeController.products != null;
    }
    #endregion Initialization

    /// <summary>
    ///  Return IAPProoduct for a given SKU
    /// </summary>
    /// <param name="sku">SKU.</param>
    public Product GetProduct(string sku) {
      PSLog.L(CommonLogCategories.StoreSKUs, true).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs, "GetProduct: sku: " + sku));

      if (!IsInitialized()) {
        return null;
      }

      return storeController.products.WithID(sku);
    }

    #region Purchases

    /// <summary>
    /// Buys a given SKU
    /// </summary>
    /// <param name="sku">Sku.</param>
    public void BuyProduct(string sku) {
      
      // If Purchasing has not yet been set up ...
      if (!IsInitialized()) {
        PSLog.E(CommonLogCategories.StoreSKUs, true).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs, "Purchasing product FAIL. IAP not initialized: {0}", sku));
        return;
      }
      
      // ... look up the product and ensure it's supported ...
      Product product = GetProduct(sku);

      // If the look up found a product for this device's store and that product is ready to be sold ... 
      if (product != null && product.availableToPurchase) {
        PSLog.L(CommonLogCategories.StoreSKUs, true).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs, "Purchasing product asynchronously: {0}", product.definition.id));
        // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
        storeController.InitiatePurchase(product);
      } else {
        PSLog.E(CommonLogCategories.StoreSKUs, true).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs, "Purchasing product FAIL. Product was not found or it is not available for purchase. {0}", sku));
      }
    }

    /// <summary>
    /// Restores purchases for iOS
    /// </summary>
    public void RestorePurchases() {
      // If Purchasing has not yet been set up ...
      if (!IsInitialized()) {
        PSLog.E(CommonLogCategories.Store, true).Invoke(PSLog.Format(CommonLogCategories.Store, "RestorePurchases FAIL. IAP not initialized."));
        return;
      }

      if (Application.platform == RuntimePlatform.IPhonePlayer) {
        PSLog.E(CommonLogCategories.Store, true).Invoke(PSLog.Format(CommonLogCategories.Store, "Restore purchases started."));
        IAppleExtensions apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
        // Fetch the Apple store-specific subsystem.
        apple.RestoreTransactions((result) => {
          PSLog.E(CommonLogCategories.Store, true).Invoke(PSLog.Format(CommonLogCategories.Store, "Restoring purchase result: {0}", result));
          // The first phase of restoration. If no more responses are received on ProcessPurchase then
          // no purchases are available to be restored.
        });
      }
    }

    public void ConfirmPendingPurchase(Product product) {
      // We purchase consumables, so we might want to finalize
      storeController.ConfirmPendingPurchase(product);
    }

    #endregion

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent) {
      PSLog.L(CommonLogCategories.StoreSKUs, true).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs, "Processing purchase product: {0}", purchaseEvent.purchasedProduct.definition.id));
      // A consumable product has been purchased by this user.
				
      // The order matters: if we fail to process the purchase, we don't consume on android yet
      // The code below automatically determines the target platform and uses the correct validator.

      var validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(UnityEngine.Purchasing.Security.GooglePlayTangle.Data(),	UnityEngine.Purchasing.Security.AppleTangle.Data(), Application.bundleIdentifier);

      try {
        // On Google Play, result will have a single product enabled in it.
        // On Apple stores, receipts contain multiple products.
        if (purchaseEvent.purchasedProduct.receipt == null) {
          Debug.Log(":UnityIAP: Trying to validate a product with a null receipt. Aborting!");
          if (OnPurchaseComplete != null)
            OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
          return PurchaseProcessingResult.Complete;
        } else {
          Debug.Log(String.Format(":UnityIAP: About to validate receipt: {0}", purchaseEvent.purchasedProduct.receipt));
          var result = validator.Validate(purchaseEvent.purchasedProduct.receipt);
          // For informational purposes, we list the receipt(s)
          Debug.Log("Receipt is valid. Contents:");
          foreach (UnityEngine.Purchasing.Security.IPurchaseReceipt productReceipt in result) {
            Debug.Log(productReceipt.productID);
            Debug.Log(productReceipt.purchaseDate);
            Debug.Log(productReceipt.transactionID);
          }
        }
      } 
      catch (UnityEngine.Purchasing.Security.IAPSecurityException e) {
        Debug.LogErrorFormat("Invalid receipt, not unlocking content: {0}", e.ToString());
        if (OnPurchaseComplete != null)
          OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
        return PurchaseProcessingResult.Complete;
      }
      catch (FormatException e) {
        Debug.LogErrorFormat("Invalid receipt (not base64), not unlocking content: {0}", e.ToString());
        if (OnPurchaseComplete != null)
          OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
        return PurchaseProcessingResult.Complete;
      }
      catch (IndexOutOfRangeException e) {
        Debug.LogErrorFormat("Invalid receipt (out of range internal), not unlocking content: {0}", e.ToString());
        if (OnPurchaseComplete != null)
          OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
        return PurchaseProcessingResult.Complete;
      }
      catch (Exception e) {
        Debug.LogErrorFormat("Invalid receipt (Unknown), not unlocking content: {0}", e.ToString());
        if (OnPurchaseComplete != null) {
          OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
        }
        return PurchaseProcessingResult.Pending;
      }

      if (OnPurchaseComplete != null)
        OnPurchaseComplete(true, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);

      return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
      PSLog.E(CommonLogCategories.StoreSKUs, true).Invoke(PSLog.Format(CommonLogCategories.StoreSKUs, ":UnityIAP: Purchasing product FAIL. Product: {0}, FailureReason: {1}", product.definition.id, failureReason));
      if (OnPurchaseComplete != null)
        OnPurchaseComplete(false, product, failureReason);
    }
  }
}
