/*
 * Checks the matching rules by putting gem codes into cells of stage 2 or 10. Some cases ask the
 * matcher directly through Matches. Others swap and wait for the special gem code that should
 * appear in the swapped cell. Further cases cover a board with no possible move and swaps of two
 * special gems, whose combined effect is judged by score and moves.
 */
using Xunit;

/// <summary>The matching rules: runs and their limits, possible moves, special gems and their combined abilities.</summary>
public class MatchingRuleTests
{
    /// <summary>
    /// Runs UpdateMatching with true for the block in the given cell and returns its answer.
    /// </summary>
    static bool Matches(int row, int col)
    {
        return Play.Match.UpdateMatching(Play.Cell(row, col).Block, true);
    }

    [Fact]
    public void RunsOfThreeMatchAcrossChainsButNotOtherColoursOrTheNextMap()
    {
        using (var play = Play.AtStage(2))
        {
            Play.Quiet();
            Play.Put(5, 3, "G14"); Play.Put(5, 4, "G14"); Play.Put(5, 5, "G14");
            Assert.True(Matches(5, 3));
            // A G13 in the middle breaks the row, so no match is made.
            Play.Put(5, 4, "G13");
            Assert.False(Matches(5, 3));
            Play.Put(2, 5, "G14"); Play.Put(3, 5, "G14"); Play.Put(4, 5, "G14");
            Assert.True(Matches(3, 5));

            // (7,2) is chained, yet the run through it still matches.
            Assert.NotNull(Play.Cell(7, 2).Lock);
            Play.Put(7, 1, "G14"); Play.Put(7, 2, "G14"); Play.Put(7, 3, "G14");
            Assert.True(Matches(7, 1));
        }
        using (var play = Play.AtStage(10))
        {
            Play.Quiet();
            Play.Put(8, 2, "G14"); Play.Put(9, 2, "G14");
            // The third gem is set through GetMapTile(9, 1) and SetChangeBlock rather than
            // Play.Put. Together with (8,2) and (9,2) it must not count as a run from either cell.
            MapTile below = Play.Match.GetMapTile(9, 1);
            Play.Match.SetChangeBlock(below, "G14");
            Assert.False(Matches(8, 2));
            Assert.False(Matches(9, 2));
        }
    }

    [Fact]
    public void PatternsOfFourFiveAndCornersMakeLineRainbowAndBombGems()
    {
        using (var play = Play.AtStage(2))
        {
            Play.Quiet();
            // Column 5 has G14 in rows 2, 3 and 5. Swapping (4,4) right fills row 4, making four
            // in a column, and G34 must appear at (4,5).
            Play.Put(2, 5, "G14"); Play.Put(3, 5, "G14"); Play.Put(5, 5, "G14"); Play.Put(4, 4, "G14"); Play.Put(4, 5, "G11");
            play.Do("swap 4 4 R");
            Assert.True(play.Until(() => Play.Code(4, 5) == "G34", 1));
            Assert.True(play.Until(() => play.State == GameState.READY, 10), play.State + play.Screen);

            Play.Quiet();
            // Row 5 has G14 at cols 3, 4, 6 and 7, and the swap fills col 5. Five in a row gives
            // G50 there.
            Play.Put(5, 3, "G14"); Play.Put(5, 4, "G14"); Play.Put(5, 6, "G14"); Play.Put(5, 7, "G14"); Play.Put(4, 5, "G14"); Play.Put(5, 5, "G11");
            play.Do("swap 4 5 D");
            Assert.True(play.Until(() => Play.Code(5, 5) == "G50", 1));
            Assert.True(play.Until(() => play.State == GameState.READY, 10), play.State + play.Screen);

            Play.Quiet();
            // Row 5 cols 3-5 and column 5 rows 5-7 meet at (5,5). This corner gives G44.
            Play.Put(5, 3, "G14"); Play.Put(5, 4, "G14"); Play.Put(6, 5, "G14"); Play.Put(7, 5, "G14"); Play.Put(4, 5, "G14"); Play.Put(5, 5, "G11");
            play.Do("swap 4 5 D");
            Assert.True(play.Until(() => Play.Code(5, 5) == "G44", 1));
        }
    }

    [Fact]
    public void ALockedGemIsNotAPossibleMoveSoTheBoardIsShuffled()
    {
        using (var play = Play.AtStage(2))
        {
            Play.Quiet();
            Play.NoMoveBoard();
            // The only possible move is the chained gem at (7,2). Since it cannot be moved, ending
            // the matching pass must lead to SURFFLE.
            Play.Put(8, 1, "G14"); Play.Put(8, 3, "G14"); Play.Put(7, 2, "G14");
            Play.Match.EndMatchingProcess(true);
            Assert.Equal(GameState.SURFFLE, play.State);
        }
    }

    [Fact]
    public void SwappedSpecialsRunTheirCombinedAbilities()
    {
        string[][] pairs =
        {
            new[] { "G50", "G12" }, new[] { "G50", "G42" }, new[] { "G50", "G50" },
            new[] { "G42", "G43" }, new[] { "G42", "G22" },
        };
        foreach (string[] pair in pairs)
        {
            // Each pair gets a fresh stage with the same seed, so the count of colour 2 gems is
            // comparable.
            using (var play = Play.AtStage(2, seed: 3))
            {
                Play.Quiet();
                // Read before the pair is placed, this count bounds the score when the partner is
                // G12.
                int colour = Play.Match.GetSameCodeBlockList("G12", true).Count;
                Play.Put(4, 5, pair[0]); Play.Put(4, 6, pair[1]);
                play.Do("swap 4 5 R");
                Assert.True(play.Until(() => play.State == GameState.READY || play.State == GameState.BONUSTIME, 30), string.Join("+", pair));
                // Pairs with G12 must score at least one base score per G12 counted. Other pairs
                // must score at least 16 base scores.
                Assert.True(GameData.score >= (pair[1] == "G12" ? colour : 16) * GameSystemData.BASE_SCORE, string.Join("+", pair));
                // The swap takes exactly one move, leaving 19.
                Assert.Equal(19, GameData.move);
            }
        }
    }
}
