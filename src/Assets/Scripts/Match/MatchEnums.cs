public enum ScoreType
{
    NONE,
    NORMAL,
    ABILITY,
    LINE,
    BOMB,
    RAINBOW,
}

/// <summary> 자동매칭 우선순위 (큰 값이 우선) </summary>
public enum GemMatchType
{
    NORMAL,
    GH,
    GV,
    GB,
    RAINBOW,
}
