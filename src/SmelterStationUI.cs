/*
 * Drives the smelter screen, where the player moves units out of inventory stacks into a single
 * held selection and starting hands that selection to BlacksmithManager. AddItem and RemoveItem
 * move quantities between inventory stacks and itemSelected, and SelectItem, DeselectItem and
 * StartCrafting go through them. UpdateSelection shows either the held item or, when nothing is
 * held, a half-transparent preview of the hovered item. A short fade and scale animation plays
 * whenever the shown item changes.
 */
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SmelterStationUI : InventoryBasedStationUI
{
    #region Variables
    [Header("Input Element")]
    [SerializeField] private Image inputImage;
    [SerializeField] private TextMeshProUGUI inputQuantity;
    [Header("Output Elements")]
    [SerializeField] private Image outputImage;
    [SerializeField] private TextMeshProUGUI outputQuantity;
    /// <summary>
    /// Held selection shown last time, compared by reference to decide whether to replay the
    /// animation.
    /// </summary>
    private ItemObject oldItemSelected;
    private Sequence inputOutputAnimationSequence;
    #endregion

    #region Override
    protected override bool CanStartCrafting()
    {
        // Crafting needs at least one held unit of a real item.
        return itemSelected != null && itemSelected.itemSO != null && itemSelected.stackQuantity > 0;
    }
    public override void OnEnable()
    {
        base.OnEnable();

        // Any running smelting tween is stopped when the screen opens.
        BlacksmithManager.SmeltingSequence?.Kill();

        inputQuantity.text = outputQuantity.text = "";
        inputImage.sprite = noItemSelectedSprite;
        outputImage.sprite = noItemSelectedSprite;
        // Half alpha marks the preview state, with nothing held.
        inputImage.color = outputImage.color = new Color(1, 1, 1, .5f);
    }
    protected override void StartCrafting()
    {
        if (itemSelected == null || itemSelected.itemSO == null || itemSelected.itemSO.meltResult == null || itemSelected.itemSO.meltResult.item == null)
        {
            return;
        }
        WTIHButtonStartCrafting.PlayStartCraftingSFX();

        // The whole held quantity goes in, and the output starts at zero of the melt result item.
        BlacksmithManager.ItemInSmelter = new ItemObject(itemSelected.itemSO, itemSelected.stackQuantity, 0, -1, false);
        BlacksmithManager.ItemOutSmelter = new ItemObject(itemSelected.itemSO.meltResult.item, 0, 0, -1, false);

        itemSelected = null;
        RemoveItems();

        if (gameObject.activeInHierarchy)
        {
            CloseUI();
        }

        // Smelting starts last, after the selection is cleared and the UI closed.
        BlacksmithManager.StartNextSmelting();
    }
    public override void SelectItem(GameObject highlighted, bool fullstack = false, bool goToGoButton = false)
    {
        ItemButton itemButton = highlighted.GetComponent<ItemButton>();
        if (itemButton == null)
        {
            return;
        }
        base.SelectItem(highlighted, fullstack, goToGoButton);

        // An empty stack adds nothing, but the button and selection are still refreshed.
        if (itemButton.LinkedItem.stackQuantity > 0)
        {
            AddItem(itemButton.LinkedItem, fullstack);
        }
        itemButton.UpdateButton();

        // When the clicked button became disabled or goToGoButton was asked, focus moves to
        // another enabled stack of the same item, or else to the crafting button, falling back to
        // its first child button.
        if (!itemButton.buttonGroup.interactable || goToGoButton) //If disabled because it shouldn't be selectable
        {
            Button selectableButton = null;
            foreach (Transform child in buttonParent) //Try to find another item of the same type
            {
                ItemButton currentButton = child.GetComponent<ItemButton>();
                if (currentButton == null)
                    continue;

                if (currentButton.buttonGroup.interactable && currentButton.LinkedItem.itemSO == itemButton.LinkedItem.itemSO)
                {
                    selectableButton = currentButton.GetComponent<Button>();
                    break;
                }
            }

            bool foundButton = selectableButton != null;
            if (foundButton)
            {
                // performedSetup is lowered around the focus change to another stack and raised
                // again afterwards; when focus goes to the crafting button it is left as it was.
                performedSetup = false;
            }
            RuntimeManager.PlayOneShot(OnAddToStackItemSFX);
            if (!foundButton) //Not found -> Focus on crafting button
            {
                selectableButton = craftButtons.GetComponent<Button>();
            }
            if (selectableButton == null)
            {
                selectableButton = craftButtons.GetComponentInChildren<Button>();
            }
            selectableButton.Select();
            if (foundButton)
            {
                performedSetup = true;
            }
        }
        else //Play sfx when setting up initial selection so it sounds cleaner
        {
            RuntimeManager.PlayOneShot(OnAddToStackItemSFX);
        }

        UpdateSelection();
    }
    protected override void DeselectItem(bool fullStack = false)
    {
        ItemObject selected = itemSelected;

        if (selected != null && selected.stackQuantity > 0)
        {
            RemoveItem(fullStack);
        }

        UpdateSelection();
    }
    public override void UpdateSelection()
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        if (selected == null)
        {
            return;
        }

        //No stack
        bool showInput = itemSelected == null || itemSelected.itemSO == null;
        // Full white marks a held item, and half alpha a preview.
        inputImage.color = showInput ? new Color(1, 1, 1, .5f) : Color.white;
        if (showInput)
        {
            ItemButton itemButton = selected.GetComponent<ItemButton>();
            // Only meltable items are previewed; hovering an unmeltable one leaves the last
            // preview on screen.
            if (itemButton != null && itemButton.LinkedItem != null && itemButton.LinkedItem.itemSO.meltResult.quantity > 0)
            {
                ShowInputOutput(itemButton.LinkedItem);
            }
        }
        else
        {
            ShowInputOutput(itemSelected);
        }

        base.UpdateSelection();
    }
    public override bool ButtonInteractability(ItemButton button)
    {
        // Outside the editor, forge level 1 or lower allows only items whose asset name contains
        // "Ore"; higher levels, or the editor, allow any item with a positive melt quantity.
        if (currentForgeLevel <= 1 && !Application.isEditor)
        {
            //Special case: with the basic hammer, only allow to smelt ores
            return button.LinkedItem.itemSO.name.Contains("Ore") && button.LinkedItem.itemSO.meltResult.quantity > 0;
        }
        return button.LinkedItem.itemSO.meltResult.quantity > 0;
    }
    #endregion

    #region Item Stack Handling
    private void AddItem(ItemObject item, bool fullstack)
    {
        int quantity = 1;
        if (fullstack)
        {
            quantity = item.stackQuantity;
        }

        // Adding more of the same item grows the existing held object in place, so its reference
        // stays the same and no animation replays.
        if (itemSelected != null && itemSelected.itemSO == item.itemSO)
        {
            itemSelected.stackQuantity += quantity;
            item.stackQuantity -= quantity;
        }
        else
        {
            // A different item first returns everything held to the stacks, then a new held object
            // is created.
            if (itemSelected != null && itemSelected.itemSO != null)
            {
                RemoveItem(true);
            }

            itemSelected = new ItemObject(item.itemSO, quantity, 0, -1, false);
            item.stackQuantity -= quantity;
        }
    }
    private void RemoveItem(bool fullStack)
    {
        // Units go back into each matching stack up to its max size: with max 10, stacks at 8 and
        // 10 and 5 to return, the first takes 2, the full one is skipped, and 3 stay held.
        int quantityToRemove = fullStack ? itemSelected.stackQuantity : 1;

        foreach (ItemButton buttonItem in buttonParent.GetComponentsInChildren<ItemButton>())
        {
            if (buttonItem.LinkedItem != null && buttonItem.LinkedItem.itemSO == itemSelected.itemSO)
            {
                if (buttonItem.LinkedItem.stackQuantity < buttonItem.LinkedItem.itemSO.maxStackQuantity)
                {
                    int spaceLeft = buttonItem.LinkedItem.itemSO.maxStackQuantity - buttonItem.LinkedItem.stackQuantity;
                    if (spaceLeft > 0)
                    {
                        int quantityPushed = spaceLeft >= quantityToRemove ? quantityToRemove : spaceLeft;
                        buttonItem.LinkedItem.stackQuantity += quantityPushed;
                        itemSelected.stackQuantity -= quantityPushed;
                        quantityToRemove -= quantityPushed;
                    }

                    // Stacks that were not full and whose item can be melted are enabled again.
                    if (buttonItem.LinkedItem.itemSO.meltResult.quantity > 0)
                    {
                        buttonItem.GetComponent<CanvasGroup>().interactable = true;
                    }

                    buttonItem.UpdateButton();
                }
            }
        }

        // The held object is dropped once empty, so later calls see nothing held.
        if (itemSelected.stackQuantity <= 0)
        {
            itemSelected = null;
        }

        // The sound plays only while performedSetup is set.
        if (performedSetup)
            RuntimeManager.PlayOneShot(OnRemoveFromStackItemSFX);
    }
    #endregion

    #region UI Updating
    private void ShowInputOutput(ItemObject selected)
    {
        inputImage.sprite = selected.itemSO.artwork;
        inputQuantity.text = "";
        // Counts appear only for more than one unit, and only when something is held, not in
        // preview.
        if (selected.stackQuantity > 1 && itemSelected != null)
        {
            inputQuantity.text = selected.stackQuantity.ToString();
        }

        ItemQuantityCombo output = selected.itemSO.meltResult;
        outputImage.sprite = output.item.artwork;
        outputImage.color = inputImage.color;
        // Output is the melt quantity times the input units, so 2 per ore with 5 ores held shows
        // 10.
        int outputQuantityCount = Mathf.FloorToInt(output.quantity * selected.stackQuantity);
        outputQuantity.text = itemSelected != null && outputQuantityCount > 1 ? outputQuantityCount.ToString() : "";

        // Previews always animate; a held selection animates only when the held object differs
        // from last time.
        bool animate = itemSelected == null || oldItemSelected != itemSelected;
        if (animate)
        {
            AnimateInputOutputImage();
        }
        oldItemSelected = itemSelected;
    }
    private void AnimateInputOutputImage()
    {
        if (inputOutputAnimationSequence != null)
        {
            inputOutputAnimationSequence.Kill();
        }

        // The target alpha is read before the images go transparent, so a preview returns to half
        // alpha and a held item to full.
        float desiredAlpha = inputImage.color.a;
        outputImage.color = inputImage.color = new Color(1, 1, 1, 0);
        inputImage.transform.localScale = outputImage.transform.localScale = Vector3.one * 1.2f;

        // All four tweens start at time 0 and run together for 0.25 seconds.
        inputOutputAnimationSequence = DOTween.Sequence();
        inputOutputAnimationSequence.Insert(0, inputImage.DOFade(desiredAlpha, .25f));
        inputOutputAnimationSequence.Insert(0, inputImage.transform.DOScale(1, .25f));
        inputOutputAnimationSequence.Insert(0, outputImage.DOFade(desiredAlpha, .25f));
        inputOutputAnimationSequence.Insert(0, outputImage.transform.DOScale(1, .25f));
    }
    #endregion

    #region Tutorial
    /// <summary>
    /// Tutorial state is a single flag shared through TutorialTracker.
    /// </summary>
    protected override bool SeenTutorial => TutorialTracker.HasUsedSmelter;
    protected override void SetTutorial()
    {
        TutorialTracker.HasUsedSmelter = true;
    }
    #endregion
}
