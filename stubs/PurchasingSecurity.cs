// Stand-in for Unity IAP receipt validation (UnityEngine.Purchasing.Security): the validator always refuses; the tangles hold no key.
using System;

namespace UnityEngine.Purchasing.Security {
	public interface IPurchaseReceipt {
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class IAPSecurityException : Exception {
		public IAPSecurityException(string message) : base(message) {
		}
	}

	public class CrossPlatformValidator {
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) {
		}

		// No key is held, so no receipt can be verified.
		public IPurchaseReceipt[] Validate(string unityIAPReceipt) {
			throw new IAPSecurityException("Receipt signature could not be verified");
		}
	}

	public class GooglePlayTangle {
		public static byte[] Data() {
			return new byte[0];
		}
	}

	public class AppleTangle {
		public static byte[] Data() {
			return new byte[0];
		}
	}
}
