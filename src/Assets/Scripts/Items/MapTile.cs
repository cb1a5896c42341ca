/*
 * Models one grid cell that can hold a block, a lock and a floor tile, with links to up to eight
 * neighbors. Damaged is the entry point for a hit: it may first lay a gold tile, then a lock
 * absorbs the hit if present; otherwise a gem is queued for removal, its first four neighbors are
 * damaged and the floor tile below is cleared, while obstacle blocks step down in strength. Piece
 * codes are parsed by position, the third character being a digit count or strength, and weakened
 * pieces are swapped for the pooled prefab with the lower number.
 */
using UnityEngine;

[System.Serializable]
public class NeighborMapTile
{
    public MapTileDirection direction;
    public MapTile tile;

    public NeighborMapTile(MapTileDirection _direction, MapTile _tile)
    {
        direction = _direction;
        tile = _tile;
    }
}

public class MapTile : MonoBehaviour
{
    [Space(5)]
    [Header("[맵타일타입]")]
    public MapTileType MapTileType;

    public int X;                   // 행 (아래로 증가)
    public int Y;                   // 열 (오른쪽으로 증가)
    public int MapIndex;            // 9x9 맵 인덱스
    public int RelativeY;

    public Block Block;
    public Lock Lock;
    public Tile Tile;

    /// <summary> 블럭이 떨어지는 방향 </summary>
    public BlockDirection Direction;
    /// <summary> 이 타일로 블럭을 떨어뜨려주는 타일의 방향 (없으면 DONTILE) </summary>
    public BlockDirection ReverseDirection;

    public int TeleportIndex;
    public int TeleportOrder;

    /// <summary>
    /// Entries may be null; DamageNeighbor reads only the first four.
    /// </summary>
    public NeighborMapTile[] NeighborMapTile = new NeighborMapTile[8];

    private string Code_ = string.Empty;

    public string Code
    {
        get { return Code_; }
        set { Code_ = value; }
    }

    /// <summary> 풀에서 꺼낸 타일을 새 레벨용으로 초기화 </summary>
    public void Initialize()
    {
        // Only the tile coded M11 becomes a spawn point; every other code resets to NORMAL.
        MapTileType = Code == "M11" ? MapTileType.SPAWNABLE : MapTileType.NORMAL;
        Block = null;
        Lock = null;
        Tile = null;
        Direction = BlockDirection.NONE;
        ReverseDirection = BlockDirection.DONTILE;
        TeleportIndex = 0;
        TeleportOrder = 0;
        NeighborMapTile = new NeighborMapTile[8];
    }

    /// <summary> 블럭 터지는 이펙트 </summary>
    public void BreakAnimation()
    {
        // The effect sits at the tile's position, offset by -12 on z.
        Effect effect = Singleton<MatchManager>.Instance.CreateObject<Effect>(ObjectPoolType.EFFECTS, "leaf_out", true, transform.localPosition - Vector3.forward * 12f);
        effect.Initialize();
    }

    /// <summary> 매칭, 어빌리티, 아이템으로 이 타일이 맞았을때 </summary>
    public void Damaged(bool isGoldTile, float burstTime, bool isDamaged)
    {
        // A gold fill happens even when isDamaged is false.
        if (isGoldTile)
        {
            FillGoldTile();
        }

        if (!isDamaged)
        {
            return;
        }

        // 락이 먼저 맞고, 락 아래의 블럭은 그대로 남는다
        if (Lock != null)
        {
            // A protected gem under the lock goes back to NORMAL, so it can be hit again once the
            // lock is gone.
            DamageLock(1);
            if (Block != null && Block.GemState == GemState.PROTECTED)
            {
                Block.GemState = GemState.NORMAL;
            }
            return;
        }

        if (Block == null)
        {
            return;
        }

        switch (Block.BlockType)
        {
            case BlockType.GEM:
                if (Block.GemState != GemState.DESTROYED && Block.GemState != GemState.PROTECTED)
                {
                    BreakAnimation();
                    // The gem turns PROTECTED now and leaves the tile after burstTime seconds
                    // through Block.Disible.
                    Block.Disible(burstTime);
                    DamageNeighbor();
                }
                // The floor tile is hit even when the gem was already protected or destroyed.
                DamageTile();
                break;
            case BlockType.OBSTACLE:
            case BlockType.GROWING:
                DamageObstacle();
                break;
        }
    }

    /// <summary> 황금타일 채우기 (이미 있으면 무시) </summary>
    public void FillGoldTile()
    {
        // Only M1-prefixed tiles take gold, and Code needs at least two characters for Substring.
        // An existing tile, a lock, or an obstacle or growing block prevents the fill.
        if (Code.Substring(0, 2) != "M1" || Tile != null || Lock != null)
        {
            return;
        }
        if (Block != null && (Block.BlockType == BlockType.OBSTACLE || Block.BlockType == BlockType.GROWING))
        {
            return;
        }

        Tile = Singleton<MatchManager>.Instance.CreateObject<Tile>(ObjectPoolType.TILES, "T30", true, new Vector3(transform.localPosition.x, transform.localPosition.y, -1f));
        Tile.Parent = this;
        ThreeMatchUI.Instance.MissionUpdate(Tile.Code, LevelType.GOLD_TILE);
    }

    public void BreakLock(bool all)
    {
        if (Lock == null)
        {
            return;
        }

        Singleton<ObjectPoolManager>.Instance.Locks.Return(Lock.gameObject);
        Lock = null;
        BreakAnimation();

        // An artifact freed from its lock is reported to MatchManager.
        if (Block != null && Block.BlockType == BlockType.ARTIFACT)
        {
            Singleton<MatchManager>.Instance.FindArtifact(Block);
        }
    }

    public void BreakObstacle(bool all)
    {
        // Growing blocks are not removed here, only obstacles.
        if (Block == null || Block.BlockType != BlockType.OBSTACLE)
        {
            return;
        }

        RemoveBlock();
    }

    /// <summary> 블럭을 터뜨리고 풀로 돌려보낸다 </summary>
    void RemoveBlock()
    {
        BreakAnimation();
        // Block must be non-null; it is unlinked before pooling so the pooled object keeps no tile
        // reference.
        Block.Parent = null;
        Singleton<ObjectPoolManager>.Instance.Blocks.Return(Block.gameObject);
        Block = null;
    }

    /// <summary> 보물상자(L2x) 카운트 감소, 0 이면 열린다 </summary>
    public void BreakTrasureCount(int count)
    {
        DamageLock(count);
    }

    void DamageLock(int count)
    {
        if (Lock.LockType == LockType.CHAIN)
        {
            BreakLock(true);
            return;
        }

        // The third character of the lock code is its remaining count: L23 hit once leaves 2 and
        // becomes L22, while a hit of 3 or more breaks it.
        int remain = int.Parse(Lock.Code.Substring(2, 1)) - count;
        if (remain <= 0)
        {
            BreakLock(true);
            return;
        }

        Lock box = Singleton<MatchManager>.Instance.CreateObject<Lock>(ObjectPoolType.LOCKS, "L2" + remain, true, Lock.transform.localPosition);
        Singleton<ObjectPoolManager>.Instance.Locks.Return(Lock.gameObject);
        // Code is set now rather than left to Lock.Start, which runs only once per object and not
        // before this method returns.
        box.Code = box.name;
        box.Parent = this;
        Lock = box;
    }

    void DamageObstacle()
    {
        string kind = Block.Code.Substring(0, 2);
        // Strength is the third character: O12 is removed and replaced by O11 at z -2, while O10
        // is removed with nothing in its place.
        int strength = int.Parse(Block.Code.Substring(2, 1));

        // Only the O2 kind counts toward the extra-block mission and sets increaseCheck.
        if (kind == "O2")
        {
            ThreeMatchUI.Instance.MissionUpdate(Block.Code, LevelType.EXT_BLOCK);
            Singleton<MatchManager>.Instance.increaseCheck = true;
        }

        RemoveBlock();

        if (strength > 0)
        {
            Block = Singleton<MatchManager>.Instance.CreateObject<Block>(ObjectPoolType.BLOCKS, kind + (strength - 1), true, new Vector3(transform.localPosition.x, transform.localPosition.y, -2f));
            Block.Parent = this;
            Block.Ininialize(GemState.NORMAL, GemBurst.NONE);
        }
    }

    // 블럭 아래의 바닥타일
    void DamageTile()
    {
        if (Tile == null)
        {
            return;
        }

        // Only MULTI and GROWING floor tiles are cleared; any other type is left in place.
        switch (Tile.TileType)
        {
            case TileType.MULTI:
                ThreeMatchUI.Instance.MissionUpdate(Tile.Code, LevelType.STONE_TILE);
                break;
            case TileType.GROWING:
                ThreeMatchUI.Instance.MissionUpdate(Tile.Code, LevelType.ICE_TILE);
                Singleton<MatchManager>.Instance.increaseCheck = true;
                break;
            default:
                return;
        }

        Singleton<ObjectPoolManager>.Instance.Tiles.Return(Tile.gameObject);
        Tile.Parent = null;
        Tile = null;
    }

    // 매칭된 잼 옆의 장애물과 보물상자도 맞는다
    void DamageNeighbor()
    {
        for (int i = 0; i < 4; i++)
        {
            MapTile neighbor = NeighborMapTile[i] == null ? null : NeighborMapTile[i].tile;
            // Neighbors for which IsCurrentMapGem returns false are skipped.
            if (neighbor == null || !Singleton<MatchManager>.Instance.IsCurrentMapGem(neighbor))
            {
                continue;
            }

            // Box locks lose one count; chain locks on neighbors are untouched, and obstacles
            // under any lock are spared.
            if (neighbor.Lock != null && neighbor.Lock.LockType == LockType.BOX)
            {
                neighbor.DamageLock(1);
            }
            else if (neighbor.Lock == null && neighbor.Block != null
                && (neighbor.Block.BlockType == BlockType.OBSTACLE || neighbor.Block.BlockType == BlockType.GROWING))
            {
                neighbor.DamageObstacle();
            }
        }
    }
}
