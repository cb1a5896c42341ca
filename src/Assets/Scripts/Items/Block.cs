/*
 * Represents one piece on a map tile with its type, color, state and a one-shot callback fired
 * when it is removed. Burst removes a gem at once and records it for the caller, while
 * Disible(float) marks it PROTECTED and, after the delay, detaches it from its tile and returns it
 * to the block pool. Ininialize resets a pooled block for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class Block : MonoBehaviour
{
    [Space(5)]
    [Header("[블럭타입]")]
    public BlockType BlockType;
    /// <summary> 블럭이 파괴될 경우 실행 할 매서드 </summary>
    public System.Action blockEvent;

    public MapTile Parent;

    /// <summary> 잼 색상 </summary>
    [Tooltip("잼 색상")]
    public GemColor GemColor;
    public GemState GemState;
    public GemBurst GemBurst;
    public float DropSpeed { get; set; }

    private string Code_ = string.Empty;
    private SpriteRenderer spriteRenderer;

    public void Start()
    {
        // Code mirrors the object name, which the pool sets to the prefab name; OnEnable refreshes
        // it each time a pooled copy is reused.
        Code = transform.name;
    }

    private void OnEnable()
    {
        Code = transform.name;

        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = true;
        }

        // GetComponentsInChildren also returns this object's own renderer, so every sprite in the
        // hierarchy is switched back on.
        var meshRendererList = GetComponentsInChildren<SpriteRenderer>();

        foreach (var renderer in meshRendererList)
        {
            renderer.enabled = true;
        }
    }

    public string Code
    {
        get { return Code_; }
        set { Code_ = value; }
    }

    public void Ininialize(GemState state = GemState.NORMAL, GemBurst burst = GemBurst.NONE)
    {
        // Cancels a pending delayed Disible left from the block's previous use, so it cannot
        // return the reused block to the pool.
        CancelInvoke();
        blockEvent = null;

        GemState = state;
        GemBurst = burst;
        DropSpeed = Constants.BLOCK_DROP_SPEED;
        gameObject.SetActive(true);
    }

    public void Burst(ref List<Block> destroyBlockList)
    {
        if (BlockType == BlockType.GEM && GemState != GemState.DESTROYED) //블럭일 경우만 터뜨림
        {
            // The callback runs before the state changes; gems already DESTROYED are skipped, so a
            // block is not added to the list twice.
            StartEvent();
            Parent.BreakAnimation(); //노멀 터지는 애니메이션 플레이
            gameObject.SetActive(false); //게임오브젝트 비활성화
            GemState = GemState.DESTROYED; //플래그를 DESTROYED로 변경, 실제 삭제는 엔진으로
            destroyBlockList.Add(this);

            Singleton<AudioManager>.Instance.PlaySound("3match", false);
        }
    }

    public void Disible(float time)
    {
        StartEvent();
        GemState = GemState.PROTECTED; //플래그를 PROTECTED 변경
        // Disible() runs after the delay; meanwhile PROTECTED keeps MapTile.Damaged from hitting
        // this gem again.
        Invoke("Disible", time);
    }

    public void Disible()
    {
        if (Parent != null)
        {
            Parent.Block = null;
        }

        StartEvent();
        Parent = null;
        GemState = GemState.NORMAL; //플래그를 NORMAL 변경
        Singleton<ObjectPoolManager>.Instance.Blocks.Return(gameObject); //게임오브젝트 비활성화
    }

    public void StartEvent()
    {
        if (blockEvent != null)
        {
            blockEvent();
        }
        blockEvent = null;
    }
}
