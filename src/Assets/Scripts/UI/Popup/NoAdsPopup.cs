/*
 * Shop popup that only forwards Init to the shared ShopPopup initialization.
 */
using UnityEngine;

public class NoAdsPopup : ShopPopup
{
    public override void Init(bool isFirst = true)
    {
        Initialize(isFirst);
    }
}
