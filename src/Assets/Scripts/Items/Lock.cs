/*
 * Marks a lock piece on a map tile; its code comes from the object name and its tile link clears
 * when disabled.
 */
using UnityEngine;

public class Lock : MonoBehaviour
{
    [Space(5)]
    [Header("[락타입]")]
    public LockType LockType;

    public MapTile Parent;

    private string Code_ = string.Empty;

    private void Start()
    {
        Code = transform.name;
    }

    public string Code
    {
        get { return Code_; }
        set { Code_ = value; }
    }

    public void OnDisable()
    {
        Parent = null;
    }
}
