using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>The owl: how it comes, what its missions count, what each effect does, and how it leaves.</summary>
public class OwlTests
{
    static OwlEvent Owl { get { return Singleton<ThreeMatchUI>.Instance.owl; } }

    // A continue makes the owl sure to come at the end of the next turn.
    static void Summon(Play play, int row = 5)
    {
        Play.Quiet();
        GameData.continued = 1;
        Play.MatchInRow(play, row);
        // The owl must be present and the board idle before a test changes its mission.
        Assert.True(play.Until(() => Owl.owlEnable && play.State == GameState.READY, 15));
    }

    // Makes a match with gems that count for the owl's last needed piece.
    static void Fulfil(Play play, int row = 5, bool settle = true)
    {
        // With one piece left, a single match finishes the mission.
        Owl.owlMission.count = 1;
        // A COMBO mission uses colour 4. Any other mission takes the digit at index 2 of its code;
        // a code of "G13" would give 3.
        int colour = Owl.owlMission.subType == EventSubType.COMBO ? 4 : int.Parse(Owl.owlMission.code.Substring(2, 1));
        // Keeping that colour off the board makes the gems placed below the only match.
        Play.Quiet(avoid: colour);
        // A LINE mission needs a line gem in the match, so the first gem is a G2 gem of that
        // colour.
        Play.Put(row, 3, (Owl.owlMission.subType == EventSubType.LINE ? "G2" : "G1") + colour);
        Play.Put(row, 4, "G1" + colour); Play.Put(row - 1, 5, "G1" + colour);
        play.Do($"swap {row - 1} 5 D");
        if (settle)
            Assert.True(play.Until(() => !Owl.owlEnable && play.State == GameState.READY, 25), play.State + play.Screen);
    }

    [Fact]
    public void OwlMissionsAreDrawnByTheirChancesAndANoChanceOneNever()
    {
        UnityEngine.Random.InitState(7);
        // With weights 0, 50 and 50, index 0 is never drawn, and index 1 takes about half of the
        // 3000 draws: 1500, give or take 150.
        int[] drawn = Enumerable.Range(0, 3000).Select(_ => CustomUtils.RandomArray(new List<int> { 0, 50, 50 })).ToArray();
        Assert.DoesNotContain(0, drawn);
        Assert.InRange(drawn.Count(i => i == 1), 1350, 1650);
    }

    [Fact]
    public void AddTurnOwlGivesMovesAndAnOwlOutOfTurnsLeaves()
    {
        using (var play = Play.AtStage(1))
        {
            Summon(play);
            Assert.Equal(EventEffectType.ADD_TURN, Owl.owlMission.eventType);
            int moves = GameData.move;
            Fulfil(play);
            // One move is spent on the fulfilling swap before param1 is added. For example, 18
            // moves and a param1 of 3 leave 20.
            Assert.Equal(moves - 1 + int.Parse(Owl.owlMission.param1), GameData.move);
        }
        using (var play = Play.AtStage(2))
        {
            Summon(play);
            // This is the owl's last turn: the next match runs it out, and it leaves without being
            // cleared.
            Owl.owlMission.move = 1;
            Play.Quiet();
            Play.MatchInRow(play);
            Assert.True(play.Until(() => !Owl.owlEnable && play.State == GameState.READY, 15));
            Assert.False(Owl.owlClear);
        }
    }

    [Fact]
    public void SkillJewelOwlMakesALineGem()
    {
        using (var play = Play.AtStage(3))
        {
            Summon(play);
            Assert.Equal(EventSubType.LINE, Owl.owlMission.subType);
            string colour = Owl.owlMission.code.Substring(2, 1);
            Fulfil(play);
            Assert.Contains(Play.Match.GetSameCodeBlockList("G1" + colour), t => t.Block.Code == "G2" + colour || t.Block.Code == "G3" + colour);
        }
    }

    [Fact]
    public void CupOwlCarriesACupToTheMission()
    {
        using (var play = Play.AtStage(8))
        {
            Summon(play, 7);
            Assert.Equal(EventEffectType.CLEAR_CUP, Owl.owlMission.eventType);
            Fulfil(play, 7);
            Assert.Equal(1, Play.Match.GetDelivery());
            Assert.Contains("Count: 1 / 2", play.Screen);
        }
    }

    [Fact]
    public void CrownOwlBreaksABoxOnce()
    {
        using (var play = Play.AtStage(9))
        {
            Summon(play);
            Assert.Equal(EventEffectType.BREAK_CROWNBOX, Owl.owlMission.eventType);
            Fulfil(play, settle: false);
            // the boxes as the matches that fulfilled the mission left them, when the owl sets off
            Assert.True(play.Until(() => Owl.owlFilght, 15));
            // The snapshot is taken as the owl sets off, so any hits from the fulfilling match are
            // already counted.
            string[] before = Boxes();
            Assert.True(play.Until(() => !Owl.owlEnable && play.State == GameState.READY, 25));
            string[] after = Boxes();
            // Exactly one of the two boxes takes exactly one hit.
            Assert.True((after[0] == Hit(before[0]) && after[1] == before[1]) || (after[0] == before[0] && after[1] == Hit(before[1])),
                string.Join(",", before) + " -> " + string.Join(",", after));
        }
    }

    // The crown boxes at (8,3) and (8,7), and what one hit leaves of a box.
    static string[] Boxes()
    {
        return new[] { Play.Cell(8, 3), Play.Cell(8, 7) }.Select(t => t.Lock == null ? "open" : t.Lock.Code).ToArray();
    }

    static string Hit(string box)
    {
        return box == "L22" ? "L21" : "open";
    }

    [Fact]
    public void OwlBurstThatMeetsTheMissionLeadsToTheResultAndSavesTheStage()
    {
        using (var play = Play.AtStage(4))
        {
            Summon(play, 8);
            Assert.Equal(EventEffectType.CLEAR_JEWEL, Owl.owlMission.eventType);
            // the owl bursts the gems on all nine stones: its drop still runs when it has flown out
            Fulfil(play, 8, settle: false);
            Assert.True(play.Until(() => Play.Popup("ResultPopup") != null, 30), play.State + play.Screen);
            // Clearing stage 4 saves stage 5 as the stage reached.
            Assert.Equal(5, play.Prefs("Stage").GetInt32());
        }
    }
}
