/*
 * Triggers and plays out the special-gem abilities on a board tile, each as a coroutine.
 * UseGemAbility picks a routine from the block's code prefix. Each routine first checks the tiles
 * in its reach with UseGoldTile, then bursts the origin through AbilityBurst or Burst. It then
 * sweeps outward one step at a time with BrustAbility, waiting between steps. Every step that
 * bursts something adds one to the shared combo counter, and blocks gathered in a local
 * destroyList are only Disible'd after the sweep. Reach is measured against the visible window
 * that starts at GetCurrentMapPosX/GetCurrentMapPosY and spans Constants.ROW by Constants.COL
 * tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MatchManager : Singleton<MatchManager>
{
    [SerializeField] List<CameraShaker> cameraShakeList;

    private Coroutine _Auto_Coroutine;
    private List<AutoMatch> _Auto_MatchTileList = new List<AutoMatch>();

    [SerializeField] GameManager m_GameManager;

    /// <summary>
    /// Level data for the current map; UseGemAbility reads GemColorInUse from it to pick a rainbow
    /// color, so it must be set before a G5 ability can fire.
    /// </summary>
    private LevelInfo mapInfo;

    private List<MapTile> activeMapTileList = new List<MapTile>();
    private List<List<MapTile>> gravityTileList = new List<List<MapTile>>();
    private List<MapTile> spawnTileList = new List<MapTile>();
    private List<MapTile> teleportTileList = new List<MapTile>();

    private List<Block> waitingBlockList = new List<Block>();

    private Block MainBlock;
    private Block TargetBlock;

    private List<Block> hintBlockList = new List<Block>();

    [HideInInspector]
    public string selectItem;
    [HideInInspector]
    public bool increaseCheck;

    [SerializeField] UILabel m_ScoreLabel;

    #region Gem Logic
    /// <summary>
    /// Starts the ability coroutine for the block on tile and returns at once, so the ability plays
    /// out over later frames. A tile with no block is ignored, and a code prefix other than the
    /// four handled ones does nothing.
    /// </summary>
    void UseGemAbility(MapTile tile, bool isGoldTile = false)
    {
        if (tile.Block == null)
            return;

        // Only the first two characters of Block.Code choose the ability, so any code starting
        // with G4 runs the bomb routine. A code shorter than two characters makes Substring throw.
        switch (tile.Block.Code.Substring(0, 2))
        {
            case "G2":
                StartCoroutine(CoAbilityRowGem(tile, isGoldTile));
                break;
            case "G3":
                StartCoroutine(CoAbilityColGem(tile, isGoldTile));
                break;
            case "G4":
                StartCoroutine(CoAbilityBombGem(tile, isGoldTile));
                break;
            case "G5":
                // Random.Range with int arguments excludes its upper bound, so the index falls in
                // 0..Count-1; GemColorInUse must not be empty for this lookup to succeed.
                StartCoroutine(CoAbilityRainbowGem(tile, mapInfo.GemColorInUse[UnityEngine.Random.Range(0, mapInfo.GemColorInUse.Count)], null, isGoldTile));
                break;
        }
    }

    #region Line Burst
    /// <summary>
    /// Bursts the origin, then spreads left and right along the tile's row in lockstep, one column
    /// per LINE_SPECIAL_SPEED step.
    /// </summary>
    IEnumerator CoAbilityRowGem(MapTile tile, bool isGoldTile = false)
    {
        // EffectCount is the larger of the distances from tile.X to the window's left edge and to
        // its right edge, so the sweep reaches the far side. With the window starting at 0 and ROW
        // of 9, the edges are 0 and 8, and tile.X of 2 gives max(2, 6) = 6 steps.
        var EffectCount = Mathf.Abs(tile.X - GetCurrentMapPosX()) >= Mathf.Abs(tile.X - (GetCurrentMapPosX() + (Constants.ROW - 1)))
            ? Mathf.Abs(tile.X - GetCurrentMapPosX()) : Mathf.Abs(tile.X - (GetCurrentMapPosX() + (Constants.ROW - 1)));

        var destroyList = new List<Block>();

        // isGoldTile is OR-accumulated, so a single true from UseGoldTile anywhere in the row
        // keeps it true. That value is then passed to AbilityBurst and to every BrustAbility call.
        // The checks run over positions on both sides for all EffectCount steps, even past the
        // nearer edge.
        isGoldTile |= UseGoldTile(tile);

        for (int i = 1; i <= EffectCount; i++)
        {
            isGoldTile |= UseGoldTile(GetMapTile(tile.X - i, tile.Y));
            isGoldTile |= UseGoldTile(GetMapTile(tile.X + i, tile.Y));
        }

        // destroyList is passed by reference and shared with every BrustAbility call below;
        // whatever ends up in it is Disible'd only after the whole sweep.
        tile.Block.Burst(ref destroyList);
        AbilityBurst(tile, isGoldTile, Constants.LINE_WAIT_TIME, true, ScoreType.NORMAL, true);

        MatchAnimation(tile, null);

        // Holds the sweep for the same LINE_WAIT_TIME that was handed to AbilityBurst.
        yield return new WaitForSeconds(Constants.LINE_WAIT_TIME);

        for (int i = 1; i <= EffectCount; i++)
        {
            var isBrust = false;

            // The first argument is the in-window test for that position, while GetMapTile is
            // called regardless. Once the nearer side passes its edge, its test is false and only
            // the far side keeps going. combo rises by one per step in which either side bursts,
            // not once per block.
            isBrust |= BrustAbility(tile.X - i >= GetCurrentMapPosX(), GetMapTile(tile.X - i, tile.Y), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
            isBrust |= BrustAbility(tile.X + i <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + i, tile.Y), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
            if (isBrust)
            {
                combo++;
            }
            yield return new WaitForSeconds(Constants.LINE_SPECIAL_SPEED);
        }

        // All collected blocks are disabled in the same frame, with no stagger, unlike the column
        // and cross routines.
        for (int i = 0; i < destroyList.Count; i++)
            destroyList[i].Disible();
    }

    /// <summary>
    /// Same scheme as the row routine, but along the tile's column, using Y, GetCurrentMapPosY and
    /// Constants.COL.
    /// </summary>
    IEnumerator CoAbilityColGem(MapTile tile, bool isGoldTile = false)
    {
        var destroyList = new List<Block>();

        isGoldTile |= UseGoldTile(tile);

        // Larger distance from tile.Y to the top or bottom window edge. If the window starts at 0
        // and COL is 9, tile.Y of 7 gives max(7, 1) = 7 steps.
        var EffectCount = Mathf.Abs(tile.Y - GetCurrentMapPosY()) >= Mathf.Abs(tile.Y - (GetCurrentMapPosY() + (Constants.COL - 1)))
            ? Mathf.Abs(tile.Y - GetCurrentMapPosY()) : Mathf.Abs(tile.Y - (GetCurrentMapPosY() + (Constants.COL - 1)));

        for (int i = 1; i <= EffectCount; i++)
        {
            isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y - i));
            isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y + i));
        }

        tile.Block.Burst(ref destroyList);
        AbilityBurst(tile, isGoldTile, Constants.LINE_WAIT_TIME, true, ScoreType.NORMAL, true);

        MatchAnimation(tile, null);

        yield return new WaitForSeconds(Constants.LINE_WAIT_TIME);

        for (int i = 1; i <= EffectCount; i++)
        {
            var isBrust = false;

            isBrust |= BrustAbility(tile.Y - i >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - i), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
            isBrust |= BrustAbility(tile.Y + i <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + i), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
            if (isBrust)
            {
                combo++;
            }
            yield return new WaitForSeconds(Constants.LINE_SPECIAL_SPEED);
        }

        for (int i = 0; i < destroyList.Count; i++)
        {
            destroyList[i].Disible();
            // Unlike the row routine, collected blocks disappear one at a time, LINE_DESTROY_SPEED
            // apart.
            yield return new WaitForSeconds(Constants.LINE_DESTROY_SPEED);
        }
    }

    /// <summary>
    /// Row and column sweep together from one origin. isItem switches between the gem version and
    /// the item version, which differ only in how the origin is burst and animated.
    /// </summary>
    IEnumerator CoAbilityCrossGem(MapTile tile, bool isGoldTile = false, bool isItem = false)
    {
        var destroyList = new List<Block>();

        isGoldTile |= UseGoldTile(tile);

        var EffectCountX = Mathf.Abs(tile.X - GetCurrentMapPosX()) >= Mathf.Abs(tile.X - (GetCurrentMapPosX() + (Constants.ROW - 1)))
            ? Mathf.Abs(tile.X - GetCurrentMapPosX()) : Mathf.Abs(tile.X - (GetCurrentMapPosX() + (Constants.ROW - 1)));

        var EffectCountY = Mathf.Abs(tile.Y - GetCurrentMapPosY()) >= Mathf.Abs(tile.Y - (GetCurrentMapPosY() + (Constants.COL - 1)))
            ? Mathf.Abs(tile.Y - GetCurrentMapPosY()) : Mathf.Abs(tile.Y - (GetCurrentMapPosY() + (Constants.COL - 1)));

        // Both loops run EffectCountX + EffectCountY steps in all four directions. With counts of
        // 6 and 5, each direction is stepped 11 times, and steps past an edge still cost a
        // LINE_SPECIAL_SPEED wait.
        for (int i = 1; i <= EffectCountX + EffectCountY; i++)
        {
            isGoldTile |= UseGoldTile(GetMapTile(tile.X - i, tile.Y));
            isGoldTile |= UseGoldTile(GetMapTile(tile.X + i, tile.Y));
            isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y - i));
            isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y + i));
        }

        // The gem path bursts the origin block into destroyList, plays both line animations and
        // waits LINE_WAIT_TIME. The item path calls Burst with a fixed 0.4 s instead, does not
        // pass destroyList to the origin, and starts sweeping without waiting.
        if (isItem == false)
        {
            tile.Block.Burst(ref destroyList);
            AbilityBurst(tile, isGoldTile, Constants.LINE_WAIT_TIME, true, ScoreType.NORMAL, true);
            MatchAnimation(tile, "G2");
            MatchAnimation(tile, "G3");
            yield return new WaitForSeconds(Constants.LINE_WAIT_TIME);
        }
        else
        {
            MatchAnimation(tile, "G2_ITEM");
            MatchAnimation(tile, "G3_ITEM");
            Burst(tile, isGoldTile, 0.4f, true, ScoreType.NORMAL, true);
        }

        for (int i = 1; i <= EffectCountX + EffectCountY; i++)
        {
            var isBrust = false;

            isBrust |= BrustAbility(tile.X - i >= GetCurrentMapPosX(), GetMapTile(tile.X - i, tile.Y), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
            isBrust |= BrustAbility(tile.X + i <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + i, tile.Y), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
            isBrust |= BrustAbility(tile.Y - i >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - i), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
            isBrust |= BrustAbility(tile.Y + i <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + i), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
            if (isBrust)
            {
                combo++;
            }
            yield return new WaitForSeconds(Constants.LINE_SPECIAL_SPEED);
        }

        // Blocks are disabled one by one with a LINE_DESTROY_SPEED gap, as in the column routine.
        for (int i = 0; i < destroyList.Count; i++)
        {
            destroyList[i].Disible();
            yield return new WaitForSeconds(Constants.LINE_DESTROY_SPEED);
        }

        yield return null;
    }
    #endregion

    #region Bomb Burst
    /// <summary>
    /// Two-stage bomb. The first blast hits the 8 neighbours but leaves the bomb block in place.
    /// The routine then waits until PossibleDropGemCount for the bomb's tile reports zero or less.
    /// A second blast follows at wherever the bomb block has ended up, with camera shake.
    /// </summary>
    IEnumerator CoAbilityBombGem(MapTile tile, bool isGoldTile = false)
    {
        var destroyList = new List<Block>();
        isGoldTile |= UseGoldTile(tile);
        // GemState moves PROTECTED → PROTECTENORMAL during the wait → PROTECTED again before the
        // second blast; the origin block is only passed to Burst at the second blast.
        tile.Block.GemState = GemState.PROTECTED;

        MatchAnimation(tile, null);

        AudioManager.Instance.PlaySound("bomb_first", false, 1f);

        // Orthogonal neighbours first, then the four diagonals; all eight feed isGoldTile.
        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y + 1));

        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y + 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y + 1));

        // The fourth argument is false here but true for the second blast.
        AbilityBurst(tile, isGoldTile, 0.4f, false, ScoreType.NORMAL, true);

        yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);

        var isBrust = false;

        // Orthogonal ring first. Each ring adds at most one to combo however many of its tiles
        // burst.
        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX(), GetMapTile(tile.X - 1, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + 1, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y - 1 >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y + 1 <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        if (isBrust)
            combo += 1;

        yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);

        isBrust = false;

        // A diagonal neighbour counts as in the window only when both its X and Y are inside; for
        // a bomb on the window's top-left corner, three of these four tests are false.
        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X - 1, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 1, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X + 1, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 1, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        if (isBrust)
            combo += 1;

        yield return new WaitForSeconds(Constants.BOMB_LAST_SPEED);

        for (int i = 0; i < destroyList.Count; i++)
            destroyList[i].Disible();

        // Cleared so the second blast starts collecting into an empty list.
        destroyList.Clear();

        yield return new WaitForSeconds(Constants.BLOCK_DESTROY_TIME);

        // Pooled effect whose key is built from "G4", the integer value of the gem color and
        // "_brok". It is parented to the bomb block so it follows the block while it moves; the
        // -0.1 local z places it just in front.
        Effect waitBomb = CreateObject<Effect>(ObjectPoolType.SPINES, "G4" + (int)tile.Block.GemColor + "_brok");
        waitBomb.transform.parent = tile.Block.transform;
        waitBomb.transform.localPosition = new Vector3(0, 0, -0.1f);
        waitBomb.Initialize(30, true, null, null);

        // Keeps the bomb block itself, because after blocks drop, the original tile may hold a
        // different block.
        var tempBlock = tile.Block;
        tempBlock.GemState = GemState.PROTECTENORMAL;
        tempBlock.GemBurst = GemBurst.BOMB;

        // Polls every frame until PossibleDropGemCount for the bomb's current parent tile reports
        // zero or less.
        yield return new WaitUntil(() => PossibleDropGemCount(tempBlock.Parent, 0, true) <= 0);

        tempBlock.GemState = GemState.PROTECTED;

        yield return new WaitForSeconds(Constants.BOMB_WAIT_TIME);

        // Before returning to the pool, the effect is reparented under the Spines child that has
        // the same key name.
        waitBomb.transform.parent = Singleton<ObjectPoolManager>.Instance.Spines.transform.Find("G4" + (int)tempBlock.GemColor + "_brok");
        ReturnObject(ObjectPoolType.SPINES, waitBomb.gameObject);

        // The second blast is centred on the tile that holds the bomb now, not on where it
        // started.
        tile = tempBlock.Parent;

        tile.Block.Burst(ref destroyList);

        isGoldTile |= UseGoldTile(tile);
        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y + 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y + 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y + 1));

        AbilityBurst(tile, isGoldTile, Constants.BOMB_WAIT_TIME, true, ScoreType.NORMAL, false);

        MatchAnimation(tile, null);

        CameraShake(Constants.BOMB_SHAKE_TIME);

        AudioManager.Instance.PlaySound("bomb_first", false, 1f);

        // The second blast repeats the first blast's ring timing: orthogonal ring, BOMB_LAST_TIME
        // pause, diagonal ring, BOMB_LAST_SPEED pause.
        yield return new WaitForSeconds(Constants.BOMB_WAIT_TIME);

        isBrust = false;

        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX(), GetMapTile(tile.X - 1, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + 1, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y - 1 >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y + 1 <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        if (isBrust)
            combo += 1;

        yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);

        isBrust = false;

        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X - 1, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 1, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X + 1, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 1, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        if (isBrust)
            combo += 1;

        yield return new WaitForSeconds(Constants.BOMB_LAST_SPEED);

        for (int i = 0; i < destroyList.Count; i++)
            destroyList[i].Disible();
    }
    #endregion

    #region Special Burst
    /// <summary>
    /// Three-wide line blast. With enableX it sweeps the rows Y-1, Y and Y+1 sideways, then with
    /// enableY it sweeps the columns X-1, X and X+1 up and down. With both false, only the origin
    /// bursts.
    /// </summary>
    IEnumerator CoAbilityCrossBombGem(MapTile tile, bool isGoldTile = false, bool enableX = false, bool enableY = false)
    {
        var destroyList = new List<Block>();

        isGoldTile |= UseGoldTile(tile);

        var EffectCountX = Mathf.Abs(tile.X - GetCurrentMapPosX()) >= Mathf.Abs(tile.X - (GetCurrentMapPosX() + (Constants.ROW - 1)))
            ? Mathf.Abs(tile.X - GetCurrentMapPosX()) : Mathf.Abs(tile.X - (GetCurrentMapPosX() + (Constants.ROW - 1)));

        var EffectCountY = Mathf.Abs(tile.Y - GetCurrentMapPosY()) >= Mathf.Abs(tile.Y - (GetCurrentMapPosY() + (Constants.COL - 1)))
            ? Mathf.Abs(tile.Y - GetCurrentMapPosY()) : Mathf.Abs(tile.Y - (GetCurrentMapPosY() + (Constants.COL - 1)));

        tile.Block.Burst(ref destroyList);

        // The loop starts at i = 0, so the origin's column inside the band is included; at that
        // step X-i and X+i name the same tile. Only the horizontal band is checked for gold before
        // AbilityBurst.
        for (int i = 0; i <= EffectCountX; i++)
        {
            isGoldTile |= UseGoldTile(GetMapTile(tile.X - i, tile.Y));
            isGoldTile |= UseGoldTile(GetMapTile(tile.X + i, tile.Y));
            isGoldTile |= UseGoldTile(GetMapTile(tile.X - i, tile.Y - 1));
            isGoldTile |= UseGoldTile(GetMapTile(tile.X + i, tile.Y - 1));
            isGoldTile |= UseGoldTile(GetMapTile(tile.X - i, tile.Y + 1));
            isGoldTile |= UseGoldTile(GetMapTile(tile.X + i, tile.Y + 1));
        }

        AbilityBurst(tile, isGoldTile, Constants.LINE_WAIT_TIME, true, ScoreType.NORMAL, true);

        if (enableX)
        {
            AudioManager.Instance.PlaySound("big_line", false, 1f);

            MatchAnimation(tile, "G2X2");

            yield return new WaitForSeconds(Constants.DOUBLELINE_WAIT_TIME);

            // At each step i, three rows move left and three move right, and each side tests its X
            // against the window and, for the outer rows, Y±1 as well.
            for (int i = 0; i <= EffectCountX; i++)
            {
                var isBrust = false;

                isBrust |= BrustAbility(tile.X - i >= GetCurrentMapPosX(), GetMapTile(tile.X - i, tile.Y), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                isBrust |= BrustAbility(tile.X - i >= GetCurrentMapPosX() && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X - i, tile.Y - 1), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                isBrust |= BrustAbility(tile.X - i >= GetCurrentMapPosX() && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - i, tile.Y + 1), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                isBrust |= BrustAbility(tile.X + i <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + i, tile.Y), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                isBrust |= BrustAbility(tile.X + i <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X + i, tile.Y - 1), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                isBrust |= BrustAbility(tile.X + i <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + i, tile.Y + 1), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                if (isBrust)
                {
                    combo += 1;
                }
                yield return new WaitForSeconds(Constants.LINE_SPECIAL_SPEED);
            }
        }

        // Reset so the vertical band's gold state comes only from its own tiles, checked just
        // below. Gold found in the horizontal band or at the origin does not carry over.
        isGoldTile = false;

        if (enableY)
        {
            AudioManager.Instance.PlaySound("big_line", false, 1f);

            MatchAnimation(tile, "G3X2");

            yield return new WaitForSeconds(Constants.DOUBLELINE_WAIT_TIME);

            for (int i = 0; i <= EffectCountY; i++)
            {
                isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y - i));
                isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y + i));
                isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y - i));
                isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y + i));
                isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y - i));
                isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y + i));
            }

            // Same layout turned ninety degrees: the centre column plus X-1 and X+1, stepping
            // outward in Y from i = 0.
            for (int i = 0; i <= EffectCountY; i++)
            {
                var isBrust = false;

                isBrust |= BrustAbility(tile.Y - i >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - i), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y - i < GetCurrentMapPosY()), GetMapTile(tile.X - 1, tile.Y - i), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - i < GetCurrentMapPosY()), GetMapTile(tile.X + 1, tile.Y - i), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                isBrust |= BrustAbility(tile.Y + i <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + i), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y + i > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 1, tile.Y + i), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + i > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 1, tile.Y + i), ref destroyList, isGoldTile, Constants.LINE_SPECIAL_SPEED);
                if (isBrust)
                    combo += 1;

                yield return new WaitForSeconds(Constants.LINE_SPECIAL_SPEED);
            }
        }

        // After the enabled sweeps, a final LINE_WAIT_TIME passes before every collected block is
        // disabled in a single frame.
        yield return new WaitForSeconds(Constants.LINE_WAIT_TIME);

        for (int i = 0; i < destroyList.Count; i++)
            destroyList[i].Disible();

        yield return null;
    }
    #endregion
    #endregion
}
