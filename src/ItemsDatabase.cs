/*
 * Maps item assets to their position in the Items list, in both directions, through a dictionary
 * built on first lookup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Items Database", menuName = "Items Database")]
public class ItemsDatabase : ScriptableObject
{
    public List<Item> Items;
    public List<Item> Recipes;

    public Dictionary<Item, int> quickLookup;

    private void CreateDictionary()
    {
        quickLookup = new Dictionary<Item, int>();
        for (int i = 0; i < Items.Count; i++)
        {
            // A duplicate keeps its first index and is only logged.
            if (quickLookup.ContainsKey(Items[i]))
                Debug.Log(Items[i] + " is already in the table at index: " + quickLookup[Items[i]]);
            else
                quickLookup.Add(Items[i], i);
        }
    }
    /// <summary>
    /// Searches for an item using a dictionary, filling it if that didn't happen yet.
    /// </summary>
    public int LookupIndex(Item item)
    {
        if (quickLookup == null)
            CreateDictionary();

        if (quickLookup.TryGetValue(item, out int value))
            return value;

        return -1;
    }

    public Item LookupItem(int index)
    {
        if (quickLookup == null)
            CreateDictionary();

        // The reverse lookup scans every entry; Single throws if no entry has the index, as
        // happens for a duplicate's later position.
        return quickLookup.Single(x => x.Value == index).Key;
    }
}
