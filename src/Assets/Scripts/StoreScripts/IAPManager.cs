/*
 * Wraps Unity IAP for the game: InitializePurchasing registers each product row of
 * PARSINGDATA.IAP_DATA under its Google billing code and starts asynchronous initialization, which
 * ends in OnInitialized or OnInitializeFailed. The controller and extension provider live in
 * static fields, and IsInitialized gates every other operation on them. A purchase starts in
 * BuyProductID; the store then calls ProcessPurchase, which validates the receipt and fires the
 * one-shot InAppReward callback the caller set beforehand. Restore and RestorePurchase re-grant
 * non-consumable ad-removal levels from existing receipts and refresh the world map UI.
 */
using System;
using System.Collections.Generic;
using System.Security;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IAPManager : Singleton<IAPManager>, IStoreListener {
	private static IStoreController storeController;
	private static IExtensionProvider extensionProvider;

	/// <summary>
	/// One-shot reward callback: ProcessPurchase invokes it for a valid receipt and then clears it,
	/// so callers must assign it again before each BuyProductID.
	/// </summary>
	public Action InAppReward;
	/// <summary>
	/// True while UnityPurchasing.Initialize is pending; both initialization callbacks reset it, so
	/// a failed attempt can be retried.
	/// </summary>
	public bool IsInitailizing = false;
	/// <summary>
	/// Filled in OnInitialized with the store's localized price string for each billing code, so
	/// prices are available only after initialization succeeds.
	/// </summary>
	public Dictionary<string, string> InAppPriceList = new Dictionary<string, string>();

    public bool IsInitialized()
	{
		return storeController != null && extensionProvider != null;
	}

	public void InitializePurchasing()
	{
		if(IsInitialized())
			return;
		// Prevents a second initialization from starting while the first one still awaits its
		// callback.
		if(IsInitailizing)
		{
			return;
		}
		IsInitailizing = true;

		var module = StandardPurchasingModule.Instance();
		var builder = ConfigurationBuilder.Instance(module);

		for (int i = 0; i < PARSINGDATA.IAP_DATA.IAP_DATA.Count; i++)
			builder.AddProduct(PARSINGDATA.IAP_DATA.IAP_DATA[i].BILLING_CODE_GOOGLE, CustomUtils.ParseEnum<ProductType>(ProductType.Consumable, PARSINGDATA.IAP_DATA.IAP_DATA[i].CONSUMABLE));
		
		// Returns before the store answers; readiness shows up later through OnInitialized.
		UnityPurchasing.Initialize(this, builder);
	}

	public void BuyProductID(string productId)
	{
		try
		{
			if (IsInitialized())
			{
				Product product = storeController.products.WithID(productId);

				// Only products the store reports as purchasable start a purchase; any other case
				// is only logged, with no callback to the caller.
				if (product != null && product.availableToPurchase)
				{
					CustomUtils.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

					// The outcome arrives later in ProcessPurchase or OnPurchaseFailed.
					storeController.InitiatePurchase(product);
				}
				else
				{
					CustomUtils.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				}
			}
			else
			{
				CustomUtils.Log("BuyProductID FAIL. Not initialized.");
			}
		}
		catch (Exception e)
		{
			CustomUtils.Log("BuyProductID: FAIL. Exception during purchase. " + e);
		}
	}

	/// <summary>
	/// Reads receipts the controller already holds instead of asking the store; isPopup false
	/// suppresses the closing notice.
	/// </summary>
	public void Restore(bool isPopup = true)
	{
		if (!IsInitialized())
		{
			CustomUtils.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		for (int i = 0; i < PARSINGDATA.IAP_DATA.IAP_DATA.Count; i++)
		{
			// Only NonConsumable rows are checked, since they are the only ones carrying a lasting
			// entitlement here.
			if (PARSINGDATA.IAP_DATA.IAP_DATA[i].CONSUMABLE != "NonConsumable")
				continue;
			Product product = storeController.products.WithID(PARSINGDATA.IAP_DATA.IAP_DATA[i].BILLING_CODE_GOOGLE);

			if(product != null && product.hasReceipt)
			{
				switch (PARSINGDATA.IAP_DATA.IAP_DATA[i].IAP_ITEM_TYPE)
				{
					case "ADS1":
					case "ADS2":
					case "ADS3":
					case "ADS4":
					case "ADS5":
						// The digit after "ADS" becomes the level, e.g. "ADS3" gives Substring(3,
						// 1) = "3", so NoADS = 3; with several owned rows, the last in table order
						// wins.
						UserData.data.NoADS = int.Parse(PARSINGDATA.IAP_DATA.IAP_DATA[i].IAP_ITEM_TYPE.Substring(3, 1));
						Singleton<GameManager>.Instance.SaveInt("NoADS", UserData.data.NoADS);
						TopBannerGlow.Instance._IsActive = false;
						break;
				}
			}
		}
		// The map UI is refreshed even when no receipt matched.
		WorldMapUI.Instance.SetWorldMapUI();
		WorldMapUI.Instance.DeleteNoAdsButton();

		if(isPopup)
		{
			NoticePopup popup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
			popup.Init(PARSINGDATA.FINDTEXT(54));
		}
	}

	/// <summary>
	/// Apple-only restore that asks the store to restore transactions and then re-grants from the
	/// app receipt; other platforms just show the notice.
	/// </summary>
	public void RestorePurchase()
	{
		if (!IsInitialized())
		{
			CustomUtils.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer)
		{
			CustomUtils.Log("RestorePurchases started ...");

			var apple = extensionProvider.GetExtension<IAppleExtensions>();
			apple.RestoreTransactions((result) => {
				CustomUtils.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
				// A false result ends silently, with no UI refresh or popup.
				if(result)
				{
					for(int i = 0; i < PARSINGDATA.IAP_DATA.IAP_DATA.Count; i++)
                    {
						if (PARSINGDATA.IAP_DATA.IAP_DATA[i].CONSUMABLE != "NonConsumable")
							continue;
						var module = StandardPurchasingModule.Instance();
						var builder = ConfigurationBuilder.Instance(module);
						var configApple = builder.Configure<IAppleConfiguration>();

						// The Base64 app receipt is decoded and validated locally against the
						// Apple tangle data before its in-app entries are read.
						byte[] receiptBytes = Convert.FromBase64String(configApple.appReceipt);
						AppleReceipt receipt = new AppleValidator(AppleTangle.Data()).Validate(receiptBytes);
						foreach(var productReceipt in receipt.inAppPurchaseReceipts)
                        {
							// Matching uses the Apple billing code, unlike the Google codes used
							// everywhere else in this class.
							if(productReceipt.productID.Equals(PARSINGDATA.IAP_DATA.IAP_DATA[i].BILLING_CODE_APPLE))
                            {
								switch (PARSINGDATA.IAP_DATA.IAP_DATA[i].IAP_ITEM_TYPE)
                                {
									case "ADS1":
									case "ADS2":
									case "ADS3":
									case "ADS4":
									case "ADS5":
										UserData.data.NoADS = int.Parse(PARSINGDATA.IAP_DATA.IAP_DATA[i].IAP_ITEM_TYPE.Substring(3, 1));
										Singleton<GameManager>.Instance.SaveInt("NoADS", UserData.data.NoADS);
										TopBannerGlow.Instance._IsActive = false;
										break;
                                }
							}
                        }
					}
					WorldMapUI.Instance.SetWorldMapUI();
					WorldMapUI.Instance.DeleteNoAdsButton();

					NoticePopup popup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
					popup.Init(PARSINGDATA.FINDTEXT(54));
				}
			});
		}
		else
		{
			CustomUtils.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			NoticePopup popup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
			popup.Init(PARSINGDATA.FINDTEXT(54));
		}
	}

	public void OnInitialized(IStoreController sc, IExtensionProvider ep)
	{
		IsInitailizing = false;
		CustomUtils.Log("OnInitialized : PASS");
		// Assigning both fields is what makes IsInitialized return true.
		storeController = sc;
		extensionProvider = ep;
		InAppPriceList.Clear();
		for(int i = 0; i < storeController.products.all.Length; i++)
        {
			InAppPriceList.Add(PARSINGDATA.IAP_DATA.IAP_DATA[i].BILLING_CODE_GOOGLE, storeController.products.WithID(PARSINGDATA.IAP_DATA.IAP_DATA[i].BILLING_CODE_GOOGLE).metadata.localizedPriceString);
		}
	}

	public void OnInitializeFailed(InitializationFailureReason reason)
	{
		IsInitailizing = false;
		CustomUtils.Log("OnInitializeFailed InitializationFailureReason:" + reason);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		CustomUtils.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

		// Stays true unless the validator throws IAPSecurityException below.
		bool validPurchase = true; // Presume valid for platforms with no R.V.

		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            var result = validator.Validate(args.purchasedProduct.receipt);
            // For informational purposes, we list the receipt(s)
            Debug.Log("Receipt is valid. Contents:");
            foreach (IPurchaseReceipt productReceipt in result)
            {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);
            }
        }
        catch (IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }
        if (validPurchase)
		{
			// With no callback assigned, a valid purchase completes without granting anything.
			if(InAppReward != null)
			{
				InAppReward();
				InAppReward = null;
			}
		}
		else
		{
			NoticePopup popup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
			popup.Init(PARSINGDATA.FINDTEXT(95));
		}
        // Complete is returned in both branches, so the store finishes the transaction and does
        // not redeliver it, even when the receipt was rejected.
        return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// Only logged; InAppReward stays assigned and would fire on the next valid purchase.
		CustomUtils.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}
}
