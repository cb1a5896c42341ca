/// <summary>
/// A shop slot for the no-ads purchase. Init shows the store price from IAPManager once any prices
/// have loaded, and otherwise shows a dollar string built from the data; the tag icon appears only
/// when recom is non-empty. BuyProduct starts a purchase with the item's Google billing code and
/// sets a reward callback. That callback saves a NoADS level, removes the no-ads button and the
/// banner, refreshes the world map and closes the NoAdsPopup.
/// </summary>
public class AdsItem : ShopItem
{
    public override void Init(int id, string type, int acron, int item1, int item2, int item3, int plus, string price, string recom)
    {
        IAP_ID = id;

        if (Singleton<IAPManager>.Instance.InAppPriceList.Count <= 0)
        {
            lb_Price.text = string.Format("${0}", price);
        }
        else
        {
            lb_Price.text = Singleton<IAPManager>.Instance.InAppPriceList[PARSINGDATA.IAP_DATA.IAP_DATA.Find(x => x.IAP_ID == IAP_ID).BILLING_CODE_GOOGLE];
        }

        lb_Icon.gameObject.SetActive(string.IsNullOrEmpty(recom) ? false : true);
    }

    public override void BuyProduct()
    {
        var data = PARSINGDATA.IAP_DATA.IAP_DATA.Find(x => x.IAP_ID == IAP_ID);
        Singleton<IAPManager>.Instance.BuyProductID(data.BILLING_CODE_GOOGLE);

        Singleton<IAPManager>.Instance.InAppReward = () =>
        {
            // The NoADS level is the single digit at index 3 of the item type; for example, a type
            // whose fourth character is 2 stores 2.
            UserData.data.NoADS = int.Parse(data.IAP_ITEM_TYPE.Substring(3, 1));
            Singleton<GameManager>.Instance.SaveInt("NoADS", UserData.data.NoADS);

            WorldMapUI.Instance.DeleteNoAdsButton();
            WorldMapUI.Instance.SetWorldMapUI();

            AdxManager.DestroyBannerView();

            var popup = PopupManager.Instance.UsedFind("NoAdsPopup") as NoAdsPopup;
            popup.OnCencel();
        };
    }
}
