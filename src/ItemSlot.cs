/*
 * Wraps one grid cell, made of a position and an optional item stack, with tests for emptiness and
 * whether a stack can merge into it.
 */
using UnityEngine;

/// <summary>
/// Represents an item in the inventory GRID
/// </summary>
[System.Serializable]
public class ItemSlot
{
    public ItemObject LinkedItem;
    public Vector2 gridPos;

    public ItemSlot(Vector2 pos, ItemObject linkedItem)
    {
        LinkedItem = linkedItem;
        gridPos = pos;
    }

    public bool IsEmpty()
    {
        return LinkedItem == null || LinkedItem.itemSO == null || LinkedItem.stackQuantity <= 0;
    }

    public bool CanStack(ItemObject itemObject)
    {
        // Enchantment and durability aren't compared when stacking.
        return IsEmpty() || (LinkedItem.itemSO == itemObject.itemSO && LinkedItem.stackQuantity < LinkedItem.itemSO.maxStackQuantity
            && LinkedItem.qualityIndex == itemObject.qualityIndex);
    }
}
