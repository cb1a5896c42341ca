/// <summary> 잼 색상 (값 = 코드의 숫자, G1c 의 c) </summary>
public enum GemColor
{
    RED = 0,
    YELLOW = 1,
    PINK = 2,
    AQUA = 3,
    MAGENTA = 4,
    WHITE = 5,
    NONE = 6,       // 레인보우(G50)와 잼이 아닌 블럭
}

/// <summary> 블럭 상태 (쉬고있는 블럭 NORMAL 은 NONE 과 같은 값) </summary>
public enum GemState
{
    NORMAL,
    NONE = NORMAL,
    DRAW,
    PROTECTED,
    PROTECTENORMAL,
    PROTECTEDRAW,
    DESTROYED,
}

public enum GemBurst
{
    NONE,
    BOMB,
}

public enum BlockType
{
    GEM,        // G
    OBSTACLE,   // O1
    GROWING,    // O2
    ARTIFACT,   // A20
    DELIVERY,   // A10
}

public enum LockType
{
    CHAIN,      // L1
    BOX,        // L2
}

public enum TileType
{
    MULTI,      // T1
    GROWING,    // T2
    GOLD,       // T3
}

public enum MapTileType
{
    NORMAL,
    SPAWNABLE,  // M11
}

public enum MapTileDirection
{
    U,
    D,
    L,
    R,
    UL,
    UR,
    DL,
    DR,
}

/// <summary> 블럭이 떨어지는 방향 (D01 ~ D04) </summary>
public enum BlockDirection
{
    DOWN = 0,
    UP = 1,
    LEFT = 2,
    RIGHT = 3,
    NONE,
    DONTILE,
}
