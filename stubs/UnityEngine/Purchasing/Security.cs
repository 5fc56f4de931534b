// Stand-in for UnityEngine.Purchasing.Security (Unity IAP receipt validation): Google Play receipts are checked against the
// store key the project holds (none in this build unless a test sets one); other stores' receipts do not validate.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException() { }
		public IAPSecurityException(string message) : base(message) { }
	}

	public interface IPurchaseReceipt
	{
		string transactionID { get; }
		string productID { get; }
		DateTime purchaseDate { get; }
	}

	// The obfuscated store keys are generated into a real project by the IAP obfuscator; this build has none.
	public static class GooglePlayTangle
	{
		// Stand-in only: the Google Play public key (SubjectPublicKeyInfo) a test configures.
		public static byte[] TestKey;

		public static byte[] Data() { return TestKey ?? new byte[0]; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public GooglePlayReceipt(string productID, string transactionID, DateTime purchaseDate)
		{
			this.productID = productID;
			this.transactionID = transactionID;
			this.purchaseDate = purchaseDate;
		}

		public string transactionID { get; private set; }
		public string productID { get; private set; }
		public DateTime purchaseDate { get; private set; }
	}

	public static class AppleTangle
	{
		public static byte[] Data() { return new byte[0]; }
	}

	public class CrossPlatformValidator
	{
		readonly byte[] googlePublicKey;
		readonly byte[] appleRootCert;
		readonly string appBundleId;

		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
			this.googlePublicKey = googlePublicKey;
			this.appleRootCert = appleRootCert;
			this.appBundleId = appBundleId;
		}

		// A Google Play receipt: Payload {json, signature}, the signature (SHA1 with RSA) of json by the store's key, json's package this app.
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			JObject receipt = JObject.Parse(unityIAPReceipt);
			if ((string)receipt["Store"] != "GooglePlay")
			{
				throw new IAPSecurityException("cannot validate receipts from store " + (string)receipt["Store"]);
			}
			if (googlePublicKey == null || googlePublicKey.Length == 0)
			{
				throw new IAPSecurityException("no store key to validate the receipt with");
			}
			JObject payload = JObject.Parse((string)receipt["Payload"]);
			string json = (string)payload["json"] ?? string.Empty;
			using (var rsa = RSA.Create())
			{
				rsa.ImportSubjectPublicKeyInfo(googlePublicKey, out _);
				if (!rsa.VerifyData(Encoding.UTF8.GetBytes(json), Convert.FromBase64String((string)payload["signature"] ?? string.Empty), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
				{
					throw new IAPSecurityException("invalid signature");
				}
			}
			JObject purchase = JObject.Parse(json);
			if (appBundleId != null && (string)purchase["packageName"] != appBundleId)
			{
				throw new IAPSecurityException("receipt of another app: " + (string)purchase["packageName"]);
			}
			return new IPurchaseReceipt[] { new GooglePlayReceipt((string)purchase["productId"], (string)purchase["orderId"],
				DateTimeOffset.FromUnixTimeMilliseconds((long)purchase["purchaseTime"]).UtcDateTime) };
		}
	}
}
