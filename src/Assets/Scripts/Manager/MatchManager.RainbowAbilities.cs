/*
 * Runs the rainbow-gem abilities and the auto-play loop for MatchManager. The rainbow bomb
 * coroutine bursts the square around a tile in four timed waves, ordered by Manhattan distance. It
 * collects the burst blocks in a local list, disables them at the end, and then starts the
 * single-rainbow coroutine on the centre tile. The single and double rainbow coroutines pick
 * target blocks and mark them PROTECTED while effects fly to them. They swap targets for clones
 * when the code is not a G1 gem, then burst the targets in reverse list order. Auto-play toggles a
 * GameManager flag, sets the global time scale and restarts one coroutine; when the board is
 * settled and READY, that coroutine moves to MATCH_CHECK and builds a list of candidate matches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public partial class MatchManager : Singleton<MatchManager>
{
    #region Ability Gem
    /// <summary>
    /// Bomb-plus-rainbow ability. It bursts the 5x5 square centred on tile in four waves, one per
    /// Manhattan distance (1, 2, 3 and 4). If a block is still on the centre tile afterwards, it
    /// hands that tile to CoAbilityRainbowGem.
    /// </summary>
    private IEnumerator CoAbilityRainbowBombGem(MapTile tile, bool isGoldTile = false,bool enableX = false,bool enableY = false)
    {
        //폭파 타일을 체크해 놓는다.
        List<Block> destroyList = new List<Block>();

        // isBrust is reset before each wave, so combo rises by at most one per wave and by 0 to 4
        // over the whole bomb.
        bool isBrust = false;
        // isGoldTile can only turn true in this method: each |= folds in one more tile's
        // UseGoldTile result.
        isGoldTile |= UseGoldTile(tile);

        Singleton<AudioManager>.Instance.PlaySound("bomb_first");
        MatchAnimation(tile, "G4X2");

        #region Bomb 
        #region Check Golden Map Tile
        // All 24 cells within two steps in X and Y are gold-checked before any wave fires. A
        // single gold tile anywhere in the square therefore makes every wave's bursts gold.
        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y + 1));

        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 2, tile.Y));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 2, tile.Y));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y - 2));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X, tile.Y + 2));

        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y + 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y + 1));

        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y - 2));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 1, tile.Y + 2));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y - 2));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 1, tile.Y + 2));

        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 2, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 2, tile.Y + 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 2, tile.Y - 1));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 2, tile.Y + 1));

        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 2, tile.Y - 2));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X - 2, tile.Y + 2));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 2, tile.Y - 2));
        isGoldTile |= UseGoldTile(GetMapTile(tile.X + 2, tile.Y + 2));
        #endregion

        // The centre bursts first, with a 0.4 second burst time and ScoreType.NORMAL. The
        // surrounding cells are burst through BrustAbility with ScoreType.ABILITY.
        AbilityBurst(tile,isGoldTile,0.4f, false, ScoreType.NORMAL,true);

        // Each wave waits BOMB_LAST_TIME first, so the waves land at 1, 2, 3 and 4 times
        // BOMB_LAST_TIME after the centre burst.
        yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);
        #region Bomb1
        // Wave 1 covers the four orthogonal neighbours. Each first argument tests whether the
        // offset cell lies inside the window [GetCurrentMapPosX(), +ROW-1] by
        // [GetCurrentMapPosY(), +COL-1]. For example, with the window starting at X 3 and the tile
        // at X 3, the left test is 2 >= 3, which is false.
        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX(),  GetMapTile(tile.X - 1, tile.Y),ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + 1, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y - 1 >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y + 1 <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        // combo counts waves that hit at least one block, not individual blocks: four hits in one
        // wave still add one.
        if (isBrust)
        {
            combo++;
        }
        #endregion

        yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);
        #region Bomb2
        isBrust = false;
        // Wave 2 covers Manhattan distance 2: the orthogonal cells two away plus the four diagonal
        // neighbours.
        isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX(), GetMapTile(tile.X - 2, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + 2, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y - 2 >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y + 2 <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);

        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X - 1, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 1, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X + 1, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 1, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        if(isBrust)
        {
            combo++;
        }
        #endregion

        yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);
        #region Bomb 3
        isBrust = false;
        // Wave 3 covers the eight cells at distance 3, offsets (±1,±2) and (±2,±1).
        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y - 2 < GetCurrentMapPosY()), GetMapTile(tile.X - 1, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y + 2 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 1, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 2 < GetCurrentMapPosY()), GetMapTile(tile.X + 1, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 2 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 1, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);

        isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX() && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X - 2, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX() && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 2, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X + 2, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 2, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        if (isBrust)
        {
            combo++;
        }
        #endregion

        yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);
        #region Bomb 4
        isBrust = false;
        // Wave 4 covers the four corners at (±2,±2), the outermost cells of the 5x5 square.
        isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX() && !(tile.Y - 2 < GetCurrentMapPosY()), GetMapTile(tile.X - 2, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX() && !(tile.Y + 2 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 2, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 2 < GetCurrentMapPosY()), GetMapTile(tile.X + 2, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 2 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 2, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        if (isBrust)
        {
            combo++;
        }
        #endregion

        // Burst blocks are disabled only after all waves plus a final BOMB_LAST_SPEED wait, so
        // they stay on screen during their burst. Ability gems hit by a wave were set PROTECTED
        // instead of being added to destroyList, so this loop does not disable them.
        yield return new WaitForSeconds(Constants.BOMB_LAST_SPEED);
        for (int i = 0; i < destroyList.Count; i++)
        {
            destroyList[i].Disible();
        }
        destroyList.Clear();
        #endregion

        #region Rainbow&=
        // The rainbow is started with StartCoroutine and not awaited, so this coroutine ends while
        // the rainbow plays. A non-G5 block passes its own colour and code, which makes its
        // targets into copies of that code. A G5 block gets a random colour from GemColorInUse and
        // a null code, so its targets are burst without cloning. The gold flag passed on comes
        // from the centre tile alone, not the flag accumulated above.
        if (tile.Block != null)
        {
            if (tile.Block.Code.Substring(0, 2) != "G5")
                StartCoroutine(CoAbilityRainbowGem(tile, tile.Block.GemColor, tile.Block.Code,UseGoldTile(tile)));
            else
                StartCoroutine(CoAbilityRainbowGem(tile, mapInfo.GemColorInUse[UnityEngine.Random.Range(0, mapInfo.GemColorInUse.Count)], null,UseGoldTile(tile)));
        }
        
        #endregion
    }

    /// <summary>
    /// Single rainbow ability: bursts every other NORMAL or DRAW block of the given colour in the
    /// visible window. With a null code, targets are gold-checked and burst as they are. A G1 code
    /// bursts them as found, with no gold check. Any other code drops ability gems from the targets
    /// and replaces the rest with copies of code before bursting. tile.Block must be non-null on
    /// entry.
    /// </summary>
    private IEnumerator CoAbilityRainbowGem(MapTile tile, GemColor color, string code, bool isGoldTile = false)
    {
        //폭파 타일을 체크해 놓는다.
        List<Block> destroyList = new List<Block>();
        isGoldTile |= UseGoldTile(tile);

        // The centre block goes into destroyList before anything else; the later destroyList[0]
        // read relies on it being first.
        tile.Block.Burst(ref destroyList);
        AbilityBurst(tile, isGoldTile, Constants.BOMB_WAIT_TIME, true,ScoreType.NORMAL,true);
        
        Singleton<AudioManager>.Instance.PlaySound("rainbow");
        // The rainbow spine is placed 14 units along minus Z from the tile and grows to scale 2
        // with InOutBack. The coroutine waits exactly the grow time before searching for targets.
        Effect rainbow = CreateObject<Effect>(ObjectPoolType.SPINES, "G50_rainbow_v2", true, tile.transform.localPosition - Vector3.forward * 14, Vector3.one);
        rainbow.transform.DOScale(2, Constants.RAINBOW_SCALE_TIME).SetEase(Ease.InOutBack);
        rainbow.Initialize(Constants.RAINBOW_TIME, true);
        yield return new WaitForSeconds(Constants.RAINBOW_SCALE_TIME);

        //같은 색이 어디있는지 체크
        var sameBlockList = FindSameBlock(tile, color);
        // The blocks returned by FindSameBlock are already PROTECTED. That keeps BrustAbility and
        // any later FindSameBlock scan from taking them while this rainbow plays.
        var sameIsMe = sameBlockList.Find(x => x == tile.Block);
        if (sameIsMe != null)
            sameBlockList.Remove(sameIsMe);

        //Ability gem success
        for (int i = 0; i < sameBlockList.Count; i++)
        {
            // With a cloning code, ability gems are set back to NORMAL so the RemoveAll below
            // drops them; they are left on the board untouched. Other targets stay PROTECTED and
            // may turn the gold flag on. A G1 code skips this loop body entirely.
            if (code != null)
            {
                if (code[0..2] != "G1")
                {
                    if (IsAbilityGem(sameBlockList[i]))
                    {
                        sameBlockList[i].GemState = GemState.NORMAL;
                    }
                    else
                    {
                        sameBlockList[i].GemState = GemState.PROTECTED;
                        isGoldTile |= UseGoldTile(sameBlockList[i].Parent);
                    }
                }
            }
            else
            {
                sameBlockList[i].GemState = GemState.PROTECTED;
                isGoldTile |= UseGoldTile(sameBlockList[i].Parent);
            }
        }
        if (code != null)
        {
            if (code[0..2] != "G1")
            {
                // Removes ability gems plus anything GetGemState reports as NORMAL, which covers
                // the ability gems reset above. For example, 6 targets that include 2 ability gems
                // leave 4.
                sameBlockList.RemoveAll(x => { return IsAbilityGem(x) || GetGemState(x) == GemState.NORMAL; });
            }
        }



        //연출하다 뿌리기.
        for (int i = 0; i < sameBlockList.Count; i++)
        {
            // One travelling effect is created per target. It spawns 20 units in front of the tile
            // and moves to the target's X and Y over 1 second, keeping its own Z.
            Effect effect = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G50_effect", true, tile.transform.localPosition - Vector3.forward * 20);
            effect.transform.DOLocalMove(new Vector3(sameBlockList[i].transform.localPosition.x, sameBlockList[i].transform.localPosition.y, effect.transform.localPosition.z), 1.0f);
            effect.Initialize(Constants.RAINBOW_WAIT_TIME);
        }
        yield return new WaitForSeconds(Constants.RAINBOW_BOMBWAIT_TIME);

        //이펙트 뿌리고 남은 젬 리스트 저장.

        for (int i = 0; i < sameBlockList.Count; i++)
        {
            // Entries that are null or have lost their parent during the wait are skipped. The
            // lock filter below also drops parentless ones.
            if (sameBlockList[i] == null)
                continue;

            if (sameBlockList[i].Parent == null)
                continue;

            Effect effect = CreateObject<Effect>(ObjectPoolType.EFFECTS, "matchmaking", true, sameBlockList[i].Parent.transform.localPosition + Vector3.forward * -10);
            effect.Initialize(0);
            if (code != null)
            {
                Block cloneGem = null;
                // G2 and G3 are treated as interchangeable. Random.Range(2, 4) with ints returns 2
                // or 3, and the third character of code is kept, so code G25 yields a clone coded
                // G25 or G35. Other codes are cloned unchanged.
                if (code[0..2] != "G1")
                {
                    if (code[0..2] == "G2" || code[0..2] == "G3")
                        cloneGem = CreateObject<Block>(ObjectPoolType.BLOCKS, $"G{UnityEngine.Random.Range(2, 4)}{code.Substring(2, 1)}");
                    else
                        cloneGem = CreateObject<Block>(ObjectPoolType.BLOCKS, code);

                    // The clone takes the old block's tile and position and starts PROTECTED. The
                    // old block goes back to the BLOCKS pool, and its list slot now holds the
                    // clone, so every later step acts on the clone.
                    cloneGem.gameObject.SetActive(true);
                    cloneGem.GemState = GemState.PROTECTED;
                    cloneGem.transform.localPosition = sameBlockList[i].transform.localPosition;
                    cloneGem.Parent = sameBlockList[i].Parent;

                    sameBlockList[i].Parent.Block = cloneGem;
                    ReturnObject(ObjectPoolType.BLOCKS, sameBlockList[i].gameObject);
                    sameBlockList[i] = cloneGem;
                }
            }
        }

        // Targets on a locked tile get AbilityBurst on that tile now and leave the list, so the
        // final loop bursts only unlocked ones. Parentless targets are dropped too. Removal
        // happens after the scan so the list is not changed while it is being indexed.
        List<Block> deleteList = new List<Block>();
        for (int i = 0; i < sameBlockList.Count; i++)
        {
            if (sameBlockList[i].Parent == null)
                deleteList.Add(sameBlockList[i]);

            if (GetLock(sameBlockList[i].Parent) != null)
            {
                AbilityBurst(sameBlockList[i].Parent, isGoldTile, 0.4f, true, ScoreType.NORMAL, true);
                deleteList.Add(sameBlockList[i]);
            }
        }
        for (int i = 0; i < deleteList.Count; i++)
            sameBlockList.Remove(deleteList[i]);

        yield return new WaitForSeconds(Constants.RAINBOW_CHANGE_TIME);

        // The rainbow shrinks to 0 over RAINBOW_SCALE_TIME2 and goes back to the SPINES pool only
        // after that wait has finished.
        rainbow.transform.DOScale(0, Constants.RAINBOW_SCALE_TIME2).SetEase(Ease.InOutBack);
        yield return new WaitForSeconds(Constants.RAINBOW_SCALE_TIME2);

        ReturnObject(ObjectPoolType.SPINES, rainbow.gameObject);

        // Index 0 is the centre block added by tile.Block.Burst above. It is disabled and removed
        // here so the loop at the end does not disable it a second time.
        destroyList[0].Disible();
        destroyList.RemoveAt(0);

        yield return new WaitForSeconds(Constants.RAINBOW_DESTROY_TIME);

        Singleton<AudioManager>.Instance.PlaySound("rainbowhit");
        // Targets are walked in reverse; each is set back to NORMAL and then burst with a 0.4
        // second time. Only ability gems add a RAINBOW_BURST_SPEED pause, so plain gems go off
        // together while each chained ability starts separately. A target whose tile has a Lock at
        // this point is left alone.
        for (int i = sameBlockList.Count - 1; i >= 0; i--)
        {
            if (sameBlockList[i].Parent == null)
                continue;
            if (sameBlockList[i].Parent.Lock == null)
            {
                sameBlockList[i].GemState = GemState.NORMAL;
                Burst(sameBlockList[i].Parent,isGoldTile, 0.4f, true, ScoreType.NORMAL,true);
                if (IsAbilityGem(sameBlockList[i]))
                {
                    yield return new WaitForSeconds(Constants.RAINBOW_BURST_SPEED);
                }
            }
        }
        // Disables whatever else the centre block's Burst placed in destroyList.
        for (int i = 0; i < destroyList.Count; i++)
        {
            destroyList[i].Disible();
        }

        yield return null;
    }

    /// <summary>
    /// Double rainbow ability: grows two rainbows, one after the other, to scale 4. It targets the
    /// blocks FindRainBowSub returns in two opposite directions taken from the centre block's local
    /// position. It then runs the same clone, lock-filter and burst sequence as
    /// CoAbilityRainbowGem, with each target cloned from its own Code. tile.Block must be non-null
    /// on entry.
    /// </summary>
    private IEnumerator CoAbilityDoubleRainbowGem(MapTile tile, bool isGoldTile = false, bool isItem = false)
    {
        //폭파 타일을 체크해 놓는다.
        List<Block> destroyList = new List<Block>();

        bool isBrust = false;

        isGoldTile |= UseGoldTile(tile);
        // As in the single rainbow, the centre block must land at destroyList[0] for the later
        // disable step.
        tile.Block.Burst(ref destroyList);

        AbilityBurst(tile, isGoldTile, Constants.BOMB_WAIT_TIME, true,ScoreType.NORMAL,true);
        Singleton<AudioManager>.Instance.PlaySound("rainbow");

        Effect rainbow1 = CreateObject<Effect>(ObjectPoolType.SPINES, "G50_rainbow_v2",true, tile.transform.localPosition - Vector3.forward * 14);
        rainbow1.transform.DOScale(4, Constants.RAINBOW_SCALE_TIME * 2).SetEase(Ease.OutQuart);
        rainbow1.Initialize(0.8f, true);

        // rainbow2 starts only after rainbow1 has finished growing, twice RAINBOW_SCALE_TIME
        // later.
        yield return new WaitForSeconds(Constants.RAINBOW_SCALE_TIME * 2);
        Effect rainbow2 = CreateObject<Effect>(ObjectPoolType.SPINES, "G50_rainbow_v2",true, tile.transform.localPosition - Vector3.forward * 14);
        rainbow2.transform.DOScale(4, Constants.RAINBOW_SCALE_TIME * 2).SetEase(Ease.OutQuart);
        rainbow2.Initialize(0.8f, true);


        // The direction is the normalized local position of the centre block: negated here and
        // positive for blockGroup2. A block at local (3, 4) gives (-0.6, -0.8) and (0.6, 0.8).
        var blockGroup = FindRainBowSub(tile, -tile.Block.transform.localPosition.normalized);
        for (int i = 0; i < blockGroup.Count; i++)
        {
            // Only NORMAL targets are switched to PROTECTED. Targets in other states keep their
            // state but are still gold-checked and sent an effect.
            if (blockGroup[i].GemState == GemState.NORMAL)
            {
                blockGroup[i].GemState = GemState.PROTECTED;
            }
            isGoldTile |= UseGoldTile(blockGroup[i].Parent);
            Effect effect = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G50_effect",true, tile.transform.localPosition - Vector3.forward * 20);
            effect.transform.DOLocalMove(new Vector3(blockGroup[i].transform.localPosition.x, blockGroup[i].transform.localPosition.y, effect.transform.localPosition.z), 1.0f);
            effect.Initialize(1.0f);
        }

        var blockGroup2 = FindRainBowSub(tile, tile.Block.transform.localPosition.normalized);
        for (int i = 0; i < blockGroup2.Count; i++)
        {
            if (blockGroup2[i].GemState == GemState.NORMAL)
            {
                blockGroup2[i].GemState = GemState.PROTECTED;
            }
            isGoldTile |= UseGoldTile(blockGroup2[i].Parent);
            Effect effect = CreateObject<Effect>(ObjectPoolType.EFFECTS, "G50_effect",true, tile.transform.localPosition - Vector3.forward * 20);
            effect.transform.DOLocalMove(new Vector3(blockGroup2[i].transform.localPosition.x, blockGroup2[i].transform.localPosition.y, effect.transform.localPosition.z), 1.0f);
            effect.Initialize(1.0f);
        }

        // Both groups are merged into blockGroup; everything after this step works on blockGroup.
        blockGroup.AddRange(blockGroup2);

        yield return new WaitForSeconds(1.0f);

        for (int i = 0; i < blockGroup.Count; i++)
        {
            if (blockGroup[i] == null)
                continue;

            if (blockGroup[i].Parent == null)
                continue;

            Effect effect = CreateObject<Effect>(ObjectPoolType.EFFECTS, "matchmaking",true, blockGroup[i].Parent.transform.localPosition + Vector3.forward * -10);
            effect.Initialize(0);
            if (blockGroup[i] == null)
                continue;

            if (blockGroup[i].Parent == null)
                continue;

            Block cloneGem = null;
            // The clone code comes from each target's own Code. G1 targets are kept as they are,
            // while G2 and G3 targets may swap between the two prefixes, keeping the third
            // character.
            if (blockGroup[i].Code[0..2] != "G1")
            {
                if (blockGroup[i].Code[0..2] == "G2" || blockGroup[i].Code[0..2] == "G3")
                    cloneGem = CreateObject<Block>(ObjectPoolType.BLOCKS,$"G{UnityEngine.Random.Range(2, 4)}{blockGroup[i].Code.Substring(2, 1)}");
                else
                    cloneGem = CreateObject<Block>(ObjectPoolType.BLOCKS, blockGroup[i].Code);

                cloneGem.gameObject.SetActive(true);
                cloneGem.GemState = GemState.PROTECTED;
                cloneGem.transform.localPosition = blockGroup[i].transform.localPosition;
                cloneGem.Parent = blockGroup[i].Parent;

                blockGroup[i].Parent.Block = cloneGem;
                ReturnObject(ObjectPoolType.BLOCKS, blockGroup[i].gameObject);
                blockGroup[i] = cloneGem;
            }
        }

        // Locked targets get AbilityBurst now and leave the list, as in the single rainbow.
        List<Block> deleteList = new List<Block>();
        for (int i = 0; i < blockGroup.Count; i++)
        {
            if (blockGroup[i].Parent == null)
                deleteList.Add(blockGroup[i]);

            if (GetLock(blockGroup[i].Parent) != null)
            {
                AbilityBurst(blockGroup[i].Parent, isGoldTile, 0.4f, true,ScoreType.NORMAL,true);
                deleteList.Add(blockGroup[i]);
            }
        }

        for (int i = 0; i < deleteList.Count; i++)
            blockGroup.Remove(deleteList[i]);

        // A fixed 0.7 second pause; then both rainbows shrink together and return to the pool once
        // the shrink wait ends.
        yield return new WaitForSeconds(0.7f);

        rainbow1.transform.DOScale(0, Constants.RAINBOW_SCALE_TIME2).SetEase(Ease.OutQuart);
        rainbow2.transform.DOScale(0, Constants.RAINBOW_SCALE_TIME2).SetEase(Ease.OutQuart);
        yield return new WaitForSeconds(Constants.RAINBOW_SCALE_TIME2);

        ReturnObject(ObjectPoolType.SPINES, rainbow1.gameObject);
        ReturnObject(ObjectPoolType.SPINES, rainbow2.gameObject);

        Singleton<AudioManager>.Instance.PlaySound("rainbowhit");
        // The centre block, first in destroyList, is disabled as the hit sound plays. The rest of
        // destroyList is disabled after the target bursts.
        destroyList[0].Disible();
        destroyList.RemoveAt(0);

        yield return new WaitForSeconds(Constants.RAINBOW_BURST_SPEED);
        // Reverse-order burst, as in the single rainbow, pausing RAINBOW_BURST_SPEED only after
        // ability gems.
        for (int i = blockGroup.Count - 1; i >= 0; i--)
        {
            if (blockGroup[i].Parent == null)
                continue;

            if (blockGroup[i].Parent.Lock == null)
            {
                blockGroup[i].GemState = GemState.NORMAL;
                Burst(blockGroup[i].Parent, isGoldTile, 0.4f, true,ScoreType.NORMAL,true);
                if (IsAbilityGem(blockGroup[i]))
                {
                    yield return new WaitForSeconds(Constants.RAINBOW_BURST_SPEED);
                }
            }
        }

        for (int i = 0; i < destroyList.Count; i++)
        {
            destroyList[i].Disible();
        }

        yield return null;
    }
    #endregion

    #region Sub Method
    /// <summary>
    /// Bursts one neighbour cell for the bomb waves. It returns true only when the tile holds a
    /// NORMAL or DRAW block and passes IsCurrentMapGem; null tiles, empty tiles and other states
    /// give false. Gold filling comes first and does not need a block. A plain gem is added to
    /// destroyList and burst, and an ability gem is set PROTECTED and burst. A locked tile gets
    /// AbilityBurst instead. All of these use ScoreType.ABILITY.
    /// </summary>
    private bool BrustAbility(bool mapLimit, MapTile tile,ref List<Block> destroyList, bool isGoldTile = false, float brustTime = 0.1f)
    {
        if (tile != null)
        {
            if (isGoldTile && IsCurrentMapGem(tile))
            {
                tile.FillGoldTile();
            }
            if (tile.Block != null && (GetGemState(tile.Block) == GemState.NORMAL || GetGemState(tile.Block) == GemState.DRAW))
            {
                if (IsCurrentMapGem(tile))
                {
                    if (tile.Lock == null)
                    {
                        if (!IsAbilityGem(tile.Block))
                        {
                            tile.Block.Burst(ref destroyList);
                        }
                        else
                        {
                            tile.Block.GemState = GemState.PROTECTED;
                        }
                        Burst(mapInfo.MapTiles[tile.X, tile.Y], isGoldTile, brustTime, true,ScoreType.ABILITY,true);
                    }
                    else
                    {
                        AbilityBurst(mapInfo.MapTiles[tile.X, tile.Y], isGoldTile, brustTime, true, ScoreType.ABILITY, true);
                    }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Scans every cell of the current window, with GetCurrentMapMaxX and GetCurrentMapMaxY
    /// included. It collects blocks of the given colour in NORMAL or DRAW state, skipping tile.
    /// Each collected block is set PROTECTED at once, so a second scan for the same colour skips
    /// them; the callers set them back to NORMAL right before bursting.
    /// </summary>
    private List<Block> FindSameBlock(MapTile tile, GemColor color)
    {
        List<Block> sameColorList = new List<Block>();
        for (int i = GetCurrentMapPosX(); i <= GetCurrentMapMaxX(); i++)
        {
            for (int j = GetCurrentMapPosY(); j <= GetCurrentMapMaxY(); j++)
            {
                if (GetMapTile(i,j) == null)
                    continue;
                if (GetMapTile(i,j) == tile)
                    continue;

                if (GetMapTile(i, j).Block == null)
                    continue;

                if (GetBlock(i,j).GemColor == color)
                {
                    if (GetGemState(GetBlock(i, j)) == GemState.NORMAL || GetGemState(GetBlock(i, j)) == GemState.DRAW)
                    {
                        sameColorList.Add(GetMapTile(i, j).Block);
                        GetBlock(i,j).GemState = GemState.PROTECTED;
                    }
                }
            }
        }
        return sameColorList;
    }
    #endregion

    #region AutoMatch

    /// <summary>
    /// Auto-play toggle. If Auto is on, this only clears the flag. If Auto is off, it turns on only
    /// while the state is READY, with AutoRate reset to 1. In any other state the call changes
    /// nothing.
    /// </summary>
    public void StartAuto()
    {
        if (Singleton<GameManager>.Instance.Auto)
        {
            Singleton<GameManager>.Instance.Auto = false;
            return;
        }
        else
        {
            if (GetCurrentState() == GameState.READY)
            {
                // Auto is false on this branch, so the toggle always sets it true and the
                // following check always starts the loop.
                Singleton<GameManager>.Instance.Auto = !Singleton<GameManager>.Instance.Auto;
                Singleton<GameManager>.Instance.AutoRate = 1;

                if (Singleton<GameManager>.Instance.Auto)
                {
                    StartAutoMatch();
                }
            }
        }
    }

    /// <summary>
    /// Runs each auto step and returns at once when Auto is off. Time.timeScale is global, so
    /// AutoRate scales every scaled wait in the game, including all WaitForSeconds calls in this
    /// file.
    /// </summary>
    public void StartAutoMatch()
    {
        if (Singleton<GameManager>.Instance.Auto == false)
            return;

        Time.timeScale = Singleton<GameManager>.Instance.AutoRate;

        // Only one auto coroutine runs at a time: any earlier one is stopped before the new one is
        // stored in _Auto_Coroutine.
        if (_Auto_Coroutine != null)
            StopCoroutine(_Auto_Coroutine);

        _Auto_Coroutine = StartCoroutine(CoStartAutoMatch());
    }

    IEnumerator CoStartAutoMatch()
    {
        // Waits 0.3 seconds of scaled time before checking the board. EndMatchingCheck is
        // evaluated only when CheckingMapTileMatchingAll(true) passes. If either check fails or
        // the game is not READY, this step ends and nothing here restarts it.
        yield return new WaitForSeconds(0.3f);
        if (CheckingMapTileMatchingAll(true) && EndMatchingCheck())
        {
            if (Singleton<GameManager>.Instance.CurrentGameState == GameState.READY)
            {
                // The state moves to MATCH_CHECK before the list is built. Any other
                // CoStartAutoMatch reaching the READY test then fails until the state is set back
                // to READY.
                Singleton<GameManager>.Instance.CurrentGameState = GameState.MATCH_CHECK;
                _Auto_GetMatchingList();
                _Auto_MatchProcess();
            }
        }
    }

    /// <summary>
    /// Rebuilds _Auto_MatchTileList from scratch by probing every cell of the current window with a
    /// fixed table of patterns. The patterns are tried in order: RAINBOW first, then GB, then GH
    /// and GV, then NORMAL. Each call passes the cell's block, a match type, a direction and four
    /// counts to _Auto_FindMatchingGem.
    /// </summary>
    void _Auto_GetMatchingList()
    {
        _Auto_MatchTileList.Clear();
        for (int i = GetCurrentMapPosX(); i <= GetCurrentMapMaxX(); i++)
        {
            for (int j = GetCurrentMapPosY(); j <= GetCurrentMapMaxY(); j++)
            {
                //특수2 + 일반2개
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.RAINBOW, MapTileDirection.U, 2, 2, 2,0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.RAINBOW, MapTileDirection.D, 2, 2,0,2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.RAINBOW, MapTileDirection.L, 2, 0, 2,2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.RAINBOW, MapTileDirection.R, 0, 2, 2,2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.RAINBOW, MapTileDirection.U, 2, 2, 0,0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.RAINBOW, MapTileDirection.D, 2, 2, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.RAINBOW, MapTileDirection.L, 0, 0, 2,2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.RAINBOW, MapTileDirection.R, 0, 0, 2,2);

                //특수1 + 일반3개
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.U, 2,0,2,1);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.D,0,2, 2, 1);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.L, 2,1,2,0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.R, 2,1,0,2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.U, 2, 0, 2, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.U, 0, 2, 2, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.U, 1, 1, 2, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.D, 2, 0, 0, 2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.D, 0, 2, 0, 2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.D, 1, 1,0,2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.L, 2, 0, 2, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.L, 2, 0, 0, 2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.L, 2, 0, 1,1);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.R, 0, 2, 2, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.R, 0, 2, 0, 2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GB, MapTileDirection.R, 0, 2, 1,1);

                // GH patterns are probed only with the U and D directions, and GV patterns only
                // with L and R.
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GH, MapTileDirection.U, 2, 1, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GH, MapTileDirection.U, 1, 2, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GH, MapTileDirection.D, 1, 2, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GH, MapTileDirection.D, 1, 2, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GV, MapTileDirection.L, 0, 0, 2, 1);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GV, MapTileDirection.L, 0, 0, 1, 2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GV, MapTileDirection.R, 0, 0, 2, 1);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.GV, MapTileDirection.R, 0, 0, 1, 2);

                // NORMAL patterns are probed last, with each of the four directions.
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.U, 2, 0, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.U, 0, 2, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.U, 0, 0, 2, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.U, 1, 1, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.D, 2, 0, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.D, 0, 2, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.D, 0, 0, 0, 2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.D, 1, 1, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.L, 2, 0, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.L, 0, 0, 2, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.L, 0, 0, 0, 2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.L, 0, 0, 1, 1);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.R, 0, 2, 0, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.R, 0, 0, 2, 0);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.R, 0, 0, 0, 2);
                _Auto_FindMatchingGem(GetBlock(i, j), GemMatchType.NORMAL, MapTileDirection.R, 0, 0, 1, 1);
            }
        }
    }
    #endregion
}
