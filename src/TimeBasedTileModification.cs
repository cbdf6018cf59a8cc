/*
 * Swaps tilemap cells between tiles by time of day. All modifications are applied as one batch
 * when save data is applied (and shortly after enabling in the editor), while LateUpdate checks
 * one entry per frame in turn whenever time is not paused.
 */
using PixelCrushers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class TimeBasedTileModification : MonoBehaviour
{
    [SerializeField]
    private TileModification[] tileModifications;

    private int lastChecked;
    private void OnEnable()
    {
        if (Application.isEditor)
            Invoke(nameof(SetCurrentTiles), 0.1f);

        SaveSystem.saveDataApplied += SetCurrentTiles;
    }

    private void OnDisable()
    {
        SaveSystem.saveDataApplied -= SetCurrentTiles;
    }
    private void SetCurrentTiles()
    {
        var dict = new Dictionary<Vector3Int, TileBase>();

        foreach (var m in tileModifications)
        {
            var kvp = CheckOneTile(m);
            // Add throws if two modifications share a position.
            if(kvp != null)
                dict.Add(kvp.Value.Key, kvp.Value.Value);
        }

        MapManager.Instance.Map.SetTiles(dict.Keys.ToArray(), dict.Values.ToArray());
        // Restarts the per-frame rotation from the first entry after a full pass.
        lastChecked = 0;
    }

    void LateUpdate()
    {
        if (Time.timeScale > 0)
            RecurringTileCheck();
    }
    private void RecurringTileCheck()
    {
        TileModification m = tileModifications[lastChecked];
        lastChecked = (lastChecked + 1) % tileModifications.Length;
        var kvp = CheckOneTile(m);

        if(kvp != null)
            MapManager.ChangeTile(kvp.Value.Key, kvp.Value.Value);
    }

    private static KeyValuePair<Vector3Int, TileBase>? CheckOneTile(TileModification mToCheck)
    {
        if (MapManager.TilesBeingAnimated.Contains(mToCheck.position))
            return null;

        // Starts from the last tile, which stays chosen when the time is before every appearTime.
        TileBase targetTile = mToCheck.tiles[mToCheck.tiles.Length - 1].tile;

        for (int i = 0; i < mToCheck.tiles.Length; i++)
        {
            // Keeps the last tile in array order whose appearTime is at or before now: with times
            // 6 and 18, time 10 gives the first tile, 20 the second, and 3 the last.
            if (!(TimeManager.Instance.TimeOfDay < mToCheck.tiles[i].appearTime))
                targetTile = mToCheck.tiles[i].tile;
        }

        var tile = MapManager.GetTile(mToCheck.position);

        // Empty cells and cells already showing the target tile are left alone.
        if (tile == null || tile == targetTile)
            return null;

        return new KeyValuePair<Vector3Int, TileBase>(mToCheck.position, targetTile);
    }

}
