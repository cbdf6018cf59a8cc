// Shared test set-up: the in-game objects several groups' scenes hold (the side-view player, ground, main camera, the village).
using System;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using static SceneBuilder;

internal static class Scenes
{
    /// <summary>
    /// The side-view player: input ("Send Messages" to its components), renderer, animator (in its idle state), kinematic body and
    /// collider, minigame controller, journal, dialogue actor, controller (colliding with the ground), UI input. extra: more parts,
    /// added before it wakes.
    /// </summary>
    public static PlayerController Player(Action<GameObject> extra = null)
    {
        var go = Root("Player");
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Player");
        Input(go);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController();
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var body = go.AddComponent<BoxCollider2D>();
        body.size = new Vector2(0.5f, 1.5f);
        body.offset = new Vector2(0, 0.75f);
        go.AddComponent<MinigameController>();
        go.AddComponent<WTIHQuestJournal>();
        go.AddComponent<WTIHPlayerActor>();
        var pc = go.AddComponent<PlayerController>();
        go.AddComponent<UIInputController>();
        Set(pc, "buffVFX", UI<Elendow.SpritedowAnimator.SpriteAnimator>(go, "Buff VFX"));
        Set(pc, "mainCollisionMask", (LayerMask)LayerMask.GetMask("Ground"));
        Set(pc, "wallCollisionMask", (LayerMask)LayerMask.GetMask("Ground"));
        extra?.Invoke(go);
        go.SetActive(true);
        pc.Animator.Play("IDLE"); // the controller's default state
        return pc;
    }

    /// <summary>A floor on the Ground layer, its top at y.</summary>
    public static BoxCollider2D Ground(float width, float top = 0)
    {
        var go = Root("Ground");
        go.layer = LayerMask.NameToLayer("Ground");
        go.transform.position = new Vector3(0, top - 0.5f, 0);
        var c = go.AddComponent<BoxCollider2D>();
        c.size = new Vector2(width, 1);
        go.SetActive(true);
        return c;
    }

    /// <summary>The scene's main virtual camera (following the player when asked).</summary>
    public static CMManager MainCamera(bool follow = false)
    {
        var cam = Root("CM Main");
        cam.AddComponent<CinemachineVirtualCamera>();
        var m = cam.AddComponent<CMManager>();
        Set(m, "mainSceneCamera", true);
        m.followPlayer = follow;
        cam.SetActive(true);
        return m;
    }

    // Art with a size (placeholders have none).
    public static Sprite Art(float w, float h) => Sprite.Create(null, new Rect(0, 0, w, h), new Vector2(0.5f, 0), 100);

    /// <summary>An interactable child with its trigger zone on the Usable layer and its (hidden) button prompt.</summary>
    public static Interactable Interactable(GameObject on, string name = "Interactable")
    {
        var it = InteractableZone(on, name, typeof(Interactable));
        it.InteractionButton.SetActive(false);
        return it;
    }

    // A child on the Usable layer: its trigger zone, the Interactable (of that type) and its button prompt.
    static Interactable InteractableZone(GameObject on, string name, Type type)
    {
        var zone = UI<BoxCollider2D>(on, name);
        zone.gameObject.layer = LayerMask.NameToLayer("Usable");
        zone.size = new Vector2(1, 1.5f);
        zone.offset = new Vector2(0, 0.75f);
        zone.isTrigger = true;
        var it = (Interactable)zone.gameObject.AddComponent(type);
        it.InteractionButton = UI<SpriteRenderer>(zone.gameObject, "Button").gameObject;
        return it;
    }

    // The village scene: its manager over the zones (house, forge, ox house built — the house with its bed —, a plot left empty),
    // keyed as the game reads them; the travel signs, main camera and its bounds, the floor, entrance cutscenes, back layers, villagers, Drystan, the ox and
    // Bob; the construction fence and smoke; the architect table and the cart.
    public static void Village()
    {
        var go = Root("Village");
        var v = go.AddComponent<PlayerVillageManager>();
        Zone(go, "A0_PLAYER_HOUSE", "1_Player_House", 0, 1);
        Zone(go, "A0_FORGE", "2_Forge", 20, 1);
        Zone(go, "A0_OX_HOUSE", "3_Ox_House", 40, 1);
        Zone(go, "A0_PLAYER_BUILDING_0", null, 60, -1);
        Set(v, "travelSigns", new[] { -2f, 70f }.Select(x =>
        {
            var s = UI<TravelSign>(go, "Travel Sign");
            s.transform.position = new Vector3(x, 0, 0);
            Interactable(s.gameObject);
            return s;
        }).ToArray());
        // The main camera follows the player inside the camera bounds (the scene's shape until the village sets it); a floor across.
        var bounds = Set(v, "cameraBoundaries", UI<PolygonCollider2D>(go, "Camera Bounds"));
        bounds.SetPath(0, new[] { new Vector2(30, 14), new Vector2(-1, 14), new Vector2(-1, -1), new Vector2(30, -1) });
        Set(v, "cameraConfiner", MainCamera(true).gameObject.AddComponent<CinemachineConfiner>()).m_BoundingShape2D = bounds;
        Ground(200);
        var cuts = Set(v, "cutscenesParent", UI<RectTransform>(go, "Cutscenes").gameObject);
        cuts.SetActive(false);
        foreach (var n in new[] { "Normal Entrance", "Pass Out Drop Off" })
        {
            var d = UI<PlayableDirector>(cuts, n);
            d.playOnAwake = false;
            var t = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            t.fixedDuration = 3;
            d.playableAsset = t;
        }
        var layers = Set(v, "backLayersParent", UI<RectTransform>(go, "Back Layers"));
        for (int i = 0; i < 4; i++) UI<SpriteRenderer>(layers.gameObject, "Layer " + i);
        Set(v, "villagersParent", UI<RectTransform>(go, "Villagers"));
        Set(v, "drystan", UI<RectTransform>(go, "Drystan").gameObject);
        var ox = UI<RectTransform>(go, "Ox").gameObject;
        ox.SetActive(false);
        Set(v, "ox", ox.AddComponent<OxCustomization>());
        var bob = UI<RectTransform>(go, "Sneaky Bob").gameObject;
        bob.SetActive(false);
        Set(v, "sneakyBob", bob.AddComponent<AIAgent>());
        var prefabs = UI<RectTransform>(go, "Prefabs").gameObject;
        prefabs.SetActive(false);
        v.SmokePrefab = UI<ParticleSystem>(prefabs, "Smoke").gameObject;
        var fence = UI<ConstructionFence>(prefabs, "Fence");
        Set(fence, "fenceSprites", new[] { Art(100, 50) });
        Set(fence, "rightEdgeSprite", Art(100, 50));
        v.FencePrefab = fence.gameObject;
        Interactable(UI<ArchitectTable>(go, "Architect Table").gameObject);
        // The cart: broken or repaired, a sprite per part (named as its upgrade), its chests.
        var cart = UI<ForgeMobile>(go, "Forge Mobile");
        Fill(cart, 0);
        foreach (var u in Resources.LoadAll<CartUpgrade>("Cart Upgrades"))
            UI<SpriteRenderer>(((Transform)Get(cart, "regularCartSprites")).gameObject, u.name);
        Interactable(cart.gameObject);
        go.SetActive(true);
    }

    // A building zone; a built one holds its building: the exterior (an animator over the sprite animator), the entrance, and the
    // interior (background, exit; the house's bed).
    static void Zone(GameObject village, string key, string building, float x, int level)
    {
        var zone = UI<BuildingZone>(village, key);
        zone.transform.position = new Vector3(x, 0, 0);
        zone.key = key;
        Set(zone, "buildingLevel", level);
        if (building == null) return;
        zone.LinkedBuilding = Resources.Load<Building>("Buildings/" + building);
        var b = UI<BuildingLocation>(zone.gameObject, building);
        var outside = UI<Animator>(b.gameObject, "Exterior");
        var sprite = Set(zone, "OutsideBuilding", UI<Elendow.SpritedowAnimator.SpriteAnimator>(outside.gameObject, "Sprite"));
        sprite.SpriteRenderer.sprite = Art(800, 600);
        var inside = b.insideEnvironment = UI<RectTransform>(b.gameObject, "Interior").gameObject;
        UI<SpriteRenderer>(inside, "Interior Background");
        var entrance = b.entrance = UI<DoorwayPoint>(b.gameObject, "Entrance");
        var exit = b.exit = UI<DoorwayPoint>(inside, "Exit");
        exit.targetLayer = DoorwayPoint.TargetLayer.Outside;
        Set(entrance, "targetRoom", inside);
        Set(entrance, "linkedDoorway", exit);
        Set(exit, "linkedDoorway", entrance);
        foreach (var door in new[] { entrance, exit })
        {
            door.gameObject.AddComponent<SpriteRenderer>().sortingLayerName = door == exit ? "Inside" : "Outside";
            door.Interactable = Interactable(door.gameObject);
        }
        if (building == "1_Player_House")
        {
            var bed = UI<Bed>(inside, "Bed");
            bed.Type = AIUsable.UsableType.BED;
            bed.transform.position = new Vector3(x + 3, 0, 0);
            bed.SpriteRenderer = bed.gameObject.AddComponent<SpriteRenderer>();
            bed.SpriteRenderer.sortingLayerName = "Inside";
            bed.Interactable = Interactable(bed.gameObject, "Bed Interactable");
        }
        inside.SetActive(false);
    }

    // The recap window's row prefab and scroll content.
    public static void RecapRows()
    {
        var recap = UIManager.Instance.DailyRecap;
        var holder = UI<RectTransform>(recap.gameObject, "Row Prefabs");
        holder.gameObject.SetActive(false);
        var row = UI<DailyRecapButton>(holder.gameObject, "Recap Row");
        Set(row, "button", UI<Button>(row.gameObject, "Button")).gameObject.AddComponent<WTIHScroll>();
        Fill(row, 1);
        Set(recap, "simpleXPRecap", row.gameObject);
        Set(recap, "gridXPRecap", row.gameObject);
        var scroll = (ScrollRect)Get(recap, "scrollRect");
        scroll.content = UI<RectTransform>(scroll.gameObject, "Content");
    }

    // A usable object at x: its sprite on the root and a child on the Usable layer with the trigger, the Interactable (of that
    // type), its outline and button prompt.
    public static T Usable<T>(string name, float x, Action<T> setup = null, Type interactable = null, GameObject parent = null, bool indicators = false, int frames = 3) where T : Component
    {
        var go = parent == null ? Root(name) : UI<Transform>(parent, name).gameObject;
        go.SetActive(false);
        go.transform.position = new Vector3(x, 0, 0);
        go.AddComponent<SpriteRenderer>();
        var t = go.GetComponent<T>() ?? go.AddComponent<T>();
        var it = InteractableZone(go, "Interactable", interactable ?? typeof(Interactable));
        UI<UnityEngine.Rendering.Universal.Light2D>(it.InteractionButton, "Light");
        UI<UnityEngine.Rendering.Universal.Light2D>(Set(it, "outline", UI<SpriteRenderer>(it.gameObject, "Outline")).gameObject, "Light");
        if (indicators) it.OtherIndicators = UI<PixelCrushers.QuestMachine.QuestIndicatorUI>(it.gameObject, "Indicators");
        setup?.Invoke(t);
        go.SetActive(true);
        StandIn.Frame(frames);
        return t;
    }
}
