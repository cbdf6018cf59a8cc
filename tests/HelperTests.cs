// Group J, jobs 57–60: the blacksmith apprentice, the gatherer's trips, the adventurer guild, recruited villagers appearing.
using System.Collections.Generic;
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static SceneBuilder;

public class HelperTests : GameFixture
{
    static string[] Mail => Mailbox.MailQueue.Select(m => m.item.name + " " + m.quantity).ToArray();

    // A new game in the village; each in-game scene holds the player.
    public HelperTests()
    {
        Boot();
        StandIn.BuildScene = n => { Build(n); if (n != "StartMenu") global::Scenes.Player(); };
        StandIn.Frame(3);
        SaveSystem.RestartGame("PlayerVillage");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerVillage"));
        StandIn.RunSeconds(1);
    }

    // Orders taken from the notice board (its generator offering one per villager), as accepting its notes gives them.
    static List<Quest> Orders(params string[] npcs)
    {
        var village = Root("Villagers");
        var domain = village.AddComponent<PlayerQuestDomain>();
        foreach (var npc in npcs) UI<QuestEntity>(village, npc).entityType = Resources.Load<EntityType>("NPCs/" + npc);
        village.SetActive(true);
        var board = Root("Notice Board").AddComponent<NoticeBoardQuestGiver>();
        board.id = new StringField("NoticeBoard");
        var g = board.gameObject.AddComponent<QuestGeneratorEntity>();
        g.domains = new QuestDomain[] { domain };
        g.questGroup = new StringField("Orders");
        board.gameObject.AddComponent<WTIHRewardSystem>();
        board.gameObject.SetActive(true);
        board.StartQuestGeneration();
        Assert.True(StandIn.RunUntil(() => board.questList.Count == npcs.Length && !g.isGenerating));
        var journal = PlayerController.Instance.QuestJournal;
        foreach (var q in board.questList.ToList()) board.GiveQuestToQuester(q, null, journal);
        return journal.questList.ToList();
    }

    static (Item item, int n) Asked(Quest q) => (It(q.labels[1].value), int.Parse(q.labels[2].value));

    // The apprentice at the forge with its progress bar; the apprentice window's order entry (a toggle, its button adding the
    // order), material row and start button, as the scene wires them.
    static BlacksmithApprenticeUI Apprentice()
    {
        var a = Root("Apprentice").AddComponent<BlacksmithApprentice>();
        Fill(a, 0);
        a.gameObject.SetActive(true);
        var ui = UIManager.Instance.BlacksmithApprenticeUI;
        var entry = (GameObject)Get(ui, "buttonTemplate");
        var b = entry.AddComponent<BlacksmithApprenticeButton>();
        Fill(b, 0);
        StandIn.AddPersistentListener(entry.AddComponent<Button>().onClick, (UnityAction)b.AddOrderToApprenticeList);
        Fill(((GameObject)Get(ui, "resourceSlotTemplate")).AddComponent<ItemNeededSlot>(), 0);
        UI<Button>(ui.gameObject, "Start").onClick.AddListener(ui.StartWorking);
        StandIn.Frame(3);
        return ui;
    }

    // A new day (as the bed's sleep ends), at that hour.
    static void NextMorning(int hour = 9)
    {
        GameManager.Instance.IncreaseDaysCount();
        TimeManager.Instance.SetTimeOfDay(hour);
        StandIn.Frame(3);
    }

    static string Shown(Component c, string field) => ((TextMeshProUGUI)Get(c, field)).text;
    static Transform Part(Component c, string field) => (Transform)Get(c, field);

    [Fact] // Job 57
    public void TheApprenticeTakesTheOrdersMaterialsAndMailsWhatItForges()
    {
        var orders = Orders("BOWIE", "KYLE");
        var ui = Apprentice();
        var needs = new Dictionary<Item, int>();
        foreach (var (item, n) in orders.Select(Asked))
            foreach (var (m, q) in BlacksmithManager.GetResourcesRequired(item)) needs[m] = needs.GetValueOrDefault(m) + q * n;
        foreach (var (m, q) in needs) Inv.AddItemToPlayerInventory(m, q + 1);
        Lua.Run("OpenBlacksmithApprenticeUI()");
        StandIn.RunSeconds(0.5f);
        Assert.Same(ui, UIManager.Instance.CurrentWindow);
        var entries = Part(ui, "ordersList").Cast<Transform>().ToArray();
        Assert.Equal(orders.Select(q => StringField.GetStringValue(q.title)), entries.Select(e => e.GetComponentInChildren<TextMeshProUGUI>().text));
        Assert.True(((Component)Get(ui, "noOrdersText")).gameObject.activeSelf);

        // Both orders picked: one row per material, what the bag holds over what both orders need together.
        foreach (var e in entries) StandIn.Click(e.gameObject);
        StandIn.Frame();
        Assert.All(entries, e => Assert.True(e.GetComponentInChildren<Toggle>().isOn));
        Assert.Equal(needs.Select(p => p.Key.objectName + " " + (p.Value + 1) + "/" + p.Value).OrderBy(s => s),
            Part(ui, "resourcesParent").GetComponentsInChildren<ItemNeededSlot>().Select(s => Shown(s, "itemName") + " " + Shown(s, "itemQuantities")).OrderBy(s => s));
        StandIn.Click(ui.transform.Find("Start").gameObject);
        StandIn.RunSeconds(1);
        Assert.False(ui.gameObject.activeSelf);
        Assert.All(needs, p => Assert.Equal(1, Inv.CheckInventoryForItem(p.Key)));

        // One item every five seconds, each mailed on its own.
        int total = orders.Sum(q => Asked(q).n);
        Assert.Equal(total, BlacksmithApprentice.ItemsQueued.Count);
        var bar = (GameObject)Get(Object.FindObjectOfType<BlacksmithApprentice>(), "progressBarUI");
        Assert.True(bar.activeSelf);
        StandIn.RunSeconds(5 * total + 1);
        Assert.False(bar.activeSelf);
        Assert.Equal(orders.SelectMany(q => Enumerable.Repeat(Asked(q).item.name + " 1", Asked(q).n)), Mail);
        Assert.Empty(BlacksmithApprentice.ItemsQueued);
        NoErrors();
    }

    [Fact]
    public void TheApprenticeListsOnlyActiveOrdersAndStartsNothingWithoutAllTheMaterials()
    {
        var ui = Apprentice();
        Assert.False(Lua.Run("return HasOrders()").asBool);
        var orders = Orders("BOWIE");
        Assert.True(Lua.Run("return HasOrders()").asBool);
        var (item, n) = Asked(orders[0]);
        var needs = BlacksmithManager.GetResourcesRequired(item);
        foreach (var (m, q) in needs) Inv.AddItemToPlayerInventory(m, q * n - (m == needs.Keys.First() ? 1 : 0));
        Lua.Run("OpenBlacksmithApprenticeUI()");
        StandIn.RunSeconds(0.5f);
        var entry = Part(ui, "ordersList").GetChild(0).gameObject;
        StandIn.Click(entry);
        StandIn.Click(ui.transform.Find("Start").gameObject);
        StandIn.RunSeconds(1);
        Assert.Same(ui, UIManager.Instance.CurrentWindow);
        Assert.Null(BlacksmithApprentice.ItemsQueued);
        Assert.All(needs, p => Assert.Equal(p.Value * n - (p.Key == needs.Keys.First() ? 1 : 0), Inv.CheckInventoryForItem(p.Key)));
        // Unpicking the order empties the materials list.
        StandIn.Click(entry);
        StandIn.Frame();
        Assert.Equal(0, Part(ui, "resourcesParent").childCount);
        Assert.True(((Component)Get(ui, "noOrdersText")).gameObject.activeSelf);
        // A finished order is no longer listed.
        StandIn.Tap("<Keyboard>/backspace");
        StandIn.RunSeconds(1);
        orders[0].SetState(QuestState.Successful);
        Assert.False(Lua.Run("return HasOrders()").asBool);
        Lua.Run("OpenBlacksmithApprenticeUI()");
        StandIn.RunSeconds(0.5f);
        Assert.Equal(0, Part(ui, "ordersList").childCount);
        NoErrors();
    }

    static Building Hut(string name) => Resources.Load<Building>("Buildings/" + name);

    // The village as far as these jobs need it (built once the village has loaded): its manager with the villagers' parent, the
    // LEAVE marker villagers walk out by, and a zone per building at its level as the save restores it.
    static PlayerVillageManager Village(params (string building, int level)[] zones)
    {
        var v = Root("Village").AddComponent<PlayerVillageManager>();
        Set(v, "villagersParent", UI<Transform>(v.gameObject, "Villagers"));
        var leave = UI<AIUsable>(v.gameObject, "Leave");
        leave.Type = AIUsable.UsableType.LEAVE;
        leave.transform.position = new Vector3(-10, 0, 0);
        foreach (var (b, level) in zones)
            UI<BuildingZone>(v.gameObject, b).ApplyData(SaveSystem.Serialize(new BuildingZoneData { linkedBuildingName = b, linkedBuildingLevel = level }));
        return v;
    }

    // A villager's prefab (under an inactive holder): body, movement, agent, then its own parts.
    static GameObject Npc(GameObject holder, string name)
    {
        var go = UI<Transform>(holder, name).gameObject;
        go.AddComponent<SpriteRenderer>(); go.AddComponent<Animator>(); go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic; go.AddComponent<BoxCollider2D>();
        go.AddComponent<NPCMovementController>();
        go.AddComponent<NPCAgent>();
        return go;
    }

    static GameObject Prefabs(Component owner)
    {
        var holder = UI<Transform>(owner.gameObject, "Prefabs").gameObject;
        holder.SetActive(false);
        return holder;
    }

    // The guild in its zone: the guild master (taking on one adventurer per guild level, in this order), with its power tables.
    static AdventurerManager Guild(int level, params string[] adventurers)
    {
        var v = Village(("7_Adventurer", level));
        var m = UI<AdventurerManager>(UI<Transform>(v.transform.Find("7_Adventurer").gameObject, "Guild").gameObject, "Guild Master");
        Set(m, "requiredBuilding", Hut("7_Adventurer"));
        Set(m, "possibleAdventurers", adventurers.Select(n => new Adventurer { Prefab = Npc(Prefabs(m), n), BasePower = 10 }).ToArray());
        Set(m, "powerPerItemLevel", new[] { 0, 5, 10, 15 });
        Set(m, "consumablePowerBonus", 5);
        Set(m, "minimumPowerPerRank", new[] { 10f, 20f, 40f });
        Set(m, "maximumPowerPerRank", new[] { 30f, 50f, 80f });
        v.gameObject.SetActive(true);
        GuildWindow(adventurers);
        StandIn.Frame(3);
        return m;
    }

    // The guild window as the UI holds it: a button per adventurer, four equipment slots (main hand, two supplies, off hand
    // which a two-handed main hand blocks), the quest type tabs, the rank tabs under their title, the send button; the radial
    // selector's entry.
    static void GuildWindow(string[] adventurers)
    {
        var ui = UIManager.Instance.AdventurerGuildUI;
        Set(ui, "adventurerBuilding", Hut("7_Adventurer"));
        Set(ui, "coinRewardPerRank", new[] { 50, 120, 250 });
        Set(ui, "renownRewardPerRank", new[] { 20, 50, 100 });
        ((Elendow.SpritedowAnimator.UIAnimator)Get(ui, "npcImage")).ImageRenderer.sprite = new Sprite { rect = new Rect(0, 0, 32, 40) };
        var row = UI<RectTransform>(ui.gameObject, "Equipment").gameObject;
        var slots = new[] { ("Main Hand", "Sword;Knife;Axe;Hammer"), ("Supply 1", "Potion;Bread;Pie"), ("Supply 2", "Potion;Bread;Pie"), ("Off Hand", "Knife") }.Select(p =>
        {
            var s = UI<EquipmentSlot>(row, p.Item1);
            s.gameObject.AddComponent<Button>().onClick.AddListener(s.SelectEquipmentForSlot);
            Set(s, "authorizedItems", p.Item2.Split(';'));
            Set(s, "itemImage", UI<Image>(s.gameObject, "Item"));
            Set(s, "lockFeedbackObject", UI<Transform>(s.gameObject, "Lock").gameObject);
            return s;
        }).ToArray();
        Set(slots[3], "linkedSlot", slots[0]);
        Set(slots[0], "linkedSlot", slots[3]);
        Set(ui, "equipmentSlots", slots);
        Set(ui, "adventurerButtons", adventurers.Select(n =>
        {
            var b = UI<AdventurerButton>(ui.gameObject, n);
            b.gameObject.AddComponent<Button>();
            Set(b, "availableEquipmentSlots", slots);
            Fill(b, 0);
            return b;
        }).ToArray());
        void Tabs(string field, bool rank, int n)
        {
            var parent = (Transform)Get(ui, field);
            if (rank) UI<TextMeshProUGUI>(parent.gameObject, "Title");
            for (int i = 0; i < n; i++)
            {
                var t = UI<AdventurerQuestSetter>(parent.gameObject, (rank ? "Rank " : "Type ") + i);
                t.gameObject.AddComponent<Button>(); t.gameObject.AddComponent<CanvasGroup>();
                UI<Image>(t.gameObject, "Selection"); UI<TextMeshProUGUI>(t.gameObject, "Text");
                Set(t, "index", i);
                Set(t, "isRank", rank);
            }
        }
        Tabs("typeParent", false, 3);
        Tabs("rankParent", true, 3);
        ((Button)Get(ui, "sendOnQuestButton")).onClick.AddListener(ui.SendAdventurerOnQuest);
    }

    static AdventurerGuildUI GuildUI => UIManager.Instance.AdventurerGuildUI;
    static string Rate => Shown(GuildUI, "successRate");
    static AdventurerInfo Info(string name) => AdventurerManager.AdventurerInfos[name];

    // Clicks the equipment slot, then the radial entry holding that item.
    static void Equip(int slot, string item)
    {
        StandIn.Click(((EquipmentSlot[])Get(GuildUI, "equipmentSlots"))[slot].gameObject);
        StandIn.RunSeconds(1);
        StandIn.Click(((Image)Get(UIManager.Instance.RadialItemSelector, "entryParent")).GetComponentsInChildren<RadialMenuEntry>().First(r => r.LinkedItem?.itemSO.name == item).gameObject);
        StandIn.RunSeconds(1);
    }

    static bool Alerted(string text) => StandIn.RunUntil(() => WorldUIManager.Instance.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == text));
    static void Send() { StandIn.Click(((Button)Get(GuildUI, "sendOnQuestButton")).gameObject); StandIn.RunSeconds(1); }
    static void Tab(string field, int i) { StandIn.Click(((Transform)Get(GuildUI, field)).Find((field == "rankParent" ? "Rank " : "Type ") + i).gameObject); StandIn.Frame(); }

    [Fact] // Job 59
    public void AnAdventurerSentOnAQuestComesBackOnItsDayWithTheReward()
    {
        var guild = Guild(1, "KYLE", "STERN");
        var kyle = PlayerVillageManager.Village.VillagersParent.Find("KYLE").GetComponent<NPCAgent>();
        Assert.Null(PlayerVillageManager.Village.VillagersParent.Find("STERN")); // one adventurer a guild level
        Inv.AddItemToPlayerInventory(It("Damascus_Great_Sword"), 1, 0);
        Inv.AddItemToPlayerInventory(It("Misc_Bread"), 2);
        UIManager.Instance.AdventurerGuildUI.OpenUI(); // as the guild NPC's dialogue sequence opens it
        StandIn.RunSeconds(1);
        Assert.Same(GuildUI, UIManager.Instance.CurrentWindow);
        Assert.Equal(("Adventurer Guild", "Kyle"), (Shown(GuildUI, "uiTitle"), Shown(GuildUI, "npcName")));
        Assert.Equal(new[] { true, false }, GuildUI.AdventurerButtons.Select(b => b.GetComponent<Button>().interactable));
        Assert.Equal("Success rate: 0%", Rate);

        // The great sword in the main hand (15 power, twice for two hands) blocks the off hand; a bread in a supply slot.
        Equip(0, "Damascus_Great_Sword");
        Assert.False(((EquipmentSlot[])Get(GuildUI, "equipmentSlots"))[3].GetComponent<Button>().interactable);
        Equip(1, "Misc_Bread");
        Assert.Equal("Success rate: 100%", Rate);
        Assert.Equal((0, 1), (Inv.CheckInventoryForItem(It("Damascus_Great_Sword")), Inv.CheckInventoryForItem(It("Misc_Bread"))));

        // A hunt pays coins.
        Tab("typeParent", 1);
        Assert.Equal(("Hunt the beasts troubling the villages.", "Coins "), (Shown(GuildUI, "descriptionText"), Shown(GuildUI, "rewardText")));
        Send();
        Assert.False(GuildUI.gameObject.activeSelf);
        Assert.True(Info("KYLE").Adventuring);
        Assert.Equal(guild.transform.root.Find("Leave").gameObject, kyle.Target);

        // Back the next day once it is morning: the coins paid, the supplies used up, the sword kept.
        NextMorning(7);
        Assert.True(Info("KYLE").Adventuring);
        TimeManager.Instance.SetTimeOfDay(9);
        StandIn.Frame(3);
        Assert.False(Info("KYLE").Adventuring);
        Assert.Equal(50, Inv.CoinAmount);
        Assert.True(Alerted("Kyle: +50"));
        Assert.Equal(new[] { "Damascus_Great_Sword", null, null, null, null, null }, Info("KYLE").CurrentEquipment.Select(i => i?.name));
        Assert.Null(kyle.Target);
        NoErrors();
    }

    [Fact]
    public void TheGuildKeepsToItsRanksAndAFailedTripLosesTheGear()
    {
        Guild(1, "KYLE");
        Inv.AddItemToPlayerInventory(It("Iron_Knife"), 1, 0);
        Inv.AddItemToPlayerInventory(It("Steel_Sword"), 1, 0);
        UIManager.Instance.AdventurerGuildUI.OpenUI(); // as the guild NPC's dialogue sequence opens it
        StandIn.RunSeconds(1);
        // A level 1 guild opens two ranks; the third can't be picked.
        Assert.Equal(new[] { true, true, false }, ((Transform)Get(GuildUI, "rankParent")).GetComponentsInChildren<CanvasGroup>().Select(c => c.interactable));
        Equip(0, "Steel_Sword"); // power 10 + 10
        Assert.Equal("Success rate: 50%", Rate);
        Tab("rankParent", 1);
        Tab("rankParent", 2);
        Assert.Equal((1, "Success rate: 0%", "A damascus item"), (GuildUI.RankIndex, Rate, Shown(GuildUI, "rewardText")));
        // The empty entry gives the sword back; the knife goes in its place.
        Equip(0, null);
        Assert.Equal(1, Inv.CheckInventoryForItem(It("Steel_Sword")));
        Equip(0, "Iron_Knife");
        Send();

        // Away for two days: its equipment locked, it can't be sent again.
        UIManager.Instance.AdventurerGuildUI.OpenUI(); // as the guild NPC's dialogue sequence opens it
        StandIn.RunSeconds(1);
        Assert.Equal("2 days left", Shown(GuildUI.AdventurerButtons[0], "adventuringText"));
        Assert.All((EquipmentSlot[])Get(GuildUI, "equipmentSlots"), s => Assert.False(s.GetComponent<Button>().interactable));
        Send();
        Assert.Equal(2, Info("KYLE").DayToReturn);
        StandIn.Tap("<Keyboard>/backspace");
        GameManager.Instance.IncreaseDaysCount();
        NextMorning();
        // At 0 % it fails: the knife is lost and nothing is paid or mailed.
        Assert.False(Info("KYLE").Adventuring);
        Assert.All(Info("KYLE").CurrentEquipment, Assert.Null);
        Assert.Null(Info("KYLE").MaterialReward);
        Assert.Empty(Mailbox.MailQueue);
        NoErrors();
    }

    // The gatherer as the village holds him (a villager with his talk zone), with what each kind of trip brings back.
    static Gatherer GathererNpc(int hutLevel)
    {
        var v = Village(("4_Gatherer", hutLevel));
        v.gameObject.SetActive(true);
        var go = Npc(Prefabs(v), "BOULDER");
        go.AddComponent<DialogueActor>().actor = "BOULDER";
        UI<Interactable>(go, "Interactable").InteractionButton = UI<SpriteRenderer>(go.transform.Find("Interactable").gameObject, "Button").gameObject;
        var g = go.AddComponent<Gatherer>();
        Set(g, "requiredBuilding", Hut("4_Gatherer"));
        Set(g, "ironSteel", new[] { new ItemQuantityCombo(It("Resource_Iron_Ore"), 6), new ItemQuantityCombo(It("Resource_Steel_Ore"), 4) });
        Set(g, "obsidian", new[] { new ItemQuantityCombo(It("Resource_Obsidian"), 4) });
        g = Object.Instantiate(go, v.VillagersParent).GetComponent<Gatherer>();
        StandIn.Frame(3);
        return g;
    }

    static string[] Choices => Object.FindObjectsOfType<StandardUIResponseButton>().Where(b => b.gameObject.activeInHierarchy).Select(b => b.label.text).ToArray();

    // Talks to him as his trigger does, and answers.
    static void Ask(Gatherer g, string answer, params string[] offered)
    {
        Assert.True(StandIn.RunUntil(() => !DialogueManager.isConversationActive));
        DialogueManager.StartConversation("Gatherer_Trip", PlayerController.Instance.transform, g.transform);
        Assert.True(StandIn.RunUntil(() => Choices.Contains(answer)));
        if (offered.Length > 0) Assert.Equal(offered.OrderBy(c => c), Choices.OrderBy(c => c));
        StandIn.Click(Object.FindObjectsOfType<StandardUIResponseButton>().First(b => b.label.text == answer).button.gameObject);
        StandIn.RunSeconds(1);
    }

    [Fact] // Job 58
    public void TheGathererMailsWhatHeGatheredTheNextDay()
    {
        var g = GathererNpc(1);
        var agent = g.GetComponent<NPCAgent>();
        Ask(g, "Iron and steel.", "Iron and steel.", "Nowhere today.");
        Assert.Equal(("Iron", 0), (Gatherer.Goal, Gatherer.DayLeft));
        Assert.False(agent.Interactable.gameObject.activeSelf);
        Assert.Equal("Miner's Out Of Bounds Pos", agent.Target.name);
        NextMorning(7); // not before eight
        Assert.Null(Mailbox.MailQueue.FirstOrDefault());
        TimeManager.Instance.SetTimeOfDay(9);
        StandIn.Frame(3);
        // The hut at level 1: what a trip brings, give or take three.
        var mail = Mailbox.MailQueue.ToArray();
        Assert.Equal(new[] { "Resource_Iron_Ore", "Resource_Steel_Ore" }, mail.Select(m => m.item.name));
        Assert.InRange(mail[0].quantity, 3, 8);
        Assert.InRange(mail[1].quantity, 1, 6);
        Assert.Equal("", Gatherer.Goal);
        Assert.True(agent.Interactable.gameObject.activeSelf);
        Assert.Null(agent.Target);
        NoErrors();
    }

    [Fact]
    public void ABiggerHutOffersObsidianAndBringsThreeTimesAsMuch()
    {
        var g = GathererNpc(2);
        Ask(g, "Nowhere today.", "Iron and steel.", "Obsidian.", "Nowhere today.");
        Assert.Equal(-1, Gatherer.DayLeft);
        Ask(g, "Obsidian.");
        NextMorning();
        var mail = Mailbox.MailQueue.Single();
        Assert.Equal("Resource_Obsidian", mail.item.name);
        Assert.InRange(mail.quantity, 9, 14);
        NoErrors();
    }

    static void Go(string scene)
    {
        SceneHandler.Load(scene);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == scene));
        StandIn.RunSeconds(1);
    }

    // A building recorded in the save, as its zone records it once built.
    static void Built(int plot, string building, int level) =>
        SaveSystem.currentSavedGameData.SetData("A0_PLAYER_BUILDING_" + plot, -1, SaveSystem.Serialize(new BuildingZoneData { linkedBuildingName = building, linkedBuildingLevel = level }));

    // Scenes as they hold villagers: the player's village as VillageTests builds it (its last plot empty), the lumberjacks' village
    // with what the given builder puts there.
    static void Scenes(System.Action<GameObject> lumberjacks)
    {
        StandIn.BuildScene = n =>
        {
            Build(n);
            if (n == "StartMenu") return;
            global::Scenes.Player();
            if (n == "PlayerVillage") global::Scenes.Village();
            if (n != "LumberjacksVillage") return;
            var village = Root("Lumberjacks");
            lumberjacks(village);
            village.SetActive(true);
        };
    }

    static GameObject Boulder(GameObject holder)
    {
        var g = Npc(holder, "BOULDER").AddComponent<Gatherer>();
        Set(g, "requiredBuilding", Hut("4_Gatherer"));
        return g.gameObject;
    }

    [Fact] // Job 60
    public void ARecruitedVillagerMovesToTheVillageOnceItsBuildingExists()
    {
        // The gatherer's hut brings him along (its prefab holds him); until it is built he lives with the lumberjacks.
        var prefabs = Root("Character Prefabs");
        Object.DontDestroyOnLoad(prefabs);
        Hut("4_Gatherer").charactersToInstantiate = new[] { Boulder(prefabs) };
        Scenes(v => Boulder(v));
        GameObject Seen() => GameObject.Find("BOULDER");

        Go("LumberjacksVillage");
        Assert.NotNull(Seen());
        Go("PlayerVillage");
        Assert.Null(Seen());
        Go("LumberjacksVillage");
        Built(0, "4_Gatherer", 1);
        Go("PlayerVillage");
        Assert.Same(PlayerVillageManager.Village.VillagersParent, Seen().transform.parent);
        Go("LumberjacksVillage");
        Assert.Null(Seen());
        NoErrors();
    }

    [Fact]
    public void VillagersElsewhereShowByTheirConditionAndLeaveOnceTheirBuildingIsUp()
    {
        // An adventurer the guild takes on at level 2; Gilly, there once the player has helped her.
        Scenes(v =>
        {
            var kyle = UI<AdventurerVillager>(v, "KYLE");
            Set(kyle, "adventurerBuilding", Hut("7_Adventurer"));
            Set(kyle, "levelRequired", 2);
            Set(UI<CheckObjectScenePresence>(v, "GILLY"), "luaCondition", "Variable[\"HelpedGilly\"] == true");
        });
        Built(1, "7_Adventurer", 1);
        Go("LumberjacksVillage");
        Assert.Equal((true, false), (GameObject.Find("KYLE") != null, GameObject.Find("GILLY") != null));
        Built(1, "7_Adventurer", 2);
        DialogueLua.SetVariable("HelpedGilly", true);
        Go("PlayerVillage");
        Go("LumberjacksVillage");
        Assert.Equal((false, true), (GameObject.Find("KYLE") != null, GameObject.Find("GILLY") != null));
        NoErrors();
    }
}
