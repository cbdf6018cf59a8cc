/*
 * Item slot that accepts only items listed in possibleItems. When the slot is confirmed or
 * restored from save, it shows the child of sprites at that item's index in the list, and it hides
 * that child when emptied.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlembicSlot : ItemRecipient
{
    public List<Item> possibleItems;
    public Transform sprites;

    public override bool ButtonInteractability(ItemButton button)
    {
        return possibleItems.Contains(button.LinkedItem.itemSO);
    }

    protected override void Empty()
    {
        // The lookup relies on possibleItems and the children of sprites sharing the same order.
        int index = possibleItems.IndexOf(itemContained);
        sprites.GetChild(index).gameObject.SetActive(false);
        base.Empty();
    }

    public override void OnConfirm(ItemObject withItem)
    {
        int index = possibleItems.IndexOf(withItem.itemSO);
        sprites.GetChild(index).gameObject.SetActive(true);
        base.OnConfirm(withItem);
    }

    protected override void OnSaveDataApplied()
    {
        base.OnSaveDataApplied();
        if (itemContained == null)
            return;
        int index = possibleItems.IndexOf(itemContained);
        sprites.GetChild(index).gameObject.SetActive(true);
    }
}
