// Jobs 43–48 (group H, trade and orders): merchants, notice board orders, delivering orders, the delivery box, the collector, giving items to NPCs.
using System;
using Action = System.Action;
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using B = SceneBuilder;

public class TradeTests : GameFixture
{
    PlayerController player;
    static StorageUI Bag => UIManager.Instance.StorageUI;
    static GameObject Sel { get => EventSystem.current.currentSelectedGameObject; set => EventSystem.current.SetSelectedGameObject(value); }

    // A new game in the village, with the player the side-view scenes hold and the storage UI's prefabs.
    // (scene: what else the village holds when it loads.)
    void Village(Action scene = null)
    {
        Boot();
        StandIn.BuildScene = n => { B.Build(n); if (n != "StartMenu") { Scenes.Player(); Scenes.Ground(16); scene?.Invoke(); } };
        StandIn.Frame(3);
        PixelCrushers.SaveSystem.RestartGame("PlayerVillage");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerVillage"));
        StandIn.RunSeconds(1);
        player = PlayerController.Instance;
        player.Animator.Play("IDLE"); // the player's controller starts in its idle state
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        DialogueLua.SetVariable("HasOpenedInventory", true);
        StandIn.Exceptions.Clear();
    }

    // The shared usable object (frames: none while the scene loads).
    static T Usable<T>(string name, Action<T> setup = null, Type interactable = null, int frames = 3, float x = 0) where T : Component
        => Scenes.Usable(name, x, setup, interactable, frames: frames);

    static void Key(string key) { StandIn.Tap(key); StandIn.Frame(3); }

    // Walks right until the condition holds.
    static void Walk(Func<bool> until)
    {
        StandIn.Press("<Keyboard>/d");
        Assert.True(StandIn.RunUntil(until, 300));
        StandIn.Release("<Keyboard>/d");
        StandIn.Frame();
    }

    // Clicks the dialogue response with that text once it shows.
    static void Say(string text)
    {
        StandardUIResponseButton b = null;
        Assert.True(StandIn.RunUntil(() => (b = UnityEngine.Object.FindObjectsOfType<StandardUIResponseButton>().FirstOrDefault(r => r.label.text == text)) != null));
        StandIn.Click(b.button.gameObject);
        StandIn.Frame(3);
    }

    // A villager who ordered, at x, talking through its trigger.
    static Transform Villager(string name, float x) =>
        Usable<Transform>(name, t =>
        {
            t.gameObject.AddComponent<DialogueActor>();
            t.GetComponentInChildren<Interactable>(true).gameObject.AddComponent<DialogueSystemTrigger>();
        }, typeof(NPCInteractable), x: x);

    // The village's shop: the tavern's zone (its level as the save restores it) in the village, and the merchant in it, whose
    // stock (not random) follows the zone's level; it buys back resources and blades.
    static VillageMerchant Shop(int level)
    {
        var village = B.Root("Village");
        village.AddComponent<PlayerVillageManager>();
        var zone = B.UI<BuildingZone>(village, "Tavern Zone");
        B.Set(zone, "buildingLevel", level);
        village.SetActive(true);
        ItemQuantityCombo[] Stock(params (string, int)[] items) => items.Select(i => new ItemQuantityCombo(It(i.Item1), i.Item2)).ToArray();
        return Usable<VillageMerchant>("Merchant", m =>
        {
            m.transform.SetParent(zone.transform);
            B.Set(m, "possibleStocksPerLevel", new[] {
                new MerchantVillageStock { possibleItems = Stock(("Misc_Bread", 5), ("Resource_Iron_Ore", 3)) },
                new MerchantVillageStock { levelRequired = 2, possibleItems = Stock(("Misc_Bread", 5), ("Resource_Iron_Ore", 3), ("Misc_Meat_Pie", 2)) } });
            B.Set(m, "randomStock", false);
            m.AcceptingForSale = new System.Collections.Generic.List<Item.ItemType> { Item.ItemType.RESOURCE, Item.ItemType.BLADE };
        });
    }

    // Picks the item in the bag and presses E (to sell, deliver, donate or give it).
    static void Give(string item) { Sel = Held(It(item)).gameObject; Key("<Keyboard>/e"); }
    static Button Confirm => (Button)B.Get(UIManager.Instance.ItemQuantitySelector, "confirmButton");
    static ItemButton Held(Item item) => Bag.PlayerInventory.buttonParent.GetComponentsInChildren<ItemButton>().First(b => b.LinkedItem.itemSO == item);
    static string[] Entries => Bag.MerchantUI.itemsParent.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.name == "itemName").Select(t => t.text).ToArray();

    [Fact] // Job 43
    public void BuyFromAndSellToTheVillageMerchant()
    {
        Village();
        var shop = Shop(2);
        Inv.ChangeCoinAmount(100, false, false);
        Inv.AddItemToPlayerInventory(It("Iron_Sword"), 1, 1);
        Key("<Keyboard>/e");
        Assert.Same(Bag, UIManager.Instance.CurrentWindow);
        Assert.Equal(new[] { "Bread (x5)", "Iron Ore (x3)", "Meat Pie (x2)" }, Entries);

        // Two breads at 10: the first entry is selected, E asks how many, right adds one, confirm pays.
        Key("<Keyboard>/e");
        Key("<Keyboard>/d");
        Assert.Equal("20", ((TextMeshProUGUI)B.Get(UIManager.Instance.ItemQuantitySelector, "price")).text);
        StandIn.Click(Confirm.gameObject);
        StandIn.Frame(3);
        Assert.Equal(80, Inv.CoinAmount);
        Assert.Equal(2, Inv.CheckInventoryForItem(It("Misc_Bread")));
        Assert.Equal("Bread (x3)", Entries[0]);

        // The good sword (60) sells for a quarter more; the merchant stocks it.
        Give("Iron_Sword");
        StandIn.Click(Confirm.gameObject);
        StandIn.Frame(3);
        Assert.Equal(155, Inv.CoinAmount);
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Iron_Sword")));
        Assert.Equal("Iron Sword", Entries[3]);
        Assert.Same(It("Iron_Sword"), shop.ItemsInStock[3].itemSO);
        Key("<Keyboard>/backspace");
        Assert.Null(UIManager.Instance.CurrentWindow);
        Assert.False(Bag.MerchantUI.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void TheMerchantKeepsToTheCoinsTheStockAndWhatItBuys()
    {
        Village();
        var shop = Shop(1);
        Inv.ChangeCoinAmount(15, false, false);
        Inv.AddItemToPlayerInventory(It("Iron_Sword"), 1, -1);
        Key("<Keyboard>/e");
        Assert.Equal(new[] { "Bread (x5)", "Iron Ore (x3)" }, Entries); // below level 2, the first stock

        // Left from one wraps to the whole stock (5 breads, 50 coins): too dear, the window shakes and nothing is bought.
        Key("<Keyboard>/e");
        Key("<Keyboard>/a");
        Assert.Equal("5", ((TextMeshProUGUI)B.Get(UIManager.Instance.ItemQuantitySelector, "quantityText")).text);
        StandIn.Click(Confirm.gameObject);
        StandIn.RunSeconds(1.5f);
        Assert.Equal(UIManager.UIState.SELECTINGQUANTITY, UIManager.Instance.State);
        Assert.Equal((15, 0, 5), (Inv.CoinAmount, Inv.CheckInventoryForItem(It("Misc_Bread")), shop.ItemsInStock[0].stackQuantity));
        // Back on the quantity, right past the stock wraps to one.
        Sel = (GameObject)B.Get(UIManager.Instance.ItemQuantitySelector, "quantitySelector");
        Key("<Keyboard>/d");
        StandIn.Click(Confirm.gameObject);
        StandIn.Frame(3);
        Assert.Equal((5, 1), (Inv.CoinAmount, Inv.CheckInventoryForItem(It("Misc_Bread"))));

        // Bread is not bought back; the poor sword sells for a quarter less (60 - 15).
        Assert.False(Held(It("Misc_Bread")).buttonGroup.interactable);
        Give("Iron_Sword");
        StandIn.Click(Confirm.gameObject);
        StandIn.Frame(3);
        Assert.Equal(50, Inv.CoinAmount);

        // Buying out the iron ore (3 at 4) takes its entry away.
        Sel = Bag.MerchantUI.GetMerchantButton(It("Resource_Iron_Ore")).gameObject;
        Key("<Keyboard>/e");
        Key("<Keyboard>/a");
        StandIn.Click(Confirm.gameObject);
        StandIn.Frame(3);
        Assert.Equal((38, 3), (Inv.CoinAmount, Inv.CheckInventoryForItem(It("Resource_Iron_Ore"))));
        Assert.DoesNotContain(shop.ItemsInStock, i => i.itemSO == It("Resource_Iron_Ore"));
        Assert.Null(Bag.MerchantUI.GetMerchantButton(It("Resource_Iron_Ore")));
        NoErrors();
    }

    // The notice board as the village holds it: the giver, the order generator (its group says "order") and the reward system,
    // offering orders from the villagers' domain; the board's window with its five job notes.
    static NoticeBoardQuestGiver Board(params string[] npcs)
    {
        var village = B.Root("Villagers");
        var domain = village.AddComponent<PlayerQuestDomain>();
        foreach (var npc in npcs) B.UI<QuestEntity>(village, npc).entityType = Resources.Load<EntityType>("NPCs/" + npc);
        village.SetActive(true);
        var board = Usable<NoticeBoardQuestGiver>("Notice Board", b =>
        {
            b.id = new StringField("NoticeBoard");
            var g = b.gameObject.AddComponent<QuestGeneratorEntity>();
            g.domains = new QuestDomain[] { domain };
            g.questGroup = new StringField("Orders");
            b.gameObject.AddComponent<WTIHRewardSystem>();
        }, frames: 0);
        var ui = UIManager.Instance.NoticeBoardUI;
        B.Set(ui, "uiPanel", ui.gameObject.AddComponent<UIPanel>());
        B.Set(ui, "noticeBoardButtons", Enumerable.Range(0, 5).Select(i =>
        {
            var note = B.UI<NoticeBoardButton>(ui.gameObject, "Note " + i);
            note.gameObject.AddComponent<Button>();
            B.Fill(note, 1);
            foreach (var f in new[] { note.headingText, note.quantityRequestedText, note.rewardTitleText, note.coinAmount, note.resourceAmount })
                f.textMeshProUGUI = B.UI<TextMeshProUGUI>(note.gameObject, "Text");
            return note;
        }).ToList());
        return board;
    }

    static void Horizontal(WTIHScroll s) => B.Set(s, "scrollType", Enum.Parse(B.Get(s, "scrollType").GetType(), "HORIZONTAL"));

    // The collector's window as the village's UI holds it: the donation grid's entry template (scrolling sideways), and the
    // reward row (after the bar's two parts) with a coin reward per ten donations; its statics as a new process starts them.
    static RewardButton[] CollectorWindow(params int[] coins)
    {
        CollectorUI.ValidItems.Clear(); CollectorUI.RewardsPicked.Clear(); CollectorUI.ItemsDonated = CollectorUI.TotalRewardsPicked = 0;
        var c = UIManager.Instance.CollectorUI;
        var grid = (ScrollRect)B.Get(c, "itemsDonationScrollView");
        grid.content = B.UI<RectTransform>(grid.gameObject, "Content");
        var entry = (GameObject)B.Get(c, "itemButtonTemplate");
        entry.AddComponent<Button>();
        Horizontal(entry.AddComponent<WTIHScroll>());
        B.Fill(entry.AddComponent<SimpleItemShowcase>(), 0);
        var row = (ScrollRect)B.Get(c, "rewardButtonView");
        var content = row.content = B.UI<RectTransform>(row.gameObject, "Content");
        B.UI<Image>(content.gameObject, "Bar");
        B.UI<Image>(content.gameObject, "Bar Fill");
        return coins.Select(n =>
        {
            var r = B.UI<RewardButton>(content.gameObject, "Reward " + n);
            r.gameObject.AddComponent<Button>().onClick.AddListener(r.PickUpReward);
            Horizontal(r.gameObject.AddComponent<WTIHScroll>());
            B.Set(r, "reward", new ItemQuantityCombo(null, n));
            B.Fill(r, 0);
            return r;
        }).ToArray();
    }

    // A villager that can be handed items (as the scene holds it: body, animator, movement, dialogue actor), at x.
    static T Recipient<T>(string name, float x, Action<T> setup = null) where T : NPCItemRecipient => Usable<T>(name, r =>
    {
        r.gameObject.AddComponent<Animator>().runtimeAnimatorController = B.Set(r, "defaultAnimator", new AnimatorOverrideController { name = name });
        r.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        r.gameObject.AddComponent<BoxCollider2D>();
        r.gameObject.AddComponent<NPCMovementController>();
        r.gameObject.AddComponent<DialogueActor>().spritePortrait = new Sprite { name = name };
        setup?.Invoke(r);
    }, x: x);

    static Quest Order => PlayerController.Instance.QuestJournal.questList.Single();
    static string Hud(Quest q) => QuestStateInfo.GetStateInfo(q.nodeList[1].stateInfoList, QuestNodeState.Active).categorizedContentList[(int)QuestContentCategory.HUD].contentList[0].originalText.value;

    [Fact] // Job 44
    public void TheNoticeBoardOffersGeneratedOrdersToAccept()
    {
        NoticeBoardQuestGiver board = null;
        Village(() => board = Board("BOWIE", "KYLE", "PORGY"));
        Assert.Equal(3, board.questList.Count);
        Key("<Keyboard>/e");
        var ui = UIManager.Instance.NoticeBoardUI;
        Assert.Same(ui, UIManager.Instance.CurrentWindow);
        var notes = ui.GetComponentsInChildren<NoticeBoardButton>();
        Assert.Equal(3, notes.Length);
        // Each note: "Order: <quantity> <item>", the quantity asked and the coins offered, as the quest's labels hold them.
        foreach (var note in notes)
        {
            var q = note.LinkedQuest;
            Assert.Equal("Order: " + q.labels[2].value + " " + It(q.labels[1].value).objectName, note.headingText.text);
            Assert.Equal(("x" + q.labels[2].value, q.labels[3].value), (note.quantityRequestedText.text, note.coinAmount.text));
            Assert.Equal("Orders", q.group.value);
        }

        // Taking the selected note: the order is the player's, active, with its HUD line; the board keeps the other two.
        var taken = notes.First(n => n.gameObject == Sel).LinkedQuest;
        StandIn.Click(Sel);
        StandIn.Frame(3);
        Assert.Same(taken, Order);
        Assert.Equal(QuestState.Active, Order.GetState());
        var (item, n, _) = Asked(Order);
        Assert.Equal($"Forge {n} {item.objectName} for {DialogueLua.GetActorField(Order.labels[0].value, "Display Name").asString}", Hud(Order));
        Assert.Equal(2, board.questList.Count);
        Assert.Equal(2, ui.GetComponentsInChildren<NoticeBoardButton>().Length);
        NoErrors();
    }

    // Job 44 rule: once open orders ask for every item a faction wants, the next order of that faction asks for one again.
    [Fact]
    public void AnOrderRepeatsAnItemOnceOpenOrdersAskForAllItsFactionWants()
    {
        NoticeBoardQuestGiver board = null;
        // Three alchemists; alchemists want two items (Glass_Vial, Damascus_Scalpel).
        Village(() =>
        {
            board = Board("MYRTLE");
            foreach (var name in new[] { "MYRTLE 2", "MYRTLE 3" })
            {
                var twin = UnityEngine.Object.Instantiate(Resources.Load<EntityType>("NPCs/MYRTLE"));
                twin.name = name;
                B.UI<QuestEntity>(GameObject.Find("Villagers"), name).entityType = twin;
            }
        });
        Assert.Equal(3, board.questList.Count);
        Assert.Equal(new[] { "Damascus_Scalpel", "Glass_Vial" }, board.questList.Select(q => q.labels[1].value).Distinct().OrderBy(n => n));
        NoErrors();
    }

    [Fact]
    public void TheBoardOffersAtMostFiveOrdersOnePerVillager()
    {
        NoticeBoardQuestGiver board = null;
        Village(() => board = Board("BOWIE", "KYLE", "PORGY", "MYRTLE", "WADE", "STERN", "GILLY"));
        Assert.Equal(5, board.questList.Count);
        Assert.Equal(5, board.questList.Select(q => q.labels[0].value).Distinct().Count());
        Assert.Equal(5, board.questList.Select(q => q.labels[1].value).Distinct().Count()); // no item asked twice
        NoErrors();
    }

    // Orders taken from a board of these villagers (each note clicked), the board closed.
    void TakeOrders(params string[] npcs)
    {
        Village(() => Board(npcs));
        Key("<Keyboard>/e");
        foreach (var note in UIManager.Instance.NoticeBoardUI.GetComponentsInChildren<NoticeBoardButton>()) StandIn.Click(note.gameObject);
        Key("<Keyboard>/backspace");
        Assert.Equal(npcs.Length, player.QuestJournal.questList.Count);
    }

    static Quest OrderOf(string npc) => PlayerController.Instance.QuestJournal.questList.Single(q => q.labels[0].value == npc);
    static (Item item, int n, int pay) Asked(Quest q) => (It(q.labels[1].value), int.Parse(q.labels[2].value), int.Parse(q.labels[3].value));
    static string Line => DialogueManager.dialogueUI.conversationUIElements.defaultNPCSubtitlePanel.subtitleText.text;
    static void Deliver(int n) { for (int i = 0; i < n; i++) Key("<Keyboard>/equals"); }

    [Fact] // Job 45
    public void DeliveringAnOrderPaysByQualityAndCompletesIt()
    {
        TakeOrders("BOWIE");
        var order = Order;
        var (item, n, pay) = Asked(order);
        Inv.AddItemToPlayerInventory(item, n, 1);
        Villager("BOWIE", 3);
        Walk(() => player.TargetInteract is NPCInteractable);
        Key("<Keyboard>/e");
        Assert.Equal("Is my order ready?", Line);
        Say("Here it is.");
        StandIn.RunSeconds(0.2f);

        // The bag opens for the delivery; the player adds the items one by one (=), then donates them (F).
        Assert.Equal("BOWIE", CustomerDelivery.DeliveringItemTo.name);
        Sel = Held(item).gameObject;
        Deliver(n);
        Assert.Equal(item.objectName + " (" + n + "/" + n + ")", Bag.DeliverablesParent.GetComponentsInChildren<TextMeshProUGUI>().Last().text);
        Key("<Keyboard>/f");
        Assert.Equal(QuestState.Successful, order.GetState());
        Assert.Equal(pay + Mathf.RoundToInt(pay * .25f), Inv.CoinAmount);
        Assert.Equal(0, Inv.CheckInventoryForItem(item));
        Assert.Equal(1, DialogueLua.GetVariable("OrdersCompleted").asInt);
        Assert.Empty(player.QuestJournal.questList);
        StandIn.RunSeconds(1);
        Assert.Equal("Thank you, smith!", Line);
        NoErrors();
    }

    [Fact]
    public void AnOrderIsReturnedOnlyWhenAllOfItIsThereAndPoorItemsPayLess()
    {
        TakeOrders("BOWIE", "KYLE");
        var (item, n, pay) = Asked(OrderOf("KYLE"));
        var bowie = OrderOf("BOWIE");
        Inv.AddItemToPlayerInventory(Asked(bowie).item, Asked(bowie).n);
        Inv.AddItemToPlayerInventory(item, n - 1, -1);
        Assert.Same(bowie, player.CanReturnGeneratedQuest("BOWIE"));
        Assert.Null(player.CanReturnGeneratedQuest("KYLE")); // one short

        // Bowie's order, returned by the dialogue's ReturnGeneratedQuest: it pays what it offered.
        Villager("BOWIE", 3);
        Walk(() => player.TargetInteract is NPCInteractable);
        Key("<Keyboard>/e");
        Lua.Run("ReturnGeneratedQuest()");
        Assert.Equal((QuestState.Successful, Asked(bowie).pay), (bowie.GetState(), Inv.CoinAmount));
        Say("Not yet.");
        Assert.True(StandIn.RunUntil(() => !DialogueManager.isConversationActive));

        // Kyle's: a selection short of the order donates nothing; the poor items pay a quarter less.
        Inv.AddItemToPlayerInventory(item, 1, -1);
        var kyle = Villager("KYLE", 6).GetComponentInChildren<NPCInteractable>();
        Walk(() => player.TargetInteract == kyle);
        Key("<Keyboard>/e");
        Say("Here it is.");
        StandIn.RunSeconds(0.2f);
        Sel = Held(item).gameObject;
        Deliver(n - 1);
        Key("<Keyboard>/f");
        Assert.Equal((QuestState.Active, n), (OrderOf("KYLE").GetState(), Inv.CheckInventoryForItem(item)));
        Deliver(1);
        Key("<Keyboard>/f");
        Assert.Equal(Asked(bowie).pay + pay - Mathf.RoundToInt(pay * .25f), Inv.CoinAmount);
        Assert.Equal(0, Inv.CheckInventoryForItem(item));
        NoErrors();
    }

    [Fact] // Job 46
    public void TheDeliveryBoxDeliversEveryOrderForAFee()
    {
        TakeOrders("BOWIE", "PORGY");
        var orders = player.QuestJournal.questList.ToList();
        int total = orders.Sum(q => int.Parse(q.labels[3].value)), fee = total / 10;
        foreach (var q in orders) Inv.AddItemToPlayerInventory(It(q.labels[1].value), int.Parse(q.labels[2].value));
        var box = Usable<DeliveryBox>("Delivery Box", b =>
        {
            b.gameObject.AddComponent<DialogueActor>().actor = "SNEAKY BOB";
            b.gameObject.AddComponent<DialogueSystemTrigger>().conversation = "Delivery_Box";
        }, x: 3);
        Walk(() => player.TargetInteract != null && player.TargetInteract.transform.parent == box.transform);
        Key("<Keyboard>/e");
        StandIn.RunSeconds(1);
        Assert.Equal("I'll take 2 orders to their buyers. My fee: " + fee + " coins.", Line);
        Say("Deliver them.");
        Assert.All(orders, q => Assert.Equal(QuestState.Successful, q.GetState()));
        Assert.All(orders, q => Assert.Equal(0, Inv.CheckInventoryForItem(q.labels[1].value)));
        Assert.Equal(total - fee, Inv.CoinAmount);
        // With nothing left to deliver the box can't be used.
        Assert.True(StandIn.RunUntil(() => !DialogueManager.isConversationActive));
        Key("<Keyboard>/e");
        Assert.False(DialogueManager.isConversationActive);
        Assert.Equal(2, DialogueLua.GetVariable("OrdersCompleted").asInt);
        NoErrors();
    }

    static readonly string[] Donations = { "Iron_Axe", "Iron_Pickaxe", "Iron_Hammer", "Iron_Knife", "Iron_Sword", "Iron_Spatula", "Iron_Horseshoe", "Iron_Fishing_Hook", "Iron_Lantern", "Iron_Scythe" };

    [Fact] // Job 47
    public void TheCollectorRewardsEveryTenDonations()
    {
        Village();
        var rewards = CollectorWindow(100, 250);
        Usable<CollectorAltar>("Collector Altar");
        foreach (var it in Donations) Inv.AddItemToPlayerInventory(It(it), 1, 1);
        Key("<Keyboard>/e");
        var c = UIManager.Instance.CollectorUI;
        Assert.Same(c, UIManager.Instance.CurrentWindow);
        Assert.Equal(26, ((ScrollRect)B.Get(c, "itemsDonationScrollView")).content.childCount);
        Assert.Equal("Donate 10 more items for the next reward.", ((TextMeshProUGUI)B.Get(c, "descriptionText")).text);
        // Nine donations: the first reward is still out of reach.
        foreach (var it in Donations.Take(9)) Give(it);
        StandIn.Click(rewards[0].gameObject);
        Assert.Equal((0, false), (Inv.CoinAmount, rewards[0].Interactable));
        Give(Donations[9]);
        Assert.Equal("10 items donated", ((TextMeshProUGUI)B.Get(c, "itemsCountText")).text);
        Assert.Equal((true, false), (rewards[0].Interactable, rewards[1].Interactable));
        StandIn.Click(rewards[0].gameObject);
        Assert.Equal(100, Inv.CoinAmount);
        Assert.True(rewards[0].Collected);
        Assert.Equal(new[] { 0 }, CollectorUI.RewardsPicked);
        Key("<Keyboard>/backspace");
        StandIn.RunSeconds(1);
        Assert.Null(UIManager.Instance.CurrentWindow);
        Assert.All(Donations, it => Assert.Equal(0, Inv.CheckInventoryForItem(it)));
        Assert.True(It("Iron_Axe").donatedToCollector);
        NoErrors();
    }

    [Fact]
    public void TheCollectorTakesEachItemOnceAndNoWornOutTools()
    {
        Village();
        CollectorWindow(100);
        Usable<CollectorAltar>("Collector Altar");
        Inv.AddItemToPlayerInventory(It("Iron_Lantern"), 2);
        Inv.AddItemToPlayerInventory(It("Iron_Axe"), 1, 0);
        Inv.AddItemToPlayerInventory(It("Misc_Bread"), 1);
        Key("<Keyboard>/e");
        Assert.False(Held(It("Iron_Axe")).buttonGroup.interactable); // a tool of no quality left
        Assert.False(Held(It("Misc_Bread")).buttonGroup.interactable);
        Give("Iron_Lantern");
        Give("Iron_Lantern");
        Assert.Equal((1, 1), (CollectorUI.ItemsDonated, Inv.CheckInventoryForItem(It("Iron_Lantern"))));
        NoErrors();
    }

    [Fact] // Job 48
    public void GiveTheOxSomethingToWear()
    {
        Village();
        var ox = Recipient<OxCustomization>("OX", 2);
        foreach (var it in new[] { "Misc_Ox_Straw_Hat", "Misc_Ox_Flower_Crown", "Misc_Bread" }) Inv.AddItemToPlayerInventory(It(it), 1);
        // The ox's dialogue calls GiveItemOX: the bag opens, only what the ox can wear is offered.
        Lua.Run("GiveItemOX()");
        StandIn.RunSeconds(0.2f);
        Assert.Same(ox, NPCItemRecipient.InteractingWith);
        Assert.Equal((false, true), (Held(It("Misc_Bread")).buttonGroup.interactable, Held(It("Misc_Ox_Straw_Hat")).buttonGroup.interactable));
        Give("Misc_Ox_Straw_Hat");
        Assert.Null(UIManager.Instance.CurrentWindow);
        Assert.Equal(("Straw_Hat", "OX_Straw_Hat", 0), (ox.GetComponent<Animator>().runtimeAnimatorController.name, ox.GetComponent<DialogueActor>().spritePortrait.name, Inv.CheckInventoryForItem(It("Misc_Ox_Straw_Hat"))));
        // The crown next: the hat comes back.
        Lua.Run("GiveItemOX()");
        StandIn.RunSeconds(0.2f);
        Give("Misc_Ox_Flower_Crown");
        Assert.Equal(("Flower_Crown", 1, 0), (ox.GetComponent<Animator>().runtimeAnimatorController.name, Inv.CheckInventoryForItem(It("Misc_Ox_Straw_Hat")), Inv.CheckInventoryForItem(It("Misc_Ox_Flower_Crown"))));
        NoErrors();
    }

    [Fact]
    public void WadeTheYetiAndAnOfferingTableTakeOnlyTheirGifts()
    {
        MultiItemRecipient table = null;
        Village(() => table = Usable<MultiItemRecipient>("Offering Table", r =>
        {
            B.Set(r, "requiredItems", new[] { "Misc_Bread", "Misc_Red_Banana" }.Select(It).ToList());
            var places = B.Set(r, "correspondingWorldSprite", (Transform)B.UI<RectTransform>(r.gameObject, "Places"));
            foreach (var n in new[] { "Bread", "Banana" }) B.UI<SpriteRenderer>(places.gameObject, n).gameObject.SetActive(false);
            B.Set(r, "reward", It("Potion_Home"));
        }, frames: 0, x: 2));
        foreach (var it in new[] { "Misc_Figure_Head_Dragon", "Misc_Figure_Head_Mermaid", "Misc_Hawaiian_Shirt", "Misc_Bread", "Misc_Bread", "Misc_Red_Banana" }) Inv.AddItemToPlayerInventory(It(it), 1);

        // An offering table asking for bread and a banana: each lights its place; both give the reward.
        Walk(() => player.TargetInteract != null && player.TargetInteract.transform.parent == table.transform);
        Key("<Keyboard>/e");
        Assert.False(Held(It("Misc_Figure_Head_Dragon")).buttonGroup.interactable);
        Give("Misc_Bread");
        Assert.False(table.Solved);
        Assert.True(table.transform.Find("Places/Bread").gameObject.activeSelf);
        Key("<Keyboard>/e");
        Give("Misc_Red_Banana");
        Assert.True(table.Solved);
        Assert.Equal((1, 0, 1), (Inv.CheckInventoryForItem(It("Misc_Bread")), Inv.CheckInventoryForItem(It("Misc_Red_Banana")), Inv.CheckInventoryForItem(It("Potion_Home"))));

        Recipient<WadeFigureHeadRecipient>("WADE", 4, r => B.Set(r, "figureHeads", new[] { "Misc_Figure_Head_Dragon", "Misc_Figure_Head_Mermaid" }.Select(It).ToList()));
        var yeti = Recipient<YetiCustomization>("YETI", 6, r =>
        {
            B.Set(r, "yetiActor", r.GetComponent<DialogueActor>());
            B.Set(r, "gifts", new[] { "Misc_Hawaiian_Shirt", "Misc_Wool_Scarf" }.Select(It).ToList());
            B.Set(r, "hawaiianShirtAnimator", new AnimatorOverrideController { name = "Yeti_Hawaiian" });
            B.Set(r, "hawaiianPortrait", new Sprite { name = "YETI_Hawaiian" });
        });

        // Wade takes figure heads only; a second one gives the first back.
        Lua.Run("GiveItemWADE()");
        StandIn.RunSeconds(0.2f);
        Assert.Equal((false, false, true), (Held(It("Misc_Bread")).buttonGroup.interactable, Held(It("Misc_Hawaiian_Shirt")).buttonGroup.interactable, Held(It("Misc_Figure_Head_Dragon")).buttonGroup.interactable));
        Give("Misc_Figure_Head_Dragon");
        Lua.Run("GiveItemWADE()");
        StandIn.RunSeconds(0.2f);
        Give("Misc_Figure_Head_Mermaid");
        Assert.Equal((1, 0), (Inv.CheckInventoryForItem(It("Misc_Figure_Head_Dragon")), Inv.CheckInventoryForItem(It("Misc_Figure_Head_Mermaid"))));

        // The yeti wears the Hawaiian shirt (animator and portrait) and keeps nothing to give back.
        Lua.Run("GiveItemYETI()");
        StandIn.RunSeconds(0.2f);
        Assert.False(Held(It("Misc_Figure_Head_Dragon")).buttonGroup.interactable);
        Give("Misc_Hawaiian_Shirt");
        Assert.Equal(("Yeti_Hawaiian", "YETI_Hawaiian", 0), (yeti.GetComponent<Animator>().runtimeAnimatorController.name, yeti.GetComponent<DialogueActor>().spritePortrait.name, Inv.CheckInventoryForItem(It("Misc_Hawaiian_Shirt"))));
        Assert.Contains("\"holdingItem\":-1", yeti.RecordData());
        NoErrors();
    }
}
