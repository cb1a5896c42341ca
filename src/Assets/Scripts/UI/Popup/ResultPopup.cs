/*
 * Plays the stage-clear result sequence and then hands control to the next scene. Init fills and
 * hides the labels and buttons, then starts the star animation picked by the star count and the
 * NPC's "move_in" animation. When the star animation completes, the labels appear and the ad bonus
 * panel slides in. The NPC handler chains move_in, action_win and move_out, then shows the button
 * list and may open the review popup. The resultAnimation flag blocks the next, restart and cancel
 * buttons until the sequence ends or a click skips it.
 */
using DG.Tweening;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

public class ResultPopup : PopupInit
{
    [SerializeField]
    private UIPanel pn_depth;

    [SerializeField]
    private SkeletonAnimation resultNPC;

    [SerializeField]
    private UILabel lb_StageNumber;

    [SerializeField]
    private UILabel lb_Score;

    [SerializeField]
    private UILabel lb_Acron;

    [SerializeField]
    private GameObject btn_List;

    [SerializeField]
    private GameObject ads_BtnList;

    [SerializeField]
    private GameObject btn_Glow;

    /// <summary>
    /// True while the sequence plays; it gates the button handlers and the skip check in Update,
    /// and decides whether completion handlers tween or snap the ad panel.
    /// </summary>
    private bool resultAnimation;

    private int star;

    [SerializeField]
    private List<SkeletonAnimation> resultAnim = new List<SkeletonAnimation>();

    public void Init(int stageNumber, int score, int star, int acron)
    {
        Singleton<AudioManager>.Instance.BGMStop(0);
        Singleton<AudioManager>.Instance.PlaySound("result_success");

        resultAnimation = true; 

        // Draws this panel one depth above the popup's base depth.
        pn_depth.depth = _depth + 1;
        lb_StageNumber.text = string.Format("{0} {1}", PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.STAGE_LOCALIZE_CODE), stageNumber);
        lb_Score.text = score.ToString();
        lb_Acron.text = acron.ToString();
        this.star = star;

        // Everything is hidden here and revealed later by the completion handlers; the ad panel is
        // reset to zero so it can move to -265 again.
        lb_StageNumber.gameObject.SetActive(false);
        resultNPC.gameObject.SetActive(false);
        lb_Score.gameObject.SetActive(false);
        lb_Acron.transform.parent.gameObject.SetActive(false);
        btn_List.SetActive(false);
        ads_BtnList.SetActive(false);
        ads_BtnList.transform.localPosition = Vector3.zero;

        for (int i = 0; i < resultAnim.Count; i++)
        {
            resultAnim[i].gameObject.SetActive(false);
        }

        resultAnim[star - 1].gameObject.SetActive(true);
        // Restarts whatever entry is already on track 0; this relies on the skeleton having an
        // animation set there.
        resultAnim[star - 1].state.GetCurrent(0).TrackTime = 0f;
        // Removing before adding keeps one subscription across repeated Init calls; otherwise
        // sounds and reveals would fire once per earlier opening.
        resultAnim[star - 1].state.Complete -= State_Complete;
        resultAnim[star - 1].state.Event -= State_Event;
        resultAnim[star - 1].state.Complete += State_Complete;
        resultAnim[star - 1].state.Event += State_Event;

        resultNPC.state.SetAnimation(0, "move_in", false).TrackTime = 0f;
        resultNPC.state.Complete -= NPCState_Complete;
        resultNPC.state.Complete += NPCState_Complete;
        resultNPC.gameObject.SetActive(true);
        // The glow is shown only when GameData.stage is at or past Constants.MAX_STAGE.
        btn_Glow.SetActive(GameData.stage >= Constants.MAX_STAGE);
    }

    /// <summary>
    /// Event names other than these three are ignored.
    /// </summary>
    private void State_Event(TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == "sound_01")
        {
            Singleton<AudioManager>.Instance.PlaySound("score1");
        }

        if (e.Data.Name == "sound_02")
        {
            Singleton<AudioManager>.Instance.PlaySound("score2");
        }

        if (e.Data.Name == "sound_03")
        {
            Singleton<AudioManager>.Instance.PlaySound("score3");
        }
    }

    private void State_Complete(TrackEntry trackEntry)
    {
        lb_StageNumber.gameObject.SetActive(true);
        lb_Score.gameObject.SetActive(true);
        lb_Acron.transform.parent.gameObject.SetActive(true);

        ads_BtnList.SetActive(true);
        ads_BtnList.GetComponent<AdsBonusPanel>().Init("Result", GameSystemData.ADS_REWARD, false, true);
        // A cleared flag means the sequence was skipped, so the panel snaps into place and the
        // buttons appear at once; DOKill stops any move still running.
        if (!resultAnimation)
        {
            btn_List.SetActive(true);
            ads_BtnList.transform.DOKill();
            ads_BtnList.transform.localPosition = Vector3.up * -265f;
        }
        else
        {
            ads_BtnList.transform.DOLocalMove(Vector3.up * -265f, 0.5f).SetEase(Ease.OutBack);
        }
    }

    private void NPCState_Complete(TrackEntry trackEntry)
    {
        if (resultAnimation)
        {
            // Each handled completion queues the next NPC animation, giving move_in, then
            // action_win, then move_out, then the final branch.
            if (trackEntry.Animation.Name == "move_in")
            {
                resultNPC.state.SetAnimation(0, "action_win", false).TrackTime = 0f;

                resultNPC.state.Complete -= NPCState_Complete;
                resultNPC.state.Complete += NPCState_Complete;
            }
            else if(trackEntry.Animation.Name == "action_win")
            {
                resultNPC.state.SetAnimation(0, "move_out", false).TrackTime = 0f;

                resultNPC.state.Complete -= NPCState_Complete;
                resultNPC.state.Complete += NPCState_Complete;
            }
            else
            {
                // Resets the NPC to move_in for the next opening, then unsubscribes so that
                // entry's completion cannot re-enter this chain.
                resultNPC.state.SetAnimation(0, "move_in", false).TrackTime = 0f;
                resultNPC.state.Complete -= NPCState_Complete;
                resultNPC.gameObject.SetActive(false);

                // Asks for a review once: Review is set to 1 and saved, so later clears past
                // REVIEW_STAGE skip this.
                if (UserData.data.Review <= 0 && UserData.data.Stage > GameSystemData.REVIEW_STAGE)
                {
                    UserData.data.Review = 1;
                    Singleton<GameManager>.Instance.SaveInt("Review", UserData.data.Review);
                    PopupManager.Instance.Show("ReviewPopup");
                }

                btn_List.SetActive(true);
                resultAnimation = false;
            }
        }
        else
        {
            // Reached after SkipAnimation has cleared the flag; this branch finishes everything
            // the normal chain would, including the reveal done in State_Complete.
            resultNPC.state.SetAnimation(0, "move_in", false).TrackTime = 0f;
            resultNPC.state.Complete -= NPCState_Complete;
            resultNPC.gameObject.SetActive(false);
            lb_StageNumber.gameObject.SetActive(true);
            lb_Score.gameObject.SetActive(true);
            lb_Acron.transform.parent.gameObject.SetActive(true);

            ads_BtnList.SetActive(true);
            ads_BtnList.transform.DOKill();
            ads_BtnList.transform.localPosition = Vector3.up * -265f;
            ads_BtnList.GetComponent<AdsBonusPanel>().Init("Result", GameSystemData.ADS_REWARD, false, true);

            if (UserData.data.Review <= 0 && UserData.data.Stage > GameSystemData.REVIEW_STAGE)
            {
                UserData.data.Review = 1;
                Singleton<GameManager>.Instance.SaveInt("Review", UserData.data.Review);
                PopupManager.Instance.Show("ReviewPopup");
            }
            
            btn_List.SetActive(true);
            resultAnimation = false;
        }
    }

    public void OnNextStage()
    {
        if (resultAnimation)
        {
            return;
        }

        // OnAnimation guards against acting while the popup's own animation runs; the scene change
        // is added to EventAnimation rather than run here.
        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
            
            EventAnimation += delegate ()
            {
                Singleton<GameManager>.Instance.Level++;

                Singleton<GameManager>.Instance.CurrentSceneState = SceneState.THREEMATCH;
            };
        }
    }

    public void OnRestart()
    {
        if (resultAnimation)
        {
            return;
        }

        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
            EventAnimation += delegate ()
            {
                // The stage is zero-padded to four digits, so stage 7 logs "Stage0007".
                Analytics.LogEvent("Stage", string.Format("Stage{0:D4}", GameData.stage), "Clear_Retry");
                Singleton<GameManager>.Instance.CurrentSceneState = SceneState.THREEMATCH;
            };
        }
    }

    public override void OnCencel()
    {
        if (resultAnimation)
        {
            return;
        }

        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
            EventAnimation += delegate ()
            {
                Analytics.LogEvent("Stage", string.Format("Stage{0:D4}", GameData.stage), "Clear_Out");
				Singleton<GameManager>.Instance.CurrentSceneState = SceneState.WORLDMAP;
                // The interstitial needs the ad counter at INTERSTITIAL_ADS or more, no NoADS
                // purchase, and a stage at or past ADS_STAGE; the counter is reset when it shows.
                if (VolatileData.adsCount >= GameSystemData.INTERSTITIAL_ADS && UserData.data.NoADS <= 0 && GameData.stage >= GameSystemData.ADS_STAGE)
                {
                    VolatileData.adsCount = 0;
                    AdxManager.ShowInterstitialAD();
                }
            };
        }
    }

    private void SkipAnimation()
    {
        // The flag is cleared first so that the completion handlers take their skip branches.
        resultAnimation = false;
        // Detaching State_Event stops score sounds for the rest of this animation; Init
        // re-attaches it.
        resultAnim[star - 1].state.Event -= State_Event;
        // Jumping to 0.1 seconds before the end rather than past it lets both tracks still
        // complete and raise their Complete handlers.
        resultAnim[star - 1].state.GetCurrent(0).TrackTime = resultAnim[star - 1].state.GetCurrent(0).AnimationEnd - 0.1f;
        resultNPC.state.GetCurrent(0).TrackTime = resultNPC.state.GetCurrent(0).AnimationEnd - 0.1f;
    }

    private void Update()
    {
        if (resultAnimation)
        {
            // Any left click or primary touch skips the sequence, and it can skip only once
            // because SkipAnimation clears the flag.
            if (Input.GetMouseButtonDown(0))
            {
                SkipAnimation();
            }
        }
    }
}
