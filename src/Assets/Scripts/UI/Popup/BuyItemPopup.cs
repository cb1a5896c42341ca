/*
 * Shows one purchasable special item, sells it for acorns, and lets the player use a held copy or
 * get one by watching a rewarded ad. Init fills the labels and stores the item id and amount in
 * fields, and BuyItem, UseItem and OnAds then act on those. BuyItem reads the price back from the
 * button label that Init wrote. When the player cannot afford the item, OnAcorn opens the shop and
 * refreshes the balance label when the shop finishes.
 */
using UnityEngine;

public class BuyItemPopup : PopupInit
{
    [SerializeField]
    UILabel lb_ItemName;
    [SerializeField]
    UISprite sr_ItemImage;
    [SerializeField]
    UILabel lb_ItemContext;
    [SerializeField]
    UILabel lb_ItemAmount;
    [SerializeField]
    UILabel lb_AcornBtn;
    [SerializeField]
    UILabel lb_AcornTop;
    [SerializeField]
    UIGrid gr_ButtonGrid;

    [SerializeField]
    GameObject obj_BuyButton;
    [SerializeField]
    GameObject obj_AdsButton;
    [SerializeField]
    GameObject obj_UseButton;

    /// <summary>
    /// Item id as passed to Init; the code handles ids 1 to 3 and uses id - 1 as the index into the
    /// HUD item list.
    /// </summary>
    int itemNumber;
    int itemAmount;

    public void Init(int id, string name, string context, int acorn, int amount, bool isAds)
    {
        lb_ItemName.text = name;
        lb_ItemContext.text = context;
        lb_ItemAmount.text = $"x{amount}";
        lb_AcornBtn.text = acorn.ToString();
        lb_AcornTop.text = UserData.data.Acorn.ToString();
        itemNumber = id;
        itemAmount = amount;
        // The icon name is built from the id, so id 1 gives "item_icon00" and id 3 gives
        // "item_icon02".
        sr_ItemImage.spriteName = $"item_icon0{id - 1}";

        obj_AdsButton.SetActive(isAds);
        // When the player already holds this item and an ad is offered, Use replaces Buy. When
        // none is held, Buy is always shown and Use is hidden.
        if ((itemNumber == 1 && UserData.data.SpecialItem1 >= 1) ||
            (itemNumber == 2 && UserData.data.SpecialItem2 >= 1) ||
            (itemNumber == 3 && UserData.data.SpecialItem3 >= 1))
        {
            obj_UseButton.SetActive(isAds);
            obj_BuyButton.SetActive(!isAds);   
        }
        else
        {
            obj_UseButton.SetActive(false);
            obj_BuyButton.SetActive(true);
        }
        // Enabling the grid lets it lay out again now that the set of active buttons has changed.
        gr_ButtonGrid.enabled = true;
    }

    public void BuyItem()
    {
        if (OnAnimation)
            return;

        // The price is parsed from the label text set in Init. A price of 30 with 25 acorns opens
        // the shop and charges nothing; with exactly 30 the purchase goes through and leaves 0.
        if (int.Parse(lb_AcornBtn.text) > UserData.data.Acorn)
        {
            OnAcorn();
            return;
        }
        UserData.data.Acorn -= int.Parse(lb_AcornBtn.text);
        // The new balance is saved before the item is granted.
        Singleton<GameManager>.Instance.SaveInt("Acorn", UserData.data.Acorn);

        switch (itemNumber)
        {
            case 1:
                UserData.data.SpecialItem1 += itemAmount;
                // The saved key for each item is its ITEM_TYPE from the parsed item data, the same
                // string used below to find its HUD entry.
                Singleton<GameManager>.Instance.SaveInt(PARSINGDATA.ITEM_DATA.FIND(itemNumber).ITEM_TYPE,
                    UserData.data.SpecialItem1);
                break;
            case 2:
                UserData.data.SpecialItem2 += itemAmount;
                Singleton<GameManager>.Instance.SaveInt(PARSINGDATA.ITEM_DATA.FIND(itemNumber).ITEM_TYPE,
                    UserData.data.SpecialItem2);
                break;
            case 3:
                UserData.data.SpecialItem3 += itemAmount;
                Singleton<GameManager>.Instance.SaveInt(PARSINGDATA.ITEM_DATA.FIND(itemNumber).ITEM_TYPE,
                    UserData.data.SpecialItem3);
                break;
        }

        Analytics.LogEvent("Stage", $"Stage{GameData.stage:D4}", $"Buy_Item{itemNumber}");
        PopupManager.Instance.Hide(this);
        // The HUD count refresh is added to EventAnimation instead of running here. It finds the
        // HUD entry whose name equals the item's ITEM_TYPE.
        EventAnimation += () =>
        {
            ThreeMatchUI.Instance.specialItemList.Find(x =>
                    x.name == PARSINGDATA.ITEM_DATA.FIND(itemNumber).ITEM_TYPE)
                .SetAmount();
        };
    }

    public void UseItem()
    {
        // This relies on specialItemList being ordered by item id, so item 1 is at index 0.
        ThreeMatchUI.Instance.specialItemList[itemNumber - 1].UseItem();
        PopupManager.Instance.Hide(this);
    }
    public void OnAds()
    {
        if (OnAnimation)
            return;

        // The reward callback is registered before the ad is shown. It does not add to the stored
        // item count; it selects the item for one use and puts the match into the USEITEM state.
        AdxManager.SetReward(() =>
        {
            Analytics.LogEvent("Stage", $"Stage{GameData.stage:D4}", $"Ad_Item{itemNumber}");
            Singleton<MatchManager>.Instance.selectItem = ThreeMatchUI.Instance.specialItemList[itemNumber - 1].name;
            ThreeMatchUI.Instance.specialItemList[itemNumber - 1].On();
            Singleton<MatchManager>.Instance.SetCurrentState(GameState.USEITEM);
            GameData.adsItemCheck = true;
            PopupManager.Instance.Hide(this);
        });

        AdxManager.ShowRewardVideoAD();
    }

    public void OnAcorn()
    {
        // The shop's closing callback re-reads the balance so the top label reflects any acorns
        // bought there.
        ShopPopup popup = PopupManager.Instance.Show("ShopPopup") as ShopPopup;
        popup.Init(true);
        popup.EndEventAnimation = () =>
        {
            lb_AcornTop.text = UserData.data.Acorn.ToString();
        };
    }

    public override void OnCencel()
    {
        // Cancel is ignored while the popup is still animating.
        if (!OnAnimation)
            PopupManager.Instance.Hide(this);
    }
}
