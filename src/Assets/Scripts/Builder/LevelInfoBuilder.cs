/*
 * Reads a level's text resource and fills a shared LevelInfo with the turn count, colors in play,
 * level type, clear score and collection goals, then builds the grid of map tiles with their
 * blocks, locks, tiles, teleport data and directions. LoadLevelInfo finds the resource by level
 * number and hands its text to BuildGameData, which walks the lines once and branches on each
 * line's prefix. Grid lines find their map segment through MapIndexList and place pooled objects
 * into LevelInfo.MapTiles. So the file must list MAP_ lines before the data lines that refer to
 * them, and MAPTILE_DATA_ before the layers that need a map tile in a cell. Randomly colored gems
 * are then re-rolled by ReplaceMatchingGem so they do not complete a line of three.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds no state beyond the LevelInfo it writes into; every parsed value ends up there or on the
/// pooled objects it places.
/// </summary>
public class LevelInfoBuilder {

    /// <summary>
    /// Target of all parsing; its lists are appended to and never cleared here, so loading into a
    /// LevelInfo that already holds a level adds to that data instead of replacing it.
    /// </summary>
    public LevelInfo LevelInfo;

    public LevelInfoBuilder(LevelInfo LevelInfo_)
    {
        LevelInfo = LevelInfo_;
    }

    /// <summary>
    /// Returns false and logs when no TextAsset exists for the level, otherwise BuildGameData's
    /// result. The number is zero-padded to four digits, so level 7 loads from the Resources path
    /// Data/Level/0007.
    /// </summary>
    public bool LoadLevelInfo(int Level)
    {
        TextAsset LevelDataFile = Resources.Load("Data/Level/" + Level.ToString("D4")) as TextAsset;
        if (LevelDataFile == null)
        {
            Debug.Log("현재 레벨이 없습니다. " + Level + " 레벨");
            return false;
        }
        return BuildGameData(LevelDataFile.text);
    }

    /// <summary>
    /// Lines matching no prefix are ignored. Splitting is on \n only, so a trailing \r survives and
    /// is removed by the Trim on each value. A malformed number or missing field throws from
    /// int.Parse or array indexing instead of returning false, so the method only ever returns
    /// true.
    /// </summary>
    bool BuildGameData(string LevelDataString)
    {
        string[] Lines = LevelDataString.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < Lines.Length; i++)
        {
            if (Lines[i].StartsWith("LEVEL_TURN "))
            {
                string LevelTurn = Lines[i].Replace("LEVEL_TURN ", string.Empty).Trim();
                LevelInfo.LevelTurn = int.Parse(LevelTurn);
            }
            else if (Lines[i].StartsWith("GEM_COLOR_IN_USE "))
            {
                string GemColorInUse = Lines[i].Replace("GEM_COLOR_IN_USE ", string.Empty).Trim();
                // Each flag's position is a GemColor value: "1,0,1" adds colors 0 and 2. Empty
                // fields are dropped before indexing, so positions count only non-empty entries.
                string[] Splits = GemColorInUse.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < Splits.Length; j++)
                {
                    if (Splits[j] == "1") {
                        LevelInfo.GemColorInUse.Add((GemColor)j);
                    }
                }
            }
            else if (Lines[i].StartsWith("LEVEL_TYPE "))
            {
                string LevelType = Lines[i].Replace("LEVEL_TYPE ", string.Empty).Trim();
                // The parsed number is cast straight to LevelType with no range check.
                LevelInfo.LevelType = (LevelType)int.Parse(LevelType);
            }
            else if (Lines[i].StartsWith("CLEAR_SCORE "))
            {
                string ClearScore = Lines[i].Replace("CLEAR_SCORE ", string.Empty).Trim();
                LevelInfo.ClearScore = int.Parse(ClearScore);
            }
            else if (Lines[i].StartsWith("COLLECT_GEM_0 "))
            {
                string CollectGem_0 = Lines[i].Replace("COLLECT_GEM_0 ", string.Empty).Trim();
                // Expects "code,count" and reads only the first two fields, so "G11,20" gives Code
                // G11 and GoalCount 20; goals are appended in file order whichever of the three
                // prefixes they carry.
                string[] Splits = CollectGem_0.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                CollectGem collectGem = new CollectGem();

                collectGem.Code = Splits[0];
                collectGem.GoalCount = int.Parse(Splits[1]);
                LevelInfo.CollectGemList.Add(collectGem);
            }
            else if (Lines[i].StartsWith("COLLECT_GEM_1 "))
            {
                string CollectGem_0 = Lines[i].Replace("COLLECT_GEM_1 ", string.Empty).Trim();
                string[] Splits = CollectGem_0.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                CollectGem collectGem = new CollectGem();

                collectGem.Code = Splits[0];
                collectGem.GoalCount = int.Parse(Splits[1]);
                LevelInfo.CollectGemList.Add(collectGem);
            }
            else if (Lines[i].StartsWith("COLLECT_GEM_2 "))
            {
                string CollectGem_0 = Lines[i].Replace("COLLECT_GEM_2 ", string.Empty).Trim();
                string[] Splits = CollectGem_0.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                CollectGem collectGem = new CollectGem();

                collectGem.Code = Splits[0];
                collectGem.GoalCount = int.Parse(Splits[1]);
                LevelInfo.CollectGemList.Add(collectGem);
            }
            else if (Lines[i].StartsWith("MAP_"))
            {
                // The fourth character of MAPTILE_DATA_ is T, not an underscore, so this earlier
                // branch does not capture those lines.
                string MapString = Lines[i].Replace("MAP_", string.Empty).Trim();
                string[] Splits = MapString.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                // Only the token after the first space is kept. Its position in MapIndexList,
                // which is the order of MAP_ lines, is the segment number that later data lines
                // give as their first token.
                LevelInfo.MapIndexList.Add(int.Parse(Splits[1]));
            }
            else if (Lines[i].StartsWith("MAPTILE_DATA_"))
            {
                // Format: a segment number, a space, then one comma-separated code per cell of
                // that segment in row-major order.
                string mapTileData = Lines[i].Replace("MAPTILE_DATA_", string.Empty).Trim();
                string[] Splits = mapTileData.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                string[] TileCodeSplits = Splits[1].Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);

                // The segment number indexes MapIndexList, so the matching MAP_ line must appear
                // earlier in the file.
                int mapIndex = LevelInfo.MapIndexList[int.Parse(Splits[0])];
                
                // The map index is split by MAP_ROW into a segment row (quotient) and column
                // (remainder); with MAP_ROW 2, index 3 gives segment row 1, column 1.
                int MapStartPosX = mapIndex / Constants.MAP_ROW;
                int MapStartPosY = mapIndex % Constants.MAP_ROW;

                for (int j = 0; j < TileCodeSplits.Length; j++)
                {
                    // Cells coded M00 get no map tile and stay null in MapTiles, which every later
                    // layer and the neighbor checks treat as an absent cell.
                    if (TileCodeSplits[j] != "M00")
                    {
                        GameObject mapTile = Singleton<ObjectPoolManager>.Instance.MapTiles.Get(TileCodeSplits[j]);
                        mapTile.GetComponent<MapTile>().MapIndex = mapIndex;
                        // Cell j lands at row j / ROW and column j % ROW inside the segment,
                        // shifted by the segment origin; with ROW and COL both 9 and segment
                        // (1,1), j = 10 gives X = 1 + 9 = 10 and Y = 1 + 9 = 10.
                        int tempX = (j / Constants.ROW) + MapStartPosX * Constants.ROW;
                        int tempY = (j % Constants.ROW) + MapStartPosY * Constants.COL;
                        mapTile.GetComponent<MapTile>().X = tempX;
                        mapTile.GetComponent<MapTile>().Y = tempY;

                        // X grows downward and Y rightward from the origin position; tiles whose
                        // code starts with M2 are placed at z -3, all others at 0.
                        mapTile.transform.localPosition = new Vector3(
                            CustomUtils.GetOriginPosition().x + Constants.BLOCK_WIDTH * tempY,
                            CustomUtils.GetOriginPosition().y - Constants.BLOCK_HEIGHT * tempX,
                            TileCodeSplits[j].Substring(0,2) == "M2" ? -3 : 0);

                        // The tile is stored by grid position for later layers, and its Code is
                        // set before Initialize so Initialize runs with the code in place.
                        LevelInfo.MapTiles[tempX, tempY] = mapTile.GetComponent<MapTile>();
                        LevelInfo.MapTiles[tempX, tempY].Code = TileCodeSplits[j];
                        mapTile.GetComponent<MapTile>().Initialize();
                    }
                }
            }
            else if (Lines[i].StartsWith("TELEPORT_DATA_"))
            {
                string TeleportString = Lines[i].Replace("TELEPORT_DATA_", string.Empty).Trim();
                string[] Splits = TeleportString.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                string[] TeleportCodeSplits = Splits[1].Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);

                int mapIndex = LevelInfo.MapIndexList[int.Parse(Splits[0])];

                int MapStartPosX = mapIndex / Constants.MAP_ROW;
                int MapStartPosY = mapIndex % Constants.MAP_ROW;

                for (int j = 0; j < TeleportCodeSplits.Length; j++)
                {
                    // P characters are trimmed from both ends and the rest is split on '-' into
                    // teleport index and order, so "P01-02" gives index 1, order 2; a first field
                    // of 00 is skipped.
                    string[] TeleportCode = TeleportCodeSplits[j].Trim(new char[] { 'P' }).Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);

                    if (TeleportCode[0] != "00")
                    {
                        int tempX = (j / Constants.ROW) + MapStartPosX * Constants.ROW;
                        int tempY = (j % Constants.ROW) + MapStartPosY * Constants.COL;

                        // Cells without a map tile are skipped silently, so teleport data must
                        // follow the segment's MAPTILE_DATA_ line.
                        if (LevelInfo.MapTiles[tempX, tempY] != null)
                        {
                            LevelInfo.MapTiles[tempX, tempY].TeleportIndex = int.Parse(TeleportCode[0]);
                            LevelInfo.MapTiles[tempX, tempY].TeleportOrder = int.Parse(TeleportCode[1]);
                        }
                    }
                }
            }
            else if (Lines[i].StartsWith("OBJECT_DATA_"))
            {
                string ObjectString = Lines[i].Replace("OBJECT_DATA_", string.Empty).Trim();
                string[] Splits = ObjectString.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                string[] ObjectCodeSplits = Splits[1].Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);

                int mapIndex = LevelInfo.MapIndexList[int.Parse(Splits[0])];

                int MapStartPosX = mapIndex / Constants.MAP_ROW;
                int MapStartPosY = mapIndex % Constants.MAP_ROW;

                // Randomly colored cells are collected and re-checked only after the whole line
                // has been placed, so the neighbor checks see every block this line adds.
                List<int[]> replaceMatchingGems = new List<int[]>();

                for (int j = 0; j < ObjectCodeSplits.Length; j++)
                {
                    int tempX = (j / Constants.ROW) + MapStartPosX * Constants.ROW;
                    int tempY = (j % Constants.ROW) + MapStartPosY * Constants.COL;

                    // Blocks go only on cells with a map tile whose code does not start with M2,
                    // at z -2 over the tile's x and y.
                    if (LevelInfo.MapTiles[tempX, tempY] != null && LevelInfo.MapTiles[tempX, tempY].Code.Substring(0, 2) != "M2")
                    {
                        // G00 asks for a random color from GemColorInUse, fetched from the pool as
                        // G1 followed by the color's integer value, so color 3 gives G13;
                        // GEM_COLOR_IN_USE must therefore come before this line.
                        GameObject _block = Singleton<ObjectPoolManager>.Instance.Blocks.Get(
                            ObjectCodeSplits[j] == "G00"
                            ? "G1" + (int)GetRandomColor()
                            : ObjectCodeSplits[j]);
                        Block block = _block.GetComponent<Block>();
                        block.Parent = LevelInfo.MapTiles[tempX, tempY];
                        block.transform.localPosition = new Vector3(LevelInfo.MapTiles[tempX, tempY].transform.localPosition.x, LevelInfo.MapTiles[tempX, tempY].transform.localPosition.y, -2);
                        LevelInfo.MapTiles[tempX, tempY].Block = block;
                        LevelInfo.MapTiles[tempX, tempY].Block.Ininialize(GemState.NORMAL, GemBurst.NONE);

                        if (ObjectCodeSplits[j] == "G00")
                        {
                            replaceMatchingGems.Add(new int[] { tempX, tempY });
                        }
                    }
                }

                // Re-rolling goes in cell order, so a cell changed earlier is already final when
                // later cells check it as a neighbor.
                for (int j = 0; j < replaceMatchingGems.Count; j++) 
                {
                    ReplaceMatchingGem(replaceMatchingGems[j][0], replaceMatchingGems[j][1]);
                }
            }
            else if (Lines[i].StartsWith("LOCK_DATA_"))
            {
                string LockString = Lines[i].Replace("LOCK_DATA_", string.Empty).Trim();
                string[] Splits = LockString.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                string[] LockCodeSplits = Splits[1].Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);

                int mapIndex = LevelInfo.MapIndexList[int.Parse(Splits[0])];

                int MapStartPosX = mapIndex / Constants.MAP_ROW;
                int MapStartPosY = mapIndex % Constants.MAP_ROW;

                for (int j = 0; j < LockCodeSplits.Length; j++)
                {
                    int tempX = (j / Constants.ROW) + MapStartPosX * Constants.ROW;
                    int tempY = (j % Constants.ROW) + MapStartPosY * Constants.COL;
                    // L00 cells and cells without a map tile get no lock; a lock sits at z -10 and
                    // is stored on the map tile.
                    if (LevelInfo.MapTiles[tempX, tempY] != null && LockCodeSplits[j] != "L00")
                    {
                        GameObject _lock = Singleton<ObjectPoolManager>.Instance.Locks.Get(LockCodeSplits[j]);
                        _lock.GetComponent<Lock>().Parent = LevelInfo.MapTiles[tempX, tempY];
                        _lock.transform.localPosition = new Vector3(LevelInfo.MapTiles[tempX, tempY].transform.localPosition.x, LevelInfo.MapTiles[tempX, tempY].transform.localPosition.y, -10);
                        LevelInfo.MapTiles[tempX, tempY].Lock = _lock.GetComponent<Lock>();
                    }
                }
            }
            else if (Lines[i].StartsWith("TILE_DATA_"))
            {
                string TileString = Lines[i].Replace("TILE_DATA_", string.Empty).Trim();
                string[] Splits = TileString.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                string[] TileCodeSplits = Splits[1].Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);

                int mapIndex = LevelInfo.MapIndexList[int.Parse(Splits[0])];

                int MapStartPosX = mapIndex / Constants.MAP_ROW;
                int MapStartPosY = mapIndex % Constants.MAP_ROW;

                for (int j = 0; j < TileCodeSplits.Length; j++)
                {
                    int tempX = (j / Constants.ROW) + MapStartPosX * Constants.ROW;
                    int tempY = (j % Constants.ROW) + MapStartPosY * Constants.COL;
                    // T00 cells and cells without a map tile get no tile; a tile sits at z -1,
                    // behind the block at -2.
                    if (LevelInfo.MapTiles[tempX, tempY] != null && TileCodeSplits[j] != "T00")
                    {
                        GameObject _tile = Singleton<ObjectPoolManager>.Instance.Tiles.Get(TileCodeSplits[j]);
                        _tile.GetComponent<Tile>().Parent = LevelInfo.MapTiles[tempX, tempY];
                        _tile.transform.localPosition = new Vector3(LevelInfo.MapTiles[tempX, tempY].transform.localPosition.x, LevelInfo.MapTiles[tempX, tempY].transform.localPosition.y, -1);
                        LevelInfo.MapTiles[tempX, tempY].Tile = _tile.GetComponent<Tile>();
                    }
                }
            }
            else if (Lines[i].StartsWith("DIRECTION_DATA_"))
            {
                string DirectionString = Lines[i].Replace("DIRECTION_DATA_", string.Empty).Trim();
                string[] Splits = DirectionString.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                string[] DirectionCodeSplits = Splits[1].Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                int mapIndex = LevelInfo.MapIndexList[int.Parse(Splits[0])];

                int MapStartPosX = mapIndex / Constants.MAP_ROW;
                int MapStartPosY = mapIndex % Constants.MAP_ROW;

                for (int j = 0; j < DirectionCodeSplits.Length; j++)
                {
                    int tempX = (j / Constants.ROW) + MapStartPosX * Constants.ROW;
                    int tempY = (j % Constants.ROW) + MapStartPosY * Constants.COL;
                    if (LevelInfo.MapTiles[tempX, tempY] != null)
                    {
                        // D00 through D04 give NONE, DOWN, UP, LEFT and RIGHT; any other code
                        // leaves the tile's Direction as it was.
                        if (DirectionCodeSplits[j] == "D00")
                        {
                            LevelInfo.MapTiles[tempX, tempY].Direction = BlockDirection.NONE;
                        }
                        if (DirectionCodeSplits[j] == "D01")
                        {
                            LevelInfo.MapTiles[tempX, tempY].Direction = BlockDirection.DOWN;
                        }
                        else if (DirectionCodeSplits[j] == "D02")
                        {
                            LevelInfo.MapTiles[tempX, tempY].Direction = BlockDirection.UP;
                        }
                        else if (DirectionCodeSplits[j] == "D03")
                        {
                            LevelInfo.MapTiles[tempX, tempY].Direction = BlockDirection.LEFT;
                        }
                        else if (DirectionCodeSplits[j] == "D04")
                        {
                            LevelInfo.MapTiles[tempX, tempY].Direction = BlockDirection.RIGHT;
                        }
                    }
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Starts from all colors in GemColorInUse and drops each color that would complete three in a
    /// row with neighbors: two to the right, two to the left or one on each side along Y, and the
    /// same three patterns along X. If (X, Y+1) and (X, Y+2) are both red, red is dropped. With
    /// nothing dropped, the current gem already forms no line; with nothing left, it is kept as it
    /// is.
    /// </summary>
    private void ReplaceMatchingGem(int X, int Y)
    {
        List<GemColor> gemColorsCanUse = new List<GemColor>();
        gemColorsCanUse.AddRange(LevelInfo.GemColorInUse);

        if (IsUseMapTile(X, Y))
        {
            if (IsUseMapTile(X, Y + 1) && IsUseMapTile(X, Y + 2) && IsSameColor(GetBlock(X, Y + 1), GetBlock(X, Y + 2)))
            {
                gemColorsCanUse.Remove(GetBlock(X, Y + 1).GemColor);
            }
            if (IsUseMapTile(X, Y - 1) && IsUseMapTile(X, Y - 2) && IsSameColor(GetBlock(X, Y - 1), GetBlock(X, Y - 2)))
            {
                gemColorsCanUse.Remove(GetBlock(X, Y - 1).GemColor);
            }
            if (IsUseMapTile(X, Y - 1) && IsUseMapTile(X, Y + 1) && IsSameColor(GetBlock(X, Y - 1), GetBlock(X, Y + 1)))
            {
                gemColorsCanUse.Remove(GetBlock(X, Y + 1).GemColor);
            }
            if (IsUseMapTile(X + 1, Y) && IsUseMapTile(X + 2, Y) && IsSameColor(GetBlock(X + 1, Y), GetBlock(X + 2, Y)))
            {
                gemColorsCanUse.Remove(GetBlock(X + 1, Y).GemColor);
            }
            if (IsUseMapTile(X - 1, Y) && IsUseMapTile(X - 2, Y) && IsSameColor(GetBlock(X - 1, Y), GetBlock(X - 2, Y)))
            {
                gemColorsCanUse.Remove(GetBlock(X - 1, Y).GemColor);
            }
            if (IsUseMapTile(X + 1, Y) && IsUseMapTile(X - 1, Y) && IsSameColor(GetBlock(X + 1, Y), GetBlock(X - 1, Y)))
            {
                gemColorsCanUse.Remove(GetBlock(X + 1, Y).GemColor);
            }

            if (gemColorsCanUse.Count < LevelInfo.GemColorInUse.Count && gemColorsCanUse.Count > 0) 
            {
                // On replacement the old block goes back to the pool first and a new color is
                // drawn from the remaining ones, even when the old color was still allowed.
                Singleton<ObjectPoolManager>.Instance.Blocks.Return(LevelInfo.MapTiles[X, Y].Block.gameObject);

                GameObject _block = Singleton<ObjectPoolManager>.Instance.Blocks.Get(
                    "G1" + (int)gemColorsCanUse[Random.Range(0, gemColorsCanUse.Count)]);
                Block block = _block.GetComponent<Block>();
                block.Parent = LevelInfo.MapTiles[X, Y];
                block.transform.localPosition = new Vector3(LevelInfo.MapTiles[X, Y].transform.localPosition.x, LevelInfo.MapTiles[X, Y].transform.localPosition.y, -2);
                LevelInfo.MapTiles[X, Y].Block = block;
                LevelInfo.MapTiles[X, Y].Block.Ininialize(GemState.NORMAL, GemBurst.NONE);
            }
        }
    }

    /// <summary>
    /// A cell is usable only inside the full grid of MAP_ROW * ROW rows by MAP_COL * COL columns
    /// and only when it holds a map tile, so offsets such as Y - 2 at the edge return false instead
    /// of indexing outside the array.
    /// </summary>
    private bool IsUseMapTile(int x, int y)
    {
        if (x < 0 || y < 0 || x >= (Constants.MAP_ROW * Constants.ROW) || y >= (Constants.MAP_COL * Constants.COL)) {
            return false;
        }
        return LevelInfo.MapTiles[x, y] != null ? true : false;
    }

    /// <summary>
    /// Returns null for cells outside the grid or without a map tile.
    /// </summary>
    private Block GetBlock(int x, int y)
    {
        if (!IsUseMapTile(x, y)){
            return null;
        }

        return LevelInfo.MapTiles[x, y].Block;
    }

    /// <summary>
    /// A null on either side counts as no match, so absent cells never complete a line of three.
    /// </summary>
    private bool IsSameColor(Block MainGem, Block TargetGem)
    {
        if(MainGem == null || TargetGem == null)
        {
            return false;
        }

        return TargetGem.GemColor == MainGem.GemColor;
    }

    /// <summary>
    /// The integer Random.Range excludes its upper bound, so any index from 0 to Count - 1 can come
    /// up; an empty GemColorInUse leaves no valid index.
    /// </summary>
    GemColor GetRandomColor()
    {
        return LevelInfo.GemColorInUse[Random.Range(0, LevelInfo.GemColorInUse.Count)];
    }
}
