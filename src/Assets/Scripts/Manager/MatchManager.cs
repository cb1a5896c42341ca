/*
 * Plays one turn of a three-match board: it can pick and perform an automatic swap, animates the
 * exchange of two blocks with DOTween, checks the result for lines or special combinations, and
 * bursts matched tiles while counting combos. MainBlock and TargetBlock are shared state. Callers
 * set them before SwapGems, and SwapMatching and CancelSwap read them afterwards. Setup runs in
 * order: FirstIntialize stops work and clears lists, SecondInitialize builds spawn tiles and
 * missions, and StartGame creates blocks and enters READY. Game state, level, auto settings and
 * the current map origin live on m_GameManager and are reached through thin accessors.
 */
using DG.Tweening;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MatchManager : Singleton<MatchManager>
{
    /// <summary>
    /// combo and soundCombo go up by one for each UpdateMatching or CoUpdateMatching call that
    /// matched, not once per line. soundCombo also picks the combo clip. Nothing in this class
    /// resets either one.
    /// </summary>
    public int combo { get; set; }
    public int soundCombo { get; set; }
    /// <summary>
    /// Set to true by SwapMatching once a player or auto swap produces a match; this class never
    /// sets it back to false.
    /// </summary>
    public bool isMatching { get; set; } = false;
    public bool isUseItem { get; set; } = false;

    #region Auto Match
    /// <summary>
    /// Performs one automatic move. It first tries any ability-gem swap inside the visible map
    /// window and returns as soon as one is started. Otherwise it filters _Auto_MatchTileList by
    /// level type, orders it with several sorts and swaps the first candidate. Each Sort reorders
    /// the whole list by its own key, so the last sort applied sets the main order.
    /// </summary>
    void _Auto_MatchProcess()
    {
        // Both bounds are inclusive, and columns are scanned outermost, so the first qualifying
        // tile in that order wins.
        for(int i = GetCurrentMapPosX(); i <= GetCurrentMapMaxX(); i++)
        {
            for(int j = GetCurrentMapPosY(); j <= GetCurrentMapMaxY(); j++)
            {
                if (_Auto_FindSpecialSwapMatching(GetMapTile(i, j)))
                {
                    return;
                }
            }
        }
        // Candidates to drop are gathered here and removed after each scan, so the list is never
        // changed while it is being indexed.
        List<AutoMatch> deleteList = new List<AutoMatch>();
        // Each level type keeps only the candidates that can advance its goal; SCORE keeps every
        // candidate.
        switch(GameData.type)
        {
            case LevelType.SCORE:
                break;
            case LevelType.JEWEL:
                // Candidate i is compared only with mission i, and candidates past the mission
                // count are kept unchecked. For an uncleared mission, the candidate survives only
                // when its main block code equals the mission code at characters 0 and 2. For
                // example, a mission code "X1Y" keeps a block coded "X2Y". Both codes need at
                // least three characters.
                for(int i = 0; i < _Auto_MatchTileList.Count && i < ThreeMatchUI.Instance.missions.Count; i++)
                {
                    if (!string.IsNullOrEmpty(ThreeMatchUI.Instance.missions[i].code))
                    {
                        if (!ThreeMatchUI.Instance.missions[i].isClear)
                        {
                            if (ThreeMatchUI.Instance.missions[i].code.Substring(0, 1) != _Auto_MatchTileList[i].main.Block.Code.Substring(0, 1) ||
                                ThreeMatchUI.Instance.missions[i].code.Substring(2, 1) != _Auto_MatchTileList[i].main.Block.Code.Substring(2, 1))
                            {
                                deleteList.Add(_Auto_MatchTileList[i]);
                            }
                        }
                    }
                }
                for (int i = 0; i < deleteList.Count; i++)
                    _Auto_MatchTileList.Remove(deleteList[i]);
                break;
            case LevelType.SKILL_JEWEL:
                // Every candidate is tested against each uncleared mission with a code. A mission
                // it serves is skipped with continue; any other mission queues the candidate for
                // removal. A candidate can therefore be queued once per mission it does not serve,
                // and a later Remove of an entry that is already gone does nothing.
                _Auto_MatchTileList.ForEach(a =>
                {
                    for (int i = 0; i < _Auto_MatchTileList.Count && i < ThreeMatchUI.Instance.missions.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(ThreeMatchUI.Instance.missions[i].code))
                        {
                            if (!ThreeMatchUI.Instance.missions[i].isClear)
                            {
                                // Checks the main block and every tile in the candidate's line for
                                // the prefix; a hit serves only the mission code paired with it
                                // here.
                                if (a.main.Block.Code.Substring(0, 2) == "G2" || a.tile.Find(x => x.Block.Code.Substring(0, 2) == "G2") != null)
                                {
                                    if (ThreeMatchUI.Instance.missions[i].code == "GH")
                                        continue;
                                }
                                if (a.main.Block.Code.Substring(0, 2) == "G3" || a.tile.Find(x => x.Block.Code.Substring(0, 2) == "G3") != null)
                                {
                                    if (ThreeMatchUI.Instance.missions[i].code == "GV")
                                        continue;
                                }
                                if (a.main.Block.Code.Substring(0, 2) == "G4" || a.tile.Find(x => x.Block.Code.Substring(0, 2) == "G4") != null)
                                {
                                    if (ThreeMatchUI.Instance.missions[i].code == "GB")
                                        continue;
                                }
                                if (a.main.Block.Code.Substring(0, 2) == "G5" || a.tile.Find(x => x.Block.Code.Substring(0, 2) == "G5") != null)
                                {
                                    if (ThreeMatchUI.Instance.missions[i].code == "G50")
                                        continue;
                                }
                                // The candidate's own GemMatchType can also serve the mission with
                                // the paired code.
                                if (a.type == GemMatchType.GH && ThreeMatchUI.Instance.missions[i].code == "GH")
                                    continue;
                                if (a.type == GemMatchType.GV && ThreeMatchUI.Instance.missions[i].code == "GV")
                                    continue;
                                if (a.type == GemMatchType.GB && ThreeMatchUI.Instance.missions[i].code == "GB")
                                    continue;
                                if (a.type == GemMatchType.RAINBOW && ThreeMatchUI.Instance.missions[i].code == "G50")
                                    continue;
                                // A third test for the same pairings, made through
                                // AutoMatch.UseAbility with the block code.
                                if (a.UseAbility("G2") && ThreeMatchUI.Instance.missions[i].code == "GH")
                                    continue;
                                if (a.UseAbility("G3") && ThreeMatchUI.Instance.missions[i].code == "GV")
                                    continue;
                                if (a.UseAbility("G4") && ThreeMatchUI.Instance.missions[i].code == "GB")
                                    continue;
                                if (a.UseAbility("G5") && ThreeMatchUI.Instance.missions[i].code == "G50")
                                    continue;
                                deleteList.Add(a);
                            }
                        }
                    }
                });
                for (int i = 0; i < deleteList.Count; i++)
                    _Auto_MatchTileList.Remove(deleteList[i]);
                break;
            case LevelType.STONE_TILE:
                // Only candidates for which UseTile(TileType.MULTI) is true are kept; the next
                // three cases filter the same way with their own predicate.
                for (int i = 0; i < _Auto_MatchTileList.Count; i++)
                {
                    if (!_Auto_MatchTileList[i].UseTile(TileType.MULTI))
                        deleteList.Add(_Auto_MatchTileList[i]);
                }
                for (int i = 0; i < deleteList.Count; i++)
                    _Auto_MatchTileList.Remove(deleteList[i]);
                break;
            case LevelType.ICE_TILE:
                for(int i = 0; i < _Auto_MatchTileList.Count; i++)
                {
                    if (!_Auto_MatchTileList[i].UseTile(TileType.GROWING))
                        deleteList.Add(_Auto_MatchTileList[i]);
                }
                for (int i = 0; i < deleteList.Count; i++)
                    _Auto_MatchTileList.Remove(deleteList[i]);
                break;
            case LevelType.GOLD_TILE:
                for (int i = 0; i < _Auto_MatchTileList.Count; i++)
                {
                    if (!_Auto_MatchTileList[i].PossibleGoldTile())
                        deleteList.Add(_Auto_MatchTileList[i]);
                }
                for (int i = 0; i < deleteList.Count; i++)
                    _Auto_MatchTileList.Remove(deleteList[i]);
                break;
            case LevelType.EXT_BLOCK:
                for (int i = 0; i < _Auto_MatchTileList.Count; i++)
                {
                    if (!_Auto_MatchTileList[i].UseObstacle())
                        deleteList.Add(_Auto_MatchTileList[i]);
                }
                for (int i = 0; i < deleteList.Count; i++)
                    _Auto_MatchTileList.Remove(deleteList[i]);
                break;
            // Drops candidates whose UseLock() is zero or less and orders the rest by UseLock()
            // from high to low. The sorts after the switch then reorder this list again.
            case LevelType.CROWN:
                for(int i = 0; i < _Auto_MatchTileList.Count; i++)
                {
                    if (_Auto_MatchTileList[i].UseLock() <= 0)
                    {
                        deleteList.Add(_Auto_MatchTileList[i]);
                    }
                }
                for (int i = 0; i < deleteList.Count; i++)
                    _Auto_MatchTileList.Remove(deleteList[i]);
                _Auto_MatchTileList.Sort((a, b) =>
                {
                    if (a.UseLock() > b.UseLock())
                        return -1;
                    else if (a.UseLock() < b.UseLock())
                        return 1;
                    else
                        return 0;
                });
                break;
        }

        // Puts higher GemMatchType values first.
        _Auto_MatchTileList.Sort((a, b) =>
        {
            if (a.type > b.type) return -1;
            else if (a.type < b.type) return 1;
            else return 0;
        });
        // Puts candidates for which UseAbility() is true ahead of the rest.
        _Auto_MatchTileList.Sort((a, b) =>
        {
            if (a.UseAbility() && !b.UseAbility())
                return -1;
            else if(b.UseAbility() && !a.UseAbility())
                return 1;
            return 0;
        });
        // Runs only when GetObstacle(false) reports at least one; as the final sort, it puts
        // obstacle-clearing candidates first.
        if (GetObstacle(false) >= 1)
        {
            _Auto_MatchTileList.Sort((a, b) =>
            {
                if (a.UseObstacle() && !b.UseObstacle())
                    return -1;
                else if(b.UseObstacle() && !a.UseObstacle())
                    return 1;
                return 0;
            });
        }

        AutoMatch tile = null;
        // Performs the best filtered candidate. SwapGems reads MainBlock and TargetBlock, so those
        // two must be assigned first.
        if (_Auto_MatchTileList.Count >= 1)
        {
            
            tile = _Auto_MatchTileList[0];
            MainBlock = tile.main.Block;
            TargetBlock = tile.target.Block;
            SwapGems();
        }
        else
        {
            // Nothing passed the level filter, so the candidate list is rebuilt and ordered
            // without it. The random comparer returns -1, 0 or 1 and varies the order of equal
            // candidates between calls. This branch needs at least one candidate, because index 0
            // is read without a check.
            _Auto_GetMatchingList();
            _Auto_MatchTileList.Sort((a, b) =>
            {
                return a == b ? 0 : UnityEngine.Random.Range(-1, 2);
            });
            _Auto_MatchTileList.Sort((a, b) =>
            {
                if (a.type > b.type) return -1;
                else if (a.type < b.type) return 1;
                else return 0;
            });
            _Auto_MatchTileList.Sort((a, b) =>
            {
                if (a.UseAbility() && !b.UseAbility())
                    return -1;
                else if (b.UseAbility() && !a.UseAbility())
                    return 1;
                return 0;
            });
            if (GetObstacle(false) >= 1)
            {
                _Auto_MatchTileList.Sort((a, b) =>
                {
                    if (a.UseObstacle() && !b.UseObstacle())
                        return -1;
                    else if (b.UseObstacle() && !a.UseObstacle())
                        return 1;
                    return 0;
                });
            }
            tile = _Auto_MatchTileList[0];
            MainBlock = tile.main.Block;
            TargetBlock = tile.target.Block;
            SwapGems();
        }
    }
    /// <summary>
    /// True only for a block whose parent tile exists, has no lock, and either holds a gem or holds
    /// a DELIVERY block.
    /// </summary>
    bool PossibleMoveBlock(Block block)
    {
        if (block == null)
            return false;
        if (block.Parent == null)
            return false;
        if (block.Parent.Lock != null)
            return false;
        if (!IsGem(block.Parent) && block.BlockType != BlockType.DELIVERY)
            return false;
        return true;
    }
    /// <summary>
    /// Starts a swap between an ability gem on tile and one of its four neighbours, then returns
    /// true. A neighbour that is null or locked is skipped.
    /// </summary>
    private bool _Auto_FindSpecialSwapMatching(MapTile tile)
    {
        Block block = GetBlock(tile);
        if (block == null)
            return false;
        if (!IsAbilityGem(block))
            return false;
        // The values 0 to 3 are cast to MapTileDirection, so the first four members of that enum
        // are the directions searched.
        for(int i = 0; i <= 3; i++)
        {
            Block b = GetNeighborBlock(tile, (MapTileDirection)i);
            if (b == null)
                continue;
            if (b.Parent.Lock != null)
                continue;
            // When either block is coded "G50", the swap happens only if both are BlockType.GEM.
            // Otherwise the neighbour can still qualify below as an ability gem.
            if (block.Code == "G50" || b.Code == "G50")
            {
                if (block.BlockType == BlockType.GEM && b.BlockType == BlockType.GEM)
                {
                    MainBlock = block;
                    TargetBlock = b;
                    SwapGems();
                    return true;
                }
            }
            if (!IsAbilityGem(b))
                continue;
            MainBlock = block;
            TargetBlock = b;
            SwapGems();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Builds a candidate for moving block into its neighbour in dir. Every cell counted by _l, _r,
    /// _u and _d must match the moving gem's colour; otherwise the method returns without adding
    /// anything. Offsets are measured from the target tile, the cell the gem moves into. For
    /// example, _l = 1 and _r = 1 check the two cells beside the target, which with the moved gem
    /// forms a line of three.
    /// </summary>
    private void _Auto_FindMatchingGem(Block block, GemMatchType type, MapTileDirection dir, int _l = 0, int _r = 0, int _u = 0, int _d = 0)
    {
        if (block == null)
            return;
        if (block.Parent.Lock != null)
            return;
        MapTile tile = block.Parent;
        if (tile == null)
            return;
        AutoMatch auto = new AutoMatch();
        auto.type = type;
        auto.main = tile;
        // The target is the neighbouring tile the gem would move into; without one there is no
        // swap.
        auto.target = GetNeighborMapTile(tile, dir);
        if (auto.target == null)
            return;
        if (!PossibleMoveBlock(auto.main.Block) || !PossibleMoveBlock(auto.target.Block))
            return;

        // As the calls show, left and right change Y, and up and down change X. Each accepted cell
        // is appended to auto.tile.
        for (int i = 1; i <= _l; i++)
        {
            if(!_Auto_FindMatchingGem(auto.main, auto.target, 0, -i, ref auto.tile))
            {
                return;
            }
        }
        for (int i = 1; i <= _r; i++)
        {
            if (!_Auto_FindMatchingGem(auto.main, auto.target, 0, i, ref auto.tile))
            {
                return;
            }
        }
        for (int i = 1; i <= _u; i++)
        {
            if (!_Auto_FindMatchingGem(auto.main, auto.target, -i, 0, ref auto.tile))
            {
                return;
            }
        }
        for (int i = 1; i <= _d; i++)
        {
            if (!_Auto_FindMatchingGem(auto.main, auto.target, i, 0, ref auto.tile))
            {
                return;
            }
        }

        // Added only when every requested cell matched.
        _Auto_MatchTileList.Add(auto);
    }
    /// <summary>
    /// Tests one cell at center plus (posX, posY). Coordinates below 0, or past the current map
    /// start plus ROW - 1 or COL - 1, fail. The cell must hold a NORMAL gem of tile's colour that
    /// belongs to the current map. A locked cell is accepted only when its lock code starts with
    /// "L1". Accepted cells go into list, and false makes the caller drop the candidate.
    /// </summary>
    private bool _Auto_FindMatchingGem(MapTile tile, MapTile center, int posX, int posY, ref List<MapTile> list)
    {
        if (center.X + posX < 0 || center.X + posX > GetCurrentMapPosX() + Constants.ROW - 1 ||
            center.Y + posY < 0 || center.Y + posY > GetCurrentMapPosY() + Constants.COL - 1)
        {
            return false;
        }
        else
        {
            if (IsGem(GetBlock(center.X + posX, center.Y + posY)) && IsSameColor(tile, GetMapTile(center.X + posX, center.Y + posY)) &&
                GetGemState(GetBlock(center.X + posX, center.Y + posY)) == GemState.NORMAL && IsCurrentMapGem(GetMapTile(center.X + posX, center.Y + posY)))
            {
                if (GetLock(center.X + posX, center.Y + posY) != null)
                {
                    if (!string.IsNullOrEmpty(GetLock(center.X + posX, center.Y + posY).Code))
                    {
                        if (GetLock(center.X + posX, center.Y + posY).Code.Substring(0, 2) == "L1")
                        {
                            list.Add(GetMapTile(center.X + posX, center.Y + posY));
                        }
                        else return false;
                    }
                    else return false;
                }
                else list.Add(GetMapTile(center.X + posX, center.Y + posY));
            }
            else return false;
        }
        return true;
    }
    #endregion

    /// <summary>
    /// Caches the level info from the game manager in mapInfo.
    /// </summary>
    private void Start()
    {
        mapInfo = m_GameManager.LevelInfo;
    }

    /// <summary>
    /// Timers and coroutines are stopped before the tile and hint lists are cleared, so no running
    /// routine keeps using them. Game data is then reset with 0 and the mission UI is turned off.
    /// </summary>
    public void FirstIntialize()
    {
        CustomStopWatch.Instance.StopAllTimer(SceneState.THREEMATCH);
        StopAllCoroutines();

        activeMapTileList.Clear();
        gravityTileList.Clear();
        spawnTileList.Clear();
        teleportTileList.Clear();

        hintBlockList.Clear();

        m_GameManager.InitializeData(0);
        ThreeMatchUI.Instance.Initialize();
        ThreeMatchUI.Instance.DisableMission();
    }
    /// <summary>
    /// Builds the spawn tiles and the tile type lists, resets the camera, then sets up the missions
    /// and shows the mission popup.
    /// </summary>
    public void SecondInitialize()
    {
        spawnTileList = GetSpawnTile();

        SetMapTileTypeList();

        CameraPositionReset();
        ThreeMatchUI.Instance.InitializeMissions();
        ThreeMatchUI.Instance.ShowMissionPopup();
    }

    /// <summary>
    /// Re-enables the back key, starts the hint timer and launches block creation before entering
    /// READY. If CheckingMapTileMatchingAll(true) finds no possible move, the board is shuffled. It
    /// also starts the tutorial and counts this play.
    /// </summary>
    public void StartGame()
    {
        PopupManager.Instance.disableBackSpace = false;

        SetHintTimer();
        ShowGravity(false, false);
        StartCoroutine(CreateBlock());
        SetCurrentState(GameState.READY);

        if (!CheckingMapTileMatchingAll(true))
        {
            StartCoroutine(SurffleBlock());
        }
        StartTutorial(true);
        VolatileData.playCount++;
        VolatileData.adsCount++;
    }

    /// <summary>
    /// GameData.stage is 1-based, so stage n reads STAGE_DATA[n - 1], and stage 0 is skipped. A
    /// tutorial starts only when STORY_ID is positive and STORY_START equals "START".
    /// </summary>
    public void StartTutorial(bool isStart)
    {
        if(GameData.stage >= 1 && PARSINGDATA.STAGE_DATA.STAGE_DATA[GameData.stage-1].STORY_ID > 0)
        {
            if(PARSINGDATA.STAGE_DATA.STAGE_DATA[GameData.stage - 1].STORY_START == "START")
                TutorialUI.Instance.StartTutorial(isStart, PARSINGDATA.STAGE_DATA.STAGE_DATA[GameData.stage - 1].STORY_ID);
        }
    }

    /// <summary>
    /// Resets the camera and gravity display. If the missions are cleared, the state becomes
    /// MAP_MOVING. Otherwise the board goes to READY when a move exists or is shuffled when none
    /// does. The stage then fails if moves are zero or fewer, and the owl flag is cleared when the
    /// owl is no longer enabled.
    /// </summary>
    public void NextInitialize()
    {
        CameraPositionReset();
        ShowGravity(true, true);
        
        
        if (ThreeMatchUI.Instance.MissionClearCheck())
        {
            SetCurrentState(GameState.MAP_MOVING);
        }
        else
        {
            if (CheckingMapTileMatchingAll(true))
            {
                SetCurrentState(GameState.READY);
            }
            else
            {
                StartCoroutine(SurffleBlock());
            }

            if (GameData.move <= 0)
            {
                StageFailed();
            }

            if (!ThreeMatchUI.Instance.owl.owlEnable && GameData.alreadyOwl)
            {
                GameData.alreadyOwl = false;
                ThreeMatchUI.Instance.DisableOwl();
            }
        }
    }

    /// <summary>
    /// These accessors read and write m_GameManager, which holds the game state, level, auto
    /// settings and current map origin.
    /// </summary>
    public GameState GetCurrentState()
    {
        return m_GameManager.CurrentGameState;
    }
    public void SetCurrentState(GameState state)
    {
        m_GameManager.CurrentGameState = state;
    }

    public int GetCurrentLevel()
    {
        return m_GameManager.Level;
    }
    public void SetCurrentLevel(int level)
    {
        m_GameManager.Level = level;
    }
    public void SetCurrentAuto(bool auto)
    {
        m_GameManager.Auto = auto;
    }
    public void SetCurrentAutoRate(int auto)
    {
        m_GameManager.AutoRate = auto;
    }

    public int GetCurrentMapPosX()
    {
        return m_GameManager.CurrentMapStartPosX;
    }
    public int GetCurrentMapPosY()
    {
        return m_GameManager.CurrentMapStartPosY;
    }

    public int GetCurrentMapOrder()
    {
        return m_GameManager.CurrentMapOrder;
    }

    /// <summary>
    /// Exchanges MainBlock and TargetBlock between their parent tiles in the model at once, then
    /// animates the move. Because the parents are already swapped, calling it again with the same
    /// two blocks reverses the move, which is how CancelSwap undoes it.
    /// </summary>
    void SwapGems(bool IsCancled = false)
    {
        Singleton<AudioManager>.Instance.PlaySound("swap", false, 1f);

        // Parents and positions are captured first because the reassignment below makes each
        // block's Parent point at the other tile.
        MapTile MainParent = MainBlock.Parent;
        MapTile TargetParent = TargetBlock.Parent;

        var mainPos = MainBlock.transform.localPosition;
        var targetPos = TargetBlock.transform.localPosition;

        MainParent.Block = TargetBlock;
        TargetParent.Block = MainBlock;

        MainParent.Block.Parent = MainParent;
        TargetParent.Block.Parent = TargetParent;

        // Special pairs are two ability gems, or "G50" with any gem. Only MainBlock is tweened,
        // SpecialSwapMatching resolves the pair when the tween ends, and the move is spent when
        // the tween starts.
        if (IsAbilityGem(MainParent.Block) && IsAbilityGem(TargetParent.Block)
            || (MainParent.Block.Code == "G50" && IsGem(TargetParent.Block)) || (TargetParent.Block.Code == "G50" && IsGem(MainParent.Block)))
        {
            MainBlock.transform.DOMove(targetPos, Constants.ANIMATION_DURATION).SetEase(Ease.Linear).OnComplete(() =>
            {
                SetCurrentState(GameState.MATCH_CHECK);
                DeleteBlockHint();

                SpecialSwapMatching(MainParent, TargetParent);

                StartCoroutine(DropBlock());
            });
            ThreeMatchUI.Instance.DelMove(1);
        }
        else
        {
            var seq = DOTween.Sequence();
            // Shifts MainBlock by -0.1 in z so the two blocks are not at the same depth while they
            // cross; z is set to -2.0 when the sequence ends.
            MainBlock.transform.localPosition = MainBlock.transform.localPosition + (Vector3.forward * -0.1f);
            seq.Append(MainBlock.transform.DOMove(targetPos, Constants.ANIMATION_DURATION).SetEase(Ease.Linear));
            seq.Join(TargetBlock.transform.DOMove(mainPos, Constants.ANIMATION_DURATION).SetEase(Ease.Linear));
            // Over the first half of ANIMATION_DURATION, MainBlock grows to 1.3 and TargetBlock
            // shrinks to 0.9. The inserts at the halfway point return both to 1.0 by the end.
            seq.Join(MainBlock.transform.DOScale(1.3f, Constants.ANIMATION_DURATION / 2.0f));
            seq.Join(TargetBlock.transform.DOScale(0.9f, Constants.ANIMATION_DURATION / 2.0f));
            seq.Insert(Constants.ANIMATION_DURATION / 2.0f, MainBlock.transform.DOScale(1.0f, Constants.ANIMATION_DURATION / 2.0f));
            seq.Insert(Constants.ANIMATION_DURATION / 2.0f, TargetBlock.transform.DOScale(1.0f, Constants.ANIMATION_DURATION / 2.0f));

            seq.OnComplete(() =>
            {
                MainBlock.transform.localPosition = new Vector3(MainBlock.transform.localPosition.x, MainBlock.transform.localPosition.y, -2.0f);
                // A cancelled swap is already the reversal, so it skips matching and simply goes
                // back to READY.
                if (!IsCancled)
                {
                    SetCurrentState(GameState.MATCH_CHECK);
                    SwapMatching();
                }
                else
                {
                    SetCurrentState(GameState.READY);
                }
            });
        }
    }

    void CancelSwap()
    {
        SwapGems(true);
    }

    /// <summary>
    /// If SwapSpecialBlockCompare accepts the pair, it counts as a match with no line check.
    /// Otherwise both blocks are checked, and a swap with no match is reversed. On success,
    /// delivery objects are checked at both new tiles, blocks drop, the hint is cleared and one
    /// move is spent.
    /// </summary>
    public void SwapMatching()
    {
        bool matchOk = false;
        if (!SwapSpecialBlockCompare(MainBlock, TargetBlock))
        {
            // Non-short-circuit |= runs UpdateMatching on TargetBlock even after MainBlock
            // matched, so lines through both blocks can burst.
            matchOk |= UpdateMatching(MainBlock);
            matchOk |= UpdateMatching(TargetBlock);
        }
        else
        {
            matchOk |= true;
        }
        if (!matchOk)
        {
            CancelSwap();
        }
        else
        {
            CheckDeliveryObject(MainBlock.Parent);
            CheckDeliveryObject(TargetBlock.Parent);

            StartCoroutine(DropBlock());
            DeleteBlockHint();

            ThreeMatchUI.Instance.DelMove(1);
            isMatching = true;
        }
    }
    /// <summary>
    /// Collects six candidate lines around block from FindMatchingGem with the distance sets shown,
    /// and counts a line as a match at three or more tiles. With isChecking true, it returns true
    /// at the first qualifying line without bursting anything or changing the combo counters. A
    /// true SpecialMatching result handles the block instead of the lines.
    /// </summary>
    public bool UpdateMatching(Block block, bool isChecking = false)
    {
        List<List<MapTile>> matchingList = new List<List<MapTile>>();
        bool isMatch = false;
        bool isGoldTile = false;

        matchingList.Add(FindMatchingGem(block, 1, 1, 0, 0));
        matchingList.Add(FindMatchingGem(block, 0, 0, 1, 1));
        matchingList.Add(FindMatchingGem(block, 2, 0, 0, 0));
        matchingList.Add(FindMatchingGem(block, 0, 2, 0, 0));
        matchingList.Add(FindMatchingGem(block, 0, 0, 2, 0));
        matchingList.Add(FindMatchingGem(block, 0, 0, 0, 2));

        if(IsArtifact(block))
        {
            FindArtifact(block);
        }

        if (!SpecialMatching(block, isChecking))
        {
            foreach (var matching in matchingList)
            {
                if (matching.Count >= 3)
                {
                    if (isChecking)
                        return true;
                    foreach (var tile in matching)
                    {
                        // isGoldTile is never reset, so a gold tile in one line also marks every
                        // tile burst in later lines as gold.
                        isGoldTile |= UseGoldTile(tile);
                        if (IsAbilityGem(tile.Block))
                        {
                            isGoldTile |= UseGoldTileAbility(tile);
                        }
                        // A tile that is not NORMAL ends the method with false, even when earlier
                        // lines in matchingList have already burst.
                        if (GetGemState(tile.Block) != GemState.NORMAL)
                            return false;
                    }
                    foreach (var tile in matching)
                    {
                        Singleton<AudioManager>.Instance.PlaySound("3match", false, 1f);
                        // Locked tiles go through AbilityBurst and the rest through Burst, both
                        // with delay 0.4f and ScoreType.NORMAL.
                        if (tile.Lock == null)
                            Burst(tile, isGoldTile, 0.4f, true, ScoreType.NORMAL, true);
                        else
                            AbilityBurst(tile, isGoldTile, 0.4f, true, ScoreType.NORMAL, true);
                        isMatch = true;
                    }
                    // The clip comes from soundCombo before it is incremented, with 9 and above
                    // held at 8. For example, 3 plays "combo3" and 12 plays "combo8". It plays
                    // once for each qualifying line.
                    if (soundCombo >= 1)
                        Singleton<AudioManager>.Instance.PlaySound(string.Format("combo{0}", soundCombo >= 9 ? 8 : soundCombo), false, 1f);
                }
            }
            if (isMatch)
            {
                soundCombo++;
                combo++;
            }
        }
        else
        {
            if (!isChecking)
            {
                soundCombo++;
                combo++;
            }
            return true;
        }

        return isMatch;
    }

    /// <summary>
    /// Same matching as UpdateMatching with isChecking false, but it first waits
    /// Constants.BLOCK_MATCH_DELAYCOUNT end-of-frame steps. It then rechecks the block, because
    /// during the wait it may have been destroyed, removed from its tile, deactivated or left the
    /// NORMAL state. Unity's overloaded null check also catches a destroyed block. No result is
    /// returned, so the caller cannot tell whether anything matched.
    /// </summary>
    private IEnumerator CoUpdateMatching(Block block)
    {
        for (int i = 0; i < Constants.BLOCK_MATCH_DELAYCOUNT; i++)
            yield return new WaitForEndOfFrame();

        if (block == null)
            yield break;
        if (block.Parent == null)
            yield break;
        if (!block.gameObject.activeInHierarchy)
            yield break;
        if (block.GemState != GemState.NORMAL)
            yield break;

        List<List<MapTile>> matchingList = new List<List<MapTile>>();
        bool isMatch = false;
        bool isGoldTile = false;

        matchingList.Add(FindMatchingGem(block, 1, 1, 0, 0));
        matchingList.Add(FindMatchingGem(block, 0, 0, 1, 1));
        matchingList.Add(FindMatchingGem(block, 2, 0, 0, 0));
        matchingList.Add(FindMatchingGem(block, 0, 2, 0, 0));
        matchingList.Add(FindMatchingGem(block, 0, 0, 2, 0));
        matchingList.Add(FindMatchingGem(block, 0, 0, 0, 2));

        if (IsArtifact(block))
        {
            FindArtifact(block);
        }

        if (!SpecialMatching(block, false))
        {
            foreach (var matching in matchingList)
            {
                if (matching.Count >= 3)
                {
                    foreach (var tile in matching)
                    {
                        isGoldTile |= UseGoldTile(tile);
                        if (IsAbilityGem(tile.Block))
                        {
                            isGoldTile |= UseGoldTileAbility(tile);
                        }
                        // Stops the routine at a non-NORMAL tile, leaving earlier lines already
                        // burst and the combo counters unchanged.
                        if (GetGemState(tile.Block) != GemState.NORMAL)
                            yield break;
                    }
                    foreach (var tile in matching)
                    {
                        Singleton<AudioManager>.Instance.PlaySound("3match", false, 1f);
                        if (tile.Lock == null)
                            Burst(tile, isGoldTile, 0.4f, true, ScoreType.NORMAL, true);
                        else
                            AbilityBurst(tile, isGoldTile, 0.4f, true, ScoreType.NORMAL, true);
                        isMatch = true;
                    }
                    if (soundCombo >= 1)
                        Singleton<AudioManager>.Instance.PlaySound(string.Format("combo{0}", soundCombo >= 9 ? 8 : soundCombo), false, 1f);
                }
            }
            if (isMatch)
            {
                soundCombo++;
                combo++;
            }
        }
        else
        {
            // The special match counts as a combo step here; unlike in UpdateMatching, there is no
            // checking mode to skip the counters.
            soundCombo++;
            combo++;
            yield break;
        }

        yield break;
    }
}
