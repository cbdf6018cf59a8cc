/*
 * Maps tiles to their index in a list and back. A dictionary keyed by index is built lazily on the
 * first lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Linq;

[CreateAssetMenu(fileName = "New Tiles Database", menuName = "World Map/Tiles Database")]
public class TilesDatabase : ScriptableObject
{
    public List<TileBase> tiles;

    public Dictionary<int, TileBase> quickLookup;


    public int LookupIndex(TileBase tileBase)
    {
        // Construit le dictionnaire s'il n'est pas déjà construit
        if (quickLookup == null)
        {
            // Built once only, so tiles added to the list afterwards are never seen by either
            // lookup.
            quickLookup = new Dictionary<int, TileBase>();

            for (int i = 0; i < tiles.Count; i++)
            {
                
                quickLookup.Add(i, tiles[i]);
            }
        }

        // Scans every entry. Single throws when the tile is absent or appears more than once.
        var currentTile = quickLookup.Single(x => x.Value == tileBase);
        return currentTile.Key;
    }
    
    public TileBase LookupTile(int index)
    {
        // Construit le dictionnaire s'il n'est pas déjà construit
        if (quickLookup == null)
        {
            quickLookup = new Dictionary<int, TileBase>();

            for (int i = 0; i < tiles.Count; i++)
            {
                quickLookup.Add(i, tiles[i]);
            }
        }
        // An index outside the list returns null instead of throwing.
        return quickLookup.TryGetValue(index, out var tile) ? tile : null;
    }
}
