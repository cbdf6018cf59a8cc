// Group L in the world: the cave monster and its holes and bell (73), the QTE, lair and rope minigames (74), the mountain's doors (75), the narrator and screaming panels (68).
using System;
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;
using B = SceneBuilder;

public class StoryWorldTests : GameFixture
{
    PlayerController player;

    // A new game in the village; scene adds what the loaded scene holds beside the side-view player.
    void Village(Action<string> scene = null)
    {
        Boot();
        StandIn.BuildScene = n => { B.Build(n); if (n != "StartMenu") { Player(); scene?.Invoke(n); } };
        StandIn.Frame(3);
        SaveSystem.RestartGame("PlayerVillage");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerVillage"));
        StandIn.RunSeconds(1);
        Ready();
    }

    void Ready()
    {
        player = PlayerController.Instance;
        player.Animator.Play("IDLE");
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        StandIn.Exceptions.Clear();
    }

    // The side-view player on a long floor, with the scene's main camera following it.
    static void Player()
    {
        Scenes.Player();
        Scenes.Ground(100);
        Scenes.MainCamera(true);
    }

    static void Key(string key) { StandIn.Tap(key); StandIn.Frame(3); }

    // Walks (d: right, a: left) until the player targets the object.
    void WalkTo(Component target, string key = "<Keyboard>/d")
    {
        StandIn.Press(key);
        Assert.True(StandIn.RunUntil(() => player.TargetInteract != null && player.TargetInteract.transform.parent == target.transform, 1500));
        StandIn.Release(key);
        StandIn.Frame();
    }

    // ---- Job 73: the monster cave ----

    // A hole at x: its prowl area (x-2..x+6) on the ProwlArea layer, where the monster comes out, stopped with three limestones.
    // An object at x with its interactable child (Usable layer, prompt, outline, quest indicators), set up by setup before it wakes.
    static T Usable<T>(string name, float x, Action<T> setup = null, GameObject parent = null) where T : Component => Scenes.Usable(name, x, setup, null, parent, indicators: true);

    static CaveHole Hole(string name, float x) => Usable<CaveHole>(name, x, h =>
    {
        h.gameObject.layer = LayerMask.NameToLayer("ProwlArea");
        h.gameObject.AddComponent<Animator>();
        var area = h.gameObject.AddComponent<BoxCollider2D>();
        area.isTrigger = true;
        area.size = new Vector2(8, 4);
        area.offset = new Vector2(2, 1);
        h.MonsterEntrancePos = B.UI<Transform>(h.gameObject, "Monster Entrance").gameObject;
        B.Set(h, "status", IRepairable.RepairStatus.BROKEN);
        B.Set(h, "items", new System.Collections.Generic.List<ItemQuantityCombo> { new ItemQuantityCombo(PlayerInventoryManager.GetItemFromName("Resource_Limestone"), 3) });
    });

    // The room: its entrance door at -6, hole A far left (the monster's), hole B at 4 with the bell at 8 in its area; the monster
    // senses the player within 5 units around it.
    static (MonsterCaveAgent, CaveHole, CaveHole, CaveBell) MonsterCave()
    {
        var holeA = Hole("Hole A", -30);
        var holeB = Hole("Hole B", 4);
        var bell = Usable<CaveBell>("Cave Bell", 8);
        var room = B.Root("Monster Cave Room");
        var manager = room.AddComponent<MonsterCaveRoomManager>();
        B.Set(manager, "musicPlayer", UnityEngine.Object.FindObjectOfType<MusicAndAmbiancePlayer>());
        B.Set(manager, "objectToReposition", new PhysicsObject[0]);
        manager.entranceDoor = Usable<DoorwayPoint>("Cave Entrance", -6);
        var go = B.UI<Transform>(room, "Monster").gameObject;
        go.transform.position = new Vector3(-28, 0, 0);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController();
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var body = go.AddComponent<BoxCollider2D>();
        body.size = new Vector2(1, 1.5f);
        body.offset = new Vector2(0, 0.75f);
        B.Set(go.AddComponent<NPCMovementController>(), "mainCollisionMask", (LayerMask)LayerMask.GetMask("Ground"));
        go.AddComponent<NPCAnimatorControl>();
        var monster = go.AddComponent<MonsterCaveAgent>();
        monster.InitialArea = holeA;
        monster.TimeBeforeReturn = 3;
        monster.TimeToWaitAtProwl = 1;
        var fov = B.UI<FieldOfView>(go, "Field Of View");
        fov.gameObject.AddComponent<MeshFilter>();
        fov.gameObject.AddComponent<MeshRenderer>();
        B.Set(fov, "linkedCharacter", go.GetComponent<SpriteRenderer>());
        B.Set(fov, "offset", new Vector3(0, 0.5f, 0));
        B.Set(fov, "viewDistance", 5f);
        B.Set(fov, "hardDiscoverDistance", 2f);
        B.Set(fov, "blockingLayers", (LayerMask)LayerMask.GetMask("Ground"));
        room.SetActive(true);
        return (monster, holeA, holeB, bell);
    }

    static string State(AIAgent a) => ((StateMachine)typeof(AIAgent).GetField("_stateMachine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(a)).GetCurrentState()?.GetType().Name;

    [Fact] // Job 73
    public void TheBellLuresTheMonsterThroughItsHoleAClogStopsItAndItCatchesThePlayerInItsArea()
    {
        Village();
        FieldOfView.CaughtPlayer = false;
        CaveHole.closestToLastSound = null;
        var (monster, holeA, holeB, bell) = MonsterCave();
        StandIn.RunSeconds(1);
        Assert.Equal(("Prowl", holeA), (State(monster), monster.CurrentArea));
        // Without a hammer the bell stays silent.
        WalkTo(bell);
        Key("<Keyboard>/e");
        Assert.Null(CaveHole.closestToLastSound);
        // Hole B stopped with limestone, then the bell rung: the monster goes in at A and sticks in the clogged hole B...
        Inv.AddItemToPlayerInventory(PlayerInventoryManager.GetItemFromName("Iron_Hammer"), 1);
        Inv.AddItemToPlayerInventory(PlayerInventoryManager.GetItemFromName("Resource_Limestone"), 3);
        WalkTo(holeB, "<Keyboard>/a");
        Key("<Keyboard>/e");
        Assert.Equal((true, 0), (holeB.IsClogged, Inv.CheckInventoryForItem("Resource_Limestone")));
        WalkTo(bell);
        Key("<Keyboard>/e");
        Assert.Same(holeB, CaveHole.closestToLastSound);
        Assert.True(StandIn.RunUntil(() => monster.CurrentArea == holeB, 600));
        StandIn.Frame(2);
        Assert.Equal(("UseHole", 4f), (State(monster), monster.transform.position.x));
        Assert.True(monster.NPCController.Animator.GetCurrentAnimatorStateInfo(0).IsName("DEATH") && monster.IsBlind);
        Assert.False(FieldOfView.CaughtPlayer);
        // ...until it turns back and comes out at A.
        Assert.True(StandIn.RunUntil(() => State(monster) == "Prowl", 900));
        Assert.Equal((holeA, -30f), (monster.CurrentArea, monster.transform.position.x));

        // Unclogged (the limestone back) and rung again: out at B, it senses the player, chases and knocks them out to the entrance.
        WalkTo(holeB, "<Keyboard>/a");
        Key("<Keyboard>/e");
        Assert.Equal((false, 3), (holeB.IsClogged, Inv.CheckInventoryForItem("Resource_Limestone")));
        WalkTo(bell);
        float energy = GameManager.Instance.PlayerStats.Energy.CurrentEnergy;
        Key("<Keyboard>/e");
        Assert.True(StandIn.RunUntil(() => State(monster) == "Chase", 900));
        Assert.True(FieldOfView.CaughtPlayer);
        Assert.True(StandIn.RunUntil(() => player.CharacterState == CharacterController2D.State.DEAD, 600));
        Assert.True(StandIn.RunUntil(() => State(monster) == "Prowl", 900));
        Assert.Equal(-6f, player.transform.position.x);
        Assert.Equal(CharacterController2D.State.NORMAL, player.CharacterState);
        Assert.InRange(energy - GameManager.Instance.PlayerStats.Energy.CurrentEnergy, 10, 11.5f); // and the time spent
        Assert.False(FieldOfView.CaughtPlayer);
        // Away from its own area with its hole open, it goes back after a while.
        Assert.True(StandIn.RunUntil(() => monster.CurrentArea == holeA, 900));
        NoErrors();
    }

    // ---- Job 74: minigames in the world ----

    static UnityEngine.InputSystem.InputActionReference BasicInput => UnityEngine.InputSystem.InputActionReference.Create(Resources.Load<UnityEngine.InputSystem.InputActionAsset>("Input/PlayerControls").FindAction("Minigame/BasicInput"));

    // A minigame at x: where the player stands and its UI (closed), set up further by setup.
    static T WorldMinigame<T>(string name, float x, Action<T> setup) where T : Minigame => Usable<T>(name, x, m =>
    {
        B.UI<Transform>(m.gameObject, "Player Position").position = new Vector3(x - 0.5f, 0, 0);
        B.UI<RectTransform>(m.gameObject, "Minigame UI").gameObject.SetActive(false);
        setup(m);
    });

    // What the scene's event does to start a minigame, then the player's animator leaving the transition-in state (StartMinigameOnExit).
    static void Start(Minigame m)
    {
        m.PrepareForStart();
        StandIn.Frame();
        ScriptableObject.CreateInstance<StartMinigameOnExit>().OnStateExit(PlayerController.Instance.Animator, default, 0);
        StandIn.Frame();
    }

    static readonly string[] QTEKeys = { "<Keyboard>/e", "<Keyboard>/q", "<Keyboard>/r", "<Keyboard>/f" };

    [Fact] // Job 74
    public void TheQTEScoresTheShownKeysAndTheLairFallsRockByRockIntoTheBadEnding()
    {
        Village();
        // The QTE: three prompts, each one of the first four keys bound to BasicInput, 60% to pass.
        QTEEvent keys = null;
        var qte = WorldMinigame<QTEMinigame>("Stuck Cart", 3, m =>
        {
            keys = B.UI<QTEEvent>(m.gameObject, "QTE");
            B.Set(keys, "actionReference", BasicInput);
            B.Set(keys, "timer", B.UI<Animator>(m.gameObject, "Timer"));
            for (int i = 0; i < 4; i++) B.UI<SpriteRenderer>(keys.gameObject, "Key " + i).gameObject.AddComponent<ButtonPrompt>().actionReference = BasicInput;
            keys.gameObject.SetActive(false); // shown by each prompt
            B.Set(m, "QTEObject", keys);
            B.Set(m, "eventsToPlay", new[] { 3 });
            B.Set(m, "timeToPress", new[] { 2f });
            B.Set(m, "successRateToAchieve", new[] { 0.6f });
        });
        Start(qte);
        Assert.True(qte.InProgress);
        Assert.Equal("Minigame", GameManager.Instance.InputHandler.currentActionMap.name);
        int Shown() => Enumerable.Range(0, 4).First(i => keys.transform.GetChild(i).gameObject.activeSelf);
        for (int n = 0; n < 3; n++)
        {
            Assert.True(StandIn.RunUntil(() => keys.gameObject.activeSelf, 300));
            Key(QTEKeys[(Shown() + (n == 2 ? 1 : 0)) % 4]); // the last one missed with the wrong key
            StandIn.RunSeconds(0.5f);
        }
        var result = typeof(Minigame).GetField("result", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.Equal(1, result.GetValue(qte));
        Assert.True(player.Animator.GetBool("EndMinigame"));

        // The lair: each press plays the hit, whose animation event drops the next rock; the last one ends it in the bad ending.
        GameManager.Instance.InputHandler.SwitchCurrentActionMap("Player");
        var rocks = new GameObject[2];
        PlayableDirector badEnding = null;
        var lair = WorldMinigame<LairDestructionMinigame>("Lair Pillar", 6, m =>
        {
            B.Set(m, "buttonPrompt", B.UI<Transform>(m.gameObject, "Prompt").gameObject);
            foreach (var c in new[] { "transitionInAnimation", "actionAnimation", "transitionOutAnimation" }) B.Set(m, c, new AnimationClip { name = c });
            for (int i = 0; i < 2; i++) { rocks[i] = B.UI<Transform>(m.gameObject, "Rock Fall " + i).gameObject; rocks[i].SetActive(false); }
            B.Set(m, "rockFalls", rocks);
            B.Set(m, "rockShakes", rocks.Select(r => r.AddComponent<Cinemachine.CinemachineImpulseSource>()).ToArray());
            B.Set(m, "dragonShake", m.gameObject.AddComponent<Cinemachine.CinemachineImpulseSource>());
            badEnding = B.Set(m, "badEndingCutscene", B.UI<PlayableDirector>(m.gameObject, "Bad Ending"));
            badEnding.playOnAwake = false;
            var t = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            t.fixedDuration = 10;
            badEnding.playableAsset = t;
        });
        Start(lair);
        Assert.Equal("actionAnimation", player.OverrideAnimator["Minigame_Generic_Action"].name);
        foreach (var rock in rocks)
        {
            Key("<Keyboard>/e");
            player.PerformHit(); // the hit clip's animation event
            Assert.True(rock.activeSelf);
            StandIn.RunSeconds(2.1f);
        }
        Assert.False(lair.InProgress);
        Assert.Equal("Player", GameManager.Instance.InputHandler.currentActionMap.name);
        Assert.True(StandIn.RunUntil(() => badEnding.state == PlayState.Playing, 300));
        NoErrors();
    }

    // The rope from x to x+6: its trigger over the span, the balance UI (arrow between ±100, safe window 80 wide).
    static BalancingMinigame Rope(float x) => WorldMinigame<BalancingMinigame>("Rope", x, m =>
    {
        m.inputType = Minigame.InputType.Directional;
        var span = m.gameObject.AddComponent<BoxCollider2D>();
        span.isTrigger = true;
        span.size = new Vector2(7, 2);
        span.offset = new Vector2(3, 1);
        B.Set(m, "secondPosition", B.UI<Transform>(m.gameObject, "Second Position")).position = new Vector3(x + 6, 0, 0);
        var ui = m.transform.Find("Minigame UI").gameObject;
        var balance = B.Set(m, "balance", B.UI<RectTransform>(ui, "Balance"));
        B.Set(m, "balancedWindow", B.UI<RectTransform>(balance.gameObject, "Window")).sizeDelta = new Vector2(80, 10);
        B.Set(m, "arrow", B.UI<RectTransform>(balance.gameObject, "Arrow"));
        B.Set(m, "leftBoundary", B.UI<RectTransform>(balance.gameObject, "Left")).localPosition = new Vector3(-100, 0, 0);
        B.Set(m, "rightBoundary", B.UI<RectTransform>(balance.gameObject, "Right")).localPosition = new Vector3(100, 0, 0);
        foreach (var (f, v) in new[] { ("playerCrossingSpeed", 2f), ("pressureAmount", 20f), ("playerPressureAmount", 40f), ("angleLimit", 20f), ("arrowSpeed", 100f), ("timeBeforeNextFailLevel", 0.3f), ("level1Shake", 1f) }) B.Set(m, f, v);
        B.Set(m, "pressureDurationRange", new[] { 0.5f, 1f });
        B.Set(m, "leftInstructionText", B.UI<TMPro.TextMeshProUGUI>(ui, "Left Text"));
        B.Set(m, "rightInstructionText", B.UI<TMPro.TextMeshProUGUI>(ui, "Right Text"));
        B.Set(m, "balancingIdleAnimation", new AnimationClip { name = "Balancing_Idle" });
        B.Set(m, "balancingWalkAnimation", new AnimationClip { name = "Balancing_Walk" });
    });

    [Fact] // Job 74
    public void OnTheRopeSteeringAgainstTheTiltCrossesItAndLettingTheArrowOutStopsTheCrossing()
    {
        Village();
        var rope = Rope(1.5f); // on screen: the camera stays at 0
        var arrow = (Transform)B.Get(rope, "arrow");
        string walk = player.OverrideAnimator["Walk"]?.name;
        // Walking onto the rope starts the crossing on the Minigame map; a/d steer against the arrow's drift until the far end.
        StandIn.Press("<Keyboard>/d");
        Assert.True(StandIn.RunUntil(() => rope.InProgress, 600));
        StandIn.Release("<Keyboard>/d");
        Assert.Equal(("Minigame", "Balancing_Walk"), (GameManager.Instance.InputHandler.currentActionMap.name, player.OverrideAnimator["Walk"].name));
        string held = null;
        float widest = 0;
        Assert.True(StandIn.RunUntil(() =>
        {
            var key = arrow.localPosition.x > 0 ? "<Keyboard>/a" : "<Keyboard>/d";
            if (key != held) { if (held != null) StandIn.Release(held); StandIn.Press(held = key); }
            widest = Math.Max(widest, Math.Abs(arrow.localPosition.x));
            return !rope.InProgress;
        }, 1500));
        StandIn.Release(held);
        Assert.InRange(widest, 0.01f, 40); // never out of the window
        Assert.True(player.transform.position.x > 8);
        Assert.Equal(("Player", CharacterController2D.State.NORMAL), (GameManager.Instance.InputHandler.currentActionMap.name, player.CharacterState));
        // Back from the far end with d held: the arrow runs out of the window, the player stops and the rope lets go of them.
        StandIn.RunSeconds(0.5f);
        StandIn.Press("<Keyboard>/a");
        Assert.True(StandIn.RunUntil(() => rope.InProgress, 600));
        StandIn.Release("<Keyboard>/a");
        StandIn.Press("<Keyboard>/d");
        Assert.True(StandIn.RunUntil(() => !rope.InProgress, 600));
        StandIn.Release("<Keyboard>/d");
        Assert.True(arrow.localPosition.x > 40 && player.transform.position.x is > 1.5f and < 7.5f);
        Assert.Equal((false, walk), (player.IsBalancing, player.OverrideAnimator["Walk"]?.name));
        Assert.Equal(("Player", CharacterController2D.State.NORMAL), (GameManager.Instance.InputHandler.currentActionMap.name, player.CharacterState));
        NoErrors();
    }

    // ---- Job 75: the mountain's doors ----

    void Go(string scene)
    {
        SceneHandler.Load(scene);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == scene, 600));
        StandIn.RunSeconds(1);
        Ready();
    }

    static MalimaMountainDoor MountainDoor(EntryType type, bool top, string layer = null) => Usable<MalimaMountainDoor>("Mountain Door", 3, d =>
    {
        d.entryType = type;
        B.Set(d, "topDoor", top);
        B.UI<SpriteRenderer>(d.gameObject, "Door Sprite");
        if (layer != null) foreach (var r in d.GetComponentsInChildren<SpriteRenderer>(true)) r.sortingLayerName = layer;
    });

    [Fact] // Job 75
    public void TheMountainDoorsLeadIntoTheLairAndOutAsTheChoiceWasMade()
    {
        DoorwayPoint lairSide = null;
        Village(n =>
        {
            if (n == "MinersVillage") MountainDoor(EntryType.Entrance, true);
            if (n != "Zone9_DragonMountain_Dungeon") return;
            // The lair's side: on the Outside layer, where the hiding spot's door puts the player.
            MountainDoor(EntryType.Exit, false, "Outside");
            lairSide = Usable<DoorwayPoint>("Lair Side", 0.5f);
            Usable<DragonHidingSpotDoor>("Hiding Spot Door", 6, d => { B.Set(d, "linkedDoorway", lairSide); d.targetLayer = DoorwayPoint.TargetLayer.Outside; B.UI<SpriteRenderer>(d.gameObject, "Door Sprite"); });
            B.Set(lairSide, "linkedDoorway", UnityEngine.Object.FindObjectOfType<DragonHidingSpotDoor>());
        });
        new GameObject("Miners Quest Giver").AddComponent<GiveQuest>();
        StandIn.Frame();
        UnityEngine.Object.FindObjectOfType<GiveQuest>().GiveQuestToPlayer(Resources.Load<Quest>("Quests/MinersChallenge"));
        // The top door of the village takes the player up into the dungeon.
        Go("MinersVillage");
        WalkTo(UnityEngine.Object.FindObjectOfType<MalimaMountainDoor>());
        Key("<Keyboard>/e");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "Zone9_DragonMountain_Dungeon", 600));
        StandIn.RunSeconds(1);
        Ready();
        // The choice to leave made, the hiding spot's door leads straight back to the lair's side...
        QuestMachine.SetQuestNodeState("MinersChallenge", "Leave Mountain", QuestNodeState.Active);
        WalkTo(UnityEngine.Object.FindObjectOfType<DragonHidingSpotDoor>());
        Key("<Keyboard>/e");
        Assert.True(StandIn.RunUntil(() => player.CharacterState == CharacterController2D.State.NORMAL && player.transform.position.x == 0.5f, 600));
        // ...and the exit door leaves the mountain for the village, arriving from the rusted miners' lair.
        WalkTo(UnityEngine.Object.FindObjectOfType<MalimaMountainDoor>());
        Key("<Keyboard>/e");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "MinersVillage", 600));
        Assert.Equal(SceneHandler.LoadingFrom.RustedMinerLair, SceneHandler.loadingFrom);
        StandIn.RunSeconds(1);
        Ready();
        // Hidden from the dragon, the door is not offered: standing at it, E does nothing.
        QuestMachine.SetQuestNodeState("MinersChallenge", "Stay Hidden", QuestNodeState.True);
        StandIn.Press("<Keyboard>/d");
        Assert.True(StandIn.RunUntil(() => player.transform.position.x > 3, 1500));
        StandIn.Release("<Keyboard>/d");
        StandIn.Frame(3);
        Assert.Null(player.TargetInteract);
        Key("<Keyboard>/e");
        StandIn.RunSeconds(3);
        Assert.Equal(("MinersVillage", CharacterController2D.State.NORMAL), (SceneHandler.GetCurrentScene().name, player.CharacterState));
        NoErrors();
    }

    [Fact] // Job 68
    public void TheNarratorAndScreamingPanelsShowTheLinesTaggedForThem()
    {
        Village();
        var panels = DialogueManager.dialogueUI.conversationUIElements.subtitlePanels;
        var (narrator, screaming) = ((WTIHNarratorUIPanel)panels[2], (WTIHScreamingUIPanel)panels[3]);
        DialogueManager.StartConversation("Dragon_Lair_Wakes");
        Assert.True(StandIn.RunUntil(() => narrator.isOpen && narrator.subtitleText.text == "A rumble rolls through the lair.", 300));
        Assert.Equal(TMPro.TextAlignmentOptions.Center, narrator.subtitleText.textMeshProUGUI.alignment); // no portrait
        Assert.True(StandIn.RunUntil(() => screaming.isOpen && screaming.subtitleText.text == "WHO DARES ENTER MY LAIR?!", 900));
        Assert.False(narrator.isOpen);
        Assert.Equal(new Vector3(1.3f, 1.3f, 1.3f), screaming.portraitImage.rectTransform.localScale);
        NoErrors();
    }

    // ---- Job 72: zone story scenes ----

    static void Give(Quest q) { new GameObject("Quest Giver").AddComponent<GiveQuest>(); StandIn.Frame(); UnityEngine.Object.FindObjectOfType<GiveQuest>().GiveQuestToPlayer(q); }
    static bool On(string path) => GameObject.Find("Lumberjacks").transform.Find(path).gameObject.activeSelf;

    // The lumberjacks' village: its entrance cutscenes, both notice boards, Feldspar and Porgy (away).
    static void Lumberjacks()
    {
        var go = B.Root("Lumberjacks");
        var m = go.AddComponent<LumberjackVillageManager>();
        var cuts = B.Set(m, "cutscenesParent", B.UI<Transform>(go, "Cutscenes"));
        foreach (var n in new[] { "First Time Entrance", "Normal Entrance" })
        {
            var d = B.UI<PlayableDirector>(cuts.gameObject, n);
            d.playOnAwake = false;
            d.playableAsset = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            ((UnityEngine.Timeline.TimelineAsset)d.playableAsset).fixedDuration = 30;
        }
        foreach (var f in new[] { "brokenNoticeBoard", "repairedNoticeBoard", "feldspar", "porgyAppears" }) B.Set(m, f, B.UI<Transform>(go, f).gameObject);
        go.SetActive(true);
    }

    [Fact] // Job 72
    public void TheLumberjacksLighthouseAndTootsTableFollowTheirQuestsAndItems()
    {
        Village(n => { if (n == "LumberjacksVillage") Lumberjacks(); });
        PlayState Cut(string n) => GameObject.Find("Lumberjacks").transform.Find("Cutscenes/" + n).GetComponent<PlayableDirector>().state;
        // Toots' table: a wrong dish sits apart; the right one for its place sends it back to the bag; with every place right and
        // the chair in place, Toots shows and the cabin opens (the riddle solved).
        var door = Usable<TootsCabinDoor>("Toots Cabin Door", -8, d => B.UI<SpriteRenderer>(d.gameObject, "Door Sprite"));
        var table = Usable<TootsTable>("Toots Table", 3, t =>
        {
            B.Set(t, "requiredItems", new[] { "Misc_Bread", "Misc_Red_Banana" }.Select(It).ToList());
            B.Set(t, "possibleItems", new[] { "Misc_Bread", "Misc_Red_Banana", "Misc_Meat_Pie", "Iron_Knife" }.Select(It).ToList());
            B.Set(t, "containingItems", new System.Collections.Generic.List<Item>());
            foreach (var f in new[] { "correspondingWorldSprite", "incorrectParent" })
            {
                var places = B.Set(t, f, B.UI<Transform>(t.gameObject, f));
                foreach (var n in new[] { "Plate", "Bowl" }) B.UI<SpriteRenderer>(places.gameObject, n).gameObject.SetActive(false);
            }
            B.Set(t, "tootsChair", B.UI<Transform>(t.gameObject, "Chair"));
            B.Set(t, "chairFinalPlacement", B.UI<Transform>(t.gameObject, "Chair Place"));
            B.Set(t, "toots", B.UI<Transform>(t.gameObject, "TOOTS").gameObject).SetActive(false);
            B.Set(t, "tootsCabinDoor", door);
        });
        foreach (var i in new[] { "Misc_Meat_Pie", "Misc_Bread", "Misc_Red_Banana" }) Inv.AddItemToPlayerInventory(It(i), 1);
        DialogueLua.SetVariable("SolvedTootsRiddle", true);
        DialogueLua.SetVariable("HasOpenedInventory", true); // past the bag's tutorial
        Assert.True(Lua.Run("return CabinIsLocked()").asBool);
        void Put(string item)
        {
            WalkTo(table, table.transform.position.x > player.transform.position.x ? "<Keyboard>/d" : "<Keyboard>/a");
            Key("<Keyboard>/e");
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(UIManager.Instance.StorageUI.PlayerInventory.buttonParent.GetComponentsInChildren<ItemButton>().First(b => b.LinkedItem.itemSO == It(item)).gameObject);
            Key("<Keyboard>/e");
        }
        Put("Misc_Meat_Pie");
        Assert.Equal((true, 0), (table.transform.Find("incorrectParent/Plate").gameObject.activeSelf, Inv.CheckInventoryForItem("Misc_Meat_Pie")));
        Put("Misc_Bread");
        Assert.Equal((false, true, 1), (table.transform.Find("incorrectParent/Plate").gameObject.activeSelf, table.transform.Find("correspondingWorldSprite/Plate").gameObject.activeSelf, Inv.CheckInventoryForItem("Misc_Meat_Pie")));
        Assert.False(table.Solved);
        Put("Misc_Red_Banana");
        Assert.True(table.Solved && table.transform.Find("TOOTS").gameObject.activeSelf);
        Assert.False(Lua.Run("return CabinIsLocked()").asBool);
        // The lumberjacks: the normal entrance and a broken board before their quest; the first-time entrance while travelling there;
        // the board repaired once the quest is done.
        Go("LumberjacksVillage");
        Assert.Equal((PlayState.Paused, PlayState.Playing, true, false), (Cut("First Time Entrance"), Cut("Normal Entrance"), On("brokenNoticeBoard"), On("repairedNoticeBoard")));
        Give(Resources.Load<Quest>("Quests/MeetingLumberjacks"));
        Go("PlayerVillage");
        Go("LumberjacksVillage");
        Assert.Equal((PlayState.Playing, PlayState.Paused), (Cut("First Time Entrance"), Cut("Normal Entrance")));
        MessageSystem.SendMessage(null, "Finished Conversation", "LUMBERJACK");
        MessageSystem.SendMessage(null, "Repaired", "Notice Board");
        Go("PlayerVillage");
        Go("LumberjacksVillage");
        Assert.Equal((PlayState.Playing, false, true, false), (Cut("Normal Entrance"), On("brokenNoticeBoard"), On("repairedNoticeBoard"), On("feldspar")));

        // The lighthouse: dark while the light is undelivered, lit (fading in) once delivered, spinning once the gears are oiled.
        var lighthouse = B.Root("Lighthouse");
        lighthouse.SetActive(false);
        var light = lighthouse.AddComponent<LighthouseLight>();
        var anim = B.Set(light, "spriteAnimator", B.UI<Elendow.SpritedowAnimator.SpriteAnimator>(lighthouse, "Light Sprite"));
        var (dark, lit, spin) = (new Sprite { name = "Dark" }, new Sprite { name = "Lit" }, ScriptableObject.CreateInstance<Elendow.SpritedowAnimator.SpriteAnimation>());
        B.Set(light, "noLightSprite", dark);
        B.Set(light, "lightSprite", lit);
        B.Set(light, "spinningAnimation", spin);
        var top = B.Set(light, "topLight", B.UI<UnityEngine.Rendering.Universal.Light2D>(lighthouse, "Top Light"));
        top.intensity = 1;
        lighthouse.SetActive(true);
        Give(Resources.Load<Quest>("Quests/KeeperAssistant"));
        StandIn.RunSeconds(1.2f);
        Assert.Equal((dark, 0f), (anim.SpriteRenderer.sprite, top.intensity));
        MessageSystem.SendMessage(null, "Delivered", "Lighthouse Light");
        StandIn.RunSeconds(1.2f);
        Assert.Equal((lit, 1f), (anim.SpriteRenderer.sprite, top.intensity));
        MessageSystem.SendMessage(null, "Greased", "Lighthouse Gears");
        StandIn.Frame();
        Assert.True(anim.IsPlaying && anim.CurrentAnimation == spin);

        NoErrors();
    }
}
