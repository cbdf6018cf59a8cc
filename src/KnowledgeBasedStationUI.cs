/// <summary>
/// Consumes inputs by removing each item from GetUsedItems from the player inventory by its stack
/// quantity.
/// </summary>
public class KnowledgeBasedStationUI : CraftingStationUI
{
    protected override void RemoveItems()
    {
        foreach (ItemObject item in GetUsedItems())
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(item.itemSO, item.stackQuantity, false);
    }
}
