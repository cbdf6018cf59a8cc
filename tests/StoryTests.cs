// Group L, jobs 68–76: talking to NPCs, the Lua API of dialogue, quest extensions, cutscenes, zone story scenes, stealth,
// world minigames, the ending and credits, the debug console.
using System;
using Action = System.Action;
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using B = SceneBuilder;

public class StoryTests : GameFixture
{
    PlayerController player;

    // A new game in the village (scene: what else the scene holds when it loads), with the player of the side-view scenes.
    void Village(Action scene = null)
    {
        Boot();
        StandIn.BuildScene = n => { B.Build(n); if (n != "StartMenu") { Scenes.Player(go => { var a = go.GetComponent<WTIHPlayerActor>(); a.actor = "PLAYER"; a.spritePortrait = new Sprite { name = "PLAYER" }; }); Scenes.Ground(40); Scenes.MainCamera(true); scene?.Invoke(); } };
        StandIn.Frame(3);
        SaveSystem.RestartGame("PlayerVillage");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerVillage"));
        StandIn.RunSeconds(1);
        player = PlayerController.Instance;
        player.Animator.Play("IDLE"); // the player's controller starts in its idle state
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        StandIn.Exceptions.Clear();
    }

    // A villager at x who walks and talks: its controller, actor and portrait, and its conversation on the interactable's trigger.
    static NPCAgent Villager(string actor, float x, string conversation) => Character<NPCAgent>(actor, x, conversation);

    // A character of the scene (a villager, a guard...) at x, under the parent if any, set up further by setup.
    static T Character<T>(string actor, float x, string conversation, Action<T> setup = null, GameObject parent = null) where T : AIAgent => Scenes.Usable<T>(actor, x, a =>
    {
        setup?.Invoke(a);
        a.gameObject.AddComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController();
        a.gameObject.AddComponent<NPCAnimatorControl>();
        a.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var body = a.gameObject.AddComponent<BoxCollider2D>();
        body.size = new Vector2(0.5f, 1.5f);
        body.offset = new Vector2(0, 0.75f);
        B.Set(a.GetComponent<NPCMovementController>(), "mainCollisionMask", (LayerMask)LayerMask.GetMask("Ground"));
        var d = a.gameObject.AddComponent<DialogueActor>();
        d.actor = actor;
        d.spritePortrait = new Sprite { name = actor };
        a.GetComponentInChildren<Interactable>(true).gameObject.AddComponent<DialogueSystemTrigger>().conversation = conversation;
    }, typeof(NPCInteractable), parent);

    static void Key(string key) { StandIn.Tap(key); StandIn.Frame(3); }

    void Walk(Func<bool> until)
    {
        StandIn.Press("<Keyboard>/d");
        Assert.True(StandIn.RunUntil(until, 300));
        StandIn.Release("<Keyboard>/d");
        StandIn.Frame();
    }

    static StandardUISubtitlePanel NPCPanel => DialogueManager.dialogueUI.conversationUIElements.defaultNPCSubtitlePanel;
    static string Line => NPCPanel.subtitleText.text;

    // Clicks the dialogue response with that text once it shows.
    static void Say(string text)
    {
        StandardUIResponseButton b = null;
        Assert.True(StandIn.RunUntil(() => (b = UnityEngine.Object.FindObjectsOfType<StandardUIResponseButton>().FirstOrDefault(r => r.label.text == text)) != null));
        StandIn.Click(b.button.gameObject);
        StandIn.Frame(3);
    }

    [Fact] // Job 68
    public void TalkingToAVillagerPlaysTheConversationThroughTheGamesPanels()
    {
        Village();
        DialogueLua.SetVariable("PlayerName", "Brom");
        var gilly = Villager("GILLY", 2, "Gilly_Intro");
        Walk(() => player.TargetInteract is NPCInteractable);
        Key("<Keyboard>/e");

        // Both stop for the talk; the HUD and alerts go away; the line types out with Gilly's voice (met on the ship: named).
        Assert.True(DialogueManager.isConversationActive);
        Assert.Equal((CharacterController2D.State.CONVERSATION, CharacterController2D.State.CONVERSATION), (player.CharacterState, gilly.NPCController.CharacterState));
        Assert.False(UIManager.Instance.InSceneHUD.gameObject.activeSelf);
        Assert.False(WorldUIManager.Instance.AllowAlerts);
        Assert.Equal("Ahoy! You must be the new blacksmith everyone talks about.", Line);
        Assert.Equal("Gilly", NPCPanel.portraitName.text);
        var text = NPCPanel.subtitleText.textMeshProUGUI;
        var typer = text.GetComponent<FMODSubtitleTypeWriterEffect>();
        Assert.True(typer.isPlaying && text.maxVisibleCharacters < Line.Length);
        // The continue button shows the rest at once, then goes on to the answers.
        StandIn.Click(NPCPanel.continueButton.gameObject);
        Assert.False(typer.isPlaying);
        Assert.True(text.maxVisibleCharacters >= Line.Length);
        StandIn.Click(NPCPanel.continueButton.gameObject);
        Assert.Equal(new[] { "Yes, that's me.", "Who's asking?" }, UnityEngine.Object.FindObjectsOfType<StandardUIResponseButton>().Where(b => b.gameObject.activeInHierarchy).Select(b => b.label.text).ToArray());
        Say("Yes, that's me.");
        Assert.Equal("Up the hill, past the well. Welcome, Brom!", Line);
        Assert.True(DialogueLua.GetVariable("HelpedGilly").asBool);

        // The end gives both back their control and the HUD.
        Assert.True(StandIn.RunUntil(() => !DialogueManager.isConversationActive));
        StandIn.Frame(2);
        Assert.Equal((CharacterController2D.State.NORMAL, CharacterController2D.State.NORMAL), (player.CharacterState, gilly.NPCController.CharacterState));
        Assert.True(UIManager.Instance.InSceneHUD.gameObject.activeSelf);
        Assert.True(WorldUIManager.Instance.AllowAlerts);
        NoErrors();
    }

    [Fact] // Job 68: a speaker not met is "???" until the talk; Lua can keep the player held after it and free the conversant early.
    public void AStrangerIsUnnamedUntilMetAndDialogueCanHoldThePlayer()
    {
        Village();
        var drystan = Villager("DRYSTAN", 2, "Drystan_Tools");
        Walk(() => player.TargetInteract is NPCInteractable);
        Key("<Keyboard>/e");
        Assert.Equal("???", NPCPanel.portraitName.text);
        // The first line's script hands over the old tools.
        Assert.Equal((1, 1), (Inv.CheckInventoryForItem("Iron_Axe"), Inv.CheckInventoryForItem("Iron_Pickaxe")));
        Lua.Run("BlockPlayerAfterConversation(true); FreeConversant()", false, true);
        Assert.Equal(CharacterController2D.State.NORMAL, drystan.NPCController.CharacterState);
        Assert.True(StandIn.RunUntil(() => !DialogueManager.isConversationActive));
        StandIn.Frame(2);
        Assert.Equal(CharacterController2D.State.CONVERSATION, player.CharacterState);
        Assert.False(UIManager.Instance.InSceneHUD.gameObject.activeSelf);
        Assert.True(GameManager.Instance.BlacksmithKnowledge.MetNPC("drystan"));
        Assert.Contains(DailyRecap.Recap, r => r.Key == RecapCategory.RecapType.Characters);
        // The next talk names him, and the hold is not carried over.
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        Key("<Keyboard>/e");
        Assert.Equal("Drystan", NPCPanel.portraitName.text);
        Assert.True(StandIn.RunUntil(() => !DialogueManager.isConversationActive));
        StandIn.Frame(2);
        Assert.Equal(CharacterController2D.State.NORMAL, player.CharacterState);
        NoErrors();
    }

    // Job 69: the game's Lua API to dialogue, by registering class: each call and the C# state it changes (or what it returns).
    static readonly System.Collections.Generic.Dictionary<string, (string lua, Func<object> state, object expected)[]> LuaApi = new()
    {
        ["GameManager"] = new (string, Func<object>, object)[] {
            ("SetLoadingFrom('NEWGAME')", () => SceneHandler.loadingFrom, SceneHandler.LoadingFrom.NEWGAME),
            ("UpgradeRenown(3.7)", () => GameManager.Instance.PlayerStats.CurrentLevel, 3),
            ("return MetNPC('stern')", null, "true"),
            ("return MetNPC('drystan')", null, "false"),
            ("return CheckPlayerCart('5_Chained_Wheels')", null, "false"),
            ("TestAchievement()", () => UIManager.Instance.AchievementWindow.gameObject.activeSelf, true) },
        ["PlayerController"] = new (string, Func<object>, object)[] {
            ("SwitchPlayerControllerState('BLOCKED')", () => PlayerController.Instance.CharacterState, CharacterController2D.State.BLOCKED),
            ("return CheckLocation()", null, ""),
            ("return HasPickaxe()", null, "false"),
            ("ReceiveOldTools()", () => Inv.CheckInventoryForItem("Iron_Axe"), 1),
            ("return HasPickaxe()", null, "true"),
            ("return IsInVillage()", null, "true") },
        ["TimeManager"] = new (string, Func<object>, object)[] {
            ("ChangeTime(15.5)", () => Mathf.Round(TimeManager.Instance.TimeOfDay * 10) / 10, 15f),
            ("return GetTimeOfDay()", null, "15:00 p.m") },
    };

    [Theory] // Job 69
    [InlineData("GameManager")]
    [InlineData("PlayerController")]
    [InlineData("TimeManager")]
    public void DialogueLuaCallsChangeWhatTheirMethodsChange(string registeredBy)
    {
        Village();
        foreach (var (lua, state, expected) in LuaApi[registeredBy])
        {
            var result = Lua.Run(lua, false, true).asString;
            StandIn.Frame();
            Assert.Equal(expected, state == null ? result : state());
        }
        NoErrors();
    }

    static Quest Journal(string id) => PlayerController.Instance.QuestJournal.FindQuest(id);
    static QuestNodeState Step(string quest, string node) => QuestMachine.GetQuestNodeState(quest, node);

    [Fact] // Job 70
    public void QuestConditionsTurnTrueAsTheGameMeetsThemAndTheirActionsRun()
    {
        Village();
        Mailbox.MailQueue = null;
        // The bridge quest from its giver: ten wood, then the repair; its reward goes to the mailbox.
        var giver = new GameObject("Bridge Quest Giver").AddComponent<GiveQuest>();
        StandIn.Frame();
        giver.GiveQuestToPlayer(Resources.Load<Quest>("Quests/FixingBridge"));
        Lua.Run("AddItem('Resource_Wood', 6)");
        Assert.Equal(QuestNodeState.Active, Step("FixingBridge", "Gather Wood"));
        Lua.Run("AddItem('Resource_Wood', 4)");
        Assert.Equal((QuestNodeState.True, QuestNodeState.Active), (Step("FixingBridge", "Gather Wood"), Step("FixingBridge", "Repair Bridge")));
        MessageSystem.SendMessage(null, "Repaired", "Bridge");
        Assert.Equal(QuestState.Successful, Journal("FixingBridge").GetState());
        Assert.Equal("Coin_Purse", Mailbox.MailQueue.Single().item.name);

        // The snowy field quest from dialogue: a cart already on chained wheels meets its first step at once; the forge's level
        // comes with the save on the next scene load; the scarves counted when that step starts, then the second one completes it.
        PlayerPawn.CartUpgrades = "1_Cart;5_Chained_Wheels";
        Inv.AddItemToPlayerInventory(It("Misc_Wool_Scarf"), 1);
        Lua.Run("AddSnowyFieldQuest()", false, true);
        Assert.Equal((QuestNodeState.True, QuestNodeState.Active), (Step("SnowyField", "Chain the Wheels"), Step("SnowyField", "Upgrade the Forge")));
        SaveSystem.currentSavedGameData.SetData("A0_FORGE", 0, SaveSystem.Serialize(new BuildingZoneData { linkedBuildingName = "2_Forge", linkedBuildingLevel = 2 }));
        SceneHandler.Load("PlayerCamp");
        Assert.True(StandIn.RunUntil(() => Step("SnowyField", "Knit Scarves") == QuestNodeState.Active));
        Assert.Equal(1, Journal("SnowyField").GetCounter("Scarves").currentValue);
        Lua.Run("AddItem('Misc_Wool_Scarf', 1)");
        Assert.Equal(QuestState.Successful, Journal("SnowyField").GetState());

        // Drystan's search, given and then deleted by dialogue.
        Lua.Run("AddFindingDrystanQuest()", false, true);
        Assert.Equal(QuestState.Active, Journal("FindingDrystan").GetState());
        Lua.Run("DeleteQuest('FindingDrystan')", false, true);
        Assert.Null(Journal("FindingDrystan"));
        NoErrors();
    }

    // A cutscene of the scene: a timeline of that length, not playing on awake, under the parent.
    static PlayableDirector Timeline(GameObject parent, string name, float seconds)
    {
        var d = B.UI<PlayableDirector>(parent, name);
        d.playOnAwake = false;
        var t = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
        t.fixedDuration = seconds;
        d.playableAsset = t;
        return d;
    }

    [Fact] // Job 71
    public void ACutsceneHoldsThePlayerUnderTheBarsAndDialogueSequencesMoveTheCast()
    {
        Village();
        // The scene's cutscenes under their manager, which hooks each timeline; this one's commands start music, then fade out.
        var cuts = B.Root("Cutscenes");
        var arrival = Timeline(cuts, "Arrival", 3);
        var commands = arrival.gameObject.AddComponent<AnimationCommands>();
        cuts.AddComponent<CutscenesManager>();
        cuts.SetActive(true);
        var events = arrival.GetComponent<OnPlayableDirectorEvents>();
        events.onPlayAction.AddListener(() => commands.StartMusic("event:/Music/Cutscenes/Arrival"));
        events.onEndAction.AddListener(() => commands.FadeScreen(true));
        var ui = UIManager.Instance;
        arrival.Play();
        StandIn.RunSeconds(1);
        Assert.True(OnPlayableDirectorEvents.InTimelineCutscene);
        Assert.Equal(CharacterController2D.State.BLOCKED, player.CharacterState);
        Assert.Equal((0f, 0f), (ui.topBarImage.anchoredPosition.y, ui.bottomBarImage.anchoredPosition.y));
        Assert.Equal(Cinemachine.CinemachineBrain.UpdateMethod.LateUpdate, CameraManager.Instance.CinemachineBrain.m_UpdateMethod);
        Assert.True(Private<FMOD.Studio.EventInstance>(commands, "musicInstance").isValid());
        StandIn.RunSeconds(3);
        Assert.False(OnPlayableDirectorEvents.InTimelineCutscene);
        Assert.Equal(CharacterController2D.State.NORMAL, player.CharacterState);
        Assert.Equal((120f, -120f), (ui.topBarImage.anchoredPosition.y, ui.bottomBarImage.anchoredPosition.y));
        Assert.True(CameraManager.Instance.BlackScreen);
        // Dialogue's Lua fades back in; disabling the commands stops their music.
        Lua.Run("FadeScreen(false, 0.5)", false, true);
        cuts.SetActive(false);
        StandIn.RunSeconds(1);
        Assert.Equal(0, CameraManager.Instance.BlackImage.color.a);
        Assert.False(Private<FMOD.Studio.EventInstance>(commands, "musicInstance").isValid());

        // Gilly's lines walk her to the dock with the waves playing, then jump (as her animator's jump state sets and ends the dodge).
        var dock = new GameObject("Dock");
        dock.transform.position = new Vector3(8, 0, 0);
        var gilly = Villager("GILLY", 2, "Gilly_Dock").NPCController;
        Walk(() => player.TargetInteract is NPCInteractable);
        Key("<Keyboard>/e");
        Assert.Equal("Follow me to the dock!", Line);
        var waves = ((System.Collections.Generic.Dictionary<string, FMOD.Studio.EventInstance>)typeof(SequencerCommandFMODStartAudioLoop)
            .GetField("Loops", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null))["Waves"];
        Assert.True(waves.isValid());
        Assert.True(StandIn.RunUntil(() => Line == "Now hop aboard!", 600));
        Assert.InRange(gilly.transform.position.x, 7.9f, 8.1f);
        StandIn.Frame();
        Assert.True(gilly.Animator.GetBool("Jump") && gilly.InCutsceneSequence);
        // The jump's line stops the waves that the first line started.
        Assert.False(waves.isValid());
        var dodge = ScriptableObject.CreateInstance<SetDodgeState>();
        dodge.OnStateEnter(gilly.Animator, default, 0);
        StandIn.Frame(2);
        dodge.OnStateExit(gilly.Animator, default, 0);
        Assert.True(StandIn.RunUntil(() => !DialogueManager.isConversationActive));
        Assert.False(gilly.InCutsceneSequence);
        NoErrors();
    }

    void Go(string scene)
    {
        SceneHandler.Load(scene);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == scene));
        StandIn.RunSeconds(1);
        player = PlayerController.Instance;
        player.Animator.Play("IDLE");
    }

    // The miners' base camp: Jade, the lift's platform, the entrance cutscenes, the scene's characters and story actions.
    static void BaseCamp()
    {
        var go = B.Root("Base Camp");
        var m = go.AddComponent<MinerBaseCampSceneManager>();
        var cast = B.UI<Transform>(go, "Characters");
        B.Set(m, "jade", B.UI<Transform>(cast.gameObject, "JADE").gameObject);
        B.Set(m, "liftPlatform", B.UI<Transform>(go, "Lift Platform").gameObject);
        B.Set(m, "normalEntrance", Timeline(go, "Normal Entrance", 3));
        B.Set(m, "drystanEntrance", Timeline(go, "Drystan Entrance", 3));
        B.Set(go.AddComponent<ComplexSceneAction>(), "charactersInScene", cast);
        go.SetActive(true);
    }

    static PlayState Entrance(string which) => ((PlayableDirector)B.Get(UnityEngine.Object.FindObjectOfType<MinerBaseCampSceneManager>(), which)).state;

    [Fact] // Job 72
    public void TheBaseCampSetsItselfUpFromDrystansQuest()
    {
        Village(() => { if (SceneHandler.GetCurrentScene().name == "MinersVillage_BaseCamp") BaseCamp(); });
        Lua.Run("AddFindingDrystanQuest()");
        // Sent to Jade: the first arrival shows Drystan taking the lift, which stays up; Jade is away.
        Go("MinersVillage_BaseCamp");
        Assert.Equal((PlayState.Playing, PlayState.Paused), (Entrance("drystanEntrance"), Entrance("normalEntrance")));
        Assert.True(DialogueLua.GetVariable("SawDrystanTakingElevator").asBool);
        Assert.False(GameObject.Find("Base Camp").transform.Find("Characters/JADE").gameObject.activeSelf);
        Assert.Equal(3.25f, GameObject.Find("Lift Platform").transform.position.y);
        // Seen once: the normal entrance after that.
        Go("PlayerVillage");
        Go("MinersVillage_BaseCamp");
        Assert.Equal((PlayState.Paused, PlayState.Playing), (Entrance("drystanEntrance"), Entrance("normalEntrance")));
        // Jade talked to, the lift taken, Drystan found: Jade waits at the camp and the lift is down.
        foreach (var (message, who) in new[] { ("Finished Conversation", "JADE"), ("Took", "Base Camp Elevator"), ("Finished Conversation", "DRYSTAN") })
            MessageSystem.SendMessage(null, message, who);
        Go("PlayerVillage");
        Go("MinersVillage_BaseCamp");
        Assert.Equal(QuestNodeState.Active, Step("FindingDrystan", "Return to Jade"));
        Assert.True(GameObject.Find("Base Camp").transform.Find("Characters/JADE").gameObject.activeSelf);
        Assert.Equal(0f, GameObject.Find("Lift Platform").transform.position.y);

        // The camp's dialogue trades an enchanted scythe (only) for coins and enchanted wood.
        Inv.AddItemToPlayerInventory(It("Iron_Scythe"), 1);
        Lua.Run("UpdateScythe()", false, true);
        Assert.Equal((1, 0), (Inv.CheckInventoryForItem("Iron_Scythe"), Inv.CoinAmount));
        Inv.AddItemToPlayerInventory(It("Iron_Scythe"), 1, 0, -1, true);
        Lua.Run("UpdateScythe()", false, true);
        Assert.Equal((1, 50, 10), (Inv.CheckInventoryForItem("Iron_Scythe"), Inv.CoinAmount, Inv.CheckInventoryForItem("Resource_Wood_Enchanted")));
        NoErrors();
    }

    // The steel cave: its manager (music, the guards' fields of view, the way back out, the bats, the wagon), a bush to hide in,
    // and a bat guarding at x 6, looking left, who talks to a player it sees.
    static void SteelCave()
    {
        var go = B.Root("Steel Cave");
        var m = go.AddComponent<SteelCaveSceneManager>();
        B.Set(m, "musicPlayer", UnityEngine.Object.FindObjectOfType<MusicAndAmbiancePlayer>());
        B.Set(m, "wagon", B.UI<Transform>(go, "Wagon"));
        var outside = Scenes.Usable<DoorwayPoint>("Tunnel Mouth", -8);
        var exit = Scenes.Usable<DoorwayPoint>("Cave Exit", -3, d => B.Set(d, "linkedDoorway", outside));
        B.Set(m, "doorway", exit);
        var bush = B.UI<BoxCollider2D>(go, "Bush");
        bush.gameObject.layer = LayerMask.NameToLayer("Hiding Zone");
        bush.transform.position = new Vector3(3, 0, 0);
        bush.size = new Vector2(2, 2);
        bush.isTrigger = true;
        var hide = bush.gameObject.AddComponent<HidingZone>();
        B.Set(hide, "playerCrouchedIdle", new AnimationClip { name = "Crouch_Idle" });
        B.Set(hide, "playerCrouchedWalk", new AnimationClip { name = "Crouch_Walk" });
        GameObject fov = null;
        var bat = Character<PatrolAgent>("BAT", 6, "Steel_Cave_Caught", a =>
        {
            var post = B.UI<AIUsable>(a.gameObject, "Post");
            post.Position = post.gameObject;
            B.Set(a, "patrolPoints", new[] { post });
            B.Set(a, "timeRangeAtPoint", new[] { 100f, 100f });
            fov = B.UI<FieldOfView>(a.gameObject, "Field Of View").gameObject;
            fov.AddComponent<MeshFilter>();
            fov.AddComponent<MeshRenderer>();
            var f = fov.GetComponent<FieldOfView>();
            B.Set(f, "linkedCharacter", a.GetComponent<SpriteRenderer>());
            B.Set(f, "offset", new Vector3(0, 0.5f, 0));
            B.Set(f, "viewDistance", 4f);
            B.Set(f, "startingAngle", 200f);
            B.Set(f, "rotatedStartingAngle", 200f);
            B.Set(f, "blockingLayers", (LayerMask)LayerMask.GetMask("Ground", "Hiding Zone"));
        }, B.UI<Transform>(go, "Bats").gameObject);
        B.Set(m, "FOVs", new[] { fov });
        B.Set(m, "bats", new[] { bat });
        go.SetActive(true);
    }

    [Fact] // Job 73
    public void AGuardMissesAPlayerHidingButCatchesOneInTheOpenAndTheCaveSendsThemBack()
    {
        Village(() => { if (SceneHandler.GetCurrentScene().name == "Zone3_SteelCave_Dungeon") SteelCave(); });
        FieldOfView.CaughtPlayer = false;
        Go("Zone3_SteelCave_Dungeon");
        var bat = UnityEngine.Object.FindObjectOfType<PatrolAgent>();
        // In the bush, within the bat's sight, the player crouches unseen.
        Walk(() => player.IsCrouched && player.transform.position.x > 2.5f);
        StandIn.RunSeconds(1);
        Assert.False(FieldOfView.CaughtPlayer);
        float energy = GameManager.Instance.PlayerStats.Energy.CurrentEnergy;
        // Out of it, the bat sees them: it stops, the player pays energy and hears it out, and is sent back to the tunnel's mouth.
        Walk(() => FieldOfView.CaughtPlayer);
        Assert.Equal(CharacterController2D.State.BLOCKED, bat.NPCController.CharacterState);
        Assert.InRange(energy - GameManager.Instance.PlayerStats.Energy.CurrentEnergy, 10, 10.5f);
        Assert.True(StandIn.RunUntil(() => DialogueManager.isConversationActive, 30));
        Assert.Equal("Screech! Out of our cave!", Line);
        Assert.True(StandIn.RunUntil(() => !FieldOfView.CaughtPlayer, 600));
        Assert.Equal(-8, player.transform.position.x);
        Assert.True(CameraManager.Instance.BlackImage.color.a > 0.9f); // moved while the screen is black
        StandIn.RunSeconds(1);
        Assert.Equal((CharacterController2D.State.NORMAL, 0f), (player.CharacterState, CameraManager.Instance.BlackImage.color.a));
        Assert.Equal(CharacterController2D.State.NORMAL, bat.NPCController.CharacterState);
        // Dialogue can put the bats' sight out.
        Lua.Run("DeactivateSteelCaveFOV()", false, true);
        Assert.False(bat.transform.Find("Field Of View").gameObject.activeSelf);
        NoErrors();
    }

    // The console's key combination: the toggle key tapped while the modifier is held.
    static void ToggleConsole(LuaConsole console) { StandIn.Press(console.modifierKey); Key(console.toggleKey); StandIn.Release(console.modifierKey); StandIn.Frame(); }
    // A line typed into the console, then its run key.
    static void Type(LuaConsole console, string code) { StandIn.Type(code); Key(console.runKey); }

    [Fact] // Job 76
    public void TheLuaConsoleOpensOnlyInDebugModeAndRunsTheCheats()
    {
        Village();
        StandIn.IsEditor = false; // a build: the cheats change the assets only there
        var console = DialogueManager.Instance.GetComponent<WTIHLuaConsole>();
        var input = GameManager.Instance.InputHandler;
        // Out of debug mode (as the shipped scene holds it) the keys open nothing and nothing typed runs.
        ToggleConsole(console);
        Type(console, "AddCoin(40)");
        Assert.Equal((false, false, 0, true), (console.visible, WTIHLuaConsole.IsVisible, Inv.CoinAmount, input.inputIsActive));

        // In debug mode it opens over the game (input off) and runs each cheat.
        GameManager.Instance.DebugMode = true;
        ToggleConsole(console);
        Assert.True(console.visible && WTIHLuaConsole.IsVisible && !input.inputIsActive);
        try
        {
            foreach (var cheat in new[] { "AddCoin(40)", "AddItem('Resource_Wood', 3)", "UnlockAllCodex(true)", "UpgradeRenown(5)", "MakeBuildingsFree()", "CinematicMode(3)" }) Type(console, cheat);
            StandIn.Frame(10);
            Assert.All(BlacksmithManager.AllBuildingUpgradeInGame, u => Assert.Equal(("", 0), (u.requiredCondition, u.upgradeCost.coinAmount)));
        }
        finally
        {
            // The free buildings are this run's: the next one loads the upgrades afresh.
            typeof(BlacksmithManager).GetProperty(nameof(BlacksmithManager.AllBuildingsInGame)).SetValue(null, null);
        }
        Assert.Equal((40, 3), (Inv.CoinAmount, Inv.CheckInventoryForItem(It("Resource_Wood"))));
        Assert.All(BlacksmithManager.ItemsDatabase.Items, i => Assert.True(i.Discovered));
        Assert.Equal(5, GameManager.Instance.PlayerStats.CurrentLevel);
        Assert.False(player.GetComponent<Collider2D>().enabled);
        Assert.Equal(0, player.SpriteRenderer.color.a);
        // Closing gives the input back at once; the console counts as shown a moment longer.
        ToggleConsole(console);
        Assert.True(!console.visible && input.inputIsActive && WTIHLuaConsole.IsVisible);
        StandIn.RunSeconds(0.5f);
        Assert.False(WTIHLuaConsole.IsVisible);
        NoErrors();
    }

    // A minigame in the world at x: where the player stands, its UI (closed) with the key's prompt, its interactable's indicators.
    static T WorldMinigame<T>(string name, float x, Action<T> setup) where T : Minigame => Scenes.Usable<T>(name, x, m =>
    {
        B.UI<Transform>(m.gameObject, "Player Position").position = new Vector3(x - 0.5f, 0, 0);
        var ui = B.UI<RectTransform>(m.gameObject, "Minigame UI").gameObject;
        var prompt = B.UI<Image>(ui, "Prompt").gameObject.AddComponent<ButtonPrompt>();
        prompt.actionReference = UnityEngine.InputSystem.InputActionReference.Create(Resources.Load<UnityEngine.InputSystem.InputActionAsset>("Input/PlayerControls").FindAction("Minigame/BasicInput"));
        B.Set(prompt, "isWorldPrompt", false);
        ui.SetActive(false);
        var it = m.GetComponentInChildren<Interactable>(true);
        it.OtherIndicators = B.UI<QuestIndicatorUI>(it.gameObject, "Indicators");
        setup(m);
    });

    [Fact] // Job 74
    public void TheStrengthMinigameWantsTheBarHeldHighUntilItGivesWay()
    {
        Village();
        var gate = new GameObject("Gate");
        var wheel = WorldMinigame<StrengthMinigame>("Rusty Wheel", 3, m =>
        {
            var bar = B.Set(m, "strengthBar", B.UI<Image>(m.transform.Find("Minigame UI").gameObject, "Strength Bar"));
            B.Set(m, "buttonKey", (RectTransform)bar.transform);
            B.Set(m, "barDecreaseSpeed", 0.3f);
            B.Set(m, "barIncreaseBump", 0.25f);
            B.Set(m, "bumpAnimationTime", 0.05f);
            ((UnityEngine.Events.UnityEvent)B.Get(m, "onSuccess")).AddListener(() => gate.SetActive(false));
        });
        var bar = (Image)B.Get(wheel, "strengthBar");
        Walk(() => player.TargetInteract != null && player.TargetInteract.transform.parent == wheel.transform);
        Key("<Keyboard>/e");
        Assert.True(wheel.InProgress);
        Assert.Same(wheel, player.MinigameController.CurrentMinigame);
        Assert.Equal(("Minigame", CharacterController2D.State.BLOCKED, 2.5f), (GameManager.Instance.InputHandler.currentActionMap.name, player.CharacterState, player.transform.position.x));
        // A few taps fill the bar, which drains between them; letting it drop starts the count again.
        for (int i = 0; i < 4; i++) Key("<Keyboard>/e");
        Assert.True(bar.fillAmount >= 0.9f);
        StandIn.RunSeconds(1);
        Assert.True(bar.fillAmount < 0.9f && wheel.InProgress && gate.activeSelf);
        // Held high for two seconds, the wheel gives way.
        for (int i = 0; i < 80 && wheel.InProgress; i++) if (bar.fillAmount < 0.95f) Key("<Keyboard>/e"); else StandIn.Frame(5);
        Assert.False(wheel.InProgress);
        Assert.False(gate.activeSelf);
        Assert.Null(player.MinigameController.CurrentMinigame);
        Assert.Equal(("Player", CharacterController2D.State.NORMAL), (GameManager.Instance.InputHandler.currentActionMap.name, player.CharacterState));
        NoErrors();
    }

    [Fact] // Job 74: the water plunge, started and rewarded by dialogue; running out of air short of the time to beat fails it.
    public void AWaterPlungeStartedByDialogueFailsWhenTheAirRunsOutEarly()
    {
        Village();
        var plunge = WorldMinigame<WaterPlungeMinigame>("Frozen Pond", 3, m =>
        {
            var ui = m.transform.Find("Minigame UI").gameObject;
            B.Set(m, "airBarFill", B.UI<Image>(ui, "Air"));
            B.Set(m, "countdownText", B.UI<TextMeshProUGUI>(ui, "Countdown"));
            B.Set(m, "minAirLostSpeed", 0.5f);
            B.Set(m, "maxAirLostSpeed", 1f);
            B.Set(m, "timeMinToMax", 4f);
            B.Set(m, "timeToBeat", new[] { 10f, 12f, 14f, 16f, 18f });
            B.Set(m, "lowTierResourceRange", new[] { 2, 4 });
            B.Set(m, "highTierResourceRange", new[] { 5, 7 });
            B.Set(m, "possibleResources", new[] { It("Resource_Iron_Ore") });
            B.Set(m, "energyPercentToRecover", 0.2f);
            B.Set(m, "inWaterIdle", new AnimationClip { name = "In_Water_Idle" });
        });
        var wait = DialogueManager.PlaySequence("WaitForMessage(Finished Water Plunge)"); // as the plunge's dialogue line waits
        Lua.Run("WaterPlungeMinigame()", false, true);
        StandIn.RunSeconds(1);
        Assert.Equal(("Minigame", 2.5f, "3"), (GameManager.Instance.InputHandler.currentActionMap.name, player.transform.position.x, ((TextMeshProUGUI)B.Get(plunge, "countdownText")).text));
        Assert.True(StandIn.RunUntil(() => plunge.InProgress, 300));
        Assert.True(StandIn.RunUntil(() => !wait.isPlaying, 900));
        Assert.False(DialogueLua.GetVariable("LastLuaMinigameSuccess").asBool);
        Assert.InRange(DialogueLua.GetVariable("WaterPlungePR").asFloat, 1, 2.5f);
        Assert.Equal(0, DialogueLua.GetVariable("BoulderRewardCount").asInt);
        Assert.Equal(("Player", 0f), (GameManager.Instance.InputHandler.currentActionMap.name, player.transform.position.x));
        Lua.Run("WaterPlungeReward()", false, true);
        Assert.InRange(Inv.CheckInventoryForItem("Resource_Iron_Ore"), 2, 4);
        NoErrors();
    }

    // The lair's hiding spot: a bed the dragon's dialogue hides the player in (its trigger: the player and the dragon).
    static DragonHidingSpotBed HidingSpot()
    {
        var dragon = new GameObject("Dragon").AddComponent<DialogueActor>();
        dragon.actor = "DRAGON";
        dragon.spritePortrait = new Sprite { name = "DRAGON" };
        return Scenes.Usable<DragonHidingSpotBed>("Hiding Spot", 2, b =>
        {
            b.SpriteRenderer = b.GetComponent<SpriteRenderer>();
            var t = b.gameObject.AddComponent<DialogueSystemTrigger>();
            t.conversation = "Dragon_Hiding_Spot";
            t.conversationActor = PlayerController.Instance.transform;
            t.conversationConversant = dragon.transform;
        });
    }

    // The credits: the dedication, then the scrolling names (one screen and a half), with the scene's input (holding E speeds up).
    static void Credits()
    {
        var go = B.Root("Credits");
        B.Input(go);
        var c = go.AddComponent<CreditsManager>();
        B.Set(c, "dedicationText", B.UI<TextMeshProUGUI>(go, "Dedication"));
        B.Set(c, "creditMention", B.UI<CanvasGroup>(go, "Mention"));
        var view = B.Set(c, "creditScrollView", B.UI<CanvasGroup>(go, "Scroll View"));
        var scroll = B.Set(c, "creditsContent", view.gameObject.AddComponent<ScrollRect>());
        scroll.content = B.UI<RectTransform>(view.gameObject, "Content");
        scroll.content.sizeDelta = new Vector2(0, Screen.height / 2 + 400);
        B.Set(c, "scrollingSpeed", 100f);
        foreach (var t in new[] { "timeOfInitialFade", "durationOfMention", "timeToFadeMention", "timeToFadeLogo", "durationOfLogo", "timeAfterScrollEnded", "timeToFadeAway" }) B.Set(c, t, 0.5f);
        go.SetActive(true);
    }

    [Fact] // Job 75
    public void HidingFromTheDragonLeadsThroughTheCreditsToTheGoodEnding()
    {
        var arrivedAs = SceneHandler.LoadingFrom.DEFAULT;
        Village(() =>
        {
            var n = SceneHandler.GetCurrentScene().name;
            if (n == "Credits") Credits();
            if (n == "PlayerVillage") arrivedAs = SceneHandler.loadingFrom;
        });
        new GameObject("Miners Quest Giver").AddComponent<GiveQuest>();
        StandIn.Frame();
        UnityEngine.Object.FindObjectOfType<GiveQuest>().GiveQuestToPlayer(Resources.Load<Quest>("Quests/MinersChallenge"));
        QuestMachine.SetQuestNodeState("MinersChallenge", "Leave Mountain", QuestNodeState.Active); // the dragon is back: time to choose
        var bed = HidingSpot();
        Walk(() => player.TargetInteract != null && player.TargetInteract.transform.parent == bed.transform);
        Key("<Keyboard>/e");
        Assert.Equal("Heavy steps shake the lair. The dragon is coming back!", Line);
        StandIn.Click(NPCPanel.continueButton.gameObject);
        StandIn.Click(NPCPanel.continueButton.gameObject);
        Say("Hide under the bed.");
        // Hidden: in the bed, no control, the screen going black; three seconds on, the dragon leaves and the player wakes.
        Assert.True(player.Animator.GetBool("IsSleeping") && !GameManager.Instance.InputHandler.inputIsActive);
        Assert.Equal(CharacterController2D.State.BLOCKED, player.CharacterState);
        Assert.False(bed.IsInteractable());
        Assert.True(StandIn.RunUntil(() => Line == "...and leaves. You crawl out.", 300));
        StandIn.RunSeconds(2.5f);
        Assert.False(player.Animator.GetBool("IsSleeping"));
        Assert.True(GameManager.Instance.InputHandler.inputIsActive);
        Assert.True(StandIn.RunUntil(() => !DialogueManager.isConversationActive));

        // Having stayed hidden, the credits roll (faster while E is held), save the game and end in the village's good ending.
        QuestMachine.SetQuestNodeState("MinersChallenge", "Stay Hidden", QuestNodeState.True);
        SceneHandler.Load("Credits");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "Credits"));
        var credits = UnityEngine.Object.FindObjectOfType<CreditsManager>();
        StandIn.RunSeconds(0.2f);
        Assert.Equal("Thank you for playing!", ((TextMeshProUGUI)B.Get(credits, "dedicationText")).text);
        Assert.Equal((1f, 0f), (((CanvasGroup)B.Get(credits, "creditMention")).alpha, ((CanvasGroup)B.Get(credits, "creditScrollView")).alpha));
        StandIn.RunSeconds(4);
        Assert.Equal(1f, ((CanvasGroup)B.Get(credits, "creditScrollView")).alpha);
        StandIn.Press("<Keyboard>/e");
        StandIn.Frame(2);
        Assert.Equal(4, Time.timeScale);
        Assert.True(StandIn.RunUntil(() => Time.timeScale == 1, 600));
        StandIn.Release("<Keyboard>/e");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerVillage", 900));
        Assert.Equal(SceneHandler.LoadingFrom.EndGameGoodScene, arrivedAs);
        Assert.True(SaveSystem.HasSavedGameInSlot(GameManager.Instance.currentSaveSlot));
        NoErrors();
    }
}
