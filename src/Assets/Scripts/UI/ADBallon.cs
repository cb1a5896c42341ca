/*
 * A pooled world-map balloon that tweens into place over GameSystemData.BALLOON_TIME and checks
 * its scene every fixed update, returning itself to the UI pool once the scene is no longer the
 * world map. A click returns it to the pool at once, registers a reward callback and then shows a
 * rewarded video. The callback adds one SpecialItem3, saves it and opens a reward popup.
 */
using UnityEngine;
using System.Collections;

public class ADBallon : MonoBehaviour
{
    [SerializeField]
    TweenPosition tweenPos;

    public void Init()
    {
        tweenPos.duration = GameSystemData.BALLOON_TIME;
        // Rewinding before playing makes a reused pooled balloon start its move from the tween's
        // beginning.
        tweenPos.ResetToBeginning();
        tweenPos.PlayForward();

        StartCoroutine(CoUpdate());
    }

    public void Destroy()
    {
        Singleton<ObjectPoolManager>.Instance.UI.Return(gameObject);
    }

    public void OnClick()
    {
        Analytics.LogEvent("FREE_ITEM", "FREE_ITEM", "FREE_ITEM");
        Singleton<ObjectPoolManager>.Instance.UI.Return(gameObject);

        // The reward callback is registered before the video is requested, so it is set by the
        // time ShowRewardVideoAD runs.
        AdxManager.SetReward(() =>
        {
            UserData.data.SpecialItem3++;
            Singleton<GameManager>.Instance.SaveInt("ITEM3", UserData.data.SpecialItem3);
            var popup = PopupManager.Instance.Show("RewardPopup") as RewardPopup;
            popup.Init(3, string.Format("{0} x 1", PARSINGDATA.FINDTEXT(118)));
        });

        AdxManager.ShowRewardVideoAD();
    }

    IEnumerator CoUpdate()
    {
        while (true)
        {
            if(Singleton<GameManager>.Instance.CurrentSceneState != SceneState.WORLDMAP)
            {
                Singleton<ObjectPoolManager>.Instance.UI.Return(gameObject);
                yield break;
            }

            yield return new WaitForFixedUpdate();
        }
    }
}
