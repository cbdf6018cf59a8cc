using PixelCrushers.QuestMachine;
using UnityEngine;

public class SendMailQuestAction : QuestAction
{
    [SerializeField] private ItemQuantityCombo itemToSend;

    /// <summary>
    /// Queues the configured item and quantity to the mailbox when the quest action runs.
    /// </summary>
    public override void Execute()
    {
        base.Execute();

        Mailbox.EnqueueMail(itemToSend.item, itemToSend.quantity);
    }

    /// <summary>
    /// Gets a name for displaying in the Editor.
    /// </summary>
    /// <returns>The editor name.</returns>
    public override string GetEditorName()
    {
        if (itemToSend != null && itemToSend.item != null)
            return "Sending Mail: " + itemToSend.quantity + " " + itemToSend.item.objectName;

        return "Send Mail?";
    }
}
