/*
 * Builds the Main or Test scene entirely in code and returns its root. Build first takes the
 * pooled prefab groups from Prefabs.Build, then creates cameras, UIRoot, the managers, the object
 * pools, popups, tutorial, and the objects for each screen, wiring them to each other through
 * direct assignment and Set. The screens are built after UIRoot is moved to the end of the root's
 * children, and ThreeMatchUI is linked to Background once both exist. The root is switched on only
 * as the final step. ConsolePlayer's Look later finds parts of this tree by the names given here,
 * such as "Popups" and "Towers".
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using static SceneTools;

/// <summary>
/// 씬 (Main, Test) 을 코드로 만든다 : 씬에 있던 오브젝트와 인스펙터 값
/// 씬 전체를 꺼진 상태로 만들고 연결한 뒤에 켠다 (씬 로드처럼 Awake 가 한번에 불린다).
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Sound effect names; Clips turns each one into a half-second clip for AudioManager's audios
    /// list, in this order.
    /// </summary>
    public static readonly string[] SoundList =
    {
        "3match", "big_line", "bomb_first", "bomb_second", "bonus_gem", "button",
        "combo1", "combo2", "combo3", "combo4", "combo5", "combo6", "combo7", "combo8",
        "doublerainbow", "drop", "findartifact", "get_seed", "increaseO20", "increaseT20", "item_activated", "item_use",
        "missionpopup", "owlfly", "owlstart", "owlsuccess", "rainbow", "rainbowhit", "result_failed", "result_success",
        "score1", "score2", "score3", "shuffle", "swap",
    };

    /// <summary>
    /// Background music names; each becomes a 60-second clip.
    /// </summary>
    public static readonly string[] BGMList = { "stage_BGM1", "stage_BGM2", "stage_BGM3", "stage_clear" };

    /// <summary>
    /// Eleven languages. LanguagePopup gets one button per entry, placed by its index.
    /// </summary>
    public static readonly SystemLanguage[] LanguageList =
    {
        SystemLanguage.English, SystemLanguage.Korean, SystemLanguage.Japanese, SystemLanguage.ChineseSimplified, SystemLanguage.ChineseTraditional,
        SystemLanguage.Indonesian, SystemLanguage.Vietnamese, SystemLanguage.Thai, SystemLanguage.Portuguese, SystemLanguage.Russian, SystemLanguage.Spanish,
    };

    /// <summary>
    /// Offsets that keep the UI and the world map apart from the board at the origin. Each of their
    /// cameras sits 10 units in front of its area.
    /// </summary>
    static readonly Vector3 UIPosition = new Vector3(1000f, 0f, 0f);
    static readonly Vector3 WorldMapPosition = new Vector3(0f, 1000f, 0f);

    static readonly SkeletonDataAsset npcData = new SkeletonDataAsset()
        .Add("idle", 1f).Add("talk", 1f).Add("move_in", 0.5f).Add("move_out", 0.5f).Add("action_win", 1f).Add("action_lose", 1f);
    static readonly SkeletonDataAsset resultData = new SkeletonDataAsset()
        .Add("star", 1.5f, ("sound_01", 0.3f), ("sound_02", 0.7f), ("sound_03", 1.1f));
    static readonly SkeletonDataAsset owlData = new SkeletonDataAsset()
        .Add("move_in", 1f).Add("idle", 1f).Add("idle_action", 1f).Add("move_right", 0.5f).Add("action_flight", 0.5f).Add("move_out", 1f);
    /// <summary>
    /// The sky track lasts 120 seconds, with time events at 0, 40, 60 and 100 seconds.
    /// </summary>
    static readonly SkeletonDataAsset backgroundData = new SkeletonDataAsset()
        .Add("idle_time", 120f, ("time_day", 0f), ("time_sunset", 40f), ("time_night", 60f), ("time_sunset2", 100f));
    static readonly SkeletonDataAsset cloudData = new SkeletonDataAsset()
        .Add("idle_day", 10f).Add("idle_sunset", 10f).Add("idle_night", 10f);

    /// <summary> sceneName : "Main" 또는 "Test" (Test 씬은 testLevel 스테이지를 바로 플레이) </summary>
    public static GameObject Build(string sceneName, int testLevel = 1)
    {
        // Built first, because the pools below take their arrays from it.
        Dictionary<ObjectPoolType, Objects[]> prefabs = Prefabs.Build();

        GameObject root = Obj(sceneName, null, false);

        // 카메라
        Camera gameCamera = Add<Camera>("GameCamera", root);
        // The game camera sits 30 units in front of the board at the origin. Its CameraShaker is
        // handed to MatchManager as the only entry in cameraShakeList.
        gameCamera.transform.localPosition = new Vector3(0f, 0f, -30f);
        CameraShaker shaker = gameCamera.gameObject.AddComponent<CameraShaker>();
        Camera worldCamera = Add<Camera>("WorldCamera", root);
        worldCamera.transform.localPosition = WorldMapPosition + new Vector3(0f, 0f, -10f);
        Camera uiCamera = Add<Camera>("UICamera", root);
        uiCamera.transform.localPosition = UIPosition + new Vector3(0f, 0f, -10f);
        // An orthographic size of 1 shows two world units of height. The UIRoot scale below of 2 /
        // Screen.height fits that height to Screen.height UI units. For example, with a height of
        // 1280 the scale is 1/640, so a widget at y 560 sits 0.875 units above the centre.
        uiCamera.orthographicSize = 1f;

        GameObject uiRoot = Obj("UIRoot", root, UIPosition);
        uiRoot.transform.localScale = Vector3.one * (2f / Screen.height);

        // 매니저 (먼저 깨어난다)
        GameObject gameManagerObj = Obj("GameManager", root);
        GameManager gameManager = gameManagerObj.AddComponent<GameManager>();
        gameManager.LevelInfo = gameManagerObj.AddComponent<LevelInfo>();
        gameManager.GameCamera = gameCamera;
        gameManager.WorldCamera = worldCamera;
        // Main starts at level 0; only the Test scene uses testLevel.
        gameManager.Level = sceneName == "Test" ? testLevel : 0;

        MatchManager matchManager = Add<MatchManager>("MatchManager", root);
        Set(matchManager, "m_GameManager", gameManager);
        Set(matchManager, "cameraShakeList", new List<CameraShaker> { shaker });

        AudioManager audioManager = Add<AudioManager>("AudioManager", root);
        Set(audioManager, "audios", Clips(SoundList, 0.5f));
        Set(audioManager, "audiosBGM", Clips(BGMList, 60f));

        Add<CustomStopWatch>("CustomStopWatch", root);
        Add<IAPManager>("IAPManager", root);

        ObjectPoolManager poolManager = Add<ObjectPoolManager>("ObjectPoolManager", root);
        // The board pools sit under the ObjectPoolManager's own object, while the UI and Mask
        // pools go under UIRoot so their objects live in UI space.
        GameObject board = poolManager.gameObject;
        poolManager.MapTiles = Pool("MapTiles", board, prefabs[ObjectPoolType.MAPTILES]);
        poolManager.Blocks = Pool("Blocks", board, prefabs[ObjectPoolType.BLOCKS]);
        poolManager.Tiles = Pool("Tiles", board, prefabs[ObjectPoolType.TILES]);
        poolManager.Locks = Pool("Locks", board, prefabs[ObjectPoolType.LOCKS]);
        poolManager.Spines = Pool("Spines", board, prefabs[ObjectPoolType.SPINES]);
        poolManager.Effects = Pool("Effects", board, prefabs[ObjectPoolType.EFFECTS]);
        poolManager.Gravitys = Pool("Gravitys", board, prefabs[ObjectPoolType.GRAVITYS]);
        poolManager.UI = Pool("UI", uiRoot, prefabs[ObjectPoolType.UI]);
        poolManager.Mask = Pool("Mask", uiRoot, prefabs[ObjectPoolType.MASK]);

        PopupManager popupManager = Add<PopupManager>("PopupManager", uiRoot);
        GameObject popups = Obj("Popups", uiRoot);
        // Each popup is registered in popupList under the name of its object.
        foreach (PopupInit popup in BuildPopups(popups))
        {
            AddItem(popupManager, "popupList", "name", popup.name, "popup", popup);
        }

        TopBannerGlow bannerGlow = Add<TopBannerGlow>("TopBannerGlow", uiRoot);
        Set(bannerGlow, "glow", Obj("Glow", bannerGlow.gameObject, false));

        BuildTutorial(uiRoot);

        // 화면별 오브젝트
        gameManager.PrologueSceneList = new List<GameObject> { BuildPrologue(uiRoot) };
        gameManager.TitleSceneList = new List<GameObject> { BuildTitle(uiRoot, sceneName == "Main") };
        // The world map puts its tower template and the Towers root under the scene root rather
        // than under UIRoot, so they sit in the world camera's area.
        gameManager.WorldMapSceneList = new List<GameObject> { BuildWorldMap(uiRoot, root) };
        // 화면은 매니저 다음에 깨어난다
        uiRoot.transform.SetAsLastSibling();
        // The three-match UI and the background are built after the sibling move. The background's
        // component is then set into ThreeMatchUI, so that link exists only once both objects do.
        GameObject threeMatch = BuildThreeMatch(uiRoot, uiCamera);
        GameObject background = BuildBackground(root);
        Set(threeMatch.GetComponent<ThreeMatchUI>(), "background", background.GetComponent<Background>());
        // Both the three-match UI and the board background belong to the three-match scene list.
        gameManager.ThreeMatchSceneList = new List<GameObject> { threeMatch, background };

        // Switching the root on last means nothing under it becomes active before all the wiring
        // above is done.
        root.SetActive(true);
        return root;
    }

    static List<AudioClip> Clips(string[] names, float length)
    {
        var clips = new List<AudioClip>();
        foreach (string name in names)
        {
            // The sample count is the length times 44100, in one channel. A sound clip therefore
            // gets 22050 samples, and a music clip gets 2,646,000.
            clips.Add(AudioClip.Create(name, (int)(length * 44100), 1, 44100, false));
        }
        return clips;
    }

    static ObjectPools Pool(string name, GameObject parent, Objects[] list)
    {
        ObjectPools pool = Add<ObjectPools>(name, parent);
        // The pool keeps the array that Prefabs.Take produced for this type.
        pool.ObjectList = list;
        return pool;
    }

    #region 화면
    static GameObject BuildPrologue(GameObject uiRoot)
    {
        GameObject obj = Obj("Prologue", uiRoot);
        PrologueUI prologueUI = obj.AddComponent<PrologueUI>();
        Set(prologueUI, "ani_Prologue", Add<Animator>("Animation", obj));
        prologue prologueText = obj.AddComponent<prologue>();
        var texts = new List<UnityEngine.UI.Text>();
        // Four texts, Text1 to Text4, are passed in this order as textList.
        for (int i = 0; i < 4; i++)
        {
            texts.Add(Add<UnityEngine.UI.Text>($"Text{i + 1}", obj));
        }
        Set(prologueText, "textList", texts);
        Button("Skip", obj, new Vector3(280f, -580f, 0f));
        return obj;
    }

    // Test 씬에는 시작 처리가 없다 (GameManager 가 직접 데이터를 부른다)
    static GameObject BuildTitle(GameObject uiRoot, bool startUp)
    {
        GameObject obj = Obj("Title", uiRoot);
        // Only Main gets TitleUI; the Test title has just the logo and the Start button.
        if (startUp)
        {
            obj.AddComponent<TitleUI>();
        }
        Label("Logo", obj, "Flower Witch");
        Button("Start", obj, new Vector3(0f, -400f, 0f));
        return obj;
    }

    static GameObject BuildWorldMap(GameObject uiRoot, GameObject root)
    {
        GameObject obj = Obj("WorldMapUI", uiRoot);
        WorldMapUI worldMap = obj.AddComponent<WorldMapUI>();
        Set(worldMap, "lb_Acorn", Label("Acorn", obj));
        Set(worldMap, "lb_Star", Label("Star", obj));
        Set(worldMap, "lb_ItemList", new List<UILabel> { Label("Item1", obj), Label("Item2", obj), Label("Item3", obj) });

        GameObject daily = Button("Daily", obj, new Vector3(-280f, 400f, 0f));
        // The Daily button's Glow child starts switched off.
        Obj("Glow", daily, false);
        Set(worldMap, "obj_DailyButton", daily);
        Set(worldMap, "obj_NoAdsButton", Button("NoAds", obj, new Vector3(280f, 400f, 0f)));
        foreach (string button in new[] { "Option", "Diary", "Shop", "Google" })
        {
            Button(button, obj, Vector3.zero);
        }

        // 스테이지 노드 (월드 카메라가 보는 곳)
        GameObject tower = Obj("Tower", Obj("Prefabs", root, false));
        tower.AddComponent<UILabel>();
        tower.AddComponent<UISprite>();
        Label("Star", tower);
        Set(worldMap, "towerObject", tower);
        // Towers is placed at WorldMapPosition; Look finds it by this name.
        Set(worldMap, "towerRoot", Obj("Towers", root, WorldMapPosition).transform);
        return obj;
    }

    static GameObject BuildThreeMatch(GameObject uiRoot, Camera uiCamera)
    {
        GameObject obj = Obj("ThreeMatchUI", uiRoot);
        ThreeMatchUI ui = obj.AddComponent<ThreeMatchUI>();
        ui.camera2D = uiCamera;

        // The top bar sits at y 560 and the bottom bar at y -560 in UI units.
        GameObject top = Obj("Top", obj, new Vector3(0f, 560f, 0f));
        Set(ui, "lb_Stage", Label("Stage", top));
        Set(ui, "lb_Move", Label("Move", top));
        Set(ui, "lb_Score", Label("Score", top));
        var stars = new List<StarInfomation>();
        for (int i = 0; i < 3; i++)
        {
            UISprite star = Sprite($"Star{i + 1}", top, "star_empty");
            // Each star keeps an inactive star_full sprite as its fill.
            stars.Add(new StarInfomation { parent = star, overide = Sprite("Fill", star.gameObject, "star_full", false) });
        }
        Set(ui, "starList", stars);

        for (int i = 0; i < 3; i++)
        {
            ui.missions.Add(Prefabs.Mission($"Mission{i + 1}", top));
        }

        GameObject bottom = Obj("Bottom", obj, new Vector3(0f, -560f, 0f));
        for (int i = 0; i < 3; i++)
        {
            // The three item buttons sit at x -250, -130 and -10, and Pause sits at 280.
            GameObject itemObj = Button($"ITEM{i + 1}", bottom, new Vector3(-250f + 120f * i, 0f, 0f));
            SpecialItem item = itemObj.AddComponent<SpecialItem>();
            Set(item, "lb_Amount", Label("Amount", itemObj));
            Set(item, "selectionParticle", Obj("Selection", itemObj, false));
            item.sr_freeLabel = Sprite("Free", itemObj, "free", false);
            ui.specialItemList.Add(item);
        }
        Button("Pause", bottom, new Vector3(280f, 0f, 0f));

        ui.owl = BuildOwl(obj);
        return obj;
    }

    static OwlEvent BuildOwl(GameObject parent)
    {
        // The owl starts switched off. Its originalPosition below equals this local position, and
        // its endPosition mirrors the x.
        GameObject obj = Obj("Owl", parent, new Vector3(-300f, 350f, 0f), false);
        SkeletonAnimation spine = AddSpine(obj, "idle", owlData);
        OwlEvent owl = obj.AddComponent<OwlEvent>();
        Set(owl, "spine", spine);

        GameObject info = Obj("Info", obj, false);
        Set(owl, "owlInfo", new OwlInfo { main = info, icon = Sprite("Icon", info), count = Label("Count", info) });
        Set(owl, "_material", new Material());
        Set(owl, "spriteList", new List<OwlSprite> { new OwlSprite { Name = "A10", Sprite = new Sprite { name = "A10" } } });
        Set(owl, "originalPosition", new Vector3(-300f, 350f, 0f));
        Set(owl, "endPosition", new Vector3(300f, 350f, 0f));
        // MovePosition is placed at the same height as the top bar.
        Set(owl, "lb_move", Obj("MovePosition", parent, new Vector3(0f, 560f, 0f)).transform);
        return owl;
    }

    static GameObject BuildBackground(GameObject root)
    {
        // A z of 10 puts the background behind the board plane, as seen from the game camera at z
        // -30.
        GameObject obj = Obj("Background", root, new Vector3(0f, 0f, 10f));
        Background background = obj.AddComponent<Background>();
        Set(background, "go_star", Obj("Star", obj, false));
        Set(background, "sa_BackGround", new List<SkeletonAnimation> { SpineObject("Sky", obj, "idle_time", backgroundData, true) });
        AddItem(background, "sa_Cloud", "cloud", SpineObject("Cloud", obj, "idle_day", cloudData, true), "startTrackTime", 0f, "startTrackScale", 0.3f, "opercity", 1f);
        return obj;
    }

    static void BuildTutorial(GameObject uiRoot)
    {
        GameObject obj = Obj("TutorialUI", uiRoot);
        TutorialUI tutorial = obj.AddComponent<TutorialUI>();
        Set(tutorial, "_glow", Obj("Glow", obj, false));
        GameObject storyView = Obj("StoryView", obj, false);
        Set(tutorial, "storyView", storyView);
        // The skip button starts switched off.
        Set(tutorial, "skipBtn", Button("SkipButton", obj, new Vector3(280f, 580f, 0f), false));

        var characters = new List<TutorialCharacter>();
        foreach (string name in new[] { "Witch", "Owl" })
        {
            GameObject character = Obj(name, storyView, false);
            NPCAnimation npc = character.AddComponent<NPCAnimation>();
            Set(npc, "spine", SpineObject("Spine", character, "idle", npcData));
            characters.Add(new TutorialCharacter
            {
                Character = npc,
                CharacterName = name,
                OriginPosition = new Vector2(name == "Witch" ? -200f : 200f, -300f),
                Name = Label("Name", storyView, name),
                Context = Label(name + "Context", storyView),
            });
        }
        Set(tutorial, "charList", characters);
    }
    #endregion

    #region 팝업
    static List<PopupInit> BuildPopups(GameObject parent)
    {
        var list = new List<PopupInit>();

        // The out parameter receives each popup's body, and that same variable is reused for every
        // popup that follows.
        NoticePopup notice = Popup<NoticePopup>("NoticePopup", parent, list, out GameObject p);
        Set(notice, "context", Label("Context", p));

        Popup<LoadingPopup>("LoadingPopup", parent, list, out p);

        RewardPopup reward = Popup<RewardPopup>("RewardPopup", parent, list, out p);
        Set(reward, "lb_Amount", Label("Amount", p));
        UIGrid rewardGrid = Add<UIGrid>("Grid", p);
        Set(reward, "gr_Grid", rewardGrid);
        var icons = new List<RewardInfo>();
        foreach (string icon in new[] { "Acorn", "Item1", "Item2", "Item3" })
        {
            icons.Add(new RewardInfo { m_Icon = Obj(icon, rewardGrid.gameObject), m_IsActive = true });
        }
        Set(reward, "obj_IconList", icons);

        // Every popup here passes a depth of 0. The second number is the title's localize number,
        // and only popups that are given one get a Heading label.
        ResultPopup result = Popup<ResultPopup>("ResultPopup", parent, list, out p, 0, 56);
        Set(result, "pn_depth", Add<UIPanel>("Depth", p));
        Set(result, "resultNPC", SpineObject("NPC", p, "move_in", npcData, false, false));
        Set(result, "lb_StageNumber", Label("StageNumber", p));
        Set(result, "lb_Score", Label("Score", p));
        Set(result, "lb_Acron", Label("Acorn", Obj("AcornPanel", p)));
        // Next, Retry and Out are grouped under one Buttons object.
        Set(result, "btn_List", Buttons(p, "Buttons", "Next", "Retry", "Out"));
        Set(result, "ads_BtnList", AdsBonus("AdsBonus", p).gameObject);
        Set(result, "btn_Glow", Obj("Glow", p, false));
        var resultAnim = new List<SkeletonAnimation>();
        for (int i = 0; i < 3; i++)
        {
            resultAnim.Add(SpineObject($"Star{i + 1}", p, "star", resultData, false, false));
        }
        Set(result, "resultAnim", resultAnim);

        FailPopup fail = Popup<FailPopup>("FailPopup", parent, list, out p, 0, 58);
        Set(fail, "lb_StageNumber", Label("StageNumber", p));
        Set(fail, "lb_Score", Label("Score", p));
        Set(fail, "lb_BG", Obj("Background", p));
        Set(fail, "resultNPC", SpineObject("NPC", p, "move_in", npcData, false, false));
        Set(fail, "btnList", Buttons(p, "Buttons", "Retry", "Out"));

        ContinuePopup continuePopup = Popup<ContinuePopup>("ContinuePopup", parent, list, out p, 0, 59);
        Set(continuePopup, "lb_moveText", Label("MoveText", p));
        Set(continuePopup, "lb_AcornBtn", Label("AcornButton", p));
        Set(continuePopup, "lb_AcornTop", Label("AcornTop", p));
        Set(continuePopup, "adFreeGlow", Obj("AdFreeGlow", p, false));

        PausePopup pause = Popup<PausePopup>("PausePopup", parent, list, out p, 0, 60);
        Set(pause, "m_BGMGlow", Obj("BGMOff", p, false));
        Set(pause, "m_SFXGlow", Obj("SFXOff", p, false));
        Set(pause, "m_SpeedLabel", Label("Speed", p));

        ExitPopup exit = Popup<ExitPopup>("ExitPopup", parent, list, out p, 0, 61);
        Set(exit, "pb_MoreGame", Obj("MoreGame", p));

        ShopPopup shop = Popup<ShopPopup>("ShopPopup", parent, list, out p, 0, 62);
        // The shop gets eight items, ShopItem1 to ShopItem8.
        Shop(shop, p, "ShopItem", 8, false);
        shop.ads_Button = AdsBonus("AdsBonus", p);
        foreach (ShopItemType type in System.Enum.GetValues(typeof(ShopItemType)))
        {
            // The shop enables every item type except ADS1, while the no-ads popup below enables
            // only ADS1.
            shop.typeCheckList.Add(new ShopItemTypeList { type = type, isEnable = type != ShopItemType.ADS1 });
        }

        NoAdsPopup noAds = Popup<NoAdsPopup>("NoAdsPopup", parent, list, out p, 0, 63);
        // With a count of 1, the single item is named just NoAdsItem and uses AdsItem.
        Shop(noAds, p, "NoAdsItem", 1, true);
        foreach (ShopItemType type in System.Enum.GetValues(typeof(ShopItemType)))
        {
            noAds.typeCheckList.Add(new ShopItemTypeList { type = type, isEnable = type == ShopItemType.ADS1 });
        }

        BuyItemPopup buyItem = Popup<BuyItemPopup>("BuyItemPopup", parent, list, out p);
        Set(buyItem, "lb_ItemName", Label("ItemName", p));
        Set(buyItem, "lb_ItemContext", Label("ItemContext", p));
        Set(buyItem, "lb_ItemAmount", Label("ItemAmount", p));
        Set(buyItem, "lb_AcornBtn", Label("AcornButton", p));
        Set(buyItem, "lb_AcornTop", Label("AcornTop", p));
        Set(buyItem, "sr_ItemImage", Sprite("ItemImage", p));
        UIGrid buttonGrid = Add<UIGrid>("Buttons", p);
        Set(buyItem, "gr_ButtonGrid", buttonGrid);
        // Buy, Ads and Use share one grid.
        Set(buyItem, "obj_BuyButton", Button("Buy", buttonGrid.gameObject, Vector3.zero));
        Set(buyItem, "obj_AdsButton", Button("Ads", buttonGrid.gameObject, Vector3.zero));
        Set(buyItem, "obj_UseButton", Button("Use", buttonGrid.gameObject, Vector3.zero));

        InGameDiaryPopup inGameDiary = Popup<InGameDiaryPopup>("InGameDiaryPopup", parent, list, out p);
        GameObject diaryScroll = Obj("Scroll", p);
        Set(inGameDiary, "diaryText", Label("DiaryText", diaryScroll));
        Set(inGameDiary, "pn_ScrollPanel", diaryScroll.AddComponent<UIPanel>());
        Set(inGameDiary, "sv_ScrollView", diaryScroll.AddComponent<UIScrollView>());
        Set(inGameDiary, "bc_collider", diaryScroll.AddComponent<BoxCollider2D>());

        LanguagePopup language = Popup<LanguagePopup>("LanguagePopup", parent, list, out p, 0, 64);
        for (int i = 0; i < LanguageList.Length; i++)
        {
            // Rows step down 60 units from y 300, so the eleventh language sits at -300. Each
            // entry pairs a language with its row's inactive Check sprite.
            GameObject row = Button(LanguageList[i].ToString(), p, new Vector3(0f, 300f - 60f * i, 0f));
            AddItem(language, "checkList", "SelectLanguage", LanguageList[i], "CheckSprite", Sprite("Check", row, "check", false));
        }

        Popup<ReviewPopup>("ReviewPopup", parent, list, out p, 0, 65);

        OptionPopup option = Popup<OptionPopup>("OptionPopup", parent, list, out p, 0, 66);
        Set(option, "m_BGMGlow", Obj("BGMOff", p, false));
        Set(option, "m_SFXGlow", Obj("SFXOff", p, false));
        Set(option, "m_LoginLabel", Label("Login", p));
        Set(option, "m_SpeedLabel", Label("Speed", p));

        DailyPopup dailyPopup = Popup<DailyPopup>("DailyPopup", parent, list, out p, 0, 67);
        var dailyList = new List<Daily>();
        for (int i = 0; i < 7; i++)
        {
            // Seven Daily slots, Daily1 to Daily7.
            dailyList.Add(Daily($"Daily{i + 1}", p));
        }
        Set(dailyPopup, "daily", dailyList);

        DiaryPopup diaryPopup = Popup<DiaryPopup>("DiaryPopup", parent, list, out p, 0, 68);
        GameObject diaryPanel = Obj("Scroll", p);
        // The scroll view is added before the grid and the diaries, so the parent lookup in Diary
        // can find it for them.
        UIScrollView scrollView = diaryPanel.AddComponent<UIScrollView>();
        UIGrid diaryGrid = Add<UIGrid>("Grid", diaryPanel);
        diaryGrid.vertical = true;
        Set(diaryPopup, "subPanel", diaryPanel.AddComponent<UIPanel>());
        Set(diaryPopup, "scrollView", scrollView);
        Set(diaryPopup, "grid", diaryGrid);
        // The template Diary sits under an inactive Prefabs object inside the body, whose parent
        // chain has no UIScrollView, so its m_scroll is null. The three diaries under the grid get
        // diaryPanel's scroll view.
        Set(diaryPopup, "diaryObject", Diary("Diary", Obj("Prefabs", p, false)).gameObject);
        var diaries = new List<Diary>();
        for (int i = 0; i < 3; i++)
        {
            diaries.Add(Diary($"Diary{i + 1}", diaryGrid.gameObject));
        }
        Set(diaryPopup, "diaryList", diaries);

        GooglePopup google = Popup<GooglePopup>("GooglePopup", parent, list, out p);
        Set(google, "lb_Title", Label("Title", p));

        return list;
    }

    // 팝업 : PopupInit + UIPanel + 애니메이션 되는 Parent, 제목 라벨은 로컬라이즈
    static T Popup<T>(string name, GameObject parent, List<PopupInit> list, out GameObject body, int depth = 0, int titleText = 0) where T : PopupInit
    {
        GameObject obj = Obj(name, parent);
        T popup = obj.AddComponent<T>();
        obj.AddComponent<UIPanel>();
        // All popup content goes under the Parent child, which is also set as popup.Parent.
        body = Obj("Parent", obj);
        popup.Parent = body;
        Set(popup, "ShowAnimationType", PopupAnimationType.UPSCALE);
        Set(popup, "HideAnimationType", PopupAnimationType.DOWNSCALE);
        Set(popup, "AnimationSpeed", 0.3f);
        Set(popup, "depth", depth);
        // The title number becomes a localizeList entry that pairs the Heading label with that
        // number.
        if (titleText > 0)
        {
            AddItem(popup, "localizeList", "tooltip", "title", "label", Label("Heading", body), "localizeNumber", titleText);
        }
        // Every popup gets a Close button at (250, 400) inside its body.
        Button("Close", body, new Vector3(250f, 400f, 0f));
        list.Add(popup);
        return popup;
    }

    static GameObject Buttons(GameObject parent, string name, params string[] buttons)
    {
        GameObject obj = Obj(name, parent);
        foreach (string button in buttons)
        {
            Button(button, obj, Vector3.zero);
        }
        return obj;
    }

    static AdsBonusPanel AdsBonus(string name, GameObject parent)
    {
        GameObject obj = Button(name, parent, Vector3.zero);
        AdsBonusPanel panel = obj.AddComponent<AdsBonusPanel>();
        Set(panel, "amount", Label("Amount", obj));
        Set(panel, "glow", Obj("Glow", obj, false));
        TweenScale tween = obj.AddComponent<TweenScale>();
        tween.to = Vector3.one * 1.1f;
        tween.loop = true;
        tween.enabled = false;
        Set(panel, "tween", tween);
        return panel;
    }

    static void Shop(ShopPopup shop, GameObject body, string itemName, int count, bool noAds)
    {
        GameObject scroll = Obj("Scroll", body);
        shop.pn_ScrollPanel = scroll.AddComponent<UIPanel>();
        shop.sv_ScrollView = scroll.AddComponent<UIScrollView>();
        shop.gr_ItemGrid = Add<UIGrid>("Grid", scroll);
        shop.gr_ItemGrid.vertical = true;
        for (int i = 0; i < count; i++)
        {
            // A count of 1 keeps the bare item name; otherwise the items are numbered from 1.
            GameObject obj = Button(count == 1 ? itemName : $"{itemName}{i + 1}", shop.gr_ItemGrid.gameObject, Vector3.zero);
            // No-ads items use AdsItem, stored in the same ShopItem list as regular items.
            ShopItem item = noAds ? obj.AddComponent<AdsItem>() : obj.AddComponent<ShopItem>();
            item.lb_Acron = Label("Acorn", obj);
            item.lb_Plus = Label("Plus", obj);
            item.lb_Price = Label("Price", obj);
            item.lb_Icon = Sprite("Tag", obj);
            item.lb_PlusText = Obj("PlusText", obj);
            item.sr_PlusAcron = Obj("PlusAcorn", obj);
            item.obj_Icon = new List<GameObject>();
            foreach (string icon in new[] { "Gold", "Package", "Item1", "Item2", "Item3" })
            {
                item.obj_Icon.Add(Obj(icon, obj));
            }
            // Both package objects start switched off.
            item.obj_Package = new List<GameObject> { Obj("Package1", obj, false), Obj("Package2", obj, false) };
            shop.shopItemList.Add(item);
        }
    }

    static Daily Daily(string name, GameObject parent)
    {
        GameObject obj = Obj(name, parent);
        Daily daily = obj.AddComponent<Daily>();
        Set(daily, "day", Label("Day", obj));
        GameObject oneItem = Obj("OneItem", obj);
        GameObject twoItem = Obj("TwoItem", obj);
        Set(daily, "oneItem", oneItem);
        Set(daily, "twoItem", twoItem);
        Set(daily, "icon", Sprite("Icon", oneItem));
        Set(daily, "amount", Label("Amount", oneItem));
        Set(daily, "amount2", Label("Acorn", twoItem));
        Set(daily, "amount3", Label("Item", twoItem));
        Set(daily, "rank", Obj("Rank", obj, false));
        Set(daily, "check", Obj("Check", obj, false));
        Set(daily, "onemore", Label("OneMore", obj));
        Set(daily, "glow", Sprite("Glow", obj));
        Set(daily, "complete", Label("Complete", obj));
        Set(daily, "obj_ADButton", Button("AdButton", obj, Vector3.zero));
        Set(daily, "obj_Complete", Obj("AdComplete", obj, false));
        return daily;
    }

    static Diary Diary(string name, GameObject parent)
    {
        GameObject obj = Button(name, parent, Vector3.zero);
        Diary diary = obj.AddComponent<Diary>();
        Set(diary, "m_glow", Obj("Glow", obj, false));
        Set(diary, "m_view", obj.AddComponent<UIDragScrollView>());
        Set(diary, "m_scroll", parent.GetComponentInParentScroll());
        return diary;
    }

    static UIScrollView GetComponentInParentScroll(this GameObject obj)
    {
        // The walk starts at the object itself and goes up through its parents, returning the
        // first UIScrollView found, or null when it reaches the top.
        for (Transform t = obj.transform; t != null; t = t.parent)
        {
            UIScrollView scroll = t.GetComponent<UIScrollView>();
            if (scroll != null)
            {
                return scroll;
            }
        }
        return null;
    }
    #endregion
}
