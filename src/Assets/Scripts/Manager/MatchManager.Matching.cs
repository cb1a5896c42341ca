using System.Collections.Generic;
using UnityEngine;

public partial class MatchManager : Singleton<MatchManager>
{
    #region Matching
    /// <summary>
    /// 블럭 기준 왼쪽 l, 오른쪽 r, 위 u, 아래 d 칸이 같은 색 잼인지 확인
    /// 하나라도 아니면 3개 미만의 리스트를 돌려준다.
    /// </summary>
    List<MapTile> FindMatchingGem(Block block, int l, int r, int u, int d)
    {
        // Any failure returns an empty list, never a partial one, so Count alone tells the result.
        // On success the list holds 1 + l + r + u + d tiles, with the block's own tile first.
        List<MapTile> matching = new List<MapTile>();

        if (!IsMatchingGem(block) || !IsCurrentMapGem(block.Parent))
        {
            return matching;
        }

        matching.Add(block.Parent);

        // l and r run along Y, u and d along X.
        if (!AddMatchingLine(block, 0, -1, l, matching) || !AddMatchingLine(block, 0, 1, r, matching) || !AddMatchingLine(block, -1, 0, u, matching)
            || !AddMatchingLine(block, 1, 0, d, matching))
        {
            return new List<MapTile>();
        }

        return matching;
    }

    /// <summary>
    /// 가능한 이동 찾기. pattern 의 (x, y) 는 블럭 위치로부터의 (행, 열) 거리,
    /// z == 1 은 블럭이 옮겨갈 칸, z == 0 은 같은 색이어야 하는 칸
    /// </summary>
    List<MapTile> FindMatchingGemEx(Block block, Vector3Int[] pattern)
    {
        // Any pos.z other than 1 is a must-match tile. Example: a block at (3,3) with pattern
        // (0,1,1), (1,1,0), (2,1,0) moves to (3,4) and needs its color at (4,4) and (5,4). The
        // result holds (3,3), (4,4) and (5,4), never the z == 1 tile.
        List<MapTile> matching = new List<MapTile>();

        if (!IsMatchingGem(block) || !IsMove(block.Parent) || block.GemState != GemState.NORMAL || !IsCurrentMapGem(block.Parent))
        {
            return matching;
        }

        matching.Add(block.Parent);

        foreach (Vector3Int pos in pattern)
        {
            MapTile tile = GetMapTile(block.Parent.X + pos.x, block.Parent.Y + pos.y);

            if (pos.z == 1)
            {
                // The tile swapped with must be a movable NORMAL gem or a delivery block.
                if (!IsCurrentMapGem(tile) || tile.Block == null || !IsMove(tile) || tile.Block.GemState != GemState.NORMAL
                    || (!IsGem(tile.Block) && !IsDelivery(tile.Block)))
                {
                    return new List<MapTile>();
                }
            }
            else if (!AddMatchingGem(block, block.Parent.X + pos.x, block.Parent.Y + pos.y, matching))
            {
                return new List<MapTile>();
            }
        }

        return matching;
    }

    // 색이 있는 잼 (레인보우 제외)
    bool IsMatchingGem(Block block)
    {
        return IsGem(block) && block.Parent != null && block.GemColor != GemColor.NONE && block.Code != "G50";
    }

    bool AddMatchingGem(Block block, int x, int y, List<MapTile> matching)
    {
        MapTile tile = GetMapTile(x, y);

        if (!IsCurrentMapGem(tile) || !IsMatchingGem(tile.Block) || tile.Block.GemColor != block.GemColor || tile.Block.GemState != GemState.NORMAL)
        {
            return false;
        }
        // Chain locks still allow matching; any other lock prevents it.
        if (tile.Lock != null && tile.Lock.LockType != LockType.CHAIN)
        {
            return false;
        }

        matching.Add(tile);
        return true;
    }

    // 한 방향으로 count 칸까지 같은 색 잼을 더한다 (중간에 끊기면 false)
    bool AddMatchingLine(Block block, int dx, int dy, int count, List<MapTile> matching)
    {
        // Stops at the first non-matching tile. Tiles added before it stay in the list, and
        // GetMatchingLine relies on that.
        for (int i = 1; i <= count; i++)
        {
            if (!AddMatchingGem(block, block.Parent.X + dx * i, block.Parent.Y + dy * i, matching)) return false;
        }
        return true;
    }

    // 한 방향으로 같은 색 잼이 이어진 칸들
    List<MapTile> GetMatchingLine(Block block, int dx, int dy)
    {
        List<MapTile> line = new List<MapTile>();
        // int.MaxValue means "until the first tile that does not match". The block's own tile is
        // not included.
        AddMatchingLine(block, dx, dy, int.MaxValue, line);
        return line;
    }

    /// <summary>
    /// 4개 이상 일직선, L/T 모양 매칭이면 특수잼을 만든다.
    /// 가로 4개 : G2 (GH), 세로 4개 : G3 (GV), L/T : G4 (GB), 5개 이상 : G50
    /// </summary>
    bool SpecialMatching(Block block, bool isChecking)
    {
        if (!IsMatchingGem(block) || !IsCurrentMapGem(block.Parent))
        {
            return false;
        }

        // row and col exclude the centre, so row.Count 3 is a line of 4 and row.Count 4 is a line
        // of 5.
        List<MapTile> row = GetMatchingLine(block, 0, -1);
        row.AddRange(GetMatchingLine(block, 0, 1));
        List<MapTile> col = GetMatchingLine(block, -1, 0);
        col.AddRange(GetMatchingLine(block, 1, 0));

        string code;
        ScoreType scoreType;
        List<MapTile> matching = new List<MapTile>();

        // Five in a line is checked first, so an L or T that also holds five in a line gives a
        // rainbow.
        if (row.Count >= 4 || col.Count >= 4)
        {
            code = "G50";
            scoreType = ScoreType.RAINBOW;
        }
        else if (row.Count >= 2 && col.Count >= 2)
        {
            // The color number is appended; color 3 gives "G43".
            code = "G4" + (int)block.GemColor;
            scoreType = ScoreType.BOMB;
        }
        else if (row.Count == 3)
        {
            code = "G2" + (int)block.GemColor;
            scoreType = ScoreType.LINE;
        }
        else if (col.Count == 3)
        {
            code = "G3" + (int)block.GemColor;
            scoreType = ScoreType.LINE;
        }
        else
        {
            return false;
        }

        // isChecking only asks whether a special would be made. Nothing is changed, and the state
        // check below is skipped.
        if (isChecking)
        {
            return true;
        }

        if (block.GemState != GemState.NORMAL)
        {
            return false;
        }

        // A side with a single neighbour is not part of the shape and is left alone.
        if (row.Count >= 2) matching.AddRange(row);
        if (col.Count >= 2) matching.AddRange(col);

        MapTile center = block.Parent;
        bool isGoldTile = UseGoldTile(center);
        foreach (var tile in matching)
        {
            isGoldTile |= UseGoldTile(tile);
            if (IsAbilityGem(tile.Block))
            {
                isGoldTile |= UseGoldTileAbility(tile);
            }
        }

        Singleton<AudioManager>.Instance.PlaySound("3match", false, 1f);
        foreach (var tile in matching)
        {
            if (tile.Lock == null)
                Burst(tile, isGoldTile, 0.4f, true, ScoreType.NORMAL, true);
            else
                AbilityBurst(tile, isGoldTile, 0.4f, true, ScoreType.NORMAL, true);
        }

        // An ability gem at the centre fires instead of being turned into the new special.
        if (IsAbilityGem(block))
        {
            Burst(center, isGoldTile, 0.4f, true, ScoreType.NORMAL, true);
        }
        else
        {
            center.Damaged(isGoldTile, 0.4f, false);
            ThreeMatchUI.Instance.MissionUpdate(block.Code, LevelType.JEWEL);
            SetChangeBlock(center, code, true);
            center.Block.Ininialize(GemState.NORMAL, GemBurst.NONE);
            GetScore(center, scoreType);
        }

        if (soundCombo >= 1)
            Singleton<AudioManager>.Instance.PlaySound(string.Format("combo{0}", soundCombo >= 9 ? 8 : soundCombo), false, 1f);

        return true;
    }

    /// <summary>
    /// 특수잼끼리, 레인보우와 잼을 바꿨을때의 합체 능력
    /// </summary>
    void SpecialSwapMatching(MapTile mainParent, MapTile targetParent)
    {
        Block host = targetParent.Block;
        Block partner = mainParent.Block;
        bool isGoldTile = UseGoldTile(mainParent) | UseGoldTile(targetParent);

        // 폭탄이 있으면 폭탄, 아니면 레인보우가 능력을 쓴다
        if ((partner.Code.Substring(0, 2) == "G4" && host.Code.Substring(0, 2) != "G4")
            || (partner.Code == "G50" && host.Code.Substring(0, 2) != "G4" && host.Code != "G50"))
        {
            // Swapping both the tile links and the parent links puts the host on targetParent,
            // where every ability below runs. The priority is bomb, then rainbow.
            host = mainParent.Block;
            partner = targetParent.Block;
            targetParent.Block = host;
            host.Parent = targetParent;
            mainParent.Block = partner;
            partner.Parent = mainParent;
        }

        string hostCode = host.Code.Substring(0, 2);
        string partnerCode = partner.Code.Substring(0, 2);

        // A rainbow with any non-rainbow clears the partner's color and returns before mainParent
        // is burst.
        if (hostCode == "G5" && partnerCode != "G5")
        {
            StartCoroutine(CoAbilityRainbowGem(targetParent, partner.GemColor, partner.Code, isGoldTile));
            return;
        }

        AbilityBurst(mainParent, isGoldTile, Constants.BLOCK_DESTROY_TIME, true, ScoreType.NORMAL, true);

        // Covers two rainbows, bomb with bomb, bomb with rainbow and bomb with line. Anything left
        // is two line gems.
        if (hostCode == "G5")
            StartCoroutine(BurstAbility(targetParent, false, isGoldTile));
        else if (hostCode == "G4" && partnerCode == "G4")
            StartCoroutine(CoAbilityDoubleBombGem(targetParent, isGoldTile, true));
        else if (hostCode == "G4" && partnerCode == "G5")
            StartCoroutine(CoAbilityRainbowBombGem(targetParent, isGoldTile));
        else if (hostCode == "G4")
            StartCoroutine(CoAbilityCrossBombGem(targetParent, isGoldTile, true, true));
        else
            StartCoroutine(CoAbilityCrossGem(targetParent, isGoldTile));
    }

    /// <summary> 일반 매칭 없이 처리되는 교환인지 (특수잼 합체) </summary>
    bool SwapSpecialBlockCompare(Block a, Block b)
    {
        // A rainbow combines with any gem; other specials combine only with another ability gem.
        return (IsAbilityGem(a) && IsAbilityGem(b)) || (a.Code == "G50" && IsGem(b)) || (b.Code == "G50" && IsGem(a));
    }

    /// <summary>
    /// 더블 레인보우: tile 에서 dir 쪽에 있는 잼들 (경계선 위의 잼은 한쪽에만 들어간다)
    /// </summary>
    List<Block> FindRainBowSub(MapTile tile, Vector3 dir)
    {
        List<Block> blockList = new List<Block>();

        foreach (MapTile map in activeMapTileList)
        {
            if (map == tile || !IsGem(map) || !IsCurrentMapGem(map))
                continue;
            if (map.Block.GemState != GemState.NORMAL && map.Block.GemState != GemState.DRAW)
                continue;

            Vector3 offset = map.transform.localPosition - tile.transform.localPosition;
            float dot = offset.x * dir.x + offset.y * dir.y;
            float side = offset.x * dir.y - offset.y * dir.x;
            // Ties on the dividing line go by the sign of side, so calls with dir and -dir split
            // the gems with none counted twice. With dir (1,0), a gem straight above (offset
            // (0,1)) has dot 0 and side -1, so it falls into the -dir half.
            if (dot > 0 || (dot == 0 && side > 0))
            {
                blockList.Add(map.Block);
            }
        }
        return blockList;
    }

    Vector3 GetTilePos(MapTile tile)
    {
        return tile.transform.localPosition;
    }
    #endregion
}
