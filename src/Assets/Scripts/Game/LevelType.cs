/// <summary> 레벨타입 (레벨파일의 LEVEL_TYPE, 미션 텍스트 129 ~ 137 순서) </summary>
public enum LevelType
{
    SCORE = 0,
    SKILL_JEWEL,
    JEWEL,
    STONE_TILE,
    ICE_TILE,
    GOLD_TILE,
    EXT_BLOCK,
    GOLD_CUP,
    CROWN,
}
