/*
 * Reuses the player camp's arrival logic but keeps the camp's own fixed biome. Each load resolves
 * the map tile the player entered the camp from and caches it in a static field. That tile becomes
 * the last safe map location, and the player's map tile is moved there.
 */
using PixelCrushers;
using UnityEngine;


// Manages the sorrow valley camp scene. Implements the PlayerCamp changes and restores the sorrow valley entrance position at load
public class SorrowValleyCampManager : PlayerCampManager
{
    public static Vector3Int LastSorrowValleyCampEntrance = Vector3Int.zero;
    public static readonly Vector3Int RitualStartPosMaze = new Vector3Int(24, -28, 0);

    protected override void LoadSceneState()
    {
        base.LoadSceneState();

        // Vector3Int.zero means the entrance has not been resolved yet. Only then is the saved MAP
        // data parsed; later loads reuse the cached value.
        if (LastSorrowValleyCampEntrance == Vector3Int.zero)
        {
            string serializedMapData = SaveSystem.currentSavedGameData.GetData("MAP");

            if (string.IsNullOrEmpty(serializedMapData))
            {
                // With no saved map data, or no stored position, the ritual maze start position is
                // used.
                LastSorrowValleyCampEntrance = RitualStartPosMaze;
            }
            else
            {
                WorldMapData mapData = SaveSystem.Deserialize<WorldMapData>(serializedMapData);
                if (!string.IsNullOrEmpty(mapData.encodedLastSorrowCampPosition))
                {
                    // The stored position is in the form "x;y", so "3;-7" becomes (3, -7, 0); only
                    // the first two parts are read.
                    string[] cords = mapData.encodedLastSorrowCampPosition.Split(';');
                    LastSorrowValleyCampEntrance = new Vector3Int(SafeConvert.ToInt(cords[0]), SafeConvert.ToInt(cords[1]), 0);
                }
                else
                {
                    LastSorrowValleyCampEntrance = RitualStartPosMaze;
                }
            }
        }

        LastSafeMapLocation = LastSorrowValleyCampEntrance;
        MapCacheManipulation.ChangePlayerTile(LastSorrowValleyCampEntrance, true);
    }

    /// <summary>
    /// The empty override also skips the tent, the upgrades and the cart subscription that the base
    /// method sets up.
    /// </summary>
    protected override void SetCampBiome()
    {
        //Do Nothing, the biome of this camp is not changed
    }
}
