/*
 * Lets scene events edit the map: ModifyTile places the preset tile at the preset position for
 * index i, and ModifyPlayerTile moves the player's tile, optionally resetting camp.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class InSceneMapManipulation : MonoBehaviour
{
    [SerializeField] private TilePosCombo[] tilesToModify;
    [SerializeField] private bool resetCampWhenChangingTile;

    public void ModifyTile(int i)
    {
        MapCacheManipulation.ExternalTileTerraform(tilesToModify[i].pos, tilesToModify[i].tile);
    }

    public void ModifyPlayerTile(Vector3Int newPos)
    {
        MapCacheManipulation.ChangePlayerTile(newPos, resetCampWhenChangingTile);
    }
}


/// <summary>
/// Pairs a tile position with the tile to place there.
/// </summary>
[System.Serializable]
public class TilePosCombo
{
    public Vector3Int pos;
    public TileBase tile;
}
