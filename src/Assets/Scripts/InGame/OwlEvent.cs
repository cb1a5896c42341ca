/*
 * Runs an owl side event on the match board, driven by Spine animations and DOTween sequences.
 * Init plays the arrival animation and draws a mission from parsed event data. OwlUpdate counts
 * matched block codes down toward the mission goal, and Move steps the owl along its path once per
 * turn. Flight applies the mission's reward effect to the board, then leaves. Every animation
 * change goes through CompleteMethod, which routes track completions to OwlEvent_Complete;
 * move_out completion resets the owl and ends the matching process.
 */
using DG.Tweening;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine.Unity.Modules.AttachmentTools;

public class OwlEvent : MonoBehaviour
{
    /// <summary>
    /// Track 0 of this skeleton carries every owl animation; its state is read and replaced only
    /// through CompleteMethod.
    /// </summary>
    [SerializeField] SkeletonAnimation spine;
    [SerializeField] OwlInfo owlInfo;

    /// <summary>
    /// Material used to turn a sprite from spriteList into a region attachment for the skeleton's
    /// "item" slot in the cup effect.
    /// </summary>
    [SerializeField] Material _material;

    /// <summary>
    /// Searched by Name; the cup effect looks up the entry named "A10".
    /// </summary>
    [SerializeField]List<OwlSprite> spriteList = new List<OwlSprite>();
    /// <summary>
    /// Shared mission state: SetMission fills it, OwlUpdate lowers count, Move lowers move, and
    /// Flight reads eventType, code and the params.
    /// </summary>
    public OwlMission owlMission = new OwlMission();

    /// <summary>
    /// Cached in Awake so Init and the cup effect can change the "item" slot attachment.
    /// </summary>
    SkeletonRenderer spineRenderer;

    /// <summary>
    /// Move interpolates only the local x between these two positions; y and z come from the
    /// transform.
    /// </summary>
    [SerializeField] Vector3 originalPosition;//out
    [SerializeField] Vector3 endPosition;//in
    /// <summary>
    /// lb_move is the target the owl flies to for the ADD_TURN reward, where the leaf effect also
    /// spawns.
    /// </summary>
    [Space(5)]
    [Header("나중에 위치이동에 필요한 포지션값")]
    [SerializeField] Transform lb_move;//20230120

    //false인 경우 없음, true인 경우 있음
    public bool owlEnable;
    /// <summary>
    /// Set by OwlUpdate when count reaches zero; reset by Init and OwlReset, and while true
    /// OwlUpdate ignores all codes.
    /// </summary>
    public bool owlClear; //미션 성공여부
    /// <summary>
    /// Guards Flight so a second call does nothing until Init or OwlReset clears it.
    /// </summary>
    public bool owlFilght; //올빼미 날아갔는지  || 20230120

    /// <summary>
    /// Caches the renderer before any Init call, because Init edits its skeleton.
    /// </summary>
    void Awake()
    {
        spineRenderer = spine.GetComponent<SkeletonRenderer>();
    }

    /// <summary>
    /// The info panel stays hidden until move_in completes, and OwlEvent_Complete then shows it.
    /// The mission is drawn last, so the counter text is written while the panel is hidden.
    /// </summary>
    public void Init()
    {
        Singleton<AudioManager>.Instance.PlaySound("owlstart");
        CompleteMethod("move_in");
        owlInfo.main.SetActive(false);
        spineRenderer.skeleton.FindSlot("item").Attachment = null;
        owlEnable = true;
        owlClear = false;
        owlFilght = false;
        SetMission();
    }

    /// <summary>
    /// Called when move_out completes, so the next event must start with Init after the object is
    /// reactivated.
    /// </summary>
    public void OwlReset()
    {
        gameObject.SetActive(false);
        owlEnable = false;
        owlClear = false;
        owlFilght = false;
    }

    //모드에 따른 미션 랜덤뽑기
    public void SetMission()
    {
        // SCORE is the initial value passed to ParseEnum, which derives the mission type from the
        // current game mode name.
        EventMissionType type = EventMissionType.SCORE;
        type = CustomUtils.ParseEnum(type, GameData.type.ToString());
        // Only rows whose NOW_MISSION equals the type's name are candidates.
        List<MissionParseData> missionList = PARSINGDATA.EVENT_M_DATA.EVENT_M_DATA.FindAll(x => x.NOW_MISSION == type.ToString());
        List<int> missionChnList = new List<int>();

        // Each row's EMISSION_CHN is rounded into a parallel list. The index RandomArray returns
        // is used directly in missionList, so both lists must keep the same order and length.
        for (int cnt = 0; cnt < missionList.Count; cnt++)
        {
            missionChnList.Add(Mathf.RoundToInt(missionList[cnt].EMISSION_CHN));
        }
        int missionIndex = CustomUtils.RandomArray(missionChnList);
        owlMission.type = type;
        owlMission.subType = CustomUtils.ParseEnum(owlMission.subType, missionList[missionIndex].EMISSION_TYPE);
        owlMission.eventType = CustomUtils.ParseEnum(owlMission.eventType, missionList[missionIndex].EFFECT_TYPE);
        // move counts down in Move while maxmove keeps the starting limit, because Move's step
        // size divides by it.
        owlMission.move = missionList[missionIndex].TURN_LIMIT;
        owlMission.maxmove = missionList[missionIndex].TURN_LIMIT;
        owlMission.param1 = missionList[missionIndex].EFFECT_PARAM1;
        owlMission.param2 = missionList[missionIndex].EFFECT_PARAM2;
        // COMBO only sets the star icon. JEWEL builds "G1" plus a random in-use color number, so
        // color 3 gives "G13". LINE builds "G2{color}S", such as "G23S". The icon sprite takes the
        // same name. Any other subtype leaves code and icon as they were.
        switch (owlMission.subType)
        {
            case EventSubType.COMBO:
                owlInfo.icon.spriteName = "star00";
                break;
            case EventSubType.JEWEL:
                // The int Random.Range excludes its max, so the index always falls within
                // GemColorInUse.
                owlMission.code = string.Format("G1{0}", (int)Singleton<GameManager>.Instance.LevelInfo.GemColorInUse[UnityEngine.Random.Range(0, Singleton<GameManager>.Instance.LevelInfo.GemColorInUse.Count)]);
                owlInfo.icon.spriteName = owlMission.code;
                break;
            case EventSubType.LINE:
                owlMission.code = string.Format("G2{0}S", (int)Singleton<GameManager>.Instance.LevelInfo.GemColorInUse[UnityEngine.Random.Range(0, Singleton<GameManager>.Instance.LevelInfo.GemColorInUse.Count)]);
                owlInfo.icon.spriteName = owlMission.code;
                break;
        }
        // The goal count is written to the panel now, and Refresh rewrites it after each change.
        owlMission.count = missionList[missionIndex].EMISSION_QTY;
        owlInfo.count.text = owlMission.count.ToString();
    }

    public void Refresh()
    {
        owlInfo.count.text = owlMission.count.ToString();
    }

    /// <summary>
    /// Takes the code of a matched block. It returns early on an empty code, a cleared or inactive
    /// owl, or a goal already at zero.
    /// </summary>
    public void OwlUpdate(string code)
    {
        if (string.IsNullOrEmpty(code))
            return;
        if (owlClear)
            return;
        if (owlEnable)
        {
            if (owlMission.count <= 0)
                return;
            // COMBO missions never count down here. They still reach the success check below,
            // which fires only if count is already zero.
            if (owlMission.subType != EventSubType.COMBO)
            {
                // && binds tighter than ||, so a match is either an exact code match or both codes
                // starting with G2 or G3 with the same third character. Example: mission "G23S"
                // and matched "G33" both have a line prefix and the color '3', so they count.
                if (owlMission.code == code || ((owlMission.code.Substring(0, 2) == "G2" || owlMission.code.Substring(0, 2) == "G3") && (code.Substring(0, 2) == "G2" || code.Substring(0, 2) == "G3")) && owlMission.code.Substring(2, 1) == code.Substring(2, 1))
                {
                    // Clamps at zero so the counter never shows a negative value.
                    owlMission.count = owlMission.count - 1 <= 0 ? 0 : owlMission.count - 1;
                    // Punch effect: the panel scales to 1.2 over 0.1s, then back to 1 from 0.1s to
                    // 0.2s.
                    Sequence seq = DOTween.Sequence();
                    seq.Append(owlInfo.main.transform.DOScale(1.2f, 0.1f));
                    seq.Insert(0.1f, owlInfo.main.transform.DOScale(1f, 0.1f));
                    seq.OnComplete(() => { seq.Kill(); });
                    Refresh();
                }
            }

            // Success is flagged once, because owlClear makes later calls return at the top.
            if (owlMission.count <= 0)
            {
                Singleton<AudioManager>.Instance.PlaySound("owlsuccess");
                owlClear = true;
            }
        }
    }

    /// <summary>
    /// Called once per turn. On the last turn it leaves instead of walking, and the move_out
    /// completion then ends the event.
    /// </summary>
    public void Move()
    {
        Vector3 movePos = endPosition - originalPosition;
        owlMission.move--;
        CompleteMethod("move_right", true);
        if (owlMission.move >= 1)
        {
            // Step is (end−start)/(maxmove−1), and the owl stands (maxmove−move) steps from the
            // start. Example: maxmove 5, start x 0, end x 4: after the first call move is 4 and x
            // = 1×(4−3) = 1; when move is 1, x = 4. When maxmove is 1, the first call takes the
            // else branch, so this divisor is never zero.
            transform.DOLocalMoveX(originalPosition.x + (movePos.x / (owlMission.maxmove - 1)) * ((owlMission.maxmove - 1) - (owlMission.move - 1)), 1f).OnComplete(() =>
            {
                CompleteMethod("idle");
                // The board returns to READY only after the walk tween ends.
                Singleton<MatchManager>.Instance.SetCurrentState(GameState.READY);
            });
        }
        else
        {
            // On the final turn, no READY is set here; OwlEvent_Complete's move_out branch calls
            // EndMatchingProcess.
            owlInfo.main.SetActive(false);
            CompleteMethod("move_out");
        }
        Refresh();
    }

    /// <summary>
    /// Each branch builds one sequence: a 0.2s wait, a 1s flight to the target (arriving at 1.2s),
    /// the effect callback, and move_out at 1.5s. When no target exists, move_out plays at once. An
    /// effect type with no case leaves the owl in the looping flight animation.
    /// </summary>
    public void Flight()
    {
        if (owlFilght)
            return;
        Singleton<AudioManager>.Instance.PlaySound("owlfly");
        owlFilght = true;
        owlInfo.main.SetActive(false);
        CompleteMethod("action_flight", true);

        Sequence seq = DOTween.Sequence();
        List<MapTile> tileList = new List<MapTile>();
        MapTile randomTile = null;
        Vector3 lastPos;

        switch (owlMission.eventType)
        {
            case EventEffectType.ADD_TURN://턴획득 || 20230120
                seq.AppendInterval(0.2f);
                // Flies to lb_move, raised by 0.05, while keeping the owl's own z so its draw
                // depth stays the same.
                seq.Append(transform.DOMove(new Vector3(lb_move.transform.position.x, lb_move.transform.position.y + 0.05f, transform.position.z), 1f));
                seq.InsertCallback(1f, () => {
                    // param1 holds the number of turns to add, and int.Parse throws if it is not
                    // an integer.
                    ThreeMatchUI.Instance.AddMove(int.Parse(owlMission.param1));
                    Effect leaf = Singleton<ObjectPoolManager>.Instance.UI.Get("leaf_outUI").GetComponent<Effect>();
                    leaf.transform.localScale = Vector3.one;
                    leaf.transform.position = lb_move.transform.position + (Vector3.up * 0.025f);
                    leaf.Initialize(0f);
                });
                seq.InsertCallback(1.5f, () => {
                    CompleteMethod("move_out");
                });
                break;
            case EventEffectType.CLEAR_JEWEL:
                //지정된곳이 없으면 그냥 아무나 조준
                if (owlMission.param1 == "ON_MISSION")
                {
                    // ON_MISSION aims at the tiles matching the level's tile mission. Other
                    // mission types leave the list empty, so the fallback below applies.
                    if (owlMission.type == EventMissionType.ICE_TILE)
                        tileList = Singleton<MatchManager>.Instance.GetSameCodeTileList("T20");
                    else if (owlMission.type == EventMissionType.STONE_TILE)
                        tileList = Singleton<MatchManager>.Instance.GetSameCodeTileList("T10");
                    else if (owlMission.type == EventMissionType.GOLD_TILE)
                        tileList = Singleton<MatchManager>.Instance.GetSameCodeTileList("T30");
                }
                else if (owlMission.param1 == "BY_MISSION")
                {
                    // BY_MISSION collects gem neighbors, from all four sides, of every "O20"
                    // block. A tile bordering two such blocks is added once for each block.
                    List<MapTile> crateTileList = Singleton<MatchManager>.Instance.GetSameCodeBlockList("O20");
                    for (int crateTileIndex = 0; crateTileIndex < crateTileList.Count; crateTileIndex++)
                    {
                        for (int neighbor = 0; neighbor < 4; neighbor++)
                        {
                            MapTile neighborTile = crateTileList[crateTileIndex].NeighborMapTile[neighbor].tile;
                            if (neighborTile == null)
                                continue;
                            if (neighborTile.Block == null)
                                continue;
                            if (!Singleton<MatchManager>.Instance.IsGem(neighborTile))
                                continue;
                            if (!Singleton<MatchManager>.Instance.IsCurrentMapGem(neighborTile))
                                continue;
                            tileList.Add(neighborTile);
                        }
                    }
                }
                else
                {
                    // By default, targets are the blocks that share the mission code.
                    tileList = Singleton<MatchManager>.Instance.GetSameCodeBlockList(owlMission.code);
                }
                //블록이 없으면 안빠지게 제거
                tileList.RemoveAll((x) => x.Block == null);
                // Falls back to the mission-code blocks, and leaves at once if even those are
                // missing.
                if (tileList.Count <= 0)
                    tileList = Singleton<MatchManager>.Instance.GetSameCodeBlockList(owlMission.code);
                if (tileList.Count <= 0)
                {
                    CompleteMethod("move_out");
                    return;
                }
                // The random tile only sets where the owl flies; the callback bursts every tile in
                // the list.
                lastPos = ThreeMatchUI.Instance.GetLocalSPosition(tileList[CustomUtils.Rand(0, tileList.Count - 1)].transform.position);

                seq.AppendInterval(0.2f);
                seq.Append(transform.DOMove(new Vector3(lastPos.x, lastPos.y, transform.position.z), 1f));
                // This runs at 1.25s, just after arrival. Each burst gets a leaf effect placed 15
                // units toward the camera, and DropBlock starts once after all bursts.
                seq.InsertCallback(1.25f, () => {
                    foreach(var tile in tileList)
                    {
                        Singleton<MatchManager>.Instance.Burst(tile, Singleton<MatchManager>.Instance.UseGoldTile(tile), 0.4f, true, ScoreType.NORMAL);
                        Effect leaf = Singleton<ObjectPoolManager>.Instance.Effects.Get("leaf_out").GetComponent<Effect>();
                        leaf.transform.localPosition = tile.transform.localPosition + Vector3.forward * -15f;
                        leaf.Initialize(0f);
                    }
                    Singleton<MatchManager>.Instance.StartCoroutine(Singleton<MatchManager>.Instance.DropBlock());//소환만큼 효과로 이동
                });
                seq.InsertCallback(1.5f, () => {
                    CompleteMethod("move_out");
                });
                break;
            // The spawned kind comes from param2: LINE gives G2 or G3 with the mission color, BOMB
            // gives G4 with the mission color, and anything else gives G50. Example: mission "G13"
            // with BOMB gives "G43".
            case EventEffectType.MAKE_SKILLJEWEL:
                //돌발생해서 바꾸기 전에 혹시라도 소환에 들어오지 않게 코드를 미리 만들고 올빼미 바로 옆으로 보냄
                string spawnCode = owlMission.code;//혹시 몰라 기본 원본 만들어놓기
                //여벌로 뭔가 제대로 들어오지 않았을때 원본을 보낼수 있게 강제로 있는색으로 변경
                if (owlMission.param2 == "LINE")
                    spawnCode = string.Format("G{0}{1}", CustomUtils.Rand(2, 3), owlMission.code.Substring(2, 1));
                else if (owlMission.param2 == "BOMB")
                    spawnCode = string.Format("G4{0}", owlMission.code.Substring(2, 1));
                else
                    spawnCode = "G50";//레인보우

                //지정된곳이 없으면 그냥 아무나 조준
                if (owlMission.param1 == "ON_MISSION")
                {
                    if (owlMission.type == EventMissionType.ICE_TILE)
                        tileList = Singleton<MatchManager>.Instance.GetSameCodeTileList("T20");
                    else if (owlMission.type == EventMissionType.STONE_TILE)
                        tileList = Singleton<MatchManager>.Instance.GetSameCodeTileList("T10");
                    else if (owlMission.type == EventMissionType.GOLD_TILE)
                        tileList = Singleton<MatchManager>.Instance.GetSameCodeTileList("T30");
                }
                else if (owlMission.param1 == "BY_MISSION")
                {
                    List<MapTile> crateTileList = Singleton<MatchManager>.Instance.GetSameCodeBlockList("O20");
                    for (int crateTileIndex = 0; crateTileIndex < crateTileList.Count; crateTileIndex++)
                    {
                        for (int neighbor = 0; neighbor < 4; neighbor++)
                        {
                            MapTile neighborTile = crateTileList[crateTileIndex].NeighborMapTile[neighbor].tile;
                            if (neighborTile == null)
                                continue;
                            if (neighborTile.Block == null)
                                continue;
                            if (!Singleton<MatchManager>.Instance.IsGem(neighborTile))
                                continue;
                            if (!Singleton<MatchManager>.Instance.IsCurrentMapGem(neighborTile))
                                continue;
                            tileList.Add(neighborTile);
                        }
                    }
                }
                else
                {
                    tileList = Singleton<MatchManager>.Instance.GetSameCodeBlockList(owlMission.code);
                }
                // Candidates without a block or with an O-prefixed block are removed before the
                // fallback.
                tileList.RemoveAll((x) => x.Block == null);  //텅 비어있으면 일단 지워
                tileList.RemoveAll((x) => x.Block.Code.Substring(0, 1) == "O");  // O라면 일단 지워
                if(tileList.Count <= 0)
                    tileList = Singleton<MatchManager>.Instance.GetSameCodeBlockList(owlMission.code);
                //중복색깔인 것을 지우는데 지우려는데 한가지만 있으면 안지우게 해놓아서 일단 처리
                tileList.RemoveAll((x) => x.Block.Code == spawnCode);
                // Locked tiles are dropped only if at least one unlocked tile remains. Example:
                // with 5 tiles and 2 locked, 3 remain, so the locked ones go; with all 5 locked,
                // all are kept. Ability gems below follow the same rule.
                if (tileList.Count - tileList.FindAll(x => x.Lock != null).Count >= 1)
                    tileList.RemoveAll((x) => x.Lock != null);//잠긴것을 우선 일단 필터링  - 단 그래도 없으면 살림
                //보석중에 능력이 걸려있으면 일단 필터링 - 단 일단 그래도 없으면 살림
                if (tileList.Count - tileList.FindAll(x => Singleton<MatchManager>.Instance.IsAbilityGem(x.Block)).Count >= 1)
                    tileList.RemoveAll((x) => Singleton<MatchManager>.Instance.IsAbilityGem(x.Block));
                if (tileList.Count <= 0)
                {
                    CompleteMethod("move_out");
                    return;
                }

                // randomTile is captured by the callbacks, so the tile that is aimed at is also
                // the one changed.
                randomTile = tileList[CustomUtils.Rand(0, tileList.Count - 1)];
                lastPos = ThreeMatchUI.Instance.GetLocalSPosition(randomTile.transform.position);
                seq.AppendInterval(0.2f);
                seq.Append(transform.DOMove(new Vector3(lastPos.x, lastPos.y, transform.position.z), 1f));
                // A locked tile or ability gem can only be chosen when the filters kept them; it
                // is burst instead of converted. Otherwise the new code is the spawn prefix plus
                // the tile's own color, so "G43" on block "G15" becomes "G45"; G50 is used as is.
                seq.InsertCallback(1.25f, () => {
                    if (Singleton<MatchManager>.Instance.IsAbilityGem(randomTile.Block) || randomTile.Lock != null)
                    {
                        Singleton<MatchManager>.Instance.Burst(randomTile, Singleton<MatchManager>.Instance.UseGoldTile(randomTile), 0.4f, true, ScoreType.NORMAL);
                        Singleton<MatchManager>.Instance.StartCoroutine(Singleton<MatchManager>.Instance.DropBlock());//소환만큼 효과로 이동
                    }
                    else
                    {
                        if(spawnCode == "G50")
                            Singleton<MatchManager>.Instance.SetChangeBlock(randomTile, spawnCode, true);
                        else
                            Singleton<MatchManager>.Instance.SetChangeBlock(randomTile, string.Format("{0}{1}", spawnCode.Substring(0, 2), randomTile.Block.Code.Substring(2, 1)), true);
                    }
                });

                // After conversion, UpdateMatching runs on the tile's new block so any match it
                // forms can resolve.
                seq.InsertCallback(1.5f, () => {
                    CompleteMethod("move_out");
                    Singleton<MatchManager>.Instance.UpdateMatching(randomTile.Block, false);
                });
                break;
            case EventEffectType.CLEAR_CUP:
                // Targets cup blocks coded "A10"; with none on the board the owl leaves at once.
                tileList = Singleton<MatchManager>.Instance.GetSameCodeBlockList("A10");
                if (tileList.Count <= 0)
                {
                    CompleteMethod("move_out");
                    return;
                }

                randomTile = tileList[CustomUtils.Rand(0, tileList.Count - 1)];
                lastPos = ThreeMatchUI.Instance.GetLocalSPosition(randomTile.transform.position);
                seq.AppendInterval(0.2f);
                seq.Append(transform.DOMove(new Vector3(lastPos.x, lastPos.y, transform.position.z), 1f));
                seq.InsertCallback(1.25f, () => {
                    // At 1.25s the block is hidden and the cup sprite goes into the owl's item
                    // slot, so the owl appears to carry it.
                    randomTile.Block.gameObject.SetActive(false);//지우고 아이템시키
                    spineRenderer.skeleton.FindSlot("item").Attachment = spriteList.Find(x => x.Name == "A10").Sprite.ToRegionAttachment(_material);
                });
                // Insert returns the sequence, so this OnComplete belongs to the whole sequence
                // and fires at 2.5s, after the 1s flight to the first mission icon.
                seq.Insert(1.5f, transform.DOMove(new Vector3(ThreeMatchUI.Instance.missions[0].transform.position.x, ThreeMatchUI.Instance.missions[0].transform.position.y, transform.position.z), 1f)).OnComplete(() => {
                    Singleton<AudioManager>.Instance.PlaySound("get_seed");
                    // MissionUpdate reads the block's code before the block is pooled and detached
                    // from the tile below.
                    ThreeMatchUI.Instance.MissionUpdate(randomTile.Block.Code, LevelType.GOLD_CUP);
                    Singleton<ObjectPoolManager>.Instance.Blocks.Return(randomTile.Block.gameObject);
                    randomTile.Block.transform.localScale = Vector3.one;
                    randomTile.Block.Parent = null;
                    randomTile.Block = null;
                    // The slot is cleared before move_out so the owl leaves empty-handed.
                    spineRenderer.skeleton.FindSlot("item").Attachment = null;
                    CompleteMethod("move_out");
                });
                break;
            case EventEffectType.BREAK_CROWNBOX:
                // Targets "A20" blocks; param1 gives how many hits BreakTrasureCount applies to
                // the chosen one.
                tileList = Singleton<MatchManager>.Instance.GetSameCodeBlockList("A20");
                if (tileList.Count <= 0)
                {
                    CompleteMethod("move_out");
                    return;
                }
                randomTile = tileList[CustomUtils.Rand(0, tileList.Count - 1)];
                lastPos = ThreeMatchUI.Instance.GetLocalSPosition(randomTile.transform.position);
                seq.AppendInterval(0.2f);
                seq.Append(transform.DOMove(new Vector3(lastPos.x, lastPos.y, transform.position.z), 1f));
                seq.InsertCallback(1.25f, () => {
                    randomTile.BreakTrasureCount(int.Parse(owlMission.param1));
                    Singleton<MatchManager>.Instance.StartCoroutine(Singleton<MatchManager>.Instance.DropBlock());//소환만큼 효과로 이동
                });

                seq.InsertCallback(1.5f, () => {
                    CompleteMethod("move_out");
                });
                break;
        }
    }

    /// <summary>
    /// Leaves without any effect; its move_out completion still resets the owl and ends the
    /// matching process.
    /// </summary>
    public void OwlMoveOut()
    {
        Singleton<AudioManager>.Instance.PlaySound("owlfly");
        CompleteMethod("move_out");
    }

    /// <summary>
    /// Handles completions by animation name. Names without a branch, such as move_right and
    /// action_flight, do nothing.
    /// </summary>
    void OwlEvent_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == "move_in")
        {
            // The tutorial shows once per device: the PlayerPrefs flag is saved as 1. It is
            // skipped in auto play, and READY is set directly instead.
            if (PlayerPrefs.GetInt("OwlTutorial", 0) == 0 && !Singleton<GameManager>.Instance.Auto)
            {
                TutorialUI.Instance.StartTutorial(true, 122);
                PlayerPrefs.SetInt("OwlTutorial", 1);
                PlayerPrefs.Save();
            }
            else
            {
                Singleton<MatchManager>.Instance.SetCurrentState(GameState.READY);
            }
            CompleteMethod("idle");
            owlInfo.main.SetActive(true);
        }
        else if (trackEntry.Animation.Name == "idle")
        {
            // Range(0, 10) returns 0 to 9, so 0 or 1 gives idle_action 2 times in 10; otherwise
            // idle repeats, and each idle completion chooses again.
            if (UnityEngine.Random.Range(0, 10) <= 1)
                CompleteMethod("idle_action");
            else
                CompleteMethod("idle");
            owlInfo.main.SetActive(true);
        }
        else if (trackEntry.Animation.Name == "idle_action")
        {
            CompleteMethod("idle");
        }
        else if (trackEntry.Animation.Name == "move_out")
        {
            // OwlReset runs before EndMatchingProcess, so the owl is already inactive when
            // matching resumes.
            OwlReset();
            Singleton<MatchManager>.Instance.EndMatchingProcess(true);
        }
    }

    public Vector3 GetOriginalPosition()
    {
        return originalPosition;
    }

    /// <summary>
    /// Every animation change goes through here. Track 0 must already have an entry, because it is
    /// read before SetAnimation. The new entry starts at time 0, and OwlEvent_Complete is attached
    /// to its Complete event only when IsCompleteMethod reports false.
    /// </summary>
    void CompleteMethod(string aniName, bool loop = false)
    {
        spine.state.GetCurrent(0).ResetComplete();
        spine.state.SetAnimation(0, aniName, loop).TrackTime = 0;
        if (!spine.state.GetCurrent(0).IsCompleteMethod())
            spine.state.GetCurrent(0).Complete += OwlEvent_Complete;
    }
}
