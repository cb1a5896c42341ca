/*
 * Stage failure result: it stops the music, plays the fail sound, shows stage and score, and plays
 * an NPC animation chain before the buttons appear. resultAnimation is true while the chain runs;
 * it blocks Restart and Cancel, and a click during it skips ahead. State_Complete advances the
 * chain on each finished Spine animation and ends by showing the buttons and hiding the NPC.
 * Restart returns to the match scene. Cancel returns to the world map and may show an interstitial
 * ad.
 */
using DG.Tweening;
using UnityEngine;
using Spine.Unity;
using Spine;

public class FailPopup : PopupInit
{

    [SerializeField]
    UILabel lb_StageNumber;
    [SerializeField]
    UILabel lb_Score;
    [SerializeField]
    GameObject lb_BG;

    [SerializeField]
    SkeletonAnimation resultNPC;
    [SerializeField]
    GameObject btnList;

    /// <summary>
    /// Set in Init and cleared when the chain ends or is skipped.
    /// </summary>
    bool resultAnimation;

    public void Init(int stageNumber, int score)
    {
        Singleton<AudioManager>.Instance.BGMStop();
        Singleton<AudioManager>.Instance.PlaySound("result_failed");
        // Localized text 57 followed by the stage number.
        lb_StageNumber.text = $"{PARSINGDATA.FINDTEXT(57)} {stageNumber}";
        lb_Score.text = score.ToString();
        resultAnimation = true;

        btnList.SetActive(false);
        lb_BG.transform.localScale = Vector3.zero;
        // The background grows from zero to full size over 0.3 s with an overshoot ease.
        lb_BG.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);

        resultNPC.state.SetAnimation(0, "action_lose", false).TrackTime = 0;
        // Removing before adding keeps a single subscription even if Init runs more than once.
        resultNPC.state.Complete -= State_Complete;
        resultNPC.state.Complete += State_Complete;

        resultNPC.gameObject.SetActive(true);
    }

    private void State_Complete(TrackEntry trackEntry)
    {
        if (resultAnimation)
        {
            // Chain order is move_in, then action_lose, then move_out, then the final branch. Init
            // starts at action_lose, so a normal run plays action_lose, then move_out, then
            // finishes.
            if(trackEntry.Animation.Name == "move_in")
            {
                resultNPC.state.SetAnimation(0, "action_lose", false).TrackTime = 0;
                resultNPC.state.Complete -= State_Complete;
                resultNPC.state.Complete += State_Complete;
            }
            else if (trackEntry.Animation.Name == "action_lose")
            {
                resultNPC.state.SetAnimation(0, "move_out", false).TrackTime = 0;
                resultNPC.state.Complete -= State_Complete;
                resultNPC.state.Complete += State_Complete;
            }
            else
            {
                btnList.SetActive(true);
                resultAnimation = false;
                // The track is reset to move_in and the handler is removed, leaving the NPC ready
                // for the next Init.
                resultNPC.state.SetAnimation(0, "move_in", false).TrackTime = 0;
                resultNPC.state.Complete -= State_Complete;

                resultNPC.gameObject.SetActive(false);
            }
        }
        else
        {
            // Reached after a skip: it ends the chain at once and also stops the background tween,
            // forcing the background to full size.
            resultNPC.state.SetAnimation(0, "move_in", false).TrackTime = 0;
            resultNPC.state.Complete -= State_Complete;

            resultNPC.gameObject.SetActive(false);

            btnList.SetActive(true);
            lb_BG.transform.DOKill();
            lb_BG.SetActive(true);
            lb_BG.transform.localScale = Vector3.one;
            resultAnimation = false;
        }
    }

    public void OnRestart()
    {
        if (resultAnimation)
            return;

        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
            EventAnimation += () =>
            {
                Singleton<GameManager>.Instance.CurrentSceneState = SceneState.THREEMATCH;
                Analytics.LogEvent("Stage", $"Stage{GameData.stage:D4}", "Fail_Retry");
            };
        }
    }

    public override void OnCencel()
    {
        if (resultAnimation)
            return;

        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
            EventAnimation += () =>
            {
                Analytics.LogEvent("Stage", $"Stage{GameData.stage:D4}", "Fail_Out");
                Singleton<GameManager>.Instance.CurrentSceneState = SceneState.WORLDMAP;
                

                // An interstitial is shown only when the ad counter has reached the threshold, the
                // player has no NoADS, and the stage is at least ADS_STAGE. The counter is then
                // reset to 0.
                if(VolatileData.adsCount >= GameSystemData.INTERSTITIAL_ADS &&
                    UserData.data.NoADS <= 0 &&
                    GameData.stage >= GameSystemData.ADS_STAGE)
                {
                    VolatileData.adsCount = 0;
                    AdxManager.ShowInterstitialAD();
                }
            };
        }
    }

    void SkipAnimation()
    {
        resultAnimation = false;
        TrackEntry track = resultNPC.state.GetCurrent(0);
        // Moving the track to 0.1 s before its end lets the current animation complete almost at
        // once. With resultAnimation now false, State_Complete takes the skip branch.
        track.TrackTime = track.AnimationEnd - 0.1f;
    }

    void Update()
    {
        // Any left click or touch while the result chain runs triggers the skip.
        if (resultAnimation && Input.GetMouseButtonDown(0))
        {
            SkipAnimation();
        }
    }
}
