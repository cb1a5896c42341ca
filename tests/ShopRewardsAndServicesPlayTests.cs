/*
 * Drives the game through Play, either on the world map or on a ready stage, by sending it click,
 * back, swap, tap and wait commands. After each step it checks the rendered screen text, the saved
 * prefs JSON and the lists that the store, Play Games, ad and player-loop classes record. Each
 * test builds its own Play inside a using block, so its temporary save folder is deleted and the
 * player loop is reset when the test ends. Tests run one at a time because they share the game's
 * static state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Played as a person would: shop, daily, diary, Google, back key, balloon, auto, Test scene, ads and audio.</summary>
public class ShopRewardsAndServicesPlayTests
{
    [Fact]
    public void ShopShowsPricesAsksTheStoreWhichDoesNotPayAndGivesFreeAcornsForAnAd()
    {
        // Starts with ten acorns, so a purchase that does not pay shows as the balance staying at
        // 10. The ad reward can then be checked as 10 plus ADS_REWARD.
        using (var play = Play.OnMap(2, acorns: 10))
        {
            play.Do("click WorldMapUI.OnShop", "wait 1");
            Assert.Contains("Acorn: 100 | Plus: 0 | Price: $0.99", play.Screen);
            // a store not ready at start is started by the item, behind the loading popup
            typeof(IAPManager).GetField("storeController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The item click is expected to start the store, ask it for exactly one product and
            // close the loading popup again. The balance stays unchanged because nothing is paid.
            play.Do("click ShopItem1.OnClick", "wait 1");
            Assert.Null(Play.Popup("LoadingPopup"));
            Assert.Equal(new[] { "flowerwitch.gold.1" }, StandInStore.PurchasesAsked);
            Assert.Equal(10, UserData.data.Acorn);

            // Watching the ad saves the new count to the prefs file and shows a reward popup. The
            // count is read back from the saved file, not from memory.
            play.Do("click AdsBonus.OnClickAds", "wait 1");
            Assert.Equal(10 + GameSystemData.ADS_REWARD, play.Prefs("Acorn").GetInt32());
            Assert.Contains("Amount: Acorn x 200", play.Screen);

            // Both popups are closed before the no-ads offer is opened from the map, which shows
            // its own price.
            play.Do("click RewardPopup.OnCencel", "click ShopPopup.OnCencel", "wait 1", "click WorldMapUI.OnNoAds", "wait 1");
            Assert.Contains("popup NoAdsPopup", play.Screen);
            Assert.Contains("Price: $2.99", play.Screen);
        }
    }

    [Fact]
    public void DailyRewardIsCollectedOnceADayAndAgainForAnAd()
    {
        // Starts from zero acorns, so each amount below is the total the daily popup has paid.
        using (var play = Play.OnMap(2))
        {
            // The first opening of the day pays day one at once: 20 acorns, DailyCount 1 and a
            // reward popup.
            play.Do("click WorldMapUI.OnDaily", "wait 2");
            Assert.Equal(20, play.Prefs("Acorn").GetInt32());
            Assert.Equal(1, play.Prefs("DailyCount").GetInt32());
            Assert.Contains("Amount: Acorn x 20", play.Screen);

            // The Daily1 ad pays the same again, 20 to 40. The Daily1 record, saved as a JSON
            // string, then holds alreadyAds 1.
            play.Do("click RewardPopup.OnCencel", "wait 1", "click Daily1.OnAds", "wait 1");
            Assert.Equal(40, play.Prefs("Acorn").GetInt32());
            Assert.Contains("\"alreadyAds\":1", play.Prefs("Daily1").GetString());

            // Reopening the daily popup on the same day must pay nothing more: acorns stay at 40
            // and the count stays at 1.
            play.Do("click RewardPopup.OnCencel", "click DailyPopup.OnCencel", "wait 1", "click WorldMapUI.OnDaily", "wait 2");
            Assert.Equal(40, UserData.data.Acorn);
            Assert.Equal(1, UserData.data.DailyCount);
        }
    }

    [Fact]
    public void DiaryListsEntriesAndOpensOnlyUnlockedOnes()
    {
        // Stage 3 is reached with only the Diary1 flag saved, so the second entry is still locked.
        using (var play = Play.OnMap(3, more: new Dictionary<string, object> { { "Diary1", 1 } }))
        {
            // Clicking the locked entry must open no InGameDiaryPopup.
            play.Do("click WorldMapUI.OnDiary", "wait 1", "click Diary2.OnDiary", "wait 1");
            Assert.Null(Play.Popup("InGameDiaryPopup"));
            play.Do("click Diary1.OnDiary", "wait 1");
            // The unlocked entry shows text 301 from the game's text table.
            Assert.Contains("DiaryText: " + PARSINGDATA.FINDTEXT(301), play.Screen);
        }
    }

    [Fact]
    public void GooglePopupOpensAchievementsAndLeaderboardWhenSignedIn()
    {
        using (var play = Play.OnMap(2))
        {
            // While signed out, Achievements only shows the Google popup's own text, and no Play
            // Games screen is opened.
            play.Do("click WorldMapUI.OnGoogle", "wait 1", "click GooglePopup.OnAchievement");
            Assert.Contains("Title: Google Play", play.Screen);
            Assert.Empty(PlayGamesPlatform.Instance.ScreensShown);

            // The sign-in takes a frame to land, hence the wait before both buttons are pressed
            // again. Each button then asks Play Games for one screen, recorded in click order.
            GameCenter.Login(null);
            play.Do("wait 1");
            play.Do("click GooglePopup.OnAchievement", "click GooglePopup.OnLeaderBoard");
            Assert.Equal(new[] { "achievements", "leaderboard YOUR_LEADERBOARD_ID" }, PlayGamesPlatform.Instance.ScreensShown);
        }
    }

    [Fact]
    public void BackKeyClosesTheTopPopupOrOpensTheExitPopupWithMoreGamesAndQuit()
    {
        using (var play = Play.OnMap(2))
        {
            // On the map with nothing open, back opens the exit popup.
            play.Do("back", "wait 1");
            Assert.NotNull(Play.Popup("ExitPopup"));
            // After More Games, one back still leaves the exit popup open and the next back closes
            // it. A third back reopens it, and Yes sets the player loop's quit request.
            play.Do("click ExitPopup.OnMoreGame", "back", "wait 1");
            Assert.NotNull(Play.Popup("ExitPopup"));
            play.Do("back", "wait 1");
            Assert.Null(Play.Popup("ExitPopup"));
            play.Do("back", "wait 1", "click ExitPopup.OnYes");
            Assert.True(PlayerLoop.QuitRequested);
        }
    }

    [Fact]
    public void AdBalloonAfterSomePlaysGivesAnItemForAnAd()
    {
        using (var play = Play.OnMap(2))
        {
            // Enters stage 2 and leaves through the pause menu BALLOON_PLAY times. The balloon
            // must stay hidden before each of these plays.
            for (int i = 0; i < GameSystemData.BALLOON_PLAY; i++)
            {
                Assert.False(Play.Shown(Singleton<ObjectPoolManager>.Instance.UI, "ADBallon"));
                play.Do("click WorldMapUI.OnStage 2");
                play.Until(() => play.State == GameState.READY, 10);
                play.Do("click ThreeMatchUI.OnPause", "wait 1", "click PausePopup.OnExit", "wait 1");
            }
            Assert.True(Play.Shown(Singleton<ObjectPoolManager>.Instance.UI, "ADBallon"));
            // The balloon's ad reward is saved as ITEM3 and shown as one Magic Potion.
            play.Do("click ADBallon.OnClick", "wait 1");
            Assert.Equal(2, play.Prefs("ITEM3").GetInt32());
            Assert.Contains("Amount: Magic Potion x 1", play.Screen);
        }
    }

    [Fact]
    public void AutoPlayMakesItsOwnMovesUntilItIsTurnedOff()
    {
        using (var play = Play.AtStage(2))
        {
            // StartAuto toggles auto play. Five seconds of it must spend some of the stage's
            // moves, taking the count under 20.
            play.Do("click MatchManager.StartAuto", "wait 5");
            Assert.True(GameData.move < 20);
            // Once auto play is turned off, the board settles to READY and no move is spent over
            // three more seconds.
            play.Do("click MatchManager.StartAuto");
            play.Until(() => play.State == GameState.READY, 10);
            int moves = GameData.move;
            play.Do("wait 3");
            Assert.Equal(moves, GameData.move);

            // on to the clear: the story told at the result is left out in auto play
            play.Do("click MatchManager.StartAuto");
            // Auto play on again runs to the clear within 120 seconds. The diary popup at the
            // result is closed by hand, and clearing stage 2 saves Stage as 3.
            Assert.True(play.Until(() => Play.Popup("InGameDiaryPopup") != null, 120));
            play.Do("wait 1", "click InGameDiaryPopup.OnCencel");
            Assert.True(play.Until(() => Play.Popup("ResultPopup") != null, 5));
            Assert.Equal(3, play.Prefs("Stage").GetInt32());
        }
    }

    [Fact]
    public void AutoPlayChoosesAMoveForAnOpenSkillMissionAndSwapsNoLockedGem()
    {
        // stage 3: the vertical line gem is done, a move that makes a horizontal one is chosen over one that makes a vertical one
        using (var play = Play.AtStage(3))
        {
            // Quiet removes chance matches, so only the planted gems can match.
            Play.Quiet();
            // Marks the vertical line mission as done, so auto play is expected to prefer the
            // other pattern.
            Singleton<ThreeMatchUI>.Instance.missions.Find(m => m.code == "GV").isClear = true;
            // Row 1 holds colour 4 at columns 3, 4 and 6, with one more at row 2 column 5; moving
            // that gem up lines up four across.
            Play.Put(1, 3, "G14"); Play.Put(1, 4, "G14"); Play.Put(1, 6, "G14"); Play.Put(2, 5, "G14");
            // Column 8 holds colour 4 at rows 5, 6 and 8, with one more at row 7 column 9; moving
            // that gem left lines up four down.
            Play.Put(5, 8, "G14"); Play.Put(6, 8, "G14"); Play.Put(8, 8, "G14"); Play.Put(7, 9, "G14");
            play.Do("click MatchManager.StartAuto");
            // One move spent is enough. Auto play is then turned off and the board left to settle.
            Assert.True(play.Until(() => GameData.move < 25, 5));
            play.Do("click MatchManager.StartAuto");
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            // Scans all 81 cells, where index i gives row i/9+1 and column i%9+1, so 0 is (1,1)
            // and 80 is (9,9). Some cell must hold G24.
            Assert.Contains("G24", Enumerable.Range(0, 81).Select(i => Play.Code(i / 9 + 1, i % 9 + 1)));
        }
        // stage 2: a rainbow gem below a chained gem is swapped with its free neighbour
        using (var play = Play.AtStage(2))
        {
            Play.Quiet();
            // Column 2, rows 7 to 9, reads G14, G50, G13 from top to bottom.
            Play.Put(7, 2, "G14"); Play.Put(8, 2, "G50"); Play.Put(9, 2, "G13");
            play.Do("click MatchManager.StartAuto");
            Assert.True(play.Until(() => GameData.move < 20, 5));
            play.Do("click MatchManager.StartAuto");
            // On failure, the message adds the state and screen text to show where the board
            // stopped.
            Assert.True(play.Until(() => play.State == GameState.READY, 15), play.State + play.Screen);
            Assert.Equal("G14", Play.Code(7, 2));
            // The gem above the rainbow gem was not swapped: it keeps G14 and its lock.
            Assert.NotNull(Play.Cell(7, 2).Lock);
        }
    }

    [Fact]
    public void TestScenePlaysOneStageDirectlyAndSavesNoProgress()
    {
        // The Test scene loads level 1 straight away. ITEM1 is saved as 0, so using it opens the
        // buy popup.
        using (var play = new Play(scene: "Test", level: 1, prefs: new Dictionary<string, object> { { "ITEM1", 0 } }))
        {
            // the board is built only once every pool, the spine effects' too, is filled
            Assert.True(play.Until(() => Singleton<ObjectPoolManager>.Instance.IsInitialized, 10));
            Assert.True(Singleton<ObjectPoolManager>.Instance.Spines.IsInitialized);
            Assert.True(play.Until(() => play.State == GameState.TUTORIAL, 10));
            Assert.Equal(SceneState.THREEMATCH, play.Scene);
            play.Do("click TutorialUI.SkipTutorial");

            // this scene starts no ads: an ad asked for is not ready
            play.Do("click ITEM1.UseItem", "wait 1", "click BuyItemPopup.OnAds", "wait 1");
            // Asking for the ad ends in a notice instead of a reward.
            Assert.Contains("The ad is not ready yet.", play.Screen);
            play.Do("click NoticePopup.OnCencel", "click BuyItemPopup.OnCencel", "wait 1");
            Play.Quiet();
            // Score is set to 590 and one row match is made, as in the stage 1 clear test. A
            // result popup must then come within 30 seconds.
            GameData.score = 590;
            Play.MatchInRow(play);
            Assert.True(play.Until(() => Play.Popup("ResultPopup") != null, 30));
            // Passes when no prefs file was written or the file holds no Stage key.
            Assert.False(File.Exists(Path.Combine(play.Folder, "prefs.json")) && File.ReadAllText(Path.Combine(play.Folder, "prefs.json")).Contains("\"Stage\""));
        }
    }

    [Fact]
    public void BannerShowsInPlayUnlessNoAdsInterstitialsAndMusicFollowTheScene()
    {
        // The remote config JSON is written to the folder and its path is set before the scene
        // loads. The prologue and owl tutorial are flagged as seen.
        using (var play = Play.WithRemoteConfig(new Dictionary<string, object> { { "Prologue", 1 }, { "Stage", 2 }, { "OwlTutorial", 1 } }))
        {
            play.Do("wait 1", "click Title.OnStart", "wait 1");
            // The looping AudioSource on the AudioManager object is the music channel.
            AudioSource bgm = Play.Find<AudioManager>().gameObject.GetComponents<AudioSource>().First(s => s.loop);
            Assert.Equal("stage_BGM1", bgm.clip.name);
            // No banner is shown on the map.
            Assert.Empty(MoPubAndroid.BannersShown);

            play.Do("click WorldMapUI.OnStage 2");
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            // Entering stage 2 shows the first banner ID and switches the music.
            Assert.Contains(AdxManager.AllBannerID[0], MoPubAndroid.BannersShown);
            Assert.Equal("stage_BGM3", bgm.clip.name);
            Assert.True(bgm.isPlaying);

            Play.Quiet();
            play.Do("swap 1 1 R");
            // A swap plays the swap clip on some AudioSource of the same object.
            Assert.Contains(Play.Find<AudioManager>().gameObject.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "swap");

            // Turning music off in pause sets its volume to 0. Exiting to the map then shows one
            // interstitial and takes the banner down.
            play.Do("wait 1", "click ThreeMatchUI.OnPause", "wait 1", "click PausePopup.OnBGM", "click PausePopup.OnExit", "wait 2");
            Assert.Equal(0f, bgm.volume);
            Assert.Equal(1, MoPubAndroid.InterstitialsShown);
            Assert.Empty(MoPubAndroid.BannersShown);
        }
    }
}
