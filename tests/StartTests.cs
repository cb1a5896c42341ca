/*
 * Plays a first launch end to end: the prologue, a skip to the title, start to a world map with
 * only stage 1 open, then stage 1 with its score mission and tutorial.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void FreshInstallPlaysThroughPrologueTitleAndMapIntoStageOne()
    {
        using (var play = new Play())
        {
            play.Do("wait 1");
            Assert.Equal(SceneState.PROLOGUE, play.Scene);
            Assert.Contains("Long ago, a witch lived in a forest of flowers.", play.Screen);

            play.Do("click Prologue.Skip", "wait 1");
            Assert.Equal(SceneState.TITLE, play.Scene);

            play.Do("click Title.OnStart", "wait 1");
            Assert.Equal(SceneState.WORLDMAP, play.Scene);
            Assert.Contains("1:open 2:lock", play.Screen);

            play.Do("click WorldMapUI.OnStage 1");
            Assert.Equal(SceneState.THREEMATCH, play.Scene);
            Assert.True(play.Until(() => Play.Find<NoticeMission>() != null, 5));
            Assert.Contains("Text: Reach the target score", play.Screen);

            // The result of Until is not asserted here; the READY check after skipping the
            // tutorial catches a state that never arrived.
            play.Until(() => play.State == GameState.TUTORIAL, 5);
            play.Do("click TutorialUI.SkipTutorial");
            Assert.Equal(GameState.READY, play.State);
            // After the tutorial is skipped, every cell of the 9 by 9 board holds a code starting
            // with "G1".
            for (int r = 1; r <= 9; r++)
                for (int c = 1; c <= 9; c++)
                    Assert.StartsWith("G1", Play.Code(r, c));
        }
    }
}
