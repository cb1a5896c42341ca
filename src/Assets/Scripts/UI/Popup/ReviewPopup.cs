/*
 * Review prompt that opens the store page, then closes itself unless it is mid-animation.
 */
using UnityEngine;

public class ReviewPopup : PopupInit
{
    public void OnReview()
    {
        Application.OpenURL(Constants.MARKET_URL);
        OnCencel();
    }

    public override void OnCencel()
    {
        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
        }
    }
}
