// Jobs 21–29 (group E, the player in side-view scenes): move and climb, interact, doors and stairs, puzzles, harvest and break, pick up, repair, locks, read and use.
using System;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using B = SceneBuilder;

public class SideViewTests : GameFixture
{
    static LayerMask Mask(string layer) => LayerMask.GetMask(layer);
    static List<ItemQuantityCombo> Items(params (string item, int n)[] items) => items.Select(i => new ItemQuantityCombo(It(i.item), i.n)).ToList();

    // A side-view scene as the mine holds it: the scene's managers, its floors on the Ground layer (one across, unless given) and the player standing on one.
    PlayerController Mine(float x = 0, params (float from, float to)[] floors)
    {
        Boot();
        StandIn.Frame(3);
        SceneHandler.Load("Zone1_AbandonedMine");
        StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "Zone1_AbandonedMine");
        foreach (var (from, to) in floors.Length > 0 ? floors : new[] { (-8f, 8f) })
            Box(null, "Floor", new Vector2((from + to) / 2, -0.5f), new Vector2(to - from, 1), "Ground");
        var pc = Scenes.Player(go =>
        {
            go.transform.position = new Vector3(x, 0.5f, 0);
            go.GetComponent<SpriteRenderer>().sortingLayerName = "Outside";
            B.Set(go.GetComponent<PlayerController>(), "walkSpeed", 1.5f);
            B.Set(go.GetComponent<PlayerController>(), "runSpeed", 3f);
        });
        // The scene's main camera, following the player.
        var cam = B.Root("CM Main");
        cam.AddComponent<Cinemachine.CinemachineVirtualCamera>();
        B.Set(cam.AddComponent<CMManager>(), "mainSceneCamera", true);
        cam.GetComponent<CMManager>().followPlayer = true;
        cam.SetActive(true);
        StandIn.Frame(30);
        return pc;
    }

    // A collider box (a trigger when asked) on a layer, under a parent or at the root.
    static BoxCollider2D Box(GameObject parent, string name, Vector2 at, Vector2 size, string layer, bool trigger = false)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.position = at;
        go.layer = LayerMask.NameToLayer(layer);
        var c = go.AddComponent<BoxCollider2D>();
        c.size = size;
        c.isTrigger = trigger;
        return c;
    }

    // A crate the player can drag: on the Draggable layer, its box and kinematic body colliding with the ground.
    static DraggableObject Crate(float x, Action<DraggableObject> setup, float y = 0) => Usable<DraggableObject>("Crate", x, c =>
    {
        c.gameObject.layer = LayerMask.NameToLayer("Draggable");
        var box = c.gameObject.AddComponent<BoxCollider2D>();
        box.size = Vector2.one;
        box.offset = new Vector2(0, 0.5f);
        c.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        B.Set(c, "mainCollisionMask", Mask("Ground"));
        B.Set(c, "wallCollisionMask", Mask("Ground"));
        setup(c);
    }, y: y);

    // An object the player can use as the scene holds it: its sprite and parts on the root, and a child on the Usable layer with the trigger, the Interactable, its outline and its button prompt.
    static T Usable<T>(string name, float x, Action<T> setup = null, Type interactable = null, GameObject parent = null, float y = 0, string layer = "Outside") where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.position = new Vector3(x, y, 0);
        go.AddComponent<SpriteRenderer>().sortingLayerName = layer;
        var t = go.GetComponent<T>() ?? go.AddComponent<T>();
        var zone = Box(go, "Interactable", new Vector2(x, y + 0.75f), new Vector2(1, 1.5f), "Usable", true).gameObject;
        var it = (Interactable)zone.AddComponent(interactable ?? typeof(Interactable));
        it.InteractionButton = B.UI<SpriteRenderer>(zone, "Button").gameObject;
        it.InteractionButton.SetActive(false);
        B.UI<UnityEngine.Rendering.Universal.Light2D>(it.InteractionButton, "Light");
        var outline = B.Set(it, "outline", B.UI<SpriteRenderer>(zone, "Outline"));
        B.UI<UnityEngine.Rendering.Universal.Light2D>(outline.gameObject, "Light");
        if (t is AIUsable u) u.Interactable = it;
        setup?.Invoke(t);
        go.SetActive(true);
        return t;
    }

    // Walks right (or left) until the condition holds.
    static void Walk(Func<bool> until, string key = "<Keyboard>/d")
    {
        StandIn.Press(key);
        Assert.True(StandIn.RunUntil(until, 300));
        StandIn.Release(key);
        StandIn.Frame();
    }

    // The interact key tapped (the interaction fires on release).
    static void Interact()
    {
        StandIn.Tap("<Keyboard>/e");
        StandIn.Frame();
    }

    // The player's animator controller (an asset, not run by the stand-in) calls these from its states and clip events.
    static T Enter<T>(PlayerController p, Action<T> setup = null) where T : StateMachineBehaviour
    {
        var b = ScriptableObject.CreateInstance<T>();
        setup?.Invoke(b);
        b.OnStateEnter(p.Animator, p.Animator.GetCurrentAnimatorStateInfo(0), 0);
        return b;
    }

    static void Exit(StateMachineBehaviour b, PlayerController p) => b.OnStateExit(p.Animator, p.Animator.GetCurrentAnimatorStateInfo(0), 0);

    // The end of a use, pick-up or grab clip: its state hands control back.
    static void Unblock(PlayerController p) => Exit(ScriptableObject.CreateInstance<CharacterUnblock>(), p);

    // The last message sent with this name and parameter.
    static Func<string> Heard(string message, string parameter)
    {
        string heard = null;
        PixelCrushers.MessageSystem.AddListener(new Listener(m => heard = m), message, parameter);
        return () => heard;
    }

    class Listener : PixelCrushers.IMessageHandler
    {
        readonly Action<string> heard;
        public Listener(Action<string> heard) { this.heard = heard; }
        public void OnMessage(PixelCrushers.MessageArgs m) => heard(m.message);
    }

    static AnimationClip[] Clips(string name) => new[] { "In", "Loop", "Out" }.Select(n => new AnimationClip { name = name + "_" + n, length = 0.5f }).ToArray();

    // Job 21: walk, run and jump on the floor the raycasts find; the ladder's trigger zone lets the player climb to the ledge.
    [Fact]
    public void WalkRunJumpAndClimbTheLadder()
    {
        var p = Mine(-3);
        Assert.True(p.Collisions.below);
        Assert.InRange(p.transform.position.y, -0.05f, 0.05f);

        // A ladder up to a ledge three units above the floor.
        var ladderGo = new GameObject("Ladder");
        ladderGo.SetActive(false);
        ladderGo.layer = LayerMask.NameToLayer("Climbable Surface");
        ladderGo.transform.position = new Vector3(0.5f, 1.5f, 0);
        ladderGo.AddComponent<SpriteRenderer>().sortingOrder = 5;
        var zone = ladderGo.AddComponent<BoxCollider2D>();
        zone.size = new Vector2(0.6f, 3.5f);
        zone.isTrigger = true;
        var ladder = ladderGo.AddComponent<Ladder>();
        B.Set(ladder, "DownPos", B.UI<Transform>(ladderGo, "Down"));
        B.Set(ladder, "UpPos", B.UI<Transform>(ladderGo, "Up"));
        ((Transform)B.Get(ladder, "DownPos")).position = new Vector3(0.5f, 0, 0);
        ((Transform)B.Get(ladder, "UpPos")).position = new Vector3(0.5f, 3, 0);
        B.Set(ladder, "climbingUpAnimations", Clips("Ladder_Up"));
        B.Set(ladder, "climbingDownAnimations", Clips("Ladder_Down"));
        B.Set(ladder, "amountOfLoopsRequired", 8);
        ladderGo.SetActive(true);
        Box(null, "Ledge", new Vector2(2.3f, 2.5f), new Vector2(3, 1), "Ground");

        // Walk: one second right at walking speed. Up away from a ladder climbs nothing.
        StandIn.Press("<Keyboard>/d");
        StandIn.Frame(60);
        StandIn.Release("<Keyboard>/d");
        StandIn.Frame();
        Assert.InRange(p.transform.position.x, -1.55f, -1.45f);
        StandIn.Tap("<Keyboard>/w");
        StandIn.Frame();
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);

        // Run: shift held doubles the pace, half a second covers as much.
        StandIn.Press("<Keyboard>/shift");
        StandIn.Press("<Keyboard>/d");
        StandIn.Frame(31);
        Assert.True(p.IsRunning);
        Assert.True(p.Animator.GetBool("IsRunning"));
        StandIn.Release("<Keyboard>/d");
        StandIn.Release("<Keyboard>/shift");
        StandIn.Frame();
        Assert.InRange(p.transform.position.x, 0f, 0.1f);

        // Jump: the jump state dodges forward while its clip slides the player.
        StandIn.Tap("<Keyboard>/space");
        Assert.True(p.Animator.GetBool("Jump"));
        var dodge = Enter<SetDodgeState>(p);
        Assert.Equal(CharacterController2D.State.DODGING, p.CharacterState);
        B.Set(p, "slideSpeed", 2f);
        p.Slide(1);
        StandIn.Frame(15);
        p.Slide(0);
        Exit(dodge, p);
        StandIn.Frame();
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);
        Assert.InRange(p.transform.position.x, 0.45f, 0.6f);
        Assert.True(p.Collisions.below);

        // Climb: up at the ladder's foot grabs it; each loop of the clip steps up, the last step gets off at the top.
        StandIn.Tap("<Keyboard>/w");
        Assert.Equal(CharacterController2D.State.CLIMBING, p.CharacterState);
        Assert.Same(ladder, p.CurrentlyClimbing);
        Assert.Equal(1, p.Animator.GetInteger("Using_Ladder"));
        Assert.Equal(0.5f, p.transform.position.x);
        Assert.Equal(6, p.ObjectSprite.sortingOrder);
        for (int i = 0; i < 9; i++)
        {
            p.LadderStep();
            StandIn.Frame();
        }
        Assert.True(p.Animator.GetCurrentAnimatorStateInfo(0).IsName("GET OFF LADDER"));
        Enter<TeleportClimbingCharacter>(p, t => t.TeleportOnEnter = true);
        p.ReactivateVerticalGravity();
        Unblock(p);
        StandIn.Frame(10);
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);
        Assert.InRange(p.transform.position.x, 0.75f, 0.85f);
        Assert.InRange(p.transform.position.y, 2.95f, 3.05f);
        Assert.True(p.Collisions.below);
        NoErrors();
    }

    // Job 22: interact goes to a repair that asks for priority, then to the use; at an NPC it starts the conversation.
    [Fact]
    public void InteractRepairsFirstThenUsesAndTalksToNpcs()
    {
        var p = Mine();
        // A broken lever: its repair (two nails) comes before its use.
        var lever = Usable<PlatformLever>("Lever", 1.5f, l =>
        {
            l.gameObject.AddComponent<Animator>();
            var r = l.GetComponent<RepairableObject>();
            B.Set(r, "status", IRepairable.RepairStatus.BROKEN);
            B.Set(r, "items", Items(("Iron_Nails", 2)));
        });
        var repairable = lever.GetComponent<RepairableObject>();
        Walk(() => p.TargetInteract == lever.Interactable);
        Assert.True(UIManager.Instance.RepairableItemWindow.gameObject.activeSelf);
        Assert.Equal("0/2", RepairSlotText());

        Interact();
        Assert.Equal(IRepairable.RepairStatus.BROKEN, repairable.GetStatus());
        Inv.AddItemToPlayerInventory(It("Iron_Nails"), 3);
        Interact();
        StandIn.RunSeconds(0.2f);
        Assert.Equal(IRepairable.RepairStatus.WORKING, repairable.GetStatus());
        Assert.Equal(1, Inv.CheckInventoryForItem(It("Iron_Nails")));
        Assert.False(lever.GetComponent<Animator>().GetBool("Activate"));
        Interact();
        Assert.True(lever.GetComponent<Animator>().GetBool("Activate"));

        // An NPC: the interaction starts its conversation.
        var drystan = Usable<Transform>("DRYSTAN", 3, t =>
        {
            var trigger = t.GetComponentInChildren<Interactable>(true).gameObject.AddComponent<DialogueSystemTrigger>();
            trigger.conversation = "Drystan_Tools";
        }, typeof(NPCInteractable));
        Walk(() => p.TargetInteract is NPCInteractable);
        Interact();
        Assert.True(DialogueManager.isConversationActive);
        Assert.Same(drystan, DialogueManager.currentConversant);
        NoErrors();
    }

    static string RepairSlotText() =>
        ((TextMeshProUGUI)B.Get(UIManager.Instance.RepairableItemWindow.GetComponentInChildren<RepairableItemSlot>(), "quantityText")).text;

    // Job 23: a door into the house's room (camera, layer, location), the stairs up and down, the exit back out.
    [Fact]
    public void DoorsLeadIntoTheRoomAndStairsUpstairs()
    {
        var p = Mine();
        // A house: its door outside, its room (inactive) with the exit, a staircase and an upper floor, and the room's camera.
        var house = B.Root("Tavern");
        var room = B.UI<Transform>(house, "Inside").gameObject;
        room.SetActive(false);
        var roomCam = B.UI<Cinemachine.CinemachineVirtualCamera>(room, "CM Room");
        Box(room, "Upper Floor", new Vector2(6, 2.5f), new Vector2(4, 1), "Ground");
        var exit = Usable<DoorwayPoint>("Exit", 5, d => { d.entryType = EntryType.Exit; d.targetLayer = DoorwayPoint.TargetLayer.Outside; }, parent: room, layer: "Inside");
        var door = Usable<Door>("Door", 2, d =>
        {
            d.entryType = EntryType.DOOR;
            d.targetLayer = DoorwayPoint.TargetLayer.Inside;
            var sprite = B.UI<SpriteRenderer>(d.gameObject, "Door Sprite");
            sprite.sortingLayerName = "Outside";
            sprite.gameObject.AddComponent<Animator>();
            d.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            B.Set(d, "targetRoom", room);
            B.Set(d, "linkedDoorway", exit);
            B.Set(d, "linkedCamera", roomCam);
        }, parent: house);
        B.Set(exit, "linkedDoorway", door);
        var stairs = Usable<StairEntrance>("Stairs", 7, st => B.Set(st, "animations", Clips("Stairs")), parent: room, layer: "Inside");
        var landing = Usable<StairEntrance>("Landing", 7, st => B.Set(st, "animations", Clips("Stairs")), parent: room, y: 3, layer: "Inside");
        B.Set(stairs, "linkedStair", landing);
        B.Set(landing, "linkedStair", stairs);
        var building = house.AddComponent<BuildingLocation>();
        building.entrance = door;
        building.exit = exit;
        building.insideEnvironment = room;
        house.SetActive(true);
        var heard = Heard("DOORed", "Tavern");

        // Near the door it opens; through it the player is in the room, drawn inside, facing the way back out.
        Walk(() => p.TargetInteract == door.Interactable);
        Assert.True(door.DoorAnimator.GetBool("playerInRange"));
        Interact();
        Assert.Equal(CharacterController2D.State.BLOCKED, p.CharacterState);
        Assert.True(door.DoorAnimator.GetBool("Open"));
        StandIn.RunSeconds(4);
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);
        Assert.True(room.activeSelf);
        Assert.Same(building, p.LocatedIn);
        Assert.Equal("Inside", p.ObjectSprite.sortingLayerName);
        Assert.Equal(5f, p.transform.position.x);
        Assert.Equal(100, roomCam.Priority);
        Assert.Same(exit.Interactable, p.TargetInteract);
        Assert.Equal("DOORed", heard());

        // The stairs take the player to the landing above.
        Walk(() => p.TargetInteract == stairs.Interactable);
        Interact();
        Assert.Equal(CharacterController2D.State.USING, p.CharacterState);
        StandIn.RunSeconds(1.2f);
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);
        Assert.InRange(p.transform.position.y, 2.95f, 3.05f);
        Assert.True(p.Collisions.below);

        // Back down (stepping off the landing and onto it again) and out: outside again, the room closed.
        Walk(() => p.transform.position.x < 6.2f, "<Keyboard>/a");
        Walk(() => p.TargetInteract == landing.Interactable);
        Interact();
        StandIn.RunSeconds(1.2f);
        Walk(() => p.TargetInteract == exit.Interactable, "<Keyboard>/a");
        Interact();
        StandIn.RunSeconds(4);
        Assert.Null(p.LocatedIn);
        Assert.False(room.activeSelf);
        Assert.Equal("Outside", p.ObjectSprite.sortingLayerName);
        Assert.Equal(2f, p.transform.position.x);
        NoErrors();
    }

    // Job 24: the lever lifts the platform with the player aboard; the crate dragged onto the plate opens the gate.
    [Fact]
    public void LeverLiftsThePlatformAndTheCrateHoldsTheGateOpen()
    {
        var p = Mine();
        // A lift left of the player: the platform, its boarding space and its lever riding on it.
        var lift = B.Root("Lift");
        lift.transform.position = new Vector3(-3, -0.1f, 0);
        lift.layer = LayerMask.NameToLayer("Ground");
        lift.AddComponent<SpriteRenderer>();
        lift.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        lift.AddComponent<BoxCollider2D>().size = new Vector2(2, 0.2f);
        var platform = lift.AddComponent<MovingPlatform>();
        B.Set(platform, "positions", new[] { new Vector2(-3, -0.1f), new Vector2(-3, 2.9f) });
        Box(lift, "Boarding", new Vector2(-3, 0.5f), new Vector2(2, 1), "Default", true).gameObject.AddComponent<BoardingSpace>();
        var lever = Usable<PlatformLever>("Lever", -2.5f, l =>
        {
            l.gameObject.AddComponent<Animator>();
            B.Set(l.GetComponent<RepairableObject>(), "status", IRepairable.RepairStatus.WORKING);
            B.Set(l, "linkedPlatform", new[] { platform });
        }, parent: lift);
        lift.SetActive(true);

        Walk(() => p.TargetInteract == lever.Interactable, "<Keyboard>/a");
        Interact();
        Assert.Equal(CharacterController2D.State.BLOCKED, p.CharacterState);
        Assert.False(lever.Interactable.gameObject.activeSelf);
        StandIn.RunSeconds(1);
        Assert.Equal(new Vector3(-3, 2.9f, 0), lift.transform.position);
        Assert.InRange(p.transform.position.y, 2.95f, 3.05f);
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);
        Assert.Same(lever.Interactable, p.TargetInteract);
        Interact();
        StandIn.RunSeconds(1);
        Assert.InRange(p.transform.position.y, -0.05f, 0.05f);

        // A crate, a pressure plate and the gate it opens.
        var crate = Crate(1.5f, c => B.Set(c, "xOffset", 0.8f));
        var plate = B.Root("Plate");
        plate.transform.position = new Vector3(3.5f, 0.1f, 0);
        plate.AddComponent<SpriteRenderer>();
        plate.AddComponent<BoxCollider2D>().size = new Vector2(1, 0.2f);
        plate.GetComponent<BoxCollider2D>().isTrigger = true;
        var button = plate.AddComponent<PressureButton>();
        var gateGo = B.Root("Gate");
        var wall = Box(gateGo, "Wall", new Vector2(6, 1), new Vector2(0.5f, 2), "Ground");
        var gate = gateGo.AddComponent<PressureGate>();
        B.Set(gate, "doorAnimator", gateGo.AddComponent<Animator>());
        B.Set(gate, "buttons", new[] { button });
        B.Set(gate, "wallCollider", (Collider2D)wall);
        plate.SetActive(true);
        gateGo.SetActive(true);

        // Grab it (the grab animation unblocks the player), push it onto the plate, let go.
        Walk(() => p.TargetInteract == crate.GetComponentInChildren<Interactable>());
        Interact();
        Assert.Same(crate, p.Dragging);
        Assert.Same(p, crate.DraggedBy);
        Assert.Equal(0.7f, p.transform.position.x, 3);
        Unblock(p);
        StandIn.Press("<Keyboard>/d");
        StandIn.RunSeconds(2.5f);
        StandIn.Release("<Keyboard>/d");
        StandIn.Frame();
        Assert.InRange(crate.transform.position.x, 2.9f, 3.1f);
        Assert.Equal(crate.transform.position.x - 0.8f, p.transform.position.x, 2);
        Assert.True(button.Pressed);
        Assert.True(gate.GetComponent<Animator>().GetBool("Unlock"));
        Assert.False(wall.enabled);
        Interact();
        Assert.Null(p.Dragging);
        Assert.Null(crate.DraggedBy);
        NoErrors();
    }

    // Job 24: the trap door lever opens and shuts its doors, the wheel turns half round, the rope (cut with a blade) drops its crate.
    [Fact]
    public void TrapDoorLeverWheelAndRopeDoWhatTheyShould()
    {
        var p = Mine();
        var trapDoor = Box(null, "Trap Door", new Vector2(9, -0.5f), new Vector2(1, 1), "Ground");
        var doorAnimator = trapDoor.gameObject.AddComponent<Animator>();
        doorAnimator.Play("TrapDoor_Locked");
        var lever = Usable<TrapDoorLever>("Trap Lever", 1.5f, l =>
        {
            l.gameObject.AddComponent<Animator>();
            B.Set(l.GetComponent<RepairableObject>(), "status", IRepairable.RepairStatus.WORKING);
            B.Set(l, "linkedTrapDoors", new[] { trapDoor.gameObject });
        });
        Walk(() => p.TargetInteract == lever.Interactable);
        Interact();
        Assert.True(lever.GetComponent<Animator>().GetBool("Activate"));
        Assert.True(doorAnimator.GetBool("Unlock"));
        Assert.False(trapDoor.enabled);
        doorAnimator.Play("TrapDoor_Unlocked"); // the trigger's transition
        Interact();
        Assert.True(doorAnimator.GetBool("Lock"));
        Assert.True(trapDoor.enabled);

        // The wheel: hidden while it turns for two seconds, then 180° round and usable again.
        var wheel = Usable<RotatingObject>("Wheel", 3.5f);
        int turned = 0;
        RotatingObject.ObjectRotated heard = () => turned++;
        RotatingObject.OnFinishedRotation += heard;
        Walk(() => p.TargetInteract == wheel.Interactable);
        Interact();
        Assert.False(wheel.Interactable.gameObject.activeSelf);
        StandIn.RunSeconds(2.2f);
        RotatingObject.OnFinishedRotation -= heard;
        Assert.Equal(180f, wheel.transform.eulerAngles.z, 1);
        Assert.True(wheel.Interactable.gameObject.activeSelf);
        Assert.Equal(1, turned);

        // A crate hanging from a rope: without a blade the rope holds; cut, it gives its rope and the crate drops.
        var crate = Crate(7.5f, c => B.Set(c, "disableVerticalGravity", true), y: 2.5f);
        var rope = Usable<SupportingRope>("Rope", 5.5f, r =>
        {
            r.itemToAdd = new ItemQuantityCombo(It("Resource_Rope"), 1);
            B.Set(r, "supportingObject", (PhysicsObject)crate);
        });
        StandIn.Frame(10);
        Assert.Equal(2.5f, crate.transform.position.y, 2);
        Walk(() => p.TargetInteract == rope.GetComponentInChildren<Interactable>());
        Interact();
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("You need a blade for this.")));
        Inv.AddItemToPlayerInventory(It("Iron_Knife"), 1);
        Interact();
        Assert.True(p.Animator.GetBool("PickUp"));
        StandIn.RunSeconds(2);
        Assert.Equal(1, Inv.CheckInventoryForItem(It("Resource_Rope")));
        Assert.True(rope == null);
        Assert.False(crate.NotImpactedByGravity);
        Assert.InRange(crate.transform.position.y, -0.05f, 0.05f);
        Assert.Equal(1f, p.Animator.speed);
        NoErrors();
    }

    // The alerts shown above the player.
    static string[] Alerts() => WorldUIManager.Instance.GetComponentsInChildren<AlertWindow>().Select(a => a.linkedAlert.message).ToArray();

    // Job 25: a harvest takes a tool of the required type and level through the selector (too low a level is refused); breaking needs its tool too.
    [Fact]
    public void HarvestTakesAToolOfTheLevelAndBreakingNeedsOne()
    {
        var p = Mine();
        var selector = WorldUIManager.Instance.ItemSelector;
        Assert.False(selector.gameObject.activeSelf);
        // A tree that needs an axe of level 2, giving about 4 wood a pass, twice.
        var tree = Usable<Harvestable>("Tree", 1.5f, h =>
        {
            h.gameObject.AddComponent<Animator>();
            B.Set(h, "requiredItem", Item.ItemType.AXE);
            B.Set(h, "itemLevelRequired", 2);
            B.Set(h, "maxHealth", 2);
            h.healthPoint = 2;
            B.Set(h, "gatherableItems", Items(("Resource_Wood", 4)));
            B.Set(h, "animations", Clips("Chop"));
        });
        Inv.AddItemToPlayerInventory(It("Iron_Axe"), 1);
        Walk(() => p.TargetInteract == tree.GetComponentInChildren<Interactable>());

        // The level 1 axe is refused.
        Interact();
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("You need a axe for this.")));
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);

        // With two steel axes the selector opens; the player picks the second.
        Inv.AddItemToPlayerInventory(It("Steel_Axe"), 1);
        Inv.AddItemToPlayerInventory(It("Steel_Axe"), 1);
        var second = Inv.ItemsInInventory.Last();
        Interact();
        Assert.True(selector.gameObject.activeSelf);
        Assert.Equal(UIManager.UIState.SELECTINGITEM, UIManager.Instance.State);
        Assert.Equal(2, selector.itemsInSelector.Count);
        StandIn.Tap("<Keyboard>/d");
        StandIn.RunSeconds(0.2f);
        StandIn.Tap("<Keyboard>/e");
        StandIn.Frame();
        Assert.False(selector.gameObject.activeSelf);
        Assert.Equal(CharacterController2D.State.USING, p.CharacterState);
        Assert.True(p.Animator.GetBool("IsUsingItem"));
        StandIn.RunSeconds(2);
        Assert.Equal(0, tree.Health);
        Assert.InRange(Inv.CheckInventoryForItem(It("Resource_Wood")), 6, 10);
        Assert.Equal(second.maxDurability - 6, second.durability);
        Assert.False(p.Animator.GetBool("IsUsingItem"));
        Unblock(p);
        Assert.Null(p.TargetInteract);
        Assert.False(tree.GetComponentInChildren<Interactable>(true).gameObject.activeSelf);

        // A cracked wall: no pickaxe, no breaking; with one it breaks on the last hit.
        var wall = Usable<Breakable>("Cracked Wall", 3.5f, b =>
        {
            b.gameObject.AddComponent<Animator>();
            B.Set(b, "requiredItem", Item.ItemType.PICKAXE);
            B.Set(b, "itemLevelRequired", 1);
            B.Set(b, "maxHealth", 1);
            B.Set(b, "animations", Clips("Mine"));
        });
        var broke = Heard("Broke", "Cracked Wall");
        Walk(() => p.TargetInteract == wall.Interactable);
        Interact();
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("You need a pickaxe for this.")));
        Inv.AddItemToPlayerInventory(It("Iron_Pickaxe"), 1);
        var pickaxe = Inv.ItemsInInventory.Last();
        Interact();
        StandIn.RunSeconds(2.2f);
        p.PerformHit();
        Assert.True(wall.GetComponent<Animator>().GetBool("Break"));
        Assert.Equal("Broke", broke());
        Assert.Equal(pickaxe.maxDurability - 3, pickaxe.durability);
        Assert.False(wall.Interactable.gameObject.activeSelf);
        NoErrors();
    }

    // Job 26: picking up adds the item and removes the object; a full bag refuses it.
    [Fact]
    public void PickingUpAddsTheItemUnlessTheBagIsFull()
    {
        var p = Mine();
        GatherableObject Lying(string item, float x) => Usable<GatherableObject>(item, x, g => B.Set(g, "itemToAdd", new ItemQuantityCombo(It(item), 2)));
        var ore = Lying("Resource_Iron_Ore", 1.5f);
        var found = Heard("Found", "Resource_Iron_Ore");
        Walk(() => p.TargetInteract == ore.Interactable);
        Interact();
        Assert.Equal(CharacterController2D.State.BLOCKED, p.CharacterState);
        Assert.True(p.Animator.GetBool("PickUp"));
        StandIn.RunSeconds(0.6f);
        Assert.Equal(2, Inv.CheckInventoryForItem(It("Resource_Iron_Ore")));
        Assert.Equal("Found", found());
        Assert.True(ore == null);
        Unblock(p);
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);

        // A full bag leaves the next one where it lies.
        while (Inv.CheckInventoryForSpace(It("Iron_Axe"), 1)) Inv.AddItemToPlayerInventory(It("Iron_Axe"), 1, withAlert: false);
        var more = Lying("Resource_Limestone", 3.5f);
        Walk(() => p.TargetInteract == more.Interactable);
        Interact();
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("Not enough room in your inventory.")));
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);
        Assert.True(more != null);
        Assert.Equal(2, Inv.CheckInventoryForItem(It("Resource_Iron_Ore")));
        NoErrors();
    }

    // Job 27: the repair window counts what is held; repaired, the bridge carries the player; a cave hole clogs and unclogs.
    [Fact]
    public void RepairingTheBridgeLetsThePlayerCrossAndTheHoleTakesBackItsRocks()
    {
        // A chasm from 2 to 5, deeper than the player may drop.
        var p = Mine(0, (-8, 2), (5, 8));
        var bridge = Usable<RepairableBridge>("Bridge", 2, b =>
        {
            // Its art (3 units long, hanging from its left end at floor level), animator and collider on the Ground layer.
            b.GetComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 300, 20), new Vector2(0, 1));
            b.gameObject.AddComponent<Animator>();
            b.gameObject.AddComponent<PolygonCollider2D>();
            b.gameObject.layer = LayerMask.NameToLayer("Ground");
            B.Set(b, "items", Items(("Resource_Wood", 3), ("Iron_Nails", 2)));
        });
        Walk(() => p.TargetInteract == bridge.GetComponentInChildren<Interactable>());
        Assert.Equal("0/3", RepairSlotText());

        // Short of planks nothing happens, and the edge holds the player back.
        Inv.AddItemToPlayerInventory(It("Resource_Wood"), 2);
        Inv.AddItemToPlayerInventory(It("Iron_Nails"), 2);
        Interact();
        StandIn.RunSeconds(0.5f);
        Assert.Equal(IRepairable.RepairStatus.BROKEN, bridge.GetStatus());
        Walk(() => p.Collisions.detectedEdge);
        Assert.InRange(p.transform.position.x, 1.7f, 1.8f);

        Inv.AddItemToPlayerInventory(It("Resource_Wood"), 1);
        Interact();
        StandIn.RunSeconds(0.5f);
        Assert.Equal(IRepairable.RepairStatus.WORKING, bridge.GetStatus());
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Resource_Wood")));
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Iron_Nails")));
        Assert.True(bridge.GetComponent<Animator>().GetBool("Repaired"));
        Assert.False(UIManager.Instance.RepairableItemWindow.gameObject.activeSelf);
        Walk(() => p.transform.position.x > 5.5f);
        Assert.InRange(p.transform.position.y, -0.05f, 0.05f);

        // A cave hole may be clogged with rocks and opened again, which gives them back.
        var hole = Usable<CaveHole>("Cave Hole", 7, h =>
        {
            h.gameObject.AddComponent<Animator>();
            B.Set(h, "items", Items(("Resource_Limestone", 3)));
        });
        Inv.AddItemToPlayerInventory(It("Resource_Limestone"), 2);
        Walk(() => p.TargetInteract == hole.GetComponentInChildren<Interactable>());
        Interact();
        Assert.False(hole.IsClogged);
        Assert.Equal(2, Inv.CheckInventoryForItem(It("Resource_Limestone")));
        Inv.AddItemToPlayerInventory(It("Resource_Limestone"), 1);
        Interact();
        Assert.True(hole.IsClogged);
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Resource_Limestone")));
        Interact();
        Assert.False(hole.IsClogged);
        Assert.Equal(3, Inv.CheckInventoryForItem(It("Resource_Limestone")));
        NoErrors();
    }

    // A minigame as the scene holds it (inactive until wanted): its player position and its UI with the instructions prompt.
    static T SceneMinigame<T>(string name, float x, bool active = true) where T : Minigame
    {
        var go = B.Root(name);
        B.UI<Transform>(go, "Player Position").position = new Vector3(x, 0, 0);
        var ui = B.UI<RectTransform>(go, "Minigame UI").gameObject;
        var prompt = B.UI<Image>(ui, "Prompt").gameObject.AddComponent<ButtonPrompt>();
        prompt.actionReference = UnityEngine.InputSystem.InputActionReference.Create(Resources.Load<UnityEngine.InputSystem.InputActionAsset>("Input/PlayerControls").FindAction("Minigame/BasicInput"));
        B.Set(prompt, "isWorldPrompt", false);
        ui.SetActive(false);
        var m = go.AddComponent<T>();
        go.SetActive(active);
        return m;
    }

    // Job 27: the ballista, repaired through its window, is wound up in the strength minigame, then fires its spear: the rope it leaves is a balancing minigame.
    [Fact]
    public void TheRepairedBallistaIsWoundUpAndFiresTheRope()
    {
        var p = Mine();
        var winch = SceneMinigame<StrengthMinigame>("Ballista Windup", 1.5f, false);
        var bar = B.Set(winch, "strengthBar", B.UI<Image>(winch.transform.Find("Minigame UI").gameObject, "Strength Bar"));
        B.Set(winch, "buttonKey", (RectTransform)bar.transform);
        B.Set(winch, "barDecreaseSpeed", 0.3f);
        B.Set(winch, "barIncreaseBump", 0.25f);
        B.Set(winch, "bumpAnimationTime", 0.05f);
        winch.gameObject.SetActive(true);
        var rope = SceneMinigame<BalancingMinigame>("Spear Rope", 3, false);
        var ballista = Usable<Ballista>("Ballista", 2, b =>
        {
            b.gameObject.AddComponent<Animator>();
            B.Set(b, "status", IRepairable.RepairStatus.BROKEN);
            B.Set(b, "items", Items(("Resource_Wood", 2)));
            B.Set(b, "windUpMinigame", (Minigame)winch);
            B.Set(b, "balancingMinigame", (Minigame)rope);
        });
        var animator = ballista.GetComponent<Animator>();
        Walk(() => p.TargetInteract == ballista.GetComponentInChildren<Interactable>());
        Assert.Equal("0/2", RepairSlotText());
        Inv.AddItemToPlayerInventory(It("Resource_Wood"), 2);
        Interact();
        StandIn.RunSeconds(0.5f);
        Assert.Equal(IRepairable.RepairStatus.WORKING, ballista.GetStatus());
        Assert.True(animator.GetBool("Load"));
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Resource_Wood")));

        // Wound up: the bar is tapped high and held there until the minigame ends.
        Interact();
        Assert.True(winch.InProgress);
        Assert.Equal(("Minigame", CharacterController2D.State.BLOCKED), (GameManager.Instance.InputHandler.currentActionMap.name, p.CharacterState));
        for (int i = 0; i < 80 && winch.InProgress; i++) if (bar.fillAmount < 0.95f) Key("<Keyboard>/e"); else StandIn.Frame(5);
        Assert.False(winch.InProgress);
        Assert.True(bar.fillAmount >= 0.9f);
        Assert.Equal(("Player", CharacterController2D.State.NORMAL), (GameManager.Instance.InputHandler.currentActionMap.name, p.CharacterState));

        // Fired: the spear's rope is up, the ballista is ground to walk on and no longer used.
        StandIn.Frame();
        Interact();
        Assert.True(animator.GetBool("Fire"));
        Assert.False(ballista.GetComponentInChildren<Interactable>(true).gameObject.activeSelf);
        Assert.Equal(LayerMask.NameToLayer("Ground"), ballista.gameObject.layer);
        Assert.Same(rope, BalancingMinigame.CurrentBalancingMinigame);
        Assert.False(ballista.IsInteractable());
        NoErrors();
    }

    static void Key(string path)
    {
        StandIn.Tap(path);
        StandIn.RunSeconds(0.1f);
    }

    // Job 28: the lock window opens on the code only; the key lock wants its key and uses it up.
    [Fact]
    public void CodeLockOpensOnItsCodeAndKeyLockTakesItsKey()
    {
        var p = Mine();
        var signs = UIManager.Instance.LockUI.Signs;
        DoorwayPoint Locked(string name, float x, LockType type) => Usable<DoorwayPoint>(name, x, d =>
        {
            d.entryType = EntryType.DOOR;
            var l = d.gameObject.AddComponent<Lock>();
            B.Set(l, "lockType", type);
            l.lockCode = new[] { signs[1], signs[0], signs[3] };
            l.requiredKey = It("Misc_Rusty_Key");
        });
        var codeDoor = Locked("Code Door", 1.5f, LockType.CODE);
        var keyDoor = Locked("Key Door", 5, LockType.KEY);
        B.Set(codeDoor, "linkedDoorway", keyDoor);
        B.Set(keyDoor, "linkedDoorway", codeDoor);
        var lockUI = UIManager.Instance.LockUI;

        // The code door opens the lock; the first disks' sign is not the code.
        Walk(() => p.TargetInteract == codeDoor.Interactable);
        Interact();
        Assert.True(lockUI.gameObject.activeSelf);
        Assert.Same(lockUI, UIManager.Instance.CurrentWindow);
        Assert.Equal(CharacterController2D.State.BLOCKED, p.CharacterState);
        Key("<Keyboard>/e");
        Assert.True(lockUI.gameObject.activeSelf);
        Assert.Equal(LockType.CODE, codeDoor.LinkedLock.LockType);

        // Up on the first disk, right twice, down on the third: the code.
        foreach (var k in new[] { "w", "d", "d", "s", "e" }) Key("<Keyboard>/" + k);
        Assert.Equal(signs[3], lockUI.LockDisks[2].CurrentSign);
        Assert.False(lockUI.gameObject.activeSelf);
        Assert.Equal(LockType.NONE, codeDoor.LinkedLock.LockType);
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);
        Interact();
        StandIn.RunSeconds(4);
        Assert.Equal(5f, p.transform.position.x);

        // The key door: no key, no way; with the key, it is used up and the door lets the player through.
        Interact();
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("You need a key for this.")));
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);
        Inv.AddItemToPlayerInventory(It("Misc_Rusty_Key"), 1);
        Interact();
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Misc_Rusty_Key")));
        Assert.Equal(LockType.NONE, keyDoor.LinkedLock.LockType);
        StandIn.RunSeconds(4);
        Assert.Equal(1.5f, p.transform.position.x);
        NoErrors();
    }

    // The bag's grid with its slot and item button prefabs, as the UI holds them.
    static StorageManager Bag()
    {
        var bag = UIManager.Instance.StorageUI.PlayerInventory;
        var holder = bag.slotPrefab.transform.parent.gameObject;
        bag.slotPrefab = B.UI<Image>(holder, "Slot").gameObject;
        bag.slotPrefab.AddComponent<StorageSlot>();
        bag.itemButtonPrefab = B.UI<Button>(holder, "Item Button").gameObject;
        var ib = bag.itemButtonPrefab.AddComponent<ItemButton>();
        ib.buttonGroup = ib.gameObject.AddComponent<CanvasGroup>();
        B.Fill(ib, 1);
        bag.gridSize = new Vector2(6, 4);
        bag.storageType = StorageManager.StorageType.INVENTORY;
        return bag;
    }

    // Job 29: a sign and a letter from the bag are read; the bench, the campfire and the cave bell are used.
    [Fact]
    public void ReadTheSignSitOnTheBenchPutOutTheFireAndRingTheBell()
    {
        var p = Mine(-3);
        // A sign: its note shows once the reach-out clip ends, and Cancel puts it away.
        var sign = Usable<ReadableInformation>("Sign", -1.5f, r =>
        {
            B.Set(r, "animations", Clips("Read"));
            B.Set(r, "typeOfText", TextReader.TextType.NOTE);
            B.Set(r, "textToShow", new PixelCrushers.StringField("Sign_Abandoned_Mine"));
        });
        var reader = UIManager.Instance.TextReader;
        Walk(() => p.TargetInteract == sign.Interactable);
        Interact();
        Assert.True(p.Animator.GetBool("IsUsingItem"));
        StandIn.RunSeconds(1);
        Assert.Same(reader, UIManager.Instance.CurrentWindow);
        Assert.Equal("Abandoned mine. Mind the loose rocks.", ((TextMeshProUGUI)B.Get(reader, "noteText")).text);
        Assert.Equal(CharacterController2D.State.BLOCKED, p.CharacterState);
        Key("<Keyboard>/backspace");
        StandIn.RunSeconds(1);
        Assert.Null(UIManager.Instance.CurrentWindow);
        Assert.False(p.Animator.GetBool("IsUsingItem"));
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);

        // A sealed letter in the bag: used, it opens (swapped for the opened one in its cell) and shows.
        var bag = Bag();
        Inv.AddItemToPlayerInventory(It("Misc_Sealed_Letter"), 1);
        DialogueLua.SetVariable("HasOpenedInventory", true);
        Key("<Keyboard>/backspace");
        StandIn.PointAt(bag.buttonParent.GetComponentInChildren<ItemButton>().gameObject);
        Key("<Keyboard>/e");
        StandIn.RunSeconds(0.5f);
        Assert.Same(reader, UIManager.Instance.CurrentWindow);
        Assert.Equal("The council invites the new blacksmith to the town hall.", ((TextMeshProUGUI)B.Get(reader, "letterText")).text);
        Key("<Keyboard>/backspace");
        StandIn.RunSeconds(0.5f);
        Key("<Keyboard>/backspace");
        Assert.Null(UIManager.Instance.CurrentWindow);
        Assert.Equal(1, Inv.CheckInventoryForItem(It("Misc_Sealed_Letter_Opened")));
        Assert.Equal(0, Inv.CheckInventoryForItem(It("Misc_Sealed_Letter")));

        // A book from the bag: its text shows on the first of its two pages.
        Inv.AddItemToPlayerInventory(It("Misc_Smithing_Book"), 1);
        Key("<Keyboard>/backspace");
        StandIn.PointAt(bag.buttonParent.GetComponentsInChildren<ItemButton>().First(b => b.LinkedItem.itemSO == It("Misc_Smithing_Book")).gameObject);
        Key("<Keyboard>/e");
        StandIn.RunSeconds(0.5f);
        Assert.Same(reader, UIManager.Instance.CurrentWindow);
        Assert.Equal("Chapter one: heat the metal until it glows, then strike while it is hot.", ((TextMeshProUGUI[])B.Get(reader, "bookTexts"))[0].text);
        Key("<Keyboard>/backspace");
        StandIn.RunSeconds(0.5f);
        Key("<Keyboard>/backspace");
        Assert.Null(UIManager.Instance.CurrentWindow);

        // A bench: the player sits (the loop state holds them in USING) until interact gets them up.
        var bench = Usable<UsableObject>("Bench", 0.5f, u => B.Set(u, "animations", Clips("Sit")));
        Walk(() => p.TargetInteract == bench.Interactable);
        Interact();
        Assert.Same(p, bench.UsedBy);
        Assert.Equal(0.5f, p.transform.position.x);
        Enter<CharacterBlock>(p, b => B.Set(b, "state", CharacterController2D.State.USING));
        Interact();
        Assert.Null(bench.UsedBy);
        Assert.False(p.Animator.GetBool("IsUsingItem"));

        // A lit campfire: the player puts it out and gets control back.
        Unblock(p);
        var fire = Usable<Campfire>("Campfire", 2, c => { c.gameObject.AddComponent<Animator>(); B.Set(c, "startLit", true); });
        Assert.True(fire.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Campfire_Lit"));
        Assert.True(p.Animator.GetCurrentAnimatorStateInfo(0).IsName("IDLE"));
        Walk(() => p.TargetInteract == fire.Interactable);
        Interact();
        Assert.Equal(CharacterController2D.State.BLOCKED, p.CharacterState);
        StandIn.RunSeconds(1.6f);
        Assert.True(fire.GetComponent<Animator>().GetBool("Switch"));
        Assert.Equal(CharacterController2D.State.NORMAL, p.CharacterState);

        // The cave bell needs a hammer; rung, it marks the cave hole whose prowl area holds it.
        var bell = Usable<CaveBell>("Bell", 4, b => B.Set(b, "animator", b.gameObject.AddComponent<Animator>()));
        var hole = Usable<CaveHole>("Hole", 6.5f, h =>
        {
            h.gameObject.layer = LayerMask.NameToLayer("ProwlArea");
            var prowl = h.gameObject.AddComponent<BoxCollider2D>();
            prowl.size = new Vector2(6, 4);
            prowl.isTrigger = true;
        });
        Walk(() => p.TargetInteract == bell.GetComponentInChildren<Interactable>());
        Interact();
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("You need a hammer for this.")));
        Inv.AddItemToPlayerInventory(It("Iron_Hammer"), 1);
        Interact();
        Assert.True(bell.GetComponent<Animator>().GetBool("Ring"));
        Assert.Same(hole, CaveHole.closestToLastSound);
        NoErrors();
    }
}
