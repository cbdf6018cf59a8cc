/*
 * An item recipient that only allows items in its figureHeads list to be chosen.
 */
using System.Collections.Generic;
using UnityEngine;

public class WadeFigureHeadRecipient : NPCItemRecipient
{
    [SerializeField]
    private List<Item> figureHeads;

    public override bool ButtonInteractability(ItemButton itemButton)
    {
        return figureHeads.Contains(itemButton.LinkedItem.itemSO);
    }
}
