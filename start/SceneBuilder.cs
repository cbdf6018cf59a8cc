// The host's part of loading a scene: builds the objects the StartMenu scene (and every other scene) holds, with their serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

/// <summary>
/// What a build made, for the program and tests to reach. StartMenu fields stay null in other scenes.
/// </summary>
public class SceneObjects
{
    public GameManager gameManager;
    public DialogueSystemController dialogueSystem;
    public UIManager uiManager;
    public WorldUIManager worldUIManager;
    public TimeManager timeManager;
    public CameraManager cameraManager;
    public LoaderAnimator loaderAnimator;
    public EventSystem eventSystem;
    public StartMenuManager startMenuManager;
    public PlayerInput playerInput;
    public StartMenuButton startGameButton, loadGameButton, settingsButton, quitButton;
    public StartMenuButton[] saveSlotButtons;
}

public static class SceneBuilder
{
    /// <summary>Fields that hold runtime state, not scene references: never filled.</summary>
    public static readonly HashSet<string> Unset = new HashSet<string> { "ActiveStationUI", "InteractingWithMerchant", "storageOwner", "lastPerkButtonSelected",
        "lastTargetInteracted", "SecondaryStorage", "UsedBy", "CurrentArea", "MinigameInteractable", "camerasInScene" };

    // Objects of the scene being built, linked (not copied) where a field asks for their exact type.
    static readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();

    /// <summary>What the host does at launch: hooks scene loading, then builds the first scene.</summary>
    public static SceneObjects Boot()
    {
        StandIn.BuildScene = name => Build(name);
        return Build("StartMenu");
    }

    /// <summary>What the last scene build made.</summary>
    public static SceneObjects Current { get; private set; }

    public static SceneObjects Build(string scene) => Current = scene == "StartMenu" ? BuildStartMenu() : BuildManagers(new SceneObjects());

    public static SceneObjects BuildStartMenu()
    {
        var s = new SceneObjects();
        s.dialogueSystem = BuildDialogueSystem();
        // The save system object's setting: Continue loads the resume scene the essential data names, not the scene saved in.
        SaveSystem.saveCurrentScene = false;
        var gm = Root("GameManager");
        s.gameManager = gm.AddComponent<GameManager>();
        gm.AddComponent<AchievementTracker>();
        // A full energy bar lasts this many real minutes (0 would drain it at once and pass the player out).
        var stats = gm.AddComponent<PlayerStats>();
        Set(stats, "maxMinutesUntilNoEnergy", 20f);
        // One bonus and one malus icon per status effect, by the effect's value (art: placeholders).
        stats.bonusesSprites = Enum.GetNames(typeof(PlayerStats.StatusEffect)).Select(n => Resources.Load<Sprite>("Status Effects/" + n + " Bonus")).ToArray();
        stats.malusesSprites = Enum.GetNames(typeof(PlayerStats.StatusEffect)).Select(n => Resources.Load<Sprite>("Status Effects/" + n + " Malus")).ToArray();
        gm.AddComponent<PlayerInventoryManager>().InventoryGridSize = new Vector2(6, 4);
        gm.AddComponent<BlacksmithManager>();
        gm.AddComponent<InputStateTracker>();
        gm.AddComponent<SteamworksHandler>();
        Set(s.gameManager, "fmodBanks", new[] { "Master", "Master.strings" });
        // Saver keys as the scene sets them: the menu reads the essential data by its key; the others, sharing the object, by type.
        foreach (var saver in gm.GetComponents<Saver>()) saver.appendSaverTypeToKey = true;
        s.gameManager.key = "ESSENTIAL_DATA";
        Set(gm.GetComponent<BlacksmithManager>(), "itemsDatabase", Resources.Load<ItemsDatabase>("ItemsDatabase"));
        var tracker = gm.GetComponent<AchievementTracker>();
        foreach (var (field, faction) in new[] { ("strom", "LUMBERJACKS"), ("vox", "HUNTERS"), ("lupal", "ALCHEMISTS"), ("velhem", "SHIPWRIGHTS"), ("malima", "MINERS") })
            Set(tracker, field, Resources.Load<WTIHFaction>("Factions/" + faction));
        Set(tracker, "foodItems", new[] { "Misc_Bread", "Misc_Meat_Pie", "Misc_Red_Banana" }.Select(n => Resources.Load<Item>("Items/" + n)).ToArray());
        // The quests GameManager hands out through Lua; the repair effect (a renderer on its root and on its first child).
        s.gameManager.findingDrystanQuest = Resources.Load<PixelCrushers.QuestMachine.Quest>("Quests/FindingDrystan");
        s.gameManager.snowyFieldQuest = Resources.Load<PixelCrushers.QuestMachine.Quest>("Quests/SnowyField");
        UI<SpriteRenderer>(Set(s.gameManager, "repairVFX", UI<SpriteRenderer>(Prefabs(gm), "Repair VFX").gameObject), "Sprite");
        Fill(s.gameManager, 1);
        gm.SetActive(true);
        BuildManagers(s);

        // The menu's canvas also holds the scene's PlayerInput ("Send Messages": OnCancel, OnPause reach StartMenuManager).
        var menu = Root("StartMenu");
        s.playerInput = Input(menu);
        var m = s.startMenuManager = menu.AddComponent<StartMenuManager>();
        var buttons = UI<CanvasGroup>(menu, "Buttons");
        var slots = UI<CanvasGroup>(menu, "Save Slots");
        slots.gameObject.SetActive(false);
        s.startGameButton = MenuButton(buttons, "Start Game", () => m.LoadFromSaveSlot(-1));
        s.loadGameButton = MenuButton(buttons, "Load Game", m.ChangeStartMenuWindow);
        s.settingsButton = MenuButton(buttons, "Settings", m.OnSettings);
        s.quitButton = MenuButton(buttons, "Quit", m.OnQuit);
        s.saveSlotButtons = Enumerable.Range(0, 3).Select(i => MenuButton(slots, "Save Slot " + (i + 1), () => m.LoadFromSaveSlot(i), true)).ToArray();
        Set(m, "buttonCanvas", buttons);
        Set(m, "saveSlotsCanvas", slots);
        Set(m, "startGameButton", s.startGameButton);
        Set(m, "settingsButton", s.settingsButton);
        Set(m, "saveSlotButtons", s.saveSlotButtons);
        foreach (var v in new[] { "HumbleSplash", "WeltarelSplash", "WeltarelSplashLowRes" })
            Set(m, v, UI<VideoPlayer>(menu, v)).clip = new VideoClip { name = v, length = 1 };
        Fill(m, 1);
        ((Image)Get(m, "splashBackground")).gameObject.SetActive(false);
        menu.SetActive(true);
        return s;
    }

    /// <summary>The managers every scene holds: camera, event system, UI and its windows, world UI, time, loader, music.</summary>
    public static SceneObjects BuildManagers(SceneObjects s)
    {
        shared.Clear();
        var cam = Root("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<CinemachineBrain>();
        cam.SetActive(true);
        s.eventSystem = Root("EventSystem").AddComponent<EventSystem>();
        s.eventSystem.gameObject.SetActive(true);
        s.uiManager = BuildUI();

        var world = Root("WorldUI");
        s.worldUIManager = world.AddComponent<WorldUIManager>();
        Fill(s.worldUIManager, 2);
        // The tool selector's five slots (frame, icon, durability bar) and the progress bar's fill.
        var sel = s.worldUIManager.ItemSelector;
        var slots = Enumerable.Range(0, 5).Select(i => UI<CanvasGroup>(sel.gameObject, "Slot " + i).gameObject).ToArray();
        Set(sel, "Slots", slots.Select(f => UI<Image>(f, "Icon")).ToArray());
        Set(sel, "BarFills", slots.Select(f => UI<Image>(UI<RectTransform>(f, "Bar").gameObject, "Fill")).ToArray());
        UI<Image>(s.worldUIManager.ProgressBar.gameObject, "Fill");
        sel.gameObject.SetActive(false); // opened by ItemSelector.Open
        world.SetActive(true);

        var time = Root("TimeManager");
        s.timeManager = time.AddComponent<TimeManager>();
        UI<DayNightManager>(time, "DayNight");
        Set(s.timeManager, "realMinutesPerDay", 24f);
        Set(s.timeManager, "startOnDaytime", true);
        time.SetActive(true);

        var camManager = Root("CameraManager");
        s.cameraManager = camManager.AddComponent<CameraManager>();
        var loader = Root("LevelLoader");
        s.loaderAnimator = loader.AddComponent<LoaderAnimator>();
        s.loaderAnimator.animator = Set(s.cameraManager, "levelLoader", UI<Animator>(loader, "Animator"));
        Fill(s.cameraManager, 1);
        Fill(s.loaderAnimator, 1);
        ((CanvasGroup)Get(s.loaderAnimator, "coverCanvas")).alpha = 0; // the loader's cover rests clear between its crossfades
        camManager.SetActive(true);
        loader.SetActive(true);

        var music = Root("MusicAndAmbiance");
        music.AddComponent<MusicAndAmbiancePlayer>();
        music.SetActive(true);
        return s;
    }

    // UIManager's canvas: each window its own child (windows closed), the settings and codex beside the pause menu.
    static UIManager BuildUI()
    {
        var canvas = Root("UIManager");
        var ui = canvas.AddComponent<UIManager>();
        var parts = new List<Component>();
        foreach (var f in Fields(typeof(UIManager)).Where(f => Fillable(f.FieldType)))
        {
            var w = UI(canvas, f.Name, f.FieldType);
            f.SetValue(ui, w);
            parts.Add(shared[f.FieldType] = w);
        }
        var pause = ui.PauseMenu;
        var settings = Set(pause, "settings", UI<SettingsWindowManager>(canvas, "Settings"));
        parts.Add(settings);
        parts.Add(Set(pause, "codex", UI<CodexManager>(canvas, "Codex")));
        var pauseButtons = Set(pause, "buttonWindowParent", UI<RectTransform>(pause.gameObject, "Buttons"));
        foreach (var (name, click) in new (string, UnityEngine.Events.UnityAction)[] { ("Resume", pause.CloseUI), ("Settings", pause.OnOpenSettings), ("Codex", pause.OnOpenCodex), ("Main Menu", pause.OnReturnToStart), ("Quit", pause.OnQuit) })
            UI<Button>(pauseButtons.gameObject, name).onClick.AddListener(click);
        BuildSettings(settings);
        ui.UIButtonAtlas = new UnityEngine.U2D.SpriteAtlas { name = "UI Buttons" };
        ui.cameraFadeImage = UI<Image>(canvas, "CameraFade");
        ui.cameraFadeImage.color = new Color(0, 0, 0, 0);
        parts.Add(ui);
        foreach (var c in parts)
        {
            Fill(c, 2);
            // The bag stays on (OpenUI shows its panes); the other windows open by being enabled.
            if (c is StorageUI bag) { bag.PlayerInventory.gameObject.SetActive(false); bag.MerchantUI.gameObject.SetActive(false); }
            else if (c is IUIWindow || c is RepairableItemWindow) c.gameObject.SetActive(false);
        }
        // The modal window's three choices, each with its label; the pause menu's frames (art: 100x60 placeholders).
        foreach (var n in new[] { "First", "Second", "Third" }) UI<TextMeshProUGUI>(UI<Button>((GameObject)Get(ui.ModalWindow, "footer"), n).gameObject, "Text");
        foreach (var f in new[] { "pauseMenuSmall", "pauseMenuLarge" }) Set(pause, f, new Sprite { name = f, rect = new Rect(0, 0, 100, 60) });
        var help = (Component)Get(pause, "statusHelpWindow");
        Fill(Set(help, "shortStatusEffect", UI<StatusEffectListItem>(Prefabs(help), "Status Effect").gameObject).GetComponent<StatusEffectListItem>(), 1);
        BuildBag(ui.StorageUI);
        for (int i = 0; i < 9; i++) UI<Image>(((Transform)Get(ui.RecipeReader, "slotsParent")).gameObject, "Slot " + i).gameObject.AddComponent<StorageSlot>();
        Fill(((GameObject)Get(ui.RepairableItemWindow, "itemSlotPrefab")).AddComponent<RepairableItemSlot>(), 0);
        // The book's two pages, which the reader writes to.
        var book = (GameObject)Get(ui.TextReader, "bookParent");
        Set(ui.TextReader, "bookTexts", new[] { "Left Page", "Right Page" }.Select(n => UI<TextMeshProUGUI>(book, n)).ToArray());
        // The lock window's three disks (top, middle and bottom images) and its four signs (art).
        Set(ui.LockUI, "signs", Enumerable.Range(0, 4).Select(i => new Sprite { name = "Sign " + i }).ToArray());
        for (int i = 0; i < 3; i++)
        {
            var disk = UI<LockRotatingDisk>(((Transform)Get(ui.LockUI, "lockDisksParent")).gameObject, "Disk " + i);
            foreach (var (part, y) in new[] { ("top", 1f), ("mid", 0f), ("bottom", -1f) })
                Set(disk, part + "Element", UI<Image>(disk.gameObject, part)).transform.localPosition = new Vector3(0, y, 0);
        }
        // The radial selector's entry: button, item parts, durability bar.
        var entry = (GameObject)Get(ui.RadialItemSelector, "entryPrefab");
        entry.AddComponent<Button>();
        var e = entry.AddComponent<RadialMenuEntry>();
        Set(e, "durabilityBarFill", UI<Image>(UI<Image>(entry, "Durability Bar").gameObject, "Fill"));
        Fill(e, 0);
        // The HUD: three recipe pins, the help button opening the help window, whose close button closes it.
        var pins = UI<RecipePinsManager>(ui.InSceneHUD.gameObject, "Recipe Pins");
        Set(pins, "pins", Enumerable.Range(0, 3).Select(i =>
        {
            var b = UI<Button>(pins.gameObject, "Pin " + i);
            var p = b.gameObject.AddComponent<PinButton>();
            b.onClick.AddListener(p.HandleButtonPress);
            AssemblyGrid(p, p.gameObject);
            Fill(p, 0);
            return p;
        }).ToArray());
        ui.HelpButton.onClick.AddListener(ui.ShowHelpWindow);
        var helpWindow = (HelpWindow)Get(ui, "helpWindow");
        ((GameObject)Get(helpWindow, "closeButton")).AddComponent<Button>().onClick.AddListener(helpWindow.CloseUI);
        canvas.SetActive(true);
        return ui;
    }

    /// <summary>An assembly grid as a pin or the item codex shows it: nine slots and nine images.</summary>
    public static void AssemblyGrid(Component owner, GameObject parent)
    {
        var slots = Set(owner, "gridSlotParent", UI<Transform>(parent, "Slots"));
        var images = Set(owner, "gridImageParent", UI<Transform>(parent, "Images"));
        for (int k = 0; k < 9; k++)
        {
            UI<Image>(slots.gameObject, "Slot").gameObject.AddComponent<StorageSlot>();
            UI<Image>(images.gameObject, "Image");
        }
    }

    // The bag: the slot and item button prefabs its grids copy; the inventory, chest and wardrobe grids; the delivery and merchant entries.
    static void BuildBag(StorageUI ui)
    {
        var holder = ui.PlayerInventory.slotPrefab.transform.parent.gameObject;
        var slot = UI<Image>(holder, "Slot").gameObject;
        slot.AddComponent<StorageSlot>();
        var button = UI<Button>(holder, "Item Button").gameObject;
        var ib = button.AddComponent<ItemButton>();
        ib.buttonGroup = button.AddComponent<CanvasGroup>();
        ib.itemImage = UI<Image>(UI<RectTransform>(button, "Image Holder").gameObject, "Item Image");
        Fill(ib, 0);
        void Grid(StorageManager s, StorageManager.StorageType type, GameObject b)
        {
            s.storageType = type;
            s.slotSize = 40;
            s.gridSize = new Vector2(5, 4);
            s.slotPrefab = type == StorageManager.StorageType.UNLIMITED ? null : slot;
            s.itemButtonPrefab = b;
            s.slotParent = UI<RectTransform>(s.gameObject, "Slot Parent");
            s.buttonParent = UI<RectTransform>(s.gameObject, "Button Parent");
        }
        Grid(ui.PlayerInventory, StorageManager.StorageType.INVENTORY, button);
        Grid(ui.chestTemplate.AddComponent<StorageManager>(), StorageManager.StorageType.CHEST, button);
        var wardrobe = ui.unlimitedStorageTemplate.AddComponent<UnlimitedStorageManager>();
        var entry = UI<Button>(holder, "Wardrobe Entry").gameObject;
        entry.AddComponent<WTIHScroll>();
        Fill(entry.AddComponent<UnlimitedItemButton>(), 0);
        Grid(wardrobe, StorageManager.StorageType.UNLIMITED, entry);
        var scroll = Set(wardrobe, "scrollView", UI<ScrollRect>(wardrobe.gameObject, "Scroll View"));
        wardrobe.buttonParent.SetParent(scroll.transform, false); // the entries scroll
        scroll.content = (RectTransform)wardrobe.buttonParent;
        Fill(wardrobe, 1);
        UI<Image>(ui.DeliverableEntry, "Image");
        UI<TextMeshProUGUI>(ui.DeliverableEntry, "Text");
        UI<TextMeshProUGUI>(ui.ConfirmDeliveryButton.gameObject, "Text");
        var m = ui.MerchantUI;
        var merchant = (GameObject)Get(m, "merchantButtonPrefab");
        merchant.AddComponent<Button>();
        merchant.AddComponent<WTIHScroll>();
        Fill(merchant.AddComponent<UnlimitedItemButton>(), 0);
        var view = UI<ScrollRect>(m.gameObject, "Scroll View");
        view.content = (RectTransform)m.itemsParent;
        m.itemsParent.SetParent(view.transform, false);
    }

    // The settings window: a tab per page (general, audio, controls), each page a scroll view (then the two markers SetScroll reads)
    // of rows: the row object, named as its label key reads it, holds its label first, then its control, wired as the scene wires it.
    static void BuildSettings(SettingsWindowManager w)
    {
        var tabs = Set(w, "TabGroup", UI<UITabGroup>(w.gameObject, "Tabs"));
        var pages = Set(tabs, "windowParent", UI<RectTransform>(w.gameObject, "Pages"));
        var g = Set(w, "generalSettings", UI<GeneralSettingsManager>(pages.gameObject, "General"));
        var a = Set(w, "audioSettings", UI<AudioManager>(pages.gameObject, "Audio"));
        var r = Set(w, "rebindingUI", UI<RebindingUI>(pages.gameObject, "Controls"));
        var content = new Component[] { g, a, r }.Select(p =>
        {
            var tab = UI<Button>(tabs.gameObject, p.name).gameObject;
            tab.AddComponent<UITabButton>();
            UI<TextMeshProUGUI>(tab, "Text");
            var view = UI<ScrollRect>(p.gameObject, "Scroll View");
            UI<RectTransform>(p.gameObject, "Top");
            UI<RectTransform>(p.gameObject, "Bottom");
            return view.content = UI<RectTransform>(view.gameObject, "Content");
        }).ToArray();
        Set(w, "startingTab", tabs.GetComponentInChildren<UITabButton>(true));
        T Row<T>(Component owner, string field, int page, string name) where T : Component
        {
            var row = UI<RectTransform>(content[page].gameObject, name).gameObject;
            if (field != null) Set(owner, field, row);
            UI<TextMeshProUGUI>(row, "Label");
            return typeof(T) == typeof(Toggle) ? row.AddComponent<T>() : UI<T>(row, typeof(T).Name);
        }
        TMP_Dropdown Dropdown(Component owner, string field, int page, string name, UnityEngine.Events.UnityAction<int> changed)
        {
            var d = Row<TMP_Dropdown>(owner, field, page, name);
            d.captionText = UI<TextMeshProUGUI>(d.gameObject, "Caption");
            d.onValueChanged.AddListener(changed);
            return d;
        }
        TextMeshProUGUI ResetButton(int page, UnityEngine.Events.UnityAction click)
        {
            var b = UI<Button>(content[page].gameObject, "Reset");
            b.onClick.AddListener(click);
            return UI<TextMeshProUGUI>(b.gameObject, "Text");
        }

        Set(g, "contentWindow", content[0].gameObject);
        Dropdown(g, "language", 0, "Language", _ => g.ChangeLanguage());
        Dropdown(g, "resolution", 0, "Resolution", _ => g.ChangeResolution());
        Dropdown(g, "refreshRate", 0, "Refresh Rate", _ => g.ChangeRefreshRate());
        Dropdown(g, "fullscreenMode", 0, "Fullscreen Mode", _ => g.ChangeFullscreenMode());
        Row<Slider>(g, null, 0, "Zoom").onValueChanged.AddListener(g.SetZoom);
        var scale = Row<Slider>(g, "uiScale", 0, "UI Scale");
        scale.maxValue = 10;
        scale.wholeNumbers = true;
        scale.onValueChanged.AddListener(g.SetUIScale);
        foreach (var (field, name, set) in new (string, string, Action<Toggle>)[] { ("screenshake", "Screenshake", g.SetScreenshake),
            ("rumble", "Rumble", g.SetRumble), ("tutorial", "Tutorial", g.SetTutorial), ("buttonPrompts", "Button Prompts", g.ShowButtonPrompts) })
        {
            var t = Row<Toggle>(g, field, 0, name);
            t.onValueChanged.AddListener(_ => set(t));
        }
        Set(g, "resetText", ResetButton(0, g.ResetSettings));

        Set(a, "contentWindow", content[1].gameObject);
        Dropdown(a, "soundOutput", 1, "Sound Output", a.ChangeSoundOutput);
        Set(a, "busSliders", new[] { "Master", "Music", "SFX" }.Select(bus => Row<Slider>(a, null, 1, bus).transform.parent.gameObject).ToArray());

        Set(r, "contentWindow", content[2]);
        var actions = Resources.Load<InputActionAsset>("Input/PlayerControls");
        foreach (var name in new[] { "Jump", "MainInteract", "SecondInteract", "ThirdInteract", "Cancel", "Pause", "ToggleJournal", "ToggleCodex" })
        {
            var b = UI<RebindingButton>(content[2].gameObject, name);
            b.gameObject.AddComponent<Button>();
            UI<TextMeshProUGUI>(b.gameObject, "Text");
            var prompt = Set(b, "buttonPrompt", UI<ButtonPrompt>(b.gameObject, "Prompt"));
            prompt.gameObject.AddComponent<Image>();
            Set(prompt, "isWorldPrompt", false);
            Set(b, "waitingForInputObject", UI<RectTransform>(b.gameObject, "Waiting For Input").gameObject);
            Set(b, "actionReference", InputActionReference.Create(actions.FindAction("Player/" + name)));
        }
        Set(r, "resetText", ResetButton(2, r.ResetControlsToDefault));
        Set(r, "resetButton", content[2].Find("Reset").gameObject);
    }

    // The Dialogue Manager (kept across scenes): database, text table, the game's Lua console, its dialogue UI with the panels closed.
    static DialogueSystemController BuildDialogueSystem()
    {
        var go = Root("Dialogue Manager");
        var d = go.AddComponent<DialogueSystemController>();
        d.initialDatabase = Resources.Load<DialogueDatabase>("DialogueDatabase");
        d.displaySettings.localizationSettings.textTable = Resources.Load<TextTable>("TextTable");
        go.AddComponent<UILocalizationManager>().textTable = d.displaySettings.localizationSettings.textTable;
        go.AddComponent<WTIHLuaConsole>();
        var ui = d.dialogueUI = UI<WTIHDialogueUI>(go, "Dialogue UI");
        var c = ui.conversationUIElements;
        c.mainPanel = UI<UIPanel>(ui.gameObject, "Main Panel");
        c.subtitlePanels = new StandardUISubtitlePanel[] { Panel<WTIHSubtitleUIPanel>(c.mainPanel, "NPC Subtitle Panel"),
            Panel<WTIHSubtitleUIPanel>(c.mainPanel, "PC Subtitle Panel"), Panel<WTIHNarratorUIPanel>(c.mainPanel, "Narrator Panel"),
            Panel<WTIHScreamingUIPanel>(c.mainPanel, "Screaming Panel") };
        c.defaultNPCSubtitlePanel = c.subtitlePanels[0];
        c.defaultPCSubtitlePanel = c.subtitlePanels[1];
        var menu = UI<WTIHResponseUIPanel>(c.mainPanel.gameObject, "Response Menu Panel");
        c.defaultMenuPanel = menu;
        menu.pcImage = Portraits(menu);
        menu.buttonTemplateHolder = UI<RectTransform>(menu.gameObject, "Buttons");
        var b = menu.buttonTemplate = UI<WTIHResponseUIButton>(menu.buttonTemplateHolder.gameObject, "Response Button");
        b.button = b.gameObject.AddComponent<Button>();
        Fill(b, 1);
        Fill(menu, 1);
        foreach (var p in c.subtitlePanels.Append<UIPanel>(menu).Append(c.mainPanel)) p.gameObject.SetActive(false);
        b.gameObject.SetActive(false);
        go.SetActive(true);
        return d;
    }

    static T Panel<T>(UIPanel main, string name) where T : StandardUISubtitlePanel
    {
        var p = UI<T>(main.gameObject, name);
        p.portraitImage = Portraits(p);
        Fill(p, 1);
        p.subtitleText.textMeshProUGUI.gameObject.AddComponent<FMODSubtitleTypeWriterEffect>(); // lines typed with a voice
        return p;
    }

    // Speaker and listener portraits side by side: the panels find the listener beside the speaker's image.
    static Image Portraits(Component panel)
    {
        var holder = UI<RectTransform>(panel.gameObject, "Portraits").gameObject;
        UI<Image>(holder, "Listener");
        return UI<Image>(holder, "Speaker");
    }

    static StartMenuButton MenuButton(Component parent, string name, UnityEngine.Events.UnityAction click, bool withDelete = false)
    {
        var b = UI<StartMenuButton>(parent.gameObject, name);
        b.gameObject.AddComponent<Button>().onClick.AddListener(click);
        Set(b, "mainText", UI<TextMeshProUGUI>(b.gameObject, "Text")).text = name;
        Set(b, "subtextText", UI<TextMeshProUGUI>(b.gameObject, "Subtext"));
        Set(b, "selection", UI<Image>(b.gameObject, "Selection"));
        if (withDelete) Set(b, "deleteButton", UI<Button>(b.gameObject, "Delete").gameObject);
        return b;
    }

    /// <summary>A PlayerInput with the game's input actions ("Send Messages" to the object's components), as each scene's input object has.</summary>
    public static PlayerInput Input(GameObject go)
    {
        var p = go.AddComponent<PlayerInput>();
        p.actions = Resources.Load<InputActionAsset>("Input/PlayerControls");
        p.defaultActionMap = "Player";
        return p;
    }

    // ---- small reflective helpers ----

    /// <summary>A new root object, inactive until built (as a scene's objects wake together once loaded).</summary>
    public static GameObject Root(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        return go;
    }

    public static T UI<T>(GameObject parent, string name) where T : Component => (T)UI(parent, name, typeof(T));

    /// <summary>A new child object holding a component of that type (a RectTransform, as UI objects have).</summary>
    public static Component UI(GameObject parent, string name, Type type)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return type == typeof(GameObject) ? go.transform : typeof(Transform).IsAssignableFrom(type) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
    }

    /// <summary>Sets a serialized field by the name the class declares (private ones of base classes too); returns the value.</summary>
    public static T Set<T>(object target, string field, T value)
    {
        Field(target.GetType(), field).SetValue(target, value);
        return value;
    }

    public static object Get(object target, string field) => Field(target.GetType(), field).GetValue(target);

    static FieldInfo Field(Type t, string name) => Fields(t).FirstOrDefault(f => f.Name == name) ?? throw new MissingFieldException(t.Name, name);

    static IEnumerable<FieldInfo> Fields(Type type)
    {
        for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsInitOnly && ((int)f.Attributes & 0x80) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    yield return f;
    }

    // The game's and Pixel Crushers' classes are filled; engine parts (Button, Image...) keep their own defaults.
    static bool Fillable(Type t) => (t.Namespace ?? "PixelCrushers").StartsWith("PixelCrushers");

    static bool IsPart(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract;

    /// <summary>
    /// Gives every still-null serialized field of a scene-part type (GameObject or a component) an object: the scene's own one of
    /// that exact type if built, else a new child named after the field (arrays: one element; prefab and template fields: under an
    /// inactive holder, as assets are not live), filled in turn to the given depth. Asset fields (sprites, clips, data) stay null.
    /// </summary>
    public static void Fill(object target, int depth, GameObject owner = null)
    {
        owner ??= ((Component)target).gameObject;
        foreach (var f in Fields(target.GetType()))
        {
            var t = f.FieldType;
            var v = f.GetValue(target);
            if (Unset.Contains(f.Name)) continue;
            if (IsPart(t) && !(v is Object o && o != null))
                f.SetValue(target, Part(owner, f.Name, t, depth));
            else if (t.IsArray && IsPart(t.GetElementType()) && (v == null || ((Array)v).Length == 0))
            {
                var a = Array.CreateInstance(t.GetElementType(), 1);
                a.SetValue(Part(owner, f.Name, t.GetElementType(), depth), 0);
                f.SetValue(target, a);
            }
            else if (v != null && !(v is Object) && t.IsClass && Fillable(t) && depth > 0 && !(v is IEnumerable))
                Fill(v, depth - 1, owner);
        }
    }

    static object Part(GameObject owner, string name, Type t, int depth)
    {
        if (shared.TryGetValue(t, out var existing)) return existing;
        var prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;
        var c = UI(prefab ? Prefabs(owner) : owner, name.Trim('<').Split('>')[0], t);
        if (depth > 0 && Fillable(t)) Fill(c, depth - 1);
        return t == typeof(GameObject) ? c.gameObject : c;
    }

    // The inactive holder of an object's prefabs (assets are not live).
    static GameObject Prefabs(Component owner) => Prefabs(owner.gameObject);
    static GameObject Prefabs(GameObject owner)
    {
        var holder = owner.transform.Find("Prefabs");
        if (holder == null) { holder = UI<RectTransform>(owner, "Prefabs"); holder.gameObject.SetActive(false); }
        return holder.gameObject;
    }
}
