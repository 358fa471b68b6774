using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseController : MonoBehaviour
{
	public bool DebugMode;

	public SkinPurchaseIDs purchaseNOADSids;
	public SkinPurchaseIDs purchaseSpecialOfferids;

	static PurchaseController _instance;

	const int ResponseUserCanceled = 1;
	const int ResponseItemAlreadyOwned = 7;

	bool isInited;
	bool IsPurchasePending;
	string PendingPurchaseID;

	public static PurchaseController Instance {
		get { return _instance; }
	}

	public PurchaseController() {
		_instance = this;
	}

	void Start() {
		Init();
	}

	public void Init() {
		if (isInited) {
			return;
		}

		isInited = true;

	#if UNITY_ANDROID
		InitAndroid();
	#endif
	}
		
	public void BuyNOADS() {
		BuyItem(purchaseNOADSids, "NOADS");
	}

	public void BuySpecialOffer() {
		BuyItem(purchaseSpecialOfferids, "SPECIAL");
	}

	public void BuyItem(SkinPurchaseIDs purchaseIDs, string skinName) {
		string analyticsEvent = AnalyticsEvents.BUY_SKIN;
		var analyticsParams = new Dictionary<string, string>();
		analyticsParams.Add(AnalyticsParams.SKIN_NAME, skinName);
		analyticsParams.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);
		AnalyticsController.LogEvent(analyticsEvent, analyticsParams);
		
	#if UNITY_ANDROID
		BuyAndroid(purchaseIDs);
	#endif
	}

	void UnlockProducts(string productIdentifier, bool restored = false) {
		Debug.Log("Unlock product " + productIdentifier);

		Player unlockedSkin = null;
		AdsController.Instance.DisableInterstitials = true;

		string specialOfferID = purchaseSpecialOfferids.AndroidPurchaseID;
		if (productIdentifier == specialOfferID) {
			GameSession.Instance.OnSpecialOfferBought();
			return;
		}

		string noAdsID = purchaseNOADSids.AndroidPurchaseID;
		if (productIdentifier == noAdsID) {
			return;
		}

		var skins = GameController.Instance.skinsController.playerPrefabs;
		for (var i = 0; i < skins.Length; ++i) {
			string sks = skins [i].PurchaseIds.AndroidPurchaseID;
			if (productIdentifier == sks) {
				unlockedSkin = skins[i];
				break;
			}
		}
		var analyticsEvent = AnalyticsEvents.BUY_SKIN_DONE;
		var analyticsParams = new Dictionary<string, string>();
		analyticsParams.Add(AnalyticsParams.SKIN_NAME, (unlockedSkin ? unlockedSkin.name : "Purchased skin with pid = " + productIdentifier + " not found"));
		AnalyticsController.LogEvent(analyticsEvent, analyticsParams);
		
		if (unlockedSkin) {
			GameController.Instance.skinsController.UnlockSkin(unlockedSkin.ID);

			StartCoroutine(Timer.Start(1f, false, delegate () {
				GamecenterController.Instance.ReportAchievment(unlockedSkin.AchievementIds, 100f);
			}));

			if (!restored) {
				UIController.Instance.ShowLevelCompleteScreenAfterPurchase(unlockedSkin);
			}
		} else {
			Debug.LogError("Purchased skin with pid = " + productIdentifier + " not found");
		}
	}

	public void Restore() {
	#if UNITY_ANDROID
		RestoreAndroid();
	#endif
	}

#if UNITY_ANDROID
	void InitAndroid() {
		AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
		AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
		
		Player[] skins = GameController.Instance.skinsController.playerPrefabs;
		for (var i = 0; i < skins.Length; ++i)
		{
			if( skins[i].PurchaseIds.IOSPurchaseID != string.Empty ){
				AndroidInAppPurchaseManager.Client.AddProduct( skins[i].PurchaseIds.AndroidPurchaseID );
			}
		}

		AndroidInAppPurchaseManager.Client.AddProduct(purchaseNOADSids.AndroidPurchaseID);
		AndroidInAppPurchaseManager.Client.AddProduct(purchaseSpecialOfferids.AndroidPurchaseID);
		AndroidInAppPurchaseManager.Client.Connect();
	}

	void OnBillingConnected(BillingResult result) {
		AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
		
		if(result.IsSuccess) {
			RetriveProducts();
			if (IsPurchasePending) {
				AndroidInAppPurchaseManager.Client.Purchase (PendingPurchaseID);
			}
		} else {
			if(IsPurchasePending) {
				if (Application.internetReachability == NetworkReachability.NotReachable) {
					ShowMessage("msgbox_iap_nointernet_title", "msgbox_iap_nointernet_content");
				} else {
					ShowMessage("msgbox_iap_store_init_fail_title", "msgbox_iap_store_init_fail_content");
				}
				Debug.LogError("Store init fail " + result.Message);
			}
		}

		if(DebugMode) {
			AndroidMessage.Create ("Connection Responce", result.Response.ToString() + " " + result.Message);
		}
		IsPurchasePending = false;
		Debug.Log ("Connection Responce: " + result.Response.ToString() + " " + result.Message);
	}

	void OnRetrieveProductsFinised(BillingResult result) {
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;

		if(result.IsSuccess) {
			UpdateStoreData();
		} else {
			if(DebugMode) {
				AndroidMessage.Create("OnRetrieve Connection Responce", result.Response.ToString() + " " + result.Message);
			}
		}
	}
	
	void UpdateStoreData() {
		if (DebugMode) {
			Debug.Log ("UpdateStoreData");
		}
		
		foreach(GoogleProductTemplate p in AndroidInAppPurchaseManager.Client.Inventory.Products) {
			if(p.SKU.Equals(purchaseSpecialOfferids.AndroidPurchaseID)) {
				string price = p.LocalizedPrice;

				PlayerPrefs.SetString("SPECIALPRICE", price);
				Debug.Log("Found droid starter pack product : price: " + price);
				continue;
			}

			Debug.Log("Loaded product: " + p.Title);
		}
		RestoreAndroid();
	}

	void RetriveProducts() {
		if(AndroidInAppPurchaseManager.Client.IsProductRetrievingInProcess) {
			return;
		}

		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
		AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
	}

	void OnProductPurchased(BillingResult result) {
		if(result.IsSuccess) {
			UnlockProducts(result.Purchase.SKU);
		} else {
			if(result.Response > ResponseUserCanceled) {
				if(result.Response == ResponseItemAlreadyOwned) {
					RetriveProducts();
					if(result.Purchase.State == GooglePurchaseState.PURCHASED) {
						UnlockProducts(result.Purchase.SKU);
					}
				} else {
					AndroidMessage.Create("Product Purchase Failed", result.Response.ToString() + " " + result.Message);
				}
			}
		}
		Debug.Log ("Purchased Responce: " + result.Response.ToString() + " " + result.Message);
	}

	void RestoreAndroid() {
		if (AndroidInAppPurchaseManager.Client.IsConnected) {
			foreach (GooglePurchaseTemplate p in AndroidInAppPurchaseManager.Client.Inventory.Purchases) {
				if (p.State == GooglePurchaseState.PURCHASED) {
					UnlockProducts (p.SKU, true);
					if (DebugMode) {
						Debug.Log ("UnlockProducts " + p.SKU);
					}
				}
			}
		} else {
			AndroidInAppPurchaseManager.Client.Connect ();
		}
	}

	void BuyAndroid(SkinPurchaseIDs purchaseIDs) {
		Debug.Log ("BuyItem " + purchaseIDs);
		
		if(!purchaseIDs.AndroidPurchaseID.Equals(string.Empty)) {
			
			if(AndroidInAppPurchaseManager.Client.IsConnected){
				AndroidInAppPurchaseManager.Client.Purchase(purchaseIDs.AndroidPurchaseID);
			} else {
				IsPurchasePending = true;
				PendingPurchaseID = purchaseIDs.AndroidPurchaseID;
				if(DebugMode) {
					AndroidMessage.Create("Store init failed", "Please try later");
				}
				AndroidInAppPurchaseManager.Client.Connect();
			}
		}
	}
#endif

	public static void ShowMessage(string titleKey, string contentKey) {
		var localization = SmartLocalization.LanguageManager.Instance;
		string title = localization.GetTextValue (titleKey);
		string content = localization.GetTextValue (contentKey);
		string textOk = localization.GetTextValue("msgbox_btn_ok");
		AndroidMessage.Create (title, content, textOk);
	}
}
