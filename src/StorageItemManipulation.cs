using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StorageItemManipulation
{
    //For import export / inventory upgrade
    public static void PlaceItemInSlot(ItemSlot slot, ItemObject i)
    {
        slot.LinkedItem = i;
        i.gridPos = slot.gridPos;
    }

    /// <summary>
    /// Finds the empty slot first slot in the inventory system.
    /// </summary>
    /// <param name="grid"></param>
    /// <returns></returns>
    public static ItemSlot FindEmptySlot(ItemSlot[,] grid)
    {
        // GetLength(1) is the width and GetLength(0) is the height, matching [y, x].
        Vector2Int gridSize = new Vector2Int(grid.GetLength(1), grid.GetLength(0));

        for (int y = 0; y < gridSize.y; y++)
        {
            for (int x = 0; x < gridSize.x; x++)
            {
                ItemSlot slot = grid[y, x];
                if (slot == null)
                {
                    // Missing slots are created on the fly, so a sparse grid gets filled in.
                    grid[y, x] = slot = new ItemSlot(new Vector2(x, y), null);
                }

                // A slot counts as empty when it has no item, no item asset, or a stack of 0.
                if (slot.LinkedItem == null || slot.LinkedItem.itemSO == null || slot.LinkedItem.stackQuantity <= 0)
                {
                    return slot;
                }
            }
        }

        return null;
    }

    public static StorageSlot FindEmptySlot(StorageSlot[,] grid)
    {
        Vector2Int gridSize = new Vector2Int(grid.GetLength(1), grid.GetLength(0));

        for (int y = 0; y < gridSize.y; y++)
        {
            for (int x = 0; x < gridSize.x; x++)
            {
                StorageSlot slot = grid[y, x];

                if (slot.Slot.IsEmpty())
                {
                    return slot;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Add a certain amount of items to an inventory; returns how many were actually added
    /// </summary>
    /// <param name="itemsInGrid"></param>
    /// <param name="grid"></param>
    /// <param name="itemToAdd"></param>
    /// <param name="quantity"></param>
    /// <param name="quality"></param>
    /// <param name="durability"></param>
    /// <param name="isEnchanted"></param>
    /// <returns></returns>
    public static int AddItem(List<ItemObject> itemsInGrid, ItemSlot[,] grid, Item itemToAdd, int quantity, int quality, float durability, bool isEnchanted)
    {
        int howManyWereAdded = 0;
        int initialQuantity = quantity;

        //Check inventory for item that remains under max stack, and add to it
        foreach (var item in itemsInGrid)
        {
            //All this check is for repair system when item with not max durability, will create a separate stack to avoid repair exploit
            if (item.itemSO == itemToAdd && item.stackQuantity < item.itemSO.maxStackQuantity && item.qualityIndex == quality
                && (item.maxDurability <= 0 || Mathf.Abs(item.durability - durability) < 0.25f || (Mathf.Abs(item.maxDurability - item.durability) < 0.25f && durability < 0)))
            {
                int missingQuantity = item.itemSO.maxStackQuantity - item.stackQuantity;
                int quantityAddedThisTurn = 0;

                if (quantity > missingQuantity)
                    quantityAddedThisTurn = missingQuantity;
                else
                    quantityAddedThisTurn = quantity;

                item.stackQuantity += quantityAddedThisTurn;

                howManyWereAdded += quantityAddedThisTurn;
                quantity -= quantityAddedThisTurn;
            }

            // For example, adding 5 to a stack holding 7 of 10 puts 3 there and leaves 2 for the
            // next match.
            if (howManyWereAdded >= initialQuantity)
            {
                return howManyWereAdded;
            }
        }

        //Still item remaining to add :
        int stackNeeded = Mathf.CeilToInt((float)quantity / (float)itemToAdd.maxStackQuantity);

        for (int i = 0; i < stackNeeded; i++)
        {
            ItemSlot emptySlot = StorageItemManipulation.FindEmptySlot(grid);

            ItemObject spawnedItem = new ItemObject(itemToAdd, quantity > itemToAdd.maxStackQuantity ? itemToAdd.maxStackQuantity : quantity, quality, durability, isEnchanted);

            // The quantity is reduced before placement, so when the grid is full the return value
            // counts only what was placed.
            quantity -= spawnedItem.stackQuantity;

            if (emptySlot != null)
            {
                PlaceItemInSlot(emptySlot, spawnedItem);
                howManyWereAdded += spawnedItem.stackQuantity;
                itemsInGrid.Add(spawnedItem);
            }
            else //Inventory is full
                return howManyWereAdded;
        }

        return howManyWereAdded;
    }

    /// <summary>
    /// Remove a specific amount of an item type from inventory; returns how many were removed
    /// </summary>
    /// <param name="itemsInGrid"></param>
    /// <param name="grid"></param>
    /// <param name="itemToRemove"></param>
    /// <param name="quantity"></param>
    /// <returns></returns>
    public static int RemoveItem(List<ItemObject> itemsInGrid, ItemSlot[,] grid, Item itemToRemove, int quantity)
    {
        if (itemToRemove == null) return 0;

        int howManyWereRemoved = 0;

        while (quantity > 0)
        {
            // Takes from the first non-empty matching stack in list order.
            ItemObject itemObject = itemsInGrid.FirstOrDefault(x => x.itemSO == itemToRemove && x.stackQuantity > 0);
            if (itemObject == null) break;

            if (itemObject.stackQuantity >= quantity)
            {
                itemObject.stackQuantity -= quantity;
                howManyWereRemoved += quantity;
                quantity = 0;
            }
            else
            {
                howManyWereRemoved += itemObject.stackQuantity;
                quantity -= itemObject.stackQuantity;
                itemObject.stackQuantity = 0;
            }

            if (quantity <= 0) break;
        }

        //Clear all empty stacks
        List<ItemObject> itemsToRemove = new List<ItemObject>(itemsInGrid);
        foreach (ItemObject iObject in itemsToRemove)
        {
            if (iObject.stackQuantity <= 0)
            {
                // The slot link is cleared as well, so FindEmptySlot can reuse the slot.
                grid[(int)iObject.gridPos.y, (int)iObject.gridPos.x].LinkedItem = null;
                itemsInGrid.Remove(iObject);
            }
        }

        return howManyWereRemoved;
    }

    /// <summary>
    /// Goes from inventory to secondary storage and vice versa
    /// </summary>
    /// <param name="itemButton"></param>
    /// <param name="destination"></param>
    public static bool SwapItemToStorage(ItemButton itemButton, StorageManager destination)
    {
        // The item always goes to the first empty slot at the destination, and its old position is
        // not kept.
        StorageSlot firstEmptySlot = FindEmptySlot(destination.Grid);

        if (firstEmptySlot == null) //Destination is full
            return false;

        itemButton.LinkedSlot.LinkedItem = null;
        itemButton.LinkedSlot = firstEmptySlot.Slot; // changes from inventory slot to destination slot
        firstEmptySlot.Slot.LinkedItem = itemButton.LinkedItem;
        itemButton.MoveButton(firstEmptySlot, 0.1f);

        return true;
    }
}
