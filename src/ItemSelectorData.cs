/*
 * Serializable arrays of item types and item names for an item selector.
 */
using UnityEngine;

[System.Serializable]
public class ItemSelectorData
{
    public Item.ItemType[] types;
    public string[] itemNames;
}
