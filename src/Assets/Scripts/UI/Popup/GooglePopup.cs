/*
 * Popup for the platform game service, with buttons that open the achievements and leaderboard
 * screens and a title that follows the current language.
 */
using UnityEngine;

public class GooglePopup : PopupInit
{
    [SerializeField]
    UILabel lb_Title;
    public void Init()
    {
        // Re-runs TitleInit when the language changes; it is also called once directly below.
        LocalizeEvent = () =>
        {
            TitleInit();
        };
        TitleInit();
    }

    public void TitleInit()
    {
        lb_Title.text = PARSINGDATA.FINDTEXT(90);
    }

    public void OnAchievement()
    {
        GameCenter.ShowAchievementsUI();
    }

    public void OnLeaderBoard()
    {
        GameCenter.ShowLeaderboardUI("YOUR_LEADERBOARD_ID");
    }

    public override void OnCencel()
    {
        if (!OnAnimation)
            PopupManager.Instance.Hide(this);
    }
}
