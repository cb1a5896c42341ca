/*
 * Shows a pooled warning banner. It sets the localized text and restarts the Spine clip from time
 * zero, then slides Parent from startPos to endPos, holds for one second and slides back. When
 * this 2-second sequence completes, the banner returns itself to the UI pool.
 */
using DG.Tweening;
using UnityEngine;
using Spine.Unity;

public class Warning : MonoBehaviour
{
    [SerializeField]
    GameObject Parent;

    [SerializeField]
    Vector3 startPos;
    
    [SerializeField]
    Vector3 endPos;
   
    [SerializeField]
    SkeletonAnimation spine;

    [SerializeField]
    UILabel m_label;

    public void WarningInitialize()
    {
        m_label.text = PARSINGDATA.FINDTEXT(128);

        // Replays the skeleton's configured AnimationName once on track 0, starting from time
        // zero.
        var state = spine.state.SetAnimation(0, spine.AnimationName, false);
        state.TrackTime = 0.0f;

        var seq = DOTween.Sequence();
        
        Parent.transform.localPosition = startPos;

        seq.Append(Parent.transform.DOLocalMove(endPos, 0.5f).SetEase(Ease.OutBack));
        seq.AppendInterval(1.0f);
        seq.Append(Parent.transform.DOLocalMove(startPos, 0.5f).SetEase(Ease.InBack));
        seq.OnComplete(() => 
        {
            Singleton<ObjectPoolManager>.Instance.UI.Return(gameObject);
        });
    }
}
