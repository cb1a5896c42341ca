/*
 * Displays a given message and closes on cancel once its animation is done.
 */
using UnityEngine;

public class NoticePopup : PopupInit
{
    [SerializeField]
    UILabel context;
    public void Init(string text)
    {
        context.text = text;
    }

    public override void OnCencel()
    {
        if (!OnAnimation)
            PopupManager.Instance.Hide(this);
    }
}
