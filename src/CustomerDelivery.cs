/*
 * Runs item deliveries to NPCs through static shared state. DeliverItem waits briefly, records the
 * NPC the player last interacted with, turns both characters toward each other, collects what that
 * NPC's active quests ask for and opens the storage UI. Add and remove calls adjust a per-button
 * selected count, and every change restarts a coroutine that rebuilds the summary list and
 * recomputes which requests are fully covered. DonateSelectedItems then takes the selected items
 * from their stacks, sends one message per completed request and adjusts the coin reward by the
 * summed item quality.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class CustomerDelivery
{
    /// <summary>
    /// Non-null while a delivery is in progress; adding, removing and donating do nothing while it
    /// is null.
    /// </summary>
    public static GameObject DeliveringItemTo;

    private static List<ItemQuantityCombo> itemsDeliverable;
    private static List<ItemQuantityCombo> deliveriesCompleted;
    /// <summary>
    /// Count chosen per inventory button, never raised above that button's stack quantity.
    /// </summary>
    private static Dictionary<ItemButton, int> itemsSelected;

    /// <summary>
    /// Handle of the running summary pass, kept so a newer change can stop it before starting
    /// another.
    /// </summary>
    private static Coroutine updateSummary;

    public static bool ButtonInteractability(ItemButton itemButton)
    {
        // True only when the button's item appears among the current NPC's requested deliveries.
        ItemQuantityCombo matching = itemsDeliverable.FirstOrDefault((x) => x.item == itemButton.LinkedItem.itemSO);
        return matching != null;
    }

    public static void SetDeliverables(string toNPC)
    {
        itemsDeliverable = new List<ItemQuantityCombo>();
        itemsSelected = new Dictionary<ItemButton, int>();

        foreach (Quest quest in PlayerController.Instance.QuestJournal.questList)
        {
            // A quest counts only when it is active and its labels hold the NPC name, item name
            // and quantity at indexes 0, 1 and 2; int.Parse throws if the third label is not a
            // whole number.
            if (quest.GetState() != QuestState.Active || quest.labels.Count < 3 || quest.labels[0] == null || quest.labels[0].value != toNPC)
            {
                continue;
            }
            itemsDeliverable.Add(new ItemQuantityCombo(PlayerInventoryManager.GetItemFromName(quest.labels[1].value), int.Parse(quest.labels[2].value)));
        }
    }

    public static void DeliverItem()
    {
        GameManager.Instance.StartCoroutine(DeliverItemAfterSubtitleDisable());
    }

    private static IEnumerator DeliverItemAfterSubtitleDisable()
    {
        yield return new WaitForSeconds(.1f);

        // Read after the delay, not at the moment DeliverItem is called.
        DeliveringItemTo = PlayerController.Instance.lastTargetInteracted;
        CharacterController2D characterController = DeliveringItemTo.GetComponent<CharacterController2D>();
        if (characterController != null)
        {
            WTIHSubtitleUIPanel.SetFacing(characterController, false, characterController.transform.position.x > PlayerController.Instance.transform.position.x);
            WTIHSubtitleUIPanel.SetFacing(PlayerController.Instance, true, characterController.transform.position.x < PlayerController.Instance.transform.position.x);
        }

        SetDeliverables(DeliveringItemTo.name);
        UIManager.Instance.StorageUI.OpenUI();
        // StartCoroutine runs the summary up to its first yield immediately, so
        // deliveriesCompleted is filled by the time this returns.
        UpdateDeliverablesSummary();
    }

    private static void UpdateDeliverablesSummary()
    {
        if (updateSummary != null)
        {
            GameManager.Instance.StopCoroutine(updateSummary);
        }
        updateSummary = GameManager.Instance.StartCoroutine(UpdatesDeliverablesOverMultipleFrames());
    }

    public static void StopInteraction()
    {
        AIAgent npc = DeliveringItemTo.GetComponent<AIAgent>();
        if (npc != null)
        {
            // Asks the NPC's AI to plan again now that the interaction is over.
            npc.Replan = true;
        }
        DeliveringItemTo = null;
        DialogueManager.StopConversation();
        GameManager.Instance.InputHandler.SwitchCurrentActionMap("Player");
    }

    public static void AddItemToSelection(ItemButton itemButton)
    {
        if (DeliveringItemTo == null || itemButton == null || itemsSelected == null || itemsDeliverable == null)
        {
            return;
        }

        bool itemPresent = itemsSelected.ContainsKey(itemButton);

        // Once a request for this item is fully covered, further clicks on any stack of it are
        // ignored.
        if (itemsDeliverable.Where(x => x.item == itemButton.LinkedItem.itemSO && deliveriesCompleted.Contains(x)).ToList().Count > 0) //Don't add selected items if the deliverable has already been completed
            return;

        // At the stack limit the count stays unchanged, but the button and summary are still
        // refreshed.
        if (itemPresent && itemsSelected[itemButton] < itemButton.LinkedItem.stackQuantity)
        {
            itemsSelected[itemButton]++;
        }
        else if (!itemPresent)
        {
            itemsSelected.Add(itemButton, 1);
        }
        itemButton.UpdateSelectedDelivery(itemsSelected[itemButton]);
        UpdateDeliverablesSummary();
    }

    public static void RemoveItemFromSelection(ItemButton itemButton)
    {
        if (DeliveringItemTo == null || itemButton == null || itemsDeliverable == null || itemsSelected == null || !itemsSelected.ContainsKey(itemButton))
        {
            return;
        }

        itemsSelected[itemButton]--;

        // The button is shown the new count, even zero, before the entry is dropped.
        itemButton.UpdateSelectedDelivery(itemsSelected[itemButton]);
        if (itemsSelected[itemButton] <= 0)
        {
            itemsSelected.Remove(itemButton);
        }
        UpdateDeliverablesSummary();
    }

    public static void DonateSelectedItems()
    {
        // Nothing is handed over unless at least one request is fully covered.
        if (DeliveringItemTo == null || deliveriesCompleted == null || deliveriesCompleted.Count == 0)
        {
            return;
        }

        int qualityScore = 0;
        List<System.Collections.Generic.KeyValuePair<StringField, string>> sentMessages = new List<System.Collections.Generic.KeyValuePair<StringField, string>>();
        foreach (ItemQuantityCombo delivery in deliveriesCompleted)
        {
            List<System.Collections.Generic.KeyValuePair<ItemButton, int>> selected = itemsSelected.Where(x => x.Key.LinkedItem.itemSO == delivery.item && x.Value > 0).ToList();

            int pushedQuantity = 0;
            foreach (System.Collections.Generic.KeyValuePair<ItemButton, int> selectedItem in selected)
            {
                // Each button's share is capped at the requested amount rather than at what
                // remains, so the total can pass the request.
                int pushed = Mathf.Clamp(selectedItem.Value, 0, delivery.quantity);
                pushedQuantity += pushed;
                // Every button walked for a completed request adds its quality index, whether
                // positive or negative.
                qualityScore += selectedItem.Key.LinkedItem.qualityIndex;

                if (pushedQuantity >= delivery.quantity)
                {
                    StringField message = new StringField($"Delivered {delivery.quantity} {delivery.item.name}");
                    string characterName = DialogueManager.currentConversant.name;
                    sentMessages.Add(new System.Collections.Generic.KeyValuePair<StringField, string>(message, characterName));
                    break;
                }
            }
        }

        // Every selected amount leaves its stack, including selections toward requests that are
        // not complete.
        foreach (System.Collections.Generic.KeyValuePair<ItemButton, int> selectedItem in itemsSelected)
        {
            selectedItem.Key.LinkedItem.stackQuantity -= selectedItem.Value;
        }
        DialogueLua.SetVariable("LastDeliveredItemQuality", qualityScore);

        DeliveringItemTo = null;
        UIManager.Instance.CurrentWindow.CloseUI();

        // The coin change caused by sending the delivery messages is measured so the quality
        // adjustment can be a quarter of it.
        int oldCoinAmount = GameManager.Instance.PlayerInventory.CoinAmount;
        foreach (System.Collections.Generic.KeyValuePair<StringField, string> message in sentMessages)
        {
            PixelCrushers.MessageSystem.SendMessage(GameManager.Instance, message.Key, message.Value); //Delivered x item(s)
        }
        int diffCoinAmount = GameManager.Instance.PlayerInventory.CoinAmount - oldCoinAmount;

        // With 40 coins earned, a negative score calls ChangeCoinAmount with -10 and a positive
        // one with +10; a score of zero leaves the reward as it is.
        if (qualityScore < 0)
        {
            GameManager.Instance.PlayerInventory.ChangeCoinAmount(Mathf.RoundToInt(-diffCoinAmount * .25f), true, true);
        }
        else if (qualityScore > 0)
        {
            GameManager.Instance.PlayerInventory.ChangeCoinAmount(Mathf.RoundToInt(diffCoinAmount * .25f), true, true);
        }

        Sequencer.Message("DeliveredItem"); //Can't use sequence, as the quest will update immediatly before the items are actually removed, resulting in error
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.CONVERSATION);
    }

    private static IEnumerator UpdatesDeliverablesOverMultipleFrames()
    {
        Transform deliverablesParent = UIManager.Instance.StorageUI.DeliverablesParent;
        GameObject deliverableEntry = UIManager.Instance.StorageUI.DeliverableEntry;

        foreach (Transform child in deliverablesParent)
        {
            // The confirm button sits under the same parent and must survive the rebuild.
            if (child.gameObject != UIManager.Instance.StorageUI.ConfirmDeliveryButton.gameObject)
            {
                Object.Destroy(child.gameObject);
            }
        }
        // Working copy, so amounts used for one request are not counted again for a later request
        // of the same item.
        Dictionary<ItemButton, int> workingAmount = new Dictionary<ItemButton, int>(itemsSelected);

        deliveriesCompleted = new List<ItemQuantityCombo>();
        foreach (ItemQuantityCombo combo in itemsDeliverable)
        {
            GameObject deliverable = Object.Instantiate(deliverableEntry, deliverablesParent);
            deliverable.GetComponentInChildren<Image>().sprite = combo.item.artwork;
            List<System.Collections.Generic.KeyValuePair<ItemButton, int>> selected = workingAmount.Where(x => x.Key.LinkedItem.itemSO == combo.item && x.Value > 0).ToList();

            int pushedQuantity = 0;
            foreach (System.Collections.Generic.KeyValuePair<ItemButton, int> selectedItem in selected)
            {
                int pushed = Mathf.Clamp(selectedItem.Value, 0, combo.quantity);
                workingAmount[selectedItem.Key] -= pushed;
                pushedQuantity += pushed;
                // For 3 ore requested with two stacks selected at 2 each, the first pushes 2 and
                // the second 2, giving 4/3, so the request counts as complete.
                if (pushedQuantity >= combo.quantity)
                {
                    break;
                }
            }
            TextMeshProUGUI text = deliverable.GetComponentInChildren<TextMeshProUGUI>();
            text.text = $"{combo.item.objectName} ({pushedQuantity}/{combo.quantity})";
            text.color = pushedQuantity < combo.quantity ? UIManager.Instance.VillageUpgradeUI.RedColor : Color.white;

            if (pushedQuantity >= combo.quantity)
            {
                deliveriesCompleted.Add(combo);
            }
        }
        // Clearing the handle after a frame marks the pass as finished.
        yield return null;
        updateSummary = null;
    }
}
