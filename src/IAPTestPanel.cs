/*
 * Test panel that forwards button presses to IAPManager.Instance and shows the purchase state; it
 * redraws whenever the manager reports a store update.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPTestPanel : MonoBehaviour {
	protected Text AdsLabel;
	protected Text CoinsLabel;
	protected Button NoAdsButton;

	public void BuyNoAds () {
		IAPManager.Instance.BuyProduct (IAPManager.PRODUCT_NO_ADS);
	}

	public void Buy10 () {
		IAPManager.Instance.BuyProduct (IAPManager.PRODUCT_10_COINS);
	}

	public void Buy50 () {
		IAPManager.Instance.BuyProduct (IAPManager.PRODUCT_50_COINS);
	}

	public void ClearAll () {
		IAPManager.Instance.ClearAll ();
	}

	public void RestorePurchases () {
		IAPManager.Instance.RestorePurchases ();
	}

	public void Awake () {
		AdsLabel = GameUtils.FindDeepChild (gameObject, "AdsLabel").GetComponent<Text> ();
		CoinsLabel = GameUtils.FindDeepChild (gameObject, "CoinsLabel").GetComponent<Text> ();
		NoAdsButton = GameUtils.FindDeepChild (gameObject, "NoAdsButton").GetComponent<Button> ();
		// The restore button is found only to be disabled and is never enabled here.
		GameUtils.FindDeepChild (gameObject, "RestoreButton").GetComponent<Button>().interactable = false;
	}

	public void Start () {
		UpdateInfo ();
		// IAPManager.Instance must already be set, which IAPManager does in its Awake.
		IAPManager.Instance.OnStoreUpdate += UpdateInfo;
	}

	/// <summary>
	/// productID is ignored; the parameter only lets this method subscribe to OnStoreUpdate. Both
	/// labels come from the stock counts saved in player prefs.
	/// </summary>
	public void UpdateInfo (string productID = null) {
		bool noAds = IAPManager.Instance.CheckIfProductPurchased (IAPManager.PRODUCT_NO_ADS);
		AdsLabel.text = noAds ? "NoAds" : "Ads";
		NoAdsButton.interactable = !noAds;
		CoinsLabel.text = IAPManager.Instance.GetCoins().ToString();
	}
}
