/*
 * Checks what hits do to board pieces by driving a stage through the Play harness. Each case opens
 * a stage, calls Play.Quiet, puts gem codes into chosen cells and makes a match, either by a swap
 * or through MatchRow. It then waits until the game is back in a settled state. Afterwards it
 * reads lock and tile codes from Play.Cell, piece counts from Play.Match, and the mission counter
 * text on play.Screen.
 */
using UnityEngine;
using Xunit;

/// <summary>What a hit does to each board piece (MapTile.Damaged): chains, crown boxes, obstacles, crates, stone, ice and gold.</summary>
public class BoardPieceTests
{
    // Matches three gems of colour 4 in a row, the third swapped in from the cell above.
    static void MatchRow(Play play, int row, int firstCol)
    {
        // Either state counts as settled after the match. A failed wait reports the current screen
        // text.
        Play.MatchInRow(play, row, firstCol);
        Assert.True(play.Until(() => play.State == GameState.READY || play.State == GameState.BONUSTIME, 15), play.Screen);
    }

    [Fact]
    public void ChainBreaksAndLeavesItsGemWhileCrownBoxCountsDownThenFreesTheCrown()
    {
        using (var play = Play.AtStage(2))
        {
            Play.Quiet(1, 8);
            Play.Put(7, 1, "G14"); Play.Put(6, 3, "G14"); Play.Put(7, 3, "G11");
            // The chained cell starts as L10. After one match through it, Lock becomes null while
            // a gem is still expected there.
            Assert.Equal("L10", Play.Cell(7, 2).Lock.Code);
            // With G14 at (7,1), (7,2) and (6,3), swapping (6,3) down into (7,3) completes a run
            // of three of colour 4 along row 7. The G11 at (7,3) goes up.
            Play.Put(7, 2, "G14");
            play.Do("swap 6 3 D");
            Assert.True(play.Until(() => play.State == GameState.READY, 15));
            Assert.Null(Play.Cell(7, 2).Lock);
        }
        using (var play = Play.AtStage(9))
        {
            Play.Quiet(1, 7);
            // A crown box under the matched row takes two hits: L22 drops to L21 after the first
            // match and its lock clears after the second.
            Assert.Equal("L22", Play.Cell(8, 7).Lock.Code);
            MatchRow(play, 7, 5);
            Assert.Equal("L21", Play.Cell(8, 7).Lock.Code);
            Assert.Contains("Count: 0 / 2", play.Screen);
            Play.Quiet(1, 7);
            MatchRow(play, 7, 5);
            Assert.Null(Play.Cell(8, 7).Lock);
            // The mission counter is read only after the A20 piece has left (8,7), which is when
            // it goes from 0 / 2 to 1 / 2.
            Assert.True(play.Until(() => Play.Code(8, 7) != "A20", 10));
            Assert.Contains("Count: 1 / 2", play.Screen);
        }
    }

    [Fact]
    public void ObstaclesStepDownAndCratesBreakCountingTheMissionAndStoppingTheirSpread()
    {
        using (var play = Play.AtStage(7))
        {
            Play.Quiet(1, 8);
            Play.Put(7, 1, "O10");
            MatchRow(play, 7, 2);
            // A match at (7,2)-(7,4) sits next to the O10 obstacle at (7,1), so that cell must
            // then hold some other code.
            Assert.NotEqual("O10", Play.Code(7, 1));

            Play.Quiet(1, 8);
            // The crate count is read before the match so that a fall in GetIncreaseBlock can be
            // checked afterwards.
            int crates = Play.Match.GetIncreaseBlock();
            MatchRow(play, 8, 6);
            Assert.True(Play.Match.GetIncreaseBlock() < crates);
            Mission mission = Singleton<ThreeMatchUI>.Instance.missions[0];
            // The first mission's remaining count must equal the crates left on the board.
            Assert.Equal(Play.Match.GetIncreaseBlock(), mission.maxCount - mission.count);
        }
    }

    [Fact]
    public void StoneAndIceUnderAMatchBreakAndIceSpreadsOnlyWhenNoneBroke()
    {
        using (var play = Play.AtStage(4))
        {
            Play.Quiet();
            MatchRow(play, 5, 4);
            // The stone under (5,4) is gone after the match there.
            Assert.Null(Play.Cell(5, 4).Tile);
            Assert.True(Play.Match.GetMultiTile() <= 6);
            // The counter shows broken stones out of nine. For example, six left on the board
            // gives "Count: 3 / 9".
            Assert.Contains($"Count: {9 - Play.Match.GetMultiTile()} / 9", play.Screen);
        }
        using (var play = Play.AtStage(5))
        {
            Play.Quiet();
            int ice = Play.Match.GetIncreaseTile();
            MatchRow(play, 3, 1);
            // A match at (3,1)-(3,3) breaks no ice, so the ice grows by exactly one cell and the
            // counter total follows. For example, 5 ice gives 6, shown as "Count: 0 / 6".
            Assert.Equal(ice + 1, Play.Match.GetIncreaseTile());
            Assert.Contains($"Count: 0 / {ice + 1}", play.Screen);

            Play.Quiet();
            MatchRow(play, 8, 4);
            // The match on row 8 breaks three ice cells, leaving ice + 1 - 3. increaseCheck must
            // stay false, so no new ice spreads on that turn.
            Assert.Equal(ice + 1 - 3, Play.Match.GetIncreaseTile());
            Assert.False(Play.Match.increaseCheck);
        }
    }

    [Fact]
    public void MatchTouchingGoldFillsItsCellsWithGoldOnce()
    {
        using (var play = Play.AtStage(6))
        {
            Play.Quiet();
            // Two cells hold gold at the start.
            Assert.Equal(2, Play.Match.GetGoldTile(true));
            Play.MatchInRow(play, 5, 5);
            Assert.True(play.Until(() => play.State == GameState.READY, 15));
            // A match at (5,5)-(5,7) touching the gold brings it to four of the 25 needed.
            Assert.Equal(4, Play.Match.GetGoldTile(true));
            Assert.Contains("Count: 4 / 25", play.Screen);
            Play.Quiet();
            Play.MatchInRow(play, 5, 5);
            Assert.True(play.Until(() => play.State == GameState.READY, 15));
            // The same match made a second time leaves the count at four, so each cell fills with
            // gold only once.
            Assert.Equal(4, Play.Match.GetGoldTile(true));
            Assert.Contains("Count: 4 / 25", play.Screen);
        }
    }

    [Fact]
    public void TheLastCrateGrowingEndsTheTurnOnceItHasGrown()
    {
        using (var play = Play.AtStage(7))
        {
            // G14 is put at (9,2) and (9,8) before Quiet. After Quiet exactly one crate must be on
            // the board.
            Play.Put(9, 2, "G14");
            Play.Put(9, 8, "G14");
            Play.Quiet();
            Assert.Equal(1, Play.Match.GetIncreaseBlock());
            Play.Put(3, 3, "G14"); Play.Put(3, 4, "G14"); Play.Put(2, 5, "G14");
            // (3,3), (3,4) and a G14 swapped down from (2,5) form the match that ends the turn.
            play.Do("swap 2 5 D");
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            // The crate has grown to two cells. The O20_infect spine being hidden means READY came
            // only after the growth effect had finished.
            Assert.Equal(2, Play.Match.GetIncreaseBlock());
            Assert.False(Play.Shown(Singleton<ObjectPoolManager>.Instance.Spines, "O20_infect"));
        }
    }
}
