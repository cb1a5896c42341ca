/// <summary> 부엉이 미션 종류 (EVENT_M_DATA 의 EMISSION_TYPE) </summary>
public enum EventSubType
{
    COMBO,
    JEWEL,
    LINE,
}

/// <summary> 부엉이 미션이 나오는 레벨타입 (LevelType 의 이름 전부) </summary>
public enum EventMissionType
{
    SCORE,
    SKILL_JEWEL,
    JEWEL,
    STONE_TILE,
    ICE_TILE,
    GOLD_TILE,
    EXT_BLOCK,
    GOLD_CUP,
    CROWN,
}

/// <summary> 부엉이 미션 성공 효과 (EVENT_M_DATA 의 EFFECT_TYPE) </summary>
public enum EventEffectType
{
    ADD_TURN,
    CLEAR_JEWEL,
    MAKE_SKILLJEWEL,
    CLEAR_CUP,
    BREAK_CROWNBOX,
}
