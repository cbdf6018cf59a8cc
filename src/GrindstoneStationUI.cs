/*
 * Lets the player pick inventory items to grind, shows the chosen input, and turns that input into
 * the grind result when crafting finishes. Selecting a button moves items from its linked stack
 * into a single pending itemSelected and remembers the button on a stack. Deselecting or switching
 * to a different item returns the items to those buttons in reverse order. UpdateSelection
 * refreshes the input display, the energy preview and the quality colour after each change.
 * StartCrafting drops emptied inventory entries and hands the item to the grindstone minigame, and
 * GetCraftedItem later builds the output from the same itemSelected.
 */
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GrindstoneStationUI : InventoryBasedStationUI
{
    [Header("Input Element")]
    [SerializeField] Image inputImage;
    [SerializeField] Image inputSlot;
    [SerializeField] TextMeshProUGUI inputName, inputQuantity;

    /// <summary>
    /// Buttons that items were taken from, pushed once per AddItem call, so the same button can
    /// appear several times; RemoveItem pops them to refill the most recent sources first.
    /// </summary>
    Stack<ItemButton> buttonsSelected;
    /// <summary>
    /// The running fade and scale tween on the input image, kept so a new selection can kill it
    /// before starting another.
    /// </summary>
    Sequence inputAnimationSequence;

    public override void OnEnable()
    {
        base.OnEnable();

        buttonsSelected = new Stack<ItemButton>();
        //LOCALIZATION
        inputName.text = DialogueManager.GetLocalizedText("Grindstone_UI_Instruction_Text");
        //LOCALIZATION
        inputQuantity.text = "";
        // Half alpha marks the image as a placeholder; ShowInputOutput uses full alpha only for a
        // real selection.
        inputImage.color = new Color(1, 1, 1, .5f);
        inputImage.sprite = noItemSelectedSprite;
        inputSlot.color = UIManager.Instance.StorageUI.defaultSlotColor;

        LocalizeCraftingUI(name + "_Grind");
    }
    public override void OnDisable()
    {
        base.OnDisable();
        // Hides the input image entirely while the station is closed.
        inputImage.color = new Color(0, 0, 0, 0);
    }

    #region Crafting Methods
    protected override bool CanStartCrafting()
    {
        return itemSelected != null && itemSelected.itemSO != null;
    }
    protected override void StartCrafting()
    {
        if (!CheckCanStartCrafting()) return;
        WTIHButtonStartCrafting.PlayStartCraftingSFX();

        // Items were already subtracted from inventory stacks during selection, so this only drops
        // entries whose stack fell to zero.
        RemoveItems();

        // Cleared so that CloseUI, called below, can treat the minigame as not skipped.
        PlayerController.Instance.MinigameController.hasSkippedCurrentMinigame = false;

        if (!UIManager.Instance.TutorialUI.gameObject.activeInHierarchy) StorageManager.SyncItemsToList(null, buttonParent);

        minigame.SetDifficulty(BlacksmithManager.CraftingDifficulty(itemSelected.itemSO));
        (minigame as GrindstoneMinigame).SetItemImage(itemSelected.itemSO);
        minigame.PrepareForStart();

        // CloseUI runs only after the minigame is prepared, so its check for a running minigame
        // keeps the selection intact.
        if (gameObject.activeInHierarchy) CloseUI();
    }
    #endregion

    #region UI Methods
    public override void SelectItem(GameObject highlighted, bool fullstack = false, bool goToGoButton = false)
    {
        if (highlighted == null) return;
        ItemButton button = highlighted.GetComponent<ItemButton>();

        if (button == null || !button.buttonGroup.interactable) return;

        // Below levelToBulk only one item can be queued at a time: fullstack is forced off and
        // focus jumps to the craft button after each pick.
        bool forgeLevelEnough = currentForgeLevel >= levelToBulk;

        goToGoButton = !forgeLevelEnough;
        fullstack &= forgeLevelEnough;

        base.SelectItem(highlighted, fullstack, goToGoButton);

        if (itemSelected != null)
        {
            // The pending input holds one kind of item, so a different item, enchantment or
            // quality, or any pick below bulk level, first returns everything selected so far to
            // its buttons.
            if (!forgeLevelEnough
                || itemSelected.itemSO != button.LinkedItem.itemSO
                || itemSelected.enchanted != button.LinkedItem.enchanted
                || itemSelected.qualityIndex != button.LinkedItem.qualityIndex)
                RemoveItem(true);
        }
        AddItem(button, fullstack);

        // AddItem may have emptied this button's stack. If so, focus moves to another interactable
        // button holding the same item, or else to the craft button.
        if (!button.buttonGroup.interactable || goToGoButton)
        {
            ItemButton otherItemButton = null;
            //we could have multiple button of the same type. we need to find a new one to select before ditching this one.
            if (forgeLevelEnough)
            {
                foreach (ItemButton otherButton in buttonParent.GetComponentsInChildren<ItemButton>())
                {
                    if (button.LinkedItem == null) continue;
                    if (otherButton.buttonGroup.interactable
                        && button.LinkedItem.itemSO == otherButton.LinkedItem.itemSO
                        && button.LinkedItem.enchanted == otherButton.LinkedItem.enchanted
                        && button.LinkedItem.qualityIndex == otherButton.LinkedItem.qualityIndex)
                    {
                        otherItemButton = otherButton;
                        break;
                    }
                }
            }
            if (otherItemButton != null)
            {
                // performedSetup is false while the selection changes, so code that checks the
                // flag treats this move as not a player action.
                performedSetup = false;
                FMODUnity.RuntimeManager.PlayOneShot(OnAddToStackItemSFX);
                EventSystem.current.SetSelectedGameObject(otherItemButton.gameObject);
                performedSetup = true;
            }
            else
            {
                FMODUnity.RuntimeManager.PlayOneShot(OnAddToStackItemSFX);
                Button button0 = craftButtons.GetComponent<Button>();
                if (button0 == null) button0 = craftButtons.GetComponentInChildren<Button>();
                button0.Select();
            }
        }
        else FMODUnity.RuntimeManager.PlayOneShot(OnAddToStackItemSFX);

        UpdateSelection();
    }
    protected override void DeselectItem(bool fullStack = false)
    {
        if (itemSelected != null && itemSelected.itemSO != null)
            RemoveItem(fullStack);

        // canBeControlled is false once CloseUI starts, so deselection during closing stays silent
        // and does not touch focus.
        if (canBeControlled)
        {
            FMODUnity.RuntimeManager.PlayOneShot(OnRemoveFromStackItemSFX);
            UpdateSelection();
        }
    }

    public override void UpdateSelection()
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        inputSlot.color = UIManager.Instance.StorageUI.defaultSlotColor;

        // With nothing focused, focus goes back to the start button and the input display is left
        // as it is until the next call.
        if (selected == null)
        {
            EventSystem.current.SetSelectedGameObject(startButton.gameObject);
            return;
        }

        if (itemSelected == null || itemSelected.itemSO == null) ShowInputOutput(null, false);
        else ShowInputOutput(itemSelected, true);

        base.UpdateSelection();

        // The preview rounds to the nearest integer and shows 1 when there is no minigame.
        // Mathf.RoundToInt rounds halves to even, so 2.5 shows as 2.
        int preview = Mathf.RoundToInt(minigame != null ? minigame.GetEnergyExpenditure() : 1);
        energyPreviewText.text = preview.ToString();

        if (itemSelected != null && itemSelected.itemSO != null)
        {
            inputSlot.color = UIManager.Instance.StorageUI.normalQualitySlotColor;
            // Positive quality gets the good colour, negative the bad colour and zero the normal
            // colour.
            if (itemSelected.qualityIndex > 0) inputSlot.color = UIManager.Instance.StorageUI.goodQualitySlotColor;
            else if (itemSelected.qualityIndex < 0) inputSlot.color = UIManager.Instance.StorageUI.badQualitySlotColor;
            else inputSlot.color = UIManager.Instance.StorageUI.normalQualitySlotColor;
        }
    }

    public override bool ButtonInteractability(ItemButton button)
    {
        // Only items with a grind result are selectable; other buttons are dimmed by
        // InstantiateButtons.
        return button.LinkedItem.itemSO.grindResult != null
            && button.LinkedItem.itemSO.grindResult.item != null;
    }
    #endregion

    #region "Button group" Methods
    protected override List<ItemObject> GetCraftedItem(int result)
    {
        List<ItemObject> craftedItems = new List<ItemObject>();
        // Quality is limited to -1, 0 or 1. Output quantity is the per-item grind quantity times
        // the selected stack, so 4 items yielding 3 each give 12, and enchantment carries over.
        int quality = Mathf.Clamp(PlayerStats.GetCraftedQuality(result), -1, 1);
        ItemObject itemObject = new ItemObject(
            itemSelected.itemSO.grindResult.item,
            itemSelected.itemSO.grindResult.quantity * itemSelected.stackQuantity,
            quality,
            -1,
            itemSelected.enchanted);
        craftedItems.Add(itemObject);
        return craftedItems;
    }
    protected override bool SeenTutorial => TutorialTracker.HasUsedGrindstone;
    protected override void SetTutorial() => TutorialTracker.HasUsedGrindstone = true;
    #endregion

    #region Input Methods
    void AddItem(ItemButton selected, bool fullstack)
    {
        ItemObject item = selected.LinkedItem;

        // Moves either the button's whole stack or a single item into the pending selection.
        int stackToMove = fullstack ? item.stackQuantity : 1;

        if (itemSelected == null || itemSelected.itemSO == null)
            itemSelected = new ItemObject(item.itemSO, stackToMove, item.qualityIndex,-1, item.enchanted);
        else itemSelected.stackQuantity += stackToMove;

        buttonsSelected.Push(selected);

        selected.LinkedItem.stackQuantity -= stackToMove;

        selected.UpdateButton();
    }
    void RemoveItem(bool fullstack)
    {
        if (buttonsSelected == null || buttonsSelected.Count <= 0) return;
        // Returns the whole pending stack or one item. Each pass refills the top button up to
        // maxStackQuantity and pops it once full. For example, with max 10, a top button at 7 and
        // 5 to return, 3 go back, the button is popped and the other 2 go to the next button.
        // Duplicate entries for a full button are popped without moving anything.
        int itemsLeftover = fullstack ? itemSelected.stackQuantity : 1;

        while (itemsLeftover > 0)
        {
            if (buttonsSelected.Count <= 0) break;
            ItemButton selected = buttonsSelected.Peek();

            int slotsAvailable = selected.LinkedItem.itemSO.maxStackQuantity - selected.LinkedItem.stackQuantity;

            if (slotsAvailable <= 0)
            {
                buttonsSelected.Pop();
                continue;
            }

            int quantity = slotsAvailable < itemsLeftover ? slotsAvailable : itemsLeftover;

            selected.LinkedItem.stackQuantity += quantity;
            itemSelected.stackQuantity -= quantity;
            itemsLeftover -= quantity;

            selected.UpdateButton();

            if (selected.LinkedItem.stackQuantity >= selected.LinkedItem.itemSO.maxStackQuantity)
                buttonsSelected.Pop();
        }

        // If the stack of buttons runs out first, the rest stays selected; the selection is
        // cleared only when its count reaches zero.
        if (itemSelected.stackQuantity <= 0)
        {
            itemSelected = null;
            buttonsSelected.Clear();
        }
    }

    void ShowInputOutput(ItemObject selected, bool realSelection)
    {
        //LOCALIZATION
        inputName.text = selected == null ? DialogueManager.GetLocalizedText("Grindstone_UI_Instruction_Text") : selected.itemSO.objectName;

        Sprite sprite = selected == null ? noItemSelectedSprite : selected.itemSO.artwork;
        // The image is animated only when the sprite actually changes, so refreshing the same
        // selection does not restart the tween.
        if (inputImage.sprite != sprite)
            AnimateInputOutputImage(sprite, realSelection);

        // A count is shown only for real selections of more than one item.
        inputQuantity.text = realSelection && selected != null && selected.stackQuantity > 1 ? selected.stackQuantity.ToString() : "";

        // An item whose grind result is itself uses the repair wording instead of the grind
        // wording.
        string key = selected != null && selected.itemSO == selected.itemSO.grindResult.item ? name + "_Repair" : name + "_Grind";
        LocalizeCraftingUI(key);
    }
    void AnimateInputOutputImage(Sprite itemImage, bool real)
    {
        // Killing the old sequence stops an unfinished fade from fighting the new one.
        if (inputAnimationSequence != null) inputAnimationSequence.Kill();

        inputImage.sprite = itemImage;
        inputImage.color = new Color(1, 1, 1, 0);
        inputImage.transform.localScale = Vector3.one * 1.2f;

        inputAnimationSequence = DOTween.Sequence();

        // Both tweens are inserted at time zero, so the image fades in and shrinks from 1.2 to 1
        // together over 0.25 seconds, ending half transparent for the placeholder.
        inputAnimationSequence.Insert(0, inputImage.DOFade(real ? 1 : .5f, .25f));
        inputAnimationSequence.Insert(0, inputImage.transform.DOScale(1, .25f));
    }
    #endregion
}
