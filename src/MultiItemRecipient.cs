/*
 * A recipient that collects several distinct items, each one switching on a child of
 * correspondingWorldSprite. It is solved once every child is active, and can then grant a reward.
 * Interaction always opens the storage UI, and ButtonInteractability limits the choice to
 * possibleItems not yet contained. Contents are saved as names ending in semicolons and inserted
 * again after loading without touching the inventory.
 */
using Elendow.SpritedowAnimator;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiItemRecipient : ItemRecipient
{
    [Header("Multi Item Recipient")]

    [SerializeField]
    protected Item reward;

    [Space]
    [Tooltip("Leave blank unless they're not the same ones")]
    [SerializeField]
    protected List<Item> possibleItems;
    [SerializeField]
    protected List<Item> requiredItems;
    [SerializeField]
    protected List<Item> containingItems;

    [Space]
    [SerializeField]
    protected Transform correspondingWorldSprite;

    private List<Item> savedItems;

    protected override void OnSaveDataApplied()
    {
        if(possibleItems == null || possibleItems.Count <= 0)
        {
            // An empty possibleItems falls back to the same list object as requiredItems.
            possibleItems = requiredItems;
        }

        if (savedItems != null)
        {
            // Loops over a copy of the loaded items, inserting each with fromInit so no inventory
            // is removed.
            foreach (var item in new List<Item>(savedItems))
            {
                InsertItem(item, true);
            }
        }

        base.OnSaveDataApplied();
    }

    public override void OnInteract()
    {
        if (PlayerController.Instance.CharacterState != CharacterController2D.State.NORMAL)
        {
            return;
        }

        DonateItem();
    }

    public override void OnConfirm(ItemObject withItem)
    {
        InteractingWith = null;

        UIManager.Instance.CurrentWindow.CloseUI();
        InsertItem(withItem.itemSO, false);

        CheckSolution();
    }

    protected virtual void InsertItem(Item itemSO, bool fromInit)
    {
        // The child is picked by the item's index in possibleItems modulo the child count; for
        // example, index 5 with 4 children lights child 1.
        int idx = possibleItems.IndexOf(itemSO);

        //Activate the corresponding image
        correspondingWorldSprite.GetChild(idx % correspondingWorldSprite.childCount).gameObject.SetActive(true);

        if (!fromInit)
        {
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(itemSO, 1, true);
        }
        containingItems.Add(itemSO);
    }

    protected override void CheckSolution(bool fromInit = false)
    {
        // Once solved the check returns at once, so OnTriedSolution is not raised again and the
        // reward cannot repeat.
        if (Solved)
            return;

        Solved = true;
        foreach (Transform sprite in correspondingWorldSprite)
        {
            if(!sprite.gameObject.activeInHierarchy)
            {
                Solved = false;
                break;
            }
        }

        base.CheckSolution();

        // The reward is given only for a live insert, never when the state is rebuilt from a save.
        if (Solved && !fromInit && reward != null)
        {
            GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(reward, 1);
        }
    }


    public override bool ButtonInteractability(ItemButton button)
    {
        bool canContain = possibleItems.Contains(button.LinkedItem.itemSO);
        bool notRepeated = !containingItems.Contains(button.LinkedItem.itemSO);

        return canContain && notRepeated;
    }

    #region Save/Load
    protected override string EncodeItemsContained()
    {
        // For example, Key and Gem encode as "Key;Gem;".
        string result = "";
        foreach (Item i in containingItems)
            result += i.name + ";";

        return result;
    }
    protected override void LoadItemsContained()
    {
        savedItems = new List<Item>();
        if (string.IsNullOrEmpty(a_data.ItemContained))
        {
            return;
        }
        // Names that load as null and repeated items are dropped, so each item is restored once.
        foreach (string s in a_data.ItemContained.Split(";"))
        {
            Item toAdd = Resources.Load<Item>("Items/" + s);
            if(toAdd != null && !savedItems.Contains(toAdd))
                savedItems.Add(toAdd);
        }
    }

    #endregion
}
