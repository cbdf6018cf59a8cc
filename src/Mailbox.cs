/*
 * Holds mail in a static queue shared by every mailbox, so mail can be queued even with no mailbox
 * in the scene. EnqueueMail creates the queue on first use, adds the entry, shows an alert and
 * raises OnMailReceived. Interacting hands out only the front entry, and only if the inventory has
 * room for it. Each enabled mailbox listens to OnMailReceived and to save loads to swap its sprite
 * and indicator.
 */
using System.Collections;
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class Mailbox : MonoBehaviour, IUsable
{
    public delegate void MailReceived();
    /// <summary>
    /// The event is static, so one delivery or pickup refreshes every enabled mailbox.
    /// </summary>
    public static event MailReceived OnMailReceived;

    [SerializeField]
    private GameObject indicator;
    [SerializeField]
    private Sprite emptyMailbox;
    [SerializeField]
    private Sprite fullMailbox;

    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// Container of items being sent, this queue should be the only Mail holder
    /// Since this might not be placed in the Tutorial (DeliverRaftState), static them so we can reduce references
    /// </summary>
    public static Queue<ItemQuantityCombo> MailQueue;

    public bool IsInteractable()
    {
        // A null queue counts as empty, since the queue is created only by the first EnqueueMail.
        return MailQueue != null && MailQueue.Count > 0;
    }

    private void OnEnable()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        OnMailReceived += UpdateIndicator;
        SaveSystem.saveDataApplied += UpdateIndicator;
    }

    private void OnDisable()
    {
        OnMailReceived -= UpdateIndicator;
        SaveSystem.saveDataApplied -= UpdateIndicator;
    }


    private void UpdateIndicator()
    {
        bool full = MailQueue != null && MailQueue.Count > 0;

        indicator.gameObject.SetActive(full);
        spriteRenderer.sprite = full ? fullMailbox : emptyMailbox;
    }

    public void OnInteract()
    {
        if (MailQueue == null || MailQueue.Count == 0)
        {
            Debug.Log("Queue is empty but read as full");
            return;
        }
        // Peek rather than Dequeue, so a full inventory leaves the mail in place for a later try.
        ItemQuantityCombo pair = MailQueue.Peek();
        if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(pair.item, pair.quantity))
        {
            WorldUIManager.Instance.AddAlertToShow(DialogueManager.GetLocalizedText("Inventory_Full_Text"), type: Alert.AlertType.ERROR);
            return;
        }

        pair = MailQueue.Dequeue();
        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(pair.item, pair.quantity);

        // The HUD letter icon stays on while any mail remains; e.g. taking one of two queued
        // letters keeps it lit.
        UIManager.Instance.InSceneHUD.UpdateLetterIcon(MailQueue.Count > 0);
        OnMailReceived?.Invoke();
    }

    public static void EnqueueMail(Item item, int quantity = 1)
    {
        //Initial
        if (MailQueue == null)
        {
            MailQueue = new Queue<ItemQuantityCombo>();
        }
        MailQueue.Enqueue(new ItemQuantityCombo(item, quantity));

        WorldUIManager.Instance.AddAlertToShow("", GameManager.Instance.PlayerInventory.MailReceivedSprite,  Alert.AlertType.POSITIVE);

        UIManager.Instance.InSceneHUD.UpdateLetterIcon(MailQueue.Count > 0);
        OnMailReceived?.Invoke();
    }

    public void OnConfirm(ItemObject withItem = null) {}
    public void OnCancel() {}
}
