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
    static PlayerInventoryManager Inv => GameManager.Instance.PlayerInventory;
    static Item It(string name) => PlayerInventoryManager.GetItemFromName(name);
    static string[] Mail => Mailbox.MailQueue.Select(m => m.item.name + " " + m.quantity).ToArray();
    static void NoErrors() => Assert.True(StandIn.Exceptions.Count == 0, string.Join("\n", StandIn.Exceptions));

    // A new game in the village; each in-game scene holds the player.
    public HelperTests()
    {
        // Statics a new process starts with.
        BlacksmithApprentice.ItemsQueued = null;
        BlacksmithApprentice.ApprenticeForgingSequence = null;
        Gatherer.Goal = "";
        Gatherer.DayLeft = -1;
        AdventurerManager.AdventurerInfos = null;
        Boot();
        StandIn.BuildScene = n => { Build(n); if (n != "StartMenu") Player(); };
        StandIn.Frame(3);
        SaveSystem.RestartGame("PlayerVillage");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerVillage"));
        StandIn.RunSeconds(1);
    }

    // The side-view player: input ("Send Messages" to the controller and the UI's input handler), controller, journal.
    static void Player()
    {
        var player = Root("Player");
        player.tag = "Player";
        Input(player);
        player.AddComponent<SpriteRenderer>(); player.AddComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController(); player.AddComponent<Rigidbody2D>(); player.AddComponent<BoxCollider2D>();
        player.AddComponent<MinigameController>();
        var pc = player.AddComponent<PlayerController>();
        player.AddComponent<WTIHQuestJournal>();
        player.AddComponent<UIInputController>();
        Set(pc, "buffVFX", UI<Elendow.SpritedowAnimator.SpriteAnimator>(player, "Buff VFX"));
        player.SetActive(true);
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
}
