using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>One test a job of the game (19 to 27): shop, daily, diary, Google, back key, balloon, auto, Test scene, ads and audio.</summary>
public class PlayJobsTests3
{
    [Fact]
    public void ShopShowsPricesAsksTheStoreWhichDoesNotPayAndGivesFreeAcornsForAnAd()
    {
        using (var play = Play.OnMap(2, acorns: 10))
        {
            play.Do("click WorldMapUI.OnShop", "wait 1");
            Assert.Contains("Acorn: 100 | Plus: 0 | Price: $0.99", play.Screen);
            play.Do("click ShopItem1.OnClick", "wait 1");
            Assert.Equal(new[] { "flowerwitch.gold.1" }, StandInStore.PurchasesAsked);
            Assert.Equal(10, UserData.data.Acorn);

            play.Do("click AdsBonus.OnClickAds", "wait 1");
            Assert.Equal(10 + GameSystemData.ADS_REWARD, play.Prefs("Acorn").GetInt32());
            Assert.Contains("Amount: Acorn x 200", play.Screen);

            play.Do("click RewardPopup.OnCencel", "click ShopPopup.OnCencel", "wait 1", "click WorldMapUI.OnNoAds", "wait 1");
            Assert.Contains("popup NoAdsPopup", play.Screen);
            Assert.Contains("Price: $2.99", play.Screen);
        }
    }

    [Fact]
    public void DailyRewardIsCollectedOnceADayAndAgainForAnAd()
    {
        using (var play = Play.OnMap(2))
        {
            play.Do("click WorldMapUI.OnDaily", "wait 2");
            Assert.Equal(20, play.Prefs("Acorn").GetInt32());
            Assert.Equal(1, play.Prefs("DailyCount").GetInt32());
            Assert.Contains("Amount: Acorn x 20", play.Screen);

            play.Do("click RewardPopup.OnCencel", "wait 1", "click Daily1.OnAds", "wait 1");
            Assert.Equal(40, play.Prefs("Acorn").GetInt32());
            Assert.Contains("\"alreadyAds\":1", play.Prefs("Daily1").GetString());

            play.Do("click RewardPopup.OnCencel", "click DailyPopup.OnCencel", "wait 1", "click WorldMapUI.OnDaily", "wait 2");
            Assert.Equal(40, UserData.data.Acorn);
            Assert.Equal(1, UserData.data.DailyCount);
        }
    }

    [Fact]
    public void DiaryListsEntriesAndOpensOnlyUnlockedOnes()
    {
        using (var play = Play.OnMap(3, more: new Dictionary<string, object> { { "Diary1", 1 } }))
        {
            play.Do("click WorldMapUI.OnDiary", "wait 1", "click Diary2.OnDiary", "wait 1");
            Assert.Null(Play.Popup("InGameDiaryPopup"));
            play.Do("click Diary1.OnDiary", "wait 1");
            Assert.Contains("DiaryText: " + PARSINGDATA.FINDTEXT(301), play.Screen);
        }
    }

    [Fact]
    public void GooglePopupOpensAchievementsAndLeaderboardWhenSignedIn()
    {
        using (var play = Play.OnMap(2))
        {
            play.Do("click WorldMapUI.OnGoogle", "wait 1", "click GooglePopup.OnAchievement");
            Assert.Contains("Title: Google Play", play.Screen);
            Assert.Empty(PlayGamesPlatform.Instance.ScreensShown);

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
            play.Do("back", "wait 1");
            Assert.NotNull(Play.Popup("ExitPopup"));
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
            for (int i = 0; i < GameSystemData.BALLOON_PLAY; i++)
            {
                Assert.False(Play.Shown(Singleton<ObjectPoolManager>.Instance.UI, "ADBallon"));
                play.Do("click WorldMapUI.OnStage 2");
                play.Until(() => play.State == GameState.READY, 10);
                play.Do("click ThreeMatchUI.OnPause", "wait 1", "click PausePopup.OnExit", "wait 1");
            }
            Assert.True(Play.Shown(Singleton<ObjectPoolManager>.Instance.UI, "ADBallon"));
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
            play.Do("click MatchManager.StartAuto", "wait 5");
            Assert.True(GameData.move < 20);
            play.Do("click MatchManager.StartAuto");
            play.Until(() => play.State == GameState.READY, 10);
            int moves = GameData.move;
            play.Do("wait 3");
            Assert.Equal(moves, GameData.move);

            // on to the clear: the story told at the result is left out in auto play
            play.Do("click MatchManager.StartAuto");
            Assert.True(play.Until(() => Play.Popup("InGameDiaryPopup") != null, 120));
            play.Do("wait 1", "click InGameDiaryPopup.OnCencel");
            Assert.True(play.Until(() => Play.Popup("ResultPopup") != null, 5));
            Assert.Equal(3, play.Prefs("Stage").GetInt32());
        }
    }

    [Fact]
    public void TestScenePlaysOneStageDirectlyAndSavesNoProgress()
    {
        using (var play = new Play(scene: "Test", level: 1))
        {
            Assert.True(play.Until(() => play.State == GameState.TUTORIAL, 10));
            Assert.Equal(SceneState.THREEMATCH, play.Scene);
            play.Do("click TutorialUI.SkipTutorial");
            Play.Quiet();
            GameData.score = 590;
            Play.MatchInRow(play);
            Assert.True(play.Until(() => Play.Popup("ResultPopup") != null, 30));
            Assert.False(File.Exists(Path.Combine(play.Folder, "prefs.json")) && File.ReadAllText(Path.Combine(play.Folder, "prefs.json")).Contains("\"Stage\""));
        }
    }

    [Fact]
    public void BannerShowsInPlayUnlessNoAdsInterstitialsAndMusicFollowTheScene()
    {
        using (var play = Play.WithRemoteConfig(new Dictionary<string, object> { { "Prologue", 1 }, { "Stage", 2 }, { "OwlTutorial", 1 } }))
        {
            play.Do("wait 1", "click Title.OnStart", "wait 1");
            AudioSource bgm = Play.Find<AudioManager>().gameObject.GetComponents<AudioSource>().First(s => s.loop);
            Assert.Equal("stage_BGM1", bgm.clip.name);
            Assert.Empty(MoPubAndroid.BannersShown);

            play.Do("click WorldMapUI.OnStage 2");
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            Assert.Contains(AdxManager.AllBannerID[0], MoPubAndroid.BannersShown);
            Assert.Equal("stage_BGM3", bgm.clip.name);
            Assert.True(bgm.isPlaying);

            Play.Quiet();
            play.Do("swap 1 1 R");
            Assert.Contains(Play.Find<AudioManager>().gameObject.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "swap");

            play.Do("wait 1", "click ThreeMatchUI.OnPause", "wait 1", "click PausePopup.OnBGM", "click PausePopup.OnExit", "wait 2");
            Assert.Equal(0f, bgm.volume);
            Assert.Equal(1, MoPubAndroid.InterstitialsShown);
            Assert.Empty(MoPubAndroid.BannersShown);
        }
    }
}
