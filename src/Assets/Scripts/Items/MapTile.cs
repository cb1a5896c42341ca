using UnityEngine;

[System.Serializable]
public class NeighborMapTile
{
    public MapTileDirection direction;
    public MapTile tile;

    public NeighborMapTile(MapTileDirection _direction, MapTile _tile)
    {
        direction = _direction;
        tile = _tile;
    }
}
