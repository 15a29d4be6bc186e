using System;
using UnityEngine;
using System.Collections.Generic;
#if UNITY_PURCHASING
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
#endif

#if UNITY_PURCHASING
public class IAPManager : MonoBehaviour, IStoreListener {
	public const string PRODUCT_NO_ADS = "com.ixtetec.slime.noads01";
	public const string PRODUCT_10_COINS = "com.ixtetec.slime.test10shekels";
	public const string PRODUCT_50_COINS = "com.ixtetec.slime.test50shekels";

	private static readonly bool DEBUG_NO_ADS_AS_CONSUMABLE = false;

	public static IAPManager Instance;

	public System.Action<string> OnStoreUpdate;

	protected IStoreController storeController;
	protected IExtensionProvider storeExtensionProvider;

	public bool NoAds {
		get {
			return CheckIfProductPurchased (PRODUCT_NO_ADS);
		}
	}

	public void ClearAll () {
		ResetProduct (PRODUCT_NO_ADS);
		ResetProduct (PRODUCT_10_COINS);
		ResetProduct (PRODUCT_50_COINS);
		UnityPurchasing.ClearTransactionLog ();
		Notify ();
	}

	public bool CheckIfProductPurchased (string productID) {
		return LoadProductStock (productID) > 0;
	}

	/// <summary>
	/// Gets the number of coins purchased.
	/// </summary>
	/// <returns>The coins.</returns>
	public int GetCoins () {
		int result = 0;
		result += LoadProductStock (PRODUCT_10_COINS) * 10;
		result += LoadProductStock (PRODUCT_50_COINS) * 50;
		return result;
	}

	#region IStoreListener implementation
	public bool Ready {
		get {
			return storeController != null && storeExtensionProvider != null;
		}
	}

	public void BuyProduct (string productID, string screen = "") {
		if (!Ready) {
			Notify ();
			return;
		}
		storeController.InitiatePurchase (productID);
		Slimer.AnalyticsEvent ("IAP_InitiatePurchase", new Dictionary<string, object> {
			{ "productID", productID },
			{ "screen", screen },
		});
	}

	public void Awake () {
		Instance = this;
	}

	public void Start () {
		if (DEBUG_NO_ADS_AS_CONSUMABLE) {
			Debug.LogError("ATTENTION: You're in DEBUG_NO_ADS_AS_CONSUMABLE=true");
			DebugPanel.ShowDevAlert("DEBUG_NO_ADS_AS_CONSUMABLE");
		}
		Init ();
	}

	public void Init () {
		StandardPurchasingModule module = StandardPurchasingModule.Instance ();
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
		builder.AddProduct (PRODUCT_NO_ADS, DEBUG_NO_ADS_AS_CONSUMABLE ? ProductType.Consumable : ProductType.NonConsumable);
		builder.AddProduct (PRODUCT_10_COINS, ProductType.Consumable);
		builder.AddProduct (PRODUCT_50_COINS, ProductType.Consumable);
		UnityPurchasing.Initialize (this, builder);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		Debug.Log ("IAP OnInitialized");
		Debug.Log (Application.identifier);
		storeController = controller;
		storeExtensionProvider = extensions;
		Slimer.AnalyticsEvent ("IAP_OnInitialized", new Dictionary<string, object> {
		});
		Notify ();
	}

	public void OnInitializeFailed(InitializationFailureReason error) {
		Debug.LogError ("IAPManager.OnInitializeFailed: " + error.ToString ());
		Slimer.AnalyticsEvent ("IAP_OnInitializeFailed", new Dictionary<string, object> {
			{ "error", error.ToString () },
		});
		Notify ();
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
		Debug.Log ("IAPManager.ProcessPurchase " + e.purchasedProduct.definition.id);
		Slimer.AnalyticsEvent ("IAP_ProcessPurchase", new Dictionary<string, object> {
			{ "productID", e.purchasedProduct.definition.id },
		});
		AnalyzePurchaseReceipt (e.purchasedProduct);
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) {
		Debug.Log ("IAPManager.OnPurchaseFailed: " + reason.ToString ());
		Slimer.AnalyticsEvent ("IAP_PurchaseFailed", new Dictionary<string, object> {
			{ "error", reason.ToString () },
			{ "productID", product.definition.id },
		});
		Notify ();
	}

	public void RestorePurchases () {
	}

	protected void AnalyzePurchaseReceipt (Product product) {
		Debug.Log ("AnalyzePurchaseReceipt");
		try {
			string bundleId = Application.identifier;

			var validator = new CrossPlatformValidator (GooglePlayTangle.Data (), AppleTangle.Data (), bundleId);
			IPurchaseReceipt[] decoded = validator.Validate (product.receipt);
			foreach (var productReceipt in decoded) {
				SaveProductPurchase (productReceipt.productID);
				Notify (product.definition.id);
			}
		} catch (Exception e) {
			Debug.LogError ("AnalyzePurchaseReceipt: " + e.Message);
			Slimer.AnalyticsEvent ("IAP_ReceiptValidationError", new Dictionary<string, object> {
				{ "productID", product.definition.id },
				{ "error", e.Message },
			});
			Notify ();
		}
	}

	protected void SaveProductPurchase (string productID) {
		Slimer.AnalyticsEvent ("IAP_PurchaseVerified", new Dictionary<string, object> {
			{ "productID", productID },
		});
		PlayerPrefs.SetInt ("IAP-" + productID, LoadProductStock(productID) + 1);
		PlayerPrefs.Save ();
	}

	protected int LoadProductStock (string productID) {
		return PlayerPrefs.GetInt ("IAP-" + productID);
	}

	protected void ResetProduct (string productID) {
		PlayerPrefs.DeleteKey ("IAP-" + productID);
	}

	protected void Notify (string productID = null) {
		OnStoreUpdate?.Invoke (productID);
	}
	#endregion
}
#else
public class IAPManager : MonoBehaviour {
}
#endif
