// Group L, jobs 68–76: talking to NPCs, the Lua API of dialogue, quest extensions, cutscenes, zone story scenes, stealth,
// world minigames, the ending and credits, the debug console.
using System;
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using B = SceneBuilder;

public class StoryTests : GameFixture
{
    PlayerController player;
    static PlayerInventoryManager Inv => GameManager.Instance.PlayerInventory;
    static void NoErrors() => Assert.True(StandIn.Exceptions.Count == 0, string.Join("\n", StandIn.Exceptions));

    // A new game in the village (scene: what else the scene holds when it loads), with the player of the side-view scenes.
    void Village(Action scene = null, string name = "PlayerVillage")
    {
        Boot();
        StandIn.BuildScene = n => { B.Build(n); if (n != "StartMenu") { Player(); scene?.Invoke(); } };
        StandIn.Frame(3);
        SaveSystem.RestartGame(name);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == name));
        StandIn.RunSeconds(1);
        // The quests GameManager hands out through Lua, as the scene's GameManager holds them.
        GameManager.Instance.findingDrystanQuest = Resources.Load<Quest>("Quests/FindingDrystan");
        GameManager.Instance.snowyFieldQuest = Resources.Load<Quest>("Quests/SnowyField");
        // The dialogue panels type their lines with a voice.
        foreach (var p in DialogueManager.dialogueUI.conversationUIElements.subtitlePanels)
            p.subtitleText.textMeshProUGUI.gameObject.AddComponent<FMODSubtitleTypeWriterEffect>();
        player = PlayerController.Instance;
        player.Animator.Play("IDLE"); // the player's controller starts in its idle state
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        StandIn.Exceptions.Clear();
    }

    // The side-view player: input, controller, journal, its dialogue actor and portrait, on a floor.
    static void Player()
    {
        var go = B.Root("Player");
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Player");
        B.Input(go);
        go.AddComponent<SpriteRenderer>(); go.AddComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController(); go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var body = go.AddComponent<BoxCollider2D>();
        body.size = new Vector2(0.5f, 1.5f);
        body.offset = new Vector2(0, 0.75f);
        go.AddComponent<MinigameController>();
        go.AddComponent<WTIHQuestJournal>();
        var actor = go.AddComponent<WTIHPlayerActor>();
        actor.actor = "PLAYER";
        actor.spritePortrait = Resources.Load<Sprite>("Portraits/PLAYER");
        var pc = go.AddComponent<PlayerController>();
        go.AddComponent<UIInputController>();
        B.Set(pc, "buffVFX", B.UI<Elendow.SpritedowAnimator.SpriteAnimator>(go, "Buff VFX"));
        B.Set(pc, "mainCollisionMask", (LayerMask)LayerMask.GetMask("Ground"));
        var floor = new GameObject("Floor") { layer = LayerMask.NameToLayer("Ground") };
        floor.transform.position = new Vector3(0, -0.5f, 0);
        floor.AddComponent<BoxCollider2D>().size = new Vector2(40, 1);
        go.SetActive(true);
    }

    // A usable object at x: its sprite on the root and a child on the Usable layer with the trigger, the Interactable (of that
    // type), its outline and button prompt.
    static T Usable<T>(string name, float x, Action<T> setup = null, Type interactable = null, GameObject parent = null) where T : Component
    {
        var go = parent == null ? B.Root(name) : B.UI<Transform>(parent, name).gameObject;
        go.SetActive(false);
        go.transform.position = new Vector3(x, 0, 0);
        go.AddComponent<SpriteRenderer>();
        var t = go.GetComponent<T>() ?? go.AddComponent<T>();
        var zone = B.UI<BoxCollider2D>(go, "Interactable");
        zone.gameObject.layer = LayerMask.NameToLayer("Usable");
        zone.size = new Vector2(1, 1.5f);
        zone.offset = new Vector2(0, 0.75f);
        zone.isTrigger = true;
        var it = (Interactable)zone.gameObject.AddComponent(interactable ?? typeof(Interactable));
        it.InteractionButton = B.UI<SpriteRenderer>(zone.gameObject, "Button").gameObject;
        B.UI<UnityEngine.Rendering.Universal.Light2D>(it.InteractionButton, "Light");
        B.UI<UnityEngine.Rendering.Universal.Light2D>(B.Set(it, "outline", B.UI<SpriteRenderer>(zone.gameObject, "Outline")).gameObject, "Light");
        setup?.Invoke(t);
        go.SetActive(true);
        StandIn.Frame(3);
        return t;
    }

    // A villager at x who walks and talks: its controller, actor and portrait, and its conversation on the interactable's trigger.
    static NPCAgent Villager(string actor, float x, string conversation) => Usable<NPCAgent>(actor, x, a =>
    {
        a.gameObject.AddComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController();
        a.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        a.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 1.5f);
        var d = a.gameObject.AddComponent<DialogueActor>();
        d.actor = actor;
        d.spritePortrait = Resources.Load<Sprite>("Portraits/" + actor);
        a.GetComponentInChildren<Interactable>(true).gameObject.AddComponent<DialogueSystemTrigger>().conversation = conversation;
    }, typeof(NPCInteractable));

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

        // Both stop for the talk; the HUD and alerts go away; the line types out with Gilly's voice, her name hidden until met.
        Assert.True(DialogueManager.isConversationActive);
        Assert.Equal((CharacterController2D.State.CONVERSATION, CharacterController2D.State.CONVERSATION), (player.CharacterState, gilly.NPCController.CharacterState));
        Assert.False(UIManager.Instance.InSceneHUD.gameObject.activeSelf);
        Assert.False(WorldUIManager.Instance.AllowAlerts);
        Assert.Equal("Ahoy! You must be the new blacksmith everyone talks about.", Line);
        Assert.Equal("???", NPCPanel.portraitName.text);
        var text = NPCPanel.subtitleText.textMeshProUGUI;
        var typer = text.GetComponent<FMODSubtitleTypeWriterEffect>();
        Assert.True(typer.isPlaying && text.maxVisibleCharacters < Line.Length);
        // The continue button shows the rest at once; the answers follow.
        StandIn.Click(NPCPanel.continueButton.gameObject);
        Assert.False(typer.isPlaying);
        Assert.Equal(new[] { "Yes, that's me.", "Who's asking?" }, UnityEngine.Object.FindObjectsOfType<StandardUIResponseButton>().Where(b => b.gameObject.activeInHierarchy).Select(b => b.label.text).ToArray());
        Say("Yes, that's me.");
        Assert.Equal("Up the hill, past the well. Welcome, Brom!", Line);
        Assert.True(DialogueLua.GetVariable("HelpedGilly").asBool);

        // The end gives both back their control and the HUD; Gilly is met, and named the next time.
        Assert.True(StandIn.RunUntil(() => !DialogueManager.isConversationActive));
        StandIn.Frame(2);
        Assert.Equal((CharacterController2D.State.NORMAL, CharacterController2D.State.NORMAL), (player.CharacterState, gilly.NPCController.CharacterState));
        Assert.True(UIManager.Instance.InSceneHUD.gameObject.activeSelf);
        Assert.True(GameManager.Instance.BlacksmithKnowledge.MetNPC("gilly"));
        Key("<Keyboard>/e");
        Assert.Equal("Gilly", NPCPanel.portraitName.text);
        NoErrors();
    }
}
