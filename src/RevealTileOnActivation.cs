/*
 * Lifts the clouds over its parent's tile and over extra tiles at given offsets, once cloud
 * generation reports Generated. Each cell is lifted only if it has a tile and isn't already in
 * RevealedTilePositions.
 */
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RevealTileOnActivation : MonoBehaviour
{
    [SerializeField] Vector2[] extraTilesToReveal;

    private void OnEnable()
    {
        StartCoroutine(RevealAfterInit());
    }

    IEnumerator RevealAfterInit()
    {
        yield return new WaitUntil(() => CloudCover.Generated);

        // The parent's world position is floored to a cell. For example, (3.7, 4.2) gives (3, 4).
        Vector3Int cell = new Vector3Int(Mathf.FloorToInt(transform.parent.position.x), Mathf.FloorToInt(transform.parent.position.y), 0);

        if (MapManager.GetTile(cell) != null && !MapManager.Instance.RevealedTilePositions.Contains(cell))
        {
            // Added to RevealedTilePositions before lifting so cloud generation won't create a
            // cloud there again. Passing true keeps the lift out of the recap.
            MapManager.Instance.RevealedTilePositions.Add(cell);
            MapManager.Instance.CloudCover.LiftCloud(cell, true);
        }

        foreach (var offset in extraTilesToReveal)
        {
            // The offset is added before flooring. For example, cell (3,4) with offset (1.5, -0.5)
            // gives (4.5, 3.5), which becomes (4, 3).
            Vector3Int newCell = new Vector3Int(Mathf.FloorToInt(cell.x + offset.x), Mathf.FloorToInt(cell.y + offset.y), 0);
            if (MapManager.GetTile(newCell) != null && !MapManager.Instance.RevealedTilePositions.Contains(newCell))
            {
                MapManager.Instance.RevealedTilePositions.Add(newCell);
                MapManager.Instance.CloudCover.LiftCloud(newCell, true);
            }
        }
    }
}
