using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 인게임 화면 (미션, 이동횟수, 점수와 별, 아이템, 부엉이)
/// </summary>
public class ThreeMatchUI : MonoBehaviour
{
    #region Singletone

    public static ThreeMatchUI Instance = null;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Removes only this duplicate component; its GameObject stays.
            Destroy(this);
        }
    }

    #endregion

    [Space(5)]
    [Header("미션 (0번 슬롯으로 컵과 왕관이 날아간다)")]
    public List<Mission> missions = new List<Mission>();

    [Space(5)]
    [Header("부엉이")]
    public OwlEvent owl;

    [Space(5)]
    [Header("아이템 (ITEM1, ITEM2, ITEM3)")]
    public List<SpecialItem> specialItemList = new List<SpecialItem>();

    [Space(5)]
    [Header("UI 카메라")]
    public Camera camera2D;

    [Space(5)]
    [Header("이동횟수, 점수, 별")]
    [SerializeField] UILabel lb_Move;
    [SerializeField] UILabel lb_Score;
    [SerializeField] UILabel lb_Stage;
    [SerializeField] List<StarInfomation> starList = new List<StarInfomation>();

    [SerializeField] Background background;

    MatchManager matchManager { get { return Singleton<MatchManager>.Instance; } }

    // 스테이지 시작시 화면 초기화
    public void Initialize()
    {
        lb_Move.text = GameData.move.ToString();
        lb_Score.text = GameData.score.ToString();
        lb_Stage.text = $"{PARSINGDATA.FINDTEXT((int)LOCALIZE_CODE.STAGE_LOCALIZE_CODE)} {GameData.stage}";
        SetStar();

        foreach (var item in specialItemList)
        {
            item.Init(false);
            item.Off();
        }

        owl.OwlReset();
        background.InitTime();
    }

    public void DisableMission()
    {
        foreach (var mission in missions)
        {
            mission.gameObject.SetActive(false);
        }
    }

    // 레벨 정보와 보드의 개수로 미션 슬롯을 채운다
    public void InitializeMissions()
    {
        LevelInfo levelInfo = Singleton<GameManager>.Instance.LevelInfo;
        DisableMission();

        switch (levelInfo.LevelType)
        {
            case LevelType.SCORE:
                SetMission(0, "SCORE", levelInfo.ClearScore);
                // The score slot starts from the current score, not from zero.
                missions[0].count = GameData.score;
                break;
            case LevelType.JEWEL:
            case LevelType.SKILL_JEWEL:
                // Gems beyond the number of slots get no slot.
                for (int i = 0; i < levelInfo.CollectGemList.Count && i < missions.Count; i++)
                {
                    SetMission(i, levelInfo.CollectGemList[i].Code, levelInfo.CollectGemList[i].GoalCount);
                }
                break;
            case LevelType.STONE_TILE:
                SetMission(0, "T10", matchManager.GetMultiTile());
                break;
            case LevelType.ICE_TILE:
                SetMission(0, "T20", matchManager.GetIncreaseTile());
                break;
            case LevelType.GOLD_TILE:
                SetMission(0, "T30", matchManager.GetCurrentMapTile());
                // The gold goal is the number of M1 tiles in the current section, and progress
                // starts from the gold tiles already there.
                missions[0].count = matchManager.GetGoldTile(true);
                break;
            case LevelType.EXT_BLOCK:
                SetMission(0, "O20", matchManager.GetIncreaseBlock());
                break;
            case LevelType.GOLD_CUP:
                SetMission(0, "A10", matchManager.GetDelivery());
                break;
            case LevelType.CROWN:
                SetMission(0, "A20", matchManager.GetArtifact());
                break;
        }
        // Slot 0 must exist. It is refreshed even for level types that set no mission, in which
        // case it stays hidden.
        missions[0].Refresh();
    }

    void SetMission(int index, string code, int count)
    {
        missions[index].gameObject.SetActive(true);
        missions[index].Initialize(code, count);
    }

    // 미션 알림 (닫히면 게임 시작)
    public void ShowMissionPopup()
    {
        NoticeMission notice = matchManager.CreateObject<NoticeMission>(ObjectPoolType.UI, "NoticeMission", true, Vector3.zero, Vector3.one);
        notice.Initialize(missions);
    }

    public bool MissionClearCheck()
    {
        switch (GameData.type)
        {
            case LevelType.SCORE:
                return GameData.score >= Singleton<GameManager>.Instance.LevelInfo.ClearScore;
            case LevelType.STONE_TILE:
                return matchManager.GetMultiTile(true) <= 0;
            case LevelType.ICE_TILE:
                return matchManager.GetIncreaseTile(true) <= 0;
            case LevelType.GOLD_TILE:
                // Gold tiles in the current map section must reach the number of M1 map tiles
                // there.
                return matchManager.GetGoldTile(true) >= matchManager.GetCurrentMapTile();
            case LevelType.EXT_BLOCK:
                return matchManager.GetIncreaseBlock(true) <= 0;
            case LevelType.CROWN:
                return matchManager.GetArtifact(true) <= 0;
        }
        // JEWEL, SKILL_JEWEL, GOLD_CUP and any other type reach here. The stage is clear when
        // every visible slot reports isClear, and hidden slots are ignored.
        return missions.TrueForAll(x => !x.gameObject.activeSelf || x.isClear);
    }

    public void MissionUpdate(string code, LevelType type, int count = 1, bool isIncrease = false)
    {
        owl.OwlUpdate(code);

        Mission mission = null;
        if (type == LevelType.JEWEL && GameData.type == LevelType.JEWEL)
        {
            // Jewel slots match on the first and third characters of the code only, so any two
            // codes that agree there feed the same slot. Both codes need at least three characters
            // or Substring throws.
            mission = missions.Find(x => x.gameObject.activeSelf && x.code.Substring(0, 1) == code.Substring(0, 1) && x.code.Substring(2, 1) == code.Substring(2, 1));
        }
        else if (type == LevelType.JEWEL && GameData.type == LevelType.SKILL_JEWEL)
        {
            string skill = null;
            // Maps an ability gem's two-character prefix to its skill mission code. Any other
            // prefix leaves skill null.
            switch (code.Substring(0, 2))
            {
                case "G2": skill = "GH"; break;
                case "G3": skill = "GV"; break;
                case "G4": skill = "GB"; break;
                case "G5": skill = "G50"; break;
            }
            mission = missions.Find(x => x.gameObject.activeSelf && x.code == skill);
        }
        else if (type == GameData.type)
        {
            mission = missions[0];
        }

        if (mission == null)
        {
            return;
        }

        // An increase raises the goal and recomputes isClear, so a cleared mission can become
        // uncleared again. A progress update is ignored once the mission is cleared.
        if (isIncrease)
        {
            mission.maxCount += count;
            mission.isClear = mission.count >= mission.maxCount;
            mission.Refresh();
        }
        else if (!mission.isClear)
        {
            mission.MissionUpdate(count);
        }
    }

    public void ShowScoreText(Vector3 worldPos, int score)
    {
        GameData.score += score;
        lb_Score.text = GameData.score.ToString();
        SetStar();

        // A score mission advances by the same amount that was added to GameData.score.
        if (GameData.type == LevelType.SCORE && missions[0].gameObject.activeSelf && !missions[0].isClear)
        {
            missions[0].MissionUpdate(score);
        }

        UILabel text = matchManager.CreateObject<UILabel>(ObjectPoolType.UI, "ScoreText", false, GetLocalSPosition(worldPos));
        text.text = score.ToString();
        // The label rises 40 units over 0.5 seconds and is then returned to the UI pool for reuse.
        text.transform.DOLocalMove(text.transform.localPosition + Vector3.up * 40f, 0.5f).OnComplete(() =>
        {
            Singleton<ObjectPoolManager>.Instance.UI.Return(text.gameObject);
        });

        // Background strength scales with the combo from 2 upward; combo 3 gives 1.5.
        if (matchManager.combo >= 2)
        {
            background.SetBackGround(matchManager.combo * 0.5f);
        }
    }

    // 점수에 따른 별 게이지
    void SetStar()
    {
        // For example, thresholds 100, 200 and 300 with score 250 give 2 stars.
        GameData.star = GameData.score >= GameData.score_3rd ? 3 : GameData.score >= GameData.score_2nd ? 2 : GameData.score >= GameData.score_1st ? 1 : 0;
        for (int i = 0; i < starList.Count; i++)
        {
            starList[i].overide.gameObject.SetActive(i < GameData.star);
        }
    }

    public void AddMove(int count)
    {
        GameData.move += count;
        lb_Move.text = GameData.move.ToString();
    }

    public void DelMove(int count)
    {
        GameData.move -= count;
        lb_Move.text = GameData.move.ToString();
    }

    // 게임 카메라의 월드 좌표 -> UI 카메라의 월드 좌표
    public Vector3 GetLocalSPosition(Vector3 worldPos)
    {
        Vector3 screen = Singleton<GameManager>.Instance.GameCamera.WorldToScreenPoint(worldPos);
        // The screen depth is dropped so the result lies on the UI plane at z 0.
        Vector3 pos = camera2D.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
        return new Vector3(pos.x, pos.y, 0f);
    }

    #region 부엉이
    // 부엉이가 있을때 턴이 끝나면
    public void OwlCheck()
    {
        // A combo owl mission completes at turn end once the turn's combo reaches its count. The
        // count is zeroed so the owl shows nothing left.
        if (!owl.owlClear && owl.owlMission.subType == EventSubType.COMBO && GameData.combo >= owl.owlMission.count)
        {
            owl.owlMission.count = 0;
            owl.Refresh();
            Singleton<AudioManager>.Instance.PlaySound("owlsuccess");
            owl.owlClear = true;
        }

        if (owl.owlClear)
        {
            owl.Flight();
        }
        else
        {
            owl.Move();
        }
    }

    // 부엉이가 없을때 턴이 끝나면 : 등장 조건을 보고 부엉이를 부르거나 다음 턴
    public void CheckMissionOwl()
    {
        // Once alreadyOwl is set, this method never shows the owl again. When it does show the owl
        // it returns without setting READY; only the no-owl path advances the state.
        if (!GameData.alreadyOwl && !owl.owlEnable && Random.Range(0f, 100f) < GetOwlChance())
        {
            GameData.alreadyOwl = true;
            owl.gameObject.SetActive(true);
            owl.Init();
            return;
        }

        matchManager.SetCurrentState(GameState.READY);
    }

    // EVENT_DATA 의 조건을 만족한 확률 중 가장 큰 값 + 아이템 사용, 이어하기 보너스
    float GetOwlChance()
    {
        // Takes the single highest chance whose condition is met; chances are not summed.
        float chance = 0f;
        foreach (var data in PARSINGDATA.EVENT_DATA.EVENT_DATA)
        {
            int value = 0;
            switch (data.CONDITION_TYPE)
            {
                // Condition types not listed keep value 0, which passes only when CONDITION_PARAM
                // is 0 or less.
                case "MOVE": value = GameData.maxmove - GameData.move; break;
                case "USE_ITEM": value = GameData.useitem; break;
                case "CONTINUE": value = GameData.continued; break;
            }
            if (value >= data.CONDITION_PARAM && data.EVENT_CHANCE > chance)
            {
                chance = data.EVENT_CHANCE;
            }
        }
        // The item and continue bonuses are added only when some condition matched, so the bonuses
        // alone never call the owl. For example, best 10 plus 2 items at 3 and 1 continue at 5
        // gives 21.
        if (chance > 0f)
        {
            chance += GameData.useitem * GameSystemData.EVENT_USE_ITEM + GameData.continued * GameSystemData.EVENT_CONTINUE;
        }
        return chance;
    }

    public void DisableOwl()
    {
        owl.OwlReset();
    }
    #endregion

    public void AllSpecialItemActive(bool active)
    {
        foreach (var item in specialItemList)
        {
            if (active)
                item.On();
            else
                item.Off();
        }
    }

    // 일시정지 버튼
    public void OnPause()
    {
        // Pause opens only in READY and while no popup is in use.
        if (Singleton<GameManager>.Instance.CurrentGameState != GameState.READY || PopupManager.Instance.GetUsedListCount() > 0)
            return;

        (PopupManager.Instance.Show("PausePopup") as PausePopup).Init();
    }
}
