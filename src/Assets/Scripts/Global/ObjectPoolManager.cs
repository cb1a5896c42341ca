/*
 * Tracks whether nine object pools are ready and returns their objects in bulk. Start launches a
 * coroutine that waits until every pool field is assigned and each pool reports IsInitialized.
 * Only then does it raise this manager's own IsInitialized, so callers should wait for that flag
 * before drawing from any pool.
 */
using System.Collections;
using UnityEngine;

public class ObjectPoolManager : Singleton<ObjectPoolManager>
{
    public ObjectPools MapTiles;
    public ObjectPools Blocks;
    public ObjectPools Tiles;
    public ObjectPools Locks;
    public ObjectPools Spines;
    public ObjectPools Effects;
    public ObjectPools Gravitys;
    public ObjectPools UI;
    public ObjectPools Mask;

    [HideInInspector] public bool IsInitialized = false;

    private void Start()
    {
        // The coroutine is started by its method name as a string, so renaming
        // InitializeObjectPool breaks this call without any compile error.
        StartCoroutine("InitializeObjectPool");
    }

    private IEnumerator InitializeObjectPool()
    {
        yield return new WaitUntil(() => (MapTiles != null && Blocks != null && Tiles != null
                                          && Locks != null && Spines != null && Effects != null && Gravitys != null
                                          && UI != null && Mask != null)
                                          && (MapTiles.IsInitialized && Blocks.IsInitialized && Tiles.IsInitialized && Locks.IsInitialized && Spines.IsInitialized
                                          && Effects.IsInitialized && Gravitys.IsInitialized && UI.IsInitialized && Mask.IsInitialized));

        IsInitialized = true;
    }

    public void ReturnAll()
    {
        MapTiles.ReturnAll();
        Blocks.ReturnAll();
        Tiles.ReturnAll();
        Locks.ReturnAll();
        Spines.ReturnAll();
        Effects.ReturnAll();
        Gravitys.ReturnAll();
        UI.ReturnAll();
        Mask.ReturnAll();
    }

    /// <summary>
    /// Works like ReturnAll but leaves the UI pool alone, so UI objects stay out while the
    /// three-match board objects are returned.
    /// </summary>
    public void ReturnThreeMatchObjectAll()
    {
        MapTiles.ReturnAll();
        Blocks.ReturnAll();
        Tiles.ReturnAll();
        Locks.ReturnAll();
        Spines.ReturnAll();
        Effects.ReturnAll();
        Gravitys.ReturnAll();
        Mask.ReturnAll();
    }
}
