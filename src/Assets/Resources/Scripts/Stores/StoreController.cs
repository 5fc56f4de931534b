/*
 * Drives in-app purchases: after login it fetches the SKU list, builds a UnityIAP instance and
 * starts the other payment systems, then marks the store initialized once UnityIAP reports its
 * products. BeginPurchase registers a per-product callback and popup text keys, runs pre-checks
 * for platform products and hands off to the payment system. A successful UnityIAP purchase
 * becomes a pending receipt sent to the game server, and only a reply with consume set removes it
 * and confirms it with the store. The purchase paths here end in OnPurchaseFinished, which shows
 * the outcome and fires the product callback, then the global event.
 */
namespace TaldaRio {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using XUPorterJSON;
	using UnityEngine;
	using UnityEngine.Purchasing;
	using TaldaRio.Events;
	using TaldaRio.Extensions;

	/// <summary>
	/// This component supposedly acts as main store interface. It's not supposed
	/// to manage current sale statuses, that's all up to its child sale Managers.
	/// </summary>
	public class StoreController : PersistentSingleton<StoreController, ReuseGameObject> {
		/* CONST DATA */
		private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Store;

		/** OnStorePurchase - callback / delegate for storing all the hanlders that are
		 * connected/registered to OnStorePurchase delegate. http://msdn.microsoft.com/en-us/library/vstudio/ms173172%28v=vs.90%29.aspx
		 */
		public delegate void StorePurchaseCallback(string Result, PaymentReceipt receipt);

		/// <summary>
		/// Created by InitBilling and passed to PlatformPayments.Init; null until login has
		/// delivered the SKU list.
		/// </summary>
		public UnityIAP unityIap = null;
		/// <summary>
		/// Callback that is called whenever an OnStorePurchase event happends.
		/// Note: This is a global store event, not related to the query in question.
		/// and a result string for the outcome
		/// </summary>
		public event StorePurchaseCallback OnStorePurchase;

		/// <summary>
		/// Set false when VerifyPendingReceipts starts a run and true once CheckPendingReceipts has
		/// worked through the whole list.
		/// </summary>
		public bool ShowStartupVerify { get; private set; }

		/// <summary>
		/// Set by OnStoreInitialized and never reset here; until it is true, BeginPurchase returns
		/// at once and GetProductPriceLabel gives "??".
		/// </summary>
		public static bool IsInitialized { get; private set; }
		/// <summary>
		/// Tracks the "PurchasingPopup" loading popup opened by OpenPurchasingPopup; it is static
		/// like the helpers that set it.
		/// </summary>
		public static bool IsPurchasingPopupOpen { get; private set; }

		/// <summary>
		/// DEBUG ONLY, Force validation to fail, make sure you dont enable this for retail
		/// </summary>
		public bool FailValidation {
			get {
				// The stored flag only counts for an admin player, while the setter writes the
				// pref for anyone.
				return GameClient.Instance.IsPlayerAdmin() &&
					PlayerPrefs.GetInt(FailValidationKey, 0) == 1;
			}
			set {
				PlayerPrefs.SetInt(FailValidationKey, value ? 1 : 0);
			}
		}

		/// <summary>
		/// DEBUG ONLY, breaks signature validation, make sure you dont enable this for retail
		/// </summary>
		public bool BreakSignatureValidation {
			get {
				return GameClient.Instance.IsPlayerAdmin() &&
					PlayerPrefs.GetInt(BreakSignatureValidationKey, 0) == 1;
			}
			set {
				PlayerPrefs.SetInt(BreakSignatureValidationKey, value ? 1 : 0);
			}
		}

		/* CONSTANTS */
		public const string ERROR_ITEM_NOT_FOUND = "PopupError.PurchaseItemNotFound";
		public const string ERROR_PENDING_RECEIPT_FOR_ITEM = "PopupError.PurchasePendingReceiptForItem";
		public const string ERROR_VERIFICATION_FAILED = "PopupError.PurchaseVerificationFailed";

		/* PRIVATE DATA */
		private List<PaymentReceipt> pendingReceiptsList = new List<PaymentReceipt>();
		/// <summary>
		/// Maps a transaction ID to a Unix millisecond timestamp and is saved to Prefs under
		/// RECEIPT_KEY on every change, so receipt expiry carries across restarts.
		/// </summary>
		private Hashtable receiptsTimestamps = new Hashtable();
		/// <summary>
		/// Receipts verified in the current startup run; -1 until VerifyPendingReceipts starts a
		/// run and resets it to 0.
		/// </summary>
		private int verifiedStartupReceipts = -1;

		/// <summary>
		/// One callback per product key, removed when invoked; registering again for an equal key
		/// replaces the old one. Lookups use a new GenericProduct built from the product ID, so
		/// matching relies on the key type's equality.
		/// </summary>
		private Dictionary<IProduct, StorePurchaseCallback> registeredCallbacks =
			new Dictionary<IProduct, StorePurchaseCallback>();

		private string pendingReceiptsPath = null;
		/// <summary>
		/// Global setting for the receipt lifetime in whole days; IsReceiptExpired uses 5 when it
		/// is absent.
		/// </summary>
		public const string RECEIPT_EXPIRE_TIME_DROP = "game.store.receiptexpiretime";
		private const string RECEIPT_KEY = "ps.store.receipttimestamps";
		private const string RECEIP_LIST_KEY = "receipts";
		public const string RESULT_COMPLETED = "completed";
		public const string RESULT_FAILED = "failed";
		public const string RESULT_CANCELED = "canceled";

		/// <summary>
		/// Popup text keys for the current purchase, set by BeginPurchase and overwritten by its
		/// pre-checks and by SetVerificationError. Being static, they stay in place for later
		/// results until replaced.
		/// </summary>
		private static string customCompleteKey = null;
		private static string customFailedKey = null;

		public const string FailValidationKey = "game.config.store.debug.fail";
		public const string BreakSignatureValidationKey = "game.config.store.debug.breaksignature";

		protected override void OnAwake() {
			base.OnAwake();
			RegisterToOnLoginCompleted();
		}

		protected override void OnShutdown() {
			base.OnShutdown();
			if (GameController.Instance != null) {
				GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
			}
		}

		private void RegisterToOnLoginCompleted() {
			// Only the live singleton subscribes; removing the handler first keeps a repeated call
			// from adding it twice.
			if (StoreController.Instance == this) {
				GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
				GameController.Instance.OnLoginCompleted += OnLoginCompleted;
			}
		}

		private void OnLoginCompleted() {
			// Login can complete more than once; once the store is up, the SKU request is not sent
			// again.
			if (IsInitialized) return;
			StoreSKUManager.RequestDevicePayments(OnDevicePaymentsReceived);
		}

		/// <summary>
		/// Runs on failure too, when the SKU array is empty, so billing still starts with no
		/// products.
		/// </summary>
		private void OnDevicePaymentsReceived(string[] skus, bool success) {
			InitBilling(skus);
			FortumoPayments.Instance.Init();
			PlatformPayments.Instance.Init(unityIap);
		}

		public void InitBilling(string[] skus) {
			// Loads saved timestamps before any receipt is added, so expiry checks see earlier
			// sessions.
			receiptsTimestamps = Prefs.Get(RECEIPT_KEY, new Hashtable());
			if (receiptsTimestamps == null) {
				PSLog.W(CommonLogCategories.Store).Invoke(PSLog.Format(CommonLogCategories.Store,
					"receiptsTimestamps is NULL after loading it from Prefs. Creating new Hashtable.\nValue read: {0}",
					Prefs.Get(RECEIPT_KEY, "NO_KEY")));
				receiptsTimestamps = new Hashtable();
			}
			// Each call builds a new UnityIAP and replaces any earlier instance.
			unityIap = new UnityIAP();
			unityIap.OnPurchaseComplete = OnPurchaseComplete;
			unityIap.OnStoreInitialized = OnStoreInitialized;
			unityIap.Init(skus); // initialize the store
		}

		private void OnStoreInitialized(Product[] products) {
			// make Store public to outside world
			IsInitialized = true;
			GlobalEventManager.QueueEvent(new StoreControllerInitializedEvent());
		}

		/// <summary>
		/// Closes any open purchasing popup first so only one is shown. A positive timeout
		/// schedules a forced close after 10 frames and then timeoutSeconds; with 5f it closes
		/// about 5 seconds plus 10 frames later even if no result has come in.
		/// </summary>
		static void OpenPurchasingPopup(float timeoutSeconds) {
			Scene scene = GameController.GetCurrentScene();
			if (scene != null) {
				ClosePurchasingPopup();

				scene.OpenPopup<PopupLoading>(p => {
					p.SetText(Locales.GetInstance().Get("PopupLoading.purchasing"),string.Empty);
				}, null, "PurchasingPopup");
				IsPurchasingPopupOpen = true;
				if (timeoutSeconds > 0f) {
					StoreController.Instance.WaitForFramesAndExec(
						10, () => {
							StoreController.Instance.WaitForSecondsAndExec(
								timeoutSeconds, ClosePurchasingPopup);
						});
				}
			}
		}

		static void ClosePurchasingPopup() {
			Scene scene = GameController.GetCurrentScene();
			if (scene != null) {
				scene.ClosePopup<PopupLoading>("PurchasingPopup");
				IsPurchasingPopupOpen = false;
			}
		}

		/// <summary>
		/// Offers a retry for a pending or unverified purchase: Accept reopens the loading popup
		/// and sends the same receipt to the server again, ending in FinishPurchase; Cancel opens a
		/// support mail for the receipt. Nothing is shown without a scene or a receipt.
		/// </summary>
		static void ShowVerifyPurchaseDialog(string messageKey, PaymentReceipt receipt) {
			Scene scene = GameController.GetCurrentScene();
			if (scene != null && receipt != null) {
				scene.ShowDialog("PopupError.PurchaseVerification", messageKey, (PopupGeneric.ResultCode r) => {
					switch (r) {
						case PopupGeneric.ResultCode.Accept:
							OpenPurchasingPopup(5f);
							StoreController.Instance.ValidateReceiptWithServer(receipt, StoreController.Instance.FinishPurchase);
							break;
						case PopupGeneric.ResultCode.Cancel:
							Utils.SendPurchaseValidationFailedSupportMail(receipt);
							break;
					}
				}, true, true, "PurchaseVerification", "PopupError.Button.VerifyPurchase", "PopupError.Button.ContactSupport", true);
			}
		}

		/// <summary>
		/// Order is: close the popup, show the result, run the one-shot product callback, then
		/// raise OnStorePurchase. Cancellations show no popup. A pending-receipt or
		/// verification-failed key leads to the retry dialog and is then cleared; otherwise the
		/// popup text is the custom key when set, else the generic completed or failed key.
		/// </summary>
		public static void OnPurchaseFinished(string reason, PaymentReceipt receipt) {
			ClosePurchasingPopup();

			if (reason.Equals(RESULT_COMPLETED)) {
				CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.AFTER_BUY_OK);
			}

			 if(!reason.Equals(RESULT_CANCELED)) {
				Scene scene = GameController.GetCurrentScene();
				if (scene != null) {
					if (!string.IsNullOrEmpty(customFailedKey) &&
						(customFailedKey.Equals(ERROR_PENDING_RECEIPT_FOR_ITEM) || customFailedKey.Equals(ERROR_VERIFICATION_FAILED))) {
						ShowVerifyPurchaseDialog(customFailedKey, receipt);
						customFailedKey = null;
					} else {
						scene.OpenPopup<PopupError>(p => {
							p.SetText(Locales.GetInstance().Get(
								reason.Equals(RESULT_COMPLETED) ?
								(!string.IsNullOrEmpty(customCompleteKey) ? customCompleteKey : "PopupError.PurchaseGenericCompleted") :
								(!string.IsNullOrEmpty(customFailedKey) ? customFailedKey : "PopupError.PurchaseGenericFailed")));
							p.SetFeedback(reason.Equals(RESULT_COMPLETED) ? PopupError.FeedbackType.Success : PopupError.FeedbackType.Error);
						}, null, "PurchaseConfirm");
					}
				}
			}

			// now try to invoke callback for events that we might have registered callbacks
			StoreController.Instance.InvokeAndRemoveCallback(reason, receipt);

			// Invoke global registered delegates
			if(StoreController.Instance.OnStorePurchase != null) {
				StoreController.Instance.OnStorePurchase(reason, receipt);
			}
		}

		/// <summary>
		/// A cancelled result never reaches the product callback, so its registration stays for
		/// that product's next result. Removing the entry before the call keeps any registration
		/// the callback makes for the same product. Exceptions are logged, so OnStorePurchase still
		/// fires afterwards.
		/// </summary>
		void InvokeAndRemoveCallback(string reason, PaymentReceipt receipt)
		{
			if (reason == RESULT_CANCELED) {
				PSLog.W(CommonLogCategories.Store).Invoke(PSLog.Format(CommonLogCategories.Store,
					"Cannot invoke callback of a cancelled purchase"));
				return;
			}

			if (receipt == null || receipt.PendingProduct == null) {
				return;
			}

			var key = new PlatformPayments.GenericProduct(receipt.PendingProduct.definition.id);
			StorePurchaseCallback callback;
			if (registeredCallbacks.TryGetValue(key, out callback)) {
				registeredCallbacks.Remove(key);
				try {
					callback(reason, receipt);
				} catch (Exception ex) {
					PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format(CommonLogCategories.Store,
						"Failed to invoke store callback: {0}", ex));
				}
			}
		}

		/// <summary>
		/// On success a 5 second loading popup opens and the product becomes a pending receipt
		/// validated by the server. On failure a receipt is built without any server call and
		/// reported as cancelled or failed, then the matching campaign decision point is knocked.
		/// </summary>
		void OnPurchaseComplete(bool success, Product product, PurchaseFailureReason reason)
		{
			PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format(CommonLogCategories.Store, "OnPurchaseComplete: Result: {0} Error; {1}", success, reason));

			if (success) {
				OpenPurchasingPopup(5f);
				FinishPurchaseWithServer(product, FinishPurchase);
			} else {
				if (reason == PurchaseFailureReason.UserCancelled) {
					OnPurchaseFinished(RESULT_CANCELED, new PaymentReceipt(product, GameClient.Instance.IdUser, 0, reason.ToString()));
					CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.AFTER_BUY_CANCEL);
				}
				else {
					OnPurchaseFinished(RESULT_FAILED, new PaymentReceipt(product, GameClient.Instance.IdUser, 0, reason.ToString()));
					CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.AFTER_BUY_ERROR);
				}
			}
		}

		/// <summary>
		/// Any non-empty result is a verification error and replaces the error popup before
		/// reporting failure; an empty result completes the purchase. The campaign list is
		/// requested in both cases.
		/// </summary>
		private void FinishPurchase(string result, PaymentReceipt receipt) {
			GameClient.Instance.RequestCampaignList();

			if (!string.IsNullOrEmpty(result)) {
				Scene scene = GameController.GetCurrentScene();
				scene.ClosePopup<PopupError>(null);
				scene.OpenPopup<PopupError>(p => {
					p.SetText(Locales.GetInstance().Get("PopupError.PurchaseGenericFailed"));
					p.SetFeedback(PopupError.FeedbackType.Error);
				}, null, "ValidationFailed");
				CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.AFTER_BUY_ERROR);
				Debug.LogError(string.Format("Failed to verify purchase: {0}", result));
			}

			OnPurchaseFinished(!string.IsNullOrEmpty(result) ? RESULT_FAILED : RESULT_COMPLETED, receipt);
		}

		private void FinishPurchaseWithServer(Product product, System.Action<string, PaymentReceipt> onVerifed) {
			// The receipt is queued and timestamped before validation, so it stays pending if the
			// server call fails.
			ValidateReceiptWithServer(AddPendingReceipts(product), onVerifed);
		}

		/// <summary>
		/// Returns "??" when the store is not initialized, the product is unknown or it has no
		/// localized price; BeginPurchase treats "??" as item not found.
		/// </summary>
		public string GetProductPriceLabel(string itemId) {
			PSLog.D(CommonLogCategories.Store).Invoke(PSLog.Format(CommonLogCategories.Store,
				"GetProductPriceLabel for item '{0}'", itemId));
			if (IsInitialized) {
				Product product = unityIap.GetProduct(itemId);
				if (product != null && !string.IsNullOrEmpty(product.metadata.localizedPriceString)) {
					return product.metadata.localizedPriceString;
				}
			}
			PSLog.W(CommonLogCategories.Store).Invoke(PSLog.Format(CommonLogCategories.Store,
				"Failed to acquire info for store item '{0}'", itemId));
			return "??";
		}

		public static bool HasPendingReceipt(string itemId) {
			// While the fail-validation flag is active, pending receipts do not block a new
			// purchase of the same item.
			return !Instance.FailValidation && Instance.FindPendingReceiptById(itemId) != null;
		}

		/// <summary>
		/// Registers the callback and popup keys, fails early when the player ID is 0, optionally
		/// shows a 10 second loading popup, then for platform products stops on an unknown price or
		/// on an unexpired pending receipt for the same SKU. Platform systems are handed the
		/// generic BeginPurchase, whose body does nothing with the result; other systems get
		/// FinishPurchase, which forwards to OnPurchaseFinished.
		/// </summary>
		public void BeginPurchase<TPaymentSystem, TProduct>(TPaymentSystem paySystem, TProduct product, StorePurchaseCallback callback = null,
			string customCompleteKey = null, string customFailedKey = null, bool showNotification = true)
			where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
			where TProduct : IProduct<TPaymentSystem, TProduct> {

			if(!IsInitialized) {
				return;
			}

			this.RegisterCallback(product, callback);
			StoreController.customCompleteKey = customCompleteKey;
			StoreController.customFailedKey = customFailedKey;

			// Early failures pass a null receipt, so InvokeAndRemoveCallback skips the product
			// callback and it stays registered.
			if (GameClient.Instance.GetPlayerTalsavikId() == 0) {
				OnPurchaseFinished(RESULT_FAILED, null);
				return;
			}

			if (showNotification) {
				OpenPurchasingPopup(10.0f);
			}

			if (paySystem is PlatformPayments) {
				if (product is PlatformPayments.GenericProduct) {
					// C# cannot cast a type parameter straight to an unrelated class, so the value
					// goes through object first.
					PlatformPayments.GenericProduct p = (PlatformPayments.GenericProduct)(object)product;
					string sku = p.sku;
					string price = PlatformPayments.Instance.GetProductPriceLabel(p);

					if (price.Equals("??")) {
						StoreController.customFailedKey = ERROR_ITEM_NOT_FOUND;
						OnPurchaseFinished(RESULT_FAILED, null);
						return;
					}

					if (HasPendingReceipt(sku)) {
						StoreController.customFailedKey = ERROR_PENDING_RECEIPT_FOR_ITEM;
						OnPurchaseFinished(RESULT_FAILED, FindPendingReceiptById(sku));
						return;
					}
				}
				paySystem.BeginPurchase(product, BeginPurchase<TPaymentSystem, TProduct>);
			}
			else {
				paySystem.BeginPurchase(product, FinishPurchase<TPaymentSystem, TProduct>);
			}
		}

		void RegisterCallback(IProduct product, StorePurchaseCallback Callback) {
			// A null callback leaves any earlier registration for the product in place.
			if(Callback != null) {
				if(registeredCallbacks.ContainsKey(product)) {
					PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format(CommonLogCategories.Store,
						"Trying to register a callback for a product ID that already has a registered callback. Previous callback will be overwritten!"));
				}
				registeredCallbacks[product] = Callback;
			}
		}

		void CreateTransactionTimeStamp(string transactionId) {
			// Only the first sighting of a transaction is stamped, with DateTime.Today rather than
			// the purchase time, and the whole table is saved. An empty transaction ID gets no
			// entry and so never expires.
			if (!string.IsNullOrEmpty(transactionId) && !receiptsTimestamps.ContainsKey(transactionId)) {
				// No way to get transaction odd timestamps, set date to avoid expiration
				receiptsTimestamps[transactionId] = DateTime.Today.GetUnixTimestampMilliseconds();
				Prefs.Set(RECEIPT_KEY, receiptsTimestamps);
			}
		}

		void ClearTransactionTimeStamp(string transactionId) {
			if (!string.IsNullOrEmpty(transactionId) && receiptsTimestamps.ContainsKey(transactionId)) {
				receiptsTimestamps.Remove(transactionId);
				Prefs.Set(RECEIPT_KEY, receiptsTimestamps);
			}
		}

		/// <summary>
		/// Appends without checking for duplicates; a repeated transaction keeps the timestamp from
		/// its first call.
		/// </summary>
		public PaymentReceipt AddPendingReceipts(Product product) {
			PaymentReceipt receipt = new PaymentReceipt(product, GameClient.Instance.IdUser, 0, null);
			PSLog.L(CommonLogCategories.StoreReceipt).Invoke(PSLog.Format(CommonLogCategories.StoreReceipt, "Adding new receipt: [{0}] {1} ", receipt.Id, receipt.Receipt));
			pendingReceiptsList.Add(receipt);
			CreateTransactionTimeStamp(receipt.TransactionID);
			return receipt;
		}

		/// <summary>
		/// Expired once whole days since the stored timestamp reach the global limit. With the
		/// default 5, an age of 5 days 10 hours gives Days 5 and is expired, while 4 days 23 hours
		/// gives 4 and is not. A missing ID, a missing entry or a zero timestamp counts as not
		/// expired.
		/// </summary>
		bool IsReceiptExpired(PaymentReceipt receipt) {
			if (receipt != null && !string.IsNullOrEmpty(receipt.TransactionID)) {
				if (receiptsTimestamps.ContainsKey(receipt.TransactionID)) {
					long recepitTimestamp = receiptsTimestamps.Get(receipt.TransactionID, 0L);

					// If there is a timestamp for the receipt
					if (recepitTimestamp > 0) {
						return (DateTime.Now - TimeUtils.DateTimeFromUnixTimestampMilliseconds(recepitTimestamp)).Days >=
							GameController.GetGlobalInt(RECEIPT_EXPIRE_TIME_DROP, 5);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Matches on PendingProduct with ==, not on transaction ID, and removes only the newest
		/// match; the timestamp cleared belongs to the receipt passed in.
		/// </summary>
		bool RemovePendingReceipts(PaymentReceipt receipt) {
			for (int i = pendingReceiptsList.Count - 1; i >= 0; i--) {
				if (pendingReceiptsList [i].PendingProduct == receipt.PendingProduct) {
					ClearTransactionTimeStamp (receipt.TransactionID);
					pendingReceiptsList.RemoveAt (i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Case-insensitive product ID match, newest first, skipping expired receipts and those of
		/// another user.
		/// </summary>
		PaymentReceipt FindPendingReceiptById(string id) {
			for (int i = pendingReceiptsList.Count - 1; i >= 0; i--) {
				if (pendingReceiptsList[i].PendingProduct.definition.id.EqualsIgnoreCase(id)
					&& !IsReceiptExpired(pendingReceiptsList[i])
					&& pendingReceiptsList[i].IsValidUser)
				{
					return pendingReceiptsList [i];
				}
			}
			return null;
		}

		/// <summary>
		/// Runs backwards so RemoveAt does not shift entries not yet visited. Expired receipts are
		/// confirmed with the store and dropped without server validation.
		/// </summary>
		void ClearExpiredReceipts() {
			for (int i = pendingReceiptsList.Count - 1; i >= 0; i--) {
				if (IsReceiptExpired(pendingReceiptsList[i])) {
					unityIap.ConfirmPendingPurchase(pendingReceiptsList [i].PendingProduct);
					ClearTransactionTimeStamp (pendingReceiptsList [i].TransactionID);
					pendingReceiptsList.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Builds a new filtered list, so callers can remove entries without changing the pending
		/// list.
		/// </summary>
		public List<PaymentReceipt> GetPendingReceipts() {
			if (pendingReceiptsList == null) {
				return null;
			}

			List<PaymentReceipt> receipts = new List<PaymentReceipt>();
			for (int i = 0; i < pendingReceiptsList.Count; i++) {
				// Don't add receipts with wrong userId, only validate current user events
				if (pendingReceiptsList[i].IsValidUser && !IsReceiptExpired(pendingReceiptsList[i])) {
					receipts.Add(pendingReceiptsList[i]);
				}
			}

			return receipts;
		}

		/// <summary>
		/// Starts a run only when something is pending; notifications stay off until
		/// CheckPendingReceipts re-enables them. With nothing pending, ShowStartupVerify is left as
		/// it is.
		/// </summary>
		public void VerifyPendingReceipts() {
			List<PaymentReceipt> pendingList = GetPendingReceipts();
			if (pendingList != null && pendingList.Count > 0) {
				ShowStartupVerify = false;
				verifiedStartupReceipts = 0;
				GameClient.Instance.Player.DisableNotifications();
				CheckPendingReceipts(pendingList);
			}
		}

		/// <summary>
		/// Validates the last receipt, pops it in the callback and recurses, so receipts go through
		/// one at a time, newest first. A failed receipt stays in the pending list for a later run.
		/// The empty-list branch ends the run.
		/// </summary>
		void CheckPendingReceipts(List<PaymentReceipt> pendingList) {
			if (pendingList != null && pendingList.Count > 0) {
				PaymentReceipt receipt = pendingList [pendingList.Count - 1];
				ValidateReceiptWithServer(receipt, (string result, PaymentReceipt processedReceipt) => {
					if (pendingList.Count > 0) {
						pendingList.RemoveAt(pendingList.Count - 1); // remove from list don't try to validate many times
					}

					if (string.IsNullOrEmpty(result)) {
						verifiedStartupReceipts ++;
					} else {
						PSLog.W(CommonLogCategories.StoreReceipt).Invoke(PSLog.Format(CommonLogCategories.StoreReceipt,
							"Failed to verify pending purchase: {0}. Will retry next startup.", result));
					}

					CheckPendingReceipts(pendingList);
				});
			} else {
				ShowStartupVerify = true;
				GameClient.Instance.Player.UserVariables.ClearAccumValues();
				GameClient.Instance.Player.EnableNotifications(false, false);
			}
		}

		/// <summary>
		/// Setting the verification-failed key makes the next OnPurchaseFinished show the retry
		/// dialog. The error is then reported and expired receipts are purged.
		/// </summary>
		void SetVerificationError(string error, PaymentReceipt receipt, System.Action<string, PaymentReceipt> onVerifed) {
			PSLog.E(CommonLogCategories.StoreReceipt).Invoke(PSLog.Format(CommonLogCategories.StoreReceipt,
				"VALIDATION ERROR: {0}", error));
			customFailedKey = ERROR_VERIFICATION_FAILED;
			receipt.IncrementAttempts (error);
			if (onVerifed != null) {
				onVerifed (error, receipt);
			}
			ClearExpiredReceipts ();
		}

		/// <summary>
		/// onVerifed gets an empty string on success and an error text otherwise. In the editor the
		/// receipt is accepted with no server call. On device the receipt data, user and
		/// transaction ID are posted with a 60 second timeout; only a JSON reply with consume true
		/// removes and confirms the receipt, and anything else leaves it pending.
		/// </summary>
		void ValidateReceiptWithServer(PaymentReceipt receipt, System.Action<string, PaymentReceipt> onVerifed) {

			if (string.IsNullOrEmpty (receipt.PendingProduct.receipt)) {
				SetVerificationError (string.Format ("Empty or null receipt"), receipt, onVerifed);
				return;
			}

			if (FailValidation) {
				SetVerificationError ("DEBUG: Failing Validations on purpose", receipt, onVerifed);
				return;
			}

			switch (Application.platform) {
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.WindowsEditor:
					RemovePendingReceipts (receipt);
					if(onVerifed != null) {
						onVerifed(string.Empty, receipt);
					}
					return;
				default:
					break;
			}

			string url = string.Format ("{0}/api/{1}/{2}/",
				ProjectSettings.GetGameHost (),
				ProjectSettings.GetPaymentEndpoint (),
				ProjectSettings.GetGameName ());

			Debug.Log ("url: " + url);

			Dictionary<string, string> request_params = new Dictionary<string, string>();
			request_params.Add ("data", receipt.Receipt);
			request_params.Add ("idUser", receipt.UserId.ToString ());
			request_params.Add ("transactionId", receipt.TransactionID);

			HTTPClient.GetInstance().SendForm(url, request_params, delegate(HTTPClient.ResponseData response) {

				if (response.HasData) {
					Hashtable jsonData = MiniJsonExtensions.hashtableFromJson(response.Data);
					if (jsonData != null && jsonData.Get("consume", false)) {
						PSLog.D(CommonLogCategories.StoreReceipt).Invoke(PSLog.Format(CommonLogCategories.StoreReceipt,
							"Response Data: {0}", response.Data));

						// let's remove the receipt from the pending list
						RemovePendingReceipts (receipt);
						PSLog.L(CommonLogCategories.StoreReceipt).Invoke(PSLog.Format(CommonLogCategories.StoreReceipt,
							"Confirming product: {0}", receipt.PendingProduct.receipt));
						unityIap.ConfirmPendingPurchase(receipt.PendingProduct);

						if (onVerifed != null) {
							onVerifed(string.Empty, receipt);
						}
					} else {
						// Uses the reply's error field, or the raw body when the reply is not JSON
						// or has no such field.
						SetVerificationError((jsonData != null) ? jsonData.Get("error", response.Data) : response.Data, receipt, onVerifed);
					}
				} else {
					SetVerificationError(response.Error, receipt, onVerifed);
				}
			}, 60.0f);
		}

		// meant to be used by IPaymentSystem
		private static void BeginPurchase<TPaymentSystem, TProduct>(string result, PaymentReceipt receipt)
			where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
			where TProduct : IProduct<TPaymentSystem, TProduct> {
		}

		// meant to be used by IPaymentSystem
		private static void FinishPurchase<TPaymentSystem, TProduct>(string result, PaymentReceipt receipt)
			where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
			where TProduct : IProduct<TPaymentSystem, TProduct> {
			// Forwards the payment system's result string unchanged as the purchase outcome.
			OnPurchaseFinished(result, receipt);
		}
	}
}
