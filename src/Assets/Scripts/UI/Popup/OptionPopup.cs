/*
 * Options popup that shows and toggles the music, sound-effect and game-speed settings. These
 * settings live in UserData.data and are saved through GameManager.SaveInt. The popup also runs
 * GameCenter login, cloud save and cloud load. Each toggle handler flips or cycles its setting,
 * saves it, then calls Init to redraw the glows and labels. Login, save and load share the isLoad
 * flag, so a tap while one of these asynchronous flows is pending returns at once, and each
 * callback branch clears the flag when it ends.
 */
using UnityEngine;

public class OptionPopup : PopupInit
{
    [SerializeField]
    private GameObject m_BGMGlow;

    [SerializeField]
    private GameObject m_SFXGlow;

    [SerializeField]
    private UILabel m_LoginLabel;

    [SerializeField]
    private UILabel m_SpeedLabel;

    private bool isLoad;

    public void Init()
    {
        // Because the flag is reset here, any call to Init clears the busy flag, including the
        // redraw after each toggle.
        isLoad = false;

        // A glow is shown when the setting is 0, which OnBGM and OnSFX map to volume 0f, so the
        // glow marks a muted channel.
        m_BGMGlow.SetActive((UserData.data.BGM == 0) ? true : false);
        m_SFXGlow.SetActive((UserData.data.SFX == 0) ? true : false);
        AnotherInit();
        // The handler is assigned rather than added, so repeated Init calls keep a single handler.
        // PopupInit.SetLocalize invokes it on each OnEnable, which re-reads the login and speed
        // texts in the current language.
        LocalizeEvent = delegate ()
        {
            AnotherInit();
        };
    }

    public void AnotherInit()
    {
        if (!GameCenter.Authenticated)
        {
            m_LoginLabel.text = PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.NOT_LOGIN_LOCALIZE_CODE);
        }
        else
        {
            m_LoginLabel.text = PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOGIN_ED_LOCALIZE_CODE);
        }

        // These are three separate checks. A GameSpeed that matches none of NORMAL, FAST or DOUBLE
        // leaves the previous speed text in place.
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

    public void OnSpeed()
    {
        // Cycles through 0 to LIMIT_SPEED - 1. At GameSpeed = LIMIT_SPEED - 1 the sum equals
        // LIMIT_SPEED and the value wraps to 0. Unlike the pause popup, this does not set
        // Time.timeScale.
        UserData.data.GameSpeed = (UserData.data.GameSpeed + 1 >= (int)OPTION_SPEED_STATE.LIMIT_SPEED) ? 0 : UserData.data.GameSpeed + 1;
        Singleton<GameManager>.Instance.SaveInt("GameSpeed", UserData.data.GameSpeed);
        Init();
    }

    public void OnBGM()
    {
        // Flips between 0 and 1 and saves the result. It then applies volume 1f for 1 or 0f for 0
        // before Init redraws the glow.
        UserData.data.BGM = (UserData.data.BGM == 0) ? 1 : 0;
        Singleton<GameManager>.Instance.SaveInt("BGM", UserData.data.BGM);
        Singleton<AudioManager>.Instance.BGMVolumeControl((UserData.data.BGM == 0) ? 0f : 1f);
        Init();
    }

    public void OnSFX()
    {
        // Same flip, save and volume steps as OnBGM, applied to sound effects.
        UserData.data.SFX = (UserData.data.SFX == 0) ? 1 : 0;
        Singleton<GameManager>.Instance.SaveInt("SFX", UserData.data.SFX);
        Singleton<AudioManager>.Instance.SFXVolumeControl((UserData.data.SFX == 0) ? 0f : 1f);
        Init();
    }

    public void OnLanguage()
    {
        var popup = PopupManager.Instance.Show("LanguagePopup") as LanguagePopup;
        popup.Init();
    }

    public void OnPrologue()
    {
        // Hides this popup first, which is ignored while it is animating. It then flags PrologueUI
        // to return to the title and switches the scene state; the scene change runs even if the
        // hide was ignored.
        OnCencel();
        PrologueUI.Instance.OptionToTitle = true;
        Singleton<GameManager>.Instance.CurrentSceneState = SceneState.PROLOGUE;
    }

    public void OnLogin()
    {
        // Shares the busy flag with OnSave and OnLoad.
        if (isLoad)
        {
            return;
        }

        isLoad = true;
        // When not signed in, the loading popup is shown and then dismissed in the callback on
        // both success and failure. When signed in, logout happens synchronously with no loading
        // popup.
        if (!GameCenter.Authenticated)
        {
            PopupManager.Instance.Show("LoadingPopup");

            // On failure the label stays at the not-logged-in text and a login-cancel notice is
            // shown.
            GameCenter.Login(delegate (bool success)
            {
                var popup = PopupManager.Instance.UsedFind("LoadingPopup") as LoadingPopup;
                popup.DisableLoading();

                if (success)
                {
                    m_LoginLabel.text = PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOGIN_ED_LOCALIZE_CODE);
                }
                else
                {
                    var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                    noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOGIN_CANCEL_LOCALIZE_CODE));
                }

                isLoad = false;
            });
        }
        else
        {
            GameCenter.Logout();
            m_LoginLabel.text = PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.NOT_LOGIN_LOCALIZE_CODE);
            isLoad = false;
        }
    }

    public void OnSave()
    {
        if (isLoad)
        {
            return;
        }

        isLoad = true;
        // The loading popup appears before any login attempt, so it covers both the login and the
        // save; every callback path dismisses it.
        PopupManager.Instance.Show("LoadingPopup");

        if (!GameCenter.Authenticated)
        {
            // When not signed in, saving logs in first and saves only if login succeeds. A failed
            // login shows the cancel notice instead.
            GameCenter.Login(delegate (bool success)
            {
                if (success)
                {
                    m_LoginLabel.text = PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOGIN_ED_LOCALIZE_CODE);

                    // Writes the whole UserData.data object as JSON under a fixed save name; the
                    // callback's bool reports whether the save succeeded.
                    GameCenter.SaveGame("FlowerWitchSave", JsonUtility.ToJson(UserData.data), delegate (bool e)
                    {
                        var popup = PopupManager.Instance.UsedFind("LoadingPopup") as LoadingPopup;
                        popup.DisableLoading();

                        if (e)
                        {
                            var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                            noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.SAVE_LOCALIZE_CODE));
                        }
                        else
                        {
                            var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                            noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.SAVE_FAIL_ERROR_LOCALIZE_CODE));
                        }
                        isLoad = false;
                    });
                }
                else
                {
                    var popup = PopupManager.Instance.UsedFind("LoadingPopup") as LoadingPopup;
                    popup.DisableLoading();

                    var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                    noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOGIN_CANCEL_LOCALIZE_CODE));

                    isLoad = false;
                }
            });
        }
        else
        {
            // When already signed in, this runs the same save and notices without the login step.
            GameCenter.SaveGame("FlowerWitchSave", JsonUtility.ToJson(UserData.data), delegate (bool e)
            {
                var popup = PopupManager.Instance.UsedFind("LoadingPopup") as LoadingPopup;
                popup.DisableLoading();

                if (e)
                {
                    var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                    noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.SAVE_LOCALIZE_CODE));
                }
                else
                {
                    var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                    noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.SAVE_FAIL_ERROR_LOCALIZE_CODE));
                }
                isLoad = false;
            });
        }
    }

    public void OnLoad()
    {
        if (isLoad)
        {
            return;
        }

        isLoad = true;
        PopupManager.Instance.Show("LoadingPopup");

        if (!GameCenter.Authenticated)
        {
            // Follows the same login-first shape as OnSave.
            GameCenter.Login(delegate (bool success)
            {
                if (success)
                {
                    m_LoginLabel.text = PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOGIN_ED_LOCALIZE_CODE);

                    GameCenter.LoadGame("FlowerWitchSave", delegate (string e)
                    {
                        var popup = PopupManager.Instance.UsedFind("LoadingPopup") as LoadingPopup;
                        popup.DisableLoading();

                        // A null or empty result counts as a failed load and leaves UserData.data
                        // untouched.
                        if (string.IsNullOrEmpty(e))
                        {
                            var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                            noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOAD_FAIL_ERROR_LOCALIZE_CODE));
                        }
                        else
                        {
                            // The in-memory data is replaced first because every step below reads
                            // UserData.data. The steps then persist it to prefs, reapply
                            // localization, sync GameData.stage, rebuild the world map, towers and
                            // buttons, and restore purchases with false.
                            UserData.data = JsonUtility.FromJson<Data>(e);

                            var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                            noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOAD_LOCALIZE_CODE));

                            DataParse.SavePrefsData();
                            DataParse.SetLocalize();

                            GameData.stage = UserData.data.Stage;

                            WorldMapUI.Instance.SetWorldMapUI();

                            WorldMapUI.Instance.TowerIniailize();
                            WorldMapUI.Instance.SetTower();

                            WorldMapUI.Instance.InitDailyButton();
                            WorldMapUI.Instance.DeleteNoAdsButton();

                            Singleton<IAPManager>.Instance.Restore(false);
                        }
                        isLoad = false;
                    });
                }
                else
                {
                    var popup = PopupManager.Instance.UsedFind("LoadingPopup") as LoadingPopup;
                    popup.DisableLoading();

                    var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                    noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOGIN_CANCEL_LOCALIZE_CODE));

                    isLoad = false;
                }
            });
        }
        else
        {
            // The signed-in branch repeats the same load handling without logging in.
            GameCenter.LoadGame("FlowerWitchSave", delegate (string e)
            {
                var popup = PopupManager.Instance.UsedFind("LoadingPopup") as LoadingPopup;
                popup.DisableLoading();

                if (string.IsNullOrEmpty(e))
                {
                    var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                    noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOAD_FAIL_ERROR_LOCALIZE_CODE));
                }
                else
                {
                    UserData.data = JsonUtility.FromJson<Data>(e);

                    var noticePopup = PopupManager.Instance.Show("NoticePopup") as NoticePopup;
                    noticePopup.Init(PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.LOAD_LOCALIZE_CODE));

                    DataParse.SavePrefsData();
                    DataParse.SetLocalize();

                    GameData.stage = UserData.data.Stage;
                    
                    WorldMapUI.Instance.SetWorldMapUI();

                    WorldMapUI.Instance.TowerIniailize();
                    WorldMapUI.Instance.SetTower();

                    WorldMapUI.Instance.InitDailyButton();
                    WorldMapUI.Instance.DeleteNoAdsButton();

                    Singleton<IAPManager>.Instance.Restore(false);
                }
                isLoad = false;
            });
        }
    }

    public void OnInquire()
    {
        // Opens external pages through Application.OpenURL, using addresses held in Constants.
        string url = Constants.INQUIRE_URL;

        Application.OpenURL(url);
    }

    public void OnPolicy()
    {
        Application.OpenURL(Constants.POLICY_URL);
    }

    public void OnRepair()
    {
        // Passes true to Restore, whereas a successful load passes false.
        Singleton<IAPManager>.Instance.Restore(true);
    }

    public override void OnCencel()
    {
        // Ignored while a show or hide animation is running, so a close tap mid-animation has no
        // effect.
        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
        }
    }
}
