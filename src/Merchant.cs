/*
 * Runs a shop: it keeps a list of stocked items, built from the configured item and quantity
 * pairs, and hands itself to the storage UI when the player interacts. GenerateItems fills the
 * stock and records the day of the week it ran. RecordData saves item names and quantities as
 * parallel arrays. ApplyData reloads those items from Resources, unless the saved day differs from
 * today, in which case it generates fresh stock. OnEnable clears the stock, so an interaction
 * regenerates it unless a load has restored it, and subscribes CheckLogic so the pawn's enabled
 * state follows the Lua condition after each load.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Merchant : Saver, IUsable
{
    public NPCMovementController npc { get; private set; }
    public PawnController pawn { get; private set; }

    /// <summary>
    /// Kept between calls, so when there is no stock, RecordData serializes whatever name and
    /// quantity arrays it already holds.
    /// </summary>
    MerchantData m_data = new MerchantData();

    [SerializeField]
    protected ItemQuantityCombo[] possibleItems;

    public List<ItemObject> ItemsInStock;

    [SerializeField]
    protected bool randomStock = true;

    [Space]
    public List<Item.ItemType> AcceptingForSale;

    [Space]
    [TextArea]
    [SerializeField]
    private string luaCode;
    /// <summary>
    /// Zero means stock was never generated; ApplyData then restores the saved list instead of
    /// regenerating.
    /// </summary>
    int lastDayGenerated = 0;

    public override void OnEnable()
    {
        base.OnEnable();
        ItemsInStock = null;
        npc = GetComponent<NPCMovementController>();
        pawn = GetComponent<PawnController>();
        // Removed again in OnDisable, so only enabled merchants react to loaded save data.
        SaveSystem.saveDataApplied += CheckLogic;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        SaveSystem.saveDataApplied -= CheckLogic;
    }

    private void CheckLogic()
    {
        if (pawn == null)
        {
            return;
        }
        pawn.enabled = IsInteractable();
    }

    public override string RecordData()
    {
        m_data.lastDayGenerated = lastDayGenerated;
        if (ItemsInStock != null && ItemsInStock.Count > 0)
        {
            // Both arrays are sized to the stock count so index i lines up in both; a null entry
            // leaves a null name and a zero quantity at its index.
            m_data.itemNames = new string[ItemsInStock.Count];
            m_data.quantities = new int[ItemsInStock.Count];
            for (int i = 0; i < ItemsInStock.Count; i++)
            {
                if (ItemsInStock[i] == null || ItemsInStock[i].itemSO == null)
                {
                    continue;
                }
                // Only the asset name is stored; ApplyData resolves it again through Resources
                // under "Items/".
                m_data.itemNames[i] = ItemsInStock[i].itemSO.name;
                m_data.quantities[i] = ItemsInStock[i].stackQuantity;
            }
        }

        return SaveSystem.Serialize(m_data);
    }

    public override void ApplyData(string s)
    {
        MerchantData data = SaveSystem.Deserialize<MerchantData>(s, m_data);
        if (data == null)
        {
            return;
        }
        m_data = data;
        lastDayGenerated = m_data.lastDayGenerated;
        // Example: saved day 3 with the current day 5 regenerates stock and drops the saved list;
        // saved day 0, or saved day 5 on day 5, falls through to restoring it.
        if (m_data.lastDayGenerated != 0 && m_data.lastDayGenerated != GameManager.Instance.DayOfTheWeek)
        {
            GenerateItems();
            return;
        }
        if (m_data.itemNames == null)
        {
            return;
        }
        ItemsInStock = new List<ItemObject>();
        for (int i = 0; i < m_data.itemNames.Length; i++)
        {
            Item item = Resources.Load<Item>("Items/" + m_data.itemNames[i]);
            // Saved items that no longer appear in possibleItems are silently dropped.
            if (item == null || possibleItems.FirstOrDefault(x => x.item == item) == null)
            {
                continue;
            }
            ItemsInStock.Add(new ItemObject(item, m_data.quantities[i]));
        }
    }

    public void OnInteract()
    {
        if (!enabled)
        {
            return;
        }

        if (npc != null)
        {
            npc.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
            // True when the merchant is left of the player: the player then faces LEFT toward the
            // merchant and the NPC faces RIGHT toward the player.
            bool faceLeft = transform.position.x < PlayerController.Instance.transform.position.x;
            PlayerController.Instance.FaceDirection(faceLeft ? "LEFT" : "RIGHT");
            if (npc.CanRotate)
            {
                npc.FaceDirection(faceLeft ? "RIGHT" : "LEFT");
            }
        }
        else if (pawn != null)
        {
            pawn.State = CharacterController2D.State.BLOCKED;
        }
        
        //if its reinitialized from being disabled and re-enabled, the things in stock will disappear, so gotta recheck
        if (ItemsInStock == null || ItemsInStock.Count <= 0)
        {
            GenerateItems();
        }

        // Must be set before OpenUI so the storage UI knows which merchant it is trading with.
        UIManager.Instance.StorageUI.InteractingWithMerchant = this;
        UIManager.Instance.StorageUI.OpenUI();
    }

    public void OnConfirm(ItemObject withItem=null)
    {
        
    }

    public void OnCancel()
    {
        
    }

    public bool IsInteractable()
    {
        // Without a Lua condition, interactability is simply whether the component is enabled.
        if (string.IsNullOrEmpty(luaCode))
        {
            return enabled;
        }

        // The expression is wrapped as "return (...)" so a bare condition string yields a boolean;
        // as a side effect the pawn is enabled or disabled to match.
        bool interactability = Lua.Run("return (" + luaCode + ")").asBool;
        if (pawn != null)
        {
            pawn.enabled = interactability;
        }
        return interactability;
    }

    protected virtual void GenerateItems()
    {
        lastDayGenerated = GameManager.Instance.DayOfTheWeek;
        ItemsInStock = new List<ItemObject>();
        foreach (ItemQuantityCombo possiblePair in possibleItems)
        {
            // With randomStock, each entry is skipped when Random.value is at most 0.2, about one
            // entry in five, and null entries are skipped too.
            if (randomStock && (Random.value <= 0.2f || possiblePair == null || possiblePair.item == null))
            {
                continue;
            }

            // The integer Random.Range excludes its maximum, so a configured quantity of 5 gives 1
            // to 4; a quantity of 1 gives 1.
            int quantity = randomStock ? Random.Range(1, possiblePair.quantity) : possiblePair.quantity;

            // Items whose name contains "Recipe" are stocked only while their schematic is still
            // undiscovered; every other item is always added.
            if (!possiblePair.item.name.Contains("Recipe") || !possiblePair.item.schematicItem.Discovered)
            {
                ItemsInStock.Add(new ItemObject(possiblePair.item, quantity));
            }
        }

        //make sure all of the schematic items are also included
        ItemQuantityCombo[] schematics = possibleItems.Where(x => x != null && x.item != null && x.item.itemType == Item.ItemType.SCHEMATIC).ToArray();
        // A SCHEMATIC skipped by the random roll is added with quantity 1, while one already
        // stocked keeps its rolled quantity.
        foreach (ItemQuantityCombo s in schematics)
        {
            if (ItemsInStock.FirstOrDefault(x => x.itemSO == s.item) == null)
            {
                ItemsInStock.Add(new ItemObject(s.item, 1));
            }
        }
    }

    public void OnUse(Transform t) { }
}
