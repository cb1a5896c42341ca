/*
 * Offers a continue after a failed stage: extra moves for acorns or for a rewarded ad. Both paths
 * increment GameData.continued, hide the popup, and queue adding CONTINUE_MOVE moves and calling
 * EndMatchingProcess(true). Declining queues the FAILED match state instead. As in the buy popup,
 * the price is read back from the button label.
 */
using DG.Tweening;
using UnityEngine;

public class ContinuePopup : PopupInit
{
    [SerializeField]
    UILabel lb_moveText;
    [SerializeField]
    UILabel lb_AcornBtn;
    [SerializeField]
    UILabel lb_AcornTop;
    [SerializeField]
    GameObject adFreeGlow;

    public void Init(int count, bool alreadyAds)
    {
        // The move label is localized text 75 followed by "+" and the configured move count.
        lb_moveText.text = $"{PARSINGDATA.FINDTEXT(75)} +{GameSystemData.CONTINUE_MOVE}";
        lb_AcornTop.text = UserData.data.Acorn.ToString();
        lb_AcornBtn.text = GameSystemData.CONTINUE_GOLD.ToString();
        // The glow is shown only when alreadyAds is true.
        adFreeGlow.SetActive(alreadyAds);
    }

    public void BuyContinue()
    {
        if (OnAnimation)
            return;

        // If the label price is above the balance, the shop opens and the continue is not applied.
        if (int.Parse(lb_AcornBtn.text) > UserData.data.Acorn)
        {
            OnAcorn();
            return;
        }
        // The continue counter goes up before the acorns are deducted and saved.
        GameData.continued++;
        UserData.data.Acorn -= int.Parse(lb_AcornBtn.text);
        Singleton<GameManager>.Instance.SaveInt("Acorn", UserData.data.Acorn);

        PopupManager.Instance.Hide(this);
        // The moves and the match resume are queued on EventAnimation, so they are not applied
        // directly in this handler.
        EventAnimation += () =>
        {
            ThreeMatchUI.Instance.AddMove(GameSystemData.CONTINUE_MOVE);
            Singleton<MatchManager>.Instance.EndMatchingProcess(true);
        };
        Analytics.LogEvent("Stage", $"Stage{GameData.stage:D4}", "Continue");
    }

    public void AdsContinue()
    {
        if (OnAnimation)
            return;

        // The continue is granted only inside the reward callback.
        AdxManager.SetReward(() =>
        {
            GameData.continued++;
            PopupManager.Instance.Hide(this);
            EventAnimation += () =>
            {
                ThreeMatchUI.Instance.AddMove(GameSystemData.CONTINUE_MOVE);
                Singleton<MatchManager>.Instance.EndMatchingProcess(true);
            };
        });

        AdxManager.ShowRewardVideoAD();
        // This event is logged when the ad is requested, whether or not the reward callback later
        // runs.
        Analytics.LogEvent("Stage", $"Stage{GameData.stage:D4}", "ContinueADS");
    }

    public void OnAcorn()
    {
        ShopPopup popup = PopupManager.Instance.Show("ShopPopup") as ShopPopup;
        popup.Init(true);
        popup.EndEventAnimation = () =>
        {
            lb_AcornTop.text = UserData.data.Acorn.ToString();
        };
    }

    public override void OnCencel()
    {
        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
            EventAnimation += () =>
            {
                
                    // Closing without continuing moves the match into the FAILED state.
                    Singleton<MatchManager>.Instance.SetCurrentState(GameState.FAILED);
            };
        }
    }
}
