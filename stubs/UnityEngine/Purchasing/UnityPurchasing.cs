// Stand-in for UnityEngine.Purchasing (Unity IAP): a store that knows the products the game defines and takes no payment:
// every purchase is declined unless a test sets UnityPurchasing.TestPaysPurchases.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreExtension { }

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		static StandardPurchasingModule instance;

		public static StandardPurchasingModule Instance()
		{
			return instance ?? (instance = new StandardPurchasingModule());
		}
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class ProductCollection
	{
		readonly Product[] products;

		internal ProductCollection(Product[] products)
		{
			this.products = products;
		}

		public Product[] all { get { return products; } }

		public Product WithID(string id)
		{
			return products.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!definitions.Any(d => d.id == id))
			{
				definitions.Add(new ProductDefinition(id, id, type));
			}
			return this;
		}
	}

	public static class UnityPurchasing
	{
		// Stand-in only: set by tests; when true a purchase is paid and handed to ProcessPurchase with a receipt.
		public static bool TestPaysPurchases;
		// Stand-in only: the key the store signs its receipts with (Google Play format); unsigned receipts validate nowhere.
		public static System.Security.Cryptography.RSA TestStoreKey;

		static readonly Dictionary<string, KeyValuePair<decimal, string>> testPrices = new Dictionary<string, KeyValuePair<decimal, string>>();

		// Stand-in only: the price the store lists for a product (the store, not the game, holds prices; none by default).
		public static void SetTestPrice(string productId, decimal price, string isoCurrencyCode)
		{
			testPrices[productId] = new KeyValuePair<decimal, string>(price, isoCurrencyCode);
		}

		/// <summary>
		/// Initialisation finishes inside this call here, so OnInitialized or OnInitializeFailed
		/// runs before Initialize returns; Unity reports the result later, once the store answers.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.definitions.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			var products = builder.definitions.Select(d => new Product(d, MetadataFor(d.id))).ToArray();
			var store = new Store(listener, new ProductCollection(products));
			listener.OnInitialized(store, store);
		}

		static ProductMetadata MetadataFor(string id)
		{
			// Without a test price the title is the product id, the price is zero and the price
			// and currency strings are empty; in Unity the store supplies all of these.
			var meta = new ProductMetadata { localizedTitle = id, localizedDescription = "", localizedPriceString = "", isoCurrencyCode = "" };
			KeyValuePair<decimal, string> price;
			if (testPrices.TryGetValue(id, out price))
			{
				meta.localizedPrice = price.Key;
				meta.isoCurrencyCode = price.Value;
				meta.localizedPriceString = price.Key.ToString("0.00", CultureInfo.InvariantCulture) + " " + price.Value;
			}
			return meta;
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener listener;
			readonly HashSet<Product> pending = new HashSet<Product>();

			public Store(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(string productId)
			{
				InitiatePurchase(products.WithID(productId));
			}

			public void InitiatePurchase(Product product)
			{
				if (product == null || !products.all.Contains(product))
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
					return;
				}
				if (pending.Contains(product))
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
					return;
				}
				if (!TestPaysPurchases)
				{
					Debug.Log("UnityPurchasing: payment declined for " + product.definition.id);
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.transactionID = "GPA." + Guid.NewGuid().ToString("N");
				var json = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object>
				{
					{ "orderId", product.transactionID }, { "packageName", Application.identifier }, { "productId", product.definition.id },
					{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }, { "purchaseToken", Guid.NewGuid().ToString("N") }
				});
				var signature = TestStoreKey == null ? string.Empty : Convert.ToBase64String(TestStoreKey.SignData(System.Text.Encoding.UTF8.GetBytes(json),
					System.Security.Cryptography.HashAlgorithmName.SHA1, System.Security.Cryptography.RSASignaturePadding.Pkcs1));
				var payload = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object> { { "json", json }, { "signature", signature } });
				product.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object>
				{
					{ "Store", "GooglePlay" }, { "TransactionID", product.transactionID }, { "Payload", payload }
				});
				pending.Add(product);
				// ProcessPurchase runs inside InitiatePurchase in this stub, while Unity calls it
				// later, once the store reports the payment.
				if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
				{
					// A Pending result only leaves the product in pending, which blocks another
					// purchase of it; this stub never hands it to ProcessPurchase again, whereas
					// Unity resends unconfirmed purchases on a later initialisation.
					pending.Remove(product);
				}
			}

			public void ConfirmPendingPurchase(Product product)
			{
				pending.Remove(product);
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return this is T ext ? ext : default(T);
			}

			// Nothing was bought before on this store.
			public void RestoreTransactions(Action<bool> callback)
			{
				if (callback != null)
				{
					callback(true);
				}
			}
		}
	}
}
