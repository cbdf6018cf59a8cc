/*
 * This quest condition checks a list of items against the player's inventory, requiring either all
 * of them or at least a minimum number of matches. It is rechecked on every inventory change until
 * satisfied.
 */
using System;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class CheckInventoryListQuestCondition : QuestCondition
{
    [SerializeField] 
    private Item[] itemsToCheck;

    [SerializeField] 
    private bool all;
    
    /// <summary>
    /// This is compared with the count from CheckInventoryForAnyItems; with 3 listed items and
    /// minimumMatch 2, holding any two completes the condition.
    /// </summary>
    [SerializeField] 
    private int minimumMatch = 1;

    public override void StartChecking(System.Action action)
    {
        base.StartChecking(action);
        CheckForItems();
        if (!alreadyTrue)
        {
            PlayerInventoryManager.OnInventoryChanged += CheckForItems;
        }
    }

    public override void StopChecking()
    {
        base.StopChecking();
        PlayerInventoryManager.OnInventoryChanged -= CheckForItems;
    }

    private void CheckForItems()
    {
        bool condition;
        if (all)
        {
            condition = GameManager.Instance.PlayerInventory.CheckInventoryForAllItems(itemsToCheck);
        }
        else
        {
            condition = GameManager.Instance.PlayerInventory.CheckInventoryForAnyItems(itemsToCheck) >= minimumMatch;
        }

        if (condition == false) return;
        
        StopChecking();
        SetTrue();
    }

    public override string GetEditorName()
    {
        if (itemsToCheck != null && itemsToCheck.Length > 0)
        {
            // The editor label reads, for example, "Check For Items: 3 (any 2)"; a missing or
            // empty list gives only the prefix.
            return "Check For Items: " + itemsToCheck.Length + (all ? " (all)" : " (any " + minimumMatch + ")");
        }
            
        return $"Check For Items: ";
    }
}
