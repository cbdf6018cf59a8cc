/*
 * Builds the request and reward of procedurally generated orders. DetermineReward caches the
 * states of several gating quests, then picks an item for the entity's faction, preferring items
 * not requested by another order and allowed by those states. It prices the item and adds Lua
 * actions to the quest's successful state: coin always, plus sometimes a bonus resource or recipe.
 * The chosen values are appended to the quest's labels, which WTIHQuestJournal reads back to
 * rebuild the order text.
 */
using System.Linq;

using UnityEngine;
using PixelCrushers.QuestMachine;
using PixelCrushers;
using PixelCrushers.QuestMachineAddOns;
using UnityEngine.SceneManagement;
using PixelCrushers.DialogueSystem;

public class WTIHRewardSystem : RewardSystem
{
    /// <summary>
    /// Items gated by quest progress; CheckAgainstWorldState allows each one only after its
    /// matching quest succeeds.
    /// </summary>
    [SerializeField] private Item feldsparItem;
    [SerializeField] private Item splinterItem;
    [SerializeField] private Item[] hunterItem;
    [SerializeField] private Item[] alchemistItem;
    [SerializeField] private Item[] shipwrightItem;

    /// <summary>
    /// Quest states cached by SetWorldState at the start of each DetermineReward call.
    /// </summary>
    private QuestState mysteriousRequestQuest;
    private QuestState knightQuest;
    private QuestState huntersQuest;
    private QuestState alchemistsQuest;
    private QuestState shipwrightsQuest;

    public override int DetermineReward(int points, Quest quest, EntityType entityType)
    {
        string itemName = "";
        int itemQuantity = 0;

        // Labels are appended in a fixed order: 0 entity type, 1 item name, 2 quantity, 3 money, 4
        // bonus quantity or "-1", 5 bonus resource or empty, 6 faction name.
        quest.labels.Add(new StringField(entityType.name));

        quest.icon = entityType.image;

        // Must run before GetItemRequested, since its item filter reads these cached states.
        SetWorldState();

        int money = 0;

        GetItemRequested(entityType, ref itemName, ref itemQuantity, ref quest, ref money);

        quest.labels.Add(new StringField(itemName));
        quest.labels.Add(new StringField(itemQuantity.ToString()));

        QuestStateInfo questSucceededStateInfo = quest.GetStateInfo(QuestState.Successful);


        string bonusResource = GetPotentialResource(entityType);


        // A comma marks the quoted pair returned on a rare roll, which becomes an AddRecipe call;
        // a plain item name becomes AddItem.
        bool rewardAsMysteriousItem = bonusResource.Contains(",");

        // Range with ints excludes 6, so a resource bonus is 2 to 5 items, while a recipe is 1.
        int bonusGiveQuantity = rewardAsMysteriousItem? 1 : UnityEngine.Random.Range(2, 6);

        LuaQuestAction questActionMoney = ScriptableObject.CreateInstance<LuaQuestAction>();
        questActionMoney.luaCode = "AddCoin(" + money + ")";

        LuaQuestAction questActionBonusResource = ScriptableObject.CreateInstance<LuaQuestAction>();
        // For example, "Resource_Sand" with quantity 3 gives AddItem("Resource_Sand",3), while a
        // pair gives AddRecipe with both quoted names.
        questActionBonusResource.luaCode = rewardAsMysteriousItem? "AddRecipe(" + bonusResource + ")" : "AddItem(\"" + bonusResource + "\"" + "," + bonusGiveQuantity + ")";

        questSucceededStateInfo.actionList.Add(questActionMoney);

        quest.labels.Add(new StringField(money.ToString()));

        // About one order in five, or any order with no resource found, gets no bonus and stores
        // -1 and an empty name instead.
        if (UnityEngine.Random.value <= 0.2f || string.IsNullOrEmpty(bonusResource))
        {
            quest.labels.Add(new StringField("-1"));
            quest.labels.Add(new StringField(""));
        }
        else
        {
            questSucceededStateInfo.actionList.Add(questActionBonusResource);
            quest.labels.Add(new StringField(bonusGiveQuantity.ToString()));
            quest.labels.Add(new StringField(bonusResource));
        }

        quest.labels.Add(new StringField(entityType.faction.name));

        // Returns the given points reduced by 10 for this order.
        return points - 10;
    }

    private string GetPotentialResource(EntityType entityType)
    {
        // One roll decides both the rare pair and the faction's resource, so for the five named
        // factions the second switch only sees rolls of 0.15 and above.
        float randomNumber = UnityEngine.Random.value;

        if (randomNumber < 0.15f)
        {
            string rareItem = "";

            switch (entityType.faction.name)
            {
                case "LUMBERJACKS":
                    rareItem = "\"Iron\"," + "\"\"";
                    break;
                case "HUNTERS":
                    rareItem = "\"Steel\"," + "\"Damascus\"";
                    break;
                case "ALCHEMISTS":
                    rareItem = "\"Damascus\"," + "\"Glass\"";
                    break;
                case "SHIPWRIGHTS":
                    rareItem = "\"Ammolite\"," + "\"\"";
                    break;
                case "MINERS":
                    rareItem = "\"Obsidian\"," + "\"\"";
                    break;
            }

            if (!string.IsNullOrEmpty(rareItem))
            {
                return rareItem;
            }
        }

        switch (entityType.faction.name)
        {
            case "LUMBERJACKS":
                // Lumberjacks get iron ore for rolls up to 0.4, otherwise wood, which is enchanted
                // on a fresh 25% roll.
                if (randomNumber <= 0.4f)
                {
                    return "Resource_Iron_Ore";
                }
                else
                {
                    return UnityEngine.Random.value < 0.25f ? "Resource_Wood_Enchanted" : "Resource_Wood";
                }
            case "HUNTERS":
                // Hunters get whipwood for rolls from 0.15 to 0.20, steel ore up to 0.80, and iron
                // ore above that.
                if (randomNumber <= 0.20f)
                {
                    return "Resource_Whipwood";
                }
                else if (randomNumber <= 0.80f)
                {
                    return "Resource_Steel_Ore";
                }
                else
                {
                    return "Resource_Iron_Ore";
                }
            case "ALCHEMISTS":
                if (randomNumber <= 0.40f)
                {
                    return "Resource_Limestone";
                }
                else if (randomNumber <= 0.70f)
                {
                    return "Resource_Sand";
                }
                else
                {
                    return "Resource_Potash";
                }
            case "SHIPWRIGHTS":
                if (randomNumber <= 0.15f)
                {
                    return "Misc_Red_Banana";
                }
                else if (randomNumber <= 0.70f)
                {
                    return "Resource_Ammolite";
                }
                else
                {
                    return "Resource_Sand";
                }
            case "MINERS":
                if (randomNumber <= 0.40f)
                {
                    return "Resource_Damascus_Ingot";
                }
                else
                {
                    return "Resource_Obsidian";
                }
        }


        // Reached only for factions outside the switch: returns a random RESOURCE item from the
        // database, or an empty string when there is none.
        var itemsWithCraftingTypeResource = BlacksmithManager.ItemsDatabase.Items.Where(x => x.itemType == Item.ItemType.RESOURCE).ToArray();

        if (itemsWithCraftingTypeResource != null && itemsWithCraftingTypeResource.Length > 0)
        {
            Item randomResource = itemsWithCraftingTypeResource[UnityEngine.Random.Range(0, itemsWithCraftingTypeResource.Length)];
            return randomResource.name;
        }
        else
        {
            return "";
        }
    }

    private void GetItemRequested(EntityType entityType, ref string itemName, ref int quantity, ref Quest quest, ref int money)
    {

        Item[] itemsFromFaction = GetRelevantItems(entityType);
        // Once open orders ask for every item of the faction, an order may ask for one again.
        if (itemsFromFaction.Length == 0)
            itemsFromFaction = GetRelevantItems(entityType, true);

        // Range with ints excludes the upper bound; a faction with no items at all would make the
        // index access below throw.
        int randomIndex = UnityEngine.Random.Range(0, itemsFromFaction.Length);

        // Starting from a random index, the loop walks forward cyclically to the first item
        // CheckAgainstWorldState allows. With 3 items and start 1 it checks 1, 2 and 0, and if
        // none passes it ends back on item 1.
        Item item = itemsFromFaction[randomIndex];

        for(int i = 0; i < itemsFromFaction.Length; i++)
        {
            if (CheckAgainstWorldState(item)) break;
            item = itemsFromFaction[(randomIndex + i + 1) % itemsFromFaction.Length];
        }

        itemName = item.name;
        // Range excludes its upper bound: maxStackQuantity 1 or 2 gives 1, 3 gives 1 or 2, and 4
        // or more gives 1 to 3.
        quantity = UnityEngine.Random.Range(1, Mathf.Clamp(item.maxStackQuantity, 2, 4));

        // The unit price ranges from the item price minus 10 to plus 9, with a floor of 10: price
        // 50 gives 40 to 59, price 5 gives 10 to 14.
        money = Mathf.Clamp(UnityEngine.Random.Range(item.GetPrice() - 10, item.GetPrice() + 10), 10, item.GetPrice() + 10);

        money *= quantity;

        // The GOLD_ORDERS skill raises the total by OrdersPercentageModificator per level,
        // rounded; a product of 0.1 turns 120 coins into 132.
        if (GameManager.Instance.PlayerStats.AcquiredSkills.ContainsKey(PlayerStats.SkillType.GOLD_ORDERS))
        {
            int skillLevel = GameManager.Instance.PlayerStats.AcquiredSkills[PlayerStats.SkillType.GOLD_ORDERS];

            float percentage = PlayerStats.OrdersPercentageModificator * skillLevel;

            money += Mathf.RoundToInt((money * percentage));
        }

        // Writes the title in the same format that UpdateOrdersLanguage rebuilds on a language
        // change.
        string questTitle = DialogueManager.GetLocalizedText("Quest_Generation_Title");

        if (questTitle[questTitle.Length - 1] != ' ')
            questTitle += " ";

        quest.title = new StringField(questTitle + quantity + " " + item.objectName);
    }

    /// <summary>
    /// Lists the candidate items for a faction, leaving out items already named in label 1 of
    /// existing generated quests unless withRequested is set.
    /// </summary>
    private Item[] GetRelevantItems(EntityType entityType, bool withRequested = false)
    {
        string itemsAlreadyRequested = "";

        // Collects label 1 of the first instance of each generated quest into a '-'-joined string.
        // The filter tests containment, so an item whose name appears inside a requested name is
        // excluded too.
        foreach (var quest in QuestMachine.GetAllQuestInstances())
        {
            var question = quest.Value[0];

            if (question.isProcedurallyGenerated && !withRequested)
            {
                if (question.labels.Count > 1)
                {
                    itemsAlreadyRequested += question.labels[1].value + "-";
                }
            }
        }

        // Each faction keeps consumables, materials, trophies and objects whose names contain its
        // keywords. Any other faction, lumberjacks included, gets items whose names contain
        // "Iron".
        switch (entityType.faction.name)
        {
            case "HUNTERS":
                return BlacksmithManager.ItemsDatabase.Items.Where(x => x != null && (x.itemType == Item.ItemType.CONSUMABLE || x.itemType == Item.ItemType.MATERIAL || x.itemType == Item.ItemType.TROPHY || x.itemType == Item.ItemType.OBJECT) && !x.name.Contains("Bird") && (x.name.Contains("Steel") || x.name.Contains("Damascus")) && !itemsAlreadyRequested.Contains(x.name)).ToArray();
            case "ALCHEMISTS":
                return BlacksmithManager.ItemsDatabase.Items.Where(x => x != null && (x.itemType == Item.ItemType.CONSUMABLE || x.itemType == Item.ItemType.MATERIAL || x.itemType == Item.ItemType.TROPHY || x.itemType == Item.ItemType.OBJECT) && !x.name.Contains("Bird") && (x.name.Contains("Damascus") || x.name.Contains("Glass")) && !itemsAlreadyRequested.Contains(x.name)).ToArray();
            case "SHIPWRIGHTS":
                return BlacksmithManager.ItemsDatabase.Items.Where(x => x != null && (x.itemType == Item.ItemType.CONSUMABLE || x.itemType == Item.ItemType.MATERIAL || x.itemType == Item.ItemType.TROPHY || x.itemType == Item.ItemType.OBJECT) && (x.name.Contains("Ammolite") || x.name.Contains("Fishing") || x.name.Contains("Figure_Head")) && !itemsAlreadyRequested.Contains(x.name)).ToArray();
            case "MINERS":
                return BlacksmithManager.ItemsDatabase.Items.Where(x => x != null && (x.itemType == Item.ItemType.CONSUMABLE || x.itemType == Item.ItemType.MATERIAL || x.itemType == Item.ItemType.TROPHY || x.itemType == Item.ItemType.OBJECT) && !x.name.Contains("Scroll") && (x.name.Contains("Obsidian") || x.name.Contains("Lantern")) && !itemsAlreadyRequested.Contains(x.name)).ToArray();
            default:
                return BlacksmithManager.ItemsDatabase.Items.Where(x => x != null && (x.itemType == Item.ItemType.CONSUMABLE || x.itemType == Item.ItemType.MATERIAL || x.itemType == Item.ItemType.TROPHY || x.itemType == Item.ItemType.OBJECT) && x.name.Contains("Iron") && !itemsAlreadyRequested.Contains(x.name)).ToArray();
        }
    }

    /// <summary>
    /// Items tied to a challenge quest are allowed only once that quest succeeded; all other items
    /// are allowed.
    /// </summary>
    private bool CheckAgainstWorldState(Item item)
    {
        // Relies on the states cached by SetWorldState. The hunter, alchemist and shipwright
        // arrays must be assigned, or Contains throws.
        if (item == feldsparItem)
            return mysteriousRequestQuest == QuestState.Successful;
        else if (item == splinterItem)
            return knightQuest == QuestState.Successful;
        else if(hunterItem.Contains(item))
            return huntersQuest == QuestState.Successful;
        else if (alchemistItem.Contains(item))
            return alchemistsQuest == QuestState.Successful;
        else if (shipwrightItem.Contains(item))
            return  shipwrightsQuest == QuestState.Successful;

        return true;
    }

    private void SetWorldState()
    {
        // Reads the current state of each gating quest by its ID.
        mysteriousRequestQuest = QuestMachine.GetQuestState("MysteriousRequest");
        knightQuest = QuestMachine.GetQuestState("MakingAKnight");

        huntersQuest = QuestMachine.GetQuestState("HuntersChallenge");
        alchemistsQuest = QuestMachine.GetQuestState("AlchemistsChallenge");
        shipwrightsQuest = QuestMachine.GetQuestState("ShipwrightsChallenge");
    }
}
