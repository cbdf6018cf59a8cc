/*
 * Saves and restores the blacksmith's discovered items and cart upgrades, loads the game's asset
 * catalogs from Resources, and runs a timed smelter plus codex recipe helpers. ApplyData and
 * OnRestartGame both end by calling Init, which loads the catalogs once. Smelting is a loop:
 * StartNextSmelting builds a DOTween sequence that fills ConversionPercentage from 0 to 1. When it
 * finishes, SmeltOneItem moves the melt output and starts the next cycle, until the input stack
 * runs out. The smelter slots, the sequence and the catalogs are static, so all instances share
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using Random = UnityEngine.Random;

public class BlacksmithManager : Saver
{
    [Header("Knowledge")] [SerializeField]
    private ItemsDatabase itemsDatabase;

    /// <summary>
    /// Always reads the serialized database from the GameManager's BlacksmithKnowledge instance,
    /// whichever instance is used.
    /// </summary>
    public static ItemsDatabase ItemsDatabase =>
        GameManager.Instance.BlacksmithKnowledge.itemsDatabase;
    public List<string> itemsDiscovered;

    public static Building[] AllBuildingsInGame { get; private set; }
    public static BuildingUpgrade[] AllBuildingUpgradeInGame { get; private set; }
    public static AnvilDesign[] AllAnvilDesignsInGame { get; private set; }
    
    public static ItemObject ItemInSmelter = null;
    public static ItemObject ItemOutSmelter = null;

    public static float ConversionPercentage;
    public static Sequence SmeltingSequence = null;

    private readonly string KnownNPCs = "gilly;wade;clock;";
    
    public void Init()
    {
        // Loading happens once; if the Buildings folder yields no assets, every call reloads all
        // the catalogs.
        if (AllBuildingsInGame is{Length: > 0}) return;		
        
        AllBuildingsInGame = Resources.LoadAll<Building>("Buildings");
        AllBuildingUpgradeInGame = Resources.LoadAll<BuildingUpgrade>("Building Upgrades");
        AllAnvilDesignsInGame = Resources.LoadAll<AnvilDesign>("Anvil Designs");
        AllNPCs = Resources.LoadAll<EntityType>("NPCs");
        
        TutorialManager.AllTutorials = Resources.LoadAll<Tutorial>("Tutorials");
    }

    /// <summary>
    /// Reused buffer: ApplyData passes it to Deserialize as the fallback target and replaces it
    /// with the result.
    /// </summary>
    BlacksmithData k_data = new BlacksmithData();
    public override string RecordData()
    {
        k_data.itemsDiscoveredName = itemsDiscovered.ToArray();
        k_data.cartUpgrades = PlayerPawn.CartUpgrades;
        
        return SaveSystem.Serialize(k_data);
    }
    public override void ApplyData(string s)
    {
        var data = SaveSystem.Deserialize<BlacksmithData>(s, k_data);
        // A null result leaves the discovered list and cart upgrades untouched and skips Init.
        if (data == null) return;
        k_data = data;

        itemsDiscovered = new List<string>();
        if(k_data.itemsDiscoveredName is {Length: >0})
            foreach (var itemName in k_data.itemsDiscoveredName)
            {
                // Names containing "Recipe_Assembly" load from Recipes, others from Items; an
                // asset that fails to load is dropped from the rebuilt list, so it is missing from
                // the next save.
                Item item = Resources.Load<Item>(itemName.Contains("Recipe_Assembly") ? $"Recipes/{itemName}" : $"Items/{itemName}");
                if (item == null)
                {
                    Debug.Log("Couldn't find Item SO");
                    continue;
                }
                item.Discovered = true;
                itemsDiscovered.Add(itemName);
            }

        // Example: a save with empty cartUpgrades but a non-empty equippedCartName gets "1_Cart";
        // otherwise the stored value is used as it is.
        PlayerPawn.CartUpgrades = string.IsNullOrEmpty(k_data.cartUpgrades) && !string.IsNullOrEmpty(k_data.equippedCartName)
            ? "1_Cart"
            : k_data.cartUpgrades;

        Init();
    }
    public override void OnRestartGame()
    {
        itemsDiscovered = new List<string>();

        PlayerPawn.CartUpgrades = "";
        // Killing the sequence before clearing the slots stops a pending completion from running
        // SmeltOneItem on a null input.
        SmeltingSequence?.Kill();
        SmeltingSequence = null;
        ItemOutSmelter = null;
        ItemInSmelter = null;
        
        Init();
    }
    
    public static EntityType[] AllNPCs { get; private set; }
    public string NPCsMet { get; set; }
    /// <summary>
    /// Both checks are substring tests on the lowercased name; an empty or null NPCsMet counts as
    /// no NPC met.
    /// </summary>
    public bool MetNPC(string npc) => !string.IsNullOrEmpty(NPCsMet) && NPCsMet.Contains(npc.ToLower());
    public bool OverrideNPCReveal(string npc) => KnownNPCs.Contains(npc.ToLower());
    

    #region Ore Difficulty
    private static readonly Dictionary<string, int> difficultyDict = new Dictionary<string, int>
    {
        {"Iron", 0},
        {"Steel", 1}, 
        {"Damascus", 2},
        {"Glass", 3},
        {"Ammolite", 4},
        {"Obsidian", 4},
        { "Adamas", 4 }
    };

    /// <summary>
    /// The first material key found in the name sets the base, then "Blade" and "Large" each add 1.
    /// Example: a name with Steel, Large and Blade gives 1+1+1 = 3. A null item or unknown material
    /// starts at 0.
    /// </summary>
    public static int CraftingDifficulty(Item item)
    {
        if (item == null) return 0;
        
        int result = 0;
        foreach (var pair in difficultyDict)
        {
            if (item.name.Contains(pair.Key))
            {
                result = pair.Value;
                break;
            }
        }

        if (item.name.Contains("Blade")) result++;
        if (item.name.Contains("Large")) result++;

        return result;
    }

    #endregion
    #region Smelting

    public delegate void StartedSmelter();
    public static event StartedSmelter OnStartedSmelter;

    public static void SmeltOneItem(bool bullseye = false)
    {
        // Needs both slots set; a bullseye doubles the meltResult quantity added.
        ItemOutSmelter.stackQuantity += bullseye ? ItemInSmelter.itemSO.meltResult.quantity * 2 : ItemInSmelter.itemSO.meltResult.quantity; 
        
        
        ItemInSmelter.stackQuantity--;
        // Clearing the emptied input makes StartNextSmelting stop the loop.
        if (ItemInSmelter.stackQuantity <= 0) ItemInSmelter = null;

        StartNextSmelting();
    }
    
    /// <summary>
    /// Must be called once after you've set ItemInSmelter and whenever you invert or change the smelting rate
    /// </summary>
    public static void StartNextSmelting()
    {
        // The event fires on every call, even when there is nothing left to smelt.
        OnStartedSmelter?.Invoke();
        SmeltingSequence?.Kill();
        
        // With no valid input, the old sequence stays killed and ConversionPercentage keeps its
        // last value.
        if(ItemInSmelter == null || ItemInSmelter.itemSO == null || ItemInSmelter.stackQuantity <= 0)
            return;
        SmeltingSequence = DOTween.Sequence();
        
        ConversionPercentage = 0;
        
        // Example: difficulty 2 gives 2*(2+1) = 6 seconds. Each SMELTER_SPEED level subtracts
        // SmelterSpeedIncrease, clamped between 0 and the base time.
        float conversionTime = 2 * (CraftingDifficulty(ItemInSmelter.itemSO) + 1);
        if (GameManager.Instance.PlayerStats.AcquiredSkills.ContainsKey(PlayerStats.SkillType.SMELTER_SPEED))
        {
            int level = GameManager.Instance.PlayerStats.AcquiredSkills[PlayerStats.SkillType.SMELTER_SPEED];
            conversionTime = Mathf.Clamp(conversionTime - PlayerStats.SmelterSpeedIncrease * level, 0, conversionTime);
        }
        
        SmeltingSequence.Append(
            DOTween.To(() => ConversionPercentage,
                x => ConversionPercentage = x,
                1, conversionTime)
                .SetEase(Ease.Linear));
        // Completion always smelts without bullseye, and SmeltOneItem calls back into
        // StartNextSmelting.
        SmeltingSequence.OnComplete(() =>
        {
            SmeltOneItem();
        });
        // In DOTween, false means the sequence runs on scaled time, so a time scale of zero pauses
        // smelting.
        SmeltingSequence.SetUpdate(false);
    }
    #endregion

    #region Codex Recipe

    /// <summary>
    /// Only recipes whose schematic is undiscovered are eligible, filtered by one or two name
    /// substrings; returns a random match, or null if none match.
    /// </summary>
    public static Item GetUsefulRecipe(string materialRestrictionA = "", string materialRestrictionB = "")
    {
        Item[] restricted;
        
        if (!string.IsNullOrEmpty(materialRestrictionB))
            restricted = ItemsDatabase.Recipes.Where(x =>
                    !x.schematicItem.Discovered && (x.name.Contains(materialRestrictionA) || x.name.Contains(materialRestrictionB)))
                .ToArray();
        else if(!string.IsNullOrEmpty(materialRestrictionA))
            restricted = ItemsDatabase.Recipes.Where(x =>
                    !x.schematicItem.Discovered && x.name.Contains(materialRestrictionA))
                .ToArray();
        else
            restricted = ItemsDatabase.Recipes.Where(x => !x.schematicItem.Discovered).ToArray();
        
        
        return restricted.Length == 0 ? null : restricted[Random.Range(0, restricted.Length)];
    }

    /// <summary>
    /// Recursively flattens a codex recipe into base resources, where each entry counts as one
    /// unit. Damascus and Glass resources are expanded like intermediates, and null entries are
    /// skipped. Example: entries A, A and an intermediate M whose recipe is A, B give {A:3, B:1}.
    /// </summary>
    public static Dictionary<Item, int> GetResourcesRequired(Item item)
    {
        Dictionary<Item, int> ret = new Dictionary<Item, int>();
        
        foreach (var x in item.codexRecipe)
        {
            if (x == null) continue;

            //if this item is base (not an intermediate) and does not contain damascus, just add it
            if (x.itemType == Item.ItemType.RESOURCE && !x.name.Contains("Damascus") && !x.name.Contains("Glass"))
                    {
                if(ret.ContainsKey(x)) ret[x] += 1;
                else ret.Add(x, 1);
                continue;
            }
            else //gather the ingredients from intermediates or damascus
            {
                foreach ((Item ingredient, int quantity) in GetResourcesRequired(x))
                {
                    if(ret.ContainsKey(ingredient)) ret[ingredient] += quantity;
                    else ret.Add(ingredient, quantity);
                }
            }
        }
        
        return ret;
    }

	#endregion
	
	/// <summary>
	/// Looks the item up by filename through PlayerInventoryManager and returns its Discovered
	/// flag.
	/// </summary>
	public static bool HasDiscovered(string itemFilename) => PlayerInventoryManager.GetItemFromName(itemFilename).Discovered;
}
