/*
 * Keeps named pools of pre-built, inactive prefab copies under child folder objects of this
 * component, filled over several frames from the serialized list when the scene starts. Get moves
 * an object from a pool's unused list to its used list and activates it, building a new copy when
 * the unused list is empty; Return does the reverse and deactivates it. A pool is keyed by its
 * prefab name, and its folder carries the same name, which is how Return(GameObject) finds the
 * pool from an object's parent. IsInitialized turns true only after every pool is built, so a Get
 * made before then can miss pools.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Objects { public GameObject Prefab; public int Amount; }

public class ObjectPool
{
    public GameObject Source;
    public List<GameObject> UsedObjectList = new List<GameObject>();
    public List<GameObject> UnusedObjectList = new List<GameObject>();
    /// <summary>
    /// Holds the initial copy count; copies built later by Get are not added to it.
    /// </summary>
    public int MaxAmount;
    public GameObject Folder;
}

public class ObjectPools : MonoBehaviour
{
    public Objects[] ObjectList;

    [HideInInspector] public bool IsInitialized = false;

    public readonly int DefaultAmount = 10;

    public Dictionary<string, ObjectPool> ObjectPoolList = new Dictionary<string, ObjectPool>();

    private void Start()
    {
        if (IsInitialized == false)
            StartCoroutine(InstantiateObjectPool());
    }

    /// <summary>
    /// Instantiate all objects registred in list.
    /// </summary>
    private IEnumerator InstantiateObjectPool()
    {
        // Builds one pool per frame, since WaitForEndOfFrame ends each pass, so a list of 5
        // prefabs takes 5 frames. Entries sharing a prefab name overwrite the earlier dictionary
        // entry.
        for (int i = 0; i < ObjectList.Length; i++)
        {
            ObjectPool NewObjectPool = new ObjectPool();
            NewObjectPool.Source = ObjectList[i].Prefab;
            ObjectPoolList[ObjectList[i].Prefab.name] = (NewObjectPool);

            GameObject Folder = new GameObject();
            // The folder name must match the dictionary key, since Return(GameObject) looks the
            // pool up by the parent's name.
            Folder.name = ObjectList[i].Prefab.name;
            Folder.transform.parent = transform;
            Folder.transform.localScale = Vector3.one;
            NewObjectPool.Folder = Folder;

            int Amount = DefaultAmount;

            if (ObjectList.Length > i && ObjectList[i].Amount > 0)
            {
                Amount = ObjectList[i].Amount;
            }
            for (int j = 0; j < Amount; j++)
            {
                GameObject Object = Instantiate(NewObjectPool.Source);
                Object.name = ObjectList[i].Prefab.name;
                Object.SetActive(false);
                Object.transform.parent = Folder.transform;
                NewObjectPool.UnusedObjectList.Add(Object);
            }

            NewObjectPool.MaxAmount = Amount;

            yield return new WaitForEndOfFrame();
        }

        IsInitialized = true;
    }

    /// <summary>
    /// Get an instantiated game object from pool.
    /// </summary>
    public GameObject Get(string Name)
    {
        if (ObjectPoolList.ContainsKey(Name) == false)
        {
            Debug.Log(Name + " doesn't exist.");
            return null;
        }

        ObjectPool _Pool = ObjectPoolList[Name];
        if (_Pool.UnusedObjectList.Count > 0)
        {
            // Takes the last unused copy and resets its scale before activating it.
            GameObject Object = _Pool.UnusedObjectList[_Pool.UnusedObjectList.Count - 1];
            _Pool.UnusedObjectList.Remove(Object);
            _Pool.UsedObjectList.Add(Object);
            Object.transform.localScale = Vector3.one;
            Object.SetActive(true);

            return Object;
        }

        // Pool exhausted: a fresh copy goes straight into the used list, parented under the folder
        // so it can be returned like the others.
        GameObject NewObject = Instantiate(_Pool.Source);
        NewObject.transform.parent = _Pool.Folder.transform;
        NewObject.transform.name = Name;
        _Pool.UsedObjectList.Add(NewObject);

        return NewObject;
    }

    public void Return(GameObject Object)
    {
        // The object must still be a child of its pool folder; if it was reparented, the lookup
        // fails, a message is logged and the object stays active.
        string Name = Object.transform.parent.name;
        if (!ObjectPoolList.ContainsKey(Name))
        {
            Debug.Log(Name + " doesn't exist.");
            return;
        }

        ObjectPool _Pool = ObjectPoolList[Name];
        // Only objects in the used list are moved back, so returning the same object twice does
        // nothing the second time.
        if (_Pool.UsedObjectList.Find(x => x == Object) != null)
        {
            Object.SetActive(false);
            Object.transform.parent = _Pool.Folder.transform;
            _Pool.UsedObjectList.Remove(Object);
            _Pool.UnusedObjectList.Add(Object);
        }
    }

    public void Return(ObjectPool pool)
    {
        // The count is read once at the start; each pass moves the last used object, so the list
        // empties from the end.
        for (int i = pool.UsedObjectList.Count, j = 0; j < i; ++j)
        {
            pool.UsedObjectList[pool.UsedObjectList.Count - 1].SetActive(false);
            pool.UsedObjectList[pool.UsedObjectList.Count - 1].transform.parent = pool.Folder.transform;
            pool.UnusedObjectList.Add(pool.UsedObjectList[pool.UsedObjectList.Count - 1]);
            pool.UsedObjectList.Remove(pool.UsedObjectList[pool.UsedObjectList.Count - 1]);
        }
    }

    public void ReturnAll()
    {
        foreach (var item in ObjectPoolList)
        {
            Return(item.Value);
        }
    }
}
