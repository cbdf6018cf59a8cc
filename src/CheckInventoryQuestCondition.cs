/*
 * This quest condition waits until the player holds at least a set quantity of one item, counting
 * enchanted copies instead when the enchanted flag is set. Each check also broadcasts the current
 * count, so listeners get progress even before the target is met.
 */
using System;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class CheckInventoryQuestCondition : QuestCondition
{
    [SerializeField] 
    private Item itemToCheck;

    [SerializeField] 
    private int quantityToHave = 1;
    
    [SerializeField] 
    private bool enchanted = false;

    public override void StartChecking(System.Action trueAction)
    {
        base.StartChecking(trueAction);
        CheckForItem();
        if (!alreadyTrue)
        {
            PlayerInventoryManager.OnInventoryChanged += CheckForItem;
        }
    }

    public override void StopChecking()
    {
        base.StopChecking();
        PlayerInventoryManager.OnInventoryChanged -= CheckForItem;
    }

    private void CheckForItem()
    {
        var inventoryQuantity = enchanted
            ? GameManager.Instance.PlayerInventory.CheckForEnchantedItem(itemToCheck)
            : GameManager.Instance.PlayerInventory.CheckInventoryForItem(itemToCheck);
        bool condition = inventoryQuantity >= quantityToHave;
        // This is sent on every check, failing ones included, with the item name as parameter and
        // the count as value; holding 2 of a required 5 sends 2.
        MessageSystem.SendMessage(GameManager.Instance, "SetCount", itemToCheck.name, inventoryQuantity);
        if (condition == false) return;
        
        StopChecking();
        SetTrue();
    }

    public override string GetEditorName()
    {
        if (itemToCheck != null)
        {
            return "Check Inventory: " + quantityToHave + " " + itemToCheck.name;
        }

        return $"Check Inventory: ";
    }
}
