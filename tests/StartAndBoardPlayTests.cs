/*
 * Drives the game through the Play harness in scripted steps such as clicks, waits, swaps and
 * taps. After each step it checks the scene, the game state, saved preferences and the rendered
 * screen text. The tests run in the order a player meets things: startup, prologue, title, world
 * map, stage setup, then the board. On the board, Play.Put places pieces by code before a swap so
 * that the match is known in advance. Play.Until polls a condition with a timeout in seconds, so
 * results of animations or cascades are wrapped in Assert.True rather than read at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Played as a person would: start, prologue, title, map, stage start, matching, specials, pieces, missions.</summary>
public class StartAndBoardPlayTests
{
    [Fact]
    public void StartLoadsDataSavedProgressAndStartsTheSdks()
    {
        // Prologue is already marked seen, so one second of waiting should reach the title, and
        // the other saved values should come back through UserData.
        var prefs = new Dictionary<string, object> { { "Prologue", 1 }, { "Acorn", 55 }, { "Stage", 3 }, { "BGM", 0 }, { "Localize", "Korean" } };
        using (var play = Play.WithRemoteConfig(prefs))
        {
            play.Do("wait 1");
            Assert.Equal(SceneState.TITLE, play.Scene);
            Assert.Equal(55, UserData.data.Acorn);
            Assert.Equal(3, UserData.data.Stage);
            Assert.Equal(0, UserData.data.BGM);
            // Text 57 is looked up in the language saved under "Localize".
            Assert.Equal("스테이지", PARSINGDATA.FINDTEXT(57));
            Assert.Equal(10, PARSINGDATA.STAGE_DATA.STAGE_DATA.Count);
            Assert.Equal(1, GameSystemData.ADS_STAGE);
            Assert.Equal(55, PARSINGDATA.ITEM_DATA.FIND(1).ITEM_PRICE);
            // Startup must also have counted one app activation, loaded a rewarded video and
            // initialized in-app purchases.
            Assert.Equal(1, Facebook.Unity.FB.ActivateAppCount);
            Assert.True(GoogleMobileAds.Api.RewardBasedVideoAd.Instance.IsLoaded());
            Assert.True(Singleton<IAPManager>.Instance.IsInitialized());
        }
    }

    [Fact]
    public void PrologueShowsItsTextsAndSkipGoesToTitleOrBackToTheMap()
    {
        // With no prefs the prologue plays first.
        using (var play = new Play())
        {
            play.Do("wait 1");
            string screen = play.Screen;
            // Texts 4001 through 4004 must all be on screen together after the first second.
            for (int id = 4001; id <= 4004; id++)
                Assert.Contains(PARSINGDATA.FINDTEXT(id), screen);
            play.Do("click Prologue.Skip", "wait 1");
            Assert.Equal(SceneState.TITLE, play.Scene);
            // The skip stores "Prologue" = 1, which is what sends later launches to the title
            // instead.
            Assert.Equal(1, play.Prefs("Prologue").GetInt32());

            // replayed while the daily reward's sound still plays: the prologue stops it
            play.Do("click Title.OnStart", "wait 1", "click WorldMapUI.OnDaily");
            Assert.True(play.Until(() => Play.Popup("RewardPopup") != null, 3));
            play.Do("click RewardPopup.OnCencel", "click DailyPopup.OnCencel", "click WorldMapUI.OnOption", "wait 0.3", "click OptionPopup.OnPrologue");
            // Checked right after the prologue is chosen and before any wait; sources with loop
            // set, such as music, are excluded, so only one-shot sounds count.
            Assert.DoesNotContain(Play.Find<AudioManager>().gameObject.GetComponents<AudioSource>(), s => s.isPlaying && !s.loop);
            play.Do("wait 1");
            Assert.Equal(SceneState.PROLOGUE, play.Scene);
            play.Do("click Prologue.Skip", "wait 1");
            // A prologue replayed from the options popup returns to the world map, not to the
            // title.
            Assert.Equal(SceneState.WORLDMAP, play.Scene);
        }
    }

    [Fact]
    public void TitleStartButtonLeadsToTheWorldMap()
    {
        using (var play = new Play(prefs: new Dictionary<string, object> { { "Prologue", 1 } }))
        {
            play.Do("wait 1");
            Assert.Equal(SceneState.TITLE, play.Scene);
            play.Do("click Title.OnStart", "wait 1");
            Assert.Equal(SceneState.WORLDMAP, play.Scene);
        }
    }

    [Fact]
    public void WorldMapShowsProgressAndOpensOnlyUnlockedStages()
    {
        // Stage1 holds a JSON record whose Star value of 2 shows as the two asterisks in the map
        // summary.
        var more = new Dictionary<string, object> { { "TotalStar", 5 }, { "Stage1", "{\"Star\":2,\"Cleared\":1}" } };
        using (var play = Play.OnMap(stage: 3, acorns: 120, more: more))
        {
            string screen = play.Screen;
            Assert.Contains("Acorn: 120", screen);
            Assert.Contains("Star: 5", screen);
            // With stage 3 reached, lower stages read clear, stage 3 open and stage 4 lock.
            Assert.Contains("1:clear** 2:clear 3:open 4:lock", screen);

            // Clicking a locked stage leaves the scene on the world map.
            play.Do("click WorldMapUI.OnStage 4", "wait 1");
            Assert.Equal(SceneState.WORLDMAP, play.Scene);

            play.Do("click WorldMapUI.OnStage 3", "wait 1");
            Assert.Equal(SceneState.THREEMATCH, play.Scene);
            Assert.Equal(3, Singleton<GameManager>.Instance.Level);
        }
    }

    [Fact]
    public void StageStartBuildsTheBoardPansOverItsMapsAndShowsTheMissions()
    {
        using (var play = Play.OnMap(stage: 10))
        {
            Camera camera = Singleton<GameManager>.Instance.GameCamera;
            play.Do("click WorldMapUI.OnStage 10");
            Assert.True(play.Until(() => play.State == GameState.STARTING, 5));
            // During STARTING the camera sits over map index 4, then pans back to index 0 before
            // the mission notice appears.
            Assert.Equal(CustomUtils.GetCameraPositionByMapIndex(4), camera.transform.position);
            Assert.Equal("T10", Play.Cell(7, 4).Tile.Code);

            Assert.True(play.Until(() => Play.Find<NoticeMission>() != null, 5));
            Assert.Equal(CustomUtils.GetCameraPositionByMapIndex(0), camera.transform.position);
            Assert.Contains("Break the stone tiles", play.Screen);
            Assert.Contains("Count: 0 / 6", play.Screen);

            // After 0.6 seconds a tap dismisses the notice and READY follows within a second.
            play.Do("wait 0.6", "tap 1 1");
            Assert.True(play.Until(() => play.State == GameState.READY, 1));
        }
    }

    [Fact]
    public void SwapThatMatchesBurstsScoresAndRefillsAndOtherwiseSwapsBack()
    {
        using (var play = Play.AtStage(2))
        {
            Play.Quiet();
            // Row 5 reads G14 G14 G11 G14 at columns 3 to 6, so swapping (5,6) left lines up G14
            // at columns 3, 4 and 5.
            Play.Put(5, 3, "G14"); Play.Put(5, 4, "G14"); Play.Put(5, 5, "G11"); Play.Put(5, 6, "G14");
            Play.Put(5, 2, "G12"); Play.Put(4, 3, "G12"); Play.Put(4, 4, "G12"); Play.Put(4, 5, "G13");

            // This swap makes no match: the move count stays 20 and (1,1) reads G13 after the swap
            // back.
            play.Do("swap 1 1 R", "wait 1");
            Assert.Equal(20, GameData.move);
            Assert.Equal("G13", Play.Code(1, 1));

            play.Do("swap 5 6 L");
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            // Only the matching swap costs a move, taking 20 to 19.
            Assert.Equal(19, GameData.move);
            Assert.True(GameData.score >= 6 * GameSystemData.BASE_SCORE);
            // Refill must leave every cell of the 9 by 9 board filled.
            for (int r = 1; r <= 9; r++)
                for (int c = 1; c <= 9; c++)
                    Assert.NotNull(Play.Code(r, c));
            Assert.Contains("Count: 3 / 12", play.Screen);
        }
    }

    [Fact]
    public void FourInARowMakesALineGemAndTwoLineGemsClearRowAndColumn()
    {
        using (var play = Play.AtStage(3))
        {
            Play.Quiet();
            // Swapping (4,5) down brings G14 into (5,5), giving four in a row at columns 3 to 6;
            // the piece left at (5,5) is the line gem G24.
            Play.Put(5, 3, "G14"); Play.Put(5, 4, "G14"); Play.Put(5, 6, "G14"); Play.Put(4, 5, "G14"); Play.Put(5, 5, "G11");
            play.Do("swap 4 5 D");
            Assert.True(play.Until(() => Play.Code(5, 5) == "G24", 1));
            Assert.True(play.Until(() => play.State == GameState.READY, 10), play.State + play.Screen);

            Play.Quiet();
            // Two line gems side by side; swapping them should end the stage in BONUSTIME with at
            // least 16 base scores gained and both missions at 1 / 1.
            Play.Put(5, 5, "G20"); Play.Put(5, 6, "G30");
            int before = GameData.score;
            play.Do("swap 5 5 R");
            Assert.True(play.Until(() => play.State == GameState.BONUSTIME, 15));
            Assert.True(GameData.score - before >= 16 * GameSystemData.BASE_SCORE);
            Assert.Contains("Count: 1 / 1 | Count: 1 / 1", play.Screen);
        }
    }

    [Fact]
    public void ObstaclesCratesAndTheirMissionTakeHitsFromMatchesBesideThem()
    {
        using (var play = Play.AtStage(7))
        {
            Play.Quiet(1, 8);
            Assert.Equal("O11", Play.Code(7, 1));
            Play.MatchInRow(play, 6, 1);
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            // One match beside the obstacle at (7,1) takes it from O11 to O10 without breaking it,
            // so its mission count stays 0 / 4.
            Assert.Equal("O10", Play.Code(7, 1));
            Assert.Contains("Count: 0 / 4", play.Screen);
            Assert.Equal(4, Play.Match.GetIncreaseBlock());
        }
    }

    [Fact]
    public void MissionsAdvanceAndAMultiMapStageMovesOnWhenAMapIsDone()
    {
        using (var play = Play.AtStage(10))
        {
            Play.Quiet(1, 8);
            Play.MatchInRow(play, 7, 4);
            // The match in row 7 moves stage 10 on to its second map and brings the mission to 3 /
            // 6.
            Assert.True(play.Until(() => Singleton<GameManager>.Instance.CurrentMapOrder == 1, 10));
            Assert.Contains("Count: 3 / 6", play.Screen);
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            // Once READY, the board's map position X is 9 and the missions are still not cleared.
            Assert.Equal(9, Play.Match.GetCurrentMapPosX());
            Assert.False(Singleton<ThreeMatchUI>.Instance.MissionClearCheck());
        }
    }
}
