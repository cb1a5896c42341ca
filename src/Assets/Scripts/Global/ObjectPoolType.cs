/// <summary>
/// One value per object pool, each for a kind of pooled object.
/// </summary>
public enum ObjectPoolType
{
    MAPTILES,
    BLOCKS,
    TILES,
    LOCKS,
    SPINES,
    EFFECTS,
    GRAVITYS,
    UI,
    MASK,
}
