/*
 * Tile component recording its tile type and owning MapTile; its code is its GameObject's name.
 */
using UnityEngine;

public class Tile : MonoBehaviour
{
    [Space(5)]
    [Header("[타일타입]")]
    public TileType TileType;

    public MapTile Parent;

    public string Code
    {
        get { return transform.name; }
    }
}
