/*
 * Fills the shop popup's prebuilt ShopItem slots from the parsed in-app purchase data. The data
 * list is sorted by ORDER in place, and then each entry whose type is enabled in typeCheckList
 * goes to the next free slot until the slots run out. After filling, it re-enables the grid and
 * resets the scroll view, and on the first open only it sets up the ad bonus button for the Shop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopPopup : PopupInit
{
    public UIPanel pn_ScrollPanel;
    public UIScrollView sv_ScrollView;
    public UIGrid gr_ItemGrid;
    
    public List<ShopItem> shopItemList = new List<ShopItem>();
    public List<ShopItemTypeList> typeCheckList = new List<ShopItemTypeList>();

    /// <summary>
    /// Init defaults to a first open, while a direct call to Initialize defaults to a refresh that
    /// leaves the ad button as it is.
    /// </summary>
    public virtual void Init(bool isFirst = true)
    {
        Initialize(isFirst);
    }

    public virtual void Initialize(bool isFirst = false)
    {
        List<IAPParseData> IAP = PARSINGDATA.IAP_DATA.IAP_DATA;

        if(pn_ScrollPanel != null)
        {
            // The scroll panel takes the depth one above the popup's own panel, so NGUI draws the
            // items over the popup.
            pn_ScrollPanel.depth = GetComponent<UIPanel>().depth + 1;
        }
        
        // This sort reorders the shared parsed list itself, so every later reader of IAP_DATA sees
        // it in ORDER order.
        IAP.Sort(delegate (IAPParseData A, IAPParseData B) 
        {
            if (A.ORDER > B.ORDER) return 1;
            else if (A.ORDER < B.ORDER) return -1;
            else return 0;
        });

        int typecount = 0;

        for (int i = 0; i < IAP.Count; i++)
        {
            // Entries beyond the last slot are skipped; for example, 8 enabled entries and 6 slots
            // fill slots 0 to 5 and ignore the last two.
            if (shopItemList.Count > typecount)
            {
                string split = IAP[i].IAP_ITEM_TYPE;
                ShopItemTypeList typelist = typeCheckList.Find(x => x.type.ToString() == split);

                // A disabled type leaves typecount unchanged, so the next enabled entry fills the
                // same slot.
                if (typelist.isEnable)
                {
                    shopItemList[typecount].Init(IAP[i].IAP_ID, IAP[i].IAP_ITEM_TYPE, IAP[i].IAP_QTY1, IAP[i].IAP_QTY2, IAP[i].IAP_QTY3, IAP[i].IAP_QTY4, IAP[i].BONUS, IAP[i].IAP_PRICE, IAP[i].TAG_ICON);
                    typecount++;
                }
            }
        }
        
        if (gr_ItemGrid != null)
        {
            gr_ItemGrid.enabled = true;
        }

        if (sv_ScrollView != null)
        {
            pn_ScrollPanel.FirstReset();
            sv_ScrollView.ResetPosition();
        }

        //광고 버튼은 샵 오픈시 딱 한번만
        if (isFirst && ads_Button != null)
            ads_Button.Init("Shop", GameSystemData.ADS_REWARD, false, true);
    }

    public void OnYes()
    {
        Application.Quit();
    }

    public override void OnCencel()
    {
        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
        }
    }

    #region 광고보상 버튼 활성화

    public AdsBonusPanel ads_Button;

    #endregion

}
