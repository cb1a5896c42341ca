using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game started as the console player starts it (the scene built in code, the player loop, the commands),
/// on saved data of its own. Static state of the game is put back as a new process would have it.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly string Folder;
    public readonly ConsolePlayer.LoadedScene Loaded;

    /// <summary>
    /// Every play gets its own temp folder for PlayerPrefs and saved games. Remote config and
    /// system language are cleared because environment variables are process-wide and an earlier
    /// play may have set them. The prefs file is written and `before` runs ahead of ResetStatics
    /// and the scene load, so the game reads both at start.
    /// </summary>
    public Play(string scene = "Main", int level = 1, object prefs = null, int seed = 7, Action<string> before = null)
    {
        Folder = Directory.CreateTempSubdirectory("game").FullName;
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Folder, "prefs.json"));
        Environment.SetEnvironmentVariable("GPGS_SAVED_GAMES_PATH", Path.Combine(Folder, "saved.json"));
        Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_PATH", null);
        Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", null);
        if (prefs != null)
            File.WriteAllText(Path.Combine(Folder, "prefs.json"), JsonSerializer.Serialize(prefs));
        before?.Invoke(Folder);
        ResetStatics();
        // Seeding after the reset makes each run repeatable from the seed alone.
        UnityEngine.Random.InitState(seed);
        Loaded = new ConsolePlayer.LoadedScene(scene, level);
    }

    /// <summary>A player who has seen the prologue, on the world map, with the given stage unlocked.</summary>
    public static Play OnMap(int stage = 1, int acorns = 0, int seed = 7, Dictionary<string, object> more = null)
    {
        var prefs = new Dictionary<string, object> { { "Prologue", 1 }, { "Stage", stage }, { "Acorn", acorns }, { "OwlTutorial", 1 } };
        // Entries in `more` are applied last, so they override the defaults above.
        foreach (var pair in more ?? new Dictionary<string, object>())
            prefs[pair.Key] = pair.Value;
        var play = new Play(prefs: prefs, seed: seed);
        return play.Do("wait 1", "click Title.OnStart", "wait 1");
    }

    /// <summary>Stage n opened from the map, the mission notice gone and any story skipped: the board is ready.</summary>
    public static Play AtStage(int stage, int acorns = 0, int seed = 7, Dictionary<string, object> more = null)
    {
        Play play = OnMap(stage, acorns, seed, more);
        play.Do($"click WorldMapUI.OnStage {stage}");
        // Neither wait is asserted; a stage that never becomes ready shows up in the test's own
        // checks.
        play.Until(() => play.State == GameState.READY || play.State == GameState.TUTORIAL, 10);
        if (play.State == GameState.TUTORIAL)
            play.Do("click TutorialUI.SkipTutorial");
        play.Until(() => play.State == GameState.READY, 5);
        return play;
    }

    public Play Do(params string[] commands)
    {
        foreach (string command in commands)
            Loaded.Run(command);
        return this;
    }

    /// <summary>Runs frames until the condition holds (at most the given seconds of game time).</summary>
    public bool Until(Func<bool> condition, float seconds)
    {
        // The loop allows 60 frames per second of game time, so 15 seconds is up to 900 frames.
        // The condition is checked once more after the last frame.
        for (int i = 0; i < seconds * 60; i++)
        {
            if (condition())
                return true;
            PlayerLoop.Frame();
        }
        return condition();
    }

    public string Screen { get { return ConsolePlayer.LoadedScene.Look(); } }

    public GameState State { get { return Singleton<GameManager>.Instance.CurrentGameState; } }

    public SceneState Scene { get { return Singleton<GameManager>.Instance.CurrentSceneState; } }

    public static MatchManager Match { get { return Singleton<MatchManager>.Instance; } }

    /// <summary>What was saved, as the PlayerPrefs file holds it.</summary>
    public JsonElement Prefs(string key)
    {
        // The file is read anew on every call, so it shows the latest save. Clone keeps the
        // element valid after the document is disposed. A missing key gives an Undefined element,
        // and GetInt32 throws on that.
        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(Folder, "prefs.json"))))
            return doc.RootElement.TryGetProperty(key, out JsonElement e) ? e.Clone() : default(JsonElement);
    }

    /// <summary>A cell of the current map, row and column from 1.</summary>
    public static MapTile Cell(int row, int col)
    {
        // Row maps to X and column to Y, both offset from the current map, so (1,1) is (posX,
        // posY).
        return Match.GetMapTile(Match.GetCurrentMapPosX() + row - 1, Match.GetCurrentMapPosY() + col - 1);
    }

    public static string Code(int row, int col)
    {
        Block block = Cell(row, col).Block;
        return block == null ? null : block.Code;
    }

    /// <summary>Turns the gem on a cell into another, the way the game changes blocks.</summary>
    public static void Put(int row, int col, string code)
    {
        MapTile cell = Cell(row, col);
        Match.SetChangeBlock(cell, code);
        cell.Block.Ininialize();
        // The code is assigned after Ininialize, so the cell ends up holding the requested code.
        cell.Block.Code = code;
    }

    /// <summary>Fills rows with gems of four colours (all but the avoided one) that make no match, so a test controls every match.</summary>
    public static void Quiet(int fromRow = 1, int toRow = 9, int avoid = 4)
    {
        // the matching checks of the last drop (ten frames later) are done first
        for (int i = 0; i < 12; i++)
            PlayerLoop.Frame();
        // Four colours remain once `avoid` is dropped. The index (r*2+c)%4 moves by 1 along a row
        // and by 2 down a column, so no two neighbours share a colour. With avoid 4, (1,1) gets
        // index 3, which is "G13".
        int[] palette = Enumerable.Range(0, 5).Where(c => c != avoid).ToArray();
        for (int r = fromRow; r <= toRow; r++)
            for (int c = 1; c <= Constants.COL; c++)
            {
                MapTile cell = Cell(r, c);
                // Only gems are repainted; other blocks and empty cells stay as the stage made
                // them.
                if (cell != null && cell.Block != null && cell.Block.BlockType == BlockType.GEM)
                    Put(r, c, "G1" + palette[(r * 2 + c) % 4]);
            }
    }

    public static bool Shown(ObjectPools pool, string name)
    {
        return pool.ObjectPoolList.Values.SelectMany(p => p.UsedObjectList).Any(o => o.activeInHierarchy && o.name == name);
    }

    // A board with no possible move: 2x2 tiles of four colours.
    public static void NoMoveBoard()
    {
        for (int r = 1; r <= Constants.ROW; r++)
            for (int c = 1; c <= Constants.COL; c++)
                Put(r, c, "G1" + ((r % 2) * 2 + c % 2));
    }

    /// <summary>Makes a match of three gems of colour 4 in a row (5 unless told) from firstCol (3 unless told), by swapping the third down.</summary>
    public static void MatchInRow(Play play, int row = 5, int firstCol = 3)
    {
        // The G11 at (row, firstCol+2) makes the G14 swapped down into that cell complete the run,
        // so row must be at least 2. With the defaults, the G14s go to (5,3), (5,4) and (4,5).
        Put(row, firstCol, "G14"); Put(row, firstCol + 1, "G14"); Put(row - 1, firstCol + 2, "G14"); Put(row, firstCol + 2, "G11");
        play.Do($"swap {row - 1} {firstCol + 2} D");
    }

    public const string RemoteConfig = "{\"STAGE_REWARD\":\"40\",\"ADS_REWARD\":\"150\",\"CONTINUE_GOLD\":\"90\",\"BALLOON_TIME\":\"4\",\"BALLOON_PLAY\":\"2\","
        + "\"INTERSTITIAL_ADS\":\"1\",\"REVIEW_STAGE\":\"3\",\"ADS_STAGE\":\"1\",\"DAILY1\":\"25,0,0\",\"DAILY2\":\"0,1,0\",\"DAILY3\":\"30,0,0\","
        + "\"DAILY4\":\"20,1,0\",\"DAILY5\":\"40,0,0\",\"DAILY6\":\"0,2,0\",\"DAILY7\":\"100,1,1\",\"ITEM1_PRICE\":\"55\",\"ITEM2_PRICE\":\"85\",\"ITEM3_PRICE\":\"125\"}";

    public static Play WithRemoteConfig(Dictionary<string, object> prefs)
    {
        // The path is set inside `before`, which runs after the constructor has cleared it.
        return new Play(prefs: prefs, before: dir =>
        {
            File.WriteAllText(Path.Combine(dir, "remote.json"), RemoteConfig);
            Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_PATH", Path.Combine(dir, "remote.json"));
        });
    }

    public static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    public static PopupInit Popup(string name)
    {
        return PopupManager.Instance.UsedFind(name);
    }

    static Dictionary<FieldInfo, Func<object>> pristine;
    static readonly JsonSerializerOptions copy = new JsonSerializerOptions { IncludeFields = true };

    // The game's own static fields start over, as in a new process: the values they first had.
    static void ResetStatics()
    {
        // The snapshot is taken once, by the first play in the process, before any scene has
        // loaded.
        if (pristine == null)
        {
            pristine = new Dictionary<FieldInfo, Func<object>>();
            foreach (Type type in typeof(GameManager).Assembly.GetTypes())
            {
                // Only types without a namespace are reset. Generic definitions, names starting
                // with '<' and ConsolePlayer are skipped.
                if (type.Namespace != null || type.IsGenericTypeDefinition || type.Name.StartsWith("<") || type == typeof(ConsolePlayer))
                    continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Consts and readonly fields are never written back.
                    if (!field.IsLiteral && !field.IsInitOnly)
                        pristine[field] = Copier(field.GetValue(null));
                }
            }
        }
        foreach (var pair in pristine)
            pair.Key.SetValue(null, pair.Value());
    }

    static Func<object> Copier(object value)
    {
        // Nulls, strings, delegates and value types are restored as they are. Any other object is
        // kept as JSON and rebuilt on every reset, so one test's changes to it never reach the
        // next test.
        if (value == null || value is string || value is Delegate || value.GetType().IsValueType)
            return () => value;
        Type type = value.GetType();
        string json = JsonSerializer.Serialize(value, type, copy);
        return () => JsonSerializer.Deserialize(json, type, copy);
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        // A folder that cannot be deleted is left behind rather than failing the test.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
