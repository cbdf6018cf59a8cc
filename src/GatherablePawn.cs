using PixelCrushers.DialogueSystem;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pickup pawn that moves itemToGather into the player inventory and removes itself from the map.
/// </summary>
public class GatherablePawn : NPCPawn
{
    [SerializeField]
    private ItemQuantityCombo itemToGather;

    public override void ActionOnInteract()
    {
        //Don't do anything if there's nothing to gather
        if (itemToGather == null || itemToGather.item == null || itemToGather.quantity <= 0)
        {
            return;
        }

        //Cancel if not enough room in the inventory
        if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(itemToGather.item, itemToGather.quantity))
        {
            string inventoryFullText = DialogueManager.GetLocalizedText("Inventory_Full_Error_Text");
            WorldUIManager.Instance.AddAlertToShow(inventoryFullText, null, Alert.AlertType.ERROR);

            return;
        }

        // Called only after both checks pass, so a failed or empty pickup never runs the base
        // interaction.
        base.ActionOnInteract();

        //Take the item and destroy it
        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemToGather.item, itemToGather.quantity);
        // Destroyed only after the items were added, so a full inventory keeps the pawn in the
        // world.
        Destroy(gameObject);
    }
}
