/*
 * Plays stages opened from the map through Play. Quiet and MatchInRow plant a board whose only
 * match is the test's own, and GameData fields are set just before that move, so a single swap
 * reaches the case under test. Checks read the game state, the rendered screen, the UI and spine
 * object pools, and the saved prefs file. Until steps game-time frames where timing varies. The
 * last two tests cover the option popup's links, captured from Console output, and the saved
 * language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Played as a person would: shuffle and hint, clear, out of moves, items, owl, story, pause, options, language.</summary>
public class StagePlayAndSettingsTests
{
    [Fact]
    public void IdleShowsAHintAndNoPossibleMoveShuffles()
    {
        // Staying idle for four seconds on a fresh board must show a spine whose name ends in
        // _hint.
        using (var play = Play.AtStage(2, acorns: 500))
        {
            play.Do("wait 4");
            Assert.Contains(Singleton<ObjectPoolManager>.Instance.Spines.ObjectPoolList.Values.SelectMany(p => p.UsedObjectList),
                o => o.activeInHierarchy && o.name.EndsWith("_hint"));

            // the last move is continued on a board with no possible move
            Play.Quiet();
            // With one move left, the planted match spends the last move and opens the continue
            // popup.
            GameData.move = 1;
            Play.MatchInRow(play);
            Assert.True(play.Until(() => Play.Popup("ContinuePopup") != null, 10));
            // Replaces every gem with a 2x2 pattern, code G1 plus (r%2)*2 + c%2. Row 1 gives 3, 2,
            // 3, 2 and row 2 gives 1, 0, 1, 0, which leaves no swap that lines up three.
            Play.NoMoveBoard();
            // Buying the continue on that board must lead to SURFFLE within a second. The Suffle
            // sign shows a little later and is gone once the board is READY again.
            play.Do("wait 1", "click ContinuePopup.BuyContinue");
            Assert.True(play.Until(() => play.State == GameState.SURFFLE, 1));
            play.Do("wait 1.1");
            Assert.True(Play.Shown(Singleton<ObjectPoolManager>.Instance.UI, "Suffle"));
            Assert.True(play.Until(() => play.State == GameState.READY, 5));
            Assert.False(Play.Shown(Singleton<ObjectPoolManager>.Instance.UI, "Suffle"));
        }
    }

    [Fact]
    public void ClearingAStageTurnsMovesIntoGemsGivesStarsAcornsAndSavesProgress()
    {
        using (var play = Play.AtStage(1))
        {
            Play.Quiet();
            // Score is set to 590 before the one match.
            GameData.score = 590;
            // MatchInRow puts G14 at (5,3), (5,4) and (4,5) and G11 at (5,5), then swaps (4,5)
            // down, so (5,3) to (5,5) match.
            Play.MatchInRow(play);
            // Clearing the stage passes through BONUSTIME before the result popup appears.
            Assert.True(play.Until(() => play.State == GameState.BONUSTIME, 5));
            Assert.True(play.Until(() => Play.Popup("ResultPopup") != null, 30));
            // A tap, then two seconds. After that, moves are 0, three stars are given, Stage 2 and
            // 30 acorns are saved, and Stage1 is saved as a JSON string with Cleared 1.
            play.Do("tap 1 1", "wait 2");
            Assert.Equal(0, GameData.move);
            Assert.Equal(3, GameData.star);
            Assert.Equal(2, play.Prefs("Stage").GetInt32());
            Assert.Equal(30, play.Prefs("Acorn").GetInt32());
            Assert.Contains("\"Cleared\":1", play.Prefs("Stage1").GetString());
            string screen = play.Screen;
            Assert.Contains("popup ResultPopup] Heading: Stage Clear!", screen);
            Assert.Contains("StageNumber: Stage 1", screen);
            Assert.Contains("Acorn: 30", screen);

            // Next Stage loads level 2 and runs it up to READY.
            play.Do("click ResultPopup.OnNextStage", "wait 1");
            Assert.Equal(2, Singleton<GameManager>.Instance.Level);
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
        }
    }

    [Fact]
    public void OutOfMovesWarnsThenOffersToContinueAndDecliningFails()
    {
        using (var play = Play.AtStage(2))
        {
            Play.Quiet();
            // Six moves: the match spends one, leaving 5, which brings the warning.
            GameData.move = 6;
            Play.MatchInRow(play);
            Assert.True(play.Until(() => Play.Shown(Singleton<ObjectPoolManager>.Instance.UI, "Warning"), 5));
            Assert.Contains("Only 5 moves left!", play.Screen);
            Assert.True(play.Until(() => play.State == GameState.READY, 5));

            Play.Quiet();
            // One move: the match spends it, and the continue popup offers 5 more.
            GameData.move = 1;
            Play.MatchInRow(play);
            Assert.True(play.Until(() => Play.Popup("ContinuePopup") != null, 10));
            Assert.Contains("MoveText: Moves +5", play.Screen);

            // Declining fails the stage and saves Failed 1 in the Stage2 record.
            play.Do("wait 1", "click ContinuePopup.OnCencel", "wait 1");
            Assert.Equal(GameState.FAILED, play.State);
            Assert.Contains("popup FailPopup] Heading: Stage Failed", play.Screen);
            Assert.Contains("\"Failed\":1", play.Prefs("Stage2").GetString());

            // Restart rebuilds the stage with its full 20 moves.
            play.Do("wait 3", "click FailPopup.OnRestart");
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            Assert.Equal(20, GameData.move);
        }
    }

    [Fact]
    public void ItemBreaksTheChosenGemAndIsCountedDownAndSaved()
    {
        using (var play = Play.AtStage(2))
        {
            Play.Quiet();
            // Using the item puts the game in USEITEM until a cell is tapped.
            play.Do("click ITEM1.UseItem");
            Assert.Equal(GameState.USEITEM, play.State);
            int before = GameData.score;
            // Tapping the middle cell breaks its gem: the score rises and the saved ITEM1 count
            // drops to 0.
            play.Do("tap 5 5");
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            Assert.True(GameData.score > before);
            Assert.Equal(0, play.Prefs("ITEM1").GetInt32());
            Assert.Contains("Amount: 0", play.Screen);

            // With none left, the same button opens the buy popup for the Magic Wand.
            play.Do("click ITEM1.UseItem", "wait 1");
            Assert.NotNull(Play.Popup("BuyItemPopup"));
            Assert.Contains("ItemName: Magic Wand", play.Screen);
        }
    }

    [Fact]
    public void OwlComesWithAMissionTellsItsStoryFirstAndDoesItsEffect()
    {
        // OwlTutorial 0 replaces the 1 that OnMap saves, because OnMap's extra entries overwrite
        // its defaults.
        var more = new Dictionary<string, object> { { "OwlTutorial", 0 } };
        using (var play = Play.AtStage(2, more: more))
        {
            Play.Quiet();
            GameData.continued = 1;
            Play.MatchInRow(play);
            // After the match, the owl comes with its mission, shows story text 408 in TUTORIAL
            // and saves OwlTutorial as 1.
            Assert.True(play.Until(() => play.State == GameState.TUTORIAL, 10));
            OwlEvent owl = Singleton<ThreeMatchUI>.Instance.owl;
            Assert.True(owl.owlEnable);
            Assert.Contains(PARSINGDATA.FINDTEXT(408), play.Screen);
            Assert.Equal(1, play.Prefs("OwlTutorial").GetInt32());
            // Skipping returns straight to READY, and the mission must be a CLEAR_JEWEL effect.
            play.Do("click TutorialUI.SkipTutorial");
            Assert.Equal(GameState.READY, play.State);
            Assert.Equal(EventEffectType.CLEAR_JEWEL, owl.owlMission.eventType);

            Play.Quiet();
            // A count of 1 means a single match of the mission's code completes it.
            owl.owlMission.count = 1;
            string code = owl.owlMission.code;
            // Counts the gems of that code on the quiet board before three more are planted.
            int gems = Play.Match.GetSameCodeBlockList(code).Count;
            // Swapping (4,5) down brings the third gem to (5,5), next to (5,3) and (5,4).
            Play.Put(5, 3, code); Play.Put(5, 4, code); Play.Put(4, 5, code); Play.Put(5, 5, "G14");
            int before = GameData.score;
            play.Do("swap 4 5 D");
            Assert.True(play.Until(() => owl.owlClear, 5));
            Assert.True(play.Until(() => !owl.owlEnable && play.State == GameState.READY, 20));
            // The score gain must be at least (gems + 3) times BASE_SCORE; with 10 counted gems,
            // that is 13 times BASE_SCORE.
            Assert.True(GameData.score - before >= (gems + 3) * GameSystemData.BASE_SCORE);
        }
    }

    [Fact]
    public void StoryLinesAdvanceByTapAndTheTutorialMaskForcesItsSwap()
    {
        using (var play = Play.OnMap(1))
        {
            play.Do("click WorldMapUI.OnStage 1");
            Assert.True(play.Until(() => play.State == GameState.TUTORIAL, 10));
            Assert.Contains("WitchContext: " + PARSINGDATA.FINDTEXT(401), play.Screen);
            play.Do("wait 0.6", "tap 1 1", "wait 0.6");
            Assert.Contains("OwlContext: " + PARSINGDATA.FINDTEXT(402), play.Screen);
            play.Do("tap 1 1", "wait 0.6");
            Assert.Contains(PARSINGDATA.FINDTEXT(403), play.Screen);
            play.Do("tap 1 1", "wait 0.6");
            // The last tap leaves exactly one tutorial mask in use.
            Assert.Equal(1, TutorialUI.Instance.GetUsedMaskCount());

            // A swap other than the masked one is refused: the state stays TUTORIAL and moves stay
            // at 20.
            play.Do("swap 1 1 R", "wait 1");
            Assert.Equal(GameState.TUTORIAL, play.State);
            Assert.Equal(20, GameData.move);

            // The masked swap, (5,6) to the left, is taken: one move is spent and the mask is
            // removed.
            play.Do("swap 5 6 L");
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            Assert.Equal(19, GameData.move);
            Assert.Equal(0, TutorialUI.Instance.GetUsedMaskCount());
        }
    }

    [Fact]
    public void ItemTutorialWaitsForItsItemTheItemIsFreeThereAndAutoPlayGoesOnAfterIt()
    {
        using (var play = Play.OnMap(3))
        {
            play.Do("click WorldMapUI.OnStage 3");
            Assert.True(play.Until(() => play.State == GameState.TUTORIAL, 10));
            Assert.Contains(PARSINGDATA.FINDTEXT(404), play.Screen);
            play.Do("wait 0.6", "tap 1 1", "wait 0.6");
            Assert.Contains(PARSINGDATA.FINDTEXT(405), play.Screen);
            // While the tutorial waits, ITEM2 leaves it in TUTORIAL, and only ITEM1 enters
            // ITEMTUTORIAL.
            play.Do("tap 1 1", "wait 0.6", "click ITEM2.UseItem");
            Assert.Equal(GameState.TUTORIAL, play.State);
            play.Do("click ITEM1.UseItem");
            Assert.Equal(GameState.ITEMTUTORIAL, play.State);
            play.Do("tap 5 5");
            Assert.True(play.Until(() => play.State == GameState.READY, 10));
            // After the tap, SpecialItem1 is still 1.
            Assert.Equal(1, UserData.data.SpecialItem1);

            // auto play on the special-gem stage goes on making moves
            play.Do("click MatchManager.StartAuto");
            // Auto play must keep moving here, reaching 22 moves or fewer within 30 seconds.
            Assert.True(play.Until(() => GameData.move <= 22, 30));
        }
    }

    [Fact]
    public void PauseTogglesSoundSavesCyclesSpeedAndExitsToTheMap()
    {
        using (var play = Play.AtStage(2))
        {
            // During play, back opens the pause popup at Normal speed.
            play.Do("back", "wait 1");
            Assert.NotNull(Play.Popup("PausePopup"));
            Assert.Contains("Speed: Speed : Normal", play.Screen);
            // Each click is saved at once: BGM 0, SFX 0 and GameSpeed 1, which sets timeScale to
            // 1.5 and shows Fast.
            play.Do("click PausePopup.OnBGM", "click PausePopup.OnSFX", "click PausePopup.OnSpeed");
            Assert.Equal(0, play.Prefs("BGM").GetInt32());
            Assert.Equal(0, play.Prefs("SFX").GetInt32());
            Assert.Equal(1, play.Prefs("GameSpeed").GetInt32());
            Assert.Equal(1.5f, Time.timeScale);
            Assert.Contains("Speed: Speed : Fast", play.Screen);

            // The popup is closed and reopened with the pause button, and Exit then returns to the
            // world map.
            play.Do("click PausePopup.OnCencel", "wait 1", "click ThreeMatchUI.OnPause", "wait 1");
            Assert.NotNull(Play.Popup("PausePopup"));
            play.Do("click PausePopup.OnExit", "wait 1");
            Assert.Equal(SceneState.WORLDMAP, play.Scene);
        }
    }

    [Fact]
    public void OptionsSignInSaveToTheCloudOpenLinksAndRestorePurchases()
    {
        using (var play = Play.OnMap(2))
        {
            // Console output is captured so that the link buttons can be checked by the [OpenURL]
            // lines they print.
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                play.Do("click WorldMapUI.OnOption", "wait 1");
                Assert.Contains("Login: Log in", play.Screen);
                // Login signs in within 1.5 seconds of game time, and SFX and speed are saved as
                // in the pause popup.
                play.Do("click OptionPopup.OnSFX", "click OptionPopup.OnSpeed", "click OptionPopup.OnLogin", "wait 1.5");
                Assert.Equal(0, play.Prefs("SFX").GetInt32());
                Assert.Equal(1, play.Prefs("GameSpeed").GetInt32());
                Assert.True(GameCenter.Authenticated);
                Assert.Contains("Login: Log out", play.Screen);

                // Save, then load, then save again, each ends in a notice, and no loading popup is
                // left open.
                play.Do("click OptionPopup.OnSave", "wait 2");
                Assert.Contains("Context: Your game was saved.", play.Screen);
                Assert.Null(Play.Popup("LoadingPopup"));
                play.Do("click NoticePopup.OnCencel", "wait 1", "click OptionPopup.OnLoad", "wait 2");
                Assert.Contains("Context: Your game was loaded.", play.Screen);
                play.Do("click NoticePopup.OnCencel", "wait 1", "click OptionPopup.OnSave", "wait 2");
                Assert.Contains("Context: Your game was saved.", play.Screen);
                // Inquire and Policy print their URLs, and Repair ends in the purchases-restored
                // notice.
                play.Do("click NoticePopup.OnCencel", "wait 1", "click OptionPopup.OnInquire", "click OptionPopup.OnPolicy", "click OptionPopup.OnRepair", "wait 1");
                Assert.Contains("Context: Your purchases have been restored.", play.Screen);
                play.Do("click NoticePopup.OnCencel", "wait 1", "click OptionPopup.OnLanguage", "wait 1");
                Assert.NotNull(Play.Popup("LanguagePopup"));
                // Once signed in, the Login button signs out again.
                play.Do("click LanguagePopup.OnCencel", "wait 1", "click OptionPopup.OnLogin");
                Assert.False(GameCenter.Authenticated);
                Assert.Contains("Login: Log in", play.Screen);
            }
            finally
            {
                // Restored in finally, so a failing assertion does not leave Console writing into
                // the capture.
                Console.SetOut(console);
            }
            // These checks run after the restore, on the captured text.
            Assert.Contains("[OpenURL] " + Constants.INQUIRE_URL, output.ToString());
            Assert.Contains("[OpenURL] " + Constants.POLICY_URL, output.ToString());
        }
    }

    [Fact]
    public void ChoosingALanguageChangesTheShownTextsAndIsSaved()
    {
        using (var play = Play.OnMap(2))
        {
            // The headings are in English before any language is chosen.
            play.Do("click WorldMapUI.OnOption", "wait 1", "click OptionPopup.OnLanguage", "wait 1");
            Assert.Contains("Heading: Options", play.Screen);
            // Choice 9 turns the headings of both open popups into Russian and saves Localize as
            // Russian.
            play.Do("click LanguagePopup.OnLanguageChange 9", "wait 1");
            Assert.Contains("Heading: Настройки", play.Screen);
            Assert.Contains("Heading: Язык", play.Screen);
            Assert.Equal("Russian", play.Prefs("Localize").GetString());
        }
    }
}
