/*
 * Holds one level goal: a code, a progress count and a target, shown as "count / max" with an icon
 * named after the code, where SCORE uses star01. MissionUpdate adds progress and plays a short
 * grow-and-shrink pulse. Once count reaches maxCount it pins the label to "max / max" and sets
 * isClear; count itself is not clamped.
 */
using DG.Tweening;
using UnityEngine;

public class Mission : MonoBehaviour
{
    [SerializeField]
    UISprite sr_Icon;
    public UILabel lb_Count;

    public string code;
    public int count;
    public int maxCount;

    public bool isClear = false;

    public void Initialize(string _code, int _count, bool isNotice = false)
    {
        string iconName = _code;

        isClear = false;
        code = _code;
        count = 0;
        maxCount = _count;
        lb_Count.color = Color.white;
        if (isNotice == false)
        {
            lb_Count.text = $"{count} / {maxCount}";
        }

        if (code == "SCORE")
        {
            iconName = "star01";
        }
        sr_Icon.spriteName = iconName;
    }

    public void Refresh()
    {
        lb_Count.text = $"{count} / {maxCount}";
    }

    public void MissionUpdate(int _count)
    {
        count += _count;
        lb_Count.text = $"{count} / {maxCount}";

        var seq = DOTween.Sequence();
        seq.Append(transform.DOScale(1.2f, 0.1f));
        seq.Insert(0.1f, transform.DOScale(1.0f, 0.1f));
        seq.OnComplete(()=> 
        {
            seq.Kill();
        });

        if (count >= maxCount)
        {
            lb_Count.text = $"{maxCount} / {maxCount}";
            isClear = true;
        }
    }
}
