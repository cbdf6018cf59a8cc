// Group A, jobs 2–7: new game, continue a saved game, save slots and delete, quit, the opening intro, the player's name.
using System;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneBuilder;

public class StartMenuTests : GameFixture
{
    // What each in-game scene holds beyond the managers and the player.
    readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

    // Starts the game as a new process does (same data folder) and waits out the splash.
    SceneObjects Launch()
    {
        // Static state lives on across launches in one process, so each reset below restores a
        // value a new process would start with. If PlayedSplashScreen stayed true after an earlier
        // Launch, the wait at the end would pass at once instead of waiting out the splash.
        StandIn.Reset();
        StartMenuManager.PlayedSplashScreen = false;
        SceneHandler.loadingFrom = SceneHandler.LoadingFrom.DEFAULT;
        PlayerCampManager.LastSafeMapLocation = SorrowValleyCampManager.LastSorrowValleyCampEntrance = Vector3Int.zero;
        // Both alert queues are private static fields, reached by reflection and emptied so alerts
        // raised in an earlier run don't show up in this one.
        foreach (var q in new[] { "alertsToDisplay", "priorityAlerts" })
            ((Queue<Alert>)typeof(WorldUIManager).GetField(q, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        // The menu objects come from Boot before the hook below is set. The hook also returns
        // early for StartMenu, so a later return to the start menu gets only the shared build.
        var menu = Boot();
        StandIn.BuildScene = n =>
        {
            Build(n);
            if (n == "StartMenu") return;
            // Every in-game scene except the title cutscene gets a player whose DialogueActor is
            // "PLAYER". The name test later reads this actor's Display Name.
            if (n != "Intro_TitleScreen") Scenes.Player(go => go.GetComponent<DialogueActor>().actor = "PLAYER");
            // The test's own builder runs last, after the player exists, so code such as NameEntry
            // can use PlayerController.Instance.
            if (scenes.TryGetValue(n, out var build)) build();
        };
        Assert.True(StandIn.RunUntil(() => StartMenuManager.PlayedSplashScreen, 900));
        return menu;
    }

    // Opens a modal with a click, checks its question and picks a choice.
    static void Choose(GameObject opener, string question, string choice)
    {
        // The 20 frames after each click give the modal time to open, and then time to close once
        // a choice is made.
        StandIn.Click(opener);
        StandIn.Frame(20);
        var modal = UIManager.Instance.ModalWindow;
        // The question is read from the modal's private verticalText field, so a changed wording
        // fails here.
        Assert.Equal(question, ((TextMeshProUGUI)Get(modal, "verticalText")).text);
        // The choice is found by its label text among the footer labels, and the label's parent is
        // clicked. Single throws if no label, or more than one, carries that text.
        StandIn.Click(((GameObject)Get(modal, "footer")).GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.text == choice).transform.parent.gameObject);
        StandIn.Frame(20);
        Assert.False(modal.gameObject.activeSelf);
    }

    /// <summary>
    /// Sizes a box collider and raises it by half its height so its bottom edge sits at the
    /// object's origin. For height 1.5 the offset is 0.75, so the box spans 0 to 1.5 above the
    /// pivot.
    /// </summary>
    static BoxCollider2D Body(GameObject go, float width, float height = 1.5f)
    {
        var c = go.AddComponent<BoxCollider2D>();
        c.size = new Vector2(width, height);
        c.offset = new Vector2(0, height / 2);
        return c;
    }

    /// <summary>
    /// Uses RunUntil's default limit, and fails the test if the scene never becomes current.
    /// </summary>
    static void WaitFor(string scene) => Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == scene));

    // A first run: a new game in the slot, the name given, into the village, coins and ingots earned, the day's end save.
    void PlayAndSave(int slot)
    {
        var menu = Launch();
        // Opening the slot list and clicking an empty slot starts a new game in that slot, as the
        // Job 2 test checks.
        StandIn.Click(menu.loadGameButton.gameObject);
        StandIn.Click(menu.saveSlotButtons[slot].gameObject);
        WaitFor("Intro_Harbor");
        StandIn.RunSeconds(1);
        // Sets the name through Lua and changes scene directly, without playing the harbor's name
        // dialogue.
        Lua.Run("Variable['PlayerName'] = 'Brom'; ChangeScene('PlayerVillage', false)");
        WaitFor("PlayerVillage");
        StandIn.RunSeconds(1);
        Lua.Run("AddCoin(120); AddItem('Resource_Iron_Ingot', 3)");
        Inv.AddItemToPlayerInventory(It("Iron_Sword"), 1, 0, 50, true);
        // RecordGameInfo runs before SaveToSlot so the save carries the info just recorded. Job 4
        // then reads it back in the slot subtext "Brom - 00:00".
        GameManager.Instance.RecordGameInfo();
        SaveSystem.SaveToSlot(GameManager.Instance.currentSaveSlot);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact] // Job 2
    public void NewGameInAnEmptySlotStartsTheIntroFromAFreshState()
    {
        var menu = Launch();
        // With no save on disk the start button reads "New Game".
        Assert.Equal("New Game", menu.startGameButton.MainText.text);
        StandIn.Click(menu.loadGameButton.gameObject);
        // Slot 1 is clicked, so the current slot must become 1 rather than the first slot.
        StandIn.Click(menu.saveSlotButtons[1].gameObject);
        WaitFor("Intro_Harbor");
        Assert.Equal(SceneHandler.LoadingFrom.NEWGAME, SceneHandler.loadingFrom);
        var gm = GameManager.Instance;
        Assert.Equal(1, gm.currentSaveSlot);
        Assert.Equal(0, gm.PlayerInventory.CoinAmount);
        Assert.Empty(gm.PlayerInventory.ItemsInInventory);
        // The crew the player sails with counts as met.
        Assert.True(gm.BlacksmithKnowledge.MetNPC("Stern"));
        // A fresh state means no tutorial counts as discovered.
        Assert.All(TutorialManager.AllTutorials, t => Assert.False(t.Discovered));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact] // Job 3
    public void ContinueInANewRunBringsBackTheSavedGame()
    {
        PlayAndSave(0);
        // The second Launch stands for a new run, so everything checked below must come from the
        // file SaveToSlot wrote.
        var menu = Launch();
        Assert.Equal("Continue", menu.startGameButton.MainText.text);
        StandIn.Click(menu.startGameButton.gameObject);
        WaitFor("PlayerVillage");
        StandIn.RunSeconds(1);
        var inventory = GameManager.Instance.PlayerInventory;
        Assert.Equal(120, inventory.CoinAmount);
        // Items come back in the order they were added: the ingots from Lua first, then the sword.
        Assert.Equal("Resource_Iron_Ingot x3,Iron_Sword x1", string.Join(",", inventory.ItemsInInventory.Select(i => i.itemSO.name + " x" + i.stackQuantity)));
        // The enchanted sword comes back as worn as it was, out of its enchanted maximum.
        var sword = inventory.ItemsInInventory[1];
        // The expected maximum is the base durability times 1.15. A base of 100 would give a
        // maximum of 115 with 50 left.
        Assert.Equal((50f, It("Iron_Sword").baseDurability * 1.15f), (sword.durability, sword.maxDurability));
        Assert.Equal("Brom", DialogueLua.GetVariable("PlayerName").asString);
        // Nothing was given to the collector in that run.
        Assert.DoesNotContain(BlacksmithManager.ItemsDatabase.Items, i => i.donatedToCollector);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact] // Job 4
    public void SaveSlotsListTheSavesAndDeleteOneOnlyWhenConfirmed()
    {
        PlayAndSave(1);
        var menu = Launch();
        // The only save is the one to continue.
        Assert.Equal(1, GameManager.Instance.currentSaveSlot);
        Assert.Equal("Continue", menu.startGameButton.MainText.text);
        // Three slot buttons. Only the middle one shows a save, as its name and played time.
        Assert.Equal(new[] { "New Game", "Brom - 00:00", "New Game" }, menu.saveSlotButtons.Select(b => b.SubtextText.text));
        StandIn.Click(menu.loadGameButton.gameObject);
        // While the slot list is open the main start button is hidden.
        Assert.False(menu.startGameButton.gameObject.activeInHierarchy);
        // The delete button shows on a selected slot that holds a save.
        StandIn.PointAt(menu.saveSlotButtons[0].gameObject);
        StandIn.Frame();
        // Slot 0 holds no save, so even when selected it shows no delete button.
        Assert.False(menu.saveSlotButtons[0].DeleteButton.gameObject.activeSelf);
        StandIn.PointAt(menu.saveSlotButtons[1].gameObject);
        StandIn.Frame();
        var delete = menu.saveSlotButtons[1].DeleteButton.gameObject;
        // Delete asks the same "Overwrite this save?" question. Cancel must leave the file in slot
        // 1.
        Choose(delete, "Overwrite this save?", "Cancel");
        Assert.True(SaveSystem.HasSavedGameInSlot(1));
        Choose(delete, "Overwrite this save?", "Confirm");
        Assert.False(SaveSystem.HasSavedGameInSlot(1));
        Assert.Equal("New Game", menu.saveSlotButtons[1].SubtextText.text);
        // With its only save deleted, the start button drops back from Continue to New Game.
        Assert.Equal("New Game", menu.startGameButton.MainText.text);
        // Cancel goes back to the main buttons.
        StandIn.Tap("<Keyboard>/backspace");
        StandIn.Frame();
        Assert.True(menu.startGameButton.gameObject.activeInHierarchy);
        Assert.Same(menu.startGameButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Empty(StandIn.Exceptions);
    }

    // Intro_Harbor: the intro, whose dialogue asks the name, and the name panel with its virtual keyboard (Enter confirms).
    static WTIHUIInputField NameEntry()
    {
        var intro = Root("Intro");
        Fill(intro.AddComponent<IntroManager>(), 0);
        var trigger = intro.AddComponent<DialogueSystemTrigger>();
        trigger.conversation = "Intro_Harbor_Name";
        // The conversation's actor is the player, which the hook has built before this builder
        // runs.
        trigger.conversationActor = PlayerController.Instance.transform;
        var panel = Root("Name Input");
        var field = panel.AddComponent<WTIHUIInputField>();
        // The chained assignment stores the new TMP field in the wrapper and keeps it in tmp for
        // the placeholder.
        var tmp = field.inputField.textMeshProInputField = UI<TMP_InputField>(panel, "Input Field");
        tmp.placeholder = UI<TextMeshProUGUI>(tmp.gameObject, "Placeholder");
        Set(field, "errorText", UI<TextMeshProUGUI>(panel, "Error"));
        var keyboard = UI<VirtualKeyboard>(panel, "Virtual Keyboard");
        Set(keyboard, "input", field);
        Fill(keyboard, 0);
        // The key prefab is read back from the keyboard and given a Button and a
        // VirtualKeyboardButton with an image and an atlas.
        var key = (GameObject)Get(keyboard, "buttonPrefab");
        key.AddComponent<Button>();
        var k = key.AddComponent<VirtualKeyboardButton>();
        Set(k, "commandImage", UI<Image>(key, "Image"));
        Set(k, "atlas", new UnityEngine.U2D.SpriteAtlas());
        intro.SetActive(true);
        // Binding the Confirm action's performed event to OnPressedEnter, and enabling it, is what
        // lets a tapped Enter submit the name.
        var confirm = GameManager.Instance.InputHandler.actions.FindAction("Confirm");
        confirm.performed += field.OnPressedEnter;
        confirm.Enable();
        return field;
    }

    WTIHUIInputField ToTheNameQuestion()
    {
        WTIHUIInputField field = null;
        // The closure captures field, so the panel built when Intro_Harbor loads is the one
        // returned.
        scenes["Intro_Harbor"] = () => field = NameEntry();
        StandIn.Click(Launch().startGameButton.gameObject);
        WaitFor("Intro_Harbor");
        // Two seconds let the harbor dialogue reach the name question and open the panel.
        StandIn.RunSeconds(2);
        Assert.True(field.gameObject.activeSelf);
        return field;
    }

    /// <summary>
    /// Reads the NPC subtitle panel's current text, which is the line the dialogue is showing.
    /// </summary>
    static string Line() => DialogueManager.dialogueUI.conversationUIElements.defaultNPCSubtitlePanel.subtitleText.text;
    static string Error(WTIHUIInputField field) => ((TextMeshProUGUI)Get(field, "errorText")).text;

    [Fact] // Job 7
    public void TheNameTypedIsWhatDialogueShowsAndAnEmptyOneIsRefused()
    {
        var field = ToTheNameQuestion();
        Assert.Equal("Ahoy there! What name goes in the ship's log?", Line());
        // Submitting an empty field gives the empty-name error and keeps the panel open.
        StandIn.Tap("<Keyboard>/enter");
        StandIn.Frame();
        Assert.Equal("The name cannot be empty.", Error(field));
        Assert.True(field.gameObject.activeSelf);
        // Characters a name can't hold are dropped as they are typed.
        StandIn.Type("bro9m");
        // The 9 is dropped while typing, leaving "brom".
        Assert.Equal("brom", field.inputField.text);
        StandIn.Tap("<Keyboard>/enter");
        StandIn.Frame();
        Assert.False(field.gameObject.activeSelf);
        // The name typed as "brom" comes out as "Brom", both in the reply line and in the PLAYER
        // actor's Display Name.
        Assert.Equal("Welcome aboard, Brom!", Line());
        Assert.Equal("Brom", DialogueLua.GetActorField("PLAYER", "Display Name").asString);
        // The harbor's dialogue then takes the player aboard.
        WaitFor("Intro_Ship");
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TheVirtualKeyboardTypesErasesAndStopsAtTheNameLimit()
    {
        var field = ToTheNameQuestion();
        var keyboard = field.GetComponentInChildren<VirtualKeyboard>();
        // A gamepad shows the on-screen keys.
        StandIn.Tap("<Gamepad>/dpad/down");
        StandIn.Frame();
        var keys = (GameObject)Get(keyboard, "upperCaseParent");
        Assert.True(keys.activeInHierarchy);
        Transform other = ((Transform)Get(keyboard, "otherButtonsParent"));
        // Each key press selects the key, submits, then lets one frame pass so the text and error
        // update.
        void Key(GameObject k) { EventSystem.current.SetSelectedGameObject(k); StandIn.Submit(); StandIn.Frame(); }
        // Child 1 of the other buttons submits the name. On an empty field it gives the same error
        // as Enter.
        Key(other.GetChild(1).gameObject);
        Assert.Equal("The name cannot be empty.", Error(field));
        Key(keys.transform.GetChild(1).gameObject);
        // After the first capital the keys go lower case.
        var lower = (GameObject)Get(keyboard, "lowerCaseParent");
        // Nine presses of lower-case child 14 add nine "o" after the capital.
        for (int i = 0; i < 9; i++) Key(lower.transform.GetChild(14).gameObject);
        Key(lower.transform.GetChild(0).gameObject);
        // The extra key at child 0 was refused: the text stays at ten characters, one capital and
        // nine "o", and the too-long error shows.
        Assert.Equal("Booooooooo", field.inputField.text);
        Assert.Equal("That name is too long.", Error(field));
        // Child 0 of the other buttons erases one character, leaving nine, which submit accepts.
        // The keyboard then closes and the name is stored in PlayerName.
        Key(other.GetChild(0).gameObject);
        Key(other.GetChild(1).gameObject);
        Assert.Equal("Boooooooo", DialogueLua.GetVariable("PlayerName").asString);
        Assert.False(keyboard.gameObject.activeInHierarchy);
        Assert.Empty(StandIn.Exceptions);
    }

    // A usable zone with its button prompt and outline, each lit.
    static T Interactable<T>(GameObject parent) where T : Interactable
    {
        var it = UI<T>(parent, "Interactable");
        // The button prompt starts hidden. Each prompt and outline gets its own Light2D child.
        it.InteractionButton = UI<SpriteRenderer>(it.gameObject, "Button").gameObject;
        UI<UnityEngine.Rendering.Universal.Light2D>(it.InteractionButton, "Light");
        it.InteractionButton.SetActive(false);
        // Set returns the value it stores, so the new outline can be given its light in the same
        // line.
        UI<UnityEngine.Rendering.Universal.Light2D>(Set(it, "outline", UI<SpriteRenderer>(it.gameObject, "Outline")).gameObject, "Light");
        return it;
    }

    // Intro_Ship: the deck, the bed, Gilly beside it, the broken ladder, the box to climb, the cutscene cameras and explosions.
    static IntroShipManager Ship()
    {
        var deck = Root("Deck");
        // The deck's one-unit-tall collider is centred at y 1.35, so its top lies at 1.85. The
        // bed, Gilly, the box and the ladder's lower end all stand at that height.
        deck.layer = LayerMask.NameToLayer("Ground");
        deck.transform.position = new Vector3(0, 1.35f, 0);
        deck.AddComponent<BoxCollider2D>().size = new Vector2(20, 1);
        deck.SetActive(true);
        var go = Root("Intro Ship");
        var ship = go.AddComponent<IntroShipManager>();
        var bed = UI<AIUsable>(go, "Bed");
        bed.Type = AIUsable.UsableType.BED;
        bed.Position = UI<Transform>(bed.gameObject, "Position").gameObject;
        bed.transform.position = new Vector3(-1, 1.85f, 0);
        Set(ship, "bed", bed);
        var gilly = Root("Gilly");
        gilly.transform.position = new Vector3(0.5f, 1.85f, 0);
        gilly.AddComponent<SpriteRenderer>();
        gilly.AddComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController();
        // Kinematic bodies aren't moved by gravity, so Gilly and the box stay where they are
        // placed unless their own code moves them.
        gilly.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Body(gilly, 0.5f);
        gilly.AddComponent<NPCAnimatorControl>();
        var agent = gilly.AddComponent<NPCAgent>();
        // The movement controller found on Gilly after the agent is added is limited to the Ground
        // layer, like the box's drag below.
        Set(gilly.GetComponent<NPCMovementController>(), "mainCollisionMask", (LayerMask)LayerMask.GetMask("Ground"));
        gilly.AddComponent<DialogueActor>().actor = "GILLY";
        // Interacting with Gilly starts the ladder conversation.
        Interactable<NPCInteractable>(gilly).gameObject.AddComponent<DialogueSystemTrigger>().conversation = "Intro_Ship_Ladder";
        Set(ship, "gillyAgent", agent);
        var ladder = UI<Ladder>(go, "Ladder");
        // The broken ladder's foot is at x -5. The test expects the box to end there, with Gilly
        // at -4.
        Set(ladder, "DownPos", UI<Transform>(ladder.gameObject, "Down")).position = new Vector3(-5, 1.85f, 0);
        Set(ladder, "UpPos", UI<Transform>(ladder.gameObject, "Up")).position = new Vector3(-5, 5, 0);
        Set(ship, "ladderToFix", ladder);
        var box = Root("Box");
        box.transform.position = new Vector3(3, 1.85f, 0);
        box.AddComponent<SpriteRenderer>();
        box.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Body(box, 1, 1);
        var drag = box.AddComponent<DraggableObject>();
        Set(drag, "mainCollisionMask", (LayerMask)LayerMask.GetMask("Ground"));
        Interactable<Interactable>(box);
        var step = UI<ClimbingSpot>(box, "Climb");
        // The climbing spot's lower point is the box's origin and its upper point one unit above
        // it.
        Set(step, "DownPos", UI<Transform>(step.gameObject, "Down")).localPosition = Vector3.zero;
        Set(step, "UpPos", UI<Transform>(step.gameObject, "Up")).localPosition = Vector3.up;
        Set(ship, "box", drag);
        Set(ship, "smallExplosionsAs", new[] { Blast(go, "Blast A") });
        Set(ship, "smallExplosionsBs", new[] { Blast(go, "Blast B") });
        Fill(ship, 1);
        ((Cinemachine.CinemachineVirtualCamera)Get(ship, "miniExplosionCamera")).gameObject.AddComponent<Cinemachine.CinemachineBasicMultiChannelPerlin>();
        ((GameObject)Get(ship, "bigExplosionParent")).SetActive(false);
        // Activation comes last, so these objects' Awake and OnEnable run with all fields already
        // set.
        gilly.SetActive(true);
        box.SetActive(true);
        go.SetActive(true);
        return ship;
    }

    [Fact] // Job 6
    public void TheOpeningIntroRunsFromTheShipThroughTheTitleToTheVillage()
    {
        IntroShipManager ship = null;
        TitleScreenManager title = null;
        scenes["Intro_Ship"] = () => ship = Ship();
        scenes["Intro_TitleScreen"] = () => title = Title();
        StandIn.Click(Launch().startGameButton.gameObject);
        WaitFor("Intro_Harbor");
        StandIn.RunSeconds(1);
        // The harbor's dialogue names the player and takes them aboard.
        Lua.Run("Variable['PlayerName'] = 'Brom'; Actor['PLAYER'].Display_Name = 'Brom'; ChangeScene('Intro_Ship', false)");
        WaitFor("Intro_Ship");
        StandIn.RunSeconds(1);
        var player = PlayerController.Instance;
        // On arrival the player is placed at the bed's position.
        Assert.Equal(new Vector3(-1, 1.85f, 0), player.transform.position);
        Assert.Equal("gilly;wade;stern;Brom;", GameManager.Instance.BlacksmithKnowledge.NPCsMet);
        // Gilly, beside the bed, asks for help with the ladder.
        Assert.Equal("The ladder broke! Can you fix it?", Line());
        StandardUIResponseButton fix = null;
        // Polls until a response button with that label exists, keeping it in fix.
        Assert.True(StandIn.RunUntil(() => (fix = UnityEngine.Object.FindObjectsOfType<StandardUIResponseButton>().FirstOrDefault(r => r.label.text == "I'll fix it.")) != null));
        StandIn.Click(fix.button.gameObject);
        // Waits, with a limit of 300, for the player to return to the NORMAL state once the help
        // sequence ends.
        Assert.True(StandIn.RunUntil(() => player.CharacterState == CharacterController2D.State.NORMAL, 300));
        var box = (DraggableObject)Get(ship, "box");
        var gilly = (NPCAgent)Get(ship, "gillyAgent");
        Assert.Equal(-5, box.transform.position.x);
        Assert.True(DialogueLua.GetVariable("HelpedGilly").asBool);
        Assert.Equal(-4, gilly.transform.position.x);
        // Once the ladder is fixed, Gilly can no longer be interacted with.
        Assert.False(gilly.Interactable.gameObject.activeSelf);
        // The timeline sets the ship off; the title follows.
        ship.Boom();
        Assert.True(StandIn.RunUntil(() => title != null, 900));
        // Time scale must be back to 1 after the explosion cutscene.
        Assert.Equal(1, Time.timeScale);
        StandIn.RunSeconds(1.5f);
        // The hold prompt only counts once AllowContinue has been called, after the title has had
        // time to show.
        title.AllowContinue();
        StandIn.RunSeconds(1.5f);
        // Letting go of the key early drains the bar; a full hold goes on to the village as a new game.
        var bar = (Image)Get(title, "progress");
        StandIn.Press("<Keyboard>/e");
        StandIn.RunSeconds(1);
        StandIn.Release("<Keyboard>/e");
        StandIn.RunSeconds(2);
        // One second held, then two released, must drain the fill to zero within three decimals
        // while the scene stays on the title.
        Assert.Equal(0, bar.fillAmount, 3);
        Assert.Equal("Intro_TitleScreen", SceneHandler.GetCurrentScene().name);
        // This press is never released, so the hold runs until the village loads.
        StandIn.Press("<Keyboard>/e");
        WaitFor("PlayerVillage");
        Assert.Equal(SceneHandler.LoadingFrom.NEWGAME, SceneHandler.loadingFrom);
        Assert.Empty(StandIn.Exceptions);
    }

    // An explosion spot: one blast, its animation half a second of frames.
    static Transform Blast(GameObject parent, string name)
    {
        var spot = UI<Transform>(parent, name);
        // The blast sits on the Destructible Surface layer with a circle collider.
        var blast = UI<MiniExplosion>(spot.gameObject, "Blast");
        blast.gameObject.layer = LayerMask.NameToLayer("Destructible Surface");
        blast.gameObject.AddComponent<CircleCollider2D>();
        var clip = ScriptableObject.CreateInstance<Elendow.SpritedowAnimator.SpriteAnimation>();
        // Twelve frames at 24 fps play for 12 / 24 = 0.5 seconds.
        clip.frames.AddRange(Enumerable.Range(0, 12).Select(i => new Sprite()));
        clip.fps = 24;
        blast.gameObject.AddComponent<Elendow.SpritedowAnimator.SpriteAnimator>().animations.Add(clip);
        return spot;
    }

    // Intro_TitleScreen: the title cutscene with its own input, and the change to the village it leads to.
    static TitleScreenManager Title()
    {
        var go = Root("Title Screen");
        Input(go);
        var title = go.AddComponent<TitleScreenManager>();
        // The scene change leads to PlayerVillage with the NEWGAME state, which the intro test
        // checks on arrival.
        var change = Set(title, "changeScene", go.AddComponent<SceneChange>());
        Set(change, "state", SceneHandler.LoadingFrom.NEWGAME);
        Set(change, "scene", SceneHandler.Scene.PlayerVillage);
        Fill(title, 0);
        ((CanvasGroup)Get(title, "canvas")).alpha = 0;
        go.SetActive(true);
        return title;
    }

    [Fact] // Job 5
    public void QuitAsksFirstInGameAndStopsAtTheEditorCheck()
    {
        var menu = Launch();
        StandIn.Click(menu.quitButton.gameObject);
        StandIn.Frame();
        // Unity's overloaded != reports a destroyed object as null, so this checks the start menu
        // is still alive after the quit click.
        Assert.True(menu.startMenuManager != null);
        StandIn.Click(menu.startGameButton.gameObject);
        WaitFor("Intro_Harbor");
        StandIn.RunSeconds(1);
        var pause = UIManager.Instance.PauseMenu;
        StandIn.Tap("<Keyboard>/escape");
        StandIn.Frame(30);
        // Escape opens the pause menu. The 30 frames give it time to show.
        Assert.True(pause.gameObject.activeSelf);
        var quit = pause.GetComponentsInChildren<Button>().First(b => b.name == "Quit").gameObject;
        Choose(quit, "Quit the game?", "Cancel");
        // After Confirm, QuitRequested stays false and the scene stays Intro_Harbor, which the
        // test's name puts down to the editor check.
        Choose(quit, "Quit the game?", "Confirm");
        StandIn.Frame(30);
        Assert.False(StandIn.QuitRequested);
        Assert.Equal("Intro_Harbor", SceneHandler.GetCurrentScene().name);
        Assert.Empty(StandIn.Exceptions);
    }
}
