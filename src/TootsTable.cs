/*
 * Extends a multi-item recipient with a second set of slot sprites for wrong items and an extra
 * solve condition: a chair must sit near its target. While unsolved it rechecks the solution after
 * each finished drag of any DraggableObject, subscribing once save data is applied and
 * unsubscribing on disable or once solved. Solving shows the Toots object, broadcasts OnUse down
 * this hierarchy and unlocks the cabin door.
 */
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using FMODUnity;
using DG.Tweening;

/// <summary>
/// Toot's table outside of Toot's house
/// </summary>
public class TootsTable : MultiItemRecipient
{
    [Header("Toots-Specific")]
    [SerializeField] private Transform incorrectParent;

    [Space]
    [SerializeField] private Transform tootsChair;
    [SerializeField] private Transform chairFinalPlacement;
    [SerializeField] private float allowedLeeway;

    [Space]
    [SerializeField] private GameObject toots;
    [SerializeField] private TootsCabinDoor tootsCabinDoor;

    protected override void OnSaveDataApplied()
    {
        base.OnSaveDataApplied();

        if (!Solved)
            DraggableObject.OnFinishedMove += CheckSolutionAfterMove;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        if (!Solved)
            DraggableObject.OnFinishedMove -= CheckSolutionAfterMove;
    }

    private void CheckSolutionAfterMove() => CheckSolution();

    /// <summary>
    /// Items in possibleItems before requiredItems.Count are correct and the rest wrong; the index
    /// modulo that count picks the slot, so each wrong item shares a slot with one correct item.
    /// Example with 3 required and 6 possible: index 4 is wrong and uses slot 1, and if the correct
    /// sprite at slot 1 was showing it is hidden and possibleItems[1] goes back to the player. From
    /// init only the sprite is shown, with no inventory change.
    /// </summary>
    protected override void InsertItem(Item itemSO, bool fromInit)
    {
        if (itemSO == null)
            return;

        int itemIndex = possibleItems.IndexOf(itemSO);
        bool isCorrect = itemIndex < requiredItems.Count;

        Transform correctParent = isCorrect ? correspondingWorldSprite : incorrectParent,
            oppositeParent = isCorrect ? incorrectParent : correspondingWorldSprite;

        itemIndex %= requiredItems.Count;

        GameObject spriteObject = correctParent.GetChild(itemIndex).gameObject,
            oppositeSpriteObject = itemIndex < oppositeParent.childCount ? oppositeParent.GetChild(itemIndex).gameObject : null;

        spriteObject.SetActive(true);          

        if (fromInit)
            return;

        if(oppositeSpriteObject != null && oppositeSpriteObject.activeInHierarchy)
        {
            oppositeSpriteObject.SetActive(false);

            Item oppositeItem = (oppositeParent == incorrectParent) ? possibleItems[itemIndex + requiredItems.Count] : possibleItems[itemIndex];

            GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(oppositeItem, 1);
            containingItems.Remove(oppositeItem);
        }

        GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(itemSO, 1);
        containingItems.Add(itemSO);
    }

    protected override void CheckSolution(bool fromInit = false)
    {
        base.CheckSolution(false);

        // The base result only stands if the chair is within allowedLeeway of its target.
        if (Solved)
            Solved = Vector3.Distance(tootsChair.position, chairFinalPlacement.position) <= allowedLeeway;

        toots.SetActive(Solved);

        if(Solved)
            transform.BroadcastMessage("OnUse", transform, SendMessageOptions.DontRequireReceiver);

        if(!fromInit)
            tootsCabinDoor.CabinLock = !Solved;

        if (Solved)
            DraggableObject.OnFinishedMove -= CheckSolutionAfterMove;
    }

    public override bool ButtonInteractability(ItemButton button)
    {
        return possibleItems.Contains(button.LinkedItem.itemSO);
    }

    public void OnUse(Transform t)
    {

    }
}
