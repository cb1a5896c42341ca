/*
 * Runs the double bomb gem ability as a coroutine that clears the 24 cells of the 5x5 square
 * around a tile in four timed waves. The waves are ordered by Manhattan distance from the centre:
 * 1, 2, 3, then 4. When doubleBomb is set the blast runs twice. After the first blast the gem
 * stays on the board, is marked as a bomb, and the coroutine waits until PossibleDropGemCount for
 * its cell reaches zero before re-centring on the cell the block now occupies. Every wave hands
 * BrustAbility a bounds test against the current map window and a shared destroyList, whose blocks
 * are disabled only after the last wave. The isGoldTile flag and the combo counter carry across
 * both blasts.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MatchManager : Singleton<MatchManager>
{
    #region ability
    #region gemAbility - DoubleBombGem
    /// <summary>
    /// The caller's isGoldTile is only ever ORed with scan results and never cleared, so passing
    /// true forces gold handling on every AbilityBurst and BrustAbility call of both blasts.
    /// </summary>
    private IEnumerator CoAbilityDoubleBombGem(MapTile tile, bool isGoldTile = false, bool doubleBomb = false)
    {

        // Gathers every block hit by Burst and BrustAbility so they can all be disabled together
        // after the final wave. In a double bomb it is cleared after the first blast, so the
        // second blast does not disable those blocks again.
        List<Block> destroyList = new List<Block>();
        Block block = null;
        // Records whether any BrustAbility call in the current wave returned true. It is reset
        // only before the second, third and fourth wave of each blast.
        bool isBrust = false;

        // The |= operator on bool does not short-circuit, so UseGoldTile runs on every scanned
        // tile even after an earlier call has returned true.
        isGoldTile |= UseGoldTile(tile);

        // The centre gem is marked PROTECTED before any neighbour is burst, and this holds for
        // both blasts.
        tile.Block.GemState = GemState.PROTECTED;

        if (doubleBomb)
        {
            Singleton<AudioManager>.Instance.PlaySound("bomb_second");

            MatchAnimation(tile, "G4X2");

            // These 24 calls cover the whole 5x5 square around the centre: 4 orthogonal cells at
            // distance 1, 4 at distance 2, 4 diagonals, 8 knight-move offsets and 4 corners.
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

            // The first blast's effect and score are played here, but in this branch the centre
            // block is never passed to Burst, because the same block is reused as the second bomb
            // below.
            AbilityBurst(tile, isGoldTile, 0.4f, false, ScoreType.NORMAL, true);

            yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);



            // Wave one hits the four orthogonal neighbours. X offsets are tested against the
            // window from GetCurrentMapPosX spanning ROW cells, and Y offsets against
            // GetCurrentMapPosY spanning COL cells. For example, with window origin 0 and tile.X
            // 0, the test tile.X - 1 >= 0 fails, so the left neighbour is passed false.
            isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX(), GetMapTile(tile.X - 1, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + 1, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.Y - 1 >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.Y + 1 <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);

            // Combo rises at most once per wave, however many cells burst. For example, if only
            // waves one and three hit something, combo goes up by 2.
            if (isBrust)
            {
                combo++;
            }

            yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);

            isBrust = false;
            // Wave two covers Manhattan distance 2: the orthogonal cells two away here, then the
            // four diagonals.
            isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX(), GetMapTile(tile.X - 2, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + 2, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.Y - 2 >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.Y + 2 <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);


            // Diagonal tests join both axes with &&, so a cell outside either the X or the Y edge
            // of the window is passed false. The negated comparisons here are the same checks as
            // the >= and <= forms used above.
            isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X - 1, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 1, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X + 1, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 1, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            if (isBrust)
            {
                combo++;
            }

            yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);

            isBrust = false;
            // Wave three covers the eight cells at Manhattan distance 3, one step on one axis and
            // two on the other.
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

            yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);

            isBrust = false;
            // Wave four covers the four corners of the 5x5 square, two cells away on both axes.
            isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX() && !(tile.Y - 2 < GetCurrentMapPosY()), GetMapTile(tile.X - 2, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX() && !(tile.Y + 2 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 2, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 2 < GetCurrentMapPosY()), GetMapTile(tile.X + 2, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 2 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 2, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
            if (isBrust)
            {
                combo++;
            }

            // This wait uses BOMB_LAST_SPEED, the same value every BrustAbility call received,
            // before the collected blocks are disabled.
            yield return new WaitForSeconds(Constants.BOMB_LAST_SPEED);

            // Blocks are disabled only after all four waves, so every block hit in this blast
            // stays in place until the end.
            for (int j = 0; j < destroyList.Count; j++)
            {
                destroyList[j].Disible();
            }

            // Clearing the list here stops the second blast's final loop from disabling
            // first-blast blocks a second time.
            destroyList.Clear();

            // After this pause the board is allowed to refill before the gem waits to fire again.
            yield return new WaitForSeconds(Constants.BLOCK_DESTROY_TIME);


            // The effect's pool key is "G4" followed by the integer value of the gem colour and
            // "_brok". The same key is used below to find its pool parent.
            Effect waitBomb = CreateObject<Effect>(ObjectPoolType.SPINES, $"G4{(int)tile.Block.GemColor}_brok");
            waitBomb.transform.parent = tile.Block.transform;
            waitBomb.transform.localPosition = new Vector3(0, 0, -0.1f);
            waitBomb.Initialize(30.0f);

            block = tile.Block;
            // While the board refills the gem is switched to PROTECTENORMAL and tagged as a BOMB
            // burst. It is set back to PROTECTED once dropping stops.
            block.GemState = GemState.PROTECTENORMAL;
            block.GemBurst = GemBurst.BOMB;

            // The lambda reads block.Parent anew each frame, so it follows the block if the block
            // falls to another cell while the board settles.
            yield return new WaitUntil(() =>
            {
                return PossibleDropGemCount(block.Parent) <= 0;
            });

            block.GemState = GemState.PROTECTED;
            // BOMB_WAIT_TIME here is the delay between the board settling and the second blast.
            yield return new WaitForSeconds(Constants.BOMB_WAIT_TIME);

            // The effect is moved back under the pool child with its own key before returning it,
            // so it is no longer attached to the block that is about to burst.
            waitBomb.transform.parent = ObjectPoolManager.Instance.Spines.transform.Find($"G4{(int)block.GemColor}_brok").transform;
            ReturnObject(ObjectPoolType.SPINES, waitBomb.gameObject);

            // The second blast is re-centred on the cell the block occupies now, which may differ
            // from the original tile after drops.
            tile = block.Parent;

        }

        // The second blast rescans the 5x5 square around its possibly new centre. Any gold found
        // is added to the flag already built up by the first blast.
        isGoldTile |= UseGoldTile(tile);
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


        // Here the centre block is added to destroyList through Burst, so it is disabled together
        // with its neighbours after the last wave.
        tile.Block.Burst(ref destroyList);

        // This AbilityBurst uses BOMB_WAIT_TIME and true for the fourth argument, where the first
        // blast used 0.4f and false. It also shakes the camera, which the first blast does not.
        AbilityBurst(tile, isGoldTile, Constants.BOMB_WAIT_TIME, true, ScoreType.NORMAL);
        
        MatchAnimation(tile, "G4X2");
        CameraShake(Constants.BOMB_SHAKE_TIME);

        Singleton<AudioManager>.Instance.PlaySound("bomb_second");
        yield return new WaitForSeconds(Constants.BOMB_WAIT_TIME);


        // isBrust is not reset before this first wave. With doubleBomb, its value from the first
        // blast's corner wave is still part of the combo test below.
        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX(), GetMapTile(tile.X - 1, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + 1, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y - 1 >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y + 1 <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);

        if (isBrust)
        {
            combo++;
        }

        yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);

        isBrust = false;
        isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX(), GetMapTile(tile.X - 2, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1, GetMapTile(tile.X + 2, tile.Y), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y - 2 >= GetCurrentMapPosY(), GetMapTile(tile.X, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.Y + 2 <= GetCurrentMapPosY() + Constants.COL - 1, GetMapTile(tile.X, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);


        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X - 1, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X - 1 >= GetCurrentMapPosX() && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 1, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 1 < GetCurrentMapPosY()), GetMapTile(tile.X + 1, tile.Y - 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 1 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 1 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 1, tile.Y + 1), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        if (isBrust)
        {
            combo++;
        }

        yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);

        isBrust = false;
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

        yield return new WaitForSeconds(Constants.BOMB_LAST_TIME);

        isBrust = false;
        isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX() && !(tile.Y - 2 < GetCurrentMapPosY()), GetMapTile(tile.X - 2, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X - 2 >= GetCurrentMapPosX() && !(tile.Y + 2 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X - 2, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y - 2 < GetCurrentMapPosY()), GetMapTile(tile.X + 2, tile.Y - 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        isBrust |= BrustAbility(tile.X + 2 <= GetCurrentMapPosX() + Constants.ROW - 1 && !(tile.Y + 2 > GetCurrentMapPosY() + Constants.COL - 1), GetMapTile(tile.X + 2, tile.Y + 2), ref destroyList, isGoldTile, Constants.BOMB_LAST_SPEED);
        if (isBrust)
        {
            combo++;
        }

        // This is the same BOMB_LAST_SPEED pause as in the first blast, letting the last wave's
        // bursts play before the blocks are disabled.
        yield return new WaitForSeconds(Constants.BOMB_LAST_SPEED);
        


        // Disables the centre block and every neighbour gathered during this blast. The list is
        // local, so it is not cleared afterwards.
        for (int i = 0; i < destroyList.Count; i++)
        {
            destroyList[i].Disible();
        }
    }

    #endregion
    #endregion

}
