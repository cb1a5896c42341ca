/*
 * Holds one candidate match and answers checks about it through MatchManager lookups. A match is
 * made of the tiles in tile, a gem match type, a main tile and a target tile. GetTarget must run
 * before UseTile, PossibleGoldTile, UseObstacle or UseLock, because each of those reads target.
 * Each check scans the target together with the group's tiles and returns on the first hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutoMatch
{
    public List<MapTile> tile = new List<MapTile>();

    public GemMatchType type;
    public MapTile main;
    public MapTile target;

    /// <summary>
    /// 어빌리티 사용여부를 체크합니다.
    /// </summary>
    public bool UseAbility()
    {
        return tile.Find(x => Singleton<MatchManager>.Instance.IsAbilityGem(x.Block)) || Singleton<MatchManager>.Instance.IsAbilityGem(main.Block);
    }

    public bool UseAbility(string code)
    {
        // Compares the first two characters of each block code in the group with code; main and
        // target are not checked.
        return tile.Find(x => x.Block.Code.Substring(0, 2) == code);
    }

    /// <summary>
    /// Target is the neighbour of tile[0] in direction dir, so tile must hold at least one entry.
    /// </summary>
    public void GetTarget(MapTileDirection dir) => target = Singleton<MatchManager>.Instance.GetNeighborMapTile(tile[0], dir);

    public bool UseTile(TileType type)
    {
        if (target.Tile != null)
        {
            if (target.Tile.TileType == type)
            {
                return true;
            }
        }

        for(int i = 0; i < tile.Count; ++i)
        {
            if (tile[i].Tile == null) continue;
            if (tile[i].Tile.TileType == type)
            {
                return true;
            }
        }

        return false;
    }

    public bool PossibleGoldTile()
    {
        int targetTileCount = 0;

        // Gold tiles are counted over target plus the group, and an ability gem on any of them
        // returns true at once.
        if (Singleton<MatchManager>.Instance.UseGoldTile(target))
        {
            if (Singleton<MatchManager>.Instance.IsAbilityGem(target.Block))
            {
                return true;
            }
            targetTileCount++;
        }

        for(int i = 0; i < tile.Count; i++)
        {
            if (Singleton<MatchManager>.Instance.UseGoldTile(tile[i]))
            {
                if (Singleton<MatchManager>.Instance.IsAbilityGem(tile[i].Block))
                {
                    return true;
                }
                targetTileCount++;
            }
        }

        // With tile.Count 2 there are three tiles in all: three gold-tile hits give false, one or
        // two give true, and none gives false.
        if (targetTileCount >= tile.Count + 1)
        {
            return false;
        }
        else if(targetTileCount >= 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 장애물 사용여부를 체크합니다.
    /// </summary>
    public bool UseObstacle()
    {
        // Directions 0 to 3 are cast to MapTileDirection. For each direction, the neighbours of
        // target and of every group tile are checked for a block code starting with O1 or O2.
        for (int i = 0; i <= 3; ++i)
        {
            Block block = Singleton<MatchManager>.Instance.GetBlock(Singleton<MatchManager>.Instance.GetNeighborMapTile(target, (MapTileDirection)i));
            if (block != null)
            {
                if (block.Code.Substring(0, 2) == "O1" || block.Code.Substring(0, 2) == "O2")
                {
                    return true;
                }
            }

            for (int tileNumber = 0; tileNumber < tile.Count; ++tileNumber)
            {
                block = Singleton<MatchManager>.Instance.GetBlock(Singleton<MatchManager>.Instance.GetNeighborMapTile(tile[tileNumber], (MapTileDirection)i));
                if (block != null)
                {
                    if (block.Code.Substring(0, 2) == "O1" || block.Code.Substring(0, 2) == "O2")
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public int UseLock()
    {
        for (int i = 0; i <= 3; ++i)
        {
            Lock _lock = Singleton<MatchManager>.Instance.GetLock(Singleton<MatchManager>.Instance.GetNeighborMapTile(target, (MapTileDirection)i));
            if (_lock != null)
            {
                if (_lock.Code.Substring(0, 2) == "L2")
                {
                    // Returns the single digit after the L2 prefix, so a code of L23 gives 3; a
                    // result of 0 means no neighbouring L2 lock was found.
                    return int.Parse(_lock.Code.Substring(2, 1));
                }
            }

            for (int tileNumber = 0; tileNumber < tile.Count; ++tileNumber)
            {
                _lock = Singleton<MatchManager>.Instance.GetLock(Singleton<MatchManager>.Instance.GetNeighborMapTile(tile[tileNumber], (MapTileDirection)i));
                if (_lock != null)
                {
                    if (_lock.Code.Substring(0, 2) == "L2")
                    {
                        return int.Parse(_lock.Code.Substring(2, 1));
                    }
                }
            }
        }
        return 0;
    }
}
