/*
 * Answers board questions for the match loop: what state a gem is in, whether a beam gem can reach
 * gold tiles, which blocks or tiles share a kind or code, and how far gems can still move along
 * each tile's flow direction. The walks share their building blocks. GetDirectionTile and
 * GetReverseDirectionTile step one tile along a flow, and teleportTileList links tiles that have
 * the same TeleportIndex and consecutive TeleportOrder values. PossibleDropGemCount,
 * GetEnableReverseDirectionCheck, GetCrossDirectionTile and PossibleCrossCheck call into one
 * another. EndMatchingCheck combines them over activeMapTileList and waitingBlockList to report
 * whether the board has come to rest. SetChangeBlock is the one method here that changes the
 * board, swapping a tile's block through the object pool.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MatchManager : Singleton<MatchManager>
{
    #region Queries

    /// <summary>
    /// Yields NONE both for a missing tile and for an empty tile, so a caller cannot tell either
    /// case apart from a block that is simply idle.
    /// </summary>
    public GemState GetGemState(MapTile A)
    {
        if (A == null)
        {
            return GemState.NONE;
        }

        if (A.Block == null)
        {
            return GemState.NONE;
        }
        else
        {
            return A.Block.GemState;
        }
    }

    /// <summary>
    /// Null-tolerant counterpart of the MapTile overload, for callers that already hold the block.
    /// </summary>
    public GemState GetGemState(Block A)
    {
        if (A == null)
        {
            return GemState.NONE;
        }
        return A.GemState;
    }

    /// <summary>
    /// Only tests the tile and changes nothing. It is true just when the tile exists, has no lock,
    /// passes IsCurrentMapGem, holds no obstacle or growing block (an empty tile is allowed), and
    /// carries a Tile of type GOLD. Each earlier rejection returns false before the Tile is looked
    /// at.
    /// </summary>
    public bool UseGoldTile(MapTile A)
    {
        if (A == null)
        {
            return false;
        }

        if (A.Lock != null)
        {
            return false;
        }

        if (IsCurrentMapGem(A) == false)
        {
            return false;
        }

        if (A.Block != null)
        {
            if (A.Block.BlockType == BlockType.OBSTACLE || A.Block.BlockType == BlockType.GROWING)
            {
                return false;
            }
        }

        if (A.Tile != null)
        {
            if (A.Tile.TileType == TileType.GOLD)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Make a GoldTile within the beam range.
    /// </summary>
    /// <param name="A"></param> mapTile
    /// <returns></returns>
    public bool UseGoldTileAbility(MapTile A)
    {
        // The beam is read from the first two characters of the block code, so Code must be at
        // least two characters long or Substring throws. Any prefix other than G2 or G3 leaves the
        // result false.
        Block block = GetBlock(A);
        bool retVal = false;

        if (block == null)
        {
            return false;
        }

        if (block.Code.Substring(0, 2) == "G2")
        {
            // G2 probes the row through A in both directions, one step further on each pass. With
            // Constants.ROW at 9 and A.X at 3, it checks X = 2 down to -6 and X = 4 up to 12 on
            // row A.Y. The OR keeps probing after the first hit, and a null from GetMapTile counts
            // as false in UseGoldTile.
            for (int j = 1; j <= Constants.ROW; j++)
            {
                retVal |= UseGoldTile(GetMapTile(A.X - j, A.Y));
                retVal |= UseGoldTile(GetMapTile(A.X + j, A.Y));
            }
        }
        else if (block.Code.Substring(0, 2) == "G3")
        {
            // G3 does the same along the column through A, stepping Y by up to Constants.COL each
            // way.
            for (int j = 1; j <= Constants.COL; j++)
            {
                retVal |= UseGoldTile(GetMapTile(A.X, A.Y - j));
                retVal |= UseGoldTile(GetMapTile(A.X, A.Y + j));
            }
        }
        return retVal;
    }

    /// <summary>
    /// True only for blocks whose code begins with G2, G3, G4 or G5. Null tiles, empty tiles and
    /// blocks with a null or empty code give false.
    /// </summary>
    private bool AbilityCheck(MapTile tile)
    {
        if (tile == null)
        {
            return false;
        }

        if (tile.Block == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(tile.Block.Code))
        {
            return false;
        }

        switch (tile.Block.Code.Substring(0, 2))
        {
            case "G2":
            case "G3":
            case "G4":
            case "G5":
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Scans the full mapInfo.MapTiles grid rather than activeMapTileList and collects every tile
    /// whose Code is exactly M11, x outer and y inner. Null cells are skipped, and the list is
    /// empty when nothing matches.
    /// </summary>
    private List<MapTile> GetSpawnTile()
    {
        List<MapTile> SpawnTileList = new List<MapTile>();

        MapTile tile;
        MapTile[,] mapTiles = mapInfo.MapTiles;

        int xCount = mapTiles.GetLength(0);
        int yCount = mapTiles.GetLength(1);

        for (int x = 0; x < xCount; ++x)
        {
            for (int y = 0; y < yCount; ++y)
            {
                tile = mapTiles[x, y];

                if (tile != null)
                {
                    if (tile.Code == "M11")
                    {
                        SpawnTileList.Add(tile);
                    }
                }
            }
        }

        return SpawnTileList;
    }

    /// <summary>
    /// Get a list of all abilities on the map 
    /// </summary>
    /// <param name="isCurrentMap"></param>
    /// <returns></returns>
    private List<Block> GetAbilityGemList(bool isCurrentMap = false)
    {
        // Keeps the order of activeMapTileList. With isCurrentMap set, an ability gem is kept only
        // when its Parent tile passes IsCurrentMapGem, so the block's Parent must be set.
        List<Block> blockList = new List<Block>();

        foreach (MapTile tile in activeMapTileList)
        {
            Block block = GetBlock(tile);
           
            if (block == null)
            {
                continue;
            }

            if (!IsAbilityGem(block))
            {
                continue;
            }

            if (isCurrentMap)
            {
                if (!IsCurrentMapGem(block.Parent))
                {
                    continue;
                }
            }

            blockList.Add(block);
        }
        return blockList;
    }

    /// <summary>
    /// Collects obstacle blocks plus any other block whose Parent tile carries a lock. A locked
    /// tile with no block adds nothing, because empty tiles are skipped first.
    /// </summary>
    private List<Block> GetObstacleList()
    {
        List<Block> blockList = new List<Block>();

        foreach (MapTile tile in activeMapTileList)
        {
            Block block = GetBlock(tile);

            if (block == null)
            {
                continue;
            }

            if (block.BlockType == BlockType.OBSTACLE)
            {
                blockList.Add(block);
            }
            else if (block.Parent.Lock != null)
            {
                blockList.Add(block);
            }
        }
        return blockList;
    }

    /// <summary>
    /// Matches on the first and third characters of the code and ignores the second. For code X5Y,
    /// tiles holding X1Y or X9Y are returned, but X5Z is not. Both codes need at least three
    /// characters. isCurrent adds an IsCurrentMapGem filter before the code test. Each FindAll
    /// builds a new list, so changing the result does not touch activeMapTileList.
    /// </summary>
    public List<MapTile> GetSameCodeBlockList(string code, bool isCurrent = false)
    {
        if (isCurrent == false)
        {
            return activeMapTileList.FindAll(x => x.Block != null).FindAll(x => x.Block.Code.Substring(2, 1) == code.Substring(2, 1) && x.Block.Code.Substring(0, 1) == code.Substring(0, 1));
        }
        else
        {
            return activeMapTileList.FindAll(x => x.Block != null).FindAll(x => IsCurrentMapGem(x)).FindAll(x => x.Block.Code.Substring(2, 1) == code.Substring(2, 1) && x.Block.Code.Substring(0, 1) == code.Substring(0, 1));
        }
    }

    /// <summary>
    /// Uses the same character test as GetSameCodeBlockList, applied to the tile layer's Tile.Code
    /// instead of the block. Tiles without a Tile are dropped first.
    /// </summary>
    public List<MapTile> GetSameCodeTileList(string code, bool isCurrent = false)
    {
        if (isCurrent == false)
        {
            return activeMapTileList.FindAll(x => x.Tile != null).FindAll(x => x.Tile.Code.Substring(2, 1) == code.Substring(2, 1) && x.Tile.Code.Substring(0, 1) == code.Substring(0, 1));
        }
        else
        {
            return activeMapTileList.FindAll(x => x.Tile != null).FindAll(x => IsCurrentMapGem(x)).FindAll(x => x.Tile.Code.Substring(2, 1) == code.Substring(2, 1) && x.Tile.Code.Substring(0, 1) == code.Substring(0, 1));
        }
    }


    /// <summary>
    /// Change Block Function
    /// </summary>
    /// <param name="tile"></param>
    /// <param name="code"></param>
    /// <param name="isEffect"></param>
    public void SetChangeBlock(MapTile tile, string code, bool isEffect = false)
    {
        // tile must already hold a block. Its local position is read before the old block goes
        // back to the pool, so the new block takes the old one's place on screen.
        Block block = Singleton<ObjectPoolManager>.Instance.Blocks.Get(code).GetComponent<Block>();
        block.transform.localPosition = tile.Block.transform.localPosition;

        // 기존 블록 반환
        Singleton<ObjectPoolManager>.Instance.Blocks.Return(tile.Block.gameObject);

        // 새로 만든 블록 할당
        tile.Block = block;
        // Tile and block point at each other in both directions, and other queries in this class
        // reach the tile through block.Parent.
        block.Parent = tile;

        if (isEffect)
        {
            // MatchMaking Effect
            Effect effect = Singleton<ObjectPoolManager>.Instance.Effects.Get("matchmaking").GetComponent<Effect>();
            // The effect is placed at the tile's position shifted 10 units along negative z. The
            // position is taken through block.Parent, which was set just above.
            effect.transform.localPosition = block.Parent.transform.localPosition + Vector3.forward * -10f;
            effect.Initialize(0f, false, null, null);
        }
    }

    /// <summary>
    /// In which direction can the gem be dropped given its own foot
    /// </summary>
    /// <param name="tile"> Static MapTile</param>
    /// <param name="count"></param>
    /// <returns></returns>
    public int PossibleDropGemCount(MapTile tile, int count = 0, bool isReverseDirection = false)
    {
        // Counts how many empty tiles a gem on tile could still fall through, one recursive step
        // at a time. The next step is the teleport partner with the next TeleportOrder when one
        // exists. Otherwise it is the neighbour along Direction, or along ReverseDirection when
        // isReverseDirection is set. Empty tiles add one, and tiles holding an idle block are
        // passed through without adding. A blocking block, a lock, a banned direction, a code not
        // starting with M1 or M3, or a missing tile ends the walk. Example: empty, empty, idle
        // gem, empty, obstacle gives 3.
        MapTile directionTile = null;

        if (tile != null)
        {
            if (tile.Block != null)
            {
                // A start tile that is itself stuck cannot drop, so count comes back unchanged.
                // The lock is only tested when the tile has a block.
                if (SameBlockType(tile.Block.BlockType, BlockType.OBSTACLE) ||
                    SameBlockType(tile.Block.BlockType, BlockType.GROWING) ||
                    SameBlockType(tile.Block.BlockType, BlockType.ARTIFACT) ||
                    tile.Lock != null)
                {
                    return count;
                }
            }

            // A teleport link takes priority over the tile's flow direction: the exit with the
            // same TeleportIndex and the next TeleportOrder becomes the next step.
            MapTile tpTile = teleportTileList.Find(x => x.TeleportIndex == tile.TeleportIndex && x.TeleportOrder == tile.TeleportOrder + 1);

            if (tpTile == null)
            {
                if (!isReverseDirection)
                {
                    directionTile = GetDirectionTile(tile);
                }
                else
                {
                    directionTile = GetReverseDirectionTile(tile);
                }
            }
            else
            {
                directionTile = tpTile;
            }
        }

        if (directionTile != null)
        {
            // The opposite-direction ban is skipped when the next tile is a teleport tile, so a
            // teleport exit is entered whatever its Direction.
            if (directionTile.TeleportIndex <= 0)
            {
                if (GetBanDirection(tile, directionTile))
                {
                    return count;
                }
            }

            if (directionTile.Code.Substring(0, 2) != "M1" && directionTile.Code.Substring(0, 2) != "M3")
            {
                return count;
            }

            if (directionTile.Block == null)
            {
                // count += 1 passes the raised value into the next call, and the final answer is
                // whatever the deepest call returns.
                return PossibleDropGemCount(directionTile, count += 1, isReverseDirection);
            }
            else
            {
                if (SameBlockType(directionTile.Block.BlockType, BlockType.OBSTACLE) ||
                    SameBlockType(directionTile.Block.BlockType, BlockType.GROWING) ||
                    SameBlockType(directionTile.Block.BlockType, BlockType.ARTIFACT) ||
                    directionTile.Lock != null)
                {
                    return count;
                }
                else
                {
                    // An idle block lets the walk continue below it without counting its tile. A
                    // block in any other GemState ends the walk.
                    if (directionTile.Block.GemState == GemState.NONE)
                    {
                        return PossibleDropGemCount(directionTile, count, isReverseDirection);
                    }
                    else
                    {
                        return count;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// In which direction can the gem be dropped given its own foot
    /// </summary>
    /// <param name="tile"> Static MapTile</param>
    /// <param name="count"></param>
    /// <returns></returns>
    public int PossibleReverseDropGemCount(MapTile tile, int count = 0)
    {
        // Walks upstream against the tile's Direction. When there is no upstream tile, or the
        // upstream tile is blocked, it falls back to the diagonal candidates from
        // GetCrossDirectionTile. The value returned is this call's own count: it rises by one when
        // a further tile is followed, and the nested calls' results are not read. For a start of
        // 0, the answer is therefore 0 or 1.
        List<MapTile> mapTileList = new List<MapTile>();
        MapTile directionTile = null;

        directionTile = GetDirectionTile(tile, true);

        if (directionTile == null)
        {
            GetCrossDirectionTile(tile, 1, -1, ref mapTileList);
            if (mapTileList.Count >= 1)
            {
                PossibleReverseDropGemCount(mapTileList[0], count += 1);
            }
            else
            {
                return 0;
            }
        }
        else
        {
            if (directionTile.Code == "M11")
            {
                // The postfix increment returns the count before it rises, so an M11 tile directly
                // upstream leaves the count as passed in.
                return count++;
            }

            if (directionTile.Block == null)
            {
                PossibleReverseDropGemCount(directionTile, count += 1);
            }
            else
            {
                // Only a blocked upstream tile opens the diagonal fallback. An upstream tile
                // holding any other block gives 0.
                if (directionTile.Block.BlockType == BlockType.OBSTACLE ||
                    SameBlockType(directionTile.Block.BlockType, BlockType.GROWING) || 
                    SameBlockType(directionTile.Block.BlockType, BlockType.ARTIFACT) ||
                    directionTile.Lock != null)
                {
                    GetCrossDirectionTile(tile, 1, -1, ref mapTileList);
                    if (mapTileList.Count >= 1)
                    {
                        foreach (MapTile tiles in mapTileList)
                        {
                            if (tiles.Block == null)
                            {
                                // The loop only checks that some candidate is empty, but the next
                                // step always starts from the first candidate.
                                PossibleReverseDropGemCount(mapTileList[0], count += 1);
                                break;
                            }
                        }
                        
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// True when B's Direction points straight back against A's, so the two flows would meet
    /// head-on. NONE on A counts as DOWN, while NONE on B matches nothing. Example: A DOWN with B
    /// UP is banned, but A UP with B NONE is not.
    /// </summary>
    private bool GetBanDirection(MapTile A, MapTile B)
    {
        switch (A.Direction)
        {
            case BlockDirection.NONE:
            case BlockDirection.DOWN:
                if (B.Direction == BlockDirection.UP)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case BlockDirection.UP:
                if (B.Direction == BlockDirection.DOWN)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case BlockDirection.LEFT:
                if (B.Direction == BlockDirection.RIGHT)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case BlockDirection.RIGHT:
                if (B.Direction == BlockDirection.LEFT)
                {
                    return true;
                }
                else
                {
                    return false;
                }
        }
        // Any other Direction value on A, such as DONTILE, never bans.
        return false;
    }

    /// <summary>
    /// Returns the neighbour that Direction points to, with NONE counting as DOWN. With reverse
    /// set, it returns the neighbour on the opposite side, the upstream tile. Any other Direction
    /// value gives null.
    /// </summary>
    public MapTile GetDirectionTile(MapTile tile, bool reverse = false)
    {
        MapTile directionTile = null;

        if (tile == null)
        {
            return null;
        }

        switch (tile.Direction)
        {
            case BlockDirection.NONE:
            case BlockDirection.DOWN:
                directionTile = GetNeighborMapTile(tile, reverse == false ? MapTileDirection.D : MapTileDirection.U);
                break;
            case BlockDirection.UP:
                directionTile = GetNeighborMapTile(tile, reverse == false ? MapTileDirection.U : MapTileDirection.D);
                break;
            case BlockDirection.LEFT:
                directionTile = GetNeighborMapTile(tile, reverse == false ? MapTileDirection.L : MapTileDirection.R);
                break;
            case BlockDirection.RIGHT:
                directionTile = GetNeighborMapTile(tile, reverse == false ? MapTileDirection.R : MapTileDirection.L);
                break;
        }
        return directionTile;
    }

    /// <summary>
    /// Steps toward the side named by ReverseDirection itself, without inverting it, so a
    /// ReverseDirection of UP yields the upper neighbour. NONE counts as DOWN, and every other
    /// value, DONTILE included, gives null.
    /// </summary>
    public MapTile GetReverseDirectionTile(MapTile tile)
    {
        MapTile directionTile = null;

        if (tile == null)
        {
            return null;
        }

        switch (tile.ReverseDirection)
        {
            case BlockDirection.NONE:
            case BlockDirection.DOWN:
                directionTile = GetNeighborMapTile(tile, MapTileDirection.D);
                break;
            case BlockDirection.UP:
                directionTile = GetNeighborMapTile(tile, MapTileDirection.U);
                break;
            case BlockDirection.LEFT:
                directionTile = GetNeighborMapTile(tile, MapTileDirection.L);
                break;
            case BlockDirection.RIGHT:
                directionTile = GetNeighborMapTile(tile, MapTileDirection.R);
                break;
            default:
                directionTile = null;
                break;
        }
        return directionTile;
    }


    /// <summary>
    /// Answers whether nothing upstream can still feed tile. It follows the upstream chain, first
    /// the teleport predecessor with TeleportOrder one lower and then the neighbour behind
    /// Direction, recursing through empty tiles. It turns false at an M11 tile, an unlocked gem or
    /// a delivery block. It turns true when the chain runs out or meets any other block. tile must
    /// not be null, because its ReverseDirection or Code is read first.
    /// </summary>
    public bool GetEnableReverseDirectionCheck(MapTile tile, bool isDropBlock = false)
    {
        MapTile reverse = GetDirectionTile(tile, true);

        // Drop mode asks about the tile a diagonal gem would leave. A DONTILE ReverseDirection
        // allows it outright. A block on the ReverseDirection side decides on its GemState alone:
        // idle allows, anything else refuses. Only when that side is empty or missing does the
        // upstream walk below run.
        if (isDropBlock)
        {
            if(tile.ReverseDirection == BlockDirection.DONTILE)
            {
                return true;
            }
            
            if (GetBlock(GetReverseDirectionTile(tile)) != null)
            {
                if(GetGemState(GetBlock(GetReverseDirectionTile(tile))) != GemState.NONE)
                {
                    return false;
                }
                return true;
            }

        }
        else
        {
            if (tile.Code == "M11")
            {
                return false;
            }

            // For a teleport exit, the entrance feeding it is checked before the tile's own
            // upstream neighbour. An empty entrance returns the recursive answer at once, and the
            // neighbour is never looked at.
            MapTile tpTile = teleportTileList.Find(x => x.TeleportIndex == tile.TeleportIndex && x.TeleportOrder == tile.TeleportOrder - 1);

            if (tpTile != null)
            {
                if (tpTile.Code == "M11")
                {
                    return false;
                }

                if (GetBlock(tpTile) == null)
                {
                    return GetEnableReverseDirectionCheck(tpTile);
                }
                else if ((IsGem(GetBlock(tpTile)) && GetLock(tpTile) == null) || IsDelivery(GetBlock(tpTile)))
                {
                    return false;
                }
            }
        }

        // The upstream neighbour may itself be a teleport exit, so its entrance is tested the same
        // way before the neighbour's own contents.
        if (reverse != null)
        {
            MapTile tpTile = teleportTileList.Find(x => x.TeleportIndex == reverse.TeleportIndex && x.TeleportOrder == reverse.TeleportOrder - 1);

            if (tpTile != null)
            {
                if (tpTile.Code == "M11")
                {
                    return false;
                }

                if (GetBlock(tpTile) == null)
                {
                    return GetEnableReverseDirectionCheck(tpTile);
                }
                else if ((IsGem(GetBlock(tpTile)) && GetLock(tpTile) == null) || IsDelivery(GetBlock(tpTile)))
                {
                    return false;
                }
            }

            if (reverse.Code == "M11")
            {
                return false;
            }

            // Recursive calls leave isDropBlock false, so only the first tile of a chain uses drop
            // mode.
            if (GetBlock(reverse) == null)
            {
                return GetEnableReverseDirectionCheck(reverse);
            }
            else if ((IsGem(GetBlock(reverse)) && GetLock(reverse) == null) || IsDelivery(GetBlock(reverse)))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Appends, without clearing, the diagonal tiles behind tile whose gems could slide into it.
    /// For a downward flow these are the upper-right and upper-left tiles; for UP, the lower pair;
    /// for LEFT, the right-hand pair; for RIGHT, the left-hand pair. A candidate is added only if
    /// it cannot fall along its own reverse route, holds a gem or delivery, is unlocked, and passes
    /// PossibleCrossCheck against the straight upstream neighbour. Callers can share one list
    /// across calls, and a tile reached from two empty tiles is added twice.
    /// </summary>
    public void GetCrossDirectionTile(MapTile tile, int posX, int posY, ref List<MapTile> tileList)
    {
        if (tile == null)
        {
            return;
        }

        switch (tile.Direction)
        {
            case BlockDirection.NONE:
            case BlockDirection.DOWN:
                // A 0 from PossibleDropGemCount in reverse mode means the diagonal tile's block
                // has no straight route of its own, which is the only case in which a sideways
                // slide is considered.
                if (PossibleDropGemCount(GetNeighborMapTile(tile, MapTileDirection.UR), 0, true) == 0)
                {
                    if (IsGem(GetNeighborMapTile(tile, MapTileDirection.UR)) || IsDelivery(GetNeighborMapTile(tile, MapTileDirection.UR)))
                    {
                        if (GetLock(GetNeighborMapTile(tile, MapTileDirection.UR)) == null
                            && PossibleCrossCheck(tile, GetNeighborMapTile(tile, MapTileDirection.UR), GetNeighborMapTile(tile, MapTileDirection.U)) && GetNeighborMapTile(tile, MapTileDirection.UR) != null)
                        {
                            tileList.Add(GetNeighborMapTile(tile, MapTileDirection.UR));
                        }
                    }
                }

                if (PossibleDropGemCount(GetNeighborMapTile(tile, MapTileDirection.UL), 0, true) == 0)
                {
                    if (IsGem(GetNeighborMapTile(tile, MapTileDirection.UL)) || IsDelivery(GetNeighborMapTile(tile, MapTileDirection.UL)))
                    {
                        if (GetLock(GetNeighborMapTile(tile, MapTileDirection.UL)) == null
                            && PossibleCrossCheck(tile, GetNeighborMapTile(tile, MapTileDirection.UL), GetNeighborMapTile(tile, MapTileDirection.U)) && GetNeighborMapTile(tile, MapTileDirection.UL) != null)
                        {
                            tileList.Add(GetNeighborMapTile(tile, MapTileDirection.UL));
                       
                        }
                    }
                }
                break;
            // An UP flow mirrors the first case: the diagonals are below, and the straight
            // neighbour given to PossibleCrossCheck is D.
            case BlockDirection.UP:
                if (PossibleDropGemCount(GetNeighborMapTile(tile, MapTileDirection.DR), 0, true) == 0)
                {
                    if (IsGem(GetNeighborMapTile(tile, MapTileDirection.DR)) || IsDelivery(GetNeighborMapTile(tile, MapTileDirection.DR)))
                    {

                        if (GetLock(GetNeighborMapTile(tile, MapTileDirection.DR)) == null
                            && PossibleCrossCheck(tile, GetNeighborMapTile(tile, MapTileDirection.DR), GetNeighborMapTile(tile, MapTileDirection.D)) && GetNeighborMapTile(tile, MapTileDirection.DR) != null)
                        {
                            tileList.Add(GetNeighborMapTile(tile, MapTileDirection.DR));
                        }
                    }
                }

                if (PossibleDropGemCount(GetNeighborMapTile(tile, MapTileDirection.DL), 0, true) == 0)
                {
                    if (IsGem(GetNeighborMapTile(tile, MapTileDirection.DL)) || IsDelivery(GetNeighborMapTile(tile, MapTileDirection.DL)))
                    {
                        if (GetLock(GetNeighborMapTile(tile, MapTileDirection.DL)) == null 
                            && PossibleCrossCheck(tile, GetNeighborMapTile(tile, MapTileDirection.DL), GetNeighborMapTile(tile, MapTileDirection.D)) && GetNeighborMapTile(tile, MapTileDirection.DL) != null)
                        {
                            tileList.Add(GetNeighborMapTile(tile, MapTileDirection.DL));
                        }
                    }
                }
                break;
            // A LEFT flow is fed from the right, so the diagonals are UR and DR and the straight
            // neighbour is R.
            case BlockDirection.LEFT:
                if (PossibleDropGemCount(GetNeighborMapTile(tile, MapTileDirection.UR), 0, true) == 0)
                {
                    if (IsGem(GetNeighborMapTile(tile, MapTileDirection.UR)) || IsDelivery(GetNeighborMapTile(tile, MapTileDirection.UR)))
                    {
                        if (GetLock(GetNeighborMapTile(tile, MapTileDirection.UR)) == null
                            && PossibleCrossCheck(tile, GetNeighborMapTile(tile, MapTileDirection.UR), GetNeighborMapTile(tile, MapTileDirection.R)) && GetNeighborMapTile(tile, MapTileDirection.UR) != null)
                        {
                            tileList.Add(GetNeighborMapTile(tile, MapTileDirection.UR));
                        }
                    }
                }

                if (PossibleDropGemCount(GetNeighborMapTile(tile, MapTileDirection.DR), 0, true) == 0)
                {
                    if (IsGem(GetNeighborMapTile(tile, MapTileDirection.DR)) || IsDelivery(GetNeighborMapTile(tile, MapTileDirection.DR)))
                    {
                        if (GetLock(GetNeighborMapTile(tile, MapTileDirection.DR)) == null 
                            && PossibleCrossCheck(tile, GetNeighborMapTile(tile, MapTileDirection.DR), GetNeighborMapTile(tile, MapTileDirection.R)) && GetNeighborMapTile(tile, MapTileDirection.DR) != null)
                        {
                            tileList.Add(GetNeighborMapTile(tile, MapTileDirection.DR));
                        }
                    }
                }
                break;
            // A RIGHT flow is fed from the left, so the diagonals are DL and UL, checked against
            // L.
            case BlockDirection.RIGHT:
                if (PossibleDropGemCount(GetNeighborMapTile(tile, MapTileDirection.DL), 0, true) == 0)
                {
                    if (IsGem(GetNeighborMapTile(tile, MapTileDirection.DL)) || IsDelivery(GetNeighborMapTile(tile, MapTileDirection.DL)))
                    {
                        if (GetLock(GetNeighborMapTile(tile, MapTileDirection.DL)) == null
                            && PossibleCrossCheck(tile, GetNeighborMapTile(tile, MapTileDirection.DL), GetNeighborMapTile(tile, MapTileDirection.L)) && GetNeighborMapTile(tile, MapTileDirection.DL) != null)
                        {
                            tileList.Add(GetNeighborMapTile(tile, MapTileDirection.DL));
                        }
                    }
                }

                if (PossibleDropGemCount(GetNeighborMapTile(tile, MapTileDirection.UL), 0, true) == 0)
                {
                    if (IsGem(GetNeighborMapTile(tile, MapTileDirection.UL)) || IsDelivery(GetNeighborMapTile(tile, MapTileDirection.UL)))
                    {
                        if (GetLock(GetNeighborMapTile(tile, MapTileDirection.UL)) == null
                            && PossibleCrossCheck(tile, GetNeighborMapTile(tile, MapTileDirection.UL), GetNeighborMapTile(tile, MapTileDirection.L)) && GetNeighborMapTile(tile, MapTileDirection.UL) != null)
                        {
                            tileList.Add(GetNeighborMapTile(tile, MapTileDirection.UL));
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Decides whether a diagonal slide from drop into original is allowed, where tile is the
    /// straight upstream neighbour of original. It is allowed outright when neither tile has a
    /// feeder upstream and drop's ReverseDirection equals original's Direction. Otherwise, a
    /// missing straight neighbour allows it, an empty one forbids it, and an obstacle or growing
    /// block allows it. A lock allows it only when those directions match or drop's
    /// ReverseDirection is DONTILE. A locked but empty straight neighbour is forbidden, because the
    /// empty test comes first.
    /// </summary>
    private bool PossibleCrossCheck(MapTile original, MapTile drop, MapTile tile)
    {
        if (GetEnableReverseDirectionCheck(original) && GetEnableReverseDirectionCheck(drop, true) && original.Direction == drop.ReverseDirection)
        {
            return true;
        }

        if (tile == null)
        {
            return true;
        }

        if (tile.Block == null)
        {
            return false;
        }

        if (tile.Block.BlockType == BlockType.OBSTACLE || tile.Block.BlockType == BlockType.GROWING ||(tile.Lock != null && (original.Direction == drop.ReverseDirection ||  drop.ReverseDirection == BlockDirection.DONTILE)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike the public overload, this takes the direction as an argument instead of reading it
    /// from the tile. NONE counts as DOWN, and other values give null.
    /// </summary>
    private MapTile GetDirectionTile(MapTile tile, BlockDirection dir, int pos)
    {
        MapTile directionTile = null;

        switch (dir)
        {
            case BlockDirection.NONE:
            case BlockDirection.DOWN:
                directionTile = GetNeighborMapTile(tile, MapTileDirection.D);
                break;
            case BlockDirection.UP:
                directionTile = GetNeighborMapTile(tile, MapTileDirection.U);
                break;
            case BlockDirection.LEFT:
                directionTile = GetNeighborMapTile(tile, MapTileDirection.L);
                break;
            case BlockDirection.RIGHT:
                directionTile = GetNeighborMapTile(tile, MapTileDirection.R);
                break;
        }
        return directionTile;
    }

    /// <summary>
    /// True only when the board has settled. No tile on an M1 or M3 path can still receive or drop
    /// a gem, no block is in a non-idle state, and no current-map tile forms a match. In addition,
    /// no gathered diagonal candidate holds a gem, and waitingBlockList is empty. Any single
    /// finding returns false at once.
    /// </summary>
    private bool EndMatchingCheck()
    {
        List<MapTile> mapTileList = new List<MapTile>();

        foreach (MapTile tile in activeMapTileList)
        {
            if (tile == null)
            {
                continue;
            }

            if (tile.Code.Substring(0, 2) != "M1" && tile.Code.Substring(0, 2) != "M3")
            {
                continue;
            }

            // An empty tile is unsettled if gems can still reach it. Its diagonal candidates are
            // gathered now and judged after the loop. Its teleport entrance is checked for a gem,
            // a delivery block or upstream supply, and an empty M11 tile counts as unsettled by
            // itself.
            if (tile.Block == null)
            {
                GetCrossDirectionTile(tile, 1, -1, ref mapTileList);

                if (tile.TeleportIndex >= 1)
                {
                    MapTile tpTile = teleportTileList.Find(x => x.TeleportIndex == tile.TeleportIndex && x.TeleportOrder == tile.TeleportOrder - 1);
                    if (tpTile != null)
                    {
                        if (IsGem(tpTile) || IsDelivery(tpTile))
                        {
                            return false;
                        }

                        if (PossibleReverseDropGemCount(tpTile, 0) >= 1)
                        {
                            // The count is computed a second time only for the log.
                            Debug.Log(PossibleReverseDropGemCount(tpTile));
                            return false;
                        }
                    }
                }

                if (tile.Code == "M11")
                {
                    return false;
                }


            }
            else
            {
                // A filled tile is unsettled if its block can still move along its
                // ReverseDirection route, is in any GemState other than NONE, or, on the current
                // map, still forms a match according to CheckingMapTileMatching.
                if (PossibleDropGemCount(tile, 0, true) >= 1)
                {
                    return false;
                }

                if (tile.Block.GemState != GemState.NONE)
                {
                    return false;
                }

                if (IsCurrentMapGem(tile))
                {
                    if (CheckingMapTileMatching(tile, false))
                    {
                        return false;
                    }
                }

            }
        }

        // Diagonal candidates from every empty tile are judged together here, and any candidate
        // still holding a gem means a slide is pending.
        for (int i = 0; i < mapTileList.Count; i++)
        {
            if (mapTileList[i].Block != null && IsGem(mapTileList[i].Block))
            {
                return false;
            }
        }


        // Even when no tile can move, blocks queued in waitingBlockList keep the board from
        // counting as settled.
        if(waitingBlockList.Count > 0)
        {
            return false;
        }


        return true;
    }
    #endregion
}
