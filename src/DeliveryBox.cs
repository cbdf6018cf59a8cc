/*
 * Lets the player hand in every order the inventory can fill in one go, for a fee. While enabled,
 * it registers three Lua functions for the dialogue. HasOrdersToDeliver gates the conversation,
 * and SetDeliveryBoxVariable picks the fillable orders and the fee and exposes them as dialogue
 * variables. CompleteMassDeposit then applies the lists stored by that last call. An order's
 * labels give the item name at index 1, the quantity at 2 and the coin value at 3.
 */
using PixelCrushers.QuestMachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using System.Collections.Generic;
using Quest = PixelCrushers.QuestMachine.Quest;
using QuestState = PixelCrushers.QuestMachine.QuestState;

// Script that holds the logic for the delivery service.
public class DeliveryBox : UnlockableObject, IUsable
{
    /// <summary>
    /// The fraction of the turned-in orders' total value charged as the fee.
    /// </summary>
    [Range(0, 1)]
    [SerializeField] private float tipPercentageToUseBox = 0.1f;
    private List<Quest> lastQuestsFoundToComplete;
    private int lastCalculatedCoinMalus;
    private DialogueSystemTrigger dialogueTrigger;
    private List<ItemQuantityCombo> lastItemsDeliverable;

    #region implementation
    protected override void OnEnable()
    {
        base.OnEnable();
        Lua.RegisterFunction("HasOrdersToDeliver", this, SymbolExtensions.GetMethodInfo(() => HasOrdersToDeliver()));
        Lua.RegisterFunction("SetDeliveryBoxVariable", this, SymbolExtensions.GetMethodInfo(() => SetDeliveryBoxVariable()));
        Lua.RegisterFunction("CompleteMassDeposit", this, SymbolExtensions.GetMethodInfo(() => CompleteMassDeposit()));
        dialogueTrigger = GetComponentInChildren<DialogueSystemTrigger>();
        if (dialogueTrigger != null)
        {
            // Makes the player the conversation actor for the box's dialogue.
            dialogueTrigger.conversationActor = PlayerController.Instance.transform;
        }
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        Lua.UnregisterFunction("HasOrdersToDeliver");
        Lua.UnregisterFunction("SetDeliveryBoxVariable");
        Lua.UnregisterFunction("CompleteMassDeposit");
    }
    /// <summary>
    /// Each active order is checked alone against the full inventory, so this can be true even when
    /// the orders together cannot all be filled.
    /// </summary>
    private bool HasOrdersToDeliver()
    {
        foreach (var orderToFill in PlayerController.Instance.QuestJournal.questList)
        {
            if (orderToFill.GetState() == QuestState.Active)
            {
                // Orders with fewer than three labels, or a null first label, are skipped.
                if (orderToFill.labels.Count < 3 || orderToFill.labels[0] == null) { continue; }
                int inventoryCheck = GameManager.Instance.PlayerInventory.CheckInventoryForItem(orderToFill.labels[1].value);
                int desiredQuantity = int.Parse(orderToFill.labels[2].value);
                if (inventoryCheck >= desiredQuantity)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Works on copies of the inventory stacks, so items reserved for one order are no longer
    /// counted for the next, and the real inventory is untouched.
    /// </summary>
    private void SetDeliveryBoxVariable()
    {
        lastItemsDeliverable = new List<ItemQuantityCombo>();
        List<ItemObject> temporaryTotalInventory = new List<ItemObject>();

        foreach (var item in GameManager.Instance.PlayerInventory.ItemsInInventory)
        {
            temporaryTotalInventory.Add(new ItemObject(item.itemSO, item.stackQuantity, item.qualityIndex, item.durability, item.enchanted));
        }

        lastQuestsFoundToComplete = new List<Quest>();
        int valueOfTurnedInOrders = 0;
        foreach (var orderToFill in PlayerController.Instance.QuestJournal.questList)
        {
            if (orderToFill.GetState() == QuestState.Active)
            {
                if (orderToFill.labels.Count < 3 || orderToFill.labels[0] == null) { continue; }

                ItemQuantityCombo itemInOrder = new ItemQuantityCombo(PlayerInventoryManager.GetItemFromName(orderToFill.labels[1].value), int.Parse(orderToFill.labels[2].value));
                if (CheckTemporaryInventory(ref temporaryTotalInventory, itemInOrder))
                {
                    lastItemsDeliverable.Add(new ItemQuantityCombo(itemInOrder.item, itemInOrder.quantity));
                    RemoveItemFromTempInventory(ref temporaryTotalInventory, itemInOrder);
                    lastQuestsFoundToComplete.Add(orderToFill);
                    valueOfTurnedInOrders += int.Parse(orderToFill.labels[3].value);
                }
            }
        }
        // Orders worth 35 coins at 0.1 give floor(3.5), a fee of 3.
        lastCalculatedCoinMalus = Mathf.FloorToInt(valueOfTurnedInOrders * tipPercentageToUseBox);

        DialogueLua.SetVariable("OrdersDeliverable", lastQuestsFoundToComplete.Count);
        DialogueLua.SetVariable("SneakyDeliveryFee", lastCalculatedCoinMalus);
    }
    /// <summary>
    /// Uses the lists from the most recent SetDeliveryBoxVariable call: it removes the items, marks
    /// the quests successful and deducts the fee.
    /// </summary>
    private void CompleteMassDeposit()
    {
        foreach (var itemToRemove in lastItemsDeliverable)
        {
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(itemToRemove.item, itemToRemove.quantity, false);
        }
        foreach (Quest quest in lastQuestsFoundToComplete)
        {
            quest.SetState(QuestState.Successful, true);
        }
        GameManager.Instance.PlayerInventory.ChangeCoinAmount(-lastCalculatedCoinMalus, true);
    }
    /// <summary>
    /// Adds up the quantities of all matching stacks and returns true once they reach the amount
    /// needed.
    /// </summary>
    private bool CheckTemporaryInventory(ref List<ItemObject> inventory, ItemQuantityCombo checkingItem)
    {
        int itemStackAmount = 0;
        foreach (var item in inventory)
        {
            if (item.itemSO == checkingItem.item)
            {
                itemStackAmount += item.stackQuantity;
                if (itemStackAmount >= checkingItem.quantity) { return true; }
            }
        }
        if (itemStackAmount >= checkingItem.quantity) { return true; }
        return false;
    }
    private void RemoveItemFromTempInventory(ref List<ItemObject> inventory, ItemQuantityCombo checkingItem)
    {
        // Walks backwards so that RemoveAt does not skip entries. Needing 5 with stacks 3 then 4
        // takes all 4 from the last stack, then 1 from the first, leaving 2.
        for (int idx = inventory.Count - 1; idx >= 0; idx--)
        {
            if (inventory[idx].itemSO != checkingItem.item) { continue; }

            int quantityToRemove = inventory[idx].stackQuantity >= checkingItem.quantity ? checkingItem.quantity : inventory[idx].stackQuantity;
            inventory[idx].stackQuantity -= quantityToRemove;
            checkingItem.quantity -= quantityToRemove;
            if (inventory[idx].stackQuantity <= 0) { inventory.RemoveAt(idx); }
            if (checkingItem.quantity <= 0) { return; }
        }
    }
    #endregion

    public override void CheckPresenceInScene()
    {
        // Without a village, the presence check is skipped.
        if (PlayerVillageManager.Village == null) { return; }
        base.CheckPresenceInScene();
    }

    #region IUsable implementation
    public bool IsInteractable()
    {
        // Interaction is only offered when the conversation has a valid entry.
        return DialogueManager.ConversationHasValidEntry(dialogueTrigger.conversation);
    }

    public void OnInteract()
    {
        // Sends "OnUse" to this object and its children, which lets a dialogue trigger there start
        // the conversation.
        transform.BroadcastMessage("OnUse", transform, SendMessageOptions.DontRequireReceiver);
    }

    public void OnConfirm(ItemObject withItem = null)
    {

    }

    public void OnCancel()
    {
    }
    #endregion
}
