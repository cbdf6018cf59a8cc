/*
 * Builds and drives one grid storage window. Init builds the StorageSlot grid from prefabs, links
 * the owner's items into slots, and spawns an ItemButton for each occupied slot; with no owner,
 * the player's inventory is used instead. While the window is open, the buttons under buttonParent
 * are the working state. CloseStorage copies them back into the owner's list, or into the player's
 * list and a new ItemSlot grid, then deactivates the object. OnDisable then destroys non-inventory
 * windows and only clears the buttons of the inventory window. Items that found no slot are kept
 * in unplacedItems so closing does not lose them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StorageManager : MonoBehaviour
{
    /// <summary>
    /// INVENTORY takes its grid size from the player inventory and syncs into it; UNLIMITED syncs
    /// through UnlimitedStorageManager.
    /// </summary>
    public enum StorageType { MISC, CHEST, INVENTORY, UNLIMITED }

    /// <summary>
    /// Its child count tells Init whether the slot grid has already been built.
    /// </summary>
    public Transform slotParent;
    public Transform buttonParent;

    public GameObject slotPrefab;
    public GameObject itemButtonPrefab;

    public InfoDetailsWindow LinkedInfoPlate { get => linkedInfoPlate; }
    [SerializeField] InfoDetailsWindow linkedInfoPlate;

    [Header("To fill except for Player Inventory")]

    public Vector2 gridSize;

    public StorageType storageType;

    /// <summary>
    /// Size in pixels of a slot, used both as the spacing between slots and as the size of each
    /// button.
    /// </summary>
    public int slotSize;

    /// <summary>
    /// Indexed [y, x], meaning row first and column second.
    /// </summary>
    public StorageSlot[,] Grid => grid;
    private bool init;
    protected StorageSlot[,] grid;
    public SecondaryStorage storageOwner;
    /// <summary>
    /// Items from the last population that found no empty slot; the list is cleared on each
    /// population and appended back to the item list on sync.
    /// </summary>
    private readonly List<ItemObject> unplacedItems = new List<ItemObject>();

    public virtual void Init(SecondaryStorage owner = null)
    {
        // Passing null keeps the previous owner.
        if (owner != null) storageOwner = owner;

        // A slot parent that already has children is treated as an existing grid, so the grid is
        // built only once for each object.
        if (slotParent.childCount <= 0)
            CreateGrid();

        PopulateGridWithItems();
        InstantiateItemButtons();
    }

    /// <summary>
    /// Simply re-draw UI
    /// </summary>
    public void ResetUI()
    {
        // Unity defers Destroy to the end of the frame, so the old buttons remain under
        // buttonParent until then.
        foreach (Transform child in buttonParent)
            Destroy(child.gameObject);

        PopulateGridWithItems();
        InstantiateItemButtons();
    }

    private void OnDisable()
    {
        // The inventory window is kept for reuse with its buttons cleared; any other window
        // destroys itself.
        if (storageType == StorageType.INVENTORY)
        {
            foreach (Transform child in buttonParent)
                Destroy(child.gameObject);
        }
        else Destroy(gameObject);
    }

    /// <summary>
    /// Closes the UI and saves the data of the storage that was open (either player inventory or a secondary storage item)
    /// </summary>
    public void CloseStorage()
    {
        // If this component is not an UnlimitedStorageManager, the cast yields null and the sync
        // only logs a message.
        if (storageType == StorageType.UNLIMITED)
            SyncItemsToUnlimitedList(this as UnlimitedStorageManager, buttonParent);
        else
            SyncItemsToList(this, buttonParent);

        // Syncing must come first, because deactivating triggers OnDisable, which destroys
        // non-inventory windows along with their buttons.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Internal method that syncs the quantity and durability of the listed items
    /// </summary>
    public void UpdateItems()
    {
        foreach (Transform child in buttonParent)
        {
            ItemButton itemButton = child.GetComponent<ItemButton>();
            if (itemButton != null)
                itemButton.UpdateButton();
        }
    }

    //Create the physical grid composed of ItemSlots
    private void CreateGrid()
    {
        if (storageType == StorageType.INVENTORY)
            gridSize = GameManager.Instance.PlayerInventory.InventoryGridSize;

        grid = new StorageSlot[(int)gridSize.y, (int)gridSize.x];

        // Slot (x, y) is placed at (x*slotSize, -y*slotSize); with slotSize 64, slot (2, 1) sits
        // at (128, -64).
        float startPosX = 0;
        float startPosY = 0;

        for (int y = 0; y < gridSize.y; y++)
        {
            for (int x = 0; x < gridSize.x; x++)
            {
                GameObject newSlot = Instantiate(slotPrefab, slotParent);
                newSlot.name = "Slot [" + x + ", " + y + "]";
                newSlot.transform.localScale = Vector3.one;

                (newSlot.transform as RectTransform).anchoredPosition = new Vector2(startPosX, -startPosY);

                grid[y, x] = newSlot.GetComponent<StorageSlot>();
                grid[y, x].Slot.gridPos = new Vector2(x, y);
                grid[y, x].SetSlotImage(gridSize, slotSize);

                startPosX += slotSize; //To position the next slot right
            }

            startPosX = 0;
            startPosY += slotSize; //To start grid with first item at 0;0
        }
    }
    protected virtual void PopulateGridWithItems()
    {
        // Slot links from any earlier population are cleared before relinking, for every item with
        // a non-negative stack.
        foreach (StorageSlot slot in grid)
        {
            if (slot.Slot != null)
            {
                ItemObject item = slot.Slot.LinkedItem;
                if (item != null)
                {
                    if (item.stackQuantity >= 0)
                        slot.Slot.LinkedItem = null;
                }
            }
        }

        // The source list is chosen by whether an owner is set, not by storageType.
        List<ItemObject> linkedItems = storageOwner == null ? GameManager.Instance.PlayerInventory.ItemsInInventory : storageOwner.ItemsInside;
        unplacedItems.Clear();

        foreach (ItemObject item in linkedItems)
        {
            // Entries without an item asset get no slot and no button and are not marked unplaced,
            // so syncing on close leaves them out.
            if (item.itemSO == null) continue;

            // Oversized stacks are cut down to the maximum stack size, and the excess is
            // discarded.
            if (item.stackQuantity > item.itemSO.maxStackQuantity)
                item.stackQuantity = item.itemSO.maxStackQuantity;

            //If item is saved in inventory with a gridPos set to (0;0), it will try to find an empty slot instead
            if (!item.HasSlot(grid))
            {
                // Takes the first empty slot, scanning row by row from the top left.
                StorageSlot emptySlot = StorageItemManipulation.FindEmptySlot(grid);
                if (emptySlot == null)
                {
                    Debug.Log("No empty slot found");
                    unplacedItems.Add(item);
                    continue;
                }

                StorageItemManipulation.PlaceItemInSlot(emptySlot.Slot, item);
            }
            else grid[(int)item.gridPos.y, (int)item.gridPos.x].Slot.LinkedItem = item;
        }

        // Colours are refreshed only after every item has been placed.
        foreach (StorageSlot slot in grid)
        {
            slot.UpdateSlotColor();
        }
    }

    /// <summary>
    /// Chooses the list by storageType, unlike PopulateGridWithItems, which decides by whether an
    /// owner is set.
    /// </summary>
    List<ItemObject> GetLinkedItems()
    {
        if (storageType == StorageType.INVENTORY)
            return GameManager.Instance.PlayerInventory.ItemsInInventory;

        return storageOwner.ItemsInside;
    }

    protected virtual void InstantiateItemButtons()
    {
        // A C# foreach over a 2D array runs in row-major order, so buttons are created row by row.
        foreach (StorageSlot slot in grid)
        {
            if (slot.Slot.LinkedItem != null && slot.Slot.LinkedItem.itemSO != null)
            {
                CreateItemButton(slot);
            }
        }
    }

    private ItemButton CreateItemButton(StorageSlot slot)
    {
        // Each button covers its slot exactly: it is slotSize square and placed at the slot's
        // anchored position.
        GameObject newButton = Instantiate(itemButtonPrefab, buttonParent);
        newButton.transform.localScale = Vector3.one;

        (newButton.transform as RectTransform).sizeDelta = new Vector2(slotSize, slotSize);
        (newButton.transform as RectTransform).anchoredPosition = (slot.transform as RectTransform).anchoredPosition;

        ItemButton itemButton = newButton.GetComponent<ItemButton>();
        itemButton.SetButton(slot.Slot, false);

        newButton.name = itemButton.LinkedItem.itemSO.objectName;
        return itemButton;
    }
    /// <summary>
    /// In case the storageOwner manager is null, it will use the default player inventory
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="buttonParent"></param>
    public static void SyncItemsToList(StorageManager owner, Transform buttonParent)
    {
        // A null manager or an INVENTORY manager writes into the player inventory.
        bool usePlayerInventory = owner == null || owner.storageType == StorageType.INVENTORY;

        if (usePlayerInventory)
        {
            Vector2 inventoryGridSize = GameManager.Instance.PlayerInventory.InventoryGridSize;
            // The player's list and grid are replaced outright, so the buttons become the only
            // source of items.
            GameManager.Instance.PlayerInventory.ItemsInInventory = new List<ItemObject>();
            GameManager.Instance.PlayerInventory.PlayerInventoryGrid = new ItemSlot[(int)inventoryGridSize.y, (int)inventoryGridSize.x];
        }
        else
            owner.storageOwner.ItemsInside = new List<ItemObject>();

        //Sets up a empty position tracker to make sure migrator items (repair/duplicates) are skipped
        List<Vector2> positions = new List<Vector2>();

        // Without the includeInactive argument, GetComponentsInChildren skips buttons on inactive
        // objects.
        foreach (ItemButton item in buttonParent.GetComponentsInChildren<ItemButton>())
        {
            ItemObject itemObject = item.LinkedItem;
            // Only the first button found at each grid position is kept; for example, a second
            // button linked to slot (3, 0) is ignored.
            if (itemObject != null && itemObject.stackQuantity > 0 && !positions.Contains(item.LinkedSlot.gridPos))
            {
                positions.Add(item.LinkedSlot.gridPos);

                if (usePlayerInventory)
                {
                    GameManager.Instance.PlayerInventory.PlayerInventoryGrid[(int)item.GridPos.y, (int)item.GridPos.x] =
                        new ItemSlot(item.GridPos, item.LinkedItem);

                    GameManager.Instance.PlayerInventory.ItemsInInventory.Add(item.LinkedItem);
                }
                else
                {
                    owner.storageOwner.ItemsInside.Add(item.LinkedItem);
                }
            }
        }

        // Items that found no slot have no button, so they are carried over as they are.
        if (owner != null)
        {
            // Unplaced items are appended after the buttoned ones, keeping the grid positions they
            // already had.
            foreach (ItemObject unplaced in owner.unplacedItems)
            {
                if (usePlayerInventory)
                    GameManager.Instance.PlayerInventory.ItemsInInventory.Add(unplaced);
                else
                    owner.storageOwner.ItemsInside.Add(unplaced);
            }
        }
    }

    /// <summary>
    /// Exclusively used by the UnlimitedStorageManager when CloseStorage is called
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="buttonParent"></param>
    public static void SyncItemsToUnlimitedList(UnlimitedStorageManager owner, Transform buttonParent)
    {
        // With a wrong manager type, the owner's list is left unchanged.
        if (owner == null)
        {
            Debug.Log("Wrong storage manager used");
            return;
        }

        // Unlike SyncItemsToList, no grid-position check is done here, so every button with a
        // positive stack is kept.
        owner.storageOwner.ItemsInside = new List<ItemObject>();
        foreach (UnlimitedItemButton item in buttonParent.GetComponentsInChildren<UnlimitedItemButton>())
        {
            ItemObject itemObject = item.LinkedItem;
            if (itemObject != null && itemObject.stackQuantity > 0)
            {
                owner.storageOwner.ItemsInside.Add(item.LinkedItem);
            }
        }
    }

    /// <summary>
    /// Adds an item to the manager
    /// </summary>
    /// <param name="item"></param>
    /// <param name="quantity"></param>
    /// <param name="xPos"></param>
    /// <param name="yPos"></param>
    /// <returns></returns>
    public ItemButton AddItem(Item item, int quantity = 1, int xPos = -1, int yPos = -1)
    {
        ItemObject itemObject = new ItemObject(item, quantity);
        if (itemObject.stackQuantity > itemObject.itemSO.maxStackQuantity)
            itemObject.stackQuantity = itemObject.itemSO.maxStackQuantity;

        // The requested cell is used only when both coordinates are non-negative and that slot is
        // empty; otherwise the first empty slot is taken. For example, xPos 2 and yPos 1 target
        // grid[1, 2].
        StorageSlot chosenSlot = xPos < 0 || yPos < 0 || !grid[yPos, xPos].Slot.IsEmpty() ? StorageItemManipulation.FindEmptySlot(grid) : grid[yPos, xPos];
        StorageItemManipulation.PlaceItemInSlot(chosenSlot.Slot, itemObject);
        // The item is not added to the owner's list here; it reaches the list through its button
        // when the storage is synced on close.
        return CreateItemButton(chosenSlot);
    }

    /// <summary>
    /// Removes the given item from the inventory
    /// </summary>
    /// <param name="itemButton"></param>
    public static void RemoveItem(ItemButton itemButton)
    {
        ItemSlot itemSlot = itemButton.LinkedSlot;
        // The slot is unlinked before RedrawUI; the destroyed button still exists until the end of
        // the frame.
        Destroy(itemButton.gameObject);
        itemSlot.LinkedItem = null;
        UIManager.Instance.StorageUI.RedrawUI();
    }

}
