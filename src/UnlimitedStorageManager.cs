/*
 * Storage with one button per distinct stack. DepositItem lowers the source stack, then either
 * adds the amount to a matching button or creates a new button. WithdrawItem checks the player
 * inventory for space, lowers the stack, removes an emptied button and moves the selection, then
 * adds the item to the player inventory. The "no items" text is shown whenever the button list has
 * no children.
 */
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnlimitedStorageManager : StorageManager
{
    [SerializeField] TextMeshProUGUI noItemsText;

    [Space]
    [SerializeField] ScrollRect scrollView;
    [SerializeField] Transform topBoundary, bottomBoundary;

	[Space]
    [SerializeField] EventReference OnDepositSFX;
    [SerializeField] EventReference OnWithdrawSFX;

    // ---------------------------------------------
    // Game Functions
    // ---------------------------------------------

    public override void Init(SecondaryStorage owner = null)
    {
        // Without an owner, the earlier storageOwner is kept. InstantiateItemButtons reads its
        // ItemsInside, so an owner must already be set.
        if (owner != null) { storageOwner = owner; }
        InstantiateItemButtons();
    }

    protected override void InstantiateItemButtons()
    {
        foreach (ItemObject itemObject in storageOwner.ItemsInside)
            CreateItemButton(itemObject);

        // Set default status of button.
        noItemsText.text = DialogueManager.GetLocalizedText("No_Items_Text");
        noItemsText.gameObject.SetActive(buttonParent.childCount <= 0);
    }

    private void CreateItemButton(ItemObject itemObject)
    {
        GameObject newButton = Instantiate(itemButtonPrefab, buttonParent);
        UnlimitedItemButton ib = newButton.GetComponent<UnlimitedItemButton>();

        ib.SetButton(itemObject);

        newButton.name = itemObject.itemSO.objectName;

        ib.GetComponent<WTIHScroll>().SetScrollToMe(1f, scrollView, new Vector3[] { topBoundary.transform.position, bottomBoundary.transform.position }, null, null);
    }

    // ---------------------------------------------
    // Inventory Management
    // ---------------------------------------------

    public void DepositItem(ItemButton itemButton, int quantity)
    {
        // UI setup is turned off during the deposit. Only the new-button path turns it back on,
        // because the merge path returns early.
        UIManager.Instance.StorageUI.SetUISetup(false);
        if (!OnDepositSFX.IsNull)
            RuntimeManager.PlayOneShot(OnDepositSFX);

        itemButton.LinkedItem.stackQuantity -= quantity;
        itemButton.UpdateButton();

        // The source's LinkedItem is still read below, after RemoveItem, to match or copy its
        // data.
        if (itemButton.LinkedItem.stackQuantity <= 0)
            RemoveItem(itemButton);

        // Check, if item already exists it will add to the quantity.
        foreach (Transform t in buttonParent)
        {
            UnlimitedItemButton ib = t.GetComponent<UnlimitedItemButton>();

            // Stacks merge when item, quality and enchantment are equal and durability differs by
            // at most 0.1. For example, 0.95 and 1.0 merge, while 0.8 and 1.0 stay separate.
            if (ib.LinkedItem.itemSO == itemButton.LinkedItem.itemSO &&
                ib.LinkedItem.qualityIndex == itemButton.LinkedItem.qualityIndex &&
                Math.Abs(ib.LinkedItem.durability - itemButton.LinkedItem.durability) <= 0.1f &&
                ib.LinkedItem.enchanted == itemButton.LinkedItem.enchanted)
            {
                ib.LinkedItem.stackQuantity += quantity;
                ib.UpdateButton();
                return;
            }
        }

        // Create new button
        ItemObject objectButton = new ItemObject(itemButton.LinkedItem.itemSO, quantity, itemButton.LinkedItem.qualityIndex, itemButton.LinkedItem.durability, itemButton.LinkedItem.enchanted);
        CreateItemButton(objectButton);

        noItemsText.gameObject.SetActive(buttonParent.childCount <= 0);

        UIManager.Instance.StorageUI.SetSelection();
        UIManager.Instance.StorageUI.SetUISetup(true);
    }

    public void WithdrawItem(UnlimitedItemButton button, int quantity)
    {

        // Without room in the player inventory, nothing changes and no sound plays.
        if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(button.LinkedItem.itemSO, quantity)) { return; }

        if (!OnWithdrawSFX.IsNull)
            RuntimeManager.PlayOneShot(OnWithdrawSFX);

        // These values are copied before the stack is reduced, so the player inventory receives
        // the withdrawn item's data whatever happens to the button.
        Item item = button.LinkedItem.itemSO;
        int quality = button.LinkedItem.qualityIndex;
        float durability = button.LinkedItem.durability;
        bool enchanted = button.LinkedItem.enchanted;

        button.LinkedItem.stackQuantity -= quantity;
        button.UpdateButton();
        if (button.LinkedItem.stackQuantity <= 0)
        {
            // Taken out of the list first: Destroy waits for the frame's end, and the count and
            // selection below must not see it.
            button.transform.SetParent(null);
            Destroy(button.gameObject);

            // Selection moves to the first remaining button so controller navigation keeps a
            // target.
            if (buttonParent.childCount > 0) EventSystem.current.SetSelectedGameObject(buttonParent.GetChild(0).gameObject);
        }

        SyncItemsToList(UIManager.Instance.StorageUI.PlayerInventory, UIManager.Instance.StorageUI.PlayerInventory.buttonParent);

        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(item, quantity, quality, durability, enchanted, false, false, true);
        UIManager.Instance.StorageUI.PlayerInventory.ResetUI();

        // The count already excludes an emptied button, since that button was unparented before
        // being destroyed.
        noItemsText.gameObject.SetActive(buttonParent.childCount <= 0);
    }

    protected override void PopulateGridWithItems() { }

}
