/*
 * Defines three payment backends as persistent singletons, each implementing IPaymentSystem with
 * its own product type, plus PaymentReceipt, which wraps a pending store product.
 * BoaCompraPayments fetches request parameters from the game server over HTTP, builds a post body
 * from them, and opens a webview popup that posts it and reports the result. FortumoPayments maps
 * the plugin's result string to "completed" or "failed". PlatformPayments passes a SKU to
 * UnityIAP, which Init must supply first. Each product type overrides Equals and GetHashCode so
 * that products compare by their identifiers.
 */
using System;
using System.Collections;
using System.Text;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.Purchasing;


namespace TaldaRio
{
	public class PaymentReceipt
	{
		/// <summary>
		/// Reads the store receipt as JSON. A missing receipt, a failed parse or an absent key
		/// leaves Receipt or TransactionID null, and a null lastError becomes an empty string.
		/// </summary>
		public PaymentReceipt(Product pendingProduct, long userId, int verifyAttempts, string lastError)
		{
			PendingProduct = pendingProduct;
			if (PendingProduct.hasReceipt)
			{
				Hashtable hashtable = pendingProduct.receipt.FromJSONString();
				if (hashtable != null)
				{
					if (hashtable.Contains("Payload"))
					{
						// Stores the payload as base64 of its UTF-8 bytes; a payload of "ab"
						// becomes "YWI=".
						Receipt = Convert.ToBase64String(Encoding.UTF8.GetBytes(hashtable["Payload"] as string));
					}

					if (hashtable.Contains("TransactionID"))
					{
						TransactionID = hashtable["TransactionID"] as string;
					}
				}
			}

			UserId = userId;
			VerifyAttempts = verifyAttempts;
			LastError = (!string.IsNullOrEmpty(lastError)) ? lastError : string.Empty;
		}

		public Product PendingProduct { get; private set; }
		public string Id{get { return PendingProduct.definition.id; }}
		public string Receipt { get; private set; }
		public string TransactionID { get; private set; }
		public long UserId { get; private set; }
		public string LastError { get; private set; }
		public int VerifyAttempts { get; private set; }
		/// <summary>
		/// UserId 0 counts as valid for any player; otherwise it must match the current player's
		/// id.
		/// </summary>
		public bool IsValidUser { get { return (UserId == 0) || (UserId == (long)GameController.GetInstance ().Client.GetPlayerTalsavikId ()); } }


		/// <summary>
		/// Always counts the attempt, but keeps the previous LastError when the new error is null
		/// or empty.
		/// </summary>
		public void IncrementAttempts(string error)
		{
			VerifyAttempts++;
			if (!string.IsNullOrEmpty(error))
			{
				LastError = error;
			}
		}

		/// <summary>
		/// Writes five separate log entries, with the raw store receipt and the encoded Receipt
		/// each in an entry of their own.
		/// </summary>
		public void DumpValues()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("{");
			sb.Append("PaymentReceipt:\n\t");
			sb.Append("PendingProduct:\n\t\t");
			sb.Append("metadata:\n\t\t\t");
			sb.AppendFormat("localizedPriceString: {0}\n\t\t\t", PendingProduct.metadata.localizedPriceString);
			sb.AppendFormat("localizedDescription: {0}\n\t\t\t", PendingProduct.metadata.localizedDescription);
			sb.AppendFormat("localizedPrice: {0}\n\t\t\t", PendingProduct.metadata.localizedPrice);
			sb.AppendFormat("localizedTitle: {0}\n\t\t\t", PendingProduct.metadata.localizedTitle);
			Debug.Log(sb.ToString());
			sb = new StringBuilder();
			sb.AppendFormat("receipt: {0}\n\t\t", PendingProduct.receipt);
			Debug.Log(sb.ToString());
			sb = new StringBuilder();
			sb.AppendFormat("availableToPurchase: {0}\n\t\t", PendingProduct.availableToPurchase);
			sb.Append("definition:" + "\n\t\t\t");
			sb.AppendFormat("id: {0}\n\t\t\t", PendingProduct.definition.id);
			sb.AppendFormat("storeSpecificId: {0}\n\t\t\t", PendingProduct.definition.storeSpecificId);
			sb.AppendFormat("type: {0}\n\t\t\t", PendingProduct.definition.type);
			sb.AppendFormat("hasReceipt: {0}\n\t\t\t", PendingProduct.hasReceipt);
			sb.AppendFormat("transactionID: {0}\n\t\t\t", PendingProduct.transactionID);
			sb.AppendFormat("Id: {0}\n\t", Id);
			Debug.Log(sb.ToString());
			sb = new StringBuilder();
			sb.AppendFormat("Receipt: {0}\n\t", Receipt);
			Debug.Log(sb.ToString());
			sb = new StringBuilder();
			sb.AppendFormat("TransactionID: {0}\n\t", TransactionID);
			sb.AppendFormat("UserId: {0}\n\t", UserId);
			sb.AppendFormat("LastError: {0}\n\t", LastError);
			sb.AppendFormat("VerifyAttempts: {0}\n\t", VerifyAttempts);
			sb.AppendFormat("isValidUser: {0}\n\t", IsValidUser);
			sb.AppendLine("}");
			Debug.Log(sb.ToString());
		}
	}

	public class BoaCompraPayments : PersistentSingleton<BoaCompraPayments, HideInHierarchy>, IPaymentSystem<BoaCompraPayments, BoaCompraPayments.CurrencyPack>
	{
		public class CurrencyPack : SFSObjectWrapper<CurrencyPack>, IProduct<BoaCompraPayments, CurrencyPack>
		{
			public bool Ok {get; private set;}
			public string Currency;
			public string FormatPrice;
			public short IdCurrencyPack;
			public long IdCurrencyPackFilter;

			public CurrencyPack(object obj) : base(obj)
			{

			}

			/// <summary>
			/// Ok starts true and is ANDed with each field check, so one missing string or a -1 id
			/// leaves it false; RequestPaymentRequestParams then rejects the pack.
			/// </summary>
			public override void UpdateObject()
			{
				base.UpdateObject();
				Ok = true;
				Currency = rawObj.GetString("currency", null);
				Ok &= !string.IsNullOrEmpty(Currency);
				FormatPrice = rawObj.GetString("formatPrice", null);
				Ok &= !string.IsNullOrEmpty(FormatPrice);
				IdCurrencyPack = rawObj.GetShort("idCurrencyPack", -1);
				Ok &= IdCurrencyPack != -1;
				IdCurrencyPackFilter = rawObj.GetLong("idCurrencyPackFilter", -1);
				Ok &= IdCurrencyPackFilter != -1;
			}

			public override int GetHashCode ()
			{
				// Pack 3 with filter 5 gives (3 << 16) | 5 = 196613. Packs that are Equal have
				// equal ids, so their hashes match.
				return (IdCurrencyPack << 16) | (int) IdCurrencyPackFilter;
			}

			public override bool Equals (object other)
			{
				CurrencyPack pack = other as CurrencyPack;
				return (pack != null) && (IdCurrencyPack == pack.IdCurrencyPack) && (IdCurrencyPackFilter == pack.IdCurrencyPackFilter);
			}
		}

		/// <summary>
		/// HashableField maps each JSON key from the server response to a field. Url is the address
		/// the popup posts to and does not go into the body.
		/// </summary>
		private class BoaCompraRequestParams : Hashable
		{
			[HashableField("store_id", null)]
			public string StoreId;
			[HashableField("return", null)]
			public string Return;
			[HashableField("notify_url", null)]
			public string NotifyUrl;
			[HashableField("currency_code", null)]
			public string CurrencyCode;
			[HashableField("order_id", null)]
			public string OrderId;
			[HashableField("order_description", null)]
			public string OrderDescription;
			[HashableField("amount", null)]
			public string Amount;
			[HashableField("client_email", null)]
			public string ClientEmail;
			[HashableField("hash_key", null)]
			public string HashKey;
			[HashableField("test_mode", null)]
			public string TestMode;
			[HashableField("payment_id", null)]
			public string PaymentId;
			[HashableField("language", null)]
			public string Language;

			[HashableField("url", null)]
			public string Url;
		}

		public BoaCompraPayments()
		{
		}

		const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Store;

		public static string GetProductPriceLabel(CurrencyPack pack)
		{
			return pack.FormatPrice;
		}


		/// <summary>
		/// On success the callback receives the webview's result string unchanged; on any error
		/// before the popup opens it receives "failed". The second argument is null in both cases.
		/// </summary>
		public void BeginPurchase(CurrencyPack pack, OnPurchaseFinishedDelegate callback)
		{
			RequestPaymentRequestParams(pack, (BoaCompraRequestParams reqParams) =>
			{
				LOG_CATEGORY.L(true).Invoke(LOG_CATEGORY.Format("[BoaCompra] Got request params"));
				string postData = GetPostData(reqParams);
				RequestPaymentIframe(reqParams.Url, postData, (string result) =>
				                     {
					LOG_CATEGORY.L(true).Invoke(LOG_CATEGORY.Format("[BoaCompra] Result: {0}", result));
					callback(result, null);
				});
			}, (string error) =>
			{
				LOG_CATEGORY.L(true).Invoke(LOG_CATEGORY.Format("[BoaCompra] Error: {0}", error));
				callback("failed", null);
			});
		}


		/// <summary>
		/// Sends every parsed field except PaymentId and Url, adds "mobile" = "1", and turns the
		/// result into the body string with ToPostBody.
		/// </summary>
		string GetPostData(BoaCompraRequestParams reqParams)
		{
			var dict = new System.Collections.Generic.Dictionary<string, string>()
			{
				{"store_id", 		reqParams.StoreId},
				{"return", 			reqParams.Return},
				{"notify_url", 		reqParams.NotifyUrl},
				{"currency_code", 	reqParams.CurrencyCode},
				{"order_id", 		reqParams.OrderId},
				{"order_description", reqParams.OrderDescription},
				{"amount", 			reqParams.Amount},
				{"client_email", 	reqParams.ClientEmail},
				{"hash_key", 		reqParams.HashKey},
				{"test_mode", 		reqParams.TestMode},
				{"language", 		reqParams.Language},
				{"mobile", 			"1"}
			};
			return dict.ToPostBody();
		}

		//========================  Request Params ============================
		// Common
		void RequestPaymentRequestParams(CurrencyPack pack, Action<BoaCompraRequestParams> onSuccess, Action<string> onError)
		{
			// Both checks report through onError and return before any HTTP request is made.
			if (!pack.Ok)
			{
				onError("invalid currency pack");
				return;
			}

			string talsavikToken = GameController.Instance.Client.TalsavikToken;
			if (string.IsNullOrEmpty(talsavikToken))
			{
				onError("no talsavik token available");
				return;
			}
			// Gives, for example, {host}/api/payment/boacompra/{game}/{platform}/3/5 for pack 3
			// and filter 5, with the currency, method and token appended as query parameters.
			string url = string.Format("{0}/api/payment/boacompra/{1}/{2}/{3}/{4}", GameController.Instance.GameHost, ProjectSettings.GetGameName(), ProjectSettings.GetPlatformLabel(),
			                           pack.IdCurrencyPack, pack.IdCurrencyPackFilter);
			var queryParams = new System.Collections.Generic.Dictionary<string, string>{
				{ "currencyType", 	pack.Currency },
				{ "paymentMethod", 	"BOACOMPRA" },
				{ "talsavikToken", talsavikToken }
			};

			url = url.BuildURL(queryParams, false);

			HTTPClient.Instance.Get(url, (HTTPClient.ResponseData response) =>
             {
				if (response.HasError)
				{
					string error = response.DisplayError;
					LOG_CATEGORY.E(true).Invoke(LOG_CATEGORY.Format("[BoaCompra] Error: {0}", error));
					onError(error);
				}
				else
				{
					string data = response.Data;
					LOG_CATEGORY.L(true).Invoke(LOG_CATEGORY.Format("[BoaCompra] Response: {0}", data));
					System.Collections.Hashtable hashParams = MiscExt.FromJSONString(data);
					// CreateOrNull returns null when the response cannot be mapped, and that case
					// takes the parse error below.
					BoaCompraRequestParams request = Hashable.CreateOrNull<BoaCompraRequestParams>(hashParams, false);
					string error = "could not parse boacompra request params";
					if (request != null)
					{
						onSuccess(request);
					}
					else
					{
						onError(error);
					}
				}
				
                }, 30);
		}

		void RequestPaymentIframe(string url, string postData, PaymentProcessedHandler onCompleted)
		{
			CommonLogCategories.HTTPVerbose.L(true).Invoke(CommonLogCategories.HTTPVerbose.Format("postData: {0}", postData));
			var scene = GameController.Instance.CurrentScene;
			// The popup receives onCompleted, so the purchase result arrives whenever the webview
			// calls it, not when this method returns.
			scene.OpenPopup<PopupBoacompraWebview>((p) =>{
	            p.Init(url, postData, onCompleted);
	        },null,null);
		}


	}

	public class FortumoPayments : PersistentSingleton<FortumoPayments, HideInHierarchy>, IPaymentSystem<FortumoPayments, FortumoPayments.Coins>
	{
		public class Coins : IProduct<FortumoPayments, Coins>
		{
			public string ItemId{get {return "monedas";}}

			public override int GetHashCode ()
			{
				return 0;
			}

			/// <summary>
			/// Every Coins equals every other, which matches the constant hash of 0.
			/// </summary>
			public override bool Equals (object other)
			{
				return other is Coins;
			}
		}
		public FortumoPayments()
		{
		}

		public void Init()
		{
			// Installs a handler that throws, so a plugin result raised before BeginPurchase
			// replaces this handler fails loudly.
			Fortumo.FortumoPlugin.InitFortumo((result) =>
			{
				throw new System.Exception("Fortumo purchase invoked outside of FortumoPaymentSystem.BeginPurchase with result " + result);
			});
		}

		public void BeginPurchase(Coins coins, OnPurchaseFinishedDelegate callback)
		{
			// The result handler is replaced only when the global flag is set; MakePurchase runs
			// either way.
			if (GameController.GetGlobalFlag("payment.fortumo.enable"))
			{
				Fortumo.FortumoPlugin.InitFortumo((result) =>
				{
					OnFortumoOperation(result, callback);
				});	
			}
			
			Fortumo.FortumoPlugin.MakePurchase(coins.ItemId);
		}

		static void OnFortumoOperation(string result, OnPurchaseFinishedDelegate callback)
		{
			// Only "billed" counts as success; every other result string is reported as "failed".
			if (result == "billed")
			{
				callback("completed", null);
			}
			else
			{
				callback("failed", null);
			}
		}

	}


	public class PlatformPayments : PersistentSingleton<PlatformPayments, HideInHierarchy>, IPaymentSystem<PlatformPayments, PlatformPayments.GenericProduct>
	{
		public class GenericProduct : IProduct<PlatformPayments, GenericProduct>
		{
			public GenericProduct(string sku)
			{
				this.sku = sku;
			}
			public string sku { get; private set; }

			/// <summary>
			/// Two products with null SKUs are Equal and both hash to 0.
			/// </summary>
			public override int GetHashCode()
			{
				return (sku != null) ? sku.GetHashCode () : 0;
			}

			public override bool Equals(object other)
			{
				GenericProduct product = other as GenericProduct;
				return (product != null) && (sku == product.sku);
			}
		}

		private UnityIAP unityIap;

		public PlatformPayments()
		{
		}

		public void Init(UnityIAP unityIap)
		{
			this.unityIap = unityIap;
		}

		public void BeginPurchase(GenericProduct product, OnPurchaseFinishedDelegate callback)
		{
			// Uses the unityIap passed to Init, so Init must run before any purchase.
			unityIap.BuyProduct(product.sku);
		}

		public string GetProductPriceLabel(GenericProduct product)
		{
			return StoreController.Instance.GetProductPriceLabel(product.sku);
		}
		
	}
}
