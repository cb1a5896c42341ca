using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 월드맵 (도토리, 별, 스테이지, 월드맵 버튼들, 광고 풍선)
/// </summary>
public class WorldMapUI : MonoBehaviour
{
    #region Singletone

    public static WorldMapUI Instance = null;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // This removes only the duplicate component. Its game object stays in the scene.
            Destroy(this);
        }
    }

    #endregion

    [Space(5)]
    [Header("상단 정보")]
    [SerializeField] UILabel lb_Acorn;
    [SerializeField] UILabel lb_Star;
    [SerializeField] List<UILabel> lb_ItemList = new List<UILabel>();

    [Space(5)]
    [Header("버튼")]
    [SerializeField] GameObject obj_DailyButton;
    [SerializeField] GameObject obj_NoAdsButton;

    [Space(5)]
    [Header("스테이지 (타워)")]
    [SerializeField] GameObject towerObject;
    [SerializeField] Transform towerRoot;
    [SerializeField] float towerSpace = 1.5f;

    List<GameObject> towerList = new List<GameObject>();

    // 월드맵 진입시
    public void Initialize()
    {
        SetWorldMapUI();
        InitDailyButton();
        DeleteNoAdsButton();
        SetTower();
        FindMyPosition();

        // Every BALLOON_PLAY plays, one ad balloon appears and the counter starts again from zero.
        if (VolatileData.playCount >= GameSystemData.BALLOON_PLAY)
        {
            VolatileData.playCount = 0;
            Singleton<MatchManager>.Instance.CreateObject<ADBallon>(ObjectPoolType.UI, "ADBallon").Init();
        }
    }

    // 레벨 파일 수만큼 스테이지 생성
    public void TowerIniailize()
    {
        // Towers are never built past WORLDMAP_VIEW_MAXSTAGE, even when more level files exist.
        int lastLevel = Mathf.Min(CustomUtils.GetLastLevel(), Constants.WORLDMAP_VIEW_MAXSTAGE);

        // Building starts at the current count, so calling this again only adds the missing
        // towers. It never removes any.
        for (int i = towerList.Count; i < lastLevel; i++)
        {
            GameObject tower = Instantiate(towerObject, towerRoot);
            tower.name = $"Stage{i + 1}";
            // Each stage sits towerSpace higher than the one before. With 1.5, stage 3 (i = 2)
            // sits at y = 3.
            tower.transform.localPosition = new Vector3(0f, towerSpace * i, 0f);
            tower.GetComponent<UILabel>().text = (i + 1).ToString();
            towerList.Add(tower);
        }
    }

    // 스테이지 상태 (잠김, 열림, 클리어와 별)
    public void SetTower()
    {
        for (int i = 0; i < towerList.Count; i++)
        {
            int stage = i + 1;
            UISprite state = towerList[i].GetComponent<UISprite>();
            UILabel star = towerList[i].transform.Find("Star").GetComponent<UILabel>();

            // Stages below the current one are cleared. Their stars come from StageData[stage -
            // 1], so StageData needs an entry for each of them.
            if (stage < UserData.data.Stage)
            {
                state.spriteName = "tower_clear";
                star.text = new string('*', UserData.data.StageData[i].Star);
            }
            else if (stage == UserData.data.Stage)
            {
                state.spriteName = "tower_open";
                star.text = string.Empty;
            }
            else
            {
                state.spriteName = "tower_lock";
                star.text = string.Empty;
            }
        }
    }

    public void SetWorldMapUI()
    {
        lb_Acorn.text = UserData.data.Acorn.ToString();
        lb_Star.text = UserData.data.TotalStar.ToString();
        lb_ItemList[0].text = UserData.data.SpecialItem1.ToString();
        lb_ItemList[1].text = UserData.data.SpecialItem2.ToString();
        lb_ItemList[2].text = UserData.data.SpecialItem3.ToString();
    }

    // 오늘 출석보상을 받을 수 있는지 (7일을 다 받았으면 1일부터 다시)
    public bool InitDailyButton()
    {
        bool enable = true;

        if (!string.IsNullOrEmpty(UserData.data.DailyDate))
        {
            // DailyDate holds DateTime ticks. Only the calendar day is compared, so a claim just
            // before midnight opens again just after it. Across a month end the difference is
            // larger than 1 but still passes. A clock set back gives a negative difference and no
            // reward.
            int last = int.Parse(new System.DateTime(long.Parse(UserData.data.DailyDate)).Date.ToString("yyyyMMdd"));
            int today = int.Parse(System.DateTime.Now.Date.ToString("yyyyMMdd"));
            enable = today - last >= 1;
        }

        // The week resets only on a day a reward is due and once every table day has been taken.
        // The count and each DailyN entry are cleared and saved.
        if (enable && UserData.data.DailyCount >= PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA.Count)
        {
            UserData.data.DailyCount = 0;
            Singleton<GameManager>.Instance.SaveInt("DailyCount", UserData.data.DailyCount);
            for (int i = 0; i < UserData.data.DailyData.Count; i++)
            {
                UserData.data.DailyData[i] = new DailyData();
                Singleton<GameManager>.Instance.SaveString($"Daily{i + 1}", JsonUtility.ToJson(UserData.data.DailyData[i]));
            }
        }

        obj_DailyButton.transform.Find("Glow").gameObject.SetActive(enable);
        return enable;
    }

    public void DeleteNoAdsButton()
    {
        // The button stays only while NoADS is below 1.
        obj_NoAdsButton.SetActive(UserData.data.NoADS < 1);
    }

    // 현재 스테이지로 카메라 이동
    public void FindMyPosition()
    {
        if (towerList.Count <= 0)
            return;

        Transform camera = Singleton<GameManager>.Instance.WorldCamera.transform;
        // A stage past the last built tower sends the camera to the top tower.
        Transform tower = towerList[Mathf.Min(UserData.data.Stage, towerList.Count) - 1].transform;

        // Kills any running camera tween first, so a new call does not fight an older move.
        camera.DOKill();
        camera.DOMove(new Vector3(camera.position.x, tower.position.y, camera.position.z), Constants.WORLDMAP_CAMERA_MOVING_SPEED);
    }

    #region 버튼
    // 스테이지 선택 (잠긴 스테이지는 무시)
    public void OnStage(int stage)
    {
        // Stages below 1 or above the current stage are ignored. So are stages with no built
        // tower, and any stage while a popup is open.
        if (stage < 1 || stage > UserData.data.Stage || stage > towerList.Count || PopupManager.Instance.GetUsedListCount() > 0)
            return;

        Singleton<MatchManager>.Instance.SetCurrentLevel(stage);
        Singleton<GameManager>.Instance.CurrentSceneState = SceneState.THREEMATCH;
    }

    public void OnOption()
    {
        (PopupManager.Instance.Show("OptionPopup") as OptionPopup)?.Init();
    }

    public void OnDaily()
    {
        (PopupManager.Instance.Show("DailyPopup") as DailyPopup)?.Init();
    }

    public void OnDiary()
    {
        (PopupManager.Instance.Show("DiaryPopup") as DiaryPopup)?.Init();
    }

    public void OnShop()
    {
        (PopupManager.Instance.Show("ShopPopup") as ShopPopup)?.Init(true);
    }

    public void OnNoAds()
    {
        (PopupManager.Instance.Show("NoAdsPopup") as NoAdsPopup)?.Init(true);
    }

    public void OnGoogle()
    {
        (PopupManager.Instance.Show("GooglePopup") as GooglePopup)?.Init();
    }
    #endregion
}
