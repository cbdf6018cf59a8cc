/*
 * Defines an item asset with its type, stack size, durability, price, crafting outputs and
 * per-type data, plus a small pairing of an item with a quantity. Setting Discovered also marks
 * the linked schematic and can unlock an achievement once both essences are known.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Item", menuName = "Item")]
[System.Serializable]
public class Item : CodexElement
{
    [Header("Items Info")]
    public ItemType itemType;
    public int itemLevel = 1;
    public int maxStackQuantity = 1;
    public float baseDurability;
    [SerializeField] private int price;
    public bool canDestroy;

    [Header("Crafting Related")]
    public ItemQuantityCombo meltResult;
    public ItemQuantityCombo grindResult;
    [Space]
    public CraftingStation mainCraftingStation;
    /// <summary>
    /// Starts with nine empty slots.
    /// </summary>
    public Item[] recipeToAssemble = new Item[9];
    public List<Item> codexRecipe;

    [Header("Text")]
    public TextReader.TextType textType;
    public Item replacementOnOpen;
    public Sprite imageToShow;

    [Header("Recipe")]
    public Item schematicItem;

    [Header("Consumable")]
    [Range(0, 1)] public float percentageToRecover = 1;
    public int maxEnergyIncrease;

    [Header("Object")]
    public AnimatorOverrideController newOxAnimator;
    public Sprite newOxPortrait;

    public bool donatedToCollector;

    public override bool Discovered
    {
        get
        {
            return discovered;
        }
        set
        {
            // The schematic shares the discovery state, so discovering or forgetting the item does
            // the same to its schematic.
            if (schematicItem != null)
            {
                schematicItem.discovered = value;
            }
            discovered = value;

            if (discovered)
            {
                // The asset name is lowercased because the achievement checks look for lowercase
                // substrings such as essence_fire.
                string shortName = name.ToLower();
                TriggerItemBasedAchievements(shortName);
            }
        }
    }

    public enum ItemType { RESOURCE, PART, AXE, PICKAXE, HAMMER, BLADE, EQUIPMENT, OBJECT, CONSUMABLE, TEXT, SCHEMATIC, DEFAULT, MATERIAL, TROPHY }

    public enum CraftingStation { NONE, SMELTER, ANVIL, GRINDSTONE, ASSEMBLY }

    /// <summary>
    /// An enchanted price is 15% higher, rounded to the nearest integer: 20 becomes 23.
    /// </summary>
    public int GetPrice(bool enchanted = false)
    {
        if (!enchanted) return price;
        else return Mathf.RoundToInt(price * 1.15f);
    }

    public void SetPrice(int p)
    {
        price = p;
    }

    public bool IsDurabilityCentric()
    {
        // Any nonzero base durability counts, including a negative one.
        return baseDurability != 0;
    }

    /// <summary>
    /// Grants the essences achievement when whichever of the fire and water essences is discovered
    /// second; discovering one while the other is still unknown does nothing. Returns early when no
    /// GameManager exists.
    /// </summary>
    public void TriggerItemBasedAchievements(string itemName)
    {
        if (GameManager.Instance == null)
            return;

        if (itemName.Contains("essence_fire"))
        {
            if (!PlayerInventoryManager.GetItemFromName("Resource_Essence_Water").Discovered)
                return;

            GameManager.Instance.TriggerAchievement("ACH_KNOWLEDGE_ESSENCES");
            return;
        }

        if (itemName.Contains("essence_water"))
        {
            if (!PlayerInventoryManager.GetItemFromName("Resource_Essence_Fire").Discovered)
                return;

            GameManager.Instance.TriggerAchievement("ACH_KNOWLEDGE_ESSENCES");
        }
    }


    public bool IsTwoHanded()
    {
        // Case-sensitive substring test on the asset name.
        return name.Contains("Great") || name.Contains("Axe") || name.Contains("Spear");
    }
}

[System.Serializable]
public class ItemQuantityCombo
{
    public Item item;
    public int quantity;

    public ItemQuantityCombo(Item i, int q)
    {
        item = i;
        quantity = q;
    }
}
