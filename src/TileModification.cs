using System;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// The tiles one map cell shows through the day, in ascending appearTime order.
/// </summary>
[Serializable]
public class TileModification
{
    [Serializable]
    public class TimedTile
    {
        public TileBase tile;
        public float appearTime;
    }

    public Vector3Int position;
    public TimedTile[] tiles;
}
