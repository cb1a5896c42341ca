/*
 * Base class for popups that plays a DOTween show or hide animation on the Parent transform, sets
 * the NGUI panel depth and fills localized labels. OnAnimation acts as a lock: SetAnimation sets
 * it and clears it when the tween completes, and subclasses check it before hiding. EventAnimation
 * is a one-shot callback run when an animation ends. StartEventAnimation and EndEventAnimation are
 * one-shot callbacks run right after Show or Hide starts. Labels are refreshed on every enable,
 * followed by LocalizeEvent.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupInit : MonoBehaviour
{
    private UIPanel panel;

    public GameObject Parent;

    public Action EventAnimation;

    public Action StartEventAnimation;

    public Action EndEventAnimation;

    public Action LocalizeEvent;

    [HideInInspector]
    public bool OnAnimation;

    [Space(5f)]
    [HeaderAttribute("애니메이션 타입")]
    [SerializeField]
    private PopupAnimationType ShowAnimationType;

    [SerializeField]
    private PopupAnimationType HideAnimationType;

    [Space(5f)]
    [HeaderAttribute("애니메이션 시작좌표 끝좌표")]
    [SerializeField]
    private Vector3 StartPos;

    [SerializeField]
    private Vector3 EndPos;
    

    [Space(5f)]
    [HeaderAttribute("팝업 기본 뎁스")]
    [SerializeField]
    private int depth;

    [Space(5f)]
    [HeaderAttribute("애니메이션 속도")]
    [SerializeField]
    private float AnimationSpeed = 1f;

    [Space(5f)]
    [HeaderAttribute("로컬라이징 리스트")]
    [SerializeField]
    private List<PopupLocalize> localizeList = new List<PopupLocalize>();

    public int _depth
    {
        get
        {
            return depth;
        }
        set
        {
            depth = value;
        }
    }

    /// <summary>
    /// Runs on each activation, so the texts follow the current language whenever the popup is
    /// shown.
    /// </summary>
    private void OnEnable()
    {
        SetLocalize();
    }

    public void SetLocalize()
    {
        foreach (var popup in localizeList)
        {
            popup.label.text = PARSINGDATA.FINDTEXT(popup.localizeNumber);
        }

        if (LocalizeEvent != null)
        {
            LocalizeEvent();
        }
    }

    /// <summary>
    /// StartEventAnimation fires once right after the show animation starts, not when it ends, and
    /// is then cleared.
    /// </summary>
    public virtual void ShowInitialize()
    {
        Show();
        if (StartEventAnimation != null)
        {
            StartEventAnimation();
            StartEventAnimation = null;
        }
    }

    public virtual void HideInitialize()
    {
        Hide();
        if(EndEventAnimation != null)
        {
            EndEventAnimation();
            EndEventAnimation = null;
        }
    }

    public virtual void OnClick()
    {

    }

    public virtual void OnCencel()
    {

    }

    public void Show()
    {
        // The object is activated before animating so the tween can run. If an animation is
        // already in progress SetAnimation returns early, but the activation and depth still
        // apply.
        gameObject.SetActive(true);
        SetAnimation(ShowAnimationType);
        SetDepth(depth);
    }

    public void Hide()
    {
        SetAnimation(HideAnimationType, true);
    }

    private void SetDepth(int depth)
    {
        // The UIPanel lookup is cached on first use.
        if (panel == null)
        {
            panel = GetComponent<UIPanel>();
        }

        panel.depth = depth;
    }

    private void SetAnimation(PopupAnimationType type, bool isHide = false)
    {
        // Prevents overlapping tweens; a second request while one is running is dropped, together
        // with its hide flag.
        if(OnAnimation)
        {
            return;
        }

        OnAnimation = true;

        Sequence sq = DOTween.Sequence();

        switch (type)
        {
            case PopupAnimationType.MOVE:
            case PopupAnimationType.BACKMOVE:

                Parent.transform.localScale = Vector3.one;
                // MOVE runs from StartPos to EndPos with OutBack, and BACKMOVE runs from EndPos
                // back to StartPos with InBack. Both reset scale to 1.
                Parent.transform.localPosition = (type == PopupAnimationType.MOVE) ? StartPos : EndPos;

                sq.Append(Parent.transform.DOLocalMove((type == PopupAnimationType.MOVE) ? EndPos : StartPos, AnimationSpeed).SetEase((type == PopupAnimationType.MOVE) ? Ease.OutBack : Ease.InBack)).OnComplete(delegate ()
                {
                    if (EventAnimation != null)
                    {
                        EventAnimation();
                        EventAnimation = null;
                    }

                    // After a Hide the object is deactivated here, at the end of the tween; after
                    // a Show it stays active.
                    gameObject.SetActive(!isHide);
                    OnAnimation = false;
                });

                break;

            case PopupAnimationType.UPSCALE:
            case PopupAnimationType.DOWNSCALE:
                Parent.transform.localPosition = Vector3.zero;
                // UPSCALE grows from 0 to 1 with OutBack and DOWNSCALE shrinks from 1 to 0 with
                // InBack, both centred at local zero.
                Parent.transform.localScale = (type == PopupAnimationType.UPSCALE) ? Vector3.zero : Vector3.one;

                sq.Append(Parent.transform.DOScale((type == PopupAnimationType.UPSCALE) ? Vector3.one : Vector3.zero, AnimationSpeed).SetEase((type == PopupAnimationType.UPSCALE) ? Ease.OutBack : Ease.InBack)).OnComplete(delegate ()
                {
                    if (EventAnimation != null)
                    {
                        EventAnimation();
                        EventAnimation = null;
                    }

                    gameObject.SetActive(!isHide);
                    OnAnimation = false;
                });

                break;
            default:
                // Any other type snaps to StartPos and finishes immediately, running
                // EventAnimation synchronously.
                Parent.transform.localPosition = StartPos;

                if (EventAnimation != null)
                {
                    EventAnimation();
                    EventAnimation = null;
                }

                gameObject.SetActive(!isHide);
                OnAnimation = false;
                break;
        }
    }

    [Serializable]
    private class PopupLocalize
    {
        public string tooltip;
        public UILabel label;

        public int localizeNumber;
    }
}
