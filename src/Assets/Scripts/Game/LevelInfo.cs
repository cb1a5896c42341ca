/*
 * Holds one level's settings and its 36 by 36 board of MapTile cells. A LevelInfoBuilder that is
 * handed this instance fills them in. SetLevelInfo resets every field to defaults and creates the
 * builder, lets it load the level, then drops it. PrintLevelInfo dumps the fields and the board to
 * the Unity log as a debugging aid.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A gem goal: the gem code and how many of it must be collected.
/// </summary>
public class CollectGem
{
    public string Code;
    public int GoalCount;
}

public class LevelInfo : MonoBehaviour
{
    public int LevelTurn;                                   // 레벨의 제한 턴 수
    public List<GemColor> GemColorInUse;                   // 레벨에 사용중인 젬 색상 리스트
    public LevelType LevelType;                             // 레벨타입(스코어, 젬, 장애물)
    public int ClearScore;                                  // 단일 스테이지의 목표 스코어
    public List<CollectGem> CollectGemList;                // 수집해야하는 젬 목록
    public List<int> MapIndexList;                         // 랜덤 스폰되는 젬들의 스폰 순서
    /// <summary>
    /// Indexed [y, x]; a null cell means the board has no tile there.
    /// </summary>
    public MapTile[,] MapTiles;                            // 보드의 구성정보
    /// <summary>
    /// Exists only during SetLevelInfo and is set to null after loading.
    /// </summary>
    private LevelInfoBuilder LevelInfoBuilder;

    // 현재 스테이지 정보 초기화. true값이 반환되면 정상로드
    public bool SetLevelInfo(int Level)
    {
        bool result = false;
        // Resets first, so fields from a previously loaded level never carry over into the new
        // one.
        Initialize();
        result = LevelInfoBuilder.LoadLevelInfo(Level);
        LevelInfoBuilder = null;
        return result;
    }

    // 정보 초기화
    private void Initialize()
    {
        LevelTurn = 0;
        GemColorInUse = new List<GemColor>();
        LevelType = LevelType.SCORE;
        ClearScore = 0;
        CollectGemList = new List<CollectGem>();
        MapIndexList = new List<int>();
        // All cells start null until the builder places tiles.
        MapTiles = new MapTile[36, 36];
        // The builder receives this instance, which is how it reaches the fields above.
        LevelInfoBuilder = new LevelInfoBuilder(this);
    }

    // 현재 스테이지 정보를 디버그로 출력(디버깅용)
    public void PrintLevelInfo()
    {
        string result = string.Empty;

        result += "LevelTurn: " + this.LevelTurn + "\r\n";
        result += "GemColorInUse: " + (string.Join(", ", (new List<GemColor>(GemColorInUse)).ConvertAll(i => i.ToString()).ToArray())) + "\r\n";
        result += "LevelType: " + this.LevelType + "\r\n";
        result += "ClearScore: " + this.ClearScore + "\r\n";

        foreach (CollectGem j in CollectGemList)
            result += "CollectGem: " + j.Code + "(" + j.GoalCount + ")" + "\r\n";
        result += "MapOrderList: " + (string.Join(", ", (new List<int>(MapIndexList)).ConvertAll(i => i.ToString()).ToArray())) + "\r\n";

        result += "--------------------------------------------------------------------------------------------------------------------------\r\n";
        result += "MapTileList: " + "\r\n";
        // Tile layout grid: "o" for a tile and "x" for an empty cell, one row of y per line.
        for (int y = 0; y < 36; y++)
        {
            for (int x = 0; x < 36; x++)
                result += MapTiles[y, x] != null ? "o " : "x ";
            result += "\r\n";
        }

        result += "--------------------------------------------------------------------------------------------------------------------------\r\n";
        result += "Objects: " + "\r\n";
        for (int y = 0; y < 36; y++)
        {
            for (int x = 0; x < 36; x++)
            {
                if (MapTiles[y, x] != null)
                {
                    if (MapTiles[y, x].Block != null)
                    {
                        // The block code's third character, index 2, picks a rich-text color; for
                        // example, a code whose third character is "3" prints in aqua. Codes
                        // shorter than three characters make Substring throw.
                        if (MapTiles[y, x].Block.Code.Substring(2, 1) == "0")
                            result += "<color=red>";
                        else if (MapTiles[y, x].Block.Code.Substring(2, 1) == "1")
                            result += "<color=yellow>";
                        else if (MapTiles[y, x].Block.Code.Substring(2, 1) == "2")
                            result += "<color=pink>";
                        else if (MapTiles[y, x].Block.Code.Substring(2, 1) == "3")
                            result += "<color=aqua>";
                        else if (MapTiles[y, x].Block.Code.Substring(2, 1) == "4")
                            result += "<color=magenta>";
                        else if (MapTiles[y, x].Block.Code.Substring(2, 1) == "5")
                            result += "<color=white>";
                        result += MapTiles[y, x].Block.Code + "</color> ";
                    }
                    else
                        result += "XxX ";
                }
                else
                    result += "XxX ";
            }
            result += "\r\n";
        }
        Debug.Log(result);
    }
}
