// Stand-in for UnityEngine.Purchasing.Security (Unity IAP receipt validation): without the stores' keys no receipt validates.
using System;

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
		public static byte[] Data() { return new byte[0]; }
	}

	public static class AppleTangle
	{
		public static byte[] Data() { return new byte[0]; }
	}

	public class CrossPlatformValidator
	{
		readonly byte[] googlePublicKey;
		readonly byte[] appleRootCert;

		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
			this.googlePublicKey = googlePublicKey;
			this.appleRootCert = appleRootCert;
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			if ((googlePublicKey == null || googlePublicKey.Length == 0) && (appleRootCert == null || appleRootCert.Length == 0))
			{
				throw new IAPSecurityException("no store key to validate the receipt with");
			}
			throw new IAPSecurityException("cannot validate receipts from this store");
		}
	}
}
