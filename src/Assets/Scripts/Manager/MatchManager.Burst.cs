/*
 * Resolves bursts of board tiles and decides what follows once a cascade of matches settles. Burst
 * and AbilityBurst damage tiles and credit gems to the JEWEL mission and score popups.
 * EndMatchingProcess then records the best combo and chooses one outcome: end the turn, shuffle,
 * grow ice tiles or O20 blocks, fail the stage, clear obstacles after the mission is won, or start
 * another drop. The growth step finishes by calling EndMatchingProcess(true) from an animation
 * callback, so the `next` flag marks that re-entry. Delivery pickups, artifact flights, match
 * effects and two timer-driven overlays (match hints and gravity arrows) are also handled, and
 * both overlays run only in the READY state.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class MatchManager : Singleton<MatchManager>
{
    /// <summary>
    /// If AbilityCheck fails, the tile is simply damaged, and a gem also updates the JEWEL mission
    /// and shows a score. If it passes, the ability fires only on an unlocked tile. A locked tile
    /// is just damaged, with no mission update and no score from this method.
    /// </summary>
    public void Burst(MapTile tile, bool isGoldTile = false, float burstTime = 0.4f, bool isDamaged = true, ScoreType scoreType = ScoreType.NORMAL, bool isMissionUpdate = true)
    {
        if (tile == null) return;
        if (!AbilityCheck(tile))
        {
            tile.Damaged(isGoldTile, burstTime == Constants.BLOCK_DESTROY_TIME ? Constants.BLOCK_DESTROY_TIME : burstTime, isDamaged);
            if (IsGem(tile.Block))
            {
                if(isMissionUpdate) ThreeMatchUI.Instance.MissionUpdate(tile.Block.Code, LevelType.JEWEL);
                GetScore(tile, scoreType);
            }
        }
        else
        {
            if (tile.Lock == null)
            {
                UseGemAbility(tile, isGoldTile);
            }
            else
            {
                tile.Damaged(isGoldTile, burstTime == Constants.BLOCK_DESTROY_TIME ? Constants.BLOCK_DESTROY_TIME : burstTime, isDamaged);
            }
        }
    }
    /// <summary>
    /// Same steps as the non-ability branch of Burst, but AbilityCheck is skipped, so a tile hit
    /// this way is damaged instead of triggering its own ability from here.
    /// </summary>
    public void AbilityBurst(MapTile tile, bool isGoldTile = false, float burstTime = 0.4f, bool isDamaged = true, ScoreType scoreType = ScoreType.NORMAL, bool isMissionUpdate = true)
    {
        if (tile == null) return;
        
        tile.Damaged(isGoldTile, burstTime == Constants.BLOCK_DESTROY_TIME ? Constants.BLOCK_DESTROY_TIME : burstTime, isDamaged);
        if (IsGem(tile.Block))
        {
            if (isMissionUpdate) ThreeMatchUI.Instance.MissionUpdate(tile.Block.Code, LevelType.JEWEL);
            GetScore(tile, scoreType);
        }
    }
    /// <summary>
    /// NORMAL and ABILITY scale with the current combo: BASE_SCORE + COMBO_SCORE * combo, so a
    /// combo of 3 shows BASE_SCORE + 3 × COMBO_SCORE. LINE, BOMB and RAINBOW show fixed values, and
    /// NONE shows nothing. The value goes only to ShowScoreText here.
    /// </summary>
    void GetScore(MapTile tile, ScoreType scoreType)
    {
        switch (scoreType)
        {
            case ScoreType.NONE: break;
            case ScoreType.NORMAL: ThreeMatchUI.Instance.ShowScoreText(tile.transform.position, GameSystemData.BASE_SCORE + GameSystemData.COMBO_SCORE * combo); break;
            case ScoreType.ABILITY: ThreeMatchUI.Instance.ShowScoreText(tile.transform.position, GameSystemData.BASE_SCORE + GameSystemData.COMBO_SCORE * combo); break;
            case ScoreType.LINE: ThreeMatchUI.Instance.ShowScoreText(tile.transform.position, GameSystemData.LINE_SCORE); break;
            case ScoreType.BOMB: ThreeMatchUI.Instance.ShowScoreText(tile.transform.position, GameSystemData.BOMB_SCORE); break;
            case ScoreType.RAINBOW: ThreeMatchUI.Instance.ShowScoreText(tile.transform.position, GameSystemData.RAINBOW_SCORE); break;
        }
    }
    /// <summary>
    /// `next` is true when re-entered after the growth step (SetIncreaseObject's callbacks and
    /// fallbacks pass true). With it set, growth is not attempted again, which limits growth to one
    /// step per pass.
    /// </summary>
    public void EndMatchingProcess(bool next = false)
    {
        if (EndMatchingCheck())
        {
            // The best combo is saved to GameData before the counters are zeroed, otherwise this
            // pass's combo would be lost.
            if (GameData.combo < combo)
            {
                GameData.combo = combo;
            }
            combo = 0;
            soundCombo = 0;
            // A cleared owl ends the turn at once, skipping mission, move and growth handling,
            // except during bonus time.
            if (ThreeMatchUI.Instance.owl.owlClear && GetCurrentState()!=GameState.BONUSTIME)
            {
                TurnEnd();
                return;
            }
            if (!ThreeMatchUI.Instance.MissionClearCheck())// 미션이 종료되지 않았다면.
            {
                if (GameData.move >= 1)// 무브가 있을때.
                {
                    // Growth has already run, so only two outcomes remain: end the turn if any
                    // match is still possible, or shuffle the board.
                    if (next)
                    {
                        if (CheckingMapTileMatchingAll(true)) TurnEnd();
                        else StartCoroutine(SurffleBlock());
                        return;
                    }
                    else
                    {
                        // Growth is skipped when increaseCheck is set, and it is cleared here so
                        // the skip applies once. It is also skipped on levels that are neither
                        // ICE_TILE nor EXT_BLOCK.
                        if (increaseCheck || (mapInfo.LevelType != LevelType.ICE_TILE && mapInfo.LevelType != LevelType.EXT_BLOCK))
                        {
                            increaseCheck = false;
                            if (CheckingMapTileMatchingAll(true)) TurnEnd();
                            else StartCoroutine(SurffleBlock());
                        }
                        else
                        {
                            // Using an item this turn also skips the growth step.
                            if (isUseItem)
                            {
                                if (CheckingMapTileMatchingAll(true)) TurnEnd();
                                else StartCoroutine(SurffleBlock());
                            }
                            else
                            {
                                // SetIncreaseObject closes the turn itself, through TurnEnd or a
                                // later EndMatchingProcess(true), so this branch does not call
                                // TurnEnd.
                                SetIncreaseObject();
                            }
                        }
                        // The warning appears only when exactly 5 moves remain. It is created even
                        // when growth has just been started above.
                        if (GameData.move == 5) CreateObject<Warning>(ObjectPoolType.UI, "Warning").WarningInitialize();
                    }
                }
                else
                {
                    // With no moves left after growth has already run, the stage fails at once.
                    if (next)
                    {
                        StageFailed();
                        return;
                    }
                    // On growth levels without increaseCheck, a growth step is started before
                    // StageFailed is called.
                    if(!increaseCheck)
                    {
                        if (mapInfo.LevelType == LevelType.ICE_TILE || mapInfo.LevelType == LevelType.EXT_BLOCK) SetIncreaseObject();
                    }
                    StageFailed();
                }
            }
            else
            {
                // Only obstacles whose parent tile belongs to the current map count. If any
                // remain, they are all broken. Otherwise the state moves to MAP_MOVING.
                List<Block> obstacleList=GetObstacleList();
                obstacleList.RemoveAll(x => !IsCurrentMapGem(x.Parent));
                if (obstacleList.Count>=1)
                {
                    AllBreakObstacle();
                }
                else SetCurrentState(GameState.MAP_MOVING);
            }
        }
        else if (!isDropBlock)
        {
            // isDropBlock keeps a second DropBlock coroutine from starting while one is flagged as
            // running.
            StartCoroutine(DropBlock());
        }
    }
    /// <summary>
    /// With the owl enabled, OwlCheck runs when this turn had a match or the owl is cleared;
    /// otherwise CheckMissionOwl runs. isMatching is reset afterwards so the next turn starts
    /// unflagged.
    /// </summary>
    private void TurnEnd()
    {
        if (ThreeMatchUI.Instance.owl.owlEnable)
        {
            if (isMatching) ThreeMatchUI.Instance.OwlCheck();
            else
            {
                if (ThreeMatchUI.Instance.owl.owlClear) ThreeMatchUI.Instance.OwlCheck();
                else ThreeMatchUI.Instance.CheckMissionOwl();
            }
        }
        else ThreeMatchUI.Instance.CheckMissionOwl();
        isMatching = false;
    }
    /// <summary>
    /// Picks a random source from GetIncreaseBlockList or GetIncreaseTileList and removes it, so
    /// each source is tried at most once. It checks the source's four neighbours (directions 0 to
    /// 3) and grows into a random eligible one. When no source has an eligible neighbour, TurnEnd
    /// runs.
    /// </summary>
    void SetIncreaseObject()
    {
        if (mapInfo.LevelType == LevelType.EXT_BLOCK)
        {
            List<MapTile> blockTileList = GetIncreaseBlockList(true);
            List<MapTile> blockList = new List<MapTile>();
            do
            {
                if (blockTileList.Count <= 0)
                {
                    TurnEnd();
                    return;
                }
                int index = UnityEngine.Random.Range(0, blockTileList.Count);
                MapTile centerT = blockTileList[index];
                blockTileList.RemoveAt(index);
                for (int i = 0; i < 4; ++i)
                {
                    MapTile neighbor = GetNeighborMapTile(centerT, (MapTileDirection)i);
                    if (neighbor != null)
                    {
                        // Only tiles whose code starts with M1 or equals M30 can receive a block.
                        // Substring(0, 2) needs a code at least two characters long.
                        if (neighbor.Code.Substring(0, 2) != "M1" && neighbor.Code != "M30") continue;
                        if (IsCurrentMapGem(neighbor))
                        {
                            // Eligible neighbours are empty cells, or unlocked gems that are not
                            // ability gems.
                            if (neighbor.Block == null) blockList.Add(neighbor);
                            else if (IsGem(neighbor) && neighbor.Lock == null && !IsAbilityGem(neighbor.Block)) blockList.Add(neighbor);
                        }
                    }
                }
                if (blockList.Count >= 1)
                {
                    Singleton<AudioManager>.Instance.PlaySound("increaseO20", false);
                    MapTile increaseTile = blockList[UnityEngine.Random.Range(0, blockList.Count)];
                    Block increaseBlock = CreateObject<Block>(ObjectPoolType.BLOCKS, "O20");
                    // The new block stays hidden until the infect effect ends. Meanwhile the old
                    // block is marked PROTECTED and only returned to the pool in the callback. The
                    // tile already points to the new block, so board logic sees it straight away.
                    increaseBlock.gameObject.SetActive(false);
                    Block deleteBlock = increaseTile.Block;
                    if (deleteBlock != null)
                    {
                        deleteBlock.GemState = GemState.PROTECTED;
                    }
                    Effect initEffect = CreateObject<Effect>(ObjectPoolType.SPINES, "O20_infect", true, new Vector3(increaseTile.transform.localPosition.x, increaseTile.transform.localPosition.y, -2.1f));
                    initEffect.Initialize(0f, false, () =>
                    {
                        if(deleteBlock != null) ReturnObject(ObjectPoolType.BLOCKS, deleteBlock.gameObject);
                        increaseBlock.gameObject.SetActive(true);
                        // Re-entering with next = true resolves the turn without growing again.
                        EndMatchingProcess(true);
                    });
                    increaseBlock.transform.localPosition = new Vector3(increaseTile.transform.localPosition.x, increaseTile.transform.localPosition.y, -2f);
                    increaseTile.Block = increaseBlock;
                    increaseBlock.Parent = increaseTile;
                    ThreeMatchUI.Instance.MissionUpdate(increaseBlock.Code, LevelType.EXT_BLOCK, 1, true);
                    return;
                }
            } while (blockTileList.Count >= 1);
            if (blockTileList.Count <= 0)
            {
                EndMatchingProcess(true);
            }
        }
        else if (mapInfo.LevelType == LevelType.ICE_TILE)
        {
            List<MapTile> iceTileList = GetIncreaseTileList(true);
            List<MapTile> tileList = new List<MapTile>();
            do
            {
                if (iceTileList.Count <= 0)
                {
                    TurnEnd();
                    return;
                }
                int index = UnityEngine.Random.Range(0, iceTileList.Count);
                MapTile centerT = iceTileList[index];
                iceTileList.RemoveAt(index);
                for (int i = 0; i < 4; ++i)
                {
                    MapTile neighbor = GetNeighborMapTile(centerT, (MapTileDirection)i);
                    if (neighbor != null)
                    {
                        // Ice spreads only onto M1-prefixed tiles that have no Tile layer yet.
                        if (neighbor.Code.Substring(0, 2) != "M1") continue;
                        if (IsCurrentMapGem(neighbor) && neighbor.Tile == null)
                        {
                            tileList.Add(neighbor);
                        }
                    }
                }
                if (tileList.Count >= 1)
                {
                    Singleton<AudioManager>.Instance.PlaySound("increaseT20", false);
                    MapTile increaseTile = tileList[UnityEngine.Random.Range(0, tileList.Count)];
                    // The ice tile spawns at zero scale and grows to 1 over 0.3 s with OutBack.
                    // Its completion re-enters EndMatchingProcess(true).
                    Tile icTile = CreateObject<Tile>(ObjectPoolType.TILES, "T20", true, new Vector3(increaseTile.transform.localPosition.x, increaseTile.transform.localPosition.y, -1f), Vector3.zero);
                    icTile.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack).OnComplete(() =>
                    {
                        EndMatchingProcess(true);
                    });
                    increaseTile.Tile = icTile;
                    icTile.Parent = increaseTile;
                    ThreeMatchUI.Instance.MissionUpdate(icTile.Code, LevelType.ICE_TILE, 1, true);
                    return;
                }
            } while (iceTileList.Count >= 1);
            if (iceTileList.Count <= 0)
            {
                EndMatchingProcess(true);
            }
        }
    }
    /// <summary>
    /// Only a DELIVERY block on an M30 tile counts toward the GOLD_CUP mission. The block shrinks
    /// to zero over 0.6 s and is then returned to the pool. Its scale is restored to one so a
    /// reused instance does not appear at zero size.
    /// </summary>
    void CheckDeliveryObject(MapTile tile)
    {
        if (tile == null) return;
        if (GetBlock(tile) == null) return;
        if (GetBlock(tile).BlockType == BlockType.DELIVERY && tile.Code == "M30")
        {
            Singleton<AudioManager>.Instance.PlaySound("get_seed", false);
            ThreeMatchUI.Instance.MissionUpdate(tile.Block.Code, LevelType.GOLD_CUP);
            tile.Block.GemState = GemState.PROTECTED;
            // The callback reads tile.Block when the tween completes, not when it starts.
            tile.Block.transform.DOScale(0f, 0.6f).SetEase(Ease.InBack).OnComplete(() =>
            {
                ReturnObject(ObjectPoolType.BLOCKS, tile.Block.gameObject);
                tile.Block.transform.localScale = Vector3.one;
                tile.Block.Parent = null;
                tile.Block = null;
            });
        }
    }
    /// <summary>
    /// Artifacts under a lock are ignored, and a non-null Parent is required. A found artifact is
    /// hidden, marked PROTECTED and held in waitingBlockList until its flight reaches the mission
    /// icon.
    /// </summary>
    public void FindArtifact(Block artifact)
    {
        if (artifact == null) return;
        if(artifact.Parent.Lock!=null)return;
        Singleton<AudioManager>.Instance.PlaySound("findartifact", false);
        artifact.GemState = GemState.PROTECTED;
        artifact.gameObject.SetActive(false);
        waitingBlockList.Add(artifact);
        StartCoroutine(ButterFly(artifact));
    }
    /// <summary>
    /// The effect pops from 72 to 144 and back over 0.4 s. After that the block is returned and
    /// detached, and the effect then flies toward missions[0] at 0.7 units per second. Within 0.05
    /// units it updates the CROWN mission, returns itself and releases the artifact from
    /// waitingBlockList. If the effect goes inactive first, the loop ends without either step.
    /// </summary>
    IEnumerator ButterFly(Block artifact)
    {
        bool isTweening = false;
        // The spawn point is the artifact's world position converted through GetLocalSPosition.
        Effect eft = CreateObject<Effect>(ObjectPoolType.UI, "A20_fly", false, new Vector2(ThreeMatchUI.Instance.GetLocalSPosition(artifact.transform.position).x, ThreeMatchUI.Instance.GetLocalSPosition(artifact.transform.position).y), Vector3.one * 72f);
        eft.transform.localRotation = Quaternion.identity;
        eft.Initialize(0f, true);
        Sequence seq = DOTween.Sequence();
        seq.Append(eft.transform.DOScale(144f, 0.2f));
        seq.Insert(0.2f, eft.transform.DOScale(72f, 0.2f));
        seq.OnComplete(() =>
        {
            ReturnObject(ObjectPoolType.BLOCKS, artifact.gameObject);
            artifact.Parent.Block = null;
            artifact.Parent = null;
            isTweening = true;
        });
        yield return new WaitUntil(() => isTweening);
        while (eft.isActiveAndEnabled)
        {
            float angle = CustomUtils.GetAngle(ThreeMatchUI.Instance.missions[0].transform.position, eft.transform.position);
            // The quaternion's z component is nudged by ±0.2 × deltaTime each frame, with the sign
            // taken from the angle to the mission icon.
            eft.transform.rotation = new Quaternion(eft.transform.rotation.x, eft.transform.rotation.y, eft.transform.rotation.z + (angle > 0 ? -Time.deltaTime * 0.2f : Time.deltaTime * 0.2f), eft.transform.rotation.w);
            eft.transform.position = Vector2.MoveTowards(new Vector2(eft.transform.position.x, eft.transform.position.y), new Vector2(ThreeMatchUI.Instance.missions[0].transform.position.x, ThreeMatchUI.Instance.missions[0].transform.position.y), 0.7f * Time.deltaTime);

            if (Vector3.Distance(ThreeMatchUI.Instance.missions[0].transform.position, eft.transform.position) <= 0.05f)
            {
                ThreeMatchUI.Instance.MissionUpdate(artifact.Code, LevelType.CROWN);
                ReturnObject(ObjectPoolType.UI, eft.gameObject);
                waitingBlockList.Remove(artifact);
                yield break;
            }
            // Yielding a non-yield-instruction value in a Unity coroutine waits one frame.
            yield return Time.deltaTime;
        }
    }
    /// <summary>
    /// The effect is chosen by the block code's first two characters, unless anotherCode overrides
    /// it. Codes that match no case produce no effect. The colour's int value is appended to the
    /// key: a G2 block whose GemColor is 3 spawns "G23_brok".
    /// </summary>
    void MatchAnimation(MapTile tile, string anotherCode = null)
    {
        Block Block = GetBlock(tile);
        if (Block == null) return;
        if (string.IsNullOrEmpty(Block.Code)) return;
        string tmpCode = string.Empty;
        if (anotherCode == null) tmpCode = Block.Code.Substring(0, 2);
        else tmpCode = anotherCode;
        Effect eft1 = null, eft2 = null;
        switch (tmpCode)
        {
            case "G2":
                {
                    // The G2, G3, G2X2 and G3X2 cases hide the block immediately. The G4 and _ITEM
                    // cases leave the block's visibility unchanged.
                    Block.gameObject.SetActive(false);
                    eft1 = CreateObject<Effect>(ObjectPoolType.SPINES, $"G2{(int)Block.GemColor}_brok", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft1.Initialize();
                    eft2 = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G2x3x_effect", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft2.Initialize();
                    break;
                }
            case "G3":
                {
                    Block.gameObject.SetActive(false);
                    eft1 = CreateObject<Effect>(ObjectPoolType.SPINES, $"G3{(int)Block.GemColor}_brok", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft1.Initialize();
                    eft2 = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G2x3x_effect", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft2.Initialize();
                    break;
                }
            case "G2_ITEM":
                {
                    // A G5 block or a block whose code does not start with G gets a random colour
                    // from GemColorInUse. Other blocks use their own colour. SetTrackTime(0.1f)
                    // starts the animation slightly in.
                    eft1 = CreateObject<Effect>(ObjectPoolType.SPINES, $"G2{(int)(Block.Code.Substring(0,2)=="G5" || Block.Code.Substring(0, 1) != "G" ? mapInfo.GemColorInUse[UnityEngine.Random.Range(0,mapInfo.GemColorInUse.Count)] : Block.GemColor)}_brok", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft1.Initialize();
                    eft1.SetTrackTime(0.1f);
                    eft2 = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G2x3x_effect", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft2.Initialize();
                    break;
                }
            case "G3_ITEM":
                {
                    eft1 = CreateObject<Effect>(ObjectPoolType.SPINES, $"G3{(int)(Block.Code.Substring(0, 2) == "G5" || Block.Code.Substring(0, 1) != "G" ? mapInfo.GemColorInUse[UnityEngine.Random.Range(0, mapInfo.GemColorInUse.Count)] : Block.GemColor)}_brok", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft1.Initialize();
                    eft1.SetTrackTime(0.1f);
                    eft2 = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G2x3x_effect", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft2.Initialize();
                    break;
                }

            case "G4":
                {
                    eft1 = CreateObject<Effect>(ObjectPoolType.SPINES, $"G4{(int)Block.GemColor}_brok", true, tile.transform.localPosition - Vector3.forward * 3f);
                    // The follow-up effect is spawned in the break animation's completion
                    // callback, so it plays after the break. The break itself sits at a z offset
                    // of 3 instead of 15.
                    eft1.Initialize(0f, false, () =>
                    {
                        Effect tmpEft = CreateObject<Effect>(ObjectPoolType.EFFECTS, $"G4X_effect_G4{(int)Block.GemColor}", true, tile.transform.localPosition - Vector3.forward * 15f);
                        tmpEft.Initialize();
                    });
                    break;
                }
            case "G4X2":
                {
                    eft1 = CreateObject<Effect>(ObjectPoolType.SPINES, $"G4{(int)Block.GemColor}_brok", true, tile.transform.localPosition - Vector3.forward * 3f);
                    eft1.Initialize(0f, false, () =>
                    {
                        Effect tmpEft = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G4X_effectX3", true, tile.transform.localPosition - Vector3.forward * 15f);
                        tmpEft.Initialize();
                        Effect tmpEft2 = CreateObject<Effect>(ObjectPoolType.EFFECTS, $"G4X_effect_G4{(int)Block.GemColor}", true, tile.transform.localPosition - Vector3.forward * 15f);
                        tmpEft2.Initialize();
                    });
                    break;
                }
            case "G2X2":
                {
                    Block.gameObject.SetActive(false);
                    eft1 = CreateObject<Effect>(ObjectPoolType.SPINES, $"G2{(int)Block.GemColor}_brokx3", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft1.Initialize();
                    eft2 = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G2x3x_effectX3", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft2.Initialize();
                    break;
                }
            case "G3X2":
                {
                    Block.gameObject.SetActive(false);
                    eft1 = CreateObject<Effect>(ObjectPoolType.SPINES, $"G3{(int)Block.GemColor}_brokx3", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft1.Initialize();
                    eft2 = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G2x3x_effectX3", true, tile.transform.localPosition - Vector3.forward * 15f);
                    eft2.Initialize();
                    break;
                }
        }
    }
    /// <summary>
    /// While the state is not READY, each tick resets the timer. A hint therefore appears only
    /// after WAIT_BEFORE_POTENTIAL_MATCH_CHECK of READY time, and only while hintBlockList is
    /// empty, so repeated ticks do not stack hints.
    /// </summary>
    public void SetHintTimer()
    {
        Singleton<CustomStopWatch>.Instance.StartTimer("BlockHint", SceneState.THREEMATCH, 0f, 0.1f, () =>
        {
            if (GetCurrentState() != GameState.READY)
            {
                Singleton<CustomStopWatch>.Instance.TimerReset("BlockHint");
                return;
            }
            if (Singleton<CustomStopWatch>.Instance.GetTimer("BlockHint") >= Constants.WAIT_BEFORE_POTENTIAL_MATCH_CHECK&& hintBlockList.Count<=0)
            {
                SetBlockHint();
            }
        });
    }
    /// <summary>
    /// Each hinted block gets a "&lt;code&gt;_hint" effect parented to it at local zero, and its
    /// own sprites are disabled so only the effect shows. DeleteBlockHint undoes this.
    /// </summary>
    void SetBlockHint()
    {
        List<MapTile> hints = CheckingMapTileMatchingReturn();
        if (hints != null)
        {
            for (int i = 0; i < hints.Count; ++i)
            {
                Effect hintEffect = CreateObject<Effect>(ObjectPoolType.SPINES, $"{hints[i].Block.Code}_hint");
                hintEffect.Initialize(0f, true);
                hintEffect.transform.parent = hints[i].Block.transform;
                hintEffect.transform.localPosition = Vector3.zero;
                if (hints[i].Block.GetComponent<SpriteRenderer>() != null) hints[i].Block.GetComponent<SpriteRenderer>().enabled = false;
                var tmpArray = hints[i].Block.GetComponentsInChildren<SpriteRenderer>();
                foreach (var spr in tmpArray)
                {
                    spr.enabled = false;
                }
                hintBlockList.Add(hints[i].Block);
            }
        }
    }
    void DeleteBlockHint()
    {
        for (int i = 0; i < hintBlockList.Count; ++i)
        {
            Effect hintEffect = hintBlockList[i].GetComponentInChildren<Effect>();
            // The effect is moved back under the pool's Spines child whose name matches the
            // effect's name before it is returned.
            hintEffect.transform.parent = Singleton<ObjectPoolManager>.Instance.Spines.transform.Find(hintEffect.name).transform;
            ReturnObject(ObjectPoolType.SPINES, hintEffect.gameObject);
            if (hintBlockList[i].GetComponent<SpriteRenderer>() != null) hintBlockList[i].GetComponent<SpriteRenderer>().enabled = true;
            var tmpArray = hintBlockList[i].GetComponentsInChildren<SpriteRenderer>();
            foreach (var spr in tmpArray)
            {
                spr.enabled = true;
            }
        }
        // Clearing the list lets SetHintTimer show a new hint.
        hintBlockList.Clear();
    }
    /// <summary>
    /// Outside loading, the arrows show only if some tile has a direction other than DOWN, and
    /// gravityTileList is refreshed from GetLastGravity. During loading the existing list is
    /// reused. Each time the timer reaches GRAVITY_VIEW_TIME in READY state, every list is played
    /// and the timer resets, so the display repeats.
    /// </summary>
    public void ShowGravity(bool isLoading=false, bool isAlready=false)
    {
        if (!isLoading)
        {
            if (!UseGravityCheck()) return;
            gravityTileList = GetLastGravity();
        }
        Singleton<CustomStopWatch>.Instance.StartTimer("Gravity", SceneState.THREEMATCH, Constants.GRAVITY_VIEW_TIME, 0.1f, () =>
        {
            if (GetCurrentState() != GameState.READY)
            {
                Singleton<CustomStopWatch>.Instance.TimerReset("Gravity");
                return;
            }
            if (Singleton<CustomStopWatch>.Instance.GetTimer("Gravity") >= Constants.GRAVITY_VIEW_TIME)
            {
                for (int i = 0; i < gravityTileList.Count; ++i)
                {
                    // Each list is played from its last index down to the first.
                    _ShowGravity(gravityTileList[i], gravityTileList[i].Count - 1);
                }
                Singleton<CustomStopWatch>.Instance.TimerReset("Gravity");
            }
        });
        if (isAlready)
        {
            Singleton<CustomStopWatch>.Instance.TimerReset("Gravity", Constants.GRAVITY_VIEW_TIME);
        }
    }
    /// <summary>
    /// Shows an arrow at `index`, then recurses with index - 1 after 0.1 s, so the arrows ripple
    /// along the list. Tiles outside the current map are skipped with no delay. For three tiles,
    /// indices 2, 1 and 0 appear at 0, 0.1 and 0.2 s. The walk stops when index goes negative or
    /// the state leaves READY.
    /// </summary>
    void _ShowGravity(List<MapTile> tileList, int index = 0)
    {
        if (GetCurrentState() != GameState.READY)
        {
            return;
        }
        if (tileList.Count <= 0 )
        {
            return;
        }
        if (0 > index)
        {
            return;
        }
        if (IsCurrentMapGem(tileList[index]))
        {
            GameObject obj = null;
            if (tileList[index].Direction == BlockDirection.NONE)
            {
                obj = CreateObject(ObjectPoolType.GRAVITYS, "D01");
            }
            else
            {
                // A Direction whose int value is 2 loads "D03". NONE uses "D01" directly.
                obj = CreateObject(ObjectPoolType.GRAVITYS, $"D0{(int)tileList[index].Direction + 1}");
            }
            SpriteRenderer spr = obj.GetComponent<SpriteRenderer>();
            Sequence seq = DOTween.Sequence();
            // Stops any tween still running on the pooled object before its position, scale and
            // alpha are reset.
            obj.transform.DOKill();
            obj.transform.localPosition = new Vector3(tileList[index].transform.localPosition.x, tileList[index].transform.localPosition.y, -12f);
            obj.transform.localScale = Vector3.zero;
            spr.color = new Color32(255, 255, 255, 0);
            // The arrow grows to 0.8 while fading to alpha 0.7 over 0.2 s, then shrinks and fades
            // out over the next 0.2 s.
            seq.Append(obj.transform.DOScale(0.8f, 0.2f).SetEase(Ease.OutBack));
            seq.Join(DOTween.ToAlpha(() => spr.color, x => spr.color = x, 0.7f, 0.2f));
            seq.Insert(0.2f, DOTween.ToAlpha(() => spr.color, x => spr.color = x, 0f, 0.2f));
            seq.Join(obj.transform.DOScale(0f, 0.2f).SetEase(Ease.InBack));
            seq.InsertCallback(0.1f, () =>
             {
                 _ShowGravity(tileList, --index);
             });
            seq.OnComplete(() =>
            {
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localScale = Vector3.zero;
            });
        }
        else
        {
            _ShowGravity(tileList, --index);
        }
    }
    /// <summary>
    /// Returns true as soon as any non-null tile's direction is neither NONE nor DOWN. A board
    /// using only default gravity returns false. Dimension 0 is treated as rows (y) and dimension 1
    /// as columns (x).
    /// </summary>
    bool UseGravityCheck()
    {
        MapTile tile;
        MapTile[,] mapTiles = mapInfo.MapTiles;
        int row = mapTiles.GetLength(0);
        int col = mapTiles.GetLength(1);
        for (int y = 0; y < row; ++y)
        {
            for (int x = 0; x < col; ++x)
            {
                tile = mapTiles[y, x];
                if (tile == null)
                {
                    continue;
                }

                if (tile.Direction != BlockDirection.NONE && tile.Direction != BlockDirection.DOWN)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
