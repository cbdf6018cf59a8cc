/*
 * Quest action that, when run, counts an item in the player's inventory and writes the count into
 * the named counter of its quest, notifying the counter's listeners.
 */
using PixelCrushers.QuestMachine;
using UnityEngine;

public class SetCounterBasedOnItemQuestAction : QuestAction
{
    [SerializeField] private string counterToSet;
    [SerializeField] private Item itemToCheck;

    [SerializeField] bool enchanted;

    public override void Execute()
    {
        base.Execute();

        // With enchanted set, only enchanted copies of the item are counted.
        int itemQuantity = enchanted ? GameManager.Instance.PlayerInventory.CheckForEnchantedItem(itemToCheck) : GameManager.Instance.PlayerInventory.CheckInventoryForItem(itemToCheck);
        quest.GetCounter(counterToSet).SetValue(itemQuantity, QuestCounterSetValueMode.InformListeners);
    }

    /// <summary>
    /// Gets a name for displaying in the Editor.
    /// </summary>
    /// <returns>The editor name.</returns>
    public override string GetEditorName()
    {
        if (itemToCheck != null)
            return "Set Counter " + counterToSet + " with # of " + itemToCheck.name;

        return "Set Counter?";
    }
}
