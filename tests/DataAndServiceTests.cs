/*
 * Checks data and services that reach the game from outside the board. Covered are the parsed
 * tables, the saved language and the device language, the daily reward dates, the cloud save round
 * trip, store purchases with the no-ads flag, and the parsing of every shipped level file. Each
 * case builds a Play, usually on the world map with extra prefs. It drives the game through click
 * and wait commands, then reads PARSINGDATA, UserData, GameSystemData, the saved prefs and
 * play.Screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Tables and levels as shipped, saved data and language, the daily rule, the cloud save and the store.</summary>
public class DataAndServiceTests
{
    [Fact]
    public void EveryTableLoadsAndBalanceValuesReachTheGame()
    {
        using (var play = Play.OnMap(2))
        {
            Assert.NotEmpty(PARSINGDATA.BALANCE_DATA.BALANCE_DATA);
            Assert.NotEmpty(PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA);
            Assert.NotEmpty(PARSINGDATA.DIARY_DATA.DIARY_DATA);
            Assert.NotEmpty(PARSINGDATA.EVENT_DATA.EVENT_DATA);
            // The distinct NOW_MISSION values in EVENT_M_DATA must equal the set of LevelType
            // names exactly. Both sides are sorted, so order does not matter, but a missing or
            // extra name fails.
            Assert.Equal(Enum.GetNames(typeof(LevelType)).OrderBy(n => n), PARSINGDATA.EVENT_M_DATA.EVENT_M_DATA.Select(m => m.NOW_MISSION).Distinct().OrderBy(n => n));
            Assert.NotEmpty(PARSINGDATA.IAP_DATA.IAP_DATA);
            Assert.NotEmpty(PARSINGDATA.ITEM_DATA.ITEM_DATA);
            // STAGE_DATA holds one row per level, from 1 up to GetLastLevel.
            Assert.Equal(CustomUtils.GetLastLevel(), PARSINGDATA.STAGE_DATA.STAGE_DATA.Count);
            Assert.Contains(PARSINGDATA.STORY_DATA.STORY_DATA, s => s.STORY_ID == 122);
            Assert.NotEmpty(PARSINGDATA.TUTORIAL_DATA.TUTORIAL_DATA);
            Assert.NotEmpty(PARSINGDATA.ACHIEVEMENT_DATA.ACHIEVEMENT_DATA);
            // These values come from the balance table. The continue numbers set here are used
            // again in FlowRuleTests.
            Assert.Equal(5, GameSystemData.CONTINUE_MOVE);
            Assert.Equal(100, GameSystemData.CONTINUE_GOLD);
            Assert.Equal(3, GameSystemData.REVIEW_STAGE);
            Assert.Equal(2f, GameSystemData.EVENT_USE_ITEM);
            Assert.Equal("Stage", PARSINGDATA.FINDTEXT(57));
            // A text id with no row gives the literal "NULL", not an exception.
            Assert.Equal("NULL", PARSINGDATA.FINDTEXT(99999));
        }
    }

    [Fact]
    public void AnUnsupportedSavedLanguageFallsBackToEnglishAndTheDeviceLanguageIsUsedFirst()
    {
        // "German" is saved as the language. Text 57 still comes back in English, and the pref is
        // rewritten to "English".
        using (var play = Play.OnMap(2, more: new Dictionary<string, object> { { "Localize", "German" } }))
        {
            Assert.Equal("Stage", PARSINGDATA.FINDTEXT(57));
            Assert.Equal("English", play.Prefs("Localize").GetString());
        }
        // No Localize pref is saved here. UNITY_SYSTEM_LANGUAGE is set to Korean in the before
        // callback, and text 57 is then expected in Korean after one second.
        using (var play = new Play(prefs: new Dictionary<string, object> { { "Prologue", 1 } },
            before: dir => Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", "Korean")))
        {
            play.Do("wait 1");
            Assert.Equal("스테이지", PARSINGDATA.FINDTEXT(57));
        }
    }

    [Fact]
    public void DailyRewardFollowsTheDateAndStartsTheWeekAgainAfterTheLastDay()
    {
        // Dates are stored as DateTime tick counts written as strings.
        string yesterday = DateTime.Now.AddDays(-1).Ticks.ToString();
        string today = DateTime.Now.Ticks.ToString();
        using (var play = Play.OnMap(2, more: new Dictionary<string, object> { { "DailyDate", today }, { "DailyCount", 3 } }))
        {
            // With today's date already saved at count 3, opening the daily popup grants nothing,
            // so the acorns stay at 0.
            play.Do("click WorldMapUI.OnDaily", "wait 2");
            Assert.Equal(0, UserData.data.Acorn);
        }
        // Yesterday's date after the seventh day has been picked up. On loading the map the count
        // goes back to 0 and Daily7's isPickUp is cleared. Claiming then gives 20 acorns and count
        // 1.
        var lastDay = new Dictionary<string, object> { { "DailyDate", yesterday }, { "DailyCount", 7 }, { "Daily7", "{\"dailyID\":0,\"isPickUp\":1,\"alreadyAds\":1}" } };
        using (var play = Play.OnMap(2, more: lastDay))
        {
            Assert.Equal(0, play.Prefs("DailyCount").GetInt32());
            Assert.Contains("\"isPickUp\":0", play.Prefs("Daily7").GetString());
            play.Do("click WorldMapUI.OnDaily", "wait 2");
            Assert.Equal(20, play.Prefs("Acorn").GetInt32());
            Assert.Equal(1, play.Prefs("DailyCount").GetInt32());
        }
    }

    [Fact]
    public void CloudSaveAndLoadBringsProgressBack()
    {
        using (var play = Play.OnMap(4, acorns: 77))
        {
            // Opens options, saves, and closes the notice with NoticePopup.OnCencel before
            // changing anything.
            play.Do("click WorldMapUI.OnOption", "wait 1", "click OptionPopup.OnSave", "wait 2.5", "click NoticePopup.OnCencel", "wait 1");
            // Acorns and stage are overwritten in memory so that the load has something to
            // restore.
            UserData.data.Acorn = 1;
            UserData.data.Stage = 1;
            play.Do("click OptionPopup.OnLoad", "wait 2");
            Assert.Null(Play.Popup("LoadingPopup"));
            // After loading, no LoadingPopup may remain. The values come back as 77 acorns and
            // stage 4 in memory, in prefs and on screen.
            Assert.Contains("Context: Your game was loaded.", play.Screen);
            Assert.Equal(77, UserData.data.Acorn);
            Assert.Equal(4, UserData.data.Stage);
            Assert.Equal(77, play.Prefs("Acorn").GetInt32());
            Assert.Contains("Acorn: 77", play.Screen);
        }
    }

    [Fact]
    public void PurchasesAreGrantedOnlyWhenTheStorePaysAndNoAdsTakesTheBannersDown()
    {
        using (var play = Play.OnMap(2, acorns: 5))
        {
            play.Do("click WorldMapUI.OnShop", "wait 1");
            // PayNextPurchase comes before the click, so that this one purchase is paid.
            StandInStore.PayNextPurchase();
            play.Do("click ShopItem4.OnClick", "wait 1");
            // ShopItem4 grants 300 acorns on top of 5, three ITEM1 and the Package1 flag, and then
            // the shop closes.
            Assert.Equal(305, play.Prefs("Acorn").GetInt32());
            Assert.Equal(3, play.Prefs("ITEM1").GetInt32());
            Assert.Equal(1, play.Prefs("Package1").GetInt32());
            Assert.Null(Play.Popup("ShopPopup"));

            play.Do("click WorldMapUI.OnStage 2");
            play.Until(() => play.State == GameState.READY, 10);
            // Before no-ads, the first banner id is among the banners shown once the stage is
            // READY.
            Assert.Contains(AdxManager.AllBannerID[0], MoPubAndroid.BannersShown);
            // The player leaves the stage through the pause menu to reach the map's NoAds button.
            play.Do("click ThreeMatchUI.OnPause", "wait 1", "click PausePopup.OnExit", "wait 1", "click WorldMapUI.OnNoAds", "wait 1");
            StandInStore.PayNextPurchase();
            play.Do("click NoAdsItem.OnClick", "wait 1");
            // After the paid no-ads purchase, the flag is saved and the NoAds object is removed.
            // The next stage shows no banners and no active top glow.
            Assert.Equal(1, play.Prefs("NoADS").GetInt32());
            Assert.Null(GameObject.Find("NoAds"));
            play.Do("click WorldMapUI.OnStage 2");
            play.Until(() => play.State == GameState.READY, 10);
            Assert.Empty(MoPubAndroid.BannersShown);
            Assert.False(TopBannerGlow.Instance._IsActive);
        }
    }

    [Fact]
    public void EveryShippedLevelLoadsIntoTheBoardItDescribes()
    {
        // Loads each level from 1 to GetLastLevel in the "Test" scene and compares the board with
        // the level's text file.
        for (int level = 1; level <= CustomUtils.GetLastLevel(); level++)
        {
            using (var play = new Play(scene: "Test", level: level))
            {
                // The board is read once the game reaches STARTING or MISSION, plus 0.1 seconds.
                Assert.True(play.Until(() => play.State == GameState.STARTING || play.State == GameState.MISSION, 10));
                play.Do("wait 0.1");
                LevelInfo info = Singleton<GameManager>.Instance.LevelInfo;
                string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Data", "Level", $"{level:D4}.txt"));
                // Each MAP_ line gives a map index as its second field. The list order must match
                // MapIndexList.
                List<int> maps = lines.Where(l => l.StartsWith("MAP_")).Select(l => int.Parse(l.Split(' ')[1])).ToList();
                Assert.Equal(maps, info.MapIndexList);
                foreach (string line in lines.Where(l => l.Contains("_DATA_")))
                {
                    string[] parts = line.Split(' ');
                    // For a line starting "LOCK_DATA_1", kind is "LOCK" and the text after the
                    // last underscore, 1, picks the second entry of maps.
                    string kind = parts[0].Substring(0, parts[0].IndexOf("_DATA_"));
                    int map = maps[int.Parse(parts[0].Substring(parts[0].LastIndexOf('_') + 1))];
                    string[] codes = parts[1].Split(',');
                    // Each data line describes one 9 by 9 map in row-major order.
                    Assert.Equal(81, codes.Length);
                    for (int j = 0; j < 81; j++)
                    {
                        // Maps sit four to a row of 9 by 9 blocks. For example, map 5 and j = 10
                        // give row 1 + 9 = 10 and column 1 + 9 = 10.
                        MapTile tile = info.MapTiles[j / 9 + 9 * (map / 4), j % 9 + 9 * (map % 4)];
                        string code = codes[j];
                        string where = $"level {level} {kind} cell {j}";
                        // Code meanings: M00 means no tile, G00 means any G1 gem of a colour in
                        // use, L00 means no lock (checked by name), T00 means no tile layer, and
                        // P00-00 means teleport index 0. For directions, D00 is NONE and otherwise
                        // the third character minus '1' gives the value, so "D03" is 2. OBJECT
                        // codes are skipped on empty cells and on M2 tiles.
                        if (kind == "MAPTILE")
                            Assert.True(code == "M00" ? tile == null : tile.Code == code, where);
                        else if (tile == null || (kind == "OBJECT" && tile.Code.StartsWith("M2")))
                            continue;
                        else if (kind == "OBJECT")
                            Assert.True(code == "G00" ? tile.Block.Code.StartsWith("G1") && info.GemColorInUse.Contains(tile.Block.GemColor) : tile.Block.Code == code, where);
                        else if (kind == "LOCK")
                            Assert.True(code == "L00" ? tile.Lock == null : tile.Lock.name == code, where);
                        else if (kind == "TILE")
                            Assert.True(code == "T00" ? tile.Tile == null : tile.Tile.Code == code, where);
                        else if (kind == "TELEPORT")
                            Assert.True(code == "P00-00" ? tile.TeleportIndex == 0 : $"P{tile.TeleportIndex:D2}-{tile.TeleportOrder:D2}" == code, where);
                        else if (kind == "DIRECTION")
                            Assert.Equal(code == "D00" ? BlockDirection.NONE : (BlockDirection)(code[2] - '1'), tile.Direction);
                    }
                }
            }
        }
    }
}
