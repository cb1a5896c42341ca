/*
 * Board checks and staged effects for MatchManager. CheckingMapTileMatchingAll and
 * CheckingMapTileMatchingReturn scan every cell of the current map area with sixteen fixed
 * patterns passed to FindMatchingGemEx, and CheckingMapTileMatching tests a single tile. Besides
 * pattern hits, a tile counts when it sits next to an unlocked "G50" block or when two unlocked
 * ability gems touch. BurstAbility is a coroutine that protects its centre block, bursts it, and
 * then spreads outward ring by ring, collecting blocks in a shared list and disabling them only at
 * the end. MapTileMatchingAll, DropEvent and IsPossibleDrop tie matching to the drop cycle, and
 * the camera helpers act on every entry of cameraShakeList.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public partial class MatchManager : Singleton<MatchManager>
{
    /// <summary>
    /// Returns true as soon as any cell yields a pattern result of three or more tiles, or, when
    /// abilityCheck is set, as soon as a "G50" or ability-gem pairing is found. It returns false
    /// only after every cell in the range has been visited. Both loop bounds are inclusive, so the
    /// Max getters name the last cell, not one past it.
    /// </summary>
    bool CheckingMapTileMatchingAll(bool abilityCheck = true)
    {
        // This list is created once, outside both loops, so it grows by sixteen entries per
        // non-empty cell. Each foreach below re-checks every list gathered so far, not just the
        // current cell's.
        var tileMatrix = new List<List<MapTile>>();
        for (int x = GetCurrentMapPosX(); x <= GetCurrentMapMaxX(); x++)
        {
            for (int y = GetCurrentMapPosY(); y <= GetCurrentMapMaxY(); y++)
            {
                // Empty cells are skipped before any pattern work, so FindMatchingGemEx always
                // receives a non-null block.
                if (GetBlock(x, y) == null)
                {
                    continue;
                }
                // The sixteen arrays each hold three Vector3Int values. They differ only in the
                // signs and sizes of their x and y parts, covering all four directions, with
                // shapes one, two and three cells away along each axis.
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, 1, 0), new Vector3Int(1, 1, 0), new Vector3Int(0, 1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, -1, 0), new Vector3Int(1, -1, 0), new Vector3Int(0, -1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, -1, 0), new Vector3Int(-1, 1, 0), new Vector3Int(-1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(1, -1, 0), new Vector3Int(1, 1, 0), new Vector3Int(1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(1, 1, 0), new Vector3Int(2, 1, 0), new Vector3Int(0, 1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, 1, 0), new Vector3Int(-2, 1, 0), new Vector3Int(0, 1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, -1, 0), new Vector3Int(-2, -1, 0), new Vector3Int(0, -1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(1, -1, 0), new Vector3Int(2, -1, 0), new Vector3Int(0, -1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, -1, 0), new Vector3Int(-1, -2, 0), new Vector3Int(-1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, 1, 0), new Vector3Int(-1, 2, 0), new Vector3Int(-1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(1, 1, 0), new Vector3Int(1, 2, 0), new Vector3Int(1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(1, -1, 0), new Vector3Int(1, -2, 0), new Vector3Int(1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(0, 2, 0), new Vector3Int(0, 3, 0), new Vector3Int(0, 1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(0, -2, 0), new Vector3Int(0, -3, 0), new Vector3Int(0, -1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(2, 0, 0), new Vector3Int(3, 0, 0), new Vector3Int(1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-2, 0, 0), new Vector3Int(-3, 0, 0), new Vector3Int(-1, 0, 1) }));

                foreach (var tiles in tileMatrix)
                {
                    // Three tiles is the threshold for a hit, and the first qualifying list ends
                    // the whole scan.
                    if (tiles.Count >= 3)
                    {
                        return true;
                    }
                }

                if (abilityCheck)
                {
                    // The loop runs over the direction values 0 to 3 cast to MapTileDirection.
                    // Either test returns true for the first direction that passes.
                    for (int i = 0; i <= 3; i++)
                    {
                        // A neighbour holding code "G50" counts only if its tile has no lock and
                        // IsCurrentMapGem accepts it.
                        if (GetNeighborBlockCode(GetMapTile(x, y), (MapTileDirection)i) == "G50" && GetNeighborMapTile(GetMapTile(x, y), (MapTileDirection)i).Lock == null && IsCurrentMapGem(GetNeighborMapTile(GetMapTile(x, y), (MapTileDirection)i)))
                        {
                            return true;
                        }

                        // Both the cell and the neighbour must be ability gems, the neighbour must
                        // pass IsCurrentMapGem, and neither tile may be locked.
                        if (IsAbilityGem(GetMapTile(x, y).Block) && IsAbilityGem(GetNeighborBlock(GetMapTile(x, y), (MapTileDirection)i))
                        && IsCurrentMapGem(GetNeighborMapTile(GetMapTile(x, y), (MapTileDirection)i))
                        && GetMapTile(x, y).Lock == null && GetNeighborMapTile(GetMapTile(x, y), (MapTileDirection)i).Lock == null)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the same scan and the same sixteen patterns as CheckingMapTileMatchingAll, without the
    /// ability checks. It returns the first list holding three or more tiles, or null when the
    /// whole range has none. Callers must handle the null result.
    /// </summary>
    List<MapTile> CheckingMapTileMatchingReturn()
    {
        var tileMatrix = new List<List<MapTile>>();
        for (int x = GetCurrentMapPosX(); x <= GetCurrentMapMaxX(); x++)
        {
            for (int y = GetCurrentMapPosY(); y <= GetCurrentMapMaxY(); y++)
            {
                if (GetBlock(x, y) == null)
                {
                    continue;
                }
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, 1, 0), new Vector3Int(1, 1, 0), new Vector3Int(0, 1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, -1, 0), new Vector3Int(1, -1, 0), new Vector3Int(0, -1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, -1, 0), new Vector3Int(-1, 1, 0), new Vector3Int(-1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(1, -1, 0), new Vector3Int(1, 1, 0), new Vector3Int(1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(1, 1, 0), new Vector3Int(2, 1, 0), new Vector3Int(0, 1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, 1, 0), new Vector3Int(-2, 1, 0), new Vector3Int(0, 1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, -1, 0), new Vector3Int(-2, -1, 0), new Vector3Int(0, -1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(1, -1, 0), new Vector3Int(2, -1, 0), new Vector3Int(0, -1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, -1, 0), new Vector3Int(-1, -2, 0), new Vector3Int(-1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-1, 1, 0), new Vector3Int(-1, 2, 0), new Vector3Int(-1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(1, 1, 0), new Vector3Int(1, 2, 0), new Vector3Int(1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(1, -1, 0), new Vector3Int(1, -2, 0), new Vector3Int(1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(0, 2, 0), new Vector3Int(0, 3, 0), new Vector3Int(0, 1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(0, -2, 0), new Vector3Int(0, -3, 0), new Vector3Int(0, -1, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(2, 0, 0), new Vector3Int(3, 0, 0), new Vector3Int(1, 0, 1) }));
                tileMatrix.Add(FindMatchingGemEx(GetBlock(x, y), new[] { new Vector3Int(-2, 0, 0), new Vector3Int(-3, 0, 0), new Vector3Int(-1, 0, 1) }));

                foreach (var tiles in tileMatrix)
                {
                    if (tiles.Count >= 3)
                    {
                        // Lists from earlier cells were already checked and found short, so the
                        // list returned here always comes from the cell being scanned now.
                        return tiles;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Checks a single tile. It returns false for a null tile or an empty tile. Otherwise it defers
    /// first to UpdateMatching with true as the second argument, and only then tries the ability
    /// rules.
    /// </summary>
    bool CheckingMapTileMatching(MapTile tile, bool abilityCheck = true)
    {
        if (tile == null)
        {
            return false;
        }
        if (tile.Block == null)
        {
            return false;
        }

        // MapTileMatchingAll calls UpdateMatching with false instead. This call is the only place
        // in this file that passes true.
        if (UpdateMatching(tile.Block, true))
        {
            return true;
        }

        if (abilityCheck)
        {
            // Directions are tried in the order U, D, L, R. Unlike the scan in
            // CheckingMapTileMatchingAll, the neighbour only needs code "G50" and no lock here;
            // IsCurrentMapGem is not consulted.
            if (GetNeighborBlockCode(tile, MapTileDirection.U) == "G50"
                && GetLock(GetNeighborMapTile(tile, MapTileDirection.U)) == null)
            {
                return true;
            }
            else if (GetNeighborBlockCode(tile, MapTileDirection.D) == "G50"
            && GetLock(GetNeighborMapTile(tile, MapTileDirection.D)) == null)
            {
                return true;
            }
            else if (GetNeighborBlockCode(tile, MapTileDirection.L) == "G50"
            && GetLock(GetNeighborMapTile(tile, MapTileDirection.L)) == null)
            {
                return true;
            }
            else if (GetNeighborBlockCode(tile, MapTileDirection.R) == "G50"
            && GetLock(GetNeighborMapTile(tile, MapTileDirection.R)) == null)
            {
                return true;
            }

            // The ability-pair rule applies only when the tile's own block is an ability gem and
            // the tile itself is unlocked. Any one unlocked ability-gem neighbour then makes the
            // result true.
            if (IsAbilityGem(tile.Block) && tile.Lock == null)
            {
                if (IsAbilityGem(GetNeighborBlock(tile, MapTileDirection.U)) && GetLock(GetNeighborMapTile(tile, MapTileDirection.U)) == null)
                {
                    return true;
                }
                else if (IsAbilityGem(GetNeighborBlock(tile, MapTileDirection.D)) && GetLock(GetNeighborMapTile(tile, MapTileDirection.D)) == null)
                {
                    return true;
                }
                else if (IsAbilityGem(GetNeighborBlock(tile, MapTileDirection.L)) && GetLock(GetNeighborMapTile(tile, MapTileDirection.L)) == null)
                {
                    return true;
                }
                else if (IsAbilityGem(GetNeighborBlock(tile, MapTileDirection.R)) && GetLock(GetNeighborMapTile(tile, MapTileDirection.R)) == null)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Coroutine that plays a rising cloud sprite over each tile, one row at a time, for RelativeY
    /// values 1 through 5. Rows with no tiles are skipped without waiting, and each shown row is
    /// followed by a 0.06 second pause.
    /// </summary>
    IEnumerator ShowGravity(List<MapTile> tileList)
    {
        var index = 0;
        for (int i = 1; i <= 5; i++)
        {
            if (tileList.Exists(x => x.RelativeY == i))
            {
                int tmp = index;
                tileList.FindAll(x => x.RelativeY == i).ForEach(tile =>
                {
                    // Sprites come from the GRAVITYS pool at the tile position moved by
                    // Vector3.back * 3. They are handed back to the same pool in the final
                    // callback.
                    var spr = CreateObject<SpriteRenderer>(ObjectPoolType.GRAVITYS, "Cloud_Tornado_Uprising", true, GetTilePos(tile) + Vector3.back * 3f);
                    // The scale grows with tmp. Worked example: tmp 0 gives 0.5, and tmp 2 gives
                    // 0.5 + 0.25 = 0.75.
                    spr.transform.localScale = Vector3.one * (0.5f + (0.125f * tmp));
                    spr.color = Helper.SetA(spr.color, 0f);
                                     
                    // The rise distance is (64 + 16 * tmp) / 2. For example, tmp 0 gives 32 and
                    // tmp 1 gives 40, over 0.3 seconds.
                    var seq = spr.MakeMotionVectorSequence(Vector3.up * ((64f + (64f * 0.25f * tmp)) / 2), 0.3f);
                    seq.Join(DOTween.To(() => spr.color, color => spr.color = color, Helper.SetA(spr.color, 255f), 0.3f));
                    // index is captured as a variable, not a value. The callback passes whatever
                    // index holds when the callback fires, then decrements it.
                    seq.AppendCallback(() => _ShowGravity(tileList, index--));
                    seq.AppendInterval(0.5f);
                    seq.Append(DOTween.To(() => spr.color, color => spr.color = color, Helper.SetA(spr.color, 0f), 0.6f));
                    // After the 0.5 second hold and the 0.6 second fade-out, the sequence is
                    // killed and the sprite goes back to its pool.
                    seq.AppendCallback(() =>
                    {
                        DOTween.Kill(seq);
                        ReturnObject(ObjectPoolType.GRAVITYS, spr.gameObject);
                    });
                });
                // index is set back to tmp after each row is scheduled.
                index = tmp;
                yield return new WaitForSeconds(0.06f);
            }
        }
    }

    /// <summary>
    /// Coroutine for the spreading burst. It protects and bursts the centre block, then runs an
    /// expanding wave over the current map area. Every block hit is gathered in destroyList and
    /// disabled only after the wave ends.
    /// </summary>
    IEnumerator BurstAbility(MapTile tile, bool isItem = false, bool isGoldTile = false)
    {
        var destroyList = new List<Block>();
        isGoldTile |= UseGoldTile(tile);
        // max is the larger distance from the tile to the left or right edge of the ROW-wide area.
        // Example: PosX 0, ROW 9, tile.X 2 gives |2-0| = 2 and |2-8| = 6, so max = 6. maxY does
        // the same across the COL-wide area.
        var max = Mathf.Abs(tile.X - GetCurrentMapPosX()) >= Mathf.Abs(tile.X - (GetCurrentMapPosX() + Constants.ROW - 1)) ? Mathf.Abs(tile.X - GetCurrentMapPosX()) : Mathf.Abs(tile.X - (GetCurrentMapPosX() + Constants.ROW - 1));
        var maxY = Mathf.Abs(tile.Y - GetCurrentMapPosY()) >= Mathf.Abs(tile.Y - (GetCurrentMapPosY() + Constants.COL - 1)) ? Mathf.Abs(tile.Y - GetCurrentMapPosY()) : Mathf.Abs(tile.Y - (GetCurrentMapPosY() + Constants.COL - 1));

        // The conditional operator binds loosest here. The expression reads as (isGoldTile |
        // GetGoldTile(...) > 0) ? true : false.
        isGoldTile = isGoldTile | GetGoldTile(isCurrentMap: true) > 0 ? true : false;
        // The centre block is marked PROTECTED before any wait.
        tile.Block.GemState = GemState.PROTECTED;
        // Only the non-item path waits RAINBOW_START_WAITTIME before the effect appears.
        if (!isItem)
        {
            yield return new WaitForSeconds(Constants.RAINBOW_START_WAITTIME);
        }

        var eff = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G50_effecx3", true, tile.Block.transform.localPosition - Vector3.forward * 14f);
        eff.Initialize(0f, false);
        yield return new WaitForSeconds(Constants.RAINBOW_FIRSTBLOCK_DESTROY_TIME);

        // The centre block is burst into destroyList, so it is disabled with the others at the
        // end.
        tile.Block.Burst(ref destroyList);
        AbilityBurst(tile, isGoldTile, Constants.RAINBOW_START_WAITTIME, true, ScoreType.NORMAL, true);
        Singleton<AudioManager>.Instance.PlaySound("doublerainbow");
        yield return new WaitForSeconds(1.25f);
        CameraShake(Constants.DOUBLERAINBOW_SHAKE_TIME);
        // Each pass i is one wave step. Example: with max 6 and maxY 4 the loop runs i = 1 to 9,
        // 0.1 seconds apart.
        for (int i = 1; i < max + maxY; i++)
        {
            // flag collects every BrustAbility result for this step, and combo rises by one per
            // step where any call returned true. The first argument of each call is the in-bounds
            // test for that cell.
            bool flag = false;
            // These four calls hit the cells exactly i away along each axis.
            flag |= BrustAbility(tile.X - i >= GetCurrentMapPosX(), GetMapTile(tile.X - i, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            flag |= BrustAbility(tile.X + i <= (GetCurrentMapPosX() + Constants.ROW - 1), GetMapTile(tile.X + i, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            flag |= BrustAbility(tile.Y - i >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - i), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            flag |= BrustAbility(tile.Y + i <= (GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X, tile.Y + i), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);

            if (i >= 1)
            {
                // The diagonal calls use i - 1. Because the loop starts at i = 1, the first step
                // passes offset 0, which is the centre tile itself, four times.
                flag |= BrustAbility(tile.X - (i - 1) >= GetCurrentMapPosX() && !(tile.Y - (i - 1) < GetCurrentMapPosY()), GetMapTile(tile.X - (i - 1), tile.Y - (i - 1)), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
                flag |= BrustAbility(tile.X - (i - 1) >= GetCurrentMapPosX() && !(tile.Y + (i - 1) > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - (i - 1), tile.Y + (i - 1)), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
                flag |= BrustAbility(tile.X + (i - 1) <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - (i - 1) < GetCurrentMapPosY()), GetMapTile(tile.X + (i - 1), tile.Y - (i - 1)), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
                flag |= BrustAbility(tile.X + (i - 1) <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + (i - 1) > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + (i - 1), tile.Y + (i - 1)), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            }

            // This loop fills the rest of the ring: cells (±i, ±j) and (±j, ±i) for j from i-1
            // down to 1. Worked example at i = 3: the axial cells are 3 away, the j loop covers
            // offsets (3,2), (3,1), (2,3), (1,3) and their mirrors, and the diagonal calls above
            // hit (2,2). The ring's corners therefore land one step after its sides.
            for (int j = i - 1; j > 0; j--)
            {
                flag |= BrustAbility(tile.X - i >= GetCurrentMapPosX() && !(tile.Y + j > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - i, tile.Y + j), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
                flag |= BrustAbility(tile.X - i >= GetCurrentMapPosX() && !(tile.Y - j < GetCurrentMapPosY()), GetMapTile(tile.X - i, tile.Y - j), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
                flag |= BrustAbility(tile.X + i <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + j > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + i, tile.Y + j), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
                flag |= BrustAbility(tile.X + i <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - j < GetCurrentMapPosY()), GetMapTile(tile.X + i, tile.Y - j), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
                flag |= BrustAbility(tile.X + j <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + i > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + j, tile.Y + i), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
                flag |= BrustAbility(tile.X - j >= GetCurrentMapPosX() && !(tile.Y + i > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - j, tile.Y + i), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
                flag |= BrustAbility(tile.X + j <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - i < GetCurrentMapPosY()), GetMapTile(tile.X + j, tile.Y - i), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
                flag |= BrustAbility(tile.X - j >= GetCurrentMapPosX() && !(tile.Y - i < GetCurrentMapPosY()), GetMapTile(tile.X - j, tile.Y - i), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            }

            if (flag)
            {
                combo++;
            }

            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.5f);
        // Blocks are disabled only after the whole wave and a 0.5 second pause, so the wave itself
        // never removes one.
        for (int i = 0; i < destroyList.Count; i++)
        {
            destroyList[i].Disible();
        }
        yield return null;
    }

    /// <summary>
    /// Enters the MATCH_CHECK state, runs UpdateMatching with false on every active tile that has a
    /// block, and then starts DropBlock. Null tiles and empty tiles are skipped.
    /// </summary>
    void MapTileMatchingAll()
    {
        SetCurrentState(GameState.MATCH_CHECK);
        activeMapTileList.ForEach(tile =>
        {
            if (tile == null)
            {
                return;
            }
            if (tile.Block == null)
            {
                return;
            }
            UpdateMatching(tile.Block, false);
        });
        StartCoroutine(DropBlock());
    }

    /// <summary>
    /// Returns true only when every one of these holds: subTile and tile are both non-null;
    /// tile.Code starts with "M1" or "M3"; subTile has a block; that block is a gem or a DELIVERY
    /// block; there is no lock at subTile's coordinates; and the gem state is NORMAL or
    /// PROTECTENORMAL. Any other case returns false.
    /// </summary>
    bool IsPossibleDrop(MapTile tile, MapTile subTile)
    {
        if (subTile != null)
        {
            if (tile == null)
            {
                return false;
            }

            // Substring(0, 2) throws when Code has fewer than two characters, so every tile that
            // reaches this line needs a code at least that long.
            if (tile.Code.Substring(0, 2) == "M1" || tile.Code.Substring(0, 2) == "M3")
            {

                if (subTile.Block != null)
                {
                    if (IsGem(subTile) || subTile.Block.BlockType == BlockType.DELIVERY)
                    {
                        if (GetLock(subTile.X, subTile.Y) == null)
                        {
                            if (GetGemState(subTile.Block) == GemState.NORMAL || GetGemState(subTile.Block) == GemState.PROTECTENORMAL)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }
    
    /// <summary>
    /// Maps the tile's direction to a unit vector, with NONE treated like DOWN. isReverse flips the
    /// result, for example RIGHT gives Vector2.left. Any other enum value yields Vector2.zero.
    /// </summary>
    Vector2 GetTeleportPosition(MapTile tile, bool isReverse = false)
    {
        switch (tile.Direction)
        {
            case BlockDirection.DOWN:
            case BlockDirection.NONE:
                return isReverse ? Vector2.up : Vector2.down;
            case BlockDirection.UP:
                return isReverse ? Vector2.down : Vector2.up;
            case BlockDirection.LEFT:
                return isReverse ? Vector2.right : Vector2.left;
            case BlockDirection.RIGHT:
                return isReverse ? Vector2.left : Vector2.right;
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Runs for a tile that has just received a block. It either ends the drop or speeds it up, and
    /// it always finishes with CheckDeliveryObject.
    /// </summary>
    void DropEvent(MapTile tile)
    {
        // A count of zero or less ends the drop: matching starts as a coroutine, the "drop" sound
        // plays only for a tile accepted by IsCurrentMapGem, and the speed is reset to
        // BLOCK_DROP_SPEED.
        if (PossibleDropGemCount(tile, 0, true) <= 0)
        {
            StartCoroutine(CoUpdateMatching(tile.Block));
            if (IsCurrentMapGem(tile))
            {
                Singleton<AudioManager>.Instance.PlaySound("drop");
            }
            if (GetBlock(tile) != null)
            {
                tile.Block.DropSpeed = Constants.BLOCK_DROP_SPEED;
            }
        }
        else if (GetBlock(tile) != null)
        {
            // While more drops remain, DropSpeed falls by 0.007 with a floor of 0.04. Example:
            // 0.05 becomes 0.043, and 0.045 would reach 0.038, so it is clamped to 0.04.
            tile.Block.DropSpeed = (tile.Block.DropSpeed - 0.007f) <= 0.04f ? 0.04f : tile.Block.DropSpeed - 0.007f;
        }
        CheckDeliveryObject(tile);
    }

    void CameraShake(float durantion)
    {
        // Every entry in cameraShakeList is triggered with the same fixed argument of 1f.
        foreach (var camera in cameraShakeList)
        {
            camera.TriggerShake(1f);
        }
    }

    /// <summary>
    /// Calls SetPosition on the same cameraShakeList entries that CameraShake triggers.
    /// </summary>
    void CameraPositionReset()
    {
        foreach (var camera in cameraShakeList)
        {
            camera.SetPosition();
        }
    }
}
