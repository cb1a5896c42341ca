/// <summary>
/// Declares GameState, one value per phase of play from loading to failure, and SceneState, one
/// value per scene.
/// </summary>
public enum GameState
{
    NONE = 0,
    LOADING,
    STARTING,
    MISSION,
    TUTORIAL,
    ITEMTUTORIAL,
    READY,
    GEM_SELECTING,
    GEM_SWAPPING,
    SURFFLE,
    MATCH_CHECK,
    MAP_MOVING,
    BONUSTIME,
    CLEARED,
    FAILED,
    CONTINUE,
    USEITEM,
}

public enum SceneState
{
    PROLOGUE,
    TITLE,
    WORLDMAP,
    THREEMATCH,
}
