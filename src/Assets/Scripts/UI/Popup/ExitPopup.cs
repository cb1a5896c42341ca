/*
 * Exit confirmation that shows a middle banner ad while open. It can open More Games or quit the
 * application, and it ignores every action while More Games is on screen.
 */
using UnityEngine;

public class ExitPopup : PopupInit
{

    [SerializeField]
    GameObject pb_MoreGame;
    public void Init()
    {
        AdxManager.ShowBanner(AdxManager.BannerType.Middle, true);
    }

    public void OnMoreGame()
    {
        if (MoreGame.IsShowing)
            return;

        // The banner is hidden before More Games is shown.
        AdxManager.ShowBanner(AdxManager.BannerType.Middle, false);
        Analytics.LogEvent("MORE_GAMES", "MORE_GAMES", "MORE_GAMES");
        MoreGame.Show(false, null);
    }

    public void OnYes()
    {
        if (MoreGame.IsShowing)
            return;

        BellaLio.BellaLio.ApplicationQuit();
    }

    public override void OnCencel()
    {
        if (MoreGame.IsShowing)
            return;

        // The banner is hidden even when the animation check below keeps the popup open.
        AdxManager.ShowBanner(AdxManager.BannerType.Middle, false);
        if (!OnAnimation)
            PopupManager.Instance.Hide(this);
    }
}
