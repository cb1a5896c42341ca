/*
 * Keeps a scene component that finds sprite textures by name, along with the static and
 * serializable types that hold game state. LevelAssets holds sprite lists set on the component and
 * returns a sprite's texture or index when the sprite's asset name equals a given code. GameData
 * holds the current play's moves, score and star thresholds as statics, and VolatileData holds two
 * counters kept only in memory. UserData.data is the single Data instance that holds the saved
 * progress, with lists of StageData, DiaryData and DailyData records. GameSystemData holds tuning
 * numbers, and the ParseData classes are flat serializable records with one field per value.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelAssets : MonoBehaviour
{

	/// <summary>
	/// Every lookup below compares Sprite.name with the code, so a code must match an asset name
	/// exactly; if two sprites share a name, the one earlier in the list wins.
	/// </summary>
	public List<Sprite> MapTileImageList;
    public List<Sprite> GemImageList;
    public List<Sprite> ObstacleImageList;
    public List<Sprite> ArtifactImageLIst;
    public List<Sprite> LockImageList;
    public List<Sprite> TileImageList;
	public List<Sprite> DirectionImageList;

    public int GetGemIndexByCode(string Code)
    {
        // FindIndex returns -1 when no sprite matches, so callers must check before indexing
        // GemImageList; for sprites named a, b and c, the code "b" gives 1.
        return GemImageList.FindIndex(gem => gem.name == Code);
    }

    public Texture GetMapTileImageByCode(string Code)
    {
        // Find returns null when nothing matches, so the Exists check keeps .texture from being
        // read on null and makes a missing code return null instead; each of the lookups below
        // works the same way on its own list.
        if (MapTileImageList.Exists(gem => gem.name == Code))
            return MapTileImageList.Find(gem => gem.name == Code).texture;

        return null;
    }

    public Texture GetGemImageByCode(string Code)
    {
        if (GemImageList.Exists(gem => gem.name == Code))
            return GemImageList.Find(gem => gem.name == Code).texture;

        return null;
    }

    public Texture GetObstacleImageByCode(string Code)
    {
        if (ObstacleImageList.Exists(gem => gem.name == Code))
            return ObstacleImageList.Find(gem => gem.name == Code).texture;

        return null;
    }

    public Texture GetArtifactImageByCode(string Code)
    {
        if (ArtifactImageLIst.Exists(gem => gem.name == Code))
            return ArtifactImageLIst.Find(gem => gem.name == Code).texture;

        return null;
    }

    public Texture GetLockImageByCode(string Code)
    {
        if (LockImageList.Exists(gem => gem.name == Code))
            return LockImageList.Find(gem => gem.name == Code).texture;

        return null;
    }

    public Texture GetTileImageByCode(string Code)
    {
        if (TileImageList.Exists(gem => gem.name == Code))
            return TileImageList.Find(gem => gem.name == Code).texture;

        return null;
    }

	public Texture GetDirectionImageByCode(string Code)
	{
		if (DirectionImageList.Exists(gem => gem.name == Code))
			return DirectionImageList.Find(gem => gem.name == Code).texture;

		return null;
	}
}

public static class GameData
{
	/// <summary>
	/// Because these fields are static, their values last for the life of the process and are
	/// shared by every reader.
	/// </summary>
	public static LevelType type;
	public static int stage = 0;
    /// <summary>
    /// maxmove and move both start at 30.
    /// </summary>
    public static int maxmove = 30;
    public static int move = 30;
    public static int score = 0;
    public static int star = 0;
	public static int combo = 0;
	public static int continued = 0;
	public static int useitem = 0;
	public static bool alreadyAds = false;
	public static bool alreadyOwl = false;
	public static bool alreadyClear = false;
	public static bool adsItemCheck = false;

    /// <summary>
    /// The three score thresholds rise from 1000 to 2250 to 4000.
    /// </summary>
    public static int score_1st = 1000;
    public static int score_2nd = 2250;
    public static int score_3rd = 4000;
}

public static class VolatileData
{
	/// <summary>
	/// These counters are not part of Data, so they are not stored with the saved progress.
	/// </summary>
	public static int adsCount = 0;
    public static int playCount = 0;
}

[System.Serializable]
public class StageData
{
    public int Score;
    public int Star;
    public int Cleared;
    public int Failed;
    public int Replay;
	public int Continue;
}

[System.Serializable]
public class DiaryData
{
	public int DiaryID;
	public int IsClear;

	/// <summary>
	/// Both values are kept as ints, so IsClear is an int rather than a bool.
	/// </summary>
	public DiaryData(int id, int clear)
	{
		this.DiaryID = id;
		this.IsClear = clear;
	}
}

[System.Serializable]
public class DailyData
{
	public int dailyID;
	public int isPickUp;
	public int alreadyAds;
}

[System.Serializable]
public class Data
{
    /// <summary>
    /// A new Data starts at stage 1 with BGM and SFX set to 1 and every other counter at 0.
    /// </summary>
    public int Acorn = 0;
    public int Stage = 1;
    public int TotalStar = 0;
    public int TotalScore = 0;
	public int GameSpeed = 0;
	public int SpecialItem1 = 0;
	public int SpecialItem2 = 0;
	public int SpecialItem3 = 0;
	public int NoADS = 0;
	public int Review = 0;
	public int SpectialPackage1 = 0;
	public int SpectialPackage2 = 0;
	/// <summary>
	/// Each list is created with the object, so a new Data has empty lists rather than null ones.
	/// </summary>
	public List<DiaryData> diary = new List<DiaryData>();
    public int BGM = 1;
    public int SFX = 1;
	public string selectLocalize;

	public int DailyCount = 0;
	public string DailyDate;
	public List<DailyData> DailyData = new List<DailyData>();
    public List<StageData> StageData = new List<StageData>();
	public List<string> RestoreData = new List<string>();
}

public static class UserData
{
	/// <summary>
	/// Every reader shares this one instance, so assigning a new Data replaces the state they all
	/// see.
	/// </summary>
	public static Data data = new Data();
}

public static class GameSystemData
{
	/// <summary>
	/// These are mutable statics rather than constants, so code can assign new values while the
	/// game runs.
	/// </summary>
	public static int CONTINUE_GOLD = 500;
	public static int ADS_REWARD = 200;
	public static int STAGE_REWARD = 30;
	public static int CONTINUE_MOVE = 1000;
	public static int BASE_SCORE = 10;
	public static int COMBO_SCORE = 5;
	public static int LINE_SCORE = 50;
	public static int BOMB_SCORE = 100;
	public static int RAINBOW_SCORE = 200;
	public static float EVENT_USE_ITEM = 2.0f;
	public static float EVENT_BUY_ITEM = 5.0f;
	public static float EVENT_CONTINUE = 5.0f;
	public static float BALLOON_TIME = 5;
	public static float BALLOON_PLAY = 3;
	public static int INTERSTITIAL_ADS = 2;
    public static int REVIEW_STAGE = 15;
    public static int ADS_STAGE = 15;
}

#region Parse Data Class
[System.Serializable]
public class BalanceParseData
{
	public string BALANCE_ID;
	public int BALANCE_VALUE;
};

[System.Serializable]
public class DailyParseData
{
	public int DAY;
	public string BONUS_TYPE;
	public int BONUS_QTY1;
    public int BONUS_QTY2;
    public bool BONUS_RANK;
};

[System.Serializable]
public class DiaryParseData
{
	public int DIARY_ID;
	public int TEXT_ID;
};

[System.Serializable]
public class EventParseData
{
	public int EVENT_ID;
	public string CONDITION_TYPE;
	public int CONDITION_PARAM;
	public float EVENT_CHANCE;
};

[System.Serializable]
public class MissionParseData
{
	public int EVENT_M_ID;
	public string NOW_MISSION;
	public float EMISSION_CHN;
	public string EMISSION_TYPE;
	public int EMISSION_QTY;
	public int TURN_LIMIT;
	public string EFFECT_TYPE;
	public string EFFECT_PARAM1;
	public string EFFECT_PARAM2;
};

[System.Serializable]
public class IAPParseData
{
	public int IAP_ID;
	public int ORDER;
	public string CONSUMABLE;
	public string BILLING_CODE_GOOGLE;
	public string BILLING_CODE_APPLE;
	public string IAP_PRICE;
	public string IAP_ITEM_TYPE;
	public bool REMOTEUSE;
	public int IAP_QTY1;
	public int IAP_QTY2;
	public int IAP_QTY3;
	public int IAP_QTY4;
	public int BONUS;
	public string TAG_ICON;
};

[System.Serializable]
public class ItemParseData
{
	public int ITEM_ID;
	public int NAME_TXT_ID;
	public int DESC_TXT_ID;
	public string ITEM_TYPE;
	public int GAIN_CNT;
	public int ITEM_PRICE;
};

[System.Serializable]
public class StageParseData
{
	public int STAGE_ID;
	public int STAR1_PTS;
	public int STAR2_PTS;
	public int STAR3_PTS;
	public int DIARY_ID;
	public int STORY_ID;
	public string STORY_START;
};

[System.Serializable]
public class StoryParseData
{
	public int STORY_ID;
	public int TEXT_ID;
	public string CHR_ANI;
	public string CHR_NAME;
	public bool CHR_CALL;
	public int TUTORIAL_ID;
};

[System.Serializable]
public class LocalizeParseData
{
	/// <summary>
	/// Each row holds one string per language column under a single TEXT_ID.
	/// </summary>
	public int	TEXT_ID;
	public string KR;
	public string US;
	public string JP;
	public string CN1;
	public string CN2;
	public string ID;
	public string VN;
	public string TH;
	public string PT_BR;
	public string RU;
	public string ES;
};

[System.Serializable]
public class TutorialParseData
{
	public int TUTORIAL_ID;
	public string TUTORIAL_TYPE;
    public float X;
    public float Y;
    public int WIDTH;
    public int HEIGHT;
	public string EVENT;
    public string MOVE;
	/// <summary>
	/// The coordinates are five separate numbered pairs rather than an array, so one row can hold
	/// at most five points.
	/// </summary>
	public int X1;
	public int Y1;
	public int X2;
	public int Y2;
	public int X3;
	public int Y3;
	public int X4;
	public int Y4;
    public int X5;
    public int Y5;
};
#endregion
