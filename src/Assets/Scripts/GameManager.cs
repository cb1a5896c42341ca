/*
 * Runs the game's top-level flow as a singleton. It switches between the prologue, title, world
 * map and three-match screens by toggling four object lists, and it runs a per-level state
 * machine. Setting CurrentSceneState always runs SceneChanged, which shows one list, hides the
 * rest and sets time scale, banners and music; entering THREEMATCH sets the game state to LOADING.
 * Setting CurrentGameState passes through CheckGameStateUpdatable and then GameStateChanged, which
 * chains LOADING, the LoadLevelInfo coroutine, STARTING, StartLevel, the camera pans and
 * MatchManager initialization. Clearing or failing a level updates UserData and GameData and
 * writes them to PlayerPrefs through the Save helpers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BellaLio;
using DG.Tweening;

public class GameManager : Singleton<GameManager>
{
    [Header("[매칭로직관련객체]")]
    public LevelInfo LevelInfo;

    /// <summary>
    /// Backing field for CurrentSceneState; writing it directly skips SceneChanged and leaves the
    /// object lists unchanged.
    /// </summary>
    private SceneState CurrentSceneState_;
    private GameState CurrentGameState_;
    /// <summary>
    /// Index into LevelInfo.MapIndexList for the map being played; StartLevel resets it to 0 and
    /// SetMapMoving increments it.
    /// </summary>
    public int CurrentMapOrder { get; set; }
    /// <summary>
    /// The start coordinates are recomputed by GetMapStartPosition whenever CurrentMapOrder changes
    /// to a map that exists.
    /// </summary>
    public int CurrentMapStartPosX { get; set; }
    public int CurrentMapStartPosY { get; set; }
    /// <summary>
    /// Stage number passed to LevelInfo.SetLevelInfo; InitializeData reads star thresholds at
    /// STAGE_DATA index Level - 1, clamped so that Level 0 still reads index 0.
    /// </summary>
    [HideInInspector]public int Level;
    /// <summary>
    /// When set, InitializeData grants 3 extra moves on top of LevelTurn.
    /// </summary>
    [HideInInspector]public bool Auto;
    [HideInInspector]public int AutoRate = 1;
    /// <summary>
    /// True only when the active scene is named "Test"; it skips the world map tower setup and all
    /// saving in LevelCleared.
    /// </summary>
    public bool isTest { get; set; }

    [Space(5)]
    [Header("[카메라]")]
    public Camera GameCamera;
    public Camera WorldCamera;

    [Space(5)]
    [Header("[화면구성별 ON/OFF 오브젝트 리스트")]
    public List<GameObject> PrologueSceneList;
    public List<GameObject> TitleSceneList;
    public List<GameObject> WorldMapSceneList;
    public List<GameObject> ThreeMatchSceneList;
    
    /// <summary>
    /// Makes sure the pause handling runs once per pause; a resume clears it.
    /// </summary>
    bool isPause;

    // Use this for initialization
    void Start()
    {
        // All four screen lists are hidden before Initialize, so the first SceneChanged starts
        // from nothing shown.
        isTest = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Test";
        CustomUtils.ListObjectActive(PrologueSceneList, false);
        CustomUtils.ListObjectActive(TitleSceneList, false);
        CustomUtils.ListObjectActive(ThreeMatchSceneList, false);
        CustomUtils.ListObjectActive(WorldMapSceneList, false);

        Initialize();
    }

    void Initialize()
    {
        // In the test scene, data is parsed here and play goes straight to THREEMATCH. That scene
        // change already sets LOADING, so the assignment just after it is rejected by
        // CheckGameStateUpdatable as a repeat, and LoadLevel runs only once.
        if(isTest)
        {
            DataParse.InitializeData();
            CurrentSceneState = SceneState.THREEMATCH;
            CurrentGameState = GameState.LOADING;
        }
        else 
        {
            // An unset or 0 "Prologue" key opens the prologue; any other value opens the title.
            if(PlayerPrefs.GetInt("Prologue", 0) == 0)
            {
                CurrentSceneState = SceneState.PROLOGUE;
            }
            else
            {
                CurrentSceneState = SceneState.TITLE;
            }
        }

        SetResolution();
        DOTweenInitialize();
        if (!isTest)
        {
            WorldMapUI.Instance.TowerIniailize();
        }
    }

    private void SetResolution()
    {
        Vector2 aspectRatio = AspectRatio.GetAspectRatio(Screen.width, Screen.height);
        // Gives the screen height for a width of 9. For an aspect pair x=9, y=19.5 the ratio is
        // 19.5, so the size becomes 6.5 + (19.5 - 16) * 0.4 = 7.9; at 16 or below it stays 6.5.
        float orthographicSizeRatio = aspectRatio.y / (aspectRatio.x / 9);

        GameCamera.orthographicSize = 6.5f + (orthographicSizeRatio > 16 ? (orthographicSizeRatio - 16) * 0.4f : 0);
        WorldCamera.orthographicSize = 6.5f + (orthographicSizeRatio > 16 ? (orthographicSizeRatio - 16) * 0.4f : 0);
        // Keeps the screen awake and asks for 60 frames per second.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 60;
    }

    private void DOTweenInitialize()
    {
        // Reserves DOTween room for 500 tweens and 250 sequences up front.
        DOTween.SetTweensCapacity(500, 250);
    }

    public SceneState CurrentSceneState
    {
        get
        {
            return CurrentSceneState_;
        }

        set
        {
            // The old state is captured before the overwrite so SceneChanged can compare.
            // Assigning the same scene again still runs SceneChanged; for THREEMATCH that restarts
            // loading and can show an interstitial.
            SceneState BeforeState = CurrentSceneState_;
            CurrentSceneState_ = value;
            SceneChanged(BeforeState);
        }
    }

    public GameState CurrentGameState
    {
        get
        {
            return CurrentGameState_;
        }

        set
        {
            // A rejected transition is dropped silently: the field stays unchanged and
            // GameStateChanged does not run.
            if (CheckGameStateUpdatable(value))
            {
                CurrentGameState_ = value;
                GameStateChanged();
            }
        }
    }

    private void SceneChanged(SceneState beforeState)
    {
        switch(CurrentSceneState)
        {
            case SceneState.THREEMATCH:
                CustomUtils.ListObjectActive(PrologueSceneList, false);
                CustomUtils.ListObjectActive(TitleSceneList, false);
                CustomUtils.ListObjectActive(ThreeMatchSceneList, true);
                CustomUtils.ListObjectActive(WorldMapSceneList, false);

                // Starts LoadLevel through GameStateChanged, unless the state is already LOADING.
                CurrentGameState = GameState.LOADING;


                // The user's GameSpeed is an index into OPTION_SPEED, which sets Time.timeScale
                // for the whole match.
                Time.timeScale = Constants.OPTION_SPEED[UserData.data.GameSpeed];
                AdxManager.ShowBanner(AdxManager.BannerType.Top, true);
                // An interstitial shows only on a replay (the previous scene was also THREEMATCH),
                // once adsCount reaches INTERSTITIAL_ADS, when NoADS is 0 or less and from
                // ADS_STAGE onward; the counter then resets.
                if (VolatileData.adsCount >= GameSystemData.INTERSTITIAL_ADS && beforeState == CurrentSceneState && UserData.data.NoADS <= 0 && GameData.stage >= GameSystemData.ADS_STAGE)
                {
                    VolatileData.adsCount = 0;
                    AdxManager.ShowInterstitialAD();
                }
                AudioManager.Instance.BGMStop();
                break;

            case SceneState.WORLDMAP:
                // Restores normal time, because the match may have changed the time scale, then
                // stops match coroutines and three-match timers so nothing keeps running behind
                // the map.
                Time.timeScale = 1;

                MatchManager.Instance.StopAllCoroutines();

                CustomStopWatch.Instance.StopAllTimer(SceneState.THREEMATCH);

                if (beforeState == SceneState.THREEMATCH)
                {
                    // Pooled objects are returned only when leaving a match; coming from the title
                    // or prologue has nothing to return.
                    ObjectPoolManager.Instance.ReturnAll();
                }
                
                CustomUtils.ListObjectActive(PrologueSceneList, false);
                CustomUtils.ListObjectActive(TitleSceneList, false);
                CustomUtils.ListObjectActive(WorldMapSceneList, true);
                CustomUtils.ListObjectActive(ThreeMatchSceneList, false);
                WorldMapUI.Instance.Initialize();

                AdxManager.ShowBanner(AdxManager.BannerType.Top, false);
                // stage - stage / 4 * 4 is stage mod 4, then minus 1, with results of 0 or below
                // replaced by 3. Stage 5 gives stage_BGM3, 6 gives stage_BGM1, 7 gives stage_BGM2
                // and 8 gives stage_BGM3.
                AudioManager.Instance.ChangeBGM(string.Format("stage_BGM{0}", (((GameData.stage - GameData.stage / 4 * 4)) - 1 <= 0 ? 3 : (GameData.stage - GameData.stage / 4 * 4) - 1)));
                AudioManager.Instance.BGMPlay(0, true);
                break;

            case SceneState.PROLOGUE:
                CustomUtils.ListObjectActive(PrologueSceneList, true);
                CustomUtils.ListObjectActive(TitleSceneList, false);
                CustomUtils.ListObjectActive(WorldMapSceneList, false);
                CustomUtils.ListObjectActive(ThreeMatchSceneList, false);

                PrologueUI.Instance.StartPrologue();

                AudioManager.Instance.ChangeBGM("stage_BGM3");
                AudioManager.Instance.BGMPlay(0, true);
                break;

            case SceneState.TITLE:
                CustomUtils.ListObjectActive(PrologueSceneList, false);
                CustomUtils.ListObjectActive(TitleSceneList, true);
                CustomUtils.ListObjectActive(WorldMapSceneList, false);
                CustomUtils.ListObjectActive(ThreeMatchSceneList, false);

                break;
        }
    }

    private bool CheckGameStateUpdatable(GameState NewGameState)
    {
        bool result = false;

        // A repeat of the current state is refused, except MAP_MOVING, which must repeat so each
        // assignment advances to the next map.
        if (NewGameState == CurrentGameState && NewGameState != GameState.MAP_MOVING)
            return false;

        // Only GEM_SELECTING and GEM_SWAPPING restrict the next state. GEM_SELECTING allows READY,
        // TUTORIAL or GEM_SWAPPING; GEM_SWAPPING allows READY, TUTORIAL or MATCH_CHECK. Every
        // other listed current state accepts any change, and a state missing from the switch
        // refuses all changes.
        switch (CurrentGameState)
        {
            case GameState.NONE:
                result = true;
                break;

            case GameState.LOADING:
                result = true;
                break;

            case GameState.STARTING:
                result = true;
                break;

            case GameState.MISSION:
                result = true;
                break;

            case GameState.TUTORIAL:
                result = true;
                break;

            case GameState.ITEMTUTORIAL:
                result = true;
                break;

            case GameState.READY:
                result = true;
                break;

            case GameState.GEM_SELECTING:
                if (NewGameState == GameState.READY || NewGameState == GameState.TUTORIAL || NewGameState == GameState.GEM_SWAPPING)
                    result = true;
                break;

            case GameState.GEM_SWAPPING:
                if (NewGameState == GameState.READY || NewGameState == GameState.TUTORIAL || NewGameState == GameState.MATCH_CHECK)
                    result = true;
                break;

            case GameState.SURFFLE:
                result = true;
                break;

            case GameState.MATCH_CHECK:
                result = true;
                break;

            case GameState.MAP_MOVING:
                result = true;
                break;

            case GameState.BONUSTIME:
                result = true;
                break;

            case GameState.CLEARED:
                result = true;
                break;

            case GameState.FAILED:
                result = true;
                break;

            case GameState.CONTINUE:
                result = true;
                break;
            case GameState.USEITEM:
                result = true;
                break;
        }

        return result;
    }

    private void GameStateChanged()
    {
        switch (CurrentGameState)
        {
            case GameState.LOADING:
                LoadLevel();
                break;

            case GameState.STARTING:
                StartLevel();
                break;

            case GameState.MISSION:
                break;

            case GameState.TUTORIAL:
                break;

            case GameState.ITEMTUTORIAL:
                break;

            case GameState.READY:
                // Entering READY resets the combo and the item-use flag, ends any tutorial and
                // starts auto matching.
                GameData.combo = 0;
                MatchManager.Instance.isUseItem = false;
                MatchManager.Instance.StartTutorial(false);
                MatchManager.Instance.StartAutoMatch();
                break;

            case GameState.GEM_SELECTING:
                break;

            case GameState.GEM_SWAPPING:
                break;

            case GameState.MATCH_CHECK:
                break;

            case GameState.SURFFLE:
                break;

            case GameState.MAP_MOVING:
                SetMapMoving();
                break;

            case GameState.CLEARED:
                StartCoroutine(LevelCleared());
                break;

            case GameState.CONTINUE:
                ShowContinuePopup();
                break;

            case GameState.FAILED:
                LevelFailed();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 게임시작시 Gamedata Init
    /// </summary>
    public void InitializeData(int score = 0)
    {
        // Reads from LevelInfo, so call it only after SetLevelInfo has loaded the level. The score
        // argument sets the starting score.
        GameData.type = LevelInfo.LevelType;
        GameData.stage = Level;
        GameData.maxmove = LevelInfo.LevelTurn;
        GameData.move = LevelInfo.LevelTurn;
        if(Auto)
        {
            GameData.maxmove += 3;
            GameData.move += 3;
        }
        GameData.score = score;
        GameData.continued = 0;
        GameData.useitem = 0;
        GameData.combo = 0;
        GameData.alreadyOwl = false;
        GameData.adsItemCheck = false;
        GameData.alreadyClear = false;
        GameData.score_1st = PARSINGDATA.STAGE_DATA.STAGE_DATA[Level - 1 < 0 ? 0 : Level - 1].STAR1_PTS;
        GameData.score_2nd = PARSINGDATA.STAGE_DATA.STAGE_DATA[Level - 1 < 0 ? 0 : Level - 1].STAR2_PTS;
        GameData.score_3rd = PARSINGDATA.STAGE_DATA.STAGE_DATA[Level - 1 < 0 ? 0 : Level - 1].STAR3_PTS;
    }

    /// <summary>
    /// 레벨 로드 (코루틴)
    /// </summary>
    public void LoadLevel()
    {
        StartCoroutine("LoadLevelInfo");
    }

    private IEnumerator LoadLevelInfo()
    {
        // Loading cannot begin until the object pool is ready.
        if(!ObjectPoolManager.Instance.IsInitialized)
        {
            yield return new WaitUntil(() => ObjectPoolManager.Instance.IsInitialized);
        }

        PopupManager.Instance.disableBackSpace = true;
        MatchManager.Instance.StopAllCoroutines();
        CustomStopWatch.Instance.StopAllTimer(SceneState.THREEMATCH);
        // Returns three-match pooled objects before the new level is built, after the coroutines
        // and timers that use them are stopped.
        ObjectPoolManager.Instance.ReturnThreeMatchObjectAll();

        // Three frames pass before SetLevelInfo is first polled.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // SetLevelInfo is called again every frame until it reports success; setting STARTING
        // afterwards triggers StartLevel.
        yield return new WaitUntil(() => { return LevelInfo.SetLevelInfo(Level); });

        CurrentGameState = GameState.STARTING;
    }

    public void StartLevel()
    {
        // Play starts on map 0, and its start position must be known before MatchManager's first
        // initialization.
        CurrentMapOrder = 0;
        GetMapStartPosition();
        MatchManager.Instance.FirstIntialize();
        NavigateMaps();
    }

    private void NavigateMaps()
    {
        // The camera jumps to the last map, then pans back toward map 0. With three maps it waits
        // 1s, moves to map 1 (0.5s), waits 0.2s, moves to map 0 (0.5s), waits 0.2s, then calls
        // SecondInitialize about 2.4s after starting.
        GameCamera.transform.localPosition = CustomUtils.GetCameraPositionByMapIndex(LevelInfo.MapIndexList[LevelInfo.MapIndexList.Count - 1]);

        if (LevelInfo.MapIndexList.Count > 1)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.PrependInterval(1f);

            if(LevelInfo.MapIndexList.Count > 1)
            {
                for (int i = LevelInfo.MapIndexList.Count - 2; i >= 0; i--)
                {
                    sequence.Append(GameCamera.transform.DOMove(CustomUtils.GetCameraPositionByMapIndex(LevelInfo.MapIndexList[i]), .5f).SetEase(Ease.Linear));
                    sequence.AppendInterval(.2f);
                }
            }

            sequence.OnComplete(() => { MatchManager.Instance.SecondInitialize(); });
        }
        else
        {
            // With a single map there is no pan, and the second initialization runs at once.
            MatchManager.Instance.SecondInitialize();
        }
    }

    private IEnumerator LevelCleared()
    {
        yield return new WaitForSeconds(Constants.CLEAR_WAIT_TIME);

        // The test scene only shows the result, with no reward, and saves nothing.
        if (isTest)
        {
            ResultPopup testPopup = PopupManager.Instance.Show("ResultPopup").GetComponent<ResultPopup>();
            testPopup.Init(GameData.stage, GameData.score, GameData.star, 0);
            yield break;
        }

        // The next stage unlocks only when the cleared stage is the highest unlocked one or beyond
        // it.
        if (UserData.data.Stage <= GameData.stage)
        {
            UserData.data.Stage = GameData.stage + 1;
            SaveInt("Stage", UserData.data.Stage);
        }
        // A clear always counts as at least one star.
        if (GameData.star <= 0)
        {
            GameData.star++;
        }
        // Adds only the improvement over the stored best: stored 1 and now 3 adds 2, while stored
        // 3 and now 2 adds 0. It must run before the stored Star is raised below.
        UserData.data.TotalStar += GameData.star - UserData.data.StageData[GameData.stage - 1].Star < 0 ? 0 : GameData.star - UserData.data.StageData[GameData.stage - 1].Star;
        SaveInt("TotalStar", UserData.data.TotalStar);

        // Both run before the stored score is updated, so LeaderBoardUpdate compares against the
        // previous best.
        AchievementCheck();
        LeaderBoardUpdate();

        // The clear count decides the reward: only the first clear, when Cleared becomes 1, grants
        // STAGE_REWARD acorns, here and in the popup.
        UserData.data.StageData[GameData.stage - 1].Cleared++;
        // Score, Star and Continue each keep the larger of the stored and current values.
        UserData.data.StageData[GameData.stage - 1].Score = UserData.data.StageData[GameData.stage - 1].Score >= GameData.score ? UserData.data.StageData[GameData.stage - 1].Score : GameData.score;
        UserData.data.StageData[GameData.stage - 1].Star = UserData.data.StageData[GameData.stage - 1].Star >= GameData.star ? UserData.data.StageData[GameData.stage - 1].Star : GameData.star;
        UserData.data.StageData[GameData.stage - 1].Continue = UserData.data.StageData[GameData.stage - 1].Continue >= GameData.continued ? UserData.data.StageData[GameData.stage - 1].Continue : GameData.continued;
        UserData.data.Acorn += UserData.data.StageData[GameData.stage - 1].Cleared == 1 ? PARSINGDATA.BALANCE_DATA.FIND("STAGE_REWARD").BALANCE_VALUE : 0;
        SaveInt("Acorn", UserData.data.Acorn);
        // The whole stage record is stored as JSON under a key like "Stage12".
        SaveString(string.Format("Stage{0}", GameData.stage), JsonUtility.ToJson(UserData.data.StageData[GameData.stage - 1]));

        ResultPopup popup = PopupManager.Instance.Show("ResultPopup").GetComponent<ResultPopup>();
        popup.Init(GameData.stage, GameData.score, GameData.star, UserData.data.StageData[GameData.stage - 1].Cleared == 1 ? PARSINGDATA.BALANCE_DATA.FIND("STAGE_REWARD").BALANCE_VALUE : 0);

        // 통계 기록
        Analytics.LogEvent("Stage", string.Format("Stage{0:D4}", GameData.stage), "Clear");
    }

    void AchievementCheck()
    {
        // Achievements are checked only when signed in. Only GET_STAR entries are handled, and
        // each one unlocks once TotalStar reaches its Acv_Num; other types are ignored.
        if (!GameCenter.Authenticated)
            return;

        List<AchievementParseData> achievements = PARSINGDATA.ACHIEVEMENT_DATA.ACHIEVEMENT_DATA;
        for(int i = 0; i < achievements.Count; i++)
        {
            switch(achievements[i].Acv_Type)
            {
                case "GET_STAR":
                    if(achievements[i].Acv_Num <= UserData.data.TotalStar)
                    {
                        GameCenter.UnlockAchievement(achievements[i].Acv_GPGS);
                    }
                    break;
            }
        }
    }

    void LeaderBoardUpdate()
    {
        if (!GameCenter.Authenticated)
            return;

        // Adds only the score improvement over the stored best for this stage. Because of the
        // early return, clears made while signed out never add to TotalScore.
        UserData.data.TotalScore += GameData.score - UserData.data.StageData[GameData.stage - 1].Score < 0 ? 0 : GameData.score - UserData.data.StageData[GameData.stage - 1].Score;
        GameCenter.ReportLeaderboard("YOUR_LEADERBOARD_ID", UserData.data.TotalScore);
        SaveInt("TotalScore", UserData.data.TotalScore);
    }

    void ShowContinuePopup()
    {
        ContinuePopup popup = PopupManager.Instance.Show("ContinuePopup") as ContinuePopup;
        popup.Init(GameData.continued, GameData.alreadyAds);
    }

    /// <summary>
    /// The fail popup is shown even in the test scene; only the saving and analytics below are
    /// skipped there.
    /// </summary>
    private void LevelFailed()
    {
        FailPopup popup = PopupManager.Instance.Show("FailPopup") as FailPopup;
        popup.Init(GameData.stage, GameData.score);

        // 로컬씬에서 진행시 저장과 통계기록을 하지 않습니다.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Test")
            return;
        // Counts the failure in the stage record and saves the record under the same key that
        // LevelCleared uses.
        UserData.data.StageData[GameData.stage - 1].Failed++;
        SaveString(string.Format("Stage{0}", GameData.stage), JsonUtility.ToJson(UserData.data.StageData[GameData.stage - 1]));

        // 통계 기록
        Analytics.LogEvent("Stage", string.Format("Stage{0:D4}", GameData.stage), "Fail");
    }

    public void SetMapMoving()
    {
        // Moves on to the next map. Once the order passes the last index, the stage is cleared
        // instead of panning.
        CurrentMapOrder++;
        if (LevelInfo.MapIndexList.Count <= CurrentMapOrder)
        {
            MatchManager.Instance.StageClear();
        }
        else
        {
            // The start position is updated before the pan, so NextInitialize sees the new map's
            // origin. The pan waits 0.5s, moves for 0.5s and waits 0.2s.
            GetMapStartPosition();

            Sequence sequence = DOTween.Sequence();
            sequence.PrependInterval(.5f);
            sequence.Append(GameCamera.transform.DOMove(CustomUtils.GetCameraPositionByMapIndex(LevelInfo.MapIndexList[CurrentMapOrder]), .5f)
            .SetEase(Ease.Linear));
            sequence.AppendInterval(.2f);
            sequence.OnComplete(() => { MatchManager.Instance.NextInitialize(); });
        }
    }

    private void GetMapStartPosition()
    {
        // Splits the map index into a grid. If MAP_ROW were 3, index 4 would give X = 1 * ROW and
        // Y = 1 * COL.
        CurrentMapStartPosX = (LevelInfo.MapIndexList[CurrentMapOrder] / Constants.MAP_ROW) * Constants.ROW; 
        CurrentMapStartPosY = LevelInfo.MapIndexList[CurrentMapOrder] % Constants.MAP_ROW * Constants.COL;
    }


    void OnApplicationPause(bool pause)
    {
        if(pause)
        {
            // Pauses caused by a playing ad are ignored.
            if (AdxManager.Playing)
                return;
            if(!isPause)
            {
                SceneState curScene = CurrentSceneState;
                switch(curScene)
                {
                    case SceneState.THREEMATCH:
                        if (PopupManager.Instance.UsedFind("PausePopup") == null)
                        {
                            // The pause popup opens only when none is already shown and the board
                            // is READY or a tutorial is playing. isPause is set even when no popup
                            // opens.
                            if (CurrentGameState == GameState.READY || TutorialUI.Instance.tutorialPlaying)
                            {
                                PausePopup popup = PopupManager.Instance.Show("PausePopup") as PausePopup;
                                popup.Init();
                            }
                        }
                        break;
                }
                isPause = true;
            }
        }
        else
        {
            if(isPause)
            {
                isPause = false;
            }
        }
    }

    void OnApplicationQuit()
    {
        BellaLio.BellaLio.ApplicationQuit();
    }

    /// <summary>
    /// Each Save helper calls PlayerPrefs.Save right away, so every value is written to disk as
    /// soon as it is set.
    /// </summary>
    public void SaveInt(string name, int amount)
    {
        PlayerPrefs.SetInt(name, amount);
        PlayerPrefs.Save();
    }

    public void SaveFloat(string name, float amount)
    {
        PlayerPrefs.SetFloat(name, amount);
        PlayerPrefs.Save();
    }

    public void SaveString(string name, string context)
    {
        PlayerPrefs.SetString(name, context);
        PlayerPrefs.Save();
    }
}
