// Jobs 12–17, the in-game menus: pause, return to the start menu, codex, item codex and recipe pins, quest journal, tutorials and help.
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneBuilder;

public class InGameMenuTests : GameFixture
{
    PlayerController player;
    UIManager ui => UIManager.Instance;

    // A new game from the start menu, then the village: its windows' parts as the scene holds them, and the player.
    void Village()
    {
        var menu = Boot();
        Assert.True(StandIn.RunUntil(() => StartMenuManager.PlayedSplashScreen, 900));
        StandIn.Click(menu.startGameButton.gameObject);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "Intro_Harbor"));
        Player();
        SceneHandler.Load("PlayerVillage");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerVillage" && ui != null));
        Player();
    }

    // The player object of the side-view scenes: input, controller, journal, UI input, dialogue events; in control once the scene is in.
    void Player()
    {
        var go = Root("Player");
        Input(go);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController();
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<BoxCollider2D>();
        go.AddComponent<MinigameController>();
        player = go.AddComponent<PlayerController>();
        Set(player, "buffVFX", UI<Elendow.SpritedowAnimator.SpriteAnimator>(go, "Buff VFX"));
        go.AddComponent<WTIHQuestJournal>();
        go.AddComponent<UIInputController>();
        go.AddComponent<WTIHDialogueSystemEvents>();
        go.SetActive(true);
        StandIn.Frame(2);
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        StandIn.Frame(2);
    }

    // A prefab (a live object under an inactive holder), its serialized parts filled.
    static GameObject Prefab(Component owner, string name, params System.Type[] parts)
    {
        var holder = UI<Transform>(owner.gameObject, "Prefabs").gameObject;
        holder.SetActive(false);
        var go = UI<Transform>(holder, name).gameObject;
        foreach (var t in parts) go.AddComponent(t);
        Fill(go.GetComponent(parts.Last()), 1);
        return go;
    }

    // A scroll view as the codex panels hold it: the view between its top and bottom bounds, the content inside.
    static ScrollRect Scroll(Component owner, string field, string top, string bottom)
    {
        var holder = UI<Transform>(owner.gameObject, field).gameObject;
        var scroll = Set(owner, field, UI<ScrollRect>(holder, "View"));
        Set(owner, top, UI<Transform>(holder, "Top"));
        Set(owner, bottom, UI<Transform>(holder, "Bottom"));
        scroll.content = UI<RectTransform>(scroll.gameObject, "Content");
        return scroll;
    }

    // The lists of a codex window (CodexManager, ItemsCodexManager): filter toggles named as the code looks them up, entries.
    static CodexFilter[] CodexLists(SimpleUIWindow codex, params string[] filters)
    {
        foreach (var t in codex.transform.Cast<Transform>().ToList()) Object.DestroyImmediate(t.gameObject);
        var view = Scroll(codex, "filtersScroll", "filtersTop", "filtersBottom");
        var made = Set(codex, "filters", filters.Select(n =>
        {
            var toggle = UI<Toggle>(view.content.gameObject, n);
            UI<TextMeshProUGUI>(toggle.gameObject, "Label");
            toggle.gameObject.AddComponent<WTIHScroll>();
            var f = toggle.gameObject.AddComponent<CodexFilter>();
            toggle.onValueChanged.AddListener(f.UpdateFilters);
            return f;
        }).ToArray());
        Scroll(codex, "scrollRect", "top", "bottom");
        Set(codex, "codexButton", Prefab(codex, "Codex Button", typeof(Button), typeof(WTIHScroll), typeof(CodexButton)));
        if (codex is CodexManager)
        {
            var tabs = Set(codex, "tabGroup", UI<UITabGroup>(codex.gameObject, "Tabs"));
            var buttons = new[] { "NPCs", "Buildings", "Tutorials" }.Select(n =>
            {
                var b = UI<Button>(tabs.gameObject, n);
                b.gameObject.AddComponent<Image>();
                UI<TextMeshProUGUI>(b.gameObject, "Text");
                return b.gameObject.AddComponent<UITabButton>();
            }).ToArray();
            Set(codex, "startingTab", buttons[0]);
        }
        Fill(codex, 1);
        Set(codex, "filterCategories", new CodexFilterCategory[0]);
        return made;
    }

    // The journal window: its panel on itself, the main quests' group, the quest button template, first in the list (a click on
    // its name toggles tracking); and the HUD's tracked-quest list, which the journal repaints.
    UnityUIQuestHUD Journal()
    {
        var journal = ui.QuestJournal;
        journal.mainPanel = journal.gameObject.AddComponent<UIPanel>();
        journal.mainQuestsGroup.text = "Main";
        var b = UI<QuestButtonUI>(journal.questSelectionContentContainer.gameObject, "Quest Button");
        b.gameObject.SetActive(false);
        b.buttonTemplate = UI<UnityUIButtonTemplate>(b.gameObject, "Name");
        b.buttonTemplate.button = b.buttonTemplate.gameObject.AddComponent<Button>();
        b.buttonTemplate.text.textMeshProUGUI = UI<TextMeshProUGUI>(b.buttonTemplate.gameObject, "Text");
        b.trackToggleTemplate = UI<UnityUIToggleTemplate>(b.gameObject, "Track");
        b.trackToggleTemplate.toggle = UI<Toggle>(b.trackToggleTemplate.gameObject, "Toggle");
        StandIn.AddPersistentListener(b.buttonTemplate.button.onClick, (UnityEngine.Events.UnityAction)b.ClickToggle);
        journal.questNameButtonTemplate = b;
        var hud = UI<Transform>(ui.InSceneHUD.gameObject, "Quest Track HUD").gameObject;
        hud.SetActive(false);
        var track = hud.AddComponent<UnityUIQuestHUD>();
        var assign = hud.AddComponent<AssignQuestHUD>();
        Set(assign, "mainQuestGroup", Resources.Load<StringAsset>("Quest Groups/Main"));
        Set(assign, "sideQuestGroup", Resources.Load<StringAsset>("Quest Groups/Side"));
        hud.SetActive(true);
        return track;
    }

    // The item codex: its lists, the recipe lists (two levels in, as UpdateDetails hides their grandparent), the grid.
    ItemsCodexManager ItemsCodex()
    {
        var codex = ui.ItemsCodexManager;
        CodexLists(codex, "Discovered", "Undiscovered", "ALL", "TOOL");
        var lists = UI<Transform>(UI<Transform>(codex.gameObject, "Recipe").gameObject, "Lists").gameObject;
        Set(codex, "leftList", UI<Transform>(lists, "Left"));
        Set(codex, "rightList", UI<Transform>(lists, "Right"));
        UI<TextMeshProUGUI>(Set(codex, "templateItem", Prefab(codex, "Recipe Entry", typeof(Image))), "Text");
        AssemblyGrid(codex, Set(codex, "itemsGrid", UI<Transform>(codex.gameObject, "Grid")).gameObject);
        return codex;
    }

    Button PauseButton(string name) => ui.PauseMenu.transform.Find("Buttons").Find(name).GetComponent<Button>();

    void OpenPause()
    {
        StandIn.Tap("<Keyboard>/escape");
        StandIn.Frame(30);
    }

    // Job 12: Escape → UIInputController.OnPause → PauseMenuManager: time stops, the status list shows, Resume works at time 0.
    [Fact]
    public void PauseKeyStopsTimeAndResumeButtonWorksWhileStopped()
    {
        Village();
        Lua.Run("ActivateStatusEffect(true)");
        OpenPause();
        Assert.True(ui.PauseMenu.gameObject.activeSelf);
        var help = (StatusHelpWindow)Get(ui.PauseMenu, "statusHelpWindow");
        Assert.Equal(new[] { "Lucky", "Rested", "Inspired", "Awake" }, help.GetComponentsInChildren<StatusEffectListItem>().Select(r => r.GetComponentInChildren<TextMeshProUGUI>().text));
        Assert.Same(ui.PauseMenu, ui.CurrentWindow);
        Assert.Equal(0, Time.timeScale);
        float t = Time.time;
        StandIn.RunSeconds(1);
        Assert.Equal(t, Time.time);

        StandIn.Click(PauseButton("Resume").gameObject);
        StandIn.Frame(30);
        Assert.False(ui.PauseMenu.gameObject.activeSelf);
        Assert.Null(ui.CurrentWindow);
        Assert.Equal(1, Time.timeScale);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 12 rules: no pause in a conversation; Escape closes an open window first, then the pause menu; job 13: Cancel keeps the pause.
    [Fact]
    public void PauseKeyUndoesOneThingAtATimeAndCancelKeepsThePause()
    {
        Village();
        Journal();
        player.SwitchCharacterControllerState(CharacterController2D.State.CONVERSATION);
        OpenPause();
        Assert.Null(ui.CurrentWindow);
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);

        StandIn.Tap("<Keyboard>/j");
        StandIn.Frame(30);
        Assert.Same(ui.QuestJournal, ui.CurrentWindow);
        OpenPause(); // closes the journal only
        Assert.Null(ui.CurrentWindow);
        Assert.False(ui.PauseMenu.gameObject.activeSelf);

        OpenPause();
        StandIn.Click(PauseButton("Main Menu").gameObject);
        StandIn.Frame(30);
        StandIn.Click(((GameObject)Get(ui.ModalWindow, "footer")).transform.GetChild(1).gameObject);
        StandIn.Frame(30);
        Assert.False(ui.ModalWindow.gameObject.activeSelf);
        Assert.Same(ui.PauseMenu, ui.CurrentWindow);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("PlayerVillage", SceneHandler.GetCurrentScene().name);
        OpenPause(); // closes the pause menu
        Assert.False(ui.PauseMenu.gameObject.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 13: back from the codex, Main Menu → modal → Confirm → ReturnToStartMenu: the start menu, statics reset, no stale handlers.
    [Fact]
    public void MainMenuButtonConfirmedReturnsToTheStartMenuWithTheGameReset()
    {
        Village();
        Lua.Run("ActivateStatusEffect(true)");
        RecipePinsManager.ItemsPinned.Add(It("Iron_Sword"));
        MapCacheManipulation.PawnsMarkedForDeletion.Add("Boulder");
        CodexLists(ui.PauseMenu.Codex, "Discovered", "Undiscovered", "ALL");
        OpenPause();
        StandIn.Click(PauseButton("Codex").gameObject);
        StandIn.Frame(30);
        OpenPause(); // back from the codex to the pause menu
        Assert.Same(ui.PauseMenu, ui.CurrentWindow);
        StandIn.Click(PauseButton("Main Menu").gameObject);
        StandIn.Frame(30);
        Assert.True(ui.ModalWindow.gameObject.activeSelf);
        Assert.Equal("Main Menu", ((TextMeshProUGUI)Get(ui.ModalWindow, "verticalText")).text);
        var confirm = ((GameObject)Get(ui.ModalWindow, "footer")).transform.GetChild(0);
        Assert.Equal("Confirm", confirm.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal(0, Time.timeScale);

        StandIn.Click(confirm.gameObject);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "StartMenu" && StartMenuManager.PlayedSplashScreen, 900));
        StandIn.Frame(5);
        Assert.NotNull(Object.FindObjectOfType<StartMenuManager>());
        Assert.True(player == null);
        Assert.Equal(1, Time.timeScale);
        Assert.Empty(PlayerStats.ActiveStatuses);
        Assert.Empty(RecipePinsManager.ItemsPinned);
        Assert.Empty(MapCacheManipulation.PawnsMarkedForDeletion);
        Assert.Empty(StandIn.Exceptions);
    }

    // The codex entries as shown: name text and whether the button is greyed (half-transparent, black picture).
    static string[] Entries(SimpleUIWindow codex) => ((ScrollRect)Get(codex, "scrollRect")).content.GetComponentsInChildren<CodexButton>()
        .Select(b => ((TMP_Text)Get(b, "text")).text + (((Image)Get(b, "background")).color.a < 1 ? " (grey)" : "")).ToArray();

    // Job 14: the pause menu's Codex → CodexManager: the met characters; the Undiscovered filter adds the others greyed out.
    [Fact]
    public void CodexFromThePauseMenuGreysOutTheUndiscovered()
    {
        Village();
        StandIn.IsEditor = false; // in the editor every character counts as met
        var codex = ui.PauseMenu.Codex;
        var filters = CodexLists(codex, "Discovered", "Undiscovered", "ALL");
        OpenPause();
        StandIn.Click(PauseButton("Codex").gameObject);
        StandIn.Frame(30);
        Assert.True(codex.gameObject.activeSelf);
        Assert.False(ui.PauseMenu.gameObject.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(new[] { "Gilly", "Stern", "Wade" }, Entries(codex).OrderBy(n => n));

        StandIn.Click(filters[1].gameObject);
        StandIn.Frame(2);
        var all = Entries(codex);
        Assert.Equal(11, all.Length);
        Assert.Equal(8, all.Count(n => n == "??? (grey)"));
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 14 rules: details of a met and an unmet character; the Tutorials tab lists the tutorial seen.
    [Fact]
    public void CodexDetailsHideTheUndiscoveredAndTabsChangeTheList()
    {
        Village();
        StandIn.IsEditor = false;
        Lua.Run("OpenTutorialWindow('Codex')");
        StandIn.Frame(30);
        StandIn.Click(((Button)Get(ui.TutorialUI, "closeButton")).gameObject);
        StandIn.Frame(30);
        var codex = ui.PauseMenu.Codex;
        var filters = CodexLists(codex, "Discovered", "Undiscovered", "ALL");
        OpenPause();
        StandIn.Click(PauseButton("Codex").gameObject);
        StandIn.Frame(30);
        string Title() => ((TMP_Text)Get(codex, "pageTitle")).text;
        string Text() => ((TMP_Text)Get(codex, "description")).text;
        Assert.Equal("Gilly", Title());
        Assert.Equal("The sailor who brought you here.", Text());
        Assert.Equal("Discovered", filters[0].GetComponentInChildren<TMP_Text>().text);

        StandIn.Click(filters[1].gameObject);
        StandIn.Frame(2);
        StandIn.Click(((ScrollRect)Get(codex, "scrollRect")).content.Find("BOWIE").gameObject);
        StandIn.Frame(2);
        Assert.Equal("???", Title());
        Assert.Equal("???", Text());

        var tutorials = ((UITabGroup)Get(codex, "tabGroup")).transform.Find("Tutorials");
        Assert.Equal("Tutorials", tutorials.GetComponentInChildren<TMP_Text>().text);
        StandIn.Click(tutorials.gameObject);
        StandIn.Frame(5);
        Assert.Equal(new[] { "Codex" }, Entries(codex));
        Assert.Empty(StandIn.Exceptions);
    }

    static string[] Pinned => RecipePinsManager.ItemsPinned.Select(i => i.name).ToArray();

    // Pins an entry of the item codex with the mouse: a first click selects it, the next one pins.
    static void ClickEntry(SimpleUIWindow codex, string item, int clicks = 2)
    {
        var entry = ((ScrollRect)Get(codex, "scrollRect")).content.Find(item).gameObject;
        for (int i = 0; i < clicks; i++) { StandIn.PointAt(entry); StandIn.Click(entry); StandIn.Frame(); }
    }

    // Job 15: C → ItemsCodexManager: discovered items; a second click pins (CodexButton), at most three, shown by the HUD's pins.
    [Fact]
    public void ItemCodexKeyShowsDiscoveredItemsAndPinsAtMostThreeRecipes()
    {
        Village();
        var codex = ItemsCodex();
        foreach (var item in new[] { "Iron_Sword", "Steel_Sword", "Iron_Axe", "Iron_Pickaxe" }) Lua.Run($"AddItem('{item}', 1)");
        StandIn.Tap("<Keyboard>/c");
        StandIn.Frame(30);
        Assert.Same(codex, ui.CurrentWindow);
        Assert.Equal(new[] { "Iron Axe", "Iron Pickaxe", "Iron Sword", "Steel Sword" }, Entries(codex).OrderBy(n => n));

        ClickEntry(codex, "Iron_Sword", 1);
        Assert.Empty(Pinned);
        Assert.Equal("Iron Sword", ((TMP_Text)Get(codex, "itemName")).text);
        ClickEntry(codex, "Iron_Sword", 1);
        foreach (var item in new[] { "Steel_Sword", "Iron_Axe", "Iron_Pickaxe" }) ClickEntry(codex, item);
        Assert.Equal(new[] { "Steel_Sword", "Iron_Axe", "Iron_Pickaxe" }, Pinned);
        Assert.EndsWith("(3/3)", ((TMP_Text)Get(codex, "itemsPinnedTitle")).text);

        StandIn.Tap("<Keyboard>/c");
        StandIn.Frame(30);
        Assert.False(codex.gameObject.activeSelf);
        var pins = ui.InSceneHUD.GetComponentsInChildren<PinButton>();
        Assert.Equal(new[] { "Steel Sword", "Iron Axe", "Iron Pickaxe" }, pins.Select(p => ((TMP_Text)Get(p, "itemName")).text));
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 15 rules: only discovered assembly recipes pin; a click on a pinned one, Q, or the HUD pin unpins.
    [Fact]
    public void PinsIgnoreUndiscoveredAndOtherItemsAndUnpinByClickQAndTheHudPin()
    {
        Village();
        var codex = ItemsCodex();
        foreach (var item in new[] { "Iron_Sword", "Steel_Sword", "Resource_Iron_Ore" }) Lua.Run($"AddItem('{item}', 1)");
        StandIn.Tap("<Keyboard>/c");
        StandIn.Frame(30);
        ClickEntry(codex, "Resource_Iron_Ore"); // not an assembly recipe
        ClickEntry(codex, "Iron_Sword");
        ClickEntry(codex, "Steel_Sword");
        ClickEntry(codex, "Iron_Sword"); // again: unpins
        Assert.Equal(new[] { "Steel_Sword" }, Pinned);
        StandIn.Click(((CodexFilter[])Get(codex, "filters"))[1].gameObject);
        StandIn.Frame(2);
        ClickEntry(codex, "Iron_Axe"); // not discovered
        Assert.Equal(new[] { "Steel_Sword" }, Pinned);

        StandIn.Tap("<Keyboard>/q"); // unpins all, on release
        StandIn.Frame();
        Assert.Empty(Pinned);
        ClickEntry(codex, "Iron_Sword");
        ClickEntry(codex, "Steel_Sword");
        StandIn.Tap("<Keyboard>/c");
        StandIn.Frame(30);
        StandIn.Click(ui.InSceneHUD.GetComponentInChildren<PinButton>().gameObject); // outside the assembly station: unpins
        Assert.Equal(new[] { "Steel_Sword" }, Pinned);
        Assert.Empty(StandIn.Exceptions);
    }

    static string[] Titles(Transform list) => list.GetComponentsInChildren<QuestButtonUI>().Select(b => b.buttonTemplate.text.text).ToArray();

    // Job 16: J → WTIHQuestJournalUI lists the active quests, main first; a click on one tracks it alone (QuestButtonUI, HUD).
    [Fact]
    public void JournalKeyListsTheActiveQuestsAndTracksTheChosenOne()
    {
        Village();
        var hud = Journal();
        GameManager.Instance.findingDrystanQuest = Resources.Load<Quest>("Quests/FindingDrystan");
        Lua.Run("AddFindingDrystanQuest()");
        new GameObject("Bridge Quest Giver").AddComponent<GiveQuest>();
        StandIn.Frame();
        Object.FindObjectOfType<GiveQuest>().GiveQuestToPlayer(Resources.Load<Quest>("Quests/FixingBridge"));
        StandIn.Tap("<Keyboard>/j");
        StandIn.Frame(30);
        var journal = ui.QuestJournal;
        Assert.Same(journal, ui.CurrentWindow);
        Assert.Equal(new[] { "Finding Drystan", "Fixing the Bridge" }, Titles(journal.questSelectionContentContainer));
        Assert.Equal(new[] { "FindingDrystan" }, hud.trackedQuests.Select(q => q.id.value));

        var bridge = journal.questSelectionContentContainer.GetComponentsInChildren<QuestButtonUI>()[1];
        StandIn.Click(bridge.buttonTemplate.button.gameObject);
        StandIn.Frame();
        Assert.Equal(new[] { "FixingBridge" }, hud.trackedQuests.Select(q => q.id.value));
        Assert.Equal(new[] { "FixingBridge" }, player.QuestJournal.questList.Where(q => q.showInTrackHUD).Select(q => q.id.value));
        StandIn.Tap("<Keyboard>/j");
        StandIn.Frame(30);
        Assert.Null(ui.CurrentWindow);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 16 rules: no journal in a conversation; a click on the tracked quest untracks it.
    [Fact]
    public void JournalStaysShutInConversationAndTheTrackedQuestUntracksOnClick()
    {
        Village();
        var hud = Journal();
        GameManager.Instance.findingDrystanQuest = Resources.Load<Quest>("Quests/FindingDrystan");
        Lua.Run("AddFindingDrystanQuest()");
        player.SwitchCharacterControllerState(CharacterController2D.State.CONVERSATION);
        StandIn.Tap("<Keyboard>/j");
        StandIn.Frame(30);
        Assert.Null(ui.CurrentWindow);
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        StandIn.Tap("<Keyboard>/j");
        StandIn.Frame(30);
        var drystan = ui.QuestJournal.questSelectionContentContainer.GetComponentsInChildren<QuestButtonUI>().Single();
        StandIn.Click(drystan.buttonTemplate.button.gameObject);
        StandIn.Frame();
        Assert.Empty(hud.trackedQuests);
        Assert.Empty(StandIn.Exceptions);
    }

    static bool Seen(string tutorial) => TutorialManager.AllTutorials.First(t => t.name.Contains(tutorial)).Discovered;

    // Job 17: Lua OpenTutorialWindow shows a tutorial once; ShowTutorialOnEnable shows another; the help button opens HelpWindow.
    [Fact]
    public void TutorialShowsOnceAndHelpButtonOpensHelp()
    {
        Village();
        var tutorial = ui.TutorialUI;
        Lua.Run("OpenTutorialWindow('Codex')");
        StandIn.Frame(30);
        Assert.Same(tutorial, ui.CurrentWindow);
        Assert.Equal("Codex", ((TMP_Text)Get(tutorial, "subtitle")).text);
        Assert.Equal("How to use: codex.", ((TMP_Text)Get(tutorial, "text")).text);
        Assert.True(Seen("Codex"));
        var close = (Button)Get(tutorial, "closeButton");
        Assert.Same(close.gameObject, EventSystem.current.currentSelectedGameObject);
        StandIn.Click(close.gameObject);
        StandIn.Frame(30);
        Assert.False(tutorial.gameObject.activeSelf);
        Assert.Null(ui.CurrentWindow);

        Lua.Run("OpenTutorialWindow('Codex')");
        StandIn.Frame(30);
        Assert.False(tutorial.gameObject.activeSelf);

        var onEnable = Root("Movement Tutorial Trigger").AddComponent<ShowTutorialOnEnable>();
        Set(onEnable, "tutorials", new[] { new TutorialCondition { tutorial = TutorialManager.AllTutorials.First(t => t.name == "T1_A_Movement") } });
        onEnable.gameObject.SetActive(true);
        StandIn.Frame(30);
        Assert.Equal("How to use: movement.", ((TMP_Text)Get(tutorial, "text")).text);
        StandIn.Click(close.gameObject);
        StandIn.Frame(30);

        // The HUD's help button opens the help window; its close button closes it.
        var help = (HelpWindow)Get(ui, "helpWindow");
        var helpClose = (GameObject)Get(help, "closeButton");
        StandIn.Click(ui.HelpButton.gameObject);
        StandIn.Frame(10);
        Assert.Same(help, ui.CurrentWindow);
        Assert.Same(helpClose, EventSystem.current.currentSelectedGameObject);
        StandIn.Click(helpClose);
        StandIn.Frame(30);
        Assert.False(help.gameObject.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 17 rules: a false Lua condition and the setting off show nothing (the latter marks it seen); Anvil tutorials repeat.
    [Fact]
    public void TutorialsSkipOnAFalseConditionAndWithTheSettingOffAndAnvilOnesRepeat()
    {
        Village();
        var tutorial = ui.TutorialUI;
        var onEnable = Root("Tutorial Trigger").AddComponent<ShowTutorialOnEnable>();
        Set(onEnable, "tutorials", new[] { new TutorialCondition { tutorial = TutorialManager.AllTutorials.First(t => t.name == "T1_B_Interaction"), luaCondition = "return false" } });
        onEnable.gameObject.SetActive(true);
        StandIn.Frame(30);
        Assert.False(tutorial.gameObject.activeSelf);
        Assert.False(Seen("Interaction"));

        // Anvil tutorials show each time.
        for (int i = 0; i < 2; i++)
        {
            Lua.Run("OpenTutorialWindow('Anvil')");
            StandIn.Frame(30);
            Assert.Same(tutorial, ui.CurrentWindow);
            StandIn.Click(((Button)Get(tutorial, "closeButton")).gameObject);
            StandIn.Frame(30);
        }

        TutorialManager.ShowTutorial = false; // the tutorials setting off
        Lua.Run("OpenTutorialWindow('Inventory')");
        StandIn.Frame(30);
        Assert.False(tutorial.gameObject.activeSelf);
        Assert.True(Seen("Inventory"));
        Assert.Empty(StandIn.Exceptions);
    }
}
