/*
 * Shows one shop entry and starts its in-app purchase. Init fills the labels and picks the icon
 * from the item type. It reads the price from the store price list when one is loaded, and
 * otherwise from the given price string. It then calls PackageInit, which hides packages the
 * player already owns and shows package markers. OnClick checks the network and, if needed, starts
 * IAP initialization and waits in a coroutine before calling BuyProduct. BuyProduct places a
 * reward callback on IAPManager that adds and saves the goods, refreshes the world map and closes
 * the shop popup. Init must run first, because both the price lookup and BuyProduct find the IAP
 * record by IAP_ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopItem : MonoBehaviour
{
	[Space(5)]
	[Header("상점 아이템 기본 베이스")]
	public UILabel lb_Acron;
	public UILabel lb_Plus;
	public UILabel lb_Price;
	public UISprite lb_Icon;
	public GameObject lb_PlusText;
	public GameObject sr_PlusAcron;

	public List<GameObject> obj_Icon;
	public List<GameObject> obj_Package;

	[HideInInspector] public int IAP_ID;

	public virtual void Init(int id, string type, int acron, int item1, int item2, int item3, int plus, string price, string recom)
	{
		IAP_ID = id;

		// All icons are hidden first so only the one matching the type shows; an unmatched type
		// shows none and leaves lb_Acron unchanged.
		for (int i = 0; i < obj_Icon.Count; i++)
		{
			obj_Icon[i].SetActive(false);
		}
		
		switch(type)
		{
			case "GOLD":
				// "N0" adds group separators, for example 12000 becomes "12,000" in an English
				// culture.
				lb_Acron.text = acron.ToString("N0");
				obj_Icon[0].SetActive(true);
				break;
			case "PACKAGE1":
			case "PACKAGE2":
				lb_Acron.text = string.Format("x{0}", item1);
				obj_Icon[1].SetActive(true);
				break;
			case "ITEM1":
				lb_Acron.text = string.Format("x{0}", item1);
				obj_Icon[2].SetActive(true);
				break;
			case "ITEM2":
				lb_Acron.text = string.Format("x{0}", item2);
				obj_Icon[3].SetActive(true);
				break;
			case "ITEM3":
				lb_Acron.text = string.Format("x{0}", item3);
				obj_Icon[4].SetActive(true);
				break;
		}

		lb_Plus.text = plus.ToString("N0");
		// An empty store list falls back to the table price prefixed with "$"; otherwise the store
		// price is looked up by the record's Google billing code.
		if (IAPManager.Instance.InAppPriceList.Count <= 0)
			lb_Price.text = string.Format("${0}", price);
		else
		{
			lb_Price.text = IAPManager.Instance.InAppPriceList[
				PARSINGDATA.IAP_DATA.IAP_DATA.Find(x => x.IAP_ID == IAP_ID).BILLING_CODE_GOOGLE];
		}

		lb_Icon.spriteName = recom;

		// The bonus widgets appear only for a positive bonus.
		sr_PlusAcron.SetActive(plus > 0 ? true : false);
		lb_PlusText.SetActive(plus > 0 ? true : false);
		lb_Icon.gameObject.SetActive(String.IsNullOrEmpty(recom) ? false : true);

		PackageInit(type);
	}

	public virtual void PackageInit(string type)
	{
		for (int i = 0; i < obj_Package.Count; i++)
		{
			obj_Package[i].SetActive(false);
		}

		// A package whose counter is 1 or more is already owned, so the whole item is hidden.
		if ((type == "PACKAGE1" && UserData.data.SpectialPackage1 >= 1) ||
			(type == "PACKAGE2" && UserData.data.SpectialPackage2 >= 1))
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
		}

		if (type != "PACKAGE1" && type != "PACKAGE2")
		{
			return;
		}

		// Marker 0 shows on the package whose counterpart is owned; marker 1 shows only on
		// PACKAGE1 while neither is owned. With Package1 0 and Package2 1, PACKAGE1 gets marker 0
		// and PACKAGE2 was hidden above.
		if (type == "PACKAGE1" && UserData.data.SpectialPackage1 <= 0 && UserData.data.SpectialPackage2 >= 1)
		{
			obj_Package[0].SetActive(true);
		}
		else if (type == "PACKAGE2" && UserData.data.SpectialPackage1 >= 1 && UserData.data.SpectialPackage2 <= 0)
		{
			obj_Package[0].SetActive(true);
		}
		else if (type == "PACKAGE1" && UserData.data.SpectialPackage1 <= 0 && UserData.data.SpectialPackage2 <= 0)
		{
			obj_Package[1].SetActive(true);
		}
	}

	public virtual void OnClick()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			var text = ((NoticePopup)PopupManager.Instance.Show("NoticePopup"));
			text.Init(PARSINGDATA.FINDTEXT(50));
			return;
		}

		// If initialization is already running, this goes straight to BuyProduct without waiting.
		if (!IAPManager.Instance.IsInitialized() && !IAPManager.Instance.IsInitailizing)
		{
			IAPManager.Instance.InitializePurchasing();
			PopupManager.Instance.Show("LoadingPopup");
			StartCoroutine(CoOnClick());
		}
		else
		{
            BuyProduct();
		}
	}

    IEnumerator CoOnClick()
    {
        // Resumes once initialization stops running, whether or not it succeeded, then buys.
        yield return new WaitUntil(() => !IAPManager.Instance.IsInitailizing);

		PopupManager.Instance.Hide("LoadingPopup");
		BuyProduct();
    }

    public virtual void BuyProduct()
    {
		IAPParseData iapData = PARSINGDATA.IAP_DATA.IAP_DATA.Find(x => x.IAP_ID == IAP_ID);

		IAPManager.Instance.BuyProductID(iapData.BILLING_CODE_GOOGLE);
		// The reward captures iapData, so it grants this item's quantities whenever IAPManager
		// runs it.
		IAPManager.Instance.InAppReward = () =>
		{
			// For example, IAP_QTY1 1000 with BONUS 200 adds 1200 acorns.
			UserData.data.Acorn += iapData.IAP_QTY1 + iapData.BONUS;
			UserData.data.SpecialItem1 += iapData.IAP_QTY2;
			UserData.data.SpecialItem2 += iapData.IAP_QTY3;
			UserData.data.SpecialItem3 += iapData.IAP_QTY4;

			GameManager.Instance.SaveInt("Acorn", UserData.data.Acorn);
			GameManager.Instance.SaveInt("ITEM1", UserData.data.SpecialItem1);
			GameManager.Instance.SaveInt("ITEM2", UserData.data.SpecialItem2);
			GameManager.Instance.SaveInt("ITEM3", UserData.data.SpecialItem3);

			if (iapData.IAP_ITEM_TYPE == "PACKAGE1")
			{
				UserData.data.SpectialPackage1 = 1;
				GameManager.Instance.SaveInt("Package1", UserData.data.SpectialPackage1);
			}
			else if (iapData.IAP_ITEM_TYPE == "PACKAGE2")
			{
				UserData.data.SpectialPackage2 = 1;
				GameManager.Instance.SaveInt("Package2", UserData.data.SpectialPackage2);
			}
			else if (iapData.IAP_ITEM_TYPE.Substring(0, 3) == "ADS")
			{
				UserData.data.NoADS = int.Parse(iapData.IAP_ITEM_TYPE.Substring(3, 1));
				GameManager.Instance.SaveInt("NoADS", UserData.data.NoADS);
			}

			WorldMapUI.Instance.SetWorldMapUI();
			WorldMapUI.Instance.DeleteNoAdsButton();
			((ShopPopup)PopupManager.Instance.UsedFind("ShopPopup")).OnCencel();
		};
    }
}
