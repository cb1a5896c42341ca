/*
 * Loads the game's JSON tables into static holders, derives balance settings and localized text
 * from them, and saves and restores player progress through PlayerPrefs. Each table file holds a
 * bare JSON array, which is wrapped in an object whose key matches the holder's list field so that
 * JsonUtility can fill it. InitializeData chains the steps: parse the tables, copy balance values
 * into GameSystemData, build the TEXT dictionary, read saved values into UserData.data, then set
 * isLoaded. SetRemoteConfigData overwrites balance, IAP, daily bonus and item price values in
 * place, so it only works once the tables are parsed. SavePrefsData writes the same keys back and
 * does nothing until isLoaded is set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wrapper for the balance table; the list field name must equal the key DataParsingLoad wraps
/// around the array, or JsonUtility leaves the list null.
/// </summary>
[System.Serializable]
public class JsonBalance
{
    public List<BalanceParseData> BALANCE_DATA;
    /// <summary>
    /// List.Find scans in order and returns the first row whose BALANCE_ID matches, or the type's
    /// default when none does.
    /// </summary>
    public BalanceParseData FIND(string ID)
    {
        return BALANCE_DATA.Find(x => x.BALANCE_ID == ID);
    }
}
/// <summary>
/// Like every wrapper here, this only carries the parsed list, with the field named exactly as the
/// JSON key built in DataParsingLoad.
/// </summary>
[System.Serializable]
public class JsonStage
{
    public List<StageParseData> STAGE_DATA;
}
[System.Serializable]
public class JsonIAP
{
    public List<IAPParseData> IAP_DATA;
}
[System.Serializable]
public class JsonLocalize
{
    public List<LocalizeParseData> TEXT_DATA;
    /// <summary>
    /// Looks up a text row by numeric ID; the first match is returned, and a missing ID gives the
    /// type's default.
    /// </summary>
    public LocalizeParseData FIND(int ID)
    {
        return TEXT_DATA.Find(x => x.TEXT_ID == ID);
    }
}
[System.Serializable]
public class JsonEvent
{
    public List<EventParseData> EVENT_DATA;
}
[System.Serializable]
public class JsonMission
{
    public List<MissionParseData> EVENT_M_DATA;
}
[System.Serializable]
public class JsonDaily
{
    public List<DailyParseData> DAILYBONUS_DATA;
}
[System.Serializable]
public class JsonItem
{
    public List<ItemParseData> ITEM_DATA;
    /// <summary>
    /// Two lookups over the same list: this one matches ITEM_TYPE by string, the int overload below
    /// matches ITEM_ID.
    /// </summary>
    public ItemParseData FIND(string ID)
    {
        return ITEM_DATA.Find(x => x.ITEM_TYPE == ID);
    }
    public ItemParseData FIND(int ID)
    {
        return ITEM_DATA.Find(x => x.ITEM_ID == ID);
    }
}
[System.Serializable]
public class JsonStory
{
    public List<StoryParseData> STORY_DATA;
}
[System.Serializable]
public class JsonTutorial
{
    public List<TutorialParseData> TUTORIAL_DATA;
}
[System.Serializable]
public class JsonDiary
{
    public List<DiaryParseData> DIARY_DATA;
}
[System.Serializable]
public class JsonAchievement
{
    public List<AchievementParseData> ACHIEVEMENT_DATA;
}
/// <summary>
/// Shared static tables. Each starts as an empty wrapper whose list is null until DataParsingLoad
/// replaces it, so reading a list before loading throws.
/// </summary>
public static class PARSINGDATA
{
    public static JsonBalance BALANCE_DATA = new JsonBalance();
    public static JsonStage STAGE_DATA = new JsonStage();
    public static JsonIAP IAP_DATA = new JsonIAP();
    public static JsonLocalize TEXT_DATA = new JsonLocalize();
    /// <summary>
    /// Text for the selected language keyed by TEXT_ID, rebuilt by SetLocalize.
    /// </summary>
    public static Dictionary<int, string> TEXT = new Dictionary<int, string>();
    public static JsonEvent EVENT_DATA = new JsonEvent();
    public static JsonMission EVENT_M_DATA = new JsonMission();
    public static JsonDaily DAILYBONUS_DATA = new JsonDaily();
    public static JsonItem ITEM_DATA = new JsonItem();
    public static JsonStory STORY_DATA = new JsonStory();
    public static JsonTutorial TUTORIAL_DATA = new JsonTutorial();
    public static JsonDiary DIARY_DATA = new JsonDiary();
    public static JsonAchievement ACHIEVEMENT_DATA = new JsonAchievement();

    /// <summary>
    /// Converts the two-character sequence backslash-n into a real newline, so "A\\nB" in the table
    /// prints on two lines. An unknown ID returns the literal string "NULL" rather than throwing.
    /// </summary>
    public static string FINDTEXT(int id)
    {
        if (TEXT.ContainsKey(id))
            return TEXT[id].Replace("\\n", "\n");
        else
            return "NULL";
    }
}

public static class DataParse
{
    /// <summary>
    /// Set only at the end of InitializeData; SavePrefsData checks it before writing anything.
    /// </summary>
    static public bool isLoaded = false;

    /// <summary>
    /// Each file is expected to hold a JSON array, which is wrapped into an object. For example,
    /// [{...}] becomes {"BALANCE_DATA":[{...}]}. The achievement file path is ACHIEVEMENTS_DATA,
    /// but only the wrapping key has to match the field.
    /// </summary>
    static public void DataParsingLoad()
    {
        PARSINGDATA.BALANCE_DATA = JsonUtility.FromJson<JsonBalance>("{\"BALANCE_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/BALANCE_DATA") + "}");
        PARSINGDATA.DAILYBONUS_DATA = JsonUtility.FromJson<JsonDaily>("{\"DAILYBONUS_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/DAILYBONUS_DATA") + "}");
        PARSINGDATA.DIARY_DATA = JsonUtility.FromJson<JsonDiary>("{\"DIARY_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/DIARY_DATA") + "}");
        PARSINGDATA.EVENT_DATA = JsonUtility.FromJson<JsonEvent>("{\"EVENT_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/EVENT_DATA") + "}");
        PARSINGDATA.EVENT_M_DATA = JsonUtility.FromJson<JsonMission>("{\"EVENT_M_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/EVENT_M_DATA") + "}");
        PARSINGDATA.IAP_DATA = JsonUtility.FromJson<JsonIAP>("{\"IAP_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/IAP_DATA") + "}");
        PARSINGDATA.ITEM_DATA = JsonUtility.FromJson<JsonItem>("{\"ITEM_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/ITEM_DATA") + "}");
        PARSINGDATA.STAGE_DATA = JsonUtility.FromJson<JsonStage>("{\"STAGE_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/STAGE_DATA") + "}");
        PARSINGDATA.STORY_DATA = JsonUtility.FromJson<JsonStory>("{\"STORY_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/STORY_DATA") + "}");
        PARSINGDATA.TEXT_DATA = JsonUtility.FromJson<JsonLocalize>("{\"TEXT_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/TEXT_DATA") + "}");
        PARSINGDATA.TUTORIAL_DATA = JsonUtility.FromJson<JsonTutorial>("{\"TUTORIAL_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/TUTORIAL_DATA") + "}");
        PARSINGDATA.ACHIEVEMENT_DATA = JsonUtility.FromJson<JsonAchievement>("{\"ACHIEVEMENT_DATA\":" + CustomUtils.ReadJsonPath("Data/Game/ACHIEVEMENTS_DATA") + "}");
        CustomUtils.Log("=============== ParsingData LOAD ===============", false);
    }

    /// <summary>
    /// Copies named balance rows into GameSystemData. Every listed ID must exist in the balance
    /// table, because the FIND result is read directly. It must run after DataParsingLoad.
    /// </summary>
    static public void SetGameSystemData()
    {
        GameSystemData.CONTINUE_MOVE = PARSINGDATA.BALANCE_DATA.FIND("CONTINUE_MOVE").BALANCE_VALUE;
        GameSystemData.ADS_REWARD = PARSINGDATA.BALANCE_DATA.FIND("ADS_REWARD").BALANCE_VALUE;
        GameSystemData.STAGE_REWARD = PARSINGDATA.BALANCE_DATA.FIND("STAGE_REWARD").BALANCE_VALUE;
        GameSystemData.CONTINUE_GOLD = PARSINGDATA.BALANCE_DATA.FIND("CONTINUE_GOLD").BALANCE_VALUE;
        GameSystemData.BASE_SCORE = PARSINGDATA.BALANCE_DATA.FIND("BASE_SCORE").BALANCE_VALUE;
        GameSystemData.COMBO_SCORE = PARSINGDATA.BALANCE_DATA.FIND("COMBO_SCORE").BALANCE_VALUE;
        GameSystemData.LINE_SCORE = PARSINGDATA.BALANCE_DATA.FIND("LINE_SCORE").BALANCE_VALUE;
        GameSystemData.BOMB_SCORE = PARSINGDATA.BALANCE_DATA.FIND("BOMB_SCORE").BALANCE_VALUE;
        GameSystemData.RAINBOW_SCORE = PARSINGDATA.BALANCE_DATA.FIND("RAINBOW_SCORE").BALANCE_VALUE;
        GameSystemData.EVENT_USE_ITEM = PARSINGDATA.BALANCE_DATA.FIND("EVENT_USE_ITEM").BALANCE_VALUE;
        GameSystemData.EVENT_BUY_ITEM = PARSINGDATA.BALANCE_DATA.FIND("EVENT_BUY_ITEM").BALANCE_VALUE;
        GameSystemData.EVENT_CONTINUE = PARSINGDATA.BALANCE_DATA.FIND("EVENT_CONTINUE").BALANCE_VALUE;
        GameSystemData.BALLOON_TIME = PARSINGDATA.BALANCE_DATA.FIND("BALLOON_TIME").BALANCE_VALUE;
        GameSystemData.BALLOON_PLAY = PARSINGDATA.BALANCE_DATA.FIND("BALLOON_PLAY").BALANCE_VALUE;
        GameSystemData.INTERSTITIAL_ADS = PARSINGDATA.BALANCE_DATA.FIND("INTERSTITIAL_ADS").BALANCE_VALUE;
        GameSystemData.REVIEW_STAGE = PARSINGDATA.BALANCE_DATA.FIND("REVIEW_STAGE").BALANCE_VALUE;
        CustomUtils.Log("=============== GameSystemData LOAD ===============", false);
    }

    /// <summary>
    /// With isSuccess false nothing changes and the table values stay. With true, every remote
    /// value is read as an integer, and int.Parse throws on any value that is not a plain integer.
    /// ADS_STAGE is set only here.
    /// </summary>
    static public void SetRemoteConfigData(bool isSuccess = false)
    {
        if (isSuccess)
        {
            GameSystemData.STAGE_REWARD = int.Parse(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("STAGE_REWARD").StringValue);
            GameSystemData.ADS_REWARD = int.Parse(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("ADS_REWARD").StringValue);
            GameSystemData.CONTINUE_GOLD = int.Parse(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("CONTINUE_GOLD").StringValue);
            GameSystemData.BALLOON_TIME = int.Parse(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("BALLOON_TIME").StringValue);
            GameSystemData.BALLOON_PLAY = int.Parse(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("BALLOON_PLAY").StringValue);
            GameSystemData.INTERSTITIAL_ADS = int.Parse(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("INTERSTITIAL_ADS").StringValue);
            GameSystemData.REVIEW_STAGE = int.Parse(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("REVIEW_STAGE").StringValue);
            GameSystemData.ADS_STAGE = int.Parse(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("ADS_STAGE").StringValue);
            // Only IAP rows flagged REMOTEUSE are overridden. The key uses the row's IAP_ID, so
            // IAP_ID 3 reads "IAP3_QTY". A value "100,200,300,400,10" sets QTY1 to QTY4 to 100,
            // 200, 300 and 400, and BONUS to 10. Fewer than five fields throws
            // IndexOutOfRangeException.
            for (int i = 0; i < PARSINGDATA.IAP_DATA.IAP_DATA.Count; i++)
            {
                if (PARSINGDATA.IAP_DATA.IAP_DATA[i].REMOTEUSE)
                {
                    string[] data = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(string.Format("IAP{0}_QTY", PARSINGDATA.IAP_DATA.IAP_DATA[i].IAP_ID)).StringValue.Split(',');
                    PARSINGDATA.IAP_DATA.IAP_DATA[i].IAP_QTY1 = int.Parse(data[0]);
                    PARSINGDATA.IAP_DATA.IAP_DATA[i].IAP_QTY2 = int.Parse(data[1]);
                    PARSINGDATA.IAP_DATA.IAP_DATA[i].IAP_QTY3 = int.Parse(data[2]);
                    PARSINGDATA.IAP_DATA.IAP_DATA[i].IAP_QTY4 = int.Parse(data[3]);
                    PARSINGDATA.IAP_DATA.IAP_DATA[i].BONUS = int.Parse(data[4]);
                }
            }

            // Keys follow list position, not an ID: the first row reads "DAILY1". Its three fields
            // are two quantities and a rank flag that is true for any value above 0.
            for (int i = 0; i < PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA.Count; i++)
            {
                string[] data = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(string.Format("DAILY{0}", i + 1)).StringValue.Split(',');
                PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA[i].BONUS_QTY1 = int.Parse(data[0]);
                PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA[i].BONUS_QTY2 = int.Parse(data[1]);
                PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA[i].BONUS_RANK = int.Parse(data[2]) > 0 ? true : false;
            }

            // Prices are also keyed by 1-based list position, so the second row reads
            // "ITEM2_PRICE" whatever its ITEM_ID is.
            for (int i = 0; i < PARSINGDATA.ITEM_DATA.ITEM_DATA.Count; i++)
            {
                PARSINGDATA.ITEM_DATA.ITEM_DATA[i].ITEM_PRICE = int.Parse(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(string.Format("ITEM{0}_PRICE", i + 1)).StringValue);
            }
            CustomUtils.Log("=============== SetRemoteConfigData LOAD ===============", false);
        }
    }

    /// <summary>
    /// Clears TEXT first, so calling it again switches language cleanly. Each TEXT_ID must be
    /// unique, since Dictionary.Add throws on a repeated key. With an empty table, nothing is added
    /// and the preference is left untouched.
    /// </summary>
    static public void SetLocalize()
    {
        bool notSupportLanguage = false;
        PARSINGDATA.TEXT.Clear();
        foreach (LocalizeParseData localize in PARSINGDATA.TEXT_DATA.TEXT_DATA)
        {
            // The language comes from the saved "Localize" name, defaulting to the system language
            // name. Enum.Parse throws if the saved string is not a SystemLanguage name. It is
            // re-evaluated for every row.
            switch ((SystemLanguage)System.Enum.Parse(Application.systemLanguage.GetType(), PlayerPrefs.GetString("Localize", Application.systemLanguage.ToString())))
            {
                case SystemLanguage.Korean: PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.KR); break;
                // Generic Chinese and Simplified Chinese share the CN1 column.
                case SystemLanguage.Chinese: case SystemLanguage.ChineseSimplified: PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.CN1); break;
                case SystemLanguage.ChineseTraditional: PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.CN2); break;
                case SystemLanguage.Japanese: PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.JP); break;
                case SystemLanguage.Indonesian: PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.ID); break;
                case SystemLanguage.Vietnamese: PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.VN); break;
                case SystemLanguage.Thai: PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.TH); break;
                case SystemLanguage.Portuguese: PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.PT_BR); break;
                case SystemLanguage.Russian: PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.RU); break;
                case SystemLanguage.Spanish: PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.ES); break;
                // Any other language, English included, uses the US column and marks the language
                // as unsupported.
                default: notSupportLanguage = true; PARSINGDATA.TEXT.Add(localize.TEXT_ID, localize.US); break;
            }
        }
        // Saves English as the preference. For example, a stored "French" shows US text and is
        // replaced by "English" for later calls.
        if (notSupportLanguage)
        {
            UserData.data.selectLocalize = SystemLanguage.English.ToString();
            PlayerPrefs.SetString("Localize", UserData.data.selectLocalize);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The order matters: tables are parsed before balance values and text are derived, and the
    /// daily and diary loops below size themselves from the parsed tables. The UserData.data lists
    /// are appended to, so they line up with table order only when they start empty.
    /// </summary>
    static public void InitializeData()
    {
        DataParsingLoad();
        SetGameSystemData();
        SetLocalize();
        IAPManager.Instance.InitializePurchasing();
        // First-run defaults: stage 1, one of each special item, and zero currency, stars and
        // score.
        UserData.data.Acorn = PlayerPrefs.GetInt("Acorn", 0);
        UserData.data.Stage = PlayerPrefs.GetInt("Stage", 1);
        UserData.data.TotalStar = PlayerPrefs.GetInt("TotalStar", 0);
        UserData.data.TotalScore = PlayerPrefs.GetInt("TotalScore", 0);
        GameData.stage = UserData.data.Stage;

        UserData.data.SpecialItem1 = PlayerPrefs.GetInt("ITEM1", 1);
        UserData.data.SpecialItem2 = PlayerPrefs.GetInt("ITEM2", 1);
        UserData.data.SpecialItem3 = PlayerPrefs.GetInt("ITEM3", 1);
        UserData.data.SpectialPackage1 = PlayerPrefs.GetInt("Package1", 0);
        UserData.data.SpectialPackage2 = PlayerPrefs.GetInt("Package2", 0);

        UserData.data.BGM = PlayerPrefs.GetInt("BGM", 1);
        UserData.data.SFX = PlayerPrefs.GetInt("SFX", 1);
        UserData.data.GameSpeed = PlayerPrefs.GetInt("GameSpeed", 0);
        // Any stored value other than 0 means full volume; 0 mutes.
        AudioManager.Instance.BGMVolumeControl(UserData.data.BGM == 0 ? 0 : 1f);
        AudioManager.Instance.SFXVolumeControl(UserData.data.SFX == 0 ? 0 : 1f);

        UserData.data.NoADS = PlayerPrefs.GetInt("NoADS", 0);
        UserData.data.Review = PlayerPrefs.GetInt("Review", 0);

        UserData.data.selectLocalize = PlayerPrefs.GetString("Localize", Application.systemLanguage.ToString());

        UserData.data.DailyCount = PlayerPrefs.GetInt("DailyCount", 0);
        // Daily progress has one saved JSON entry per daily bonus row, under keys "Daily1",
        // "Daily2" and so on.
        UserData.data.DailyDate = PlayerPrefs.GetString("DailyDate", null);
        for (int i = 0; i < PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA.Count; i++)
        {
            // When FromJson yields null, a new DailyData is stored, so the list always gets one
            // entry per daily row.
            DailyData dailyData = JsonUtility.FromJson<DailyData>(PlayerPrefs.GetString(string.Format("Daily{0}", i + 1), null));
            UserData.data.DailyData.Add(dailyData == null ? new DailyData() : dailyData);
        }

        for (int i = 0; i < PARSINGDATA.DIARY_DATA.DIARY_DATA.Count; i++)
        {
            // Diary keys use DIARY_ID rather than position, so ID 7 reads "Diary7", with 0 when
            // absent.
            UserData.data.diary.Add(new DiaryData(PARSINGDATA.DIARY_DATA.DIARY_DATA[i].DIARY_ID, PlayerPrefs.GetInt(string.Format("Diary{0}", PARSINGDATA.DIARY_DATA.DIARY_DATA[i].DIARY_ID), 0)));
        }
        // One stage slot per stage up to Constants.MAX_STAGE, read from "Stage1" upward, with an
        // empty StageData when nothing parses.
        for (int i = 0; i < Constants.MAX_STAGE; i++)
        {
            StageData stageData = JsonUtility.FromJson<StageData>(PlayerPrefs.GetString(string.Format("Stage{0}", i + 1), null));
            UserData.data.StageData.Add(stageData == null ? new StageData() : stageData);
        }
        // Set last, so a failure earlier in loading keeps SavePrefsData from writing.
        isLoaded = true;
    }

    static public void SavePrefsData()
    {
        // 초기화 되어있지 않았다면 저장하지 않음 (초기 광고 미최기화시 광고값이 초기화됨)
        if (!DataParse.isLoaded) return;
        // Writes back the same keys InitializeData reads, so renaming a key in one method needs
        // the same change in the other.
        Data data = UserData.data;

        PlayerPrefs.SetInt("Acorn", data.Acorn);
        PlayerPrefs.SetInt("Stage", data.Stage);
        PlayerPrefs.SetInt("TotalStar", data.TotalStar);
        PlayerPrefs.SetInt("TotalScore", data.TotalScore);

        PlayerPrefs.SetInt("ITEM1", data.SpecialItem1);
        PlayerPrefs.SetInt("ITEM2", data.SpecialItem2);
        PlayerPrefs.SetInt("ITEM3", data.SpecialItem3);
        PlayerPrefs.SetInt("Package1", data.SpectialPackage1);
        PlayerPrefs.SetInt("Package2", data.SpectialPackage2);

        PlayerPrefs.SetInt("BGM", data.BGM);
        PlayerPrefs.SetInt("SFX", data.SFX);
        PlayerPrefs.SetInt("GameSpeed", data.GameSpeed);

        PlayerPrefs.SetInt("NoADS", data.NoADS);
        PlayerPrefs.SetInt("Review", data.Review);

        PlayerPrefs.SetString("Localize", data.selectLocalize);

        PlayerPrefs.SetInt("DailyCount", data.DailyCount);
        PlayerPrefs.SetString("DailyDate", data.DailyDate);
        // DailyData is indexed by table position and must hold at least as many entries as there
        // are daily rows.
        for (int i = 0; i < PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA.Count; i++)
            PlayerPrefs.SetString(string.Format("Daily{0}", i + 1), JsonUtility.ToJson(data.DailyData[i]));


        for (int i = 0; i < PARSINGDATA.DIARY_DATA.DIARY_DATA.Count; i++)
        {
            // Each diary row's state is located by DiaryID, and the found entry is read directly.
            // Every table DIARY_ID therefore needs a matching entry in UserData.data.diary.
            PlayerPrefs.SetInt(string.Format("Diary{0}", PARSINGDATA.DIARY_DATA.DIARY_DATA[i].DIARY_ID), UserData.data.diary.Find(x => x.DiaryID == PARSINGDATA.DIARY_DATA.DIARY_DATA[i].DIARY_ID).IsClear);
        }

        for (int i = 0; i < Constants.MAX_STAGE; i++)
        {
            // Stops early when fewer stage records exist than MAX_STAGE, so indexing never runs
            // past the list.
            if (i >= data.StageData.Count)
                break;

            PlayerPrefs.SetString(string.Format("Stage{0}", i + 1), JsonUtility.ToJson(data.StageData[i]));
        }
    }
}
