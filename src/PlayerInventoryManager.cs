/*
 * Keeps the player's grid inventory, coin balance and saved mailbox queue, and exposes checks and
 * changes to Dialogue System Lua. Items live in two places, a list of ItemObject and a slot grid
 * indexed [y, x]; Init rebuilds the grid from the list, then rebuilds the list from the grid.
 * Saving takes two steps: SaveInventoryData and SaveCollectorData fill p_data, then RecordData
 * serializes it. Loading is the reverse: ApplyData replaces p_data, then WriteInventoryData and
 * WriteCollectorData copy it into live state. Changes are announced through the static events
 * OnInventoryChanged and OnNewCoinAmount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using static PixelCrushers.DialogueSystem.Lua;

public class PlayerInventoryManager : Saver
{
    /// <summary>
    /// x is the column count and y the row count; Init truncates both to int.
    /// </summary>
    public Vector2 InventoryGridSize;
    /// <summary>
    /// Indexed [row y, column x], which matches ItemObject.gridPos read as (x, y).
    /// </summary>
    public ItemSlot[,] PlayerInventoryGrid;
    /// <summary>
    /// After Init this holds only items that got a grid slot.
    /// </summary>
    public List<ItemObject> ItemsInInventory;
    [SerializeField]
    private int coinAmount = 0;
    public int CoinAmount { get => coinAmount; }

    public Sprite CoinSprite;
    public Sprite RecipeSprite;
    public Sprite MailReceivedSprite;

    public List<Item> itemList;

    public delegate void InventoryChanged();
    /// <summary>
    /// It is static, so listeners subscribe without a reference to the manager;
    /// CallInventoryChangedEvent raises it.
    /// </summary>
    public static event InventoryChanged OnInventoryChanged;
    public delegate void NewCoinAmount();
    /// <summary>
    /// Raised after every non-zero coin change and after an inventory load.
    /// </summary>
    public static event NewCoinAmount OnNewCoinAmount;

    public override void Awake()
    {
        base.Awake();

        // Dialogue System variables Registration
        RegisterFunction("AddCoin", this, SymbolExtensions.GetMethodInfo(() => AddCoin(default)));
        // The lambdas are never run; they only let GetMethodInfo pick an overload, so Lua reaches
        // the string and double versions, since Lua numbers arrive as double.
        RegisterFunction("CheckCoinAmount", this, SymbolExtensions.GetMethodInfo(() => CheckCoinAmount(default)));
        RegisterFunction("CheckInventoryForType", this, SymbolExtensions.GetMethodInfo(() => CheckInventoryForType(string.Empty)));
        RegisterFunction("CheckInventoryForItem", this, SymbolExtensions.GetMethodInfo(() => CheckInventoryForItem(string.Empty)));
        RegisterFunction("CheckInventoryForSpace", this, SymbolExtensions.GetMethodInfo(() => CheckInventoryForSpace(string.Empty, default)));
        RegisterFunction("CheckForEnchantedItem", this, SymbolExtensions.GetMethodInfo(() => CheckForEnchantedItem(string.Empty)));
        RegisterFunction("AddRecipe", this, SymbolExtensions.GetMethodInfo(() => AddRecipeToPlayerInventory(string.Empty, string.Empty)));
        RegisterFunction("AddItem", this, SymbolExtensions.GetMethodInfo(() => AddItemToPlayerInventory(string.Empty, default)));
        RegisterFunction("RemoveItem", this, SymbolExtensions.GetMethodInfo(() => RemoveItemFromPlayerInventory(string.Empty, default)));
    }

    /// <summary>
    /// Asks BlacksmithManager for a recipe matching the two restriction strings and adds one copy
    /// of it; when no recipe is returned, nothing happens.
    /// </summary>
    private void AddRecipeToPlayerInventory(string restrictionA, string restrictionB)
    {
        Item recipe = BlacksmithManager.GetUsefulRecipe(restrictionA, restrictionB);

        if (recipe == null)
        {
            return;
        }
        // One copy at quality 0 and durability -1, not enchanted, with an alert; any surplus is
        // not sent to the mailbox.
        AddItemToPlayerInventory(recipe, 1, 0, -1, false, true, false);
    }

    #region Save/Load
    /// <summary>
    /// Buffer between live state and the save string; it holds whatever was last gathered or last
    /// loaded.
    /// </summary>
    InventoryData p_data = new InventoryData();

    /// <summary>
    /// Serializes only p_data, so SaveInventoryData and SaveCollectorData must run first or stale
    /// values are recorded.
    /// </summary>
    public override string RecordData()
    {
        return SaveSystem.Serialize(p_data);
    }

    public void SaveInventoryData()
    {
        if (ItemsInInventory == null)
        {
            return;
        }

        // Arrays are recreated at the list's length, so entries from an earlier, larger save don't
        // linger; index i in each array describes the same item.
        p_data.itemName = new string[ItemsInInventory.Count];
        p_data.inASlot = new bool[ItemsInInventory.Count];
        p_data.posX = new int[ItemsInInventory.Count];
        p_data.posY = new int[ItemsInInventory.Count];
        p_data.quantity = new int[ItemsInInventory.Count];
        p_data.durability = new float[ItemsInInventory.Count];
        p_data.qualityIndex = new int[ItemsInInventory.Count];
        p_data.enchantedItems = new bool[ItemsInInventory.Count];

        p_data.coinAmount = coinAmount;

        for (int i = 0; i < ItemsInInventory.Count; i++)
        {
            p_data.itemName[i] = ItemsInInventory[i].itemSO.name;
            // Grid positions are stored truncated to int.
            p_data.posX[i] = (int)ItemsInInventory[i].gridPos.x;
            p_data.posY[i] = (int)ItemsInInventory[i].gridPos.y;
            p_data.quantity[i] = ItemsInInventory[i].stackQuantity;
            p_data.durability[i] = ItemsInInventory[i].durability;
            p_data.qualityIndex[i] = ItemsInInventory[i].qualityIndex;
            p_data.enchantedItems[i] = ItemsInInventory[i].enchanted;
        }

        // When the queue is null, the mail arrays already in p_data are left as they were.
        if (Mailbox.MailQueue != null)
        {
            p_data.mailItemName = new string[Mailbox.MailQueue.Count];
            p_data.mailItemQuantity = new int[Mailbox.MailQueue.Count];
            // Copying to an array lets the queue be read in order without dequeuing it.
            ItemQuantityCombo[] mailQueue = Mailbox.MailQueue.ToArray();
            for (int i = 0; i < mailQueue.Length; i++)
            {
                ItemQuantityCombo combo = mailQueue[i];
                // A null entry leaves that index at its default: a null name and quantity 0.
                if (combo == null || combo.item == null)
                    continue;
                p_data.mailItemName[i] = combo.item.name;
                p_data.mailItemQuantity[i] = combo.quantity;
            }
        }
    }

    /// <summary>
    /// Records which database items were donated, stored as indices from LookupIndex, so they only
    /// map back while the database keeps the same order.
    /// </summary>
    public void SaveCollectorData()
    {
        if (ItemsInInventory == null)
        {
            return;
        }

        Item[] donatedItems = BlacksmithManager.ItemsDatabase.Items.Where(x => x.donatedToCollector).ToArray();
        p_data.itemIndexDonated = new int[donatedItems.Length];
        for (int i = 0; i < donatedItems.Length; i++)
        {
            p_data.itemIndexDonated[i] = BlacksmithManager.ItemsDatabase.LookupIndex(donatedItems[i]);
        }
    }

    /// <summary>
    /// Coroutine that sets each database item's donated flag from the saved indices. It yields a
    /// frame after every 30 items (at i = 30, 60, …) to spread a large database over frames.
    /// </summary>
    public IEnumerator WriteCollectorData()
    {
        for (int i = 0; i < BlacksmithManager.ItemsDatabase.Items.Count; i++)
        {
            Item item = BlacksmithManager.ItemsDatabase.Items[i];
            int itemIndex = BlacksmithManager.ItemsDatabase.LookupIndex(item);
            // With no saved donation data, no item is marked as donated.
            item.donatedToCollector = p_data != null && p_data.itemIndexDonated != null &&
                p_data.itemIndexDonated.Contains(itemIndex);
            // i != 0 keeps it from yielding before any work is done.
            if (i != 0 && i % 30 == 0)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// p_data is passed as the fallback object; a null result keeps the current p_data. Only the
    /// buffer changes here; live state waits for WriteInventoryData.
    /// </summary>
    public override void ApplyData(string s)
    {
        InventoryData savedData = SaveSystem.Deserialize<InventoryData>(s, p_data);
        if (savedData == null)
        {
            return;
        }
        p_data = savedData;
    }

    /// <summary>
    /// Clears the list and coins, then rebuilds both from p_data; with no data, the inventory stays
    /// empty, coins stay at zero, and Init is not run.
    /// </summary>
    public void WriteInventoryData()
    {
        ItemsInInventory = new List<ItemObject>();
        coinAmount = 0;

        if (p_data == null)
        {
            return;
        }

        // The name, durability, quantity and position arrays are read at every index. Quality and
        // enchantment arrays may be missing or shorter, and then fall back to 0 and false.
        for (int i = 0; i < p_data.itemName.Length; i++)
        {
            Item item = GetItemFromName(p_data.itemName[i]);
            if (item == null)
            {
                // The placeholder keeps list index aligned with i, so ItemsInInventory[i] below is
                // the entry just added; placeholders are removed after the loop.
                ItemsInInventory.Add(new ItemObject(null, 0, 0, 0, false));
            }
            if (item != null)
            {
                float durability = p_data.durability[i];
                int quality = p_data.qualityIndex == null || p_data.qualityIndex.Length <= i ? 0 : p_data.qualityIndex[i];
                bool enchanted = p_data.enchantedItems != null && i < p_data.enchantedItems.Length && p_data.enchantedItems[i];
                ItemsInInventory.Add(new ItemObject(item, p_data.quantity[i], quality, durability, enchanted));
                ItemsInInventory[i].gridPos = new Vector2(p_data.posX[i], p_data.posY[i]);
            }


        }
        ItemsInInventory.RemoveAll(x => x.itemSO == null);
        coinAmount = p_data.coinAmount;


        // The queue is created if absent but replaced only when saved mail has entries; names that
        // no longer resolve are skipped.
        if (Mailbox.MailQueue == null)
        {
            Mailbox.MailQueue = new Queue<ItemQuantityCombo>();
        }
        if (p_data.mailItemName != null && p_data.mailItemName.Length > 0)
        {
            Mailbox.MailQueue = new Queue<ItemQuantityCombo>();
            for (int i = 0; i < p_data.mailItemName.Length; i++)
            {
                Item mailItem = GetItemFromName(p_data.mailItemName[i]);
                if (mailItem != null)
                {
                    Mailbox.MailQueue.Enqueue(new ItemQuantityCombo(mailItem, p_data.mailItemQuantity[i]));
                }
            }
        }
        // Places the loaded items into a fresh grid before coin listeners are notified.
        Init();
        OnNewCoinAmount?.Invoke();
    }
    #endregion

    /// <summary>
    /// Builds an empty grid, then seats each listed item at its gridPos. If an item has no slot or
    /// its cell is taken, it goes to an empty slot found by FindEmptySlot. For example, with two
    /// items saved at (1,0), the second is moved. An item that finds no slot is dropped when the
    /// list is rebuilt.
    /// </summary>
    public void Init()
    {
        Vector2 gridSize = InventoryGridSize;
        // Rows come first, so the array is [y, x].
        PlayerInventoryGrid = new ItemSlot[(int)gridSize.y, (int)gridSize.x];

        for (int y = 0; y < gridSize.y; y++)
        {
            for (int x = 0; x < gridSize.x; x++)
            {
                PlayerInventoryGrid[y, x] = new ItemSlot(new Vector2(x, y), null);
            }
        }

        foreach (ItemObject itemObj in ItemsInInventory)
        {
            if (!itemObj.HasSlot() || PlayerInventoryGrid[(int)itemObj.gridPos.y, (int)itemObj.gridPos.x].LinkedItem != null)
            {
                ItemSlot emptySlot = StorageItemManipulation.FindEmptySlot(PlayerInventoryGrid);
                if (emptySlot != null)
                {
                    StorageItemManipulation.PlaceItemInSlot(emptySlot, itemObj);
                }
            }
            else
            {
                PlayerInventoryGrid[(int)itemObj.gridPos.y, (int)itemObj.gridPos.x].LinkedItem = itemObj;
            }
        }

        // Rebuilds the list from the grid. A foreach over a 2D array runs row by row, so list
        // order follows grid order and unplaced items are gone.
        ItemsInInventory = new List<ItemObject>();

        foreach (ItemSlot slot in PlayerInventoryGrid)
        {
            if (slot.LinkedItem != null && slot.LinkedItem.itemSO != null)
            {
                ItemsInInventory.Add(slot.LinkedItem);
            }
        }
    }

    public static void CallInventoryChangedEvent()
    {
        OnInventoryChanged?.Invoke();
    }

    #region Item manipulation methods
    /// <summary>
    /// Names containing "Recipe_Assembly" are looked up among Recipes, all others among Items, by
    /// the first exact name match; a miss is logged and returns null.
    /// </summary>
    public static Item GetItemFromName(string itemFilename)
    {
        Item item = itemFilename.Contains("Recipe_Assembly") ?
            BlacksmithManager.ItemsDatabase.Recipes.FirstOrDefault((x) => x.name == itemFilename) :
            BlacksmithManager.ItemsDatabase.Items.FirstOrDefault((x) => x.name == itemFilename);
        if (item == null)
        {
            Debug.Log("Error when loading item " + itemFilename);
        }
        return item;
    }


    /* Adds item if it fits in the player inventory, then returns quantity added */
    public int AddItemToPlayerInventory(Item item, int quantity, int qualityIndex = 0, float durability = -1, bool enchanted = false, bool withAlert = true, bool sendSurplusToMailbox = false, bool playAlertSFX = true)
    {
        // The alert uses the requested quantity, not the amount that fit. With 5 requested and 3
        // placed, it shows "+5", returns 3 and mails 2 when sendSurplusToMailbox is set.
        if (withAlert)
        {
            WorldUIManager.Instance.AddAlertToShow(quantity > 1 ? "+" + quantity.ToString() : "+", item.artwork,
                Alert.AlertType.NEUTRAL, withSound: playAlertSFX);
        }
        if (!item.Discovered)
        {
            item.Discovered = true;
        }
        int actualAmount = StorageItemManipulation.AddItem(ItemsInInventory, PlayerInventoryGrid, item, quantity, qualityIndex, durability, enchanted);
        // One "Collected Item" message per unit, so adding 3 sends three messages.
        for (int i = 0; i < actualAmount; i++)
        {
            MessageSystem.SendMessage(this, "Collected Item", item.name);
        }
        // Raised even when nothing fit.
        CallInventoryChangedEvent();
        if (sendSurplusToMailbox && actualAmount < quantity)
        {
            Mailbox.EnqueueMail(item, (quantity - actualAmount));
        }
        return actualAmount;
    }

    public int AddItemToPlayerInventory(string itemFilename, double q)
    {
        Item item = GetItemFromName(itemFilename);
        if (item == null)
        {
            return 0;
        }
        else
        {
            // Lua entry point: q is truncated to int and any surplus is mailed.
            return AddItemToPlayerInventory(item, (int)q, 0, -1, false, true, true);
        }
    }

    /* Tries to remove item from inventory, return false if it couldn't find it */
    public bool RemoveItemFromPlayerInventory(ItemObject itemObject, int q = 0, bool withAlert = false)
    {
        if (!ItemsInInventory.Contains(itemObject))
        {
            return false;
        };

        // When q is 0 or covers the whole stack, the stack and its grid cell are cleared;
        // otherwise the stack shrinks. A stack of 5 goes to 3 with q 2, and is removed with q 7.
        if (q == 0 || q >= itemObject.stackQuantity)
        {
            PlayerInventoryGrid[(int)itemObject.gridPos.y, (int)itemObject.gridPos.x].LinkedItem = null;
            ItemsInInventory.Remove(itemObject);
        }
        else
        {
            itemObject.stackQuantity -= q;
        }

        if (withAlert)
        {
            // Shows "-" alone when q is 0 or 1. This overload does not raise OnInventoryChanged.
            string message = q > 1 ? "-" + q.ToString() : "-";
            WorldUIManager.Instance.AddAlertToShow(message, itemObject.itemSO.artwork, Alert.AlertType.NEUTRAL);
        }
        return true;
    }

    public int RemoveItemFromPlayerInventory(Item item, int q, bool withAlert = false)
    {
        if (withAlert)
        {
            // The alert shows the requested q; the return value is whatever count RemoveItem
            // reports.
            WorldUIManager.Instance.AddAlertToShow("-" + q.ToString(), item.artwork, Alert.AlertType.NEUTRAL);
        }
        return StorageItemManipulation.RemoveItem(ItemsInInventory, PlayerInventoryGrid, item, q);
    }

    public int RemoveItemFromPlayerInventory(string itemFilename, double q)
    {
        Item item = GetItemFromName(itemFilename);

        if (item != null)
        {
            // Lua entry point: q is truncated and no alert is shown.
            return RemoveItemFromPlayerInventory(item, (int)q, false);
        }
        else
            return 0;
    }

    /* Checks if there's enough room for the item, return true or false */
    public bool CheckInventoryForSpace(Item item, int q)
    {
        // Any empty slot means true whatever q is. Otherwise a single stack of the same item must
        // take all of q. With a full grid and a stack of 8 out of a max of 10, q 2 is true and q 3
        // is false.
        if (StorageItemManipulation.FindEmptySlot(PlayerInventoryGrid) != null)
        {
            return true;
        }
        foreach (ItemObject obj in ItemsInInventory)
        {
            if (obj.itemSO == item && obj.stackQuantity + q <= obj.itemSO.maxStackQuantity)
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckInventoryForSpace(string itemFilename, double q)
    {
        Item item = GetItemFromName(itemFilename);
        // A name that doesn't resolve counts as no space.
        return item != null && CheckInventoryForSpace(item, (int)q);
    }

    public bool CheckInventoryForType(string typeName)
    {
        Item.ItemType searchingType = Item.ItemType.DEFAULT;
        // Parsing is case-insensitive by upper-casing first; a result of DEFAULT is logged and
        // treated as no match.
        Enum.TryParse(typeName.ToUpper(), out searchingType);

        if (searchingType == Item.ItemType.DEFAULT)
        {
            Debug.Log("Couldn't find item type for entry: " + typeName);
            return false;
        }

        // True when at least one held item has that type.
        return ItemsInInventory.FirstOrDefault(x => x.itemSO.itemType == searchingType) != null;
    }

    public int CheckInventoryForItem(string itemFilename)
    {
        Item item = GetItemFromName(itemFilename);
        if (item == null)
        {
            return 0;
        }

        return CheckInventoryForItem(item);
    }

    /// <summary>
    /// Total units across every stack of the item.
    /// </summary>
    public int CheckInventoryForItem(Item item)
    {
        int q = 0;
        foreach (ItemObject obj in ItemsInInventory)
        {
            if (obj.itemSO == item)
            {
                q += obj.stackQuantity;
            }
        }
        return q;
    }

    /// <summary>
    /// Each array entry must claim its own unit, and itemsCounted tracks units claimed per stack.
    /// For [Ore, Ore, Ore] against one Ore stack of 2, the third finds no unclaimed unit and the
    /// result is false. An empty array returns true.
    /// </summary>
    public bool CheckInventoryForAllItems(Item[] items)
    {
        Dictionary<ItemObject, int> itemsCounted = new();
        foreach (Item i in items)
        {
            ItemObject itemObject = ItemsInInventory.Find(x => x.itemSO == i && (!itemsCounted.ContainsKey(x) || itemsCounted[x] < x.stackQuantity));
            if (itemObject == null)
            {
                return false;
            }
            if (itemsCounted.ContainsKey(itemObject))
            {
                itemsCounted[itemObject]++;
                continue;
            }
            itemsCounted.Add(itemObject, 1);
        }
        return true;
    }

    /// <summary>
    /// Counts the entries that are held at all, ignoring quantity. Duplicates count again, so [Ore,
    /// Ore] with one Ore held returns 2.
    /// </summary>
    public int CheckInventoryForAnyItems(Item[] items)
    {
        int items_q = 0;
        for (int i = 0; i < items.Length; i++)
        {
            Item item = items[i];
            if (ItemsInInventory.Find(x => x.itemSO == item) != null)
            {
                items_q++;
            }
        }
        return items_q;
    }

    public int CheckForEnchantedItem(string itemFilename)
    {
        Item item = GetItemFromName(itemFilename);
        if (item == null)
        {
            return 0;
        }

        return CheckForEnchantedItem(item);
    }

    /// <summary>
    /// Sums units only in enchanted stacks of the item.
    /// </summary>
    public int CheckForEnchantedItem(Item item)
    {
        int q = 0;
        foreach (ItemObject obj in ItemsInInventory)
        {
            if (obj.itemSO == item && obj.enchanted)
            {
                q += obj.stackQuantity;
            }
        }
        return q;
    }


    #endregion

    #region Coin methods

    public void AddCoin(double quantity)
    {
        // Lua entry point: truncates the amount and applies buffs and the alert.
        ChangeCoinAmount((int)quantity);
    }

    public void ChangeCoinAmount(int quantity, bool withBuffs = true, bool withAlert = true)
    {
        // Zero is a no-op and raises no event.
        if (quantity == 0)
        {
            return;
        }
        if (withBuffs)
        {
            // PlayerStats may alter the amount before it is applied.
            quantity = PlayerStats.GetCoinAmount(quantity);
        }
        coinAmount += quantity;
        string q = quantity > 0 ? "+" + quantity.ToString() : quantity.ToString();
        if (withAlert)
        {
            WorldUIManager.Instance.AddAlertToShow(q, GameManager.Instance.PlayerInventory.CoinSprite,
                Alert.AlertType.NEUTRAL);
        }

        // The alert shows the amount before clamping. At 99990, adding 20 shows "+20" but the
        // balance ends at 99999.
        if (coinAmount < 0)
        {
            coinAmount = 0;
        }
        else if (coinAmount > 99999)
        {
            coinAmount = 99999;
        }

        OnNewCoinAmount?.Invoke();
    }

    /* Changes the amount of coin directly */
    public void SimpleChangeCoinAmount(int q)
    {
        // Same clamp and event as ChangeCoinAmount, without buffs or an alert.
        if (q == 0)
        {
            return;
        }
        coinAmount += q;

        if (coinAmount < 0)
        {
            coinAmount = 0;
        }
        else if (coinAmount > 99999)
        {
            coinAmount = 99999;
        }

        OnNewCoinAmount?.Invoke();
    }

    public bool CheckCoinAmount(double q)
    {
        // q is truncated, so 10.9 is checked as 10.
        return coinAmount >= (int)q;
    }

    #endregion
}
