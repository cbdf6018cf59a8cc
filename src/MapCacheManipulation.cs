/*
 * Static store for map changes requested from outside the map, covering a player position
 * override, tile replacements, pawn slides and pawns to delete. Setters add a new key or overwrite
 * an existing one, so the last request for a key wins. RestartCache empties everything except
 * ResetCamp.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public static class MapCacheManipulation
{
    public static Vector3Int OverridenPlayerPos = Vector3Int.zero;
    public static bool HasOverridenPlayerPos = false;
    
    public static bool ResetCamp;
    
    public static Dictionary<Vector3Int,TileBase> ExternallyModifiedTiles = new Dictionary<Vector3Int,TileBase>();

    public static Dictionary<string, Vector3Int> PawnsToSlide = new Dictionary<string, Vector3Int>();
    public static List<string> PawnsMarkedForDeletion = new List<string>();
    
    
    public static void ChangePlayerTile(Vector3Int newPos, bool withCampReset)
    {
        OverridenPlayerPos = newPos;
        HasOverridenPlayerPos = true;
        // ResetCamp only ever goes from false to true here, so a later call with false keeps an
        // earlier reset request.
        if (!ResetCamp)
        {
            ResetCamp = withCampReset;
        }
    }

    public static void ExternalTileTerraform(Vector3Int pos, TileBase newBase)
    {
        // An existing position is replaced rather than added, because Add would throw on a
        // duplicate key.
        if (ExternallyModifiedTiles.ContainsKey(pos))
        {
            ExternallyModifiedTiles[pos] = newBase;
            return;
        }
        ExternallyModifiedTiles.Add(pos, newBase);
    }

    public static void SlidePawnToPos(string pawnKey, Vector3Int pos)
    {
        if (PawnsToSlide.ContainsKey(pawnKey))
        {
            PawnsToSlide[pawnKey] = pos;
            return;
        }
        PawnsToSlide.Add(pawnKey, pos);
    }

    public static void RestartCache()
    {
        HasOverridenPlayerPos = false;
        OverridenPlayerPos = Vector3Int.zero;
        // New collections replace the old ones, so code still holding the previous instances keeps
        // their old contents.
        PawnsMarkedForDeletion = new List<string>();
        PawnsToSlide = new Dictionary<string, Vector3Int>();
        ExternallyModifiedTiles = new Dictionary<Vector3Int,TileBase>();
    }
}
