// The console player: does Unity's part for the game. It loads the scene built in code, runs the player
// loop in frames of game time, passes a person's taps, drags and keys, and prints what is on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads startup options, builds the requested scene, then takes one text command per line from
/// standard input until input ends or PlayerLoop.QuitRequested is set. Each command becomes
/// simulated pointer or key input through Input, or a direct method call, followed by one or more
/// PlayerLoop.Frame calls so the game can react before the next line. CellScreen turns board rows
/// and columns into screen points through the game camera, and both Tap and Swap use it. Look
/// builds a text picture of the scene from active labels, pooled UI objects, popups, world map
/// towers and the board.
/// </summary>
public static class ConsolePlayer
{
    public static int Main(string[] args)
    {
        string scene = "Main";
        int level = 1;
        // Options come as name and value pairs, and a trailing name with no value is ignored
        // because the loop needs i + 1 inside the array. Most options only set environment
        // variables, and all of them are set before the scene is built below.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--scene": scene = args[i + 1]; break;
                case "--level": level = int.Parse(args[i + 1]); break;
                case "--prefs": Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", args[i + 1]); break;
                case "--remote-config": Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_PATH", args[i + 1]); break;
                case "--catalog": Environment.SetEnvironmentVariable("IAP_CATALOG_PATH", args[i + 1]); break;
                case "--language": Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", args[i + 1]); break;
                case "--saved-games": Environment.SetEnvironmentVariable("GPGS_SAVED_GAMES_PATH", args[i + 1]); break;
                // An unknown option ends the program with exit code 2 before any scene is built.
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }

        var player = new LoadedScene(scene, level);
        string line;
        // QuitRequested is checked before each read, so a quit raised by the previous command
        // stops the loop without consuming another line. End of input makes ReadLine return null,
        // which also stops it.
        while (!PlayerLoop.QuitRequested && (line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without being echoed, so a command
            // script can carry its own comments.
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            Console.WriteLine("> " + line);
            if (!player.Run(line))
                break;
        }
        return 0;
    }

    /// <summary>One loaded scene and the commands a person gives it.</summary>
    public class LoadedScene
    {
        public LoadedScene(string scene, int level = 1)
        {
            // Reset runs before Build so the new scene starts from a cleared loop. The one Frame
            // afterwards runs the new scene once before any command is handled.
            PlayerLoop.Reset();
            PlayerLoop.SceneName = scene;
            GameScene.Build(scene, level);
            PlayerLoop.Frame();
        }

        /// <summary>Runs one command; false when the player quits.</summary>
        public bool Run(string line)
        {
            // Empty entries are dropped, so extra spaces between words do no harm. Main never
            // passes an empty line, so words[0] always exists.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words[0])
                {
                    // The number is parsed with invariant culture, so "wait 1.5" uses a dot in any
                    // locale.
                    case "wait": PlayerLoop.Advance(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                    case "look": Console.Write(Look()); break;
                    case "swap": Swap(int.Parse(words[1]), int.Parse(words[2]), words[3]); break;
                    case "tap": Tap(CellScreen(int.Parse(words[1]), int.Parse(words[2]))); break;
                    // Every word after the target is joined back with single spaces into one
                    // argument, so "click A.B two words" passes "two words". With only a target,
                    // the method must take no parameters.
                    case "click": Click(words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : null); break;
                    case "back": Input.PressKey(KeyCode.Escape); PlayerLoop.Frame(); break;
                    case "quit": PlayerLoop.SendToAll("OnApplicationQuit"); return false;
                    default: Console.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is InvalidCastException)
            {
                Console.WriteLine("bad command: " + line + " (" + e.Message + ")");
            }
            // Returning the quit flag also ends the session when the game itself requests a quit
            // during this command.
            return !PlayerLoop.QuitRequested;
        }

        // Screen position of a board cell of the current map (row and column from 1).
        static Vector3 CellScreen(int row, int col)
        {
            // Rows are offset by GetCurrentMapPosX and columns by GetCurrentMapPosY, the same way
            // Board reads tiles. With both offsets at 0, row 1 and column 1 land exactly on the
            // origin. Each further column adds BLOCK_WIDTH to x, and each further row subtracts
            // BLOCK_HEIGHT from y.
            MatchManager match = Singleton<MatchManager>.Instance;
            Vector3 origin = CustomUtils.GetOriginPosition();
            var world = new Vector3(origin.x + Constants.BLOCK_WIDTH * (match.GetCurrentMapPosY() + col - 1),
                                    origin.y - Constants.BLOCK_HEIGHT * (match.GetCurrentMapPosX() + row - 1), 0f);
            return Singleton<GameManager>.Instance.GameCamera.WorldToScreenPoint(world);
        }

        // A finger stays down a few frames.
        static void Tap(Vector3 screen)
        {
            // The pointer stays down for three frames and is then released for one, so a tap takes
            // four frames in all.
            Input.SetPointer(screen, true);
            for (int i = 0; i < 3; i++)
                PlayerLoop.Frame();
            Input.SetPointer(screen, false);
            PlayerLoop.Frame();
        }

        static void Swap(int row, int col, string dir)
        {
            // The target is one cell from the start, so "swap 3 4 R" drags from row 3, column 4 to
            // row 3, column 5. U lowers the row number, and the letters are matched in any case.
            int r = row, c = col;
            switch (dir.ToUpperInvariant())
            {
                case "U": r--; break;
                case "D": r++; break;
                case "L": c--; break;
                case "R": c++; break;
                default: throw new ArgumentException("direction U, D, L or R");
            }
            Vector3 from = CellScreen(row, col), to = CellScreen(r, c);
            // Press, move while still pressed, and release each get their own frame, so the game
            // receives the movement as three separate pointer states.
            Input.SetPointer(from, true);
            PlayerLoop.Frame();
            Input.SetPointer(to, true);
            PlayerLoop.Frame();
            Input.SetPointer(to, false);
            PlayerLoop.Frame();
        }

        // What an NGUI button does: a public method of a component of the active object.
        static void Click(string target, string arg)
        {
            // The last dot splits the target, so object names may themselves contain dots. A
            // target with no dot, or one starting with a dot, is rejected. A target ending in a
            // dot leaves an empty method name that matches nothing.
            int dot = target.LastIndexOf('.');
            if (dot <= 0)
                throw new ArgumentException("Name.Method");
            string name = target.Substring(0, dot), method = target.Substring(dot + 1);
            MonoBehaviour[] components = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(c => c.name == name).ToArray();
            if (components.Length == 0)
            {
                Console.WriteLine("no active object " + name);
                return;
            }
            foreach (MonoBehaviour component in components)
            {
                // The first public instance method with this name and the right parameter count is
                // taken, and other overloads with the same count are never tried. Components are
                // tried in the order found, and only the first one that has a match is called.
                MethodInfo m = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
                if (m == null)
                    continue;
                // The argument is converted to the parameter's type with invariant culture. A type
                // it cannot convert to throws InvalidCastException, which Run reports as a bad
                // command.
                object[] values = arg == null ? null : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
                try
                {
                    m.Invoke(component, values);
                }
                catch (TargetInvocationException e)
                {
                    // An exception inside the called method is logged as a game error instead of
                    // ending the command, and the frame below still runs.
                    Debug.LogException(e.InnerException);
                }
                PlayerLoop.Frame();
                return;
            }
            Console.WriteLine("no method " + method + " on " + name);
        }

        /// <summary>The screen as text.</summary>
        public static string Look()
        {
            // Sections are written in a fixed order: the header, music, ad banners, main screens,
            // world map stages, the board, active pooled UI, then popups.
            var text = new StringBuilder();
            GameManager game = Singleton<GameManager>.Instance;
            text.AppendLine($"== scene {game.CurrentSceneState}, state {game.CurrentGameState}");
            // The music is the first looping AudioSource with a clip on the AudioManager's object.
            // " stopped" is added when it is not playing, and " muted" when its volume is zero or
            // below.
            AudioSource bgm = UnityEngine.Object.FindObjectOfType<AudioManager>()?.gameObject.GetComponents<AudioSource>().FirstOrDefault(s => s.loop && s.clip != null);
            if (bgm != null)
                text.AppendLine($"[music] {bgm.clip.name}{(bgm.isPlaying ? "" : " stopped")}{(bgm.volume <= 0 ? " muted" : "")}");
            if (MoPubAndroid.BannersShown.Count > 0)
                text.AppendLine("[ad banner] " + string.Join(", ", MoPubAndroid.BannersShown));

            foreach (MonoBehaviour screen in new MonoBehaviour[] { UnityEngine.Object.FindObjectOfType<PrologueUI>(), UnityEngine.Object.FindObjectOfType<TitleUI>(),
                UnityEngine.Object.FindObjectOfType<WorldMapUI>(), UnityEngine.Object.FindObjectOfType<ThreeMatchUI>(), UnityEngine.Object.FindObjectOfType<TutorialUI>() })
            {
                if (screen != null)
                    Labels(text, screen.gameObject, screen.name);
            }
            if (UnityEngine.Object.FindObjectOfType<WorldMapUI>() != null)
                Stages(text);
            if (game.CurrentSceneState == SceneState.THREEMATCH && game.LevelInfo.MapTiles != null)
                Board(text, game);

            ObjectPools uiPool = Singleton<ObjectPoolManager>.Instance.UI;
            foreach (GameObject shown in uiPool.ObjectPoolList.Values.SelectMany(p => p.UsedObjectList).Where(o => o.activeInHierarchy))
                Labels(text, shown, "ui " + shown.name);

            GameObject popups = GameObject.Find("Popups");
            if (popups != null)
            {
                // Only active popups are listed, with the highest _depth printed first.
                foreach (PopupInit popup in popups.GetComponentsInChildren<PopupInit>()
                    .Where(p => p.gameObject.activeInHierarchy).OrderByDescending(p => p._depth))
                {
                    Labels(text, popup.gameObject, "popup " + popup.name);
                }
            }
            return text.ToString();
        }

        static void Labels(StringBuilder text, GameObject obj, string title)
        {
            // A UILabel line reads "name: text", with line breaks shown as " / ". A uGUI Text adds
            // only its text. Inactive and empty entries are skipped.
            var shown = obj.GetComponentsInChildren<UILabel>()
                .Where(l => l.gameObject.activeInHierarchy && !string.IsNullOrEmpty(l.text))
                .Select(l => $"{l.name}: {l.text.Replace("\n", " / ")}").ToList();
            shown.AddRange(obj.GetComponentsInChildren<UnityEngine.UI.Text>()
                .Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)).Select(t => t.text));
            // Popups and pooled UI get a line even when they have no text, so their presence still
            // shows. Other titles are dropped when nothing is shown.
            if (shown.Count > 0 || title.StartsWith("popup") || title.StartsWith("ui"))
                text.AppendLine($"[{title}] " + string.Join(" | ", shown));
        }

        static void Stages(StringBuilder text)
        {
            GameObject towers = GameObject.Find("Towers");
            if (towers == null)
                return;
            var list = new List<string>();
            // Each tower child gives its label text, its sprite name without "tower_", and its
            // Star label text joined together. Label "3", sprite "tower_open" and star "2" give
            // "3:open2".
            for (int i = 0; i < towers.transform.childCount; i++)
            {
                Transform tower = towers.transform.GetChild(i);
                string state = tower.GetComponent<UISprite>().spriteName.Replace("tower_", "");
                list.Add($"{tower.GetComponent<UILabel>().text}:{state}{tower.Find("Star").GetComponent<UILabel>().text}");
            }
            text.AppendLine("[stages] " + string.Join(" ", list));
        }

        // The current map: block codes, # before a locked cell, s/i/g after stone, ice and gold floors, * on a hinted gem.
        static void Board(StringBuilder text, GameManager game)
        {
            MatchManager match = Singleton<MatchManager>.Instance;
            int maps = game.LevelInfo.MapIndexList.Count;
            // Math.Min holds the shown number at the last map once CurrentMapOrder has run past
            // it. With 3 maps and an order of 3, the header reads "map 3/3".
            text.AppendLine($"[board] map {Math.Min(game.CurrentMapOrder + 1, maps)}/{maps}");
            text.AppendLine("     " + string.Join("", Enumerable.Range(1, Constants.COL).Select(c => $"{c,-6}")));
            for (int r = 0; r < Constants.ROW; r++)
            {
                var row = new StringBuilder($"{r + 1,3}  ");
                for (int c = 0; c < Constants.COL; c++)
                {
                    MapTile tile = match.GetMapTile(match.GetCurrentMapPosX() + r, match.GetCurrentMapPosY() + c);
                    // Marks stack on the cell code. A locked, hinted block G13 on a floor of any
                    // type other than MULTI or GROWING prints "#G13*g": * is added to the code
                    // first, # is put in front, and the floor letter comes last.
                    string cell = tile == null ? "." : tile.Code.StartsWith("M2") ? "XXX" : tile.Block == null ? "---" : tile.Block.Code;
                    if (tile != null && tile.Block != null && tile.Block.GetComponentInChildren<Effect>() != null)
                        cell += "*";
                    if (tile != null && tile.Lock != null)
                        cell = "#" + cell;
                    if (tile != null && tile.Tile != null)
                        cell += tile.Tile.TileType == TileType.MULTI ? "s" : tile.Tile.TileType == TileType.GROWING ? "i" : "g";
                    // Every cell is padded to six characters, matching the header's column
                    // numbers. The row label's three characters plus two spaces line up with the
                    // header's five-space indent.
                    row.Append($"{cell,-6}");
                }
                text.AppendLine(row.ToString().TrimEnd());
            }
        }
    }
}
