/*
 * In-game pause popup with music, sound-effect and speed toggles, plus an exit to the world map.
 * The toggles mirror the options popup and save each change through GameManager.SaveInt. The speed
 * toggle also applies Time.timeScale and redraws only the speed label. Closing reactivates the
 * tutorial UI, while exiting hides the popup and defers the scene switch to the one-shot
 * EventAnimation callback.
 */
using UnityEngine;

public class PausePopup : PopupInit
{
    [SerializeField]
    private GameObject m_BGMGlow;

    [SerializeField]
    private GameObject m_SFXGlow;

    [SerializeField]
    private UILabel m_SpeedLabel;

    public void Init()
    {
        m_BGMGlow.SetActive((UserData.data.BGM == 0) ? true : false);
        m_SFXGlow.SetActive((UserData.data.SFX == 0) ? true : false);
        LocalizeInit();
    }

    private void LocalizeInit()
    {
        if (UserData.data.GameSpeed == (int)OPTION_SPEED_STATE.NORMAL)
        {
            m_SpeedLabel.text = string.Format("{0} : {1}", PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.GAME_SPEED_LOCALIZE_CODE), PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.NORMAL_LOCALIZE_CODE));
        }

        if (UserData.data.GameSpeed == (int)OPTION_SPEED_STATE.FAST)
        {
            m_SpeedLabel.text = string.Format("{0} : {1}", PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.GAME_SPEED_LOCALIZE_CODE), PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.FAST_LOCALIZE_CODE));
        }

        if (UserData.data.GameSpeed == (int)OPTION_SPEED_STATE.DOUBLE)
        {
            m_SpeedLabel.text = string.Format("{0} : {1}", PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.GAME_SPEED_LOCALIZE_CODE), PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.DOUBLE_SPEED_LOCALIZE_CODE));
        }
    }

    public void OnBGM()
    {
        UserData.data.BGM = (UserData.data.BGM == 0) ? 1 : 0;
        Singleton<GameManager>.Instance.SaveInt("BGM", UserData.data.BGM);
        Singleton<AudioManager>.Instance.BGMVolumeControl((UserData.data.BGM == 0) ? 0f : 1f);
        Init();
    }

    public void OnSFX()
    {
        UserData.data.SFX = (UserData.data.SFX == 0) ? 1 : 0;
        Singleton<GameManager>.Instance.SaveInt("SFX", UserData.data.SFX);
        Singleton<AudioManager>.Instance.SFXVolumeControl((UserData.data.SFX == 0) ? 0f : 1f);
        Init();
    }

    public override void OnCencel()
    {
        if (!OnAnimation)
        {
            // The tutorial UI is turned back on just before hiding, and only when no animation is
            // running.
            TutorialUI.Instance.gameObject.SetActive(true);
            PopupManager.Instance.Hide(this);
        }
    }

    public void OnSpeed()
    {
        UserData.data.GameSpeed = (UserData.data.GameSpeed + 1 >= (int)OPTION_SPEED_STATE.LIMIT_SPEED) ? 0 : UserData.data.GameSpeed + 1;
        Singleton<GameManager>.Instance.SaveInt("GameSpeed", UserData.data.GameSpeed);
        // Looks up the time scale by the new GameSpeed index, so OPTION_SPEED needs an entry for
        // each value from 0 to LIMIT_SPEED - 1.
        Time.timeScale = Constants.OPTION_SPEED[UserData.data.GameSpeed];
        LocalizeInit();
    }

    public void OnExit()
    {
        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);

            // Added after Hide is called. PopupInit.SetAnimation runs EventAnimation once when an
            // animation finishes, then clears it.
            EventAnimation += delegate ()
			{
				Singleton<GameManager>.Instance.CurrentSceneState = SceneState.WORLDMAP;
                WorldMapUI.Instance.FindMyPosition();

                // An interstitial is shown only when the counter has reached INTERSTITIAL_ADS,
                // NoADS is 0 or less, and the stage is at least ADS_STAGE. The counter resets to 0
                // when the ad is shown.
                if (VolatileData.adsCount >= GameSystemData.INTERSTITIAL_ADS && UserData.data.NoADS <= 0 && GameData.stage >= GameSystemData.ADS_STAGE)
                {
                    VolatileData.adsCount = 0;
                    AdxManager.ShowInterstitialAD();
                }
            };
        }
    }
}
