/*
 * Refills the board after matches and answers lookups about it for the rest of MatchManager.
 * DropBlock is a coroutine that scans activeMapTileList once per frame, and each empty tile pulls
 * one block in. The block comes from its teleport partner (TeleportDropBlock), or from the tile
 * GetDirectionTile gives, or from the cross-direction candidates (_DropBlock). Scans repeat until
 * EndMatchingCheck passes, and then EndMatchingProcess(false) runs. SetMapTileTypeList must run
 * first: it wires each tile's eight neighbours and fills activeMapTileList and teleportTileList.
 * Every lookup and count here reads those lists and links, next to a few pool wrappers and type
 * tests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/*************************************
 * EN : MatchManager (in Scene)
 * KR : MatchManager (씬에 있음)
 * // 블록을 옮기거나 뽑거나 하는 등 매칭에 관련된 로직을 담당
 * ************************************/
public partial class MatchManager : Singleton<MatchManager>
{
    /// <summary>
    /// Set true when DropBlock starts and false only once EndMatchingCheck passes; nothing else in
    /// this file reads it.
    /// </summary>
    bool isDropBlock; // 블록이 떨어지는 중

    public IEnumerator DropBlock()
    {
        isDropBlock = true;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Each pass moves at most one block into each empty tile, because ownership of the block
        // changes at once. A gap several tiles deep therefore fills over several passes, one frame
        // apart.
        while (true)
        {
            //매칭 후 블럭 떨어지면 체크, 끝나면 한 사이클
            foreach (MapTile tile in activeMapTileList)
            {
                // Entries are only ever added by SetMapTileTypeList, but the null test guards the
                // loop all the same.
                if (tile == null)
                    continue;

                if (tile.Block == null)
                {
                    // A TeleportIndex of 0 or less means the tile has no teleport link and takes
                    // only the normal pull below.
                    if (tile.TeleportIndex >= 1)
                    {
                        // The partner shares the teleport index and sits one step earlier in
                        // order. For example, a tile with index 3 and order 2 pulls from the tile
                        // with index 3 and order 1.
                        MapTile subTile = teleportTileList.Find(x => (x.TeleportIndex == tile.TeleportIndex && x.TeleportOrder + 1 == tile.TeleportOrder));
                        if (subTile != null)
                        {
                            // A teleport success breaks out of the whole foreach, not just this
                            // tile. The rest of activeMapTileList then waits for the next pass,
                            // one frame later.
                            if (TeleportDropBlock(tile, subTile))
                                break;
                        }
                    }
                    // Tiles coded "M11" can only be filled through a teleport; they never pull
                    // straight or from the cross directions.
                    if (tile.Code == "M11") continue;
                    List<MapTile> subTileList = new List<MapTile>();

                    // Slot 0 holds the straight source. GetCrossDirectionTile appends more
                    // candidates after it, and the loop below tries them in order from index 1,
                    // stopping at the first one that drops.
                    subTileList.Add(GetDirectionTile(tile, true));

                    if (!_DropBlock(tile, subTileList[0]))
                    {
                        GetCrossDirectionTile(tile, 1, -1, ref subTileList);
                        for (int i = 1; i < subTileList.Count; ++i)
                        {
                            if (_DropBlock(tile, subTileList[i]))
                                break;
                        }
                    }
                }
            }
            yield return new WaitForEndOfFrame();
            // The end test runs once per pass, after a frame has passed, so tweens started in this
            // pass have had a frame to run.
            if (EndMatchingCheck())
            {
                yield return new WaitForEndOfFrame();
                isDropBlock = false;
                EndMatchingProcess(false);
                break;
            }
        }
    }

    /// <summary>
    /// Moves subTile's block into the empty tile if IsPossibleDrop allows it, and returns whether
    /// it moved. The logical move happens right away; only the animation is deferred.
    /// </summary>
    public bool _DropBlock(MapTile tile, MapTile subTile)
    {
        if (IsPossibleDrop(tile, subTile))
        {
            // A block in flight is marked DRAW, or PROTECTEDRAW if it was PROTECTENORMAL. Its
            // normal state comes back in the tween's OnComplete.
            if (GetGemState(subTile.Block) == GemState.NORMAL)
            {
                subTile.Block.GemState = GemState.DRAW;
            }
            else if (GetGemState(subTile.Block) == GemState.PROTECTENORMAL)
            {
                subTile.Block.GemState = GemState.PROTECTEDRAW;
            }

            // The tween runs to the target tile's local x and y at z -2 over the block's own
            // DropSpeed, at linear pace.
            subTile.Block.transform.DOLocalMove(new Vector3(tile.transform.localPosition.x, tile.transform.localPosition.y, -2), subTile.Block.DropSpeed)
                .SetEase(Ease.Linear).OnComplete(delegate ()
                {
                    // The callback reads tile.Block when the tween ends, not the block captured at
                    // start. It restores whichever block the tile holds at that moment.
                    if (GetGemState(tile.Block) == GemState.DRAW)
                        tile.Block.GemState = GemState.NORMAL;
                    if (GetGemState(tile.Block) == GemState.PROTECTEDRAW)
                    {
                        tile.Block.GemState = GemState.PROTECTENORMAL;
                    }
                    DropEvent(tile);
                });
            // Ownership is swapped before the animation finishes. The next scan therefore sees the
            // target as full and the source as empty, and the source can be refilled while this
            // block is still moving.
            tile.Block = subTile.Block;
            subTile.Block.Parent = tile;
            subTile.Block = null;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Carries a block from the teleport partner subTile into tile in two animated legs. Leg one
    /// leaves the source and leg two enters the target. Returns false without side effects when
    /// IsPossibleDrop refuses.
    /// </summary>
    public bool TeleportDropBlock(MapTile tile, MapTile subTile)
    {
        if (IsPossibleDrop(tile, subTile))
        {
            // Both normal states become PROTECTEDRAW for the trip. On landing, a BOMB burst
            // returns to PROTECTENORMAL and anything else returns to NORMAL. The block's state
            // before the trip is not kept.
            if(GetGemState(subTile.Block) == GemState.NORMAL || GetGemState(subTile.Block) == GemState.PROTECTENORMAL)
            {
                subTile.Block.GemState = GemState.PROTECTEDRAW;
            }
            // teleportTile picks how leg one ends, and afterTile picks where leg two starts;
            // either may be null.
            var teleportTile = GetDirectionTile(subTile, false);
            var afterTile = GetDirectionTile(tile, true);
            if (teleportTile != null)
            {
                // While travelling, the block and all its child sprites render only outside masks,
                // so they are hidden where a mask covers the teleport mouth. Each landing callback
                // sets them back to None.
                if (subTile.Block.GetComponent<SpriteRenderer>() != null)
                {
                    subTile.Block.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
                }
                foreach (var subSprite in subTile.Block.GetComponentsInChildren<SpriteRenderer>())
                {
                    subSprite.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
                }
                // Leg one uses the block's DropSpeed and ends on teleportTile's position.
                subTile.Block.transform.DOLocalMove(new Vector3(teleportTile.transform.localPosition.x, teleportTile.transform.localPosition.y, -2), subTile.Block.DropSpeed)
                .SetEase(Ease.Linear).OnComplete(delegate ()
                {
                    if (afterTile != null)
                    {
                        // Leg two starts by snapping the block to afterTile's position and then
                        // tweening it onto tile.
                        subTile.Block.transform.localPosition = new Vector3(afterTile.transform.localPosition.x, afterTile.transform.localPosition.y, -2);
                        subTile.Block.transform.DOLocalMove(new Vector3(tile.transform.localPosition.x, tile.transform.localPosition.y, -2), subTile.Block.DropSpeed)
                        .SetEase(Ease.Linear).OnComplete(delegate ()
                        {
                            if (tile.Block.GetComponent<SpriteRenderer>() != null)
                            {
                                tile.Block.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.None;
                            }
                            foreach (var tileSprite in tile.Block.GetComponentsInChildren<SpriteRenderer>())
                            {
                                tileSprite.maskInteraction = SpriteMaskInteraction.None;
                            }
                            if (GetGemState(tile.Block) == GemState.PROTECTEDRAW)
                            {
                                if(tile.Block.GemBurst == GemBurst.BOMB)
                                {
                                    tile.Block.GemState = GemState.PROTECTENORMAL;
                                }
                                else
                                {
                                    tile.Block.GemState = GemState.NORMAL;
                                }
                            }
                            DropEvent(tile);
                        });
                    }
                    else
                    {
                        // With no afterTile, the start point is the target plus
                        // GetTeleportPosition(tile, false) scaled by BLOCK_HEIGHT on both axes.
                        // For example, pos (0, 1) with BLOCK_HEIGHT h starts the block at tile.y +
                        // h and slides it down h.
                        var pos = GetTeleportPosition(tile, false);
                        subTile.Block.transform.localPosition = new Vector3(tile.transform.localPosition.x + Constants.BLOCK_HEIGHT * pos.x, tile.transform.localPosition.y + Constants.BLOCK_HEIGHT * (pos.y), -2);
                        subTile.Block.transform.DOLocalMove(new Vector3(tile.transform.localPosition.x, tile.transform.localPosition.y, -2), subTile.Block.DropSpeed)
                        .SetEase(Ease.Linear).OnComplete(delegate ()
                        {
                            if (tile.Block.GetComponent<SpriteRenderer>() != null)
                            {
                                tile.Block.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.None;
                            }
                            foreach (var tileSprite in tile.Block.GetComponentsInChildren<SpriteRenderer>())
                            {
                                tileSprite.maskInteraction = SpriteMaskInteraction.None;
                            }
                            if (GetGemState(tile.Block) == GemState.PROTECTEDRAW)
                            {
                                if (tile.Block.GemBurst == GemBurst.BOMB)
                                {
                                    tile.Block.GemState = GemState.PROTECTENORMAL;
                                }
                                else
                                {
                                    tile.Block.GemState = GemState.NORMAL;
                                }
                            }
                            DropEvent(tile);
                        });
                    }
                    // These run when leg one ends, after leg two has been started on
                    // subTile.Block. Only then is the source emptied and the parent moved, so
                    // subTile keeps its block reference during leg one.
                    tile.Block = subTile.Block;
                    subTile.Block.Parent = tile;
                    subTile.Block = null;
                });
                // The target is claimed at once, so later passes will not pull a second block into
                // it while leg one runs.
                tile.Block = subTile.Block;
            }
            else
            {
                // With no teleportTile, leg one ends at subTile's position minus
                // GetTeleportPosition(subTile, true). Here pos.x is scaled by BLOCK_HEIGHT and
                // pos.y by BLOCK_WIDTH, and the leg runs at Constants.BLOCK_DROP_SPEED instead of
                // the block's DropSpeed.
                var pos = GetTeleportPosition(subTile, true);
                
                subTile.Block.transform.DOLocalMove(new Vector3(subTile.transform.localPosition.x - pos.x * Constants.BLOCK_HEIGHT, subTile.transform.localPosition.y - pos.y * Constants.BLOCK_WIDTH, -2), Constants.BLOCK_DROP_SPEED)
                .SetEase(Ease.Linear).OnComplete(delegate ()
                {
                    if (afterTile != null)
                    {
                        subTile.Block.transform.localPosition = new Vector3(afterTile.transform.localPosition.x, afterTile.transform.localPosition.y, -2);
                        subTile.Block.transform.DOLocalMove(new Vector3(tile.transform.localPosition.x, tile.transform.localPosition.y, -2), subTile.Block.DropSpeed)
                        .SetEase(Ease.Linear).OnComplete(delegate ()
                        {
                            if (tile.Block.GetComponent<SpriteRenderer>() != null)
                            {
                                tile.Block.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.None;
                            }
                            foreach (var tileSprite in tile.Block.GetComponentsInChildren<SpriteRenderer>())
                            {
                                tileSprite.maskInteraction = SpriteMaskInteraction.None;
                            }
                            if (GetGemState(tile.Block) == GemState.PROTECTEDRAW)
                            {
                                if (tile.Block.GemBurst == GemBurst.BOMB)
                                {
                                    tile.Block.GemState = GemState.PROTECTENORMAL;
                                }
                                else
                                {
                                    tile.Block.GemState = GemState.NORMAL;
                                }
                            }
                            DropEvent(tile);
                        });
                    }
                    else
                    {
                        // Reuses the captured pos variable, now taken from the target tile instead
                        // of the source.
                        pos = GetTeleportPosition(tile, true);
                        subTile.Block.transform.localPosition = new Vector3(tile.transform.localPosition.x + Constants.BLOCK_HEIGHT * pos.x, tile.transform.localPosition.y + Constants.BLOCK_HEIGHT * (pos.y), -2);
                        subTile.Block.transform.DOLocalMove(new Vector3(tile.transform.localPosition.x, tile.transform.localPosition.y, -2), subTile.Block.DropSpeed)
                        .SetEase(Ease.Linear).OnComplete(delegate ()
                        {
                            if (tile.Block.GetComponent<SpriteRenderer>() != null)
                            {
                                tile.Block.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.None;
                            }
                            foreach (var tileSprite in tile.Block.GetComponentsInChildren<SpriteRenderer>())
                            {
                                tileSprite.maskInteraction = SpriteMaskInteraction.None;
                            }
                            if (GetGemState(tile.Block) == GemState.PROTECTEDRAW)
                            {
                                if (tile.Block.GemBurst == GemBurst.BOMB)
                                {
                                    tile.Block.GemState = GemState.PROTECTENORMAL;
                                }
                                else
                                {
                                    tile.Block.GemState = GemState.NORMAL;
                                }
                            }
                            DropEvent(tile);
                        });
                    }
                    tile.Block = subTile.Block;
                    subTile.Block.Parent = tile;
                    subTile.Block = null;
                });
                tile.Block = subTile.Block;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Links every existing tile to its eight neighbours and registers it in the active and
    /// teleport lists. Tiles are added in x-major order, which sets the scan order of DropBlock.
    /// The lists are appended to and never cleared here, so a second call adds each tile again.
    /// </summary>
    private void SetMapTileTypeList()
    {
        for(int x = 0; x < Constants.MAP_ROW * Constants.ROW; ++x)
        {
            for(int y = 0; y < Constants.MAP_COL * Constants.COL; ++y)
            {
                MapTile tile = GetMapTile(x, y);
                if(tile != null)
                {
                    // x indexes rows and y indexes columns, so U/D step x by -1/+1 and L/R step y
                    // by -1/+1; diagonals combine both. Cells off the grid or with no tile store a
                    // null neighbour.
                    tile.NeighborMapTile[(int)MapTileDirection.U] = new NeighborMapTile(MapTileDirection.U, GetMapTile(x - 1, y));
                    tile.NeighborMapTile[(int)MapTileDirection.D] = new NeighborMapTile(MapTileDirection.D, GetMapTile(x + 1, y));
                    tile.NeighborMapTile[(int)MapTileDirection.L] = new NeighborMapTile(MapTileDirection.L, GetMapTile(x, y - 1));
                    tile.NeighborMapTile[(int)MapTileDirection.R] = new NeighborMapTile(MapTileDirection.R, GetMapTile(x, y + 1));
                    tile.NeighborMapTile[(int)MapTileDirection.UL] = new NeighborMapTile(MapTileDirection.UL, GetMapTile(x - 1, y - 1));
                    tile.NeighborMapTile[(int)MapTileDirection.UR] = new NeighborMapTile(MapTileDirection.UR, GetMapTile(x - 1, y + 1));
                    tile.NeighborMapTile[(int)MapTileDirection.DL] = new NeighborMapTile(MapTileDirection.DL, GetMapTile(x + 1, y - 1));
                    tile.NeighborMapTile[(int)MapTileDirection.DR] = new NeighborMapTile(MapTileDirection.DR, GetMapTile(x + 1, y + 1));

                    var teleport = GetDirectionTile(tile, true);
                    if(teleport != null)
                    {
                        // Only tiles whose code starts "M1" or "M3" pass their Direction to that
                        // tile's ReverseDirection. Substring(0, 2) throws on any code shorter than
                        // two characters.
                        if(tile.Code.Substring(0, 2) == "M1" || tile.Code.Substring(0, 2) == "M3")
                        {
                            teleport.ReverseDirection = tile.Direction;
                        }
                    }
                    if(tile.TeleportIndex >= 1)
                    {
                        teleportTileList.Add(GetMapTile(x, y));
                    }
                    activeMapTileList.Add(GetMapTile(x, y));
                }
            }
        }
    }

    /// <summary>
    /// Reads the link SetMapTileTypeList stored, indexed by the enum value. It returns null for a
    /// null tile or a missing neighbour, and fails if the array was never filled.
    /// </summary>
    public MapTile GetNeighborMapTile(MapTile tile, MapTileDirection direction)
    {
        if (tile == null)
            return null;

        return tile.NeighborMapTile[(int)direction].tile;
    }

    /// <summary>
    /// The last row of the current view. For example, a view at row 9 with ROW 9 gives 17;
    /// GetCurrentMapMaxY does the same with COL.
    /// </summary>
    public int GetCurrentMapMaxX()
    {
        return GetCurrentMapPosX() + Constants.ROW - 1;
    }

    public int GetCurrentMapMaxY()
    {
        return GetCurrentMapPosY() + Constants.COL - 1;
    }

    /// <summary>
    /// Valid coordinates are x in [0, MAP_ROW*ROW) and y in [0, MAP_COL*COL). Anything outside, or
    /// an empty cell, gives null instead of an index error.
    /// </summary>
    public MapTile GetMapTile(int x, int y)
    {
        if (x < 0 || y < 0)
            return null;
        if (x >= Constants.MAP_ROW * Constants.ROW || y >= Constants.MAP_COL * Constants.COL)
            return null;
        if (mapInfo.MapTiles[x, y] == null)
            return null;
        else
            return mapInfo.MapTiles[x, y];
    }

    /// <summary>
    /// Same bounds and empty-cell checks as GetMapTile; null means either no tile or a tile with no
    /// block.
    /// </summary>
    public Block GetBlock(int x, int y)
    {
        if (x < 0 || y < 0)
            return null;
        if (x >= Constants.MAP_ROW * Constants.ROW || y >= Constants.MAP_COL * Constants.COL)
            return null;
        if (mapInfo.MapTiles[x, y] == null)
            return null;
        else
            return GetMapTile(x, y).Block;
    }

    public Block GetBlock(MapTile tile)
    {
        if (tile == null)
            return null;
        else
            return tile.Block;
    }

    /// <summary>
    /// Same checks as GetBlock, returning the tile layer object instead of the block.
    /// </summary>
    public Tile GetTile(int x, int y)
    {
        if (x < 0 || y < 0)
            return null;
        if (x >= Constants.MAP_ROW * Constants.ROW || y >= Constants.MAP_COL * Constants.COL)
            return null;
        if (mapInfo.MapTiles[x, y] == null)
            return null;
        else
            return GetMapTile(x, y).Tile;
    }

    public Tile GetTile(MapTile tile)
    {
        if (tile == null)
            return null;
        else
            return tile.Tile;
    }

    /// <summary>
    /// Same checks again, for the lock layer; IsMove relies on its null result.
    /// </summary>
    public Lock GetLock(int x, int y)
    {
        if (x < 0 || y < 0)
            return null;
        if (x >= Constants.MAP_ROW * Constants.ROW || y >= Constants.MAP_COL * Constants.COL)
            return null;
        if (mapInfo.MapTiles[x, y] == null)
            return null;
        else
            return GetMapTile(x, y).Lock;
    }

    public Lock GetLock(MapTile tile)
    {
        if (tile == null)
            return null;
        else
            return tile.Lock;
    }

    /// <summary>
    /// Returns null both when there is no neighbour and when the neighbour holds no block, so
    /// callers cannot tell the two apart.
    /// </summary>
    string GetNeighborBlockCode(MapTile tile, MapTileDirection direction)
    {
        if (GetNeighborMapTile(tile, direction) != null && GetNeighborMapTile(tile, direction).Block != null)
            return GetNeighborMapTile(tile, direction).Block.Code;
        else
            return null;
    }

    Block GetNeighborBlock(MapTile tile, MapTileDirection direction)
    {
        if (GetNeighborMapTile(tile, direction) != null && GetNeighborMapTile(tile, direction).Block != null)
            return GetNeighborMapTile(tile, direction).Block;
        else
            return null;
    }

    /// <summary>
    /// Counts only tiles whose tile code is exactly "T20", while GetIncreaseTileList accepts any
    /// code starting "T2". The count can therefore be smaller than that list's length.
    /// </summary>
    public int GetIncreaseTile(bool isCurrentMap = false)
    {
        int count = 0;
        foreach (var map in activeMapTileList)
        {
            if (map == null)
                continue;
            if (map.Tile == null)
                continue;
            if (map.Tile.Code != "T20")
                continue;
            // With isCurrentMap, only tiles inside the visible window from IsCurrentMapGem count;
            // the same filter is used by the counters below.
            if (isCurrentMap && !IsCurrentMapGem(map))
                continue;
            count++;
        }
        return count;
    }

    public List<MapTile> GetIncreaseTileList (bool isCurrentMap = false)
    {
        List<MapTile> list = new List<MapTile>();
        foreach(var map in activeMapTileList)
        {
            if (map == null)
                continue;
            if (map.Tile == null)
                continue;
            if (map.Tile.Code.Substring(0, 2) != "T2")
                continue;
            if(isCurrentMap && !IsCurrentMapGem(map))
                continue;
            list.Add(map);
        }
        return list;
    }

    /// <summary>
    /// Weights each block whose code starts "O2" by its third character plus one. For example,
    /// "O20" adds 1 and "O23" adds 4. int.Parse throws if that character is not a digit, and
    /// Substring throws if the code is shorter than three characters.
    /// </summary>
    public int GetIncreaseBlock(bool isCurrentMap = false)
    {
        int count = 0;
        foreach (var map in activeMapTileList)
        {
            if (map == null)
                continue;
            if (map.Block == null)
                continue;
            if (map.Block.Code.Substring(0, 2) != "O2")
                continue;
            if (isCurrentMap && !IsCurrentMapGem(map))
                continue;
            count += (int.Parse(map.Block.Code.Substring(2, 1)) + 1);
        }
        return count;
    }

    /// <summary>
    /// Gives the same "O2" blocks GetIncreaseBlock sums, as a list without the weights.
    /// </summary>
    public List<MapTile> GetIncreaseBlockList(bool isCurrentMap = false)
    {
        List<MapTile> list = new List<MapTile>();
        foreach (var map in activeMapTileList)
        {
            if (map == null)
                continue;
            if (map.Block == null)
                continue;
            if (map.Block.Code.Substring(0, 2) != "O2")
                continue;
            if(isCurrentMap && !IsCurrentMapGem(map))
                continue;
            list.Add(map);
        }
        return list;
    }

    /// <summary>
    /// Counts tiles whose tile code is exactly "T30".
    /// </summary>
    public int GetGoldTile(bool isCurrentMap = false)
    {
        int count = 0;
        foreach (var map in activeMapTileList)
        {
            if (map == null)
                continue;
            if (map.Tile == null)
                continue;
            if (map.Tile.Code != "T30")
                continue;
            if (isCurrentMap && !IsCurrentMapGem(map))
                continue;
            count ++;
        }
        return count;
    }

    /// <summary>
    /// Looks at the map tile's own Code, not its tile layer. It counts codes starting "M1", and
    /// isAll drops the visible-window filter.
    /// </summary>
    public int GetCurrentMapTile(bool isAll = false)
    {
        int count = 0;
        foreach (var map in activeMapTileList)
        {
            if (map == null)
                continue;
            if (map.Code.Substring(0, 2) != "M1")
                continue;
            if (!IsCurrentMapGem(map) && !isAll)
                continue;
            count++;
        }
        return count;
    }

    /// <summary>
    /// Counts blocks coded exactly "A10".
    /// </summary>
    public int GetDelivery(bool isCurrentMap = false)
    {
        int count = 0;
        foreach (var map in activeMapTileList)
        {
            if (map == null)
                continue;
            if (map.Block == null)
                continue;
            if (map.Block.Code != "A10")
                continue;
            if (isCurrentMap && !IsCurrentMapGem(map))
                continue;
            count++;
        }
        return count;
    }

    /// <summary>
    /// With isCurrentMap, an "A20" block also needs a lock on its tile to count. Without it, locks
    /// are ignored and every "A20" counts.
    /// </summary>
    public int GetArtifact(bool isCurrentMap = false)
    {
        int count = 0;
        foreach (var map in activeMapTileList)
        {
            if (map == null)
                continue;
            if (map.Block == null)
                continue;
            if (map.Block.Code != "A20")
                continue;
            if (isCurrentMap && !IsCurrentMapGem(map))
                continue;
            if (isCurrentMap && map.Lock == null)
                continue;
            count++;
        }
        return count;
    }

    /// <summary>
    /// Counts tiles whose tile code starts "T1".
    /// </summary>
    public int GetMultiTile(bool isCurrentMap = false)
    {
        int count = 0;
        foreach (var map in activeMapTileList)
        {
            if (map == null)
                continue;
            if (map.Tile == null)
                continue;
            if (map.Tile.Code.Substring(0, 2) != "T1")
                continue;
            if (isCurrentMap && !IsCurrentMapGem(map))
                continue;
            count++;
        }
        return count;
    }

    /// <summary>
    /// Counts blocks whose code starts "O1".
    /// </summary>
    public int GetObstacle(bool isCurrentMap = false)
    {
        int count = 0;
        foreach (var map in activeMapTileList)
        {
            if (map == null)
                continue;
            if (map.Block == null)
                continue;
            if (map.Block.Code.Substring(0, 2) != "O1")
                continue;
            if (isCurrentMap && !IsCurrentMapGem(map))
                continue;
            count++;
        }
        return count;
    }

    //pool
    public T CreateObject<T>(ObjectPoolType type, string objName)
    {
        // GetObjectPoolType returns null for any type its switch does not list, so Get would then
        // throw a NullReferenceException in every CreateObject overload.
        ObjectPools pool = GetObjectPoolType(type);
        return pool.Get(objName).GetComponent<T>();
    }

    public GameObject CreateObject(ObjectPoolType type, string objName)
    {
        ObjectPools pool = GetObjectPoolType(type);
        return pool.Get(objName);
    }

    /// <summary>
    /// isLocalTransform chooses whether pos is set relative to the parent or in world space.
    /// </summary>
    public T CreateObject<T>(ObjectPoolType type, string objName, bool isLocalTransform, Vector3 pos)
    {
        ObjectPools pool = GetObjectPoolType(type);
        GameObject obj = pool.Get(objName);
        if (isLocalTransform)
        {
            obj.transform.localPosition = pos;
        }
        else
        {
            obj.transform.position = pos;
        }
        return obj.GetComponent<T>();
    }

    public T CreateObject<T>(ObjectPoolType type, string objName, Vector3 scale)
    {
        ObjectPools pool = GetObjectPoolType(type);
        GameObject obj = pool.Get(objName);
        // This overload always resets the local position to zero before scaling.
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = scale;
        return obj.GetComponent<T>();
    }

    /// <summary>
    /// Position is applied before scale; the GameObject overload below does the same but returns
    /// the object itself.
    /// </summary>
    public T CreateObject<T>(ObjectPoolType type, string objName, bool isLocalTransform, Vector3 pos, Vector3 scale)
    {
        ObjectPools pool = GetObjectPoolType(type);
        GameObject obj = pool.Get(objName);
        if (isLocalTransform)
        {
            obj.transform.localPosition = pos;
        }
        else
        {
            obj.transform.position = pos;
        }
        obj.transform.localScale = scale;
        return obj.GetComponent<T>();
    }

    public GameObject CreateObject(ObjectPoolType type, string objName, bool isLocalTransform, Vector3 pos, Vector3 scale)
    {
        ObjectPools pool = GetObjectPoolType(type);
        GameObject obj = pool.Get(objName);
        if (isLocalTransform)
        {
            obj.transform.localPosition = pos;
        }
        else
        {
            obj.transform.position = pos;
        }
        obj.transform.localScale = scale;
        return obj;
    }

    //ReturnObject
    public void ReturnObject(ObjectPoolType type, GameObject obj)
    {
        // Hands the object back to the pool that matches the type; the caller must pass the same
        // type it was created with.
        ObjectPools pool = GetObjectPoolType(type);
        pool.Return(obj);
    }

    public void ReturnObjectAll(ObjectPoolType type)
    {
        ObjectPools pool = GetObjectPoolType(type);
        pool.ReturnAll();
    }

    /// <summary>
    /// Maps each pool type to the matching pool on the ObjectPoolManager singleton, or null when
    /// unmatched.
    /// </summary>
    private ObjectPools GetObjectPoolType(ObjectPoolType type)
    {
        switch (type)
        {
            case ObjectPoolType.BLOCKS: return Singleton<ObjectPoolManager>.Instance.Blocks;
            case ObjectPoolType.MAPTILES: return Singleton<ObjectPoolManager>.Instance.MapTiles;
            case ObjectPoolType.TILES: return Singleton<ObjectPoolManager>.Instance.Tiles;
            case ObjectPoolType.LOCKS: return Singleton<ObjectPoolManager>.Instance.Locks;
            case ObjectPoolType.GRAVITYS: return Singleton<ObjectPoolManager>.Instance.Gravitys;
            case ObjectPoolType.SPINES: return Singleton<ObjectPoolManager>.Instance.Spines;
            case ObjectPoolType.EFFECTS: return Singleton<ObjectPoolManager>.Instance.Effects;
            case ObjectPoolType.MASK: return Singleton<ObjectPoolManager>.Instance.Mask;
            case ObjectPoolType.UI: return Singleton<ObjectPoolManager>.Instance.UI;
        }
        return null;
    }

    /// <summary>
    /// A tile can move only when it has no lock. The lock is found by coordinates through GetLock,
    /// so an out-of-range tile also counts as movable.
    /// </summary>
    public bool IsMove(MapTile A)
    {
        if (A == null)
            return false;
        if (GetLock(A.X, A.Y) == null)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Only orthogonal adjacency counts: (2,3) and (2,4) give true, while the diagonal pair (2,3)
    /// and (3,4) gives false. Neither argument may be null.
    /// </summary>
    public bool IsNeighbor(MapTile A, MapTile B)
    {
        if ((Mathf.Abs(A.X - B.X) == 1 && Mathf.Abs(A.Y - B.Y) == 0) ||
                           (Mathf.Abs(A.Y - B.Y) == 1 && Mathf.Abs(A.X - B.X) == 0))
            return true;
        else
            return false;
    }

    /// <summary>
    /// Returns false if either tile or either block is missing, and true only when both colours
    /// match.
    /// </summary>
    public bool IsSameColor(MapTile A, MapTile B)
    {
        if (A != null && B != null && A.Block != null && B.Block != null && A.Block.GemColor == B.Block.GemColor)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Tests the tile's block and returns false for a missing tile or block.
    /// </summary>
    public bool IsGem(MapTile A)
    {
        if (A == null)
            return false;
        if (A.Block == null)
            return false;
        if (A.Block.BlockType == BlockType.GEM)
            return true;
        else
            return false;
    }
    public bool IsGem(Block A)
    {
        if (A == null)
            return false;
        if (A.BlockType == BlockType.GEM)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Like IsGem, but tests for the ARTIFACT block type.
    /// </summary>
    public bool IsArtifact(MapTile A)
    {
        if (A == null)
            return false;
        if (A.Block == null)
            return false;
        if (A.Block.BlockType == BlockType.ARTIFACT)
            return true;
        else
            return false;
    }
    public bool IsArtifact(Block A)
    {
        if (A == null)
            return false;
        if (A.BlockType == BlockType.ARTIFACT)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Like IsGem, but tests for the DELIVERY block type.
    /// </summary>
    public bool IsDelivery(MapTile A)
    {
        if (A == null)
            return false;
        if (A.Block == null)
            return false;
        if (A.Block.BlockType == BlockType.DELIVERY)
            return true;
        else
            return false;
    }
    public bool IsDelivery(Block A)
    {
        if (A == null)
            return false;
        if (A.BlockType == BlockType.DELIVERY)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Checks only coordinates, never the block. The window runs from the current map's start to
    /// start + ROW - 1 on X and start + COL - 1 on Y. For example, start 9 with ROW 9 accepts X
    /// from 9 to 17.
    /// </summary>
    public bool IsCurrentMapGem(MapTile A)
    {
        if (A == null)
            return false;
        if (A.X < GetCurrentMapPosX())
            return false;
        if (A.X > GetCurrentMapPosX() + Constants.ROW - 1)
            return false;
        if (A.Y < GetCurrentMapPosY())
            return false;
        if (A.Y > GetCurrentMapPosY() + Constants.COL - 1)
            return false;
        return true;
    }

    /// <summary>
    /// True for codes starting "G2" to "G5", and false for a null or empty code. A one-character
    /// code throws on Substring.
    /// </summary>
    public bool IsAbilityGem(Block A)
    {
        if (A == null)
            return false;
        if (string.IsNullOrEmpty(A.Code))
            return false;
        return (A.Code.Substring(0, 2) == "G2" || A.Code.Substring(0, 2) == "G3" 
                || A.Code.Substring(0, 2) == "G4" || A.Code.Substring(0, 2) == "G5");
    }

    /// <summary>
    /// Plain equality of the two values.
    /// </summary>
    public bool SameBlockType(BlockType A, BlockType B)
    {
        if (A == B)
            return true;
        else
            return false;
    }
}
