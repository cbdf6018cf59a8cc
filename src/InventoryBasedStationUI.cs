/*
 * Builds a copy of the player's inventory grid as slots and item buttons for crafting stations
 * that take inventory items as input. OpenUI creates the slot grid first, then places one button
 * per inventory item on its stored slot or on the first empty one, dimming buttons the subclass
 * marks as not interactable. FirstFrameSetup focuses the first usable button and wires the start
 * button's navigation. OnDisable and ReloadGridButtons destroy all slots and buttons, and
 * RemoveItems drops inventory entries whose stacks were emptied while selecting.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryBasedStationUI : CraftingStationUI
{
    [Header("Inventory Based Station")]
    [SerializeField] protected Sprite noItemSelectedSprite;
    [SerializeField] protected Transform slotParent;
    [SerializeField] protected Transform buttonParent;

    [Space]
    [SerializeField] protected FMODUnity.EventReference OnAddToStackItemSFX;
    [SerializeField] protected FMODUnity.EventReference OnRemoveFromStackItemSFX;

    /// <summary>
    /// Indexed as [row, column], that is [y, x], matching the inventory grid size.
    /// </summary>
    protected StorageSlot[,] grid;
    public bool setupPerformed = false;

    protected bool canBeControlled = false;

    public override void OpenUI(int forgeLevel, Minigame m = null)
    {
        // Opening is refused while another station UI is active.
        if (UIManager.Instance.CraftingUI.ActiveStationUI != null) return;

        base.OpenUI(forgeLevel, m);

        InstantiateGridSlots();
        InstantiateButtons();
        canBeControlled = true;
    }
    public override void CloseUI()
    {
        // Flags are cleared before deselection runs so subclasses skip their sounds and focus
        // changes while closing.
        canBeControlled = false;
        performedSetup = false;

        // Selections are returned to their stacks and the button list is synced only when no
        // minigame started or was skipped, no tutorial is showing and this is not the assembly
        // station; otherwise the taken items stay out of their stacks.
        if (PlayerController.Instance.MinigameController.CurrentMinigame == null && !UIManager.Instance.TutorialUI.gameObject.activeInHierarchy
            && GetType() != typeof(AssemblyStationUI)
            && !PlayerController.Instance.MinigameController.hasSkippedCurrentMinigame)
        {
            DeselectAllItems();
            StorageManager.SyncItemsToList(null, buttonParent);
        }

        if(UIManager.Instance.TutorialUI.gameObject.activeInHierarchy)
            StorageManager.SyncItemsToList(null, buttonParent);

        base.CloseUI();
    }
    public override void OnEnable()
    {
        base.OnEnable();
        setupPerformed = false;
    }
    public override void OnDisable()
    {
        base.OnDisable();

        foreach (Transform child in slotParent)
            Destroy(child.gameObject);

        foreach (Transform child in buttonParent)
            Destroy(child.gameObject);

        setupPerformed = false;
    }

    public override void FirstFrameSetup()
    {
        // When no tutorial is shown, focus goes to the first interactable button in child order.
        if (!CheckForTutorial())
        {
            foreach (Transform child in buttonParent)
            {
                if (child.GetComponent<CanvasGroup>().interactable)
                {
                    EventSystem.current.SetSelectedGameObject(child.gameObject);
                    break;
                }
            }
        }

        if (startButton != null) SetCraftingButtonNavigation();

        performedSetup = true;
        setupPerformed = true;
    }
    public override void SkipMinigame()
    {
        base.SkipMinigame();
        // A complete reset leaves setupPerformed false after the grid is rebuilt.
        ReloadGridButtons(true);
    }

    protected override void SetCraftingButtonNavigation()
    {
        // Pressing up from the start button reaches the last interactable item button, or the help
        // button when none is interactable. Pressing down reaches the skip button only from
        // levelToSkip upward.
        CanvasGroup[] activeButtons = buttonParent.GetComponentsInChildren<CanvasGroup>().Where(x => x.interactable).ToArray();

        UnityEngine.UI.Navigation craftNav = new UnityEngine.UI.Navigation()
        {
            mode = UnityEngine.UI.Navigation.Mode.Explicit,
            selectOnDown = currentForgeLevel < levelToSkip ? null : skipButton,
            selectOnUp = activeButtons == null || activeButtons.Length <= 0
                ? UIManager.Instance.HelpButton.GetComponent<Button>()
                : activeButtons[activeButtons.Length - 1].GetComponent<Selectable>()
        };
        startButton.navigation = craftNav;
    }

    #region Grid Creation
    void InstantiateGridSlots()
    {
        Vector2 gSize = GameManager.Instance.PlayerInventory.InventoryGridSize;
        grid = new StorageSlot[(int)gSize.y, (int)gSize.x];

        // A zero slotSize falls back to the player inventory's slot size.
        if (slotSize == 0)
            slotSize = UIManager.Instance.StorageUI.PlayerInventory.slotSize;

        float posx = 0, posy = 0;

        for (int y = 0; y < gSize.y; y++)
        {
            for (int x = 0; x < gSize.x; x++)
            {
                GameObject newSlot = Instantiate(UIManager.Instance.StorageUI.PlayerInventory.slotPrefab, slotParent);
                newSlot.name = "Slot [" + x + ", " + y + "]";
                newSlot.transform.localScale = Vector3.one;

                (newSlot.transform as RectTransform).anchoredPosition = new Vector2(posx, posy * -1);

                grid[y, x] = newSlot.GetComponent<StorageSlot>();
                grid[y, x].Slot.gridPos = new Vector2(x, y);
                grid[y, x].SetSlotImage(gSize, slotSize);

                posx += slotSize;
            }
            posx = 0;
            posy += slotSize;
        }
    }
    void InstantiateButtons()
    {
        List<ItemObject> items = GameManager.Instance.PlayerInventory.ItemsInInventory;
        for (int i = 0; i < items.Count; i++)
        {
            ItemObject item = items[i];

            // An item with no stored slot takes the first empty one. When none is free, the item
            // gets no button here.
            StorageSlot objectSlot = item.HasSlot(grid)
                ? grid[(int)item.gridPos.y, (int)item.gridPos.x]
                : StorageItemManipulation.FindEmptySlot(grid);
            if (objectSlot == null) continue;

            objectSlot.Slot.LinkedItem = item;

            GameObject itemButton = Instantiate(UIManager.Instance.StorageUI.PlayerInventory.itemButtonPrefab, buttonParent);
            itemButton.transform.localScale = Vector3.one;

            (itemButton.transform as RectTransform).sizeDelta = new Vector2(slotSize, slotSize);
            (itemButton.transform as RectTransform).anchoredPosition = (objectSlot.transform as RectTransform).anchoredPosition;

            ItemButton button = itemButton.GetComponent<ItemButton>();
            button.SetButton(objectSlot.Slot, false, 0);

            itemButton.name = button.LinkedItem.itemSO.objectName;

            //link virtual method within this script to hold it's own interactability check. 
            if (!ButtonInteractability(button))
            {
                itemButton.GetComponent<CanvasGroup>().alpha = .5f;
                itemButton.GetComponent<CanvasGroup>().interactable = false;
            }
        }
    }
    #endregion

    #region Button Methods
    public virtual void ReloadGridButtons(bool completeReset = false)
    {
        // Destroy takes effect at the end of the frame, so for the rest of this frame the old
        // children still sit alongside the new ones.
        foreach (Transform child in slotParent)
            Destroy(child.gameObject);

        foreach (Transform child in buttonParent)
            Destroy(child.gameObject);

        InstantiateGridSlots();
        InstantiateButtons();

        setupPerformed = !completeReset;
    }
    #endregion

    protected override void RemoveItems()
    {
        // The loop runs backwards so RemoveAt does not shift entries that have not been checked
        // yet.
        for (int i = GameManager.Instance.PlayerInventory.ItemsInInventory.Count - 1; i >= 0; i--)
        {
            if (GameManager.Instance.PlayerInventory.ItemsInInventory[i].stackQuantity <= 0)
                GameManager.Instance.PlayerInventory.ItemsInInventory.RemoveAt(i);
        }
    }
}
