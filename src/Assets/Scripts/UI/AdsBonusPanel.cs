/*
 * A bonus button that shows an acorn amount and plays a rewarded video when pressed. Init stores
 * the type and amount, shows the glow only after an ad was watched, and runs the scale tween only
 * when no ad was watched and tweening is requested. OnClickAds logs an analytics event chosen by
 * type, then shows a video whose callback adds the acorns, saves them, refreshes the world map UI
 * and opens a reward popup.
 */
using UnityEngine;

public class AdsBonusPanel : MonoBehaviour
{
    [SerializeField]
    UILabel amount;

    [SerializeField]
    GameObject glow;

    [SerializeField]
    TweenScale tween;

    public int acorn;

    public string type;

    public void Init(string type, int amount, bool alreadyAds, bool tweening)
    {
        acorn = amount;

        this.amount.text = string.Format("x {0}", amount);
        this.type = type;
        glow.gameObject.SetActive(alreadyAds);
        // Once the bonus was watched the tween stays off whatever tweening says; for example,
        // Init(type, 50, true, true) leaves it disabled.
        tween.enabled = alreadyAds ? false : tweening;
    }

    public void OnClickAds()
    {
        if (type == "Result")
        {
            Analytics.LogEvent("Stage", string.Format("Stage{0:D4}", GameData.stage), "Ad_bonus");
            
        }
        else if (type == "Shop")
        {
            Analytics.LogEvent("FREE_GOLD", "Shop", "Shop");
        }

        AdxManager.SetReward(() =>
        {
            UserData.data.Acorn += acorn;

            Singleton<GameManager>.Instance.SaveInt("Acorn", UserData.data.Acorn);

            // Re-running Init with alreadyAds true turns the glow on and stops the tween, which
            // marks this panel's bonus as taken.
            Init(type, acorn, true, false);
            WorldMapUI.Instance.SetWorldMapUI();

            var popup = PopupManager.Instance.Show("RewardPopup") as RewardPopup;
            popup.Init(0, string.Format("{0} x {1}", PARSINGDATA.FINDTEXT(44), acorn));
        });

        AdxManager.ShowRewardVideoAD();
    }
}
