/*
 * Checks turn and flow rules on real stages through the Play harness. Covered are cup delivery,
 * refilling through a teleport, star thresholds and the move count, continuing for acorns or an
 * ad, the line and rainbow items with their buy popup, and the chain of popups after a clear. Each
 * case sets the score, moves or missions directly in GameData or ThreeMatchUI. It then makes a
 * match or clicks through popups and waits for a state or popup before asserting.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Missions, moves and stars, continuing, and the special items with their buy popup.</summary>
public class FlowRuleTests
{
    [Fact]
    public void CupsFallingOntoExitsAreDeliveredAndClearTheCupMission()
    {
        using (var play = Play.AtStage(8))
        {
            // On stage 8 the cup A10 starts at (2,3).
            Play.Quiet(3, 9);
            Assert.Equal("A10", Play.Code(2, 3));
            // Swapping the G24 at (4,3) down completes a colour 4 run on row 5, cols 1-3. The cup
            // is expected to fall to an exit.
            Play.Put(5, 1, "G14"); Play.Put(5, 2, "G14"); Play.Put(4, 3, "G24"); Play.Put(5, 3, "G11");
            play.Do("swap 4 3 D");
            Assert.True(play.Until(() => play.Screen.Contains("Count: 1 / 2"), 15));
            Assert.True(play.Until(() => Play.Match.GetDelivery() == 1, 2));
            // One of two cups delivered must not clear the mission.
            Assert.False(Singleton<ThreeMatchUI>.Instance.MissionClearCheck());
        }
    }

    [Fact]
    public void GemsFallThroughTheTeleportPastTheWall()
    {
        using (var play = Play.AtStage(8))
        {
            Play.Quiet();
            // (5,5) is an M20 tile. After ITEM2 is used on (7,5), every cell from row 6 to 9 in
            // column 5 must hold a gem again.
            Assert.Equal("M20", Play.Cell(5, 5).Code);
            play.Do("click ITEM2.UseItem", "tap 7 5");
            Assert.True(play.Until(() => play.State == GameState.READY, 15));
            for (int r = 6; r <= 9; r++)
                Assert.NotNull(Play.Code(r, 5));
        }
    }

    [Fact]
    public void StarsFollowTheStagePointsAndMovesTheirLabel()
    {
        using (var play = Play.AtStage(2))
        {
            int[] steps = { 0, GameData.score_1st, GameData.score_2nd, GameData.score_3rd };
            for (int star = 1; star <= 3; star++)
            {
                Play.Quiet();
                // The score is set 10 below each threshold, so that one match crosses it.
                GameData.score = steps[star] - 10;
                Play.MatchInRow(play);
                Assert.True(play.Until(() => play.State == GameState.READY, 10));
                Assert.True(GameData.star >= star);
                // Each reached star shows its Top/StarN/Fill object.
                Assert.True(Play.Find<ThreeMatchUI>().transform.Find("Top/Star" + star + "/Fill").gameObject.activeSelf);
            }
            Assert.Contains($"Move: {GameData.move}", play.Screen);
            // Three matches, one move each, leave 17 moves.
            Assert.Equal(17, GameData.move);
        }
    }

    [Fact]
    public void ContinueBuysMovesWithAcornsOrAnAdAndSendsAPoorPlayerToTheShop()
    {
        // Runs the flow once with 500 acorns and once with none.
        foreach (int acorns in new[] { 500, 0 })
        {
            using (var play = Play.AtStage(2, acorns: acorns))
            {
                Play.Quiet();
                // With one move left, the match uses the last move and the continue popup appears.
                GameData.move = 1;
                Play.MatchInRow(play);
                Assert.True(play.Until(() => Play.Popup("ContinuePopup") != null, 10));
                play.Do("wait 1", "click ContinuePopup.BuyContinue", "wait 1");
                if (acorns > 0)
                {
                    // Paying costs CONTINUE_GOLD, so 500 becomes 400. It gives CONTINUE_MOVE moves
                    // and sets continued to 1.
                    Assert.Equal(acorns - GameSystemData.CONTINUE_GOLD, play.Prefs("Acorn").GetInt32());
                    Assert.True(play.Until(() => play.State == GameState.READY, 5));
                    Assert.Equal(GameSystemData.CONTINUE_MOVE, GameData.move);
                    Assert.Equal(1, GameData.continued);
                }
                else
                {
                    // With no acorns, BuyContinue opens the shop instead and the moves stay at 0.
                    // Closing the shop and watching an ad then gives the moves.
                    Assert.NotNull(Play.Popup("ShopPopup"));
                    Assert.Equal(0, GameData.move);
                    play.Do("click ShopPopup.OnCencel", "wait 1", "click ContinuePopup.AdsContinue", "wait 2");
                    Assert.True(play.Until(() => play.State == GameState.READY, 5));
                    Assert.Equal(GameSystemData.CONTINUE_MOVE, GameData.move);
                }
            }
        }
    }

    [Fact]
    public void LineAndRainbowItemsWorkAndTheBuyPopupSellsForAcornsOrAnAd()
    {
        using (var play = Play.AtStage(7, acorns: 100))
        {
            Play.Quiet(1, 8);
            int before = GameData.score;
            play.Do("click ITEM2.UseItem", "tap 3 3");
            Assert.True(play.Until(() => play.State == GameState.READY, 15));
            // The line item on one cell of a 9 by 9 map covers 9 + 9 - 1 = 17 cells, so the score
            // rises by at least 17 base scores.
            Assert.True(GameData.score - before >= 17 * GameSystemData.BASE_SCORE);

            Play.Quiet(1, 8);
            // The rainbow item's score is bounded by the number of G11 gems counted before use.
            int colour = Play.Match.GetSameCodeBlockList("G11", true).Count;
            before = GameData.score;
            Play.Put(3, 3, "G11");
            play.Do("click ITEM3.UseItem", "tap 3 3");
            Assert.True(play.Until(() => play.State == GameState.READY, 15));
            Assert.True(GameData.score - before >= colour * GameSystemData.BASE_SCORE);
            // Both item counts must be 0 after one use each.
            Assert.Equal(0, play.Prefs("ITEM2").GetInt32());
            Assert.Equal(0, play.Prefs("ITEM3").GetInt32());

            play.Do("click ITEM2.UseItem", "wait 1", "click BuyItemPopup.BuyItem", "wait 1");
            Assert.Equal(1, play.Prefs("ITEM2").GetInt32());
            // Buying ITEM2 costs 80 of the 100 acorns, leaving 20.
            Assert.Equal(100 - 80, play.Prefs("Acorn").GetInt32());

            play.Do("click ITEM3.UseItem", "wait 1", "click BuyItemPopup.BuyItem", "wait 1");
            // At 20 acorns ITEM3 cannot be bought, so the shop opens. After it is closed, the ad
            // path puts the game straight into USEITEM.
            Assert.NotNull(Play.Popup("ShopPopup"));
            play.Do("click ShopPopup.OnCencel", "wait 1", "click BuyItemPopup.OnAds", "wait 1");
            Assert.Equal(GameState.USEITEM, play.State);
            play.Do("tap 3 3");
            Assert.True(play.Until(() => play.State == GameState.READY || play.State == GameState.BONUSTIME, 15));
            // The item gained by the ad is used up on the tap. The saved count stays 0 and
            // adsItemCheck is cleared.
            Assert.Equal(0, UserData.data.SpecialItem3);
            Assert.False(GameData.adsItemCheck);
        }
    }

    [Fact]
    public void AClearOpensTheDiaryTellsTheResultStoryAsksForAReviewAndReportsToGooglePlay()
    {
        // The saved Stage and TotalStar prefs set up the clear so that the review and star
        // achievement follow.
        using (var play = Play.AtStage(2, more: new Dictionary<string, object> { { "Stage", 5 }, { "TotalStar", 2 } }))
        {
            GameCenter.Login(null);
            play.Do("wait 1");
            Play.Quiet();
            // All missions are marked clear, so the next match ends the stage.
            Singleton<ThreeMatchUI>.Instance.missions.ForEach(m => m.isClear = true);
            Play.MatchInRow(play);
            Assert.True(play.Until(() => Play.Popup("InGameDiaryPopup") != null, 30));
            Assert.Contains("DiaryText: " + PARSINGDATA.FINDTEXT(301), play.Screen);
            // The diary shows text 301 and records Diary1.
            Assert.Equal(1, play.Prefs("Diary1").GetInt32());

            play.Do("wait 1", "click InGameDiaryPopup.OnCencel");
            Assert.True(play.Until(() => play.State == GameState.TUTORIAL, 5));
            play.Do("wait 1");
            Assert.Contains(PARSINGDATA.FINDTEXT(406), play.Screen);
            // After the result tutorial with text 406 is skipped, the result popup must appear. A
            // tap then leads to the review popup.
            play.Do("click TutorialUI.SkipTutorial");
            Assert.True(play.Until(() => Play.Popup("ResultPopup") != null, 5));
            play.Do("tap 1 1");
            Assert.True(play.Until(() => Play.Popup("ReviewPopup") != null, 5));
            Assert.Equal(1, play.Prefs("Review").GetInt32());
            // Signing in first lets the clear be reported as the star achievement and a positive
            // leaderboard score.
            Assert.Contains("ACHIEVEMENT_STAR_3", GooglePlayGames.PlayGamesPlatform.Instance.UnlockedAchievements);
            Assert.True(GooglePlayGames.PlayGamesPlatform.Instance.ReportedScores["YOUR_LEADERBOARD_ID"] > 0);
        }
    }
}
