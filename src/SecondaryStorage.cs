/*
 * A world container the player opens by interacting with it. OnInteract first checks any Lock on
 * the same object. A code lock hands control to the lock UI, and a key lock needs the key in the
 * player's inventory and consumes one. Otherwise it calls OpenStorage, which builds a storage
 * window and initialises its StorageManager with this component, so the window reads ItemsInside
 * and writes it back when closed. Through the Saver base, RecordData flattens ItemsInside into
 * parallel ChestData arrays, and ApplyData rebuilds ItemObjects from them by loading each Item
 * asset from Resources by name.
 */
using FMOD.Studio;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using PixelCrushers;
using UnityEngine;

[RequireComponent(typeof(CallSaveMethodsOnEvent))]//Required for the secondary storage to be saved and loaded properly
public class SecondaryStorage : Saver, IUsable
{
    #region UIInfos

    [Header("Storage")]
    public StorageManager.StorageType type;
    /// <summary>
    /// The list the open storage window populates its grid from and replaces on close; a null list
    /// makes RecordData return null.
    /// </summary>
    public List<ItemObject> ItemsInside;

    #endregion

    #region SoundInfos

    [Header("Sound Settings")]
    public EventReference startInteractionSFX;
    public EventReference stopInteractionSFX;
    protected EventInstance SFXInstance;

    #endregion

    /// <summary>
    /// The Lock component on the same GameObject, looked up once in Awake; null means the storage
    /// is unlocked.
    /// </summary>
    public Lock LinkedLock { get; private set; }
    /// <summary>
    /// Reused buffer for save data, and also the object handed to Deserialize when loading.
    /// </summary>
    ChestData c_data = new ChestData();

    #region Monobehaviour Callbacks

    public override void Awake()
    {
        base.Awake();
        LinkedLock = GetComponent<Lock>();
    }

    #endregion

    #region IUsable Methods

    public bool IsInteractable()
    {
        return true;
    }

    public virtual void OnInteract()
    {
        if (LinkedLock != null)
        {
            if (LinkedLock.LockType == LockType.CODE)
            {
                // With a code lock the storage is not opened here; the lock UI receives this
                // storage and the expected code.
                UIManager.Instance.LockUI.Open(this, LinkedLock.lockCode);
                return;
            }
            else if (LinkedLock.LockType == LockType.KEY)
            {
                // A count of zero or less from CheckInventoryForItem means the player lacks the
                // key.
                if (LinkedLock.requiredKey != null && GameManager.Instance.PlayerInventory.CheckInventoryForItem(LinkedLock.requiredKey) <= 0)
                {
                    // For an item type X the lookup key is "X_Text"; when the localized result
                    // equals the key itself, no entry was found and the generic default text is
                    // used instead.
                    string localizedKey = DialogueManager.GetLocalizedText(LinkedLock.requiredKey.itemType.ToString() + "_Text");
                    if (localizedKey == LinkedLock.requiredKey.itemType.ToString() + "_Text") localizedKey = DialogueManager.GetLocalizedText("DEFAULT_ITEM_Text");
                    // The {TYPE} placeholder in the missing-item message is replaced by the
                    // localized key name.
                    string message = DialogueManager.GetLocalizedText("Missing_Item_Text").Replace("{TYPE}", localizedKey);
                    WorldUIManager.Instance.AddAlertToShow(message, null, Alert.AlertType.ERROR);
                    //does not have the key, has to return else the storage will open
                    return;
                }

                // Because OpenStorage then sets the lock type to NONE, the key is spent on the
                // first opening rather than on every opening.
                GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(LinkedLock.requiredKey, 1);
            }
        }

        // The start sound plays only when an event reference is assigned.
        if (!startInteractionSFX.IsNull) RuntimeManager.PlayOneShotAttached(startInteractionSFX, gameObject);

        OpenStorage();
    }

    public void OpenStorage()
    {
        // Clears the lock, so later interactions skip the code and key checks.
        if (LinkedLock != null)
            LinkedLock.LockType = LockType.NONE;

        Animator animTr = GetComponent<Animator>();
        // The "IsOpen" parameter is set only when an Animator is present.
        if (animTr != null)
            animTr.SetBool("IsOpen", true);

        StorageUI storageUI = UIManager.Instance.StorageUI;
        // A new storage window of this type is generated on each opening, because
        // StorageManager.OnDisable destroys every non-inventory window when it closes.
        storageUI.SecondaryStorage = storageUI.GenerateNewStorage(type).GetComponent<StorageManager>();
        // Init(this) makes the manager read and later rewrite this object's ItemsInside.
        storageUI.SecondaryStorage.Init(this);
        storageUI.OpenUI();
    }

    /// <summary>
    /// Confirm and cancel have no effect for this storage.
    /// </summary>
    public void OnConfirm(ItemObject withItem = null) { }
    public void OnCancel() { }

    #endregion

    #region Save/Load System

    public override string RecordData()
    {
        if (ItemsInside == null)
            return null;

        // Arrays are sized to the full list count, null entries included, so index i in every
        // array matches entry i of ItemsInside.
        c_data.itemName = new string[ItemsInside.Count];
        c_data.posX = new int[ItemsInside.Count];
        c_data.posY = new int[ItemsInside.Count];
        c_data.quality = new int[ItemsInside.Count];
        c_data.quantity = new int[ItemsInside.Count];
        c_data.durability = new float[ItemsInside.Count];
        c_data.enchanted = new bool[ItemsInside.Count];

        for (int i = 0; i < ItemsInside.Count; i++)
        {
            // Skipped entries keep the array defaults: a null name, zero numbers and false.
            if (ItemsInside[i] == null || ItemsInside[i].itemSO == null)
                continue;

            c_data.itemName[i] = ItemsInside[i].itemSO.name;
            // Grid coordinates are truncated to int for saving.
            c_data.posX[i] = (int)ItemsInside[i].gridPos.x;
            c_data.posY[i] = (int)ItemsInside[i].gridPos.y;
            c_data.quality[i] = ItemsInside[i].qualityIndex;
            c_data.quantity[i] = ItemsInside[i].stackQuantity;
            c_data.durability[i] = ItemsInside[i].durability;
            c_data.enchanted[i] = ItemsInside[i].enchanted;
        }

        return SaveSystem.Serialize(c_data);
    }

    public override void ApplyData(string s)
    {
        ChestData data = SaveSystem.Deserialize(s, c_data);
        // When deserialization yields nothing or no names, ItemsInside is left unchanged.
        if (data != null && data.itemName != null)//check if saved data is not empty
        {
            c_data = data;
            ItemsInside = new List<ItemObject>();

            for (int i = 0; i < c_data.itemName.Length; i++)
            {
                string itemName = c_data.itemName[i];

                // Names containing "Recipe_Assembly" load from the Recipes folder; all others load
                // from Items.
                Item item = Resources.Load<Item>(itemName.Contains("Recipe_Assembly") ? "Recipes/" + itemName : "Items/" + itemName);
                if (item == null)
                {
                    // An item whose asset is missing is logged and dropped, so the next save no
                    // longer contains it.
                    Debug.Log("Couldn't find Item:" + c_data.itemName[i]);
                    continue;
                }

                // Quality and enchantment tolerate a missing or shorter array and default to 0 and
                // false; quantity, durability and positions are read without that check.
                int quality = c_data.quality == null || c_data.quality.Length <= i ? 0 : c_data.quality[i];
                bool isEnchanted = c_data.enchanted != null && c_data.enchanted.Length > i ? c_data.enchanted[i] : false;
                ItemObject loadedItem = new ItemObject(item, c_data.quantity[i], quality, c_data.durability[i], isEnchanted);
                // Restoring the grid position lets StorageManager put the item back in the same
                // slot when that slot is valid.
                loadedItem.gridPos = new Vector2(c_data.posX[i], c_data.posY[i]);
                ItemsInside.Add(loadedItem);
            }
        }
    }

    #endregion
}
