// Jobs 36–42 (group G, crafting stations): anvil, grindstone, smelter, assembly table, the shared station flow, the alembic, the mage.
using System.Linq;
using TMPro;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using B = SceneBuilder;

public class CraftingTests : GameFixture
{
    readonly ITestOutputHelper o;
    public CraftingTests(ITestOutputHelper o) { this.o = o; }

    PlayerController player;
    static CraftingManager Crafting => UIManager.Instance.CraftingUI;
    static GameObject Sel => EventSystem.current.currentSelectedGameObject;
    static float Energy => GameManager.Instance.PlayerStats.Energy.CurrentEnergy;

    // Boot, then load a side-view scene (the village by default) holding the player (input, controller, minigame controller,
    // quest journal, UI input) on its ground, and the objects given; the UI's modal buttons and inventory prefabs as the scene has them.
    void Village(string scene = "PlayerVillage", System.Action objects = null)
    {
        Boot();
        StandIn.Frame(3);
        StandIn.BuildScene = n => { B.Build(n); if (n != "StartMenu") { player = Scenes.Player(); Scenes.Ground(40); objects?.Invoke(); } };
        SceneHandler.Load(scene);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == scene && player != null));
        StandIn.Frame(2);
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        // A player who has used the stations and the bag before: their first-time help does not show again.
        TutorialTracker.HasUsedAnvil = TutorialTracker.HasUsedGrindstone = TutorialTracker.HasUsedSmelter = TutorialTracker.HasUsedAssembly = true;
        DialogueLua.SetVariable("HasOpenedInventory", true);
        StandIn.Exceptions.Clear();
    }

    void Log() { foreach (var e in StandIn.Exceptions) o.WriteLine(e.ToString()); }

    // A world station: the usable object (tagged as the scene tags it), its player position and minigame UI, an interactable where the player stands.
    static GameObject World(string name, string tag = "Minigame", GameObject parent = null)
    {
        var go = Usable(name, parent);
        go.tag = tag;
        go.AddComponent<Animator>();
        B.UI<RectTransform>(go, "Player Position");
        B.UI<RectTransform>(go, "Minigame UI").gameObject.SetActive(false);
        return go;
    }

    // A usable object in the world: its art and an interactable the player targets when standing at it.
    static GameObject Usable(string name, GameObject parent = null, float x = 0)
    {
        var go = parent == null ? B.Root(name) : B.UI<RectTransform>(parent, name).gameObject;
        go.transform.position = new Vector3(x, 0);
        go.AddComponent<SpriteRenderer>();
        var it = B.UI<Interactable>(go, "Interactable");
        it.InteractionButton = B.UI<RectTransform>(it.gameObject, "Button").gameObject;
        it.OtherIndicators = B.UI<QuestIndicatorUI>(it.gameObject, "Indicators");
        it.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        it.gameObject.layer = LayerMask.NameToLayer("Usable");
        return go;
    }

    // The minigame on a world station, its UI and player position as the scene links them.
    static T Game<T>(GameObject go) where T : Minigame
    {
        var m = go.AddComponent<T>();
        B.Set(m, "minigameUI", go.transform.Find("Minigame UI").gameObject);
        B.Set(m, "playerPosition", go.transform.Find("Player Position"));
        return m;
    }

    // A station screen under the crafting UI, closed, with its craft buttons (start, skip) and texts.
    static T Screen<T>(string name) where T : CraftingStationUI
    {
        var go = B.UI<RectTransform>(Crafting.gameObject, name).gameObject;
        go.SetActive(false);
        var ui = go.AddComponent<T>();
        var buttons = B.Set(ui, "craftButtons", B.UI<CanvasGroup>(go, "Craft Buttons"));
        var start = B.Set(ui, "startButton", B.UI<Button>(buttons.gameObject, "Start"));
        start.gameObject.AddComponent<WTIHButtonStartCrafting>();
        B.Set(ui, "craftButtonText", B.UI<TextMeshProUGUI>(start.gameObject, "Text"));
        var skip = B.Set(ui, "skipButton", B.UI<Button>(buttons.gameObject, "Skip"));
        skip.gameObject.AddComponent<WTIHButtonSkipCrafting>();
        skip.onClick.AddListener(ui.SkipMinigame);
        B.Set(ui, "skipButtonText", B.UI<TextMeshProUGUI>(skip.gameObject, "Text"));
        return ui;
    }

    static Image[] Images(GameObject parent, string name, int n) => Enumerable.Range(0, n).Select(i => B.UI<Image>(parent, name + " " + i)).ToArray();

    // The anvil: its hammer minigame in the forge and its design screen.
    AnvilMinigame Anvil()
    {
        var go = World("Anvil");
        go.AddComponent<Cinemachine.CinemachineImpulseSource>();
        var ui = go.transform.Find("Minigame UI").gameObject;
        var m = Game<AnvilMinigame>(go);
        m.inputType = Minigame.InputType.Dual;
        B.Set(m, "anvilHitZone", Enumerable.Range(0, 5).Select(i => new AnimationClip { name = "Anvil_Hit_" + i }).ToArray());
        B.Set(m, "metalSpriteAtlas", Resources.Load<UnityEngine.U2D.SpriteAtlas>("Sprites/Anvil_Metal_Atlas"));
        B.Set(m, "targetSpriteAtlas", Resources.Load<UnityEngine.U2D.SpriteAtlas>("Sprites/Anvil_Target_Atlas"));
        B.Set(m, "initialHits", new[] { 4, 4, 3 });
        B.Set(m, "extraParts", new[] { 2, 3, 4 });
        B.Set(m, "hammerSpeeds", new[] { 300f, 350f, 400f });
        var lives = B.Set(m, "livesParent", B.UI<RectTransform>(ui, "Lives"));
        Images(lives.gameObject, "Life", 8);
        B.Set(m, "shapesParent", B.UI<RectTransform>(ui, "Shapes"));
        B.Set(m, "hammer", B.UI<Animator>(ui, "Hammer")).gameObject.AddComponent<AnvilHammer>();
        foreach (var f in new[] { "aim", "anvilBackground" }) B.Set(m, f, B.UI<Elendow.SpritedowAnimator.UIAnimator>(ui, f)).gameObject.AddComponent<Image>();
        B.Fill(m, 1);

        var s = Screen<AnvilStationUI>("Anvil");
        var sg = s.gameObject;
        B.Set(s, "molds", Images(sg, "Mold", 5));
        foreach (var mold in (Image[])B.Get(s, "molds")) mold.gameObject.AddComponent<CanvasGroup>();
        B.Set(s, "sortedMoldImages", System.Enum.GetNames(typeof(AnvilDesign.MoldType)).Select(n => new Sprite { name = n }).ToArray());
        B.Set(s, "itemNeededForEachMolds", new[] { It("Resource_Iron_Ingot"), It("Resource_Steel_Ingot"), It("Resource_Damascus_Ingot") });
        B.Set(s, "moldSelector", B.UI<Button>(sg, "Mold Selector").gameObject);
        B.Set(s, "designLines", Enumerable.Range(0, 3).Select(i => (Transform)B.UI<RectTransform>(sg, "Design Line " + i)).ToArray());
        var prefabs = B.UI<RectTransform>(sg, "Prefabs").gameObject;
        prefabs.SetActive(false);
        var design = B.UI<Button>(prefabs, "Design Button").gameObject;
        B.Fill(design.AddComponent<AnvilDesignButton>(), 0);
        B.Set(s, "designButtonPrefab", design);
        var req = B.UI<RequiredItemSlot>(prefabs, "Required Item");
        B.Fill(req, 0);
        B.Set(s, "requiredItemPrefab", req.gameObject);
        B.Set(s, "initialTimeBetweenIncrease", 0.5f);
        B.Set(s, "timeDecreaseOverTime", 0.1f);
        B.Set(s, "timeToMoveArrow", 0.1f);
        B.Fill(s, 1);
        go.SetActive(true);
        return m;
    }

    // The cancel key closes the window on top.
    static void Cancel() { StandIn.Tap("<Keyboard>/backspace"); StandIn.Frame(30); }

    // The player presses and releases the interact key on the station in front of them.
    static void Interact()
    {
        StandIn.Tap("<Keyboard>/e");
        StandIn.Frame();
    }

    // The player's animator as its states' behaviours act: leaving a minigame's start state starts the game, leaving its end state unblocks the player.
    void AnimationStarts() => ScriptableObject.CreateInstance<StartMinigameOnExit>().OnStateExit(player.Animator, default, 0);
    void AnimationEnds() => ScriptableObject.CreateInstance<CharacterUnblock>().OnStateExit(player.Animator, default, 0);

    // What the player sees on the anvil: the metal tiles marked as excess (column, row).
    static System.Collections.Generic.List<(int, int)> Excess(AnvilMinigame anvil) => anvil.transform.Find("Minigame UI/Shapes").Cast<Transform>()
        .Where(t => t.childCount > 0 && t.GetComponent<Image>().color.a > 0).Select(t => (int.Parse(t.name.Split(';')[0]), int.Parse(t.name.Split(';')[1]))).ToList();

    // The strike's animation events: the hammer meets the metal, the player's swing ends and allows the next hit.
    void Strike(AnvilMinigame anvil)
    {
        anvil.GetComponentInChildren<AnvilHammer>().RegisterMetalHit();
        player.SendMessage("AnvilHit");
        player.SendMessage("AnvilAllowHit");
    }

    // The upgraded forge as the village saved it (its building zone's data), read by each station when it wakes.
    static void ForgeLevel(int level) => PixelCrushers.SaveSystem.currentSavedGameData.SetData("A0_FORGE", 0, PixelCrushers.SaveSystem.Serialize(new BuildingZoneData { linkedBuildingName = "2_Forge", linkedBuildingLevel = level }));

    // Interact with the anvil, then pick the first design (Iron_Blade_Raw: 3 iron ingots) twice: focus goes to the craft controls.
    AnvilStationUI OpenAnvil()
    {
        Interact();
        var screen = (AnvilStationUI)Crafting.ActiveStationUI;
        Assert.True(StandIn.RunUntil(() => screen.PerformedSetup(), 60));
        Interact();
        return screen;
    }

    // The hammer game as the player plays it: move the hammer to the row of a tile to hit (W/S), hit (E) as it sweeps over its column.
    void Hammer(AnvilMinigame anvil, System.Func<AnvilMinigame, System.Collections.Generic.List<(int, int)>> tiles)
    {
        var hammer = (RectTransform)anvil.transform.Find("Minigame UI/Hammer");
        int Tile(float v) => Mathf.RoundToInt(Mathf.Abs(v) / 112);
        for (int k = 0; k < 8 && anvil.InProgress && tiles(anvil).Count > 0; k++)
        {
            var (c, r) = tiles(anvil)[0];
            for (int n = 0; n < 3 && Tile(hammer.anchoredPosition.y) != r; n++) { StandIn.Tap(Tile(hammer.anchoredPosition.y) < r ? "<Keyboard>/s" : "<Keyboard>/w"); StandIn.Frame(20); }
            Assert.True(StandIn.RunUntil(() => Tile(hammer.anchoredPosition.x) == c, 300));
            StandIn.Tap("<Keyboard>/e");
            Strike(anvil);
            StandIn.Frame(2);
        }
    }

    [Fact]
    public void AnvilForgesTheDesignThroughTheHammerGameAtTheQualityItGives()
    {
        Village();
        var anvil = Anvil();
        Inv.AddItemToPlayerInventory(It("Resource_Iron_Ingot"), 4);
        StandIn.Frame(3);
        float energy = Energy;
        var screen = OpenAnvil();
        Assert.Same(screen.StartCraftingButton, Sel);
        Assert.False(screen.transform.Find("Craft Buttons/Skip").gameObject.activeSelf);
        Interact();
        Assert.Same(anvil, player.MinigameController.CurrentMinigame);
        Assert.Equal(1, Inv.CheckInventoryForItem(It("Resource_Iron_Ingot")));
        StandIn.Frame(20);
        AnimationStarts();
        Assert.True(anvil.InProgress);
        Hammer(anvil, Excess);
        StandIn.Frame(3);
        AnimationEnds();
        Assert.Equal(CharacterController2D.State.NORMAL, player.CharacterState);
        Assert.NotNull(player.TargetInteract);

        Assert.False(anvil.InProgress);
        Assert.Null(player.MinigameController.CurrentMinigame);
        var blade = Inv.ItemsInInventory.Single(i => i.itemSO == It("Iron_Blade_Raw"));
        Assert.Equal((1, 1), (blade.stackQuantity, blade.qualityIndex));
        Assert.Equal(energy - 1, Energy, 1);
        Assert.Equal("Player", GameManager.Instance.InputHandler.currentActionMap.name);

        // The hardest difficulty asks for more excess than its hits: it lays only as many as can be hammered.
        anvil.SetDifficulty(2);
        anvil.SetPatterns(new Vector2Int(2, 1));
        int Tiles(string pattern) => Private<int[,]>(anvil, pattern).Cast<int>().Count(t => t == 1);
        Assert.Equal(Private<int>(anvil, "availableHits"), Tiles("currentPattern") - Tiles("targetPattern"));
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AtForgeLevelThreeTheAnvilBulkCraftsAndTheSkipButtonSkipsTheGame()
    {
        Village();
        ForgeLevel(3);
        var anvil = Anvil();
        Inv.AddItemToPlayerInventory(It("Resource_Iron_Ingot"), 7);
        StandIn.Frame(3);
        float energy = Energy;
        var screen = OpenAnvil();
        Assert.Equal("Forge", screen.transform.Find("Craft Buttons/Start/Text").GetComponent<TextMeshProUGUI>().text);
        var skip = screen.transform.Find("Craft Buttons/Skip").gameObject;
        Assert.True(skip.activeSelf);
        Assert.Equal("Skip", skip.GetComponentInChildren<TextMeshProUGUI>().text);

        // Focus is on the quantity: right raises it to the two batches the seven ingots cover; the skip button (clicked) makes them at once.
        Assert.Same(Get<Button>(screen, "quantitySelectorButton").gameObject, Sel);
        var quantity = Get<TextMeshProUGUI>(screen, "quantityText");
        StandIn.Press("<Keyboard>/d"); StandIn.Frame(); StandIn.Release("<Keyboard>/d"); StandIn.Frame();
        Assert.Equal("2", quantity.text);
        StandIn.Click(skip);
        Assert.Equal(1, Inv.CheckInventoryForItem(It("Resource_Iron_Ingot")));
        Assert.True(StandIn.RunUntil(() => Inv.CheckInventoryForItem(It("Iron_Blade_Raw")) > 0, 900));
        Assert.False(anvil.InProgress);

        // Skipping makes the batch at normal quality for the game's energy.
        var blade = Inv.ItemsInInventory.Single(i => i.itemSO == It("Iron_Blade_Raw"));
        Assert.Equal((2, 0), (blade.stackQuantity, blade.qualityIndex));
        Assert.Equal(energy - 1, Energy, 1);
        Assert.False(player.MinigameController.hasSkippedCurrentMinigame);
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AnvilRefusesMissingIngredientsAndAFullInventoryAndAFailedGameGivesPoorQuality()
    {
        Village();
        var anvil = Anvil();
        var ingot = It("Resource_Iron_Ingot");
        Inv.AddItemToPlayerInventory(ingot, 2);
        StandIn.Frame(3);

        // Two ingots for a three-ingot design: the craft controls stay locked and focus stays on the design.
        var screen = OpenAnvil();
        var buttons = Get<CanvasGroup>(screen, "craftButtons");
        Assert.False(buttons.interactable);
        Assert.Equal(0.5f, buttons.alpha);
        Assert.IsType<AnvilDesignButton>(Sel.GetComponent<AnvilDesignButton>());
        Cancel();
        Assert.Null(Crafting.ActiveStationUI);
        Assert.Equal(2, Inv.CheckInventoryForItem(ingot));

        // A third ingot but every slot taken: no room for the blade, the full-inventory message, nothing is taken.
        Inv.AddItemToPlayerInventory(ingot, 1);
        Inv.AddItemToPlayerInventory(It("Resource_Wood"), 30 * 23);
        OpenAnvil();
        Interact();
        Assert.True(UIManager.Instance.ModalWindow.gameObject.activeSelf);
        Assert.Equal("Your inventory is full!", Get<TextMeshProUGUI>(UIManager.Instance.ModalWindow, "verticalText").text);
        Assert.Equal(3, Inv.CheckInventoryForItem(ingot));
        Assert.Null(player.MinigameController.CurrentMinigame);
        StandIn.Frame(30);
        Cancel();
        Assert.False(UIManager.Instance.ModalWindow.gameObject.activeSelf);
        Cancel();
        Assert.Null(Crafting.ActiveStationUI);

        // Room made (some wood dropped): every strike lands on the design (tool marks), the hits run out, the blade comes out poor.
        Inv.RemoveItemFromPlayerInventory(It("Resource_Wood"), 30);
        float energy = Energy;
        OpenAnvil();
        Interact();
        StandIn.Frame(20);
        AnimationStarts();
        Hammer(anvil, Targets);
        AnimationEnds();
        Assert.False(anvil.InProgress);
        var blade = Inv.ItemsInInventory.Single(i => i.itemSO == It("Iron_Blade_Raw"));
        Assert.Equal((1, -1), (blade.stackQuantity, blade.qualityIndex));
        Assert.Equal(energy - 1, Energy, 1);
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    // The tiles of the design the player sees on the anvil (column, row).
    static System.Collections.Generic.List<(int, int)> Targets(AnvilMinigame anvil) => anvil.transform.Find("Minigame UI/Shapes").Cast<Transform>()
        .Where((t, i) => i % 2 == 1 && t.GetComponent<Image>().color.a > 0).Select(t => (int.Parse(t.name.Split(';')[0]), int.Parse(t.name.Split(';')[1]))).ToList();

    // The grindstone: its arrow game and its screen over the inventory grid.
    GrindstoneMinigame Grindstone()
    {
        var go = World("Grindstone");
        var ui = go.transform.Find("Minigame UI").gameObject;
        var m = Game<GrindstoneMinigame>(go);
        m.inputType = Minigame.InputType.Directional;
        var arrows = B.Set(m, "arrows", Images(ui, "Arrow", 4)); // up, left, right, down
        foreach (var a in arrows) B.UI<Image>(a.gameObject, "Border");
        Images(B.Set(m, "livesParent", B.UI<RectTransform>(ui, "Lives")).gameObject, "Life", 6);
        B.Set(m, "lifeAvailable", new[] { 3, 2, 2 });
        B.Set(m, "eventsToPlay", new[] { 3, 4, 5 });
        B.Set(m, "secondsPerEvents", new[] { 1.5f, 1.2f, 1f });
        foreach (var (f, v) in new[] { ("timeToFadeQTE", .2f), ("shakeDuration", .3f), ("shakeStrength", 10f), ("feedbackFlashDuration", .1f), ("timeToMoveToArrow", .15f),
            ("timeToPauseAtArrow", .1f), ("stretchValue", 1.2f), ("timeToStretch", .05f), ("timeToFlashArrow", .1f) }) B.Set(m, f, v);
        B.Fill(m, 1);
        var s = Screen<GrindstoneStationUI>("Grindstone");
        B.Fill(s, 1);
        go.SetActive(true);
        return m;
    }

    // The arrow game as the player plays it: press the direction of each arrow shown (or, failing, the opposite one).
    void Arrows(GrindstoneMinigame m, bool right)
    {
        var arrows = Get<Image[]>(m, "arrows");
        string[] keys = { "w", "a", "d", "s" }, wrong = { "s", "d", "a", "w" };
        for (int k = 0; k < 10 && m.InProgress; k++)
        {
            if (!StandIn.RunUntil(() => !m.InProgress || arrows.Any(a => a.color.a > 0.5f), 300) || !m.InProgress) break;
            int i = System.Array.FindIndex(arrows, a => a.color.a > 0.5f);
            StandIn.Tap("<Keyboard>/" + (right ? keys : wrong)[i]);
            StandIn.Frame(2);
            Assert.True(StandIn.RunUntil(() => !m.InProgress || arrows.All(a => a.color.a < 0.5f), 300));
        }
    }

    // Interact with the grindstone; the first part it can grind is selected.
    GrindstoneStationUI OpenGrindstone()
    {
        Interact();
        var screen = (GrindstoneStationUI)Crafting.ActiveStationUI;
        Assert.True(StandIn.RunUntil(() => screen.PerformedSetup(), 60));
        return screen;
    }

    static ItemButton Button(CraftingStationUI s, string item) => Get<Transform>(s, "buttonParent").GetComponentsInChildren<ItemButton>().Single(b => b.LinkedItem.itemSO.name == item);

    [Fact]
    public void GrindstoneSharpensTheSelectedPartThroughTheArrowGame()
    {
        Village();
        var stone = Grindstone();
        Inv.AddItemToPlayerInventory(It("Iron_Blade_Raw"), 2);
        Inv.AddItemToPlayerInventory(It("Resource_Iron_Ingot"), 1);
        StandIn.Frame(3);
        float energy = Energy;
        var screen = OpenGrindstone();
        Assert.Same(Button(screen, "Iron_Blade_Raw").gameObject, Sel);
        Assert.False(Button(screen, "Resource_Iron_Ingot").buttonGroup.interactable); // nothing to grind it into

        // One part goes on the stone (below forge level 2 one at a time) and focus moves to the grind button.
        Interact();
        Assert.Same(screen.StartCraftingButton, Sel);
        Assert.Equal("Raw Iron Blade", Get<TextMeshProUGUI>(screen, "inputName").text);
        Assert.Equal("Grind", Get<TextMeshProUGUI>(screen, "craftButtonText").text);
        StandIn.Click(screen.StartCraftingButton); // the mouse works the grind button too
        Assert.Same(stone, player.MinigameController.CurrentMinigame);
        StandIn.Frame(20);
        AnimationStarts();
        Arrows(stone, true);
        AnimationEnds();

        Assert.False(stone.InProgress);
        var blade = Inv.ItemsInInventory.Single(i => i.itemSO == It("Iron_Blade"));
        Assert.Equal((1, 1), (blade.stackQuantity, blade.qualityIndex));
        Assert.Equal(1, Inv.CheckInventoryForItem(It("Iron_Blade_Raw")));
        Assert.Equal(energy - 1, Energy, 1);
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void GrindstoneRepairsAWornToolAndAFailedGameGivesPoorQuality()
    {
        Village();
        var stone = Grindstone();
        Inv.AddItemToPlayerInventory(It("Iron_Axe"), 1, 0, 20);
        StandIn.Frame(3);
        var screen = OpenGrindstone();
        Interact();
        Assert.Equal("Repair", Get<TextMeshProUGUI>(screen, "craftButtonText").text);
        Interact();
        Assert.Empty(Inv.ItemsInInventory);
        StandIn.Frame(20);
        AnimationStarts();
        Arrows(stone, false);
        AnimationEnds();

        // Every arrow missed: the lives run out and the axe comes back poor, at the full durability of its quality.
        Assert.False(stone.InProgress);
        var axe = Inv.ItemsInInventory.Single();
        Assert.Equal((It("Iron_Axe"), -1, 50f, 50f), (axe.itemSO, axe.qualityIndex, axe.durability, axe.maxDurability));
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    // The smelter: its fire (the station) and beside it, three steps right, the bellows lever with their pumping game.
    (SmelterFire, SmelterMinigame) Smelter()
    {
        var go = B.Root("Smelter");
        var fire = World("Fire", "Untagged", go).AddComponent<SmelterFire>();
        B.Fill(fire, 1);
        var lever = World("Bellows", "Minigame", go);
        lever.transform.localPosition = new Vector3(3, 0);
        var ui = lever.transform.Find("Minigame UI").gameObject;
        var m = Game<SmelterMinigame>(lever);
        var bar = B.UI<RectTransform>(ui, "Bar");
        bar.sizeDelta = new Vector2(400, 20);
        foreach (var f in new[] { "goodZoneFill", "bullseyeFill", "rhythmicSlider", "leftBoundary" }) B.Set(m, f, B.UI<RectTransform>(bar.gameObject, f));
        B.Set(m, "rightBoundary", B.UI<RectTransform>(bar.gameObject, "rightBoundary")).anchoredPosition = new Vector2(400, 0);
        B.Set(m, "zoneSizes", new[] { 80f, 60f, 40f });
        B.Set(m, "meterSpeeds", new[] { 150f, 200f, 250f });
        B.Set(m, "timeToAnimateUI", 0.2f);
        B.Set(m, "bonusEffect", B.UI<CanvasGroup>(ui, "Bonus"));
        B.Set(m, "smelterParts", new[] { B.UI<Animator>(go, "Smelter Body") });
        B.Fill(m, 1);
        var s = Screen<SmelterStationUI>("Smelter");
        B.Set<Button>(s, "skipButton", null); // the smelter's screen has no skip: its game is the bellows
        B.Fill(s, 1);
        go.SetActive(true);
        return (fire, m);
    }

    // The bellows as the player pumps them: press (E) each time the slider crosses the marked zone, until the smelter is empty.
    static void Pump(SmelterMinigame m)
    {
        RectTransform slider = Get<RectTransform>(m, "rhythmicSlider"), zone = Get<RectTransform>(m, "goodZoneFill");
        bool InZone() => Mathf.Abs(slider.anchoredPosition.x - zone.anchoredPosition.x) < zone.sizeDelta.x / 2 - 5;
        for (int k = 0; k < 10 && m.InProgress; k++)
        {
            Assert.True(StandIn.RunUntil(() => !m.InProgress || InZone(), 600));
            if (!m.InProgress) break;
            StandIn.Tap("<Keyboard>/e");
            StandIn.Frame(40);
        }
    }

    // The player walks (D or A held) until standing at x.
    void WalkTo(float x)
    {
        string key = x > player.transform.position.x ? "<Keyboard>/d" : "<Keyboard>/a";
        StandIn.Press(key);
        Assert.True(StandIn.RunUntil(() => Mathf.Abs(player.transform.position.x - x) < 0.3f, 300));
        StandIn.Release(key);
        StandIn.Frame(5);
    }

    // Interact with the smelter's fire and put the whole stack of the first meltable item in (hold E), focus on the smelt button.
    SmelterStationUI FillSmelter()
    {
        Interact();
        var screen = (SmelterStationUI)Crafting.ActiveStationUI;
        Assert.True(StandIn.RunUntil(() => screen.PerformedSetup(), 60));
        StandIn.Press("<Keyboard>/e");
        StandIn.RunSeconds(1);
        StandIn.Release("<Keyboard>/e");
        StandIn.Frame();
        Assert.Same(screen.StartCraftingButton, Sel);
        return screen;
    }

    static string Shown(Component c, string field) => Get<TextMeshProUGUI>(c, field).text;

    // An error alert with that text shows (after the alerts queued before it).
    static bool Alerted(string error) => StandIn.RunUntil(() => WorldUIManager.Instance.GetComponentsInChildren<AlertWindow>().Any(w => Shown(w, "errorText") == error), 300);

    [Fact]
    public void SmelterTurnsOreIntoIngotsOverTimeAndTheBellowsSpeedItUp()
    {
        Village();
        var (fire, bellows) = Smelter();
        var ore = It("Resource_Iron_Ore");
        Inv.AddItemToPlayerInventory(ore, 4);
        StandIn.Frame(3);
        var screen = FillSmelter();
        Assert.Equal("4", Shown(screen, "inputQuantity"));
        Assert.Equal("Smelt", Shown(screen, "craftButtonText"));
        Interact();
        Assert.Equal(0, Inv.CheckInventoryForItem(ore));
        Assert.Equal(4, BlacksmithManager.ItemInSmelter.stackQuantity);

        // Iron ore takes two seconds each: after one, the fire shows three in and one ingot out.
        StandIn.RunSeconds(2.1f);
        Assert.True(Get<GameObject>(fire, "inProgress").activeSelf);
        Assert.Equal(("3", "1"), (Shown(fire, "itemInQuantityText"), Shown(fire, "itemOutQuantityText")));

        // At the bellows each press in the zone smelts one ore at once: the rest is done well before two seconds each.
        WalkTo(3);
        Interact();
        StandIn.Frame(10);
        AnimationStarts();
        Assert.True(bellows.InProgress);
        int left = BlacksmithManager.ItemInSmelter.stackQuantity;
        float start = Time.time;
        Pump(bellows);
        Assert.Null(BlacksmithManager.ItemInSmelter);
        Assert.True(Time.time - start < 2f * left - 1f, $"{left} ore took {Time.time - start}s");
        Assert.False(bellows.InProgress);
        AnimationEnds();

        // Back at the fire the ingots are collected.
        Assert.True(Get<GameObject>(fire, "complete").activeSelf);
        Assert.Equal("4", Shown(fire, "itemCompleteQuantityText"));
        WalkTo(0);
        Interact();
        Assert.Equal(4, Inv.CheckInventoryForItem(It("Resource_Iron_Ingot")));
        Assert.False(Get<GameObject>(fire, "complete").activeSelf);
        Assert.Null(Crafting.ActiveStationUI);
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SmelterTakesOnlyOreAtTheFirstForgeLevelAndHandsBackOutputThenInput()
    {
        StandIn.IsEditor = false; // the built game: the editor lifts the ore-only rule
        Village();
        var (fire, _) = Smelter();
        Inv.AddItemToPlayerInventory(It("Iron_Axe"), 1);
        Inv.AddItemToPlayerInventory(It("Resource_Iron_Ore"), 3);
        StandIn.Frame(3);
        var screen = FillSmelter();
        Assert.False(Button(screen, "Iron_Axe").buttonGroup.interactable); // meltable, but not an ore
        Interact();
        StandIn.RunSeconds(2.1f);

        // A full inventory: the made ingot stays in the smelter and an error shows.
        Inv.AddItemToPlayerInventory(It("Resource_Wood"), 30 * 23);
        Interact();
        Assert.Equal(1, BlacksmithManager.ItemOutSmelter.stackQuantity);
        Assert.True(Alerted("Not enough room in your inventory."));

        // With room, the first interaction takes the ingots made, the next takes the unsmelted ore back and opens the screen.
        Inv.RemoveItemFromPlayerInventory(It("Resource_Wood"), 60);
        int made = BlacksmithManager.ItemOutSmelter.stackQuantity, left = BlacksmithManager.ItemInSmelter.stackQuantity;
        Interact();
        Assert.Equal(made, Inv.CheckInventoryForItem(It("Resource_Iron_Ingot")));
        Assert.Null(Crafting.ActiveStationUI);
        Interact();
        Assert.Equal(left, Inv.CheckInventoryForItem(It("Resource_Iron_Ore")));
        Assert.Null(BlacksmithManager.ItemInSmelter);
        Assert.IsType<SmelterStationUI>(Crafting.ActiveStationUI);
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    // The assembly table and its screen: the 3×3 assembly grid above the inventory grid.
    AssemblyTable Assembly()
    {
        var go = World("Assembly Table", "Untagged");
        var table = go.AddComponent<AssemblyTable>();
        var s = Screen<AssemblyStationUI>("Assembly");
        var grid = B.UI<RectTransform>(s.gameObject, "Assembly Grid").gameObject;
        var slots = B.Set(s, "assemblySlotParent", B.UI<RectTransform>(grid, "Slot Parent"));
        B.Set(s, "assemblyButtonParent", B.UI<RectTransform>(grid, "Button Parent"));
        for (int i = 0; i < 9; i++)
        {
            var slot = B.UI<StorageSlot>(slots.gameObject, "Assembly Slot " + i);
            slot.gameObject.AddComponent<Image>();
            ((RectTransform)slot.transform).sizeDelta = new Vector2(40, 40);
            ((RectTransform)slot.transform).anchoredPosition = new Vector2(i % 3 * 40, -(i / 3) * 40);
        }
        B.Fill(s, 1);
        Crafting.FireReveal.gameObject.SetActive(false); // the reveal shows only when an item is made
        Get<Button>(Crafting.FireReveal, "closeWindowButton").onClick.AddListener(Crafting.FireReveal.FinishReveal);
        go.SetActive(true);
        return table;
    }

    AssemblyStationUI OpenAssembly()
    {
        Interact();
        var screen = (AssemblyStationUI)Crafting.ActiveStationUI;
        Assert.True(StandIn.RunUntil(() => screen.PerformedSetup(), 60));
        return screen;
    }

    // The player points at an item button, picks its stack up (E), moves it with the keys given, and puts units down (E each).
    static void Place(ItemButton button, int units, params string[] moves)
    {
        StandIn.PointAt(button.gameObject);
        Interact();
        Assert.NotNull(StorageUI.ItemHeld);
        foreach (var k in moves) { StandIn.Tap("<Keyboard>/" + k); StandIn.Frame(10); }
        for (int i = 0; i < units; i++) Interact();
        Assert.True(StorageUI.ItemHeld == null);
    }

    static string[] Grid(AssemblyStationUI s) => Enumerable.Range(0, 9).Select(i => s.AssemblyGrid[i / 3, i % 3].Slot.LinkedItem?.itemSO?.name).ToArray();

    // Holding the second interact key (Q) on the parts puts them together.
    static void Assemble() { StandIn.Press("<Keyboard>/q"); StandIn.RunSeconds(4); StandIn.Release("<Keyboard>/q"); StandIn.Frame(); }

    [Fact]
    public void AssemblyTablePutsThePartsLaidOnItsGridTogether()
    {
        Village();
        Assembly();
        Inv.AddItemToPlayerInventory(It("Iron_Blade"), 1);
        Inv.AddItemToPlayerInventory(It("Wood_Handle"), 1);
        StandIn.Frame(3);
        float energy = Energy;
        var screen = OpenAssembly();

        // Up from the inventory's top row is the grid's bottom row: the handle below, the blade above it.
        Place(Button(screen, "Wood_Handle"), 1, "w");
        Place(Button(screen, "Iron_Blade"), 1, "w", "w", "d");
        Assert.Equal(new[] { null, null, null, null, "Iron_Blade", null, null, "Wood_Handle", null }, Grid(screen));

        // A new item: the reveal shows it until the player closes it, then it goes to the inventory.
        Assemble();
        var reveal = Crafting.FireReveal;
        Assert.True(reveal.gameObject.activeSelf);
        Assert.Equal("Iron Knife", Shown(reveal, "newItemName"));
        Assert.Equal(energy - 1, Energy, 1);
        StandIn.RunSeconds(3);
        StandIn.Click(Get<Button>(reveal, "closeWindowButton").gameObject);
        StandIn.Frame(10);
        Assert.False(reveal.gameObject.activeSelf);
        var knife = Inv.ItemsInInventory.Single();
        Assert.Equal((It("Iron_Knife"), 1, 0), (knife.itemSO, knife.stackQuantity, knife.qualityIndex));
        Assert.True(knife.itemSO.Discovered);
        Assert.All(Grid(screen), Assert.Null);
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AssemblyTableRefusesPartsThatDoNotFitAndBulkCraftsAtForgeLevelTwo()
    {
        Village();
        ForgeLevel(2);
        Assembly();
        Inv.AddItemToPlayerInventory(It("Iron_Blade"), 2);
        Inv.AddItemToPlayerInventory(It("Wood_Handle"), 2);
        StandIn.Frame(3);
        float energy = Energy;
        var screen = OpenAssembly();
        Assert.True(Get<TextMeshProUGUI>(screen, "bulkInstructions").gameObject.activeSelf);

        // Blade beside the handle is no recipe: the message shows and nothing is used.
        Place(Button(screen, "Wood_Handle"), 2, "w");
        Place(Button(screen, "Iron_Blade"), 2, "w");
        Assert.Equal(new[] { null, null, null, null, null, null, "Iron_Blade", "Wood_Handle", null }, Grid(screen));
        Assemble();
        Assert.True(UIManager.Instance.ModalWindow.gameObject.activeSelf);
        Assert.Equal("These parts do not fit together.", Shown(UIManager.Instance.ModalWindow, "verticalText"));
        Assert.Equal(energy, Energy, 1);
        Cancel();
        Assert.False(UIManager.Instance.ModalWindow.gameObject.activeSelf);

        // The blades moved above the handles: two stacks of two make two knives for one energy.
        Place(Get<Transform>(screen, "assemblyButtonParent").GetComponentsInChildren<ItemButton>().Single(b => b.LinkedItem.itemSO.name == "Iron_Blade"), 2, "w", "d");
        Assemble();
        StandIn.RunSeconds(3);
        StandIn.Click(Get<Button>(Crafting.FireReveal, "closeWindowButton").gameObject);
        StandIn.Frame(10);
        Assert.Equal(2, Inv.CheckInventoryForItem(It("Iron_Knife")));
        Assert.Equal(energy - 1, Energy, 1);
        Assert.All(Grid(screen), Assert.Null);
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    // The alembic test's scene: its manager, the broken alembic (damaged art letting off steam, a fire slot here and a water
    // slot three steps right) and the repaired alembic with its test cutscene; the manager shows one of the two.
    void Ritual()
    {
        var go = B.Root("Ritual Scene Manager");
        var m = go.AddComponent<RitualSceneManager>();
        B.Set(m, "groundRenderer", B.UI<SpriteRenderer>(go, "Ground Art"));
        B.Set(m, "normalGround", new Sprite { name = "Ground" });
        B.Set(m, "explodedGround", new Sprite { name = "Exploded Ground" });
        var broken = B.Set(m, "brokenAlembic", B.UI<RectTransform>(go, "Broken Alembic").gameObject);
        var art = B.UI<AlembicDamaged>(broken, "Damaged Art");
        art.gameObject.AddComponent<SpriteRenderer>();
        for (int i = 0; i < 3; i++) B.UI<RectTransform>(art.gameObject, "Steam " + i);
        foreach (var (slot, x, item) in new[] { ("Fire Slot", 0f, "Resource_Essence_Fire"), ("Water Slot", 3f, "Resource_Essence_Water") })
        {
            var a = Usable(slot, broken, x).AddComponent<AlembicSlot>();
            a.possibleItems = new System.Collections.Generic.List<Item> { It("Resource_Essence_Fire"), It("Resource_Essence_Water") };
            a.sprites = B.UI<RectTransform>(a.gameObject, "Contents");
            foreach (var p in a.possibleItems) B.UI<SpriteRenderer>(a.sprites.gameObject, p.name).gameObject.SetActive(false);
            B.Set(a, "itemRequired", It(item));
        }
        var alembic = Usable("Alembic", go).AddComponent<Alembic>();
        B.Set(m, "repairedAlembic", alembic.gameObject);
        B.Set(alembic, "ingredients", It("Glass_Vial"));
        var cutscene = B.Set(alembic, "alembicCutscene", B.UI<PlayableDirector>(alembic.gameObject, "Test Cutscene"));
        cutscene.playOnAwake = false;
        cutscene.playableAsset = new UnityEngine.Timeline.TimelineAsset { name = "Alembic Test", fixedDuration = 20 };
        go.SetActive(true);
    }

    // At a slot of the broken alembic: interact, then pick the essence in the bag (point, E).
    void Donate(string item)
    {
        Interact();
        StandIn.Frame(10);
        StandIn.PointAt(UIManager.Instance.StorageUI.PlayerInventory.buttonParent.GetComponentsInChildren<ItemButton>().Single(b => b.LinkedItem.itemSO.name == item).gameObject);
        Interact();
        StandIn.Frame(30);
    }

    static QuestNodeState Node(string quest, string node) => QuestMachine.GetQuestNodeState(quest, node);

    [Fact]
    public void AlembicSlotsRepairTheAlembicAndItsTestTakesTheIngredientOnceConfirmed()
    {
        Village("Zone5_Ritual", Ritual);
        var broken = GameObject.Find("Broken Alembic");
        QuestMachine.GiveQuestToQuester(Resources.Load<Quest>("Quests/AlchemistsChallenge"), "");
        Inv.AddItemToPlayerInventory(It("Resource_Essence_Fire"), 1);
        Inv.AddItemToPlayerInventory(It("Resource_Essence_Water"), 1);
        StandIn.Frame(3);

        // The damaged alembic lets off one more puff of steam at each frame of its animation.
        var art = broken.GetComponentInChildren<AlembicDamaged>().GetComponent<SpriteRenderer>();
        for (int i = 0; i < 3; i++) { art.sprite = new Sprite { name = "Damaged " + i }; StandIn.Frame(); }
        Assert.Equal(new[] { true, true, false }, art.transform.Cast<Transform>().Select(t => t.gameObject.activeSelf));

        // Each essence in its slot: the slot shows it; with both, the alembic counts as fixed.
        Donate("Resource_Essence_Fire");
        var fireSlot = broken.GetComponentsInChildren<AlembicSlot>()[0];
        Assert.True(fireSlot.Solved);
        Assert.True(fireSlot.sprites.Find("Resource_Essence_Fire").gameObject.activeSelf);
        Assert.Equal(QuestNodeState.Active, Node("AlchemistsChallenge", "Fix the Alembic"));
        WalkTo(3);
        Donate("Resource_Essence_Water");
        Assert.Equal(QuestNodeState.True, Node("AlchemistsChallenge", "Fix the Alembic"));
        Assert.Empty(Inv.ItemsInInventory);

        // Back in the scene the repaired alembic stands; its test needs a vial.
        QuestMachine.GiveQuestToQuester(Resources.Load<Quest>("Quests/AlembicTest"), "");
        SceneHandler.Load("Zone5_Ritual");
        Assert.True(StandIn.RunUntil(() => Object.FindObjectsOfType<AlembicSlot>().Length == 0, 300));
        var alembic = Object.FindObjectOfType<Alembic>();
        StandIn.Frame(3);
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        StandIn.Frame(3);
        Interact();
        Assert.False(UIManager.Instance.ModalWindow.gameObject.activeSelf);
        Assert.True(Alerted("You need a tool for this."));

        // With the vial: the confirmation, then the vial is used, the test's cutscene plays and the quest records the test.
        Inv.AddItemToPlayerInventory(It("Glass_Vial"), 1);
        Interact();
        Assert.Equal("Start the alembic test? There is no going back.", Shown(UIManager.Instance.ModalWindow, "verticalText"));
        StandIn.Frame(30);
        StandIn.Click(Get<GameObject>(UIManager.Instance.ModalWindow, "footer").transform.GetChild(0).gameObject);
        StandIn.RunSeconds(1);
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Glass_Vial")));
        Assert.Equal(PlayState.Playing, Get<PlayableDirector>(alembic, "alembicCutscene").state);
        Assert.Equal(QuestNodeState.True, Node("AlembicTest", "Test the Alembic"));
        Assert.False(alembic.GetComponentInChildren<Interactable>(true).gameObject.activeSelf);
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AlembicSlotHoldsAWrongEssenceUnsolvedAndGivesItBack()
    {
        Village("Zone5_Ritual", Ritual);
        QuestMachine.GiveQuestToQuester(Resources.Load<Quest>("Quests/AlchemistsChallenge"), "");
        Inv.AddItemToPlayerInventory(It("Resource_Essence_Water"), 1);
        StandIn.Frame(3);
        var fireSlot = Object.FindObjectsOfType<AlembicSlot>().Single(a => a.name == "Fire Slot");
        Donate("Resource_Essence_Water");
        Assert.False(fireSlot.Solved);
        Assert.True(fireSlot.sprites.Find("Resource_Essence_Water").gameObject.activeSelf);
        Assert.Empty(Inv.ItemsInInventory);
        Interact();
        Assert.Equal(1, Inv.CheckInventoryForItem(It("Resource_Essence_Water")));
        Assert.False(fireSlot.sprites.Find("Resource_Essence_Water").gameObject.activeSelf);
        Assert.Equal(QuestNodeState.Active, Node("AlchemistsChallenge", "Fix the Alembic"));
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    // The mage, a villager of the player's village: his body, and the enchanting and research he offers in dialogue.
    PlayerMage Mage()
    {
        var go = Usable("Mage");
        go.AddComponent<Rigidbody2D>(); go.AddComponent<BoxCollider2D>(); go.AddComponent<Animator>();
        go.AddComponent<NPCMovementController>();
        var mage = go.AddComponent<PlayerMage>();
        B.Set(mage, "requiredBuilding", Resources.Load<Building>("Buildings/5_Mage"));
        B.Set(mage, "specialEnchantments", new[] { new SpecialEnchantment { itemToEnchant = It("Resource_Wood"), result = It("Resource_Wood_Enchanted") } });
        go.SetActive(true);
        return mage;
    }

    // The bag opened by the mage's dialogue: the player points at an item and gives it (E).
    static void Give(string item)
    {
        StandIn.RunSeconds(0.5f);
        Assert.Same(UIManager.Instance.StorageUI, UIManager.Instance.CurrentWindow);
        StandIn.PointAt(UIManager.Instance.StorageUI.PlayerInventory.buttonParent.GetComponentsInChildren<ItemButton>().Single(b => b.LinkedItem.itemSO.name == item).gameObject);
        Interact();
        StandIn.Frame(10);
    }

    static ItemButton InBag(string item) => UIManager.Instance.StorageUI.PlayerInventory.buttonParent.GetComponentsInChildren<ItemButton>().Single(b => b.LinkedItem.itemSO.name == item);

    [Fact]
    public void MageEnchantsTheGivenToolAndHisResearchMailsARecipeNextMorning()
    {
        Village();
        PixelCrushers.SaveSystem.currentSavedGameData.SetData("A0_PLAYER_BUILDING_0", 0, PixelCrushers.SaveSystem.Serialize(new BuildingZoneData { linkedBuildingName = "5_Mage", linkedBuildingLevel = 2 }));
        var mage = Mage();
        Inv.AddItemToPlayerInventory(It("Iron_Axe"), 1, 0, 40);
        Inv.AddItemToPlayerInventory(It("Resource_Iron_Ingot"), 1);
        StandIn.Frame(3);
        Assert.Equal(2, Lua.Run("return GetMageLevel()").asInt);

        // The dialogue hands the tool over: the bag opens on the tools he can enchant.
        Lua.Run("GiveItemMage()");
        StandIn.RunSeconds(0.5f);
        Assert.False(InBag("Resource_Iron_Ingot").buttonGroup.interactable);
        Give("Iron_Axe");
        var axe = Inv.ItemsInInventory.Single(i => i.itemSO == It("Iron_Axe"));
        Assert.True(axe.enchanted);
        Assert.Equal(115f, axe.durability, 2); // base 100, enchanted +15%, mended to its new maximum
        Assert.Equal(115f, axe.maxDurability, 2);
        Assert.Null(UIManager.Instance.CurrentWindow);
        Assert.Equal(CharacterController2D.State.CONVERSATION, player.CharacterState);

        // Research started in dialogue ends the next morning with a schematic in the mail.
        Lua.Run("StartResearchIncantation()");
        StandIn.RunSeconds(0.5f);
        Assert.Equal(GameManager.Instance.DayOfTheWeek, PlayerMage.DayResearchStarted);
        GameManager.Instance.IncreaseDaysCount();
        TimeManager.Instance.SetTimeOfDay(9);
        StandIn.RunSeconds(1);
        Assert.Equal(-1, PlayerMage.DayResearchStarted);
        var mail = Assert.Single(Mailbox.MailQueue);
        Assert.StartsWith("Recipe_Assembly_", mail.item.name);
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void MageTurnsAWholeStackIntoItsSpecialEnchantmentAndRefusesAnEnchantedTool()
    {
        Village();
        Mage();
        Inv.AddItemToPlayerInventory(It("Iron_Axe"), 1, 0, -1, true);
        Inv.AddItemToPlayerInventory(It("Resource_Wood"), 5);
        StandIn.Frame(3);
        Lua.Run("GiveItemMage()");
        StandIn.RunSeconds(0.5f);
        Assert.False(InBag("Iron_Axe").buttonGroup.interactable);
        Give("Resource_Wood");
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Resource_Wood")));
        Assert.Equal(5, Inv.CheckInventoryForItem(It("Resource_Wood_Enchanted")));
        Log();
        Assert.Empty(StandIn.Exceptions);
    }

    static T Get<T>(object o, string field) => (T)B.Get(o, field);
}
