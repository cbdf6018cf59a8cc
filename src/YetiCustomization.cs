/*
 * An item recipient for the yeti that accepts only items in its gifts list and keeps none of them
 * as its held item. An item whose name contains "Hawaiian" switches the portrait and the animator
 * controller.
 */
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using UnityEngine;

public class YetiCustomization : NPCItemRecipient
{
    [SerializeField]
    private DialogueActor yetiActor;
    [SerializeField]
    private AnimatorOverrideController hawaiianShirtAnimator;

    [SerializeField]
    private Sprite defaultPortrait, hawaiianPortrait;

    [SerializeField]
    [Space]
    private List<Item> gifts;

    protected override void SetNewHolding(Item itemSO)
    {
        base.SetNewHolding(itemSO);

        // Cleared right after being set, so saving records -1 and the next donation returns
        // nothing to the player.
        holdingItem = null;
        bool hawaiianShirt = itemSO.name.Contains("Hawaiian");
        yetiActor.spritePortrait = hawaiianShirt ? hawaiianPortrait : defaultPortrait;
        // Other items restore the default portrait but leave the current animator controller in
        // place.
        if (hawaiianShirt)
        {
            npc.Animator.runtimeAnimatorController = hawaiianShirtAnimator;
        }
    }

    public override bool ButtonInteractability(ItemButton itemButton)
    {
        return gifts.Contains(itemButton.LinkedItem.itemSO);
    }
}
