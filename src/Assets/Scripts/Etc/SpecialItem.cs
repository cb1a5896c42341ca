/*
 * Drives one special-item button in a match-three screen, identified by its GameObject name ITEM1,
 * ITEM2 or ITEM3. UseItem reacts to a tap according to the MatchManager state. In the tutorial it
 * only selects the item the tutorial expects. Otherwise it opens a buy popup when the item is
 * ad-free or out of stock, selects it and enters USEITEM, or toggles or switches the current
 * selection. On and Off refresh the count label from UserData and show or hide the selection
 * particle.
 */
using UnityEngine;

public class SpecialItem : MonoBehaviour
{
    #region  Inspector
    [SerializeField] UILabel lb_Amount;
    [SerializeField] GameObject selectionParticle;
    public UISprite sr_freeLabel;
    #endregion

    /// <summary>
    /// When true and the state is READY, a tap opens the ad-free buy popup instead of using the
    /// item, and the flag is then cleared.
    /// </summary>
    public bool adsFree;

    /// <summary>
    /// Shows the free label exactly when the item is ad-free.
    /// </summary>
    public void Init(bool adFree = false)
    {
        adsFree = adFree;
        sr_freeLabel.gameObject.SetActive(adFree);
    }
    
    public void On()
    {
        SetAmount();
        selectionParticle.SetActive(true);
    }

    public void Off()
    {
        SetAmount();
        selectionParticle.SetActive(false);
    }

    public void UseItem()
    {
        // Taps are ignored in auto mode or while adsItemCheck is set.
        if (GameManager.Instance.Auto)
            return;

        if (GameData.adsItemCheck)
            return;

        if (MatchManager.Instance.GetCurrentState() == GameState.TUTORIAL)
        {
            // Only the item whose name matches the current tutorial event responds; it advances
            // the tutorial and moves to ITEMTUTORIAL.
            if (TutorialUI.Instance.GetCurrentTutorialEvent() == name)
            {
                MatchManager.Instance.selectItem = name;
                On();
                TutorialUI.Instance.DeleteMaskAll();
                TutorialUI.Instance.tutorialIndex++;
                MatchManager.Instance.SetCurrentState(GameState.ITEMTUTORIAL);
                AudioManager.Instance.PlaySound("item_activated");
            }
        }
        else
        {
            // This branch runs before the stock check, so the popup opens even when the player
            // still owns the item. Calling Init(false) afterwards hides the label, so the next tap
            // takes the normal path.
            if (adsFree && MatchManager.Instance.GetCurrentState() == GameState.READY)
            {
                MatchManager.Instance.SetCurrentState(GameState.READY);
                ThreeMatchUI.Instance.AllSpecialItemActive(false);

                var item = PARSINGDATA.ITEM_DATA.FIND(name);
                var buyItemPopup = (BuyItemPopup)PopupManager.Instance.Show("BuyItemPopup");
                buyItemPopup.Init(item.ITEM_ID, PARSINGDATA.FINDTEXT(item.NAME_TXT_ID), PARSINGDATA.FINDTEXT(item.DESC_TXT_ID), item.ITEM_PRICE,
                    item.GAIN_CNT, adsFree);
                adsFree = false;
                Init(adsFree);
                return;
            }
            else if (MatchManager.Instance.GetCurrentState() == GameState.READY ||
                     MatchManager.Instance.GetCurrentState() == GameState.USEITEM)
            {
                // Out of stock: return to READY, turn every item off and offer the paid popup.
                if (!UseItemCheck())
                {
                    MatchManager.Instance.SetCurrentState(GameState.READY);
                    ThreeMatchUI.Instance.AllSpecialItemActive(false);

                    var item = PARSINGDATA.ITEM_DATA.FIND(name);
                    var buyItemPopup = (BuyItemPopup)PopupManager.Instance.Show("BuyItemPopup");

                    buyItemPopup.Init(item.ITEM_ID, PARSINGDATA.FINDTEXT(item.NAME_TXT_ID), PARSINGDATA.FINDTEXT(item.DESC_TXT_ID),
                        item.ITEM_PRICE, item.GAIN_CNT, false);
                    return;
                }
            }

            if (MatchManager.Instance.GetCurrentState() == GameState.READY)
            {
                MatchManager.Instance.selectItem = name;
                On();
                MatchManager.Instance.SetCurrentState(GameState.USEITEM);
                AudioManager.Instance.PlaySound("item_activated");
            }
            else if (MatchManager.Instance.GetCurrentState() == GameState.USEITEM)
            {
                // Tapping the selected item again deselects it and returns to READY. Tapping a
                // different item switches the selection and stays in USEITEM.
                if (MatchManager.Instance.selectItem == name)
                {
                    MatchManager.Instance.selectItem = null;
                    ThreeMatchUI.Instance.AllSpecialItemActive(false);
                    MatchManager.Instance.SetCurrentState(GameState.READY);
                }
                else
                {
                    MatchManager.Instance.selectItem = name;
                    ThreeMatchUI.Instance.AllSpecialItemActive(false);
                    On();
                }

                AudioManager.Instance.PlaySound("item_activated");
            }
        }
    }

    public void SetAmount()
    {
        // Names other than the three handled here leave the label unchanged.
        if (name == "ITEM1")
        {
            lb_Amount.text = UserData.data.SpecialItem1.ToString();
        }

        if (name == "ITEM2")
        {
            lb_Amount.text = UserData.data.SpecialItem2.ToString();
        }

        if (name == "ITEM3")
        {
            lb_Amount.text = UserData.data.SpecialItem3.ToString();
        }
    }

    public bool UseItemCheck()
    {
        // Returns true only for a matching name with a count of at least 1. For example, ITEM2
        // with SpecialItem2 = 0 returns false, and any other name returns false.
        if (name == "ITEM1" && UserData.data.SpecialItem1 >= 1)
            return true;

        if (name == "ITEM2" && UserData.data.SpecialItem2 >= 1)
            return true;

        if (name == "ITEM3" && UserData.data.SpecialItem3 >= 1)
            return true;

        return false;
    }
}
