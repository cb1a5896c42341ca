using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MatchManager : Singleton<MatchManager> {
    /// <summary>
    /// Builds one falling chain for each plain tile (DONTILE, no teleport, code not M2). Where two
    /// chains share tiles, the shared tiles are removed from one of them. Chains emptied this way
    /// stay in the result.
    /// </summary>
    List<List<MapTile>> GetLastGravity() {
        List<List<MapTile>> gravityList = new List<List<MapTile>>();
        List<MapTile> moveableTileList = new List<MapTile>();

        MapTile tiles;
        MapTile[,] mapTiles = mapInfo.MapTiles;

        int row = mapTiles.GetLength(0);
        int col = mapTiles.GetLength(1);

        for (int i = 0; i < row; i++) {
            for (int j = 0; j < col; j++) {
                tiles = mapTiles[i, j];

                if (tiles == null)
                    continue;

                // Substring(0, 2) requires tile codes with at least two characters.
                if (tiles.Code.Substring(0, 2) == "M2")
                    continue;

                if (tiles.ReverseDirection == BlockDirection.DONTILE) {
                    if (tiles.TeleportIndex <= 0 && tiles.TeleportOrder <= 0) {
                        moveableTileList.Add(tiles);
                    }
                }
            }
        }

        foreach (MapTile tile in moveableTileList) {
            List<MapTile> temp = new List<MapTile>();
            temp.Add(tile);

            GetGravityTile(ref temp);

            if (temp.Count >= 1) {
                gravityList.Add(temp);
            }
        }

        List<List<MapTile>> duplicateConflictList = new List<List<MapTile>>();

        for (int i = 0; i < gravityList.Count; i++) {
            for (int j = 0; j < gravityList.Count; j++) {
                if (i == j)
                    continue;

                // Once a chain has been trimmed it is never trimmed again and never trims another.
                // For example, A = [t1, t2, t3] and B = [t2, t3] gives B = [], and the reverse
                // pair is then skipped.
                if (duplicateConflictList.Find(x => gravityList[i] == x || gravityList[j] == x) != null)
                    continue;

                // With equal lengths, whichever chain comes first in the outer loop trims the
                // other.
                if (gravityList[i].Count >= gravityList[j].Count) {
                    for (int k = 0; k < gravityList[i].Count; k++) {
                        MapTile duplicateTile = gravityList[j].Find(x => x == gravityList[i][k]);

                        if (duplicateTile != null) {
                            gravityList[j].Remove(duplicateTile);
                        }
                    }

                    duplicateConflictList.Add(gravityList[j]);
                }
            }
        }

        return gravityList;
    }

    /// <summary>
    /// Recursively extends the chain from its last tile. It stops on M11, when no tile can be
    /// jumped to, or when the next tile is the chain's first tile, which ends a loop back to the
    /// start.
    /// </summary>
    void GetGravityTile(ref List<MapTile> tile) {
        MapTile dirTile = GetDirectionTile(tile[tile.Count - 1], true);

        if (dirTile == null) {
            if (tile[tile.Count - 1].Code == "M11")
                return;

            MapTile jumpTile = GetJumpVoidTile(tile[tile.Count - 1], 2);

            if (jumpTile != null) {
                tile.Add(jumpTile);
                GetGravityTile(ref tile);
            } else
                return;
        } else {
            if (dirTile == tile[0]) {
                return;
            }

            // A teleport entry is followed by its exit: the same TeleportIndex with TeleportOrder
            // one lower. The walk continues from the exit, or from the entry if no exit exists.
            if (dirTile.TeleportIndex >= 1) {
                MapTile secondTile = teleportTileList.Find(x => x.TeleportIndex == dirTile.TeleportIndex && x.TeleportOrder == (dirTile.TeleportOrder - 1));

                tile.Add(dirTile);

                if (secondTile != null) {
                    tile.Add(secondTile);
                }

                GetGravityTile(ref tile);
            } else {
                tile.Add(dirTile);
                GetGravityTile(ref tile);
            }
        }
    }

    /// <summary>
    /// Finds the nearest existing tile count steps away, in the direction opposite to where blocks
    /// enter. count grows by 1 until a tile is found or the map edge is reached.
    /// </summary>
    MapTile GetJumpVoidTile(MapTile tile, int count = 0) {
        MapTile jumpTile = null;

        switch (tile.Direction) {
            case BlockDirection.DOWN:
            case BlockDirection.NONE:
                jumpTile = GetMapTile(tile.X - count, tile.Y);

                // The edge row itself is never returned. For example, with PosX = 0, X = 3 and
                // count = 2, row 1 is tried; if it is empty, count = 3 reaches row 0 and null is
                // returned.
                if ((tile.X - count) <= GetCurrentMapPosX())
                    return null;
                break;
            case BlockDirection.UP:
                jumpTile = GetMapTile(tile.X + count, tile.Y);

                if ((tile.X + count) >= GetCurrentMapMaxX())
                    return null;
                break;
            case BlockDirection.LEFT:
                jumpTile = GetMapTile(tile.X, tile.Y + count);

                if ((tile.Y + count) >= GetCurrentMapMaxY())
                    return null;
                break;
            case BlockDirection.RIGHT:
                jumpTile = GetMapTile(tile.X, tile.Y - count);

                if ((tile.Y - count) <= GetCurrentMapPosY())
                    return null;
                break;
        }

        if (jumpTile == null)
            jumpTile = GetJumpVoidTile(tile, ++count);
        else
            return jumpTile;

        return jumpTile;
    }

    /// <summary>
    /// Rerolls gem colours until none matches at its own tile and the board has a possible move.
    /// After 1000 failed passes (count 0 to 999) the stage is FAILED.
    /// </summary>
    IEnumerator SurffleBlock() {
        int count = 0;

        List<MapTile> suffleList = GetCurrentMapSurffleBlock();

        SetCurrentState(GameState.SURFFLE);

        yield return new WaitForSeconds(Constants.SURFFLE_WAIT_TIME);

        GameObject surffle = CreateObject(ObjectPoolType.UI, "Suffle", true, Vector3.zero, Vector3.one);
        Singleton<AudioManager>.Instance.PlaySound("shuffle");

        while (count <= 999) {
            for (int i = 0; i < suffleList.Count; i++) {
                // Only the first pass shrinks the original blocks. Replacements are created at
                // zero scale and grow back to 1 once a pass succeeds.
                if (count == 0)
                    suffleList[i].Block.transform.DOScale(0, 0.5f).SetEase(Ease.InBack);

                if (IsAbilityGem(suffleList[i].Block)) {
                    do {
                        // An ability gem keeps its two-character prefix and gets a new colour. G5
                        // gems are left unchanged.
                        if (suffleList[i].Block.Code.Substring(0, 2) != "G5") {
                            Block tempBlock = CreateObject<Block>(ObjectPoolType.BLOCKS,
                                string.Format("{0}{1}", suffleList[i].Block.Code.Substring(0, 2), (int)mapInfo.GemColorInUse[Random.Range(0, mapInfo.GemColorInUse.Count)]), true, suffleList[i].Block.transform.localPosition, Vector3.zero);
                            ReturnObject(ObjectPoolType.BLOCKS, suffleList[i].Block.gameObject);
                            suffleList[i].Block = tempBlock;
                            tempBlock.Parent = suffleList[i];
                        }
                    } while (CheckingMapTileMatching(suffleList[i]));
                } else {
                    do {
                        Block tempBlock = CreateObject<Block>(ObjectPoolType.BLOCKS, string.Format("G1{0}", (int)mapInfo.GemColorInUse[Random.Range(0, mapInfo.GemColorInUse.Count)]),
                            true, suffleList[i].Block.transform.localPosition, Vector3.zero);
                        tempBlock.Ininialize(GemState.NORMAL, GemBurst.NONE);
                        ReturnObject(ObjectPoolType.BLOCKS, suffleList[i].Block.gameObject);
                        suffleList[i].Block = tempBlock;
                        tempBlock.Parent = suffleList[i];

                        if (suffleList[i].Lock != null) {
                            // A tile with a lock other than L1 keeps its first rolled colour, even
                            // if it matches.
                            if (suffleList[i].Lock.Code.Substring(0, 2) != "L1")
                                break;
                        }
                    } while (CheckingMapTileMatching(suffleList[i]));
                }
            }

            // A failed pass waits one frame before retrying, so the shuffle never blocks a frame.
            if (!CheckingMapTileMatchingAll(true)) {
                count++;
                yield return new WaitForEndOfFrame();
            } else {
                yield return new WaitForSeconds(0.5f);

                for (int i = 0; i < suffleList.Count; i++) {
                    // DOKill drops any scale tween still running before the grow-back starts.
                    suffleList[i].Block.transform.DOKill();
                    suffleList[i].Block.transform.DOScale(1, 0.5f);
                }

                TurnEnd();
                ReturnObject(ObjectPoolType.UI, surffle);
                yield break;
            }
        }

        ReturnObject(ObjectPoolType.UI, surffle);
        SetCurrentState(GameState.FAILED);
    }

    List<MapTile> GetCurrentMapSurffleBlock() {
        List<MapTile> surffleList = new List<MapTile>();

        for (int i = GetCurrentMapPosX(); i <= GetCurrentMapPosX() + Constants.ROW - 1; i++) {
            for (int j = GetCurrentMapPosY(); j <= GetCurrentMapPosY() + Constants.COL - 1; j++) {
                MapTile tile = GetMapTile(i, j);

                if (tile == null)
                    continue;

                if (tile.Block != null) {
                    if (tile.Block.BlockType == BlockType.GEM) {
                        surffleList.Add(tile);
                    }
                }
            }
        }
        return surffleList;
    }

    /// <summary>
    /// Applies the selected item to the tapped block. An artifact or delivery on an unlocked tile
    /// cancels item mode. Other refusals set pass, and any success moves to MATCH_CHECK.
    /// </summary>
    void SelectBlockInItem(Block block) {
        bool pass = false;

        if (block.BlockType == BlockType.ARTIFACT || block.BlockType == BlockType.DELIVERY) {
            if (block.Parent.Lock == null) {
                selectItem = null;
                ThreeMatchUI.Instance.AllSpecialItemActive(false);
                SetCurrentState(GameState.READY);
                return;
            }
        }

        Effect effect = null;
        Vector3 pos = ThreeMatchUI.Instance.GetLocalSPosition(block.transform.position);

        switch (selectItem) {
            case "ITEM1":
                // The effect is mirrored when fewer than 4 columns remain to the right. For
                // example, MaxY = 8 and Y = 5 leaves 3, so the x scale is -96.
                effect = CreateObject<Effect>(ObjectPoolType.UI, "M13_brok", false, new Vector3(pos.x, pos.y, 0f), new Vector3((GetCurrentMapMaxY() - block.Parent.Y) >= 4 ? 96f : -96f, 96f, 96f));
                // The burst and drop run only when the effect calls back. The state change below
                // happens at once.
                effect.Initialize(0f, false, null, () => {
                    Singleton<AudioManager>.Instance.PlaySound("3match");
                    Burst(block.Parent, UseGoldTile(block.Parent), 0.4f);
                    StartCoroutine(DropBlock());
                });

                // Tutorial and ad-granted uses cost nothing, but the current count is saved either
                // way.
                if (GetCurrentState() != GameState.ITEMTUTORIAL && !GameData.adsItemCheck) {
                    UserData.data.SpecialItem1--;
                }

                Singleton<GameManager>.Instance.SaveInt(selectItem, UserData.data.SpecialItem1);
                break;
            case "ITEM2":
                if (block.Parent.Lock == null) {
                    if (IsArtifact(block) || IsDelivery(block)) {
                        pass = true;
                        break;
                    }
                }
                effect = CreateObject<Effect>(ObjectPoolType.UI, "M14_brok", false, new Vector3(pos.x, pos.y, 0f), new Vector3((GetCurrentMapMaxY() - block.Parent.Y) >= 4 ? 96f : -96f, 96f, 96f));
                effect.Initialize(0f, false, null, () => {
                    Singleton<AudioManager>.Instance.PlaySound("3match");
                    StartCoroutine(CoAbilityCrossGem(block.Parent, UseGoldTile(block.Parent)));
                    StartCoroutine(DropBlock());
                });

                if (GetCurrentState() != GameState.ITEMTUTORIAL && !GameData.adsItemCheck) {
                    UserData.data.SpecialItem2--;
                }

                Singleton<GameManager>.Instance.SaveInt(selectItem, UserData.data.SpecialItem2);
                break;
            case "ITEM3":
                // ITEM3 accepts only an unlocked block whose code starts with G. A G5 block gets
                // the double rainbow.
                if (block.Parent.Lock != null || block.Code.Substring(0, 1) != "G") {
                    pass = true;
                } else {
                    effect = CreateObject<Effect>(ObjectPoolType.UI, "M15_brok", false, new Vector3(pos.x, pos.y, 0f), new Vector3((GetCurrentMapMaxY() - block.Parent.Y) >= 4 ? 96f : -96f, 96f, 96f));
                    effect.Initialize(0f, false, null, () => {
                        Singleton<AudioManager>.Instance.PlaySound("3match");
                        if (block.Code.Substring(0, 2) != "G5") {
                            StartCoroutine(CoAbilityRainbowGem(block.Parent, block.GemColor, block.Code, UseGoldTile(block.Parent)));
                        } else {
                            StartCoroutine(CoAbilityDoubleRainbowGem(block.Parent, UseGoldTile(block.Parent), true));
                        }
                        StartCoroutine(DropBlock());
                    });

                    if (GetCurrentState() != GameState.ITEMTUTORIAL && !GameData.adsItemCheck) {
                        UserData.data.SpecialItem3--;
                    }

                    Singleton<GameManager>.Instance.SaveInt(selectItem, UserData.data.SpecialItem3);
                }
                break;
        }

        // A refused ad item returns early, leaving the state and the ad flag unchanged so another
        // block can be picked. A used ad item clears the flag.
        if (GameData.adsItemCheck) {
            if (pass)
                return;
            else
                GameData.adsItemCheck = false;
        }

        if (pass) {
            ThreeMatchUI.Instance.AllSpecialItemActive(false);
            selectItem = null;
            SetCurrentState(GameState.READY);
        } else {
            isUseItem = true;
            Singleton<AudioManager>.Instance.PlaySound("item_use");
            // D4 pads the stage to four digits, so stage 7 logs "Stage0007".
            Analytics.LogEvent("Stage", string.Format("Stage{0:D4}", GameData.stage), string.Format("Use_Item{0}", selectItem));
            GameData.useitem++;
            SetCurrentState(GameState.MATCH_CHECK);
            DeleteBlockHint();

            selectItem = null;
            ThreeMatchUI.Instance.AllSpecialItemActive(false);
        }
    }

    void UpdateItem() {
        if (GetCurrentState() == GameState.USEITEM || GetCurrentState() == GameState.ITEMTUTORIAL) {
            if (Input.GetMouseButtonDown(0)) {
                // A zero direction turns the raycast into a point test under the pointer.
                RaycastHit2D hit = Physics2D.Raycast(m_GameManager.GameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

                if (hit.collider != null) {
                    Block block = hit.collider.gameObject.GetComponent<Block>();

                    if (IsCurrentMapGem(block.Parent)) {
                        SelectBlockInItem(block);
                    }
                }
            }
        }
    }

    public void StageClear() {
        // Only the first clear plays the effect. The 0.1 s timer fires repeatedly, and StopTimer
        // after 0.5 s makes the effect appear once.
        if (!GameData.alreadyClear) {
            GameData.alreadyClear = true;
            Singleton<CustomStopWatch>.Instance.StartTimer("StageClear", SceneState.THREEMATCH, 0f, 0.1f, () => {
                if (Singleton<CustomStopWatch>.Instance.GetTimer("StageClear") >= 0.5f) {
                    Singleton<AudioManager>.Instance.PlaySound("rainbow");
                    var effect = CreateObject<Effect>(ObjectPoolType.UI, "StageClear", false, Vector3.zero, Vector3.one);
                    effect.Initialize(0f, false, () => {
                        BonusTimeCheck();
                    });
                    Singleton<CustomStopWatch>.Instance.StopTimer("StageClear");
                }
            });
        } else BonusTimeCheck();
    }

    /// <summary>
    /// Remaining moves start bonus time. With no moves left, any ability gems still on the board
    /// are burst first. Only then are the diary popup, the result-time story, or CLEARED reached.
    /// </summary>
    void BonusTimeCheck() {
        if (GameData.move >= 1) {
            StartBonusTime();
        } else {
            if (GetAbilityGemList(true).Count >= 1) {
                StartCoroutine(BrustBonusBlock(new List<Block>()));
                StartCoroutine(DropBlock());
            } else {
                // The stage index is clamped at 0: stage 0 and stage 1 both read entry 0, and
                // stage 5 reads entry 4.
                int stage = (GameData.stage - 1) < 0 ? 0 : (GameData.stage - 1);
                if (PARSINGDATA.STAGE_DATA.STAGE_DATA[stage].DIARY_ID > 0) {
                    (PopupManager.Instance.Show("InGameDiaryPopup") as InGameDiaryPopup).Init();
                }
                else {
                    // The result-time story is skipped while auto play is on.
                    if (PARSINGDATA.STAGE_DATA.STAGE_DATA[stage].STORY_ID > 0 && PARSINGDATA.STAGE_DATA.STAGE_DATA[stage].STORY_START == "RESULT" && !Singleton<GameManager>.Instance.Auto) {
                        TutorialUI.Instance.StartTutorial(true, PARSINGDATA.STAGE_DATA.STAGE_DATA[stage].STORY_ID);
                    }
                    else {
                        SetCurrentState(GameState.CLEARED);
                    }
                }
            }
        }
    }
    void StartBonusTime() {
        Singleton<AudioManager>.Instance.ChangeBGM("stage_clear", 0);
        Singleton<AudioManager>.Instance.BGMPlay(0, false);
        List<Block> bonusBlockList = new List<Block>();
        SetCurrentState(GameState.BONUSTIME);
        Singleton<CustomStopWatch>.Instance.StartTimer("BonusTime", SceneState.THREEMATCH, 0f, 0.1f, () => {
            // Each tick after BONUS_TIME_DELAY spends one move to convert a gem. The timer resets
            // to 0, so conversions are spaced by that delay. When moves run out, everything
            // collected is burst and the timer stops.
            if (Singleton<CustomStopWatch>.Instance.GetTimer("BonusTime") >= Constants.BONUS_TIME_DELAY) {
                if (GameData.move >= 1) {
                    Singleton<CustomStopWatch>.Instance.TimerReset("BonusTime", 0);
                    ThreeMatchUI.Instance.DelMove(1);
                    ChangeBonusBlock(ref bonusBlockList);
                } else {
                    StartCoroutine(BrustBonusBlock(bonusBlockList));
                    StartCoroutine(DropBlock());
                    Singleton<CustomStopWatch>.Instance.StopTimer("BonusTime");
                }
            }
        });
    }

    IEnumerator BrustBonusBlock(List<Block> blockList) {
        SetCurrentState(GameState.BONUSTIME);
        List<Block> getAbilityGemList = GetAbilityGemList(false).FindAll(x => IsCurrentMapGem(x.Parent));
        blockList.AddRange(getAbilityGemList.FindAll(x => x.GemState == GemState.NORMAL));

        blockList.RemoveAll(x => !IsCurrentMapGem(x.Parent));
        // A block whose X and Y are both greater sorts first. Any other pair compares as equal.
        blockList.Sort((A, B) => {
            if (A.Parent.X > B.Parent.X && A.Parent.Y > B.Parent.Y)
                return -1;
            if (A.Parent.X < B.Parent.X && A.Parent.Y < B.Parent.Y)
                return 1;
            else
                return 0;
        });

        // Bonus copies are PROTECTED, so all are set NORMAL before any burst. Each Burst call is
        // still guarded by a NORMAL check in the next loop.
        foreach (Block block in blockList) {
            block.GemState = GemState.NORMAL;
        }

        foreach (Block block in blockList) {
            if (block.GemState == GemState.NORMAL)
                Burst(block.Parent, UseGoldTile(block.Parent), 0.4f);
            yield return new WaitForSeconds(Constants.BONUS_TIME_DELAY);
        }
        blockList.Clear();
        yield return null;
    }

    void ChangeBonusBlock(ref List<Block> blockList) {
        List<MapTile> getAbilityGemList = activeMapTileList.FindAll(x => IsCurrentMapGem(x));
        Block target = GetBlock(getAbilityGemList[Random.Range(0, getAbilityGemList.Count - 1)]);

        bool isRightRange = false;
        int limit = 0;
        // Picks a random current-map tile whose block is a NORMAL, non-ability gem. It gives up
        // without converting after as many rejected picks as there are tiles.
        while (!isRightRange || target == null) {
            target = GetBlock(getAbilityGemList[Random.Range(0, getAbilityGemList.Count - 1)]);

            if (limit >= getAbilityGemList.Count)
                return;

            if (target == null) {
                limit++;
                continue;
            } else if (target.GemState != GemState.NORMAL) {
                limit++;
                continue;
            } else if (IsAbilityGem(target)) {
                limit++;
                continue;
            }

            isRightRange = IsGem(target);
        }

        Singleton<AudioManager>.Instance.PlaySound("bonus_gem");

        // The copy is G2 or G3 in the target's colour. It stays PROTECTED until BrustBonusBlock
        // sets it NORMAL.
        Block tempBlock = CreateObject<Block>(ObjectPoolType.BLOCKS,
            string.Format("G{0}{1}", Random.Range(2, 4), (int)target.GemColor), true, target.transform.localPosition);
        tempBlock.Ininialize(GemState.PROTECTED, GemBurst.NONE);
        target.Parent.Block = tempBlock;
        tempBlock.Parent = target.Parent;
        // The old block is detached from the tile before it goes back to the pool.
        target.Parent = null;
        blockList.Add(tempBlock);

        Effect effect = CreateObject<Effect>(ObjectPoolType.EFFECTS, "matchmaking", true, tempBlock.Parent.transform.localPosition - Vector3.forward * 15f);
        effect.Initialize(0f, false, null);
        GetScore(tempBlock.Parent, ScoreType.LINE);
        ReturnObject(ObjectPoolType.BLOCKS, target.gameObject);
    }

    public void StageFailed() {
        SetCurrentState(GameState.CONTINUE);
    }

    /// <summary>
    /// Breaks every lock and obstacle on the current map, then starts one drop for the whole board.
    /// </summary>
    void AllBreakObstacle() {
        List<Block> obstacleList = GetObstacleList();
        obstacleList.RemoveAll(x => !IsCurrentMapGem(x.Parent));

        foreach (Block block in obstacleList) {
            if (block.Parent.Lock != null)
                block.Parent.BreakLock(true);

            if (block.BlockType == BlockType.OBSTACLE)
                block.Parent.BreakObstacle(true);
        }

        StartCoroutine(DropBlock());
    }

    void UpdateSwap() {
        // No board input is read while any popup is open.
        if (PopupManager.Instance.GetUsedListCount() >= 1)
            return;

        if (TutorialUI.Instance.GetUsedMaskCount() <= 0) {
            if (GetCurrentState() == GameState.READY && Input.GetMouseButtonDown(0)) {
                RaycastHit2D hit = Physics2D.Raycast(m_GameManager.GameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

                if (hit.collider != null) {
                    Block block = hit.collider.gameObject.GetComponent<Block>();

                    if (IsGem(block) || IsDelivery(block)) {
                        if (IsMove(block.Parent) && IsCurrentMapGem(block.Parent)) {
                            SetCurrentState(GameState.GEM_SELECTING);
                            MainBlock = block;
                        }
                    }
                }
            }

            // The press and the drag test can run in the same frame. The hit is then MainBlock
            // itself, so a swap needs the pointer to reach another block.
            if (GetCurrentState() == GameState.GEM_SELECTING) {
                if (Input.GetMouseButton(0)) {
                    RaycastHit2D hit = Physics2D.Raycast(m_GameManager.GameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

                    if (hit.collider != null) {
                        if (MainBlock != hit.collider.gameObject.GetComponent<Block>()) {
                            Block block = hit.collider.gameObject.GetComponent<Block>();

                            if (IsGem(block) || IsDelivery(block)) {
                                if (IsMove(block.Parent) && IsNeighbor(MainBlock.Parent, block.Parent) && IsCurrentMapGem(block.Parent)) {
                                    TargetBlock = block;

                                    SetCurrentState(GameState.GEM_SWAPPING);
                                    SwapGems();
                                    return;
                                }
                            }
                            // Dragging onto any block that is not a valid movable neighbour
                            // cancels the selection.
                            SetCurrentState(GameState.READY);
                        }
                    }
                } else {
                    SetCurrentState(GameState.READY);
                }
            }
        } else {
            if (TutorialUI.Instance.tutorialPlaying)
                return;

            var tutorialData = PARSINGDATA.TUTORIAL_DATA.TUTORIAL_DATA.Find(x => x.TUTORIAL_ID == TutorialUI.Instance.GetCurrentTutorialID());
            if (tutorialData == null)
                return;

            if (tutorialData.TUTORIAL_TYPE == "MATCH") {
                if (GetCurrentState() == GameState.TUTORIAL && Input.GetMouseButtonDown(0)) {
                    RaycastHit2D hit = Physics2D.Raycast(m_GameManager.GameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

                    if (hit.collider != null) {
                        TutorialVector tutorialList = TutorialUI.Instance.GetMaskVectorList(0);
                        Block block = hit.collider.gameObject.GetComponent<Block>();

                        // Tutorial coordinates are 1-based. For example, mask X = 3 selects tile X
                        // = 2.
                        if ((tutorialList.X[0] - 1) == block.Parent.X && (tutorialList.Y[0] - 1) == block.Parent.Y) {
                            SetCurrentState(GameState.GEM_SELECTING);
                            MainBlock = block;
                        }
                    }
                }

                if (GetCurrentState() == GameState.GEM_SELECTING) {
                    if (Input.GetMouseButton(0)) {
                        RaycastHit2D hit = Physics2D.Raycast(m_GameManager.GameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

                        if (hit.collider != null) {
                            if (MainBlock != hit.collider.gameObject.GetComponent<Block>()) {
                                Block block = hit.collider.gameObject.GetComponent<Block>();

                                // The target must be the neighbour in the direction given by the
                                // first letter of MOVE, falling back to D. Any other target
                                // returns to TUTORIAL instead of READY.
                                if (GetNeighborBlock(MainBlock.Parent, CustomUtils.ParseEnum<MapTileDirection>(MapTileDirection.D, PARSINGDATA.TUTORIAL_DATA.TUTORIAL_DATA.Find(
                                    x => x.TUTORIAL_ID == TutorialUI.Instance.GetCurrentTutorialID()).MOVE.Substring(0, 1))) == block) {
                                    TargetBlock = block;
                                    // The tutorial step advances and its masks are removed before
                                    // the swap starts.
                                    TutorialUI.Instance.tutorialIndex++;
                                    TutorialUI.Instance.DeleteMaskAll();

                                    SetCurrentState(GameState.GEM_SWAPPING);
                                    SwapGems();
                                } else {
                                    SetCurrentState(GameState.TUTORIAL);
                                }
                            }
                        }
                    } else {
                        SetCurrentState(GameState.TUTORIAL);
                    }
                }
            }
        }
    }

    void Update() {
        UpdateSwap();
        UpdateItem();
    }


    public void Replay() {
        // Replay is accepted only in READY, FAILED or MATCH_CHECK. Requests in any other state are
        // ignored.
        if (GetCurrentState() != GameState.READY && GetCurrentState() != GameState.FAILED && GetCurrentState() != GameState.MATCH_CHECK)
            return;

        m_GameManager.InitializeData(0);
        SetCurrentState(GameState.LOADING);
    }


    /// <summary>
    /// Spawns a G1 gem of a random colour in use, one block size behind the tile on the entry side,
    /// and slides it in. It stays DRAW until it lands. Only spawnable tiles are used.
    /// </summary>
    public void CreateGem(MapTile selectedTile) {
        if (selectedTile.MapTileType == MapTileType.SPAWNABLE) {
            Block newBlock = CreateObject<Block>(ObjectPoolType.BLOCKS, "G1" + (int)mapInfo.GemColorInUse[Random.Range(0, mapInfo.GemColorInUse.Count)]);
            newBlock.Ininialize(GemState.DRAW);
            switch (selectedTile.Direction) {
                case BlockDirection.DOWN:
                case BlockDirection.NONE:
                    // A DOWN or NONE tile spawns its gem one BLOCK_WIDTH above. LEFT and RIGHT
                    // tiles offset x by BLOCK_HEIGHT.
                    newBlock.transform.localPosition = new Vector3(selectedTile.transform.localPosition.x, selectedTile.transform.localPosition.y + Constants.BLOCK_WIDTH, -2f);
                    break;
                case BlockDirection.UP:
                    newBlock.transform.localPosition = new Vector3(selectedTile.transform.localPosition.x, selectedTile.transform.localPosition.y - Constants.BLOCK_WIDTH, -2f);
                    break;
                case BlockDirection.LEFT:
                    newBlock.transform.localPosition = new Vector3(selectedTile.transform.localPosition.x + Constants.BLOCK_HEIGHT, selectedTile.transform.localPosition.y, -2f);
                    break;
                case BlockDirection.RIGHT:
                    newBlock.transform.localPosition = new Vector3(selectedTile.transform.localPosition.x - Constants.BLOCK_HEIGHT, selectedTile.transform.localPosition.y, -2f);
                    break;
            }
            newBlock.Parent = selectedTile;
            selectedTile.Block = newBlock;
            // During the slide every renderer is VisibleOutsideMask. On landing only the root
            // renderer is reset to None.
            if (newBlock.GetComponent<SpriteRenderer>() != null) {
                newBlock.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
            }
            foreach (var sprite in newBlock.GetComponentsInChildren<SpriteRenderer>()) {
                sprite.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
            }
            newBlock.transform.DOLocalMove(new Vector3(selectedTile.transform.localPosition.x, selectedTile.transform.localPosition.y, -2f), newBlock.DropSpeed).SetEase(Ease.Linear).OnComplete(() => {
                if (newBlock.GetComponent<SpriteRenderer>() != null) {
                    newBlock.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.None;
                }
                foreach (var sprite in newBlock.GetComponentsInChildren<SpriteRenderer>()) {
                    sprite.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
                }
                newBlock.GemState = GemState.NORMAL;
                // Matching and the drop sound wait until the gem can fall no further. The sound
                // plays only on the current map.
                if (PossibleDropGemCount(newBlock.Parent) <= 0) {
                    StartCoroutine(CoUpdateMatching(newBlock));

                    if (IsCurrentMapGem(newBlock.Parent))
                        Singleton<AudioManager>.Instance.PlaySound("drop");
                }

                CheckDeliveryObject(newBlock.Parent);
            });
        }
    }

    /// <summary>
    /// Runs until stopped. Every BLOCK_CREATE_DELAY, each empty spawn tile receives a gem.
    /// </summary>
    public IEnumerator CreateBlock() {
        while (true) {
            foreach (MapTile tile in spawnTileList) {
                if (tile.Block == null) {
                    CreateGem(tile);
                }
            }

            yield return new WaitForSeconds(Constants.BLOCK_CREATE_DELAY);
        }
    }
}
