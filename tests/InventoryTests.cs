// Jobs 30–35 (group F, inventory and storage): the inventory grid, using items, chests, wardrobe, bank and mailbox.
using System.Linq;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using B = SceneBuilder;

public class InventoryTests : GameFixture
{
    static StorageUI Bag => UIManager.Instance.StorageUI;
    static ItemButton At(StorageManager s, int x, int y) => s.buttonParent.GetComponentsInChildren<ItemButton>().FirstOrDefault(b => b.GridPos == new Vector2(x, y));

    // Each in-game scene holds the player (its input object with UIInputController) and the storage UI's prefabs and templates.
    public InventoryTests()
    {
        Boot();
        StandIn.BuildScene = n => { B.Build(n); if (n != "StartMenu") { Scenes.Player(); Scenes.Ground(16); } };
        StandIn.Frame(3);
    }

    // A new game, started in the village.
    static void NewGame()
    {
        PixelCrushers.SaveSystem.RestartGame("PlayerVillage");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerVillage"));
        StandIn.RunSeconds(1);
    }

    static Transform Footer => ((GameObject)B.Get(UIManager.Instance.ModalWindow, "footer")).transform;

    static void Key(string k, int frames = 3) { StandIn.Tap("<Keyboard>/" + k); StandIn.Frame(frames); }
    static void Point(StorageManager s, int x, int y) { StandIn.PointAt(null); StandIn.PointAt(At(s, x, y).gameObject); }
    static void Pick(StorageManager s, int x, int y) { Point(s, x, y); Key("e"); }
    // Opens the bag (Cancel) or the targeted storage (interact); the first time, the help window shows over it and Cancel closes it.
    static void Open(string key = "backspace") { Key(key, 10); if (UIManager.Instance.CurrentWindow is HelpWindow) { Key("backspace"); StandIn.RunSeconds(1); } }

    static SelectorSimpleQuantity Selector => UIManager.Instance.SimpleQuantitySelector;
    static string Shown(Component c, string field) => ((TextMeshProUGUI)B.Get(c, field)).text;
    static void Confirm() { StandIn.Click(((Button)B.Get(Selector, "confirmButton")).gameObject); StandIn.RunSeconds(1); }

    static string ModalText => Shown(UIManager.Instance.ModalWindow, "verticalText");
    static string[] Choices => Footer.Cast<Transform>().Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();
    static void Choose(int i) { StandIn.Click(Footer.GetChild(i).gameObject); StandIn.RunSeconds(1); }

    // Job 30: the bag opens on Cancel; moving, swapping, stacking and destroying there is what the inventory holds once it closes.
    [Fact]
    public void InventoryGridMovesSwapsStacksAndDestroys()
    {
        NewGame();
        Item ore = It("Resource_Iron_Ore"), bread = It("Misc_Bread"), wood = It("Resource_Wood");
        Inv.AddItemToPlayerInventory(ore, 25);
        Inv.RemoveItemFromPlayerInventory(ore, 10);
        Inv.AddItemToPlayerInventory(bread, 3);
        Inv.AddItemToPlayerInventory(wood, 2);
        Open();
        var grid = Bag.PlayerInventory;
        Assert.Same(Bag, UIManager.Instance.CurrentWindow);
        Assert.Equal(4, grid.buttonParent.childCount);

        Pick(grid, 3, 0); // the wood, one slot right
        Assert.Equal(UIManager.UIState.HOLDINGITEM, UIManager.Instance.State);
        Key("d"); Key("e");
        Assert.Equal(wood, At(grid, 4, 0).LinkedItem.itemSO);
        Pick(grid, 1, 0); // the 5 ore onto the wood: they trade places, the wood in hand
        Key("d"); Key("d"); Key("d"); Key("e");
        Assert.Equal(ore, At(grid, 4, 0).LinkedItem.itemSO);
        Assert.Same(wood, StorageUI.ItemHeld.LinkedItem.itemSO);
        Key("a"); Key("e");
        Pick(grid, 4, 0); // the 5 ore onto the 10: one stack of 15
        Key("a"); Key("a"); Key("a"); Key("a"); Key("e");
        Assert.Null(StorageUI.ItemHeld);
        Assert.Equal(UIManager.UIState.UI, UIManager.Instance.State);

        // Destroying is refused until the player is back from gathering with Drystan; then it asks first.
        Point(grid, 2, 0);
        Key("r");
        Assert.False(UIManager.Instance.ModalWindow.gameObject.activeSelf);
        PixelCrushers.QuestMachine.QuestMachine.GiveQuestToQuester(Resources.Load<PixelCrushers.QuestMachine.Quest>("Quests/GatheringResources"), "");
        PixelCrushers.MessageSystem.SendMessage(null, "Returned", "Drystan");
        Key("r");
        Assert.Equal("Destroy 3 Bread for good?", ModalText);
        Choose(0);
        Key("backspace");

        Assert.Null(UIManager.Instance.CurrentWindow);
        Assert.Equal(new[] { "Resource_Iron_Ore 15 (0.00, 0.00)", "Resource_Wood 2 (3.00, 0.00)" },
            Inv.ItemsInInventory.Select(i => i.itemSO.name + " " + i.stackQuantity + " " + i.gridPos).OrderBy(n => n));
        Assert.Equal(15, Inv.PlayerInventoryGrid[0, 0].LinkedItem.stackQuantity);
        Assert.Null(Inv.PlayerInventoryGrid[0, 2]);
        Assert.Equal(0, Inv.CheckInventoryForItem(bread));
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 31: food restores energy, a purse pays out, a schematic teaches its recipe, a teleport potion takes the player to its village.
    [Fact]
    public void UsingItemsEatsOpensReadsAndDrinks()
    {
        NewGame();
        var stats = GameManager.Instance.PlayerStats;
        stats.SpendEnergy(50, false);
        foreach (var (n, q) in new[] { ("Misc_Bread", 2), ("Coin_Purse", 2), ("Recipe_Assembly_Iron_Sword", 1), ("Potion_Lumberjack", 2) }) Inv.AddItemToPlayerInventory(It(n), q);
        Open();
        var grid = Bag.PlayerInventory;
        float energy = stats.Energy.CurrentEnergy;
        Pick(grid, 0, 0);
        Assert.Equal(energy + 30, stats.Energy.CurrentEnergy);
        Pick(grid, 1, 0);
        Assert.Equal(50, Inv.CoinAmount);
        Pick(grid, 2, 0);
        StandIn.RunSeconds(1);
        var reader = UIManager.Instance.RecipeReader;
        Assert.Same(reader, UIManager.Instance.CurrentWindow);
        Assert.Equal("Iron Sword", Shown(reader, "titleText"));
        Assert.Equal(3, ((Transform)B.Get(reader, "itemsParent")).childCount);
        Assert.True(It("Iron_Sword").Discovered);
        Key("backspace");
        StandIn.RunSeconds(1);
        Assert.Same(Bag, UIManager.Instance.CurrentWindow);
        Assert.Equal(new[] { 1, 1, 2 }, grid.buttonParent.GetComponentsInChildren<ItemButton>().OrderBy(b => b.GridPos.x).Select(b => b.LinkedItem.stackQuantity));

        Pick(grid, 3, 0);
        Assert.Equal("Drink the Potion Lumberjack?", ModalText);
        StandIn.Click(Footer.GetChild(0).gameObject);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "LumberjacksVillage"));
        Assert.Equal(1, Inv.CheckInventoryForItem(It("Potion_Lumberjack")));
        Assert.Equal(new Vector3Int(14, 1, 0), MapCacheManipulation.OverridenPlayerPos);
        Assert.Empty(StandIn.Exceptions);
    }

    // Something with an animator that the player stands at and targets.
    static T Usable<T>(System.Action<T> setup = null) where T : Component
    {
        var t = Scenes.Usable<T>(typeof(T).Name, 0, u => { u.gameObject.AddComponent<Animator>(); setup?.Invoke(u); });
        Assert.Same(t.GetComponentInChildren<Interactable>(), PlayerController.Instance.TargetInteract);
        return t;
    }

    static SecondaryStorage Chest(StorageManager.StorageType type, params ItemObject[] inside) => Usable<SecondaryStorage>(c => { c.type = type; c.ItemsInside.AddRange(inside); });

    static string[] Names(System.Collections.Generic.IEnumerable<ItemObject> items) => items.Select(i => i.itemSO.name + " " + i.stackQuantity).OrderBy(n => n).ToArray();

    // Job 32: a chest opens beside the bag; items go across by a quick swap and by carrying them over the edge, and each side keeps what it got.
    [Fact]
    public void ChestOpensBesideTheBagAndKeepsWhatIsPutIn()
    {
        NewGame();
        var stats = GameManager.Instance.PlayerStats;
        Inv.AddItemToPlayerInventory(It("Resource_Iron_Ore"), 10);
        Inv.AddItemToPlayerInventory(It("Misc_Bread"), 2);
        var chest = Chest(StorageManager.StorageType.CHEST, new ItemObject(It("Resource_Iron_Ingot"), 3));
        Open("e");
        var pane = Bag.SecondaryStorage;
        Assert.Same(Bag, UIManager.Instance.CurrentWindow);
        Assert.True(chest.GetComponent<Animator>().GetBool("IsOpen"));
        Assert.Equal(1, pane.buttonParent.childCount);

        Point(Bag.PlayerInventory, 0, 0);
        Key("q"); // the ore across
        Assert.Equal(2, pane.buttonParent.childCount);
        Pick(pane, 0, 0); // the ingots carried right, over the chest's edge into the bag
        for (int i = 0; i < 5; i++) Key("d");
        Key("e");
        Assert.Equal(It("Resource_Iron_Ingot"), At(Bag.PlayerInventory, 0, 0).LinkedItem.itemSO);
        // Food isn't eaten while a chest is open: it is only picked up.
        float energy = stats.Energy.CurrentEnergy;
        Pick(Bag.PlayerInventory, 1, 0);
        Assert.Equal(UIManager.UIState.HOLDINGITEM, UIManager.Instance.State);
        Assert.Equal(energy, stats.Energy.CurrentEnergy);
        Key("e");
        Key("backspace");

        Assert.Null(UIManager.Instance.CurrentWindow);
        Assert.False(chest.GetComponent<Animator>().GetBool("IsOpen"));
        Assert.Equal(new[] { "Resource_Iron_Ore 10" }, Names(chest.ItemsInside));
        Assert.Equal(new[] { "Misc_Bread 2", "Resource_Iron_Ingot 3" }, Names(Inv.ItemsInInventory));
        // Holding the swap key puts the whole bag in.
        Open("e");
        Point(Bag.PlayerInventory, 1, 0);
        StandIn.Press("<Keyboard>/q");
        StandIn.RunSeconds(0.6f);
        StandIn.Release("<Keyboard>/q");
        Key("backspace");
        Assert.Empty(Inv.ItemsInInventory);
        Assert.Equal(new[] { "Misc_Bread 2", "Resource_Iron_Ingot 3", "Resource_Iron_Ore 10" }, Names(chest.ItemsInside));
        // Ingots of another quality go across as a stack of their own.
        Inv.AddItemToPlayerInventory(It("Resource_Iron_Ingot"), 2, qualityIndex: 1);
        Open("e");
        Point(Bag.PlayerInventory, 0, 0);
        Key("q");
        Key("backspace");
        Assert.Equal(new[] { (0, 3), (1, 2) }, chest.ItemsInside.Where(i => i.itemSO == It("Resource_Iron_Ingot")).Select(i => (i.qualityIndex, i.stackQuantity)).OrderBy(q => q));
        // An enchanted, worn sword goes across as worn as it was.
        Inv.AddItemToPlayerInventory(It("Iron_Sword"), 1, 0, 50, true);
        Open("e");
        Point(Bag.PlayerInventory, 0, 0);
        Key("q");
        Key("backspace");
        var sword = chest.ItemsInside.Single(i => i.itemSO == It("Iron_Sword"));
        Assert.Equal((50f, It("Iron_Sword").baseDurability * 1.15f), (sword.durability, sword.maxDurability));
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 33: the wardrobe takes a chosen amount from the bag and gives amounts back, never more than it holds.
    [Fact]
    public void WardrobeDepositsAndWithdrawsAmounts()
    {
        NewGame();
        Item ore = It("Resource_Iron_Ore"), shirt = It("Misc_Hawaiian_Shirt");
        Inv.AddItemToPlayerInventory(ore, 10);
        var wardrobe = Chest(StorageManager.StorageType.UNLIMITED, new ItemObject(shirt));
        Open("e");
        var pane = (UnlimitedStorageManager)Bag.SecondaryStorage;
        UnlimitedItemButton Entry(Item i) => pane.buttonParent.GetComponentsInChildren<UnlimitedItemButton>().FirstOrDefault(b => b.LinkedItem.itemSO == i);

        Pick(Bag.PlayerInventory, 0, 0);
        Assert.Same(Selector, UIManager.Instance.CurrentWindow);
        Assert.Equal("How many to deposit?", Shown(Selector, "mainText"));
        Key("d"); Key("d");
        Assert.Equal("3", Shown(Selector, "quantityText"));
        Confirm();
        Assert.Equal("Iron Ore (x3)", Shown(Entry(ore), "itemName"));
        Assert.Equal(7, Inv.CheckInventoryForItem(ore));

        StandIn.PointAt(Entry(shirt).gameObject);
        Key("e"); // a single one comes out at once
        StandIn.PointAt(Entry(ore).gameObject);
        Key("e");
        Key("a"); // below one wraps round to all there is; past all there is wraps to one
        Assert.Equal("3", Shown(Selector, "quantityText"));
        Key("d");
        Assert.Equal("1", Shown(Selector, "quantityText"));
        Key("a");
        Confirm();
        Assert.Equal(0, pane.buttonParent.childCount);
        Assert.True(((Component)B.Get(pane, "noItemsText")).gameObject.activeSelf);
        Key("backspace");

        Assert.Empty(wardrobe.ItemsInside);
        Assert.Equal(new[] { "Misc_Hawaiian_Shirt 1", "Resource_Iron_Ore 10" }, Names(Inv.ItemsInInventory));
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 34: the bank offers to deposit what is carried and to withdraw what it holds, an amount at most what there is.
    [Fact]
    public void BankDepositsAndWithdrawsCoins()
    {
        NewGame();
        Lua.Run("AddCoin(100)");
        var bank = Usable<PlayerBank>();
        Key("e");
        Assert.Equal("You have 0 coins in the bank.", ModalText);
        Assert.Equal(new[] { "Deposit", "Cancel" }, Choices);
        Choose(0);
        Assert.Equal("How many coins to deposit? You carry 100, the bank holds 0.", Shown(Selector, "mainText"));
        Key("a"); Key("a"); // down from one wraps round to all that is carried
        Assert.Equal("99", Shown(Selector, "quantityText"));
        Confirm();
        Assert.Equal(1, Inv.CoinAmount);

        Key("e");
        Assert.Equal("You have 99 coins in the bank.", ModalText);
        Assert.Equal(new[] { "Deposit", "Withdraw", "Cancel" }, Choices);
        Choose(1);
        Key("d"); Key("d");
        Confirm();
        Assert.Equal(4, Inv.CoinAmount);
        Assert.Contains("\"coinsInBank\":96", bank.RecordData());
        Assert.Equal(UIManager.UIState.NONE, UIManager.Instance.State);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 35: what a full bag can't take goes to the mailbox, which keeps it until there is room.
    [Fact]
    public void MailboxHoldsWhatDoesNotFitUntilCollected()
    {
        NewGame();
        Lua.Run("AddItem('Resource_Iron_Ore', 485)"); // 24 stacks of 20 fill the bag
        Assert.Equal(480, Inv.CheckInventoryForItem(It("Resource_Iron_Ore")));
        Assert.True(((GameObject)B.Get(UIManager.Instance.InSceneHUD, "mailboxFullIcon")).activeSelf);
        var mailbox = Usable<Mailbox>(m => B.Set(m, "indicator", B.UI<SpriteRenderer>(m.gameObject, "Indicator").gameObject));
        var indicator = (GameObject)B.Get(mailbox, "indicator");
        Assert.True(indicator.activeSelf);
        Inv.SaveInventoryData(); // what a save holds
        Assert.Contains("\"mailItemName\":[\"Resource_Iron_Ore\"],\"mailItemQuantity\":[5]", Inv.RecordData());
        Key("e"); // no room yet: the mail stays
        Assert.Single(Mailbox.MailQueue);
        Assert.True(StandIn.RunUntil(() => WorldUIManager.Instance.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == "Your inventory is full!")));
        Lua.Run("RemoveItem('Resource_Iron_Ore', 20)");
        Key("e");
        Assert.Empty(Mailbox.MailQueue);
        Assert.Equal(465, Inv.CheckInventoryForItem(It("Resource_Iron_Ore")));
        Assert.False(indicator.activeSelf);
        Assert.False(((GameObject)B.Get(UIManager.Instance.InSceneHUD, "mailboxFullIcon")).activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    static bool Alerted(string text) => StandIn.RunUntil(() => WorldUIManager.Instance.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == text));

    // What storage refuses: a key-locked chest without its key (the key is used up once it opens), more than a chest has room for, a wardrobe withdrawal the bag has no room for.
    [Fact]
    public void StorageRefusesALockedChestAndWhatThereIsNoRoomFor()
    {
        NewGame();
        var chest = Usable<SecondaryStorage>(c => { c.type = StorageManager.StorageType.CHEST; var l = c.gameObject.AddComponent<Lock>(); B.Set(l, "lockType", LockType.KEY); l.requiredKey = It("Misc_Chest_Key"); });
        Key("e");
        Assert.True(Alerted("You need a key for this."));
        Assert.Null(UIManager.Instance.CurrentWindow);
        Lua.Run("AddItem('Misc_Chest_Key', 1)");
        Open("e");
        Assert.Same(chest, Bag.SecondaryStorage.storageOwner);
        Assert.Equal(LockType.NONE, chest.LinkedLock.LockType);
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Misc_Chest_Key")));
        Key("backspace");

        Lua.Run("AddItem('Resource_Iron_Ore', 480)");
        Open("e");
        Point(Bag.PlayerInventory, 0, 0);
        StandIn.Press("<Keyboard>/q"); // the bag's ore can't go into the chest either: it holds 20 stacks
        StandIn.RunSeconds(0.6f);
        StandIn.Release("<Keyboard>/q");
        Key("backspace");
        Assert.Equal(20, chest.ItemsInside.Count);
        Assert.Equal(80, Inv.CheckInventoryForItem(It("Resource_Iron_Ore")));

        Lua.Run("AddItem('Resource_Iron_Ore', 400)");
        var wardrobe = Chest(StorageManager.StorageType.UNLIMITED, new ItemObject(It("Misc_Hawaiian_Shirt")));
        Open("e");
        StandIn.PointAt(Bag.SecondaryStorage.buttonParent.GetChild(0).gameObject);
        Key("e"); // the bag is full: the shirt stays
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Misc_Hawaiian_Shirt")));
        Lua.Run("RemoveItem('Resource_Iron_Ore', 20)");
        Key("e");
        Key("backspace");
        Assert.Empty(wardrobe.ItemsInside);
        Assert.Equal(1, Inv.CheckInventoryForItem(It("Misc_Hawaiian_Shirt")));
        Assert.Empty(StandIn.Exceptions);
    }
}
