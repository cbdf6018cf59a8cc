// Jobs 61–67 (group K, the world map): leaving to the map, exploring, terraforming, visiting, camping, portals and teleports, map pawns.
using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;
using static SceneBuilder;
using Biome = TileSettings.Biome;

public class WorldMapTests : GameFixture
{
    // The map's tiles, rows from y = 7 down to y = -7, columns from x = -4 to 21; each letter a tile asset.
    static readonly string[] Rows =
    {
        "mmmmmmmmmmmmmmmmmmmmmmmmmm",
        "m,,,,,,,,,,,,,,,,,,,,,,,Om",
        "m,,,,,,,,,,,,,,,,,,,,,,,,m",
        "m.........iii...........,m",
        "m.......................,m",
        "m.......O...............,m",
        "m...rt..................,m",
        "m..V.....m..............,m",
        "m...M...................,m",
        "m.......................,m",
        "mbbbbbbbbbbbbbbbbbbbbbbbbm",
        "m~~~~~~R~~~~~~~~~~~~~~~~~m",
        "mb~~~~~~~~~~~~~~~~~~~~~~~m",
        "mb~~~~~~~~~~~~~~~~~~~~~~~m",
        "mmmmmmmmmmmmmmmmmmmmmmmmmm",
    };
    static readonly Dictionary<char, string> Legend = new Dictionary<char, string>
    {
        ['.'] = "Forest_Grass_1", [','] = "Plain_Grass", ['r'] = "Forest_Rocks", ['t'] = "Forest_Trees_1", ['V'] = "Player_Village",
        ['M'] = "Abandoned_Mine", ['O'] = "Ancient_Portal", ['b'] = "Beach", ['~'] = "Sea", ['R'] = "Reef", ['m'] = "Mountain", ['i'] = "Snow_Ice",
    };
    static TileBase T(char c) => Resources.Load<TileBase>("Tiles/" + Legend[c]);

    // Where the scene holds the pawn before any save moves it, and the scene's other pawns (children of the tilemap).
    Vector3Int start;
    Action<Transform> pawns;

    public WorldMapTests()
    {
        // Statics a new process starts with.
        MapManager.TilesData.Clear();
        MapManager.TileBeforeCamp = null;
        MapCacheManipulation.RestartCache();
        MapCacheManipulation.ResetCamp = false;
        Boot();
        StandIn.BuildScene = n =>
        {
            Build(n);
            if (n == "StartMenu") return;
            if (n == "WorldMap") Map();
            else Scenes.Player();
            if (n == "PlayerCamp") Camp();
            if (n == "Zone1_OxCamp") OxCamp();
        };
        StandIn.Frame(3);
    }

    // The world map scene: A* graphs (land, sea) over the map, the map manager with its tilemap, clouds and effects, then the player pawn and its camera.
    void Map()
    {
        var a = Root("A*");
        var astar = a.AddComponent<AstarPath>();
        astar.data.graphs = new[] { Graph(), Graph() };
        astar.Scan();
        a.SetActive(true);

        var go = Root("Map Manager");
        var m = go.AddComponent<MapManager>();
        go.AddComponent<BlockManager>();
        go.AddComponent<TilesAction>();
        var map = UI<Tilemap>(UI<Grid>(go, "Grid").gameObject, "Tilemap");
        for (int row = 0; row < Rows.Length; row++)
            for (int col = 0; col < Rows[row].Length; col++)
                map.SetTile(new Vector3Int(col - 4, 7 - row, 0), T(Rows[row][col]));
        var info = map.gameObject.AddComponent<MapInformation>();
        Set(info, "HiddenTreasures", new List<Treasure>());
        Set(info, "HiddenPawns", new PawnController[0]);
        pawns?.Invoke(map.transform);
        Set(m, "tilesDatabase", Resources.Load<TilesDatabase>("TilesDatabase"));
        Set(m, "lighthouseBuilding", Resources.Load<Building>("Buildings/8_Lighthouse"));
        Set(m, "animationTimes", new[] { 0.1f, 0.1f, 0.1f, 0.1f });
        Set(m, "topOffset", new Vector3(0, 0.2f));
        Set(m, "bottomOffset", new Vector3(0, -0.1f));
        Set(m, "correspondingTilesForElevator", new TileBase[0]);
        Set(m, "walkingElevatorPos", new Vector3Int[0]);
        m.PPEffectParent = UI<RectTransform>(go, "Post Processing");
        UI<UnityEngine.Rendering.Volume>(m.PPEffectParent.gameObject, "Poisoned Effect");
        var cover = m.CloudCover = UI<CloudCover>(go, "Cloud Cover");
        var holder = UI<RectTransform>(go, "Prefabs").gameObject;
        holder.SetActive(false);
        var cloud = UI<RectTransform>(holder, "Cloud").gameObject;
        UI<SpriteRenderer>(cloud, "Sprite");
        Set(cover, "cloudCoverPrefabs", new[] { cloud });
        Set(cover, "fadeDuration", 0.3f);
        Set(cover, "slideDuration", 0.5f);
        go.SetActive(true);

        var p = Root("Player Pawn");
        p.tag = "Player";
        p.transform.position = start;
        Input(p);
        var pawn = p.AddComponent<PlayerPawn>();
        p.AddComponent<UIInputController>();
        p.AddComponent<WTIHQuestJournal>();
        p.AddComponent<WTIHPawnDialogueActor>().actor = "PLAYER";
        Set(pawn, "walkableTiles", new List<Biome> { Biome.FOREST, Biome.SWAMP, Biome.VALLEY, Biome.PLAIN, Biome.FARM, Biome.DESERT, Biome.BEACH, Biome.TROPICAL });
        Fill(pawn, 0);
        p.SetActive(true);
        // The map's camera follows the pawn.
        var cam = Root("CM Map");
        cam.AddComponent<Cinemachine.CinemachineVirtualCamera>();
        Set(cam.AddComponent<CMManager>(), "mainSceneCamera", true);
        cam.GetComponent<CMManager>().followPlayer = true;
        cam.SetActive(true);
    }

    // The camp: its biomes, tent, bed, entrance cutscenes and upgrades.
    static void Camp()
    {
        var go = Root("Camp");
        var m = go.AddComponent<PlayerCampManager>();
        var biomes = Set(m, "biomesParent", UI<RectTransform>(go, "Biomes"));
        foreach (var b in new[] { "FOREST", "PLAIN" }) UI<RectTransform>(biomes.gameObject, b);
        Fill(m, 0);
        go.SetActive(true);
    }

    // The ox's camp: the tied ox (its clips swapped by the manager), the campfire, the make-camp cutscene, the ox's pawn on the map.
    static void OxCamp()
    {
        var go = Root("Ox Camp");
        var m = go.AddComponent<OxCampManager>();
        var ox = UI<SpriteRenderer>(go, "Ox").gameObject;
        ox.AddComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController();
        ox.AddComponent<Rigidbody2D>(); ox.AddComponent<BoxCollider2D>();
        ox.AddComponent<NPCAnimatorControl>();
        Set(m, "Ox", ox.GetComponent<NPCMovementController>());
        Set(m, "linkedPawnKey", "Ox Pawn");
        foreach (var clip in new[] { "tiedLoop", "sleepLoop", "transitionFromSleep" }) Set(m, clip, new AnimationClip { name = clip, length = 0.5f });
        Fill(m, 0);
        go.SetActive(true);
    }

    // A travel sign as a side-view scene holds it: the sign and its interactable, sending the player to a map tile.
    static TravelSign Sign(Vector3Int tile, bool resetCamp)
    {
        var go = Root("Travel Sign");
        go.AddComponent<SpriteRenderer>();
        var sign = go.AddComponent<TravelSign>();
        var zone = UI<BoxCollider2D>(go, "Interactable").gameObject;
        zone.AddComponent<Interactable>().InteractionButton = UI<SpriteRenderer>(zone, "Button").gameObject;
        Set(sign, "overrideMapPosition", true);
        Set(sign, "newMapPosition", tile);
        sign.ResetCampOnExit = resetCamp;
        go.SetActive(true);
        return sign;
    }

    // A map pawn as the scene holds it: at its tile, with its sprite, walking on the given biomes; pathfinding pawns with their seeker.
    static T MapPawn<T>(Transform map, string name, int x, int y, params Biome[] walks) where T : PawnController
    {
        var go = UI<SpriteRenderer>(map.gameObject, name).gameObject;
        go.transform.position = new Vector3(x, y, 2);
        var pawn = go.AddComponent<T>();
        UI<Elendow.SpritedowAnimator.SpriteAnimator>(go, "Sprite");
        Set(pawn, "walkableTiles", walks.ToList());
        if (pawn is PathfindingPawn pp)
        {
            go.AddComponent<Seeker>();
            pp.obstacles = new List<SingleNodeBlocker>();
            Set(pp, "retryRate", 1f);
        }
        return pawn;
    }

    // Nodes on whole tiles, x from -22 to 21, y from -8 to 7.
    static GridGraph Graph()
    {
        var g = new GridGraph { center = new Vector3(-0.5f, -0.5f, 0) };
        g.SetDimensions(44, 16, 1);
        return g;
    }

    static PlayerPawn Pawn => PlayerPawn.Instance;
    static float Energy => GameManager.Instance.PlayerStats.Energy.CurrentEnergy;
    static TileBase At(int x, int y) => MapManager.GetTile(new Vector3Int(x, y, 0));
    static Transform Footer => ((GameObject)Get(UIManager.Instance.ModalWindow, "footer")).transform;
    static string ModalText => ((TextMeshProUGUI)Get(UIManager.Instance.ModalWindow, "verticalText")).text;
    static string[] Choices => Footer.Cast<Transform>().Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();
    static void Choose(int i) { StandIn.Click(Footer.GetChild(i).gameObject); StandIn.RunSeconds(1); }
    static string[] Alerts() => WorldUIManager.Instance.GetComponentsInChildren<AlertWindow>().Select(a => a.linkedAlert.message).ToArray();
    static void Interact() { StandIn.Tap("<Keyboard>/e"); StandIn.RunSeconds(1); }
    static void HoldInteract() { StandIn.Press("<Keyboard>/e"); StandIn.RunSeconds(0.7f); StandIn.Release("<Keyboard>/e"); StandIn.RunSeconds(1); }
    static void FillBag() { while (Inv.CheckInventoryForSpace(It("Iron_Axe"), 1)) Inv.AddItemToPlayerInventory(It("Iron_Axe"), 1, withAlert: false); }

    // Loads a scene as the game does; on the map, the first visit's tutorial is closed.
    static void Go(string scene)
    {
        SceneHandler.Load(scene);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == scene));
        StandIn.RunSeconds(1);
        if (UIManager.Instance.CurrentWindow is TutorialManager t) { StandIn.Click(((Button)Get(t, "closeButton")).gameObject); StandIn.RunSeconds(1); }
    }

    // Holds a direction key for a while (the pawn keeps stepping while it is held), then lets the last step end.
    static void Hold(string key, float seconds)
    {
        StandIn.Press("<Keyboard>/" + key);
        StandIn.RunSeconds(seconds);
        StandIn.Release("<Keyboard>/" + key);
        StandIn.RunSeconds(0.5f);
    }

    [Fact] // Job 62
    public void WalkingTheMapSpendsEnergyPerStepAndLiftsTheCloudsAround()
    {
        Go("WorldMap");
        Assert.Equal(Vector3Int.zero, Pawn.CurrentPosition);
        Assert.True(CloudCover.Clouds.ContainsKey(new Vector3Int(3, 0, 0)));
        float energy = Energy;
        // East on forest grass until the mountain stops the pawn: each step taken costs the tile's energy, a refused one nothing.
        Hold("d", 1.1f);
        Assert.Equal(new Vector3Int(4, 0, 0), Pawn.CurrentPosition);
        Assert.Equal(new Vector3(4, 0, 0), Pawn.transform.position);
        Assert.Equal(new Vector2(4, 0), (Vector2)Camera.main.transform.position); // the map's camera follows the pawn
        Assert.InRange(energy - Energy, 2, 2.2f);
        Assert.False(CloudCover.Clouds.ContainsKey(new Vector3Int(7, 0, 0)));
        Assert.True(CloudCover.Clouds.ContainsKey(new Vector3Int(8, 0, 0)));
        // The map's save keeps where the pawn stands and what it has seen.
        Go("WorldMap");
        Assert.Equal(new Vector3Int(4, 0, 0), Pawn.CurrentPosition);
        Assert.False(CloudCover.Clouds.ContainsKey(new Vector3Int(7, 0, 0)));
        Assert.True(CloudCover.Clouds.ContainsKey(new Vector3Int(8, 0, 0)));
        NoErrors();
    }

    [Fact] // Job 63
    public void APickaxeChosenOnTheRadialMenuBreaksTheRocksIntoGrassAndOre()
    {
        Go("WorldMap");
        Inv.AddItemToPlayerInventory(It("Iron_Pickaxe"), 1);
        var pickaxe = Inv.ItemsInInventory.Single();
        float durability = pickaxe.durability; int coins = Inv.CoinAmount;
        Hold("w", 0.1f); // turns to the rocks: a step into them is refused
        Assert.Equal(Vector3Int.zero, Pawn.CurrentPosition);
        Interact();
        var radial = UIManager.Instance.RadialItemSelector;
        Assert.Same(radial, UIManager.Instance.CurrentWindow);
        var entry = radial.GetComponentInChildren<RadialMenuEntry>();
        Assert.Same(pickaxe, entry.LinkedItem);
        float energy = Energy;
        StandIn.PointAt(entry.gameObject);
        StandIn.Click(entry.gameObject);
        StandIn.RunSeconds(1);
        Assert.False(radial.gameObject.activeSelf);
        Assert.Same(T('.'), At(0, 1));
        Assert.Equal(2, Inv.CheckInventoryForItem(It("Resource_Iron_Ore")));
        Assert.InRange(Inv.CoinAmount - coins, 3, 5);
        Assert.Equal(durability - 5, pickaxe.durability);
        Assert.InRange(energy - Energy, 1, 1.1f);
        // The broken rocks stay grass on the next visit: the map's saved data holds the terraformed tile.
        Go("WorldMap");
        Assert.Same(T('.'), At(0, 1));
        NoErrors();
    }

    [Fact] // Job 64
    public void WalkingIntoTheVillageTileAsksThenLoadsTheVillage()
    {
        Go("WorldMap");
        Hold("a", 0.1f);
        Assert.Equal("Visit this place?", ModalText);
        Assert.Equal(new[] { "Enter", "Cancel" }, Choices);
        Assert.Equal(CharacterController2D.State.BLOCKED, Pawn.State);
        Choose(1);
        Assert.Equal(CharacterController2D.State.NORMAL, Pawn.State);
        Assert.Equal("WorldMap", SceneHandler.GetCurrentScene().name);
        Interact();
        Choose(0);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerVillage"));
        Assert.Equal(Vector3Int.zero, PlayerCampManager.LastSafeMapLocation);
        Assert.Equal(Biome.PLAIN, MapManager.LastPlayerBiome);
        NoErrors();
    }

    [Fact] // Job 65
    public void HoldingInteractSetsUpCampThatCanBeEnteredAndPackedUp()
    {
        PlayerPawn.CartUpgrades = "1_Cart";
        Go("WorldMap");
        Hold("d", 0.1f); // one step east, facing the grass beyond
        Assert.Equal(new Vector3Int(1, 0, 0), Pawn.CurrentPosition);
        HoldInteract();
        Assert.Same(T('.'), MapManager.TileBeforeCamp);
        var camp = Resources.Load<TileBase>("Tiles/Forest_Camp");
        Assert.Same(camp, At(2, 0));
        Assert.Equal(new Vector3Int(1, 0, 0), PlayerCampManager.LastSafeMapLocation);

        // The camp tile offers to enter or pack up; entering loads the camp, set in the forest.
        Interact();
        Assert.Equal("Enter the camp or pack it up?", ModalText);
        Assert.Equal(new[] { "Enter", "Pack Up", "Cancel" }, Choices);
        Choose(0);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerCamp"));
        StandIn.RunSeconds(1);
        var biomes = GameObject.Find("Camp").transform.Find("Biomes");
        Assert.True(biomes.Find("FOREST").gameObject.activeSelf);
        Assert.False(biomes.Find("PLAIN").gameObject.activeSelf);
        Assert.Equal("PlayerCamp", GameManager.GetSceneToSave());

        // Back on the map the camp still stands where it was set; packing it up gives the grass back.
        Go("WorldMap");
        Assert.Equal(new Vector3Int(1, 0, 0), Pawn.CurrentPosition);
        Assert.Same(camp, At(2, 0));
        Hold("d", 0.1f); // a step into the camp tile is refused and visits it
        Assert.Equal(3, Choices.Length);
        Choose(1);
        Assert.Null(MapManager.TileBeforeCamp);
        Assert.Same(T('.'), At(2, 0));
        NoErrors();
    }

    [Fact] // Job 65, the ox's camp
    public void TheOxCampFreesTheOxMakesCampAndEndsTheNight()
    {
        Go("Zone1_OxCamp");
        int day = GameManager.Instance.DaysSinceStart;
        GameManager.Instance.PlayerStats.SpendEnergy(60);
        Lua.Run("FreeOx()");
        Lua.Run("MakeCamp()");
        StandIn.RunSeconds(2);
        Assert.InRange(TimeManager.Instance.TimeOfDay, 22, 22.1f);
        var m = UnityEngine.Object.FindObjectOfType<OxCampManager>();
        Assert.True(((Animator)Get(m, "campfire")).GetCurrentAnimatorStateInfo(0).IsName("Campfire_Lit"));
        Assert.Contains("Ox Pawn", MapCacheManipulation.PawnsMarkedForDeletion);
        Lua.Run("EndCamp()");
        StandIn.RunSeconds(4);
        Assert.Equal(day + 1, GameManager.Instance.DaysSinceStart);
        Assert.InRange(TimeManager.Instance.TimeOfDay, 10, 10.1f);
        Assert.InRange(Energy, 99, 100);
        Assert.False(((NPCMovementController)Get(m, "Ox")).gameObject.activeSelf);
        Assert.Equal(CharacterController2D.State.NORMAL, PlayerController.Instance.CharacterState);
        NoErrors();
    }

    [Fact] // Job 66
    public void PortalsTeleportsAndTheFerryMoveThePlayer()
    {
        start = new Vector3Int(3, 2, 0);
        FerryPawn ferry = null;
        pawns = map => ferry = MapPawn<FerryPawn>(map, "Ferry", 1, -4, Biome.WATER);
        Go("WorldMap");
        // Into the portal: out by its linked portal, on the first free tile around it (above and right are mountains).
        Hold("d", 0.1f);
        StandIn.RunSeconds(2);
        Assert.Equal(new Vector3Int(20, 5, 0), Pawn.CurrentPosition);
        Assert.Equal(new Vector3(20, 5, 0), Pawn.transform.position);
        Assert.Equal(CharacterController2D.State.NORMAL, Pawn.State);
        Assert.False(CloudCover.Clouds.ContainsKey(new Vector3Int(18, 4, 0)));

        // Dialogue teleports: to a named place, then to a tile.
        Lua.Run("TeleportPlayer(\"lumberjacks\")");
        Assert.Equal(new Vector3(14, 1, 0), Pawn.transform.position);
        Lua.Run("ChangePlayerPos(1, -3)");
        Assert.Equal(new Vector3Int(1, -3, 0), Pawn.CurrentPosition);

        // Bumping into the ferry talks to it; its crossing carries the player over the sea to the beach by the landing, then it sails back.
        Hold("s", 0.1f);
        Assert.Same(ferry, PlayerPawn.LastTargetPawn);
        Lua.Run("FerryTransport(\"stal\")");
        Assert.Equal(CharacterController2D.State.BLOCKED, Pawn.State);
        Assert.True(StandIn.RunUntil(() => Pawn.State == CharacterController2D.State.NORMAL, 600));
        Assert.Equal(new Vector3Int(-3, -5, 0), Pawn.CurrentPosition);
        Assert.Equal(new Vector2(-3, -5), (Vector2)Pawn.transform.position);
        Assert.True(StandIn.RunUntil(() => ferry.CurrentPosition == new Vector3Int(1, -4, 0), 600));
        NoErrors();
    }

    [Fact] // Job 61
    public void TheTravelSignAndTheBaseCampElevatorLeaveForTheirTilesOnTheMap()
    {
        Go("LumberjacksVillage");
        var sign = Sign(new Vector3Int(14, 1, 0), false);
        sign.OnInteract();
        Assert.Equal("Leave for the world map?", ModalText);
        Assert.Equal(new[] { "Confirm", "Cancel" }, Choices);
        Choose(1);
        Assert.Equal("LumberjacksVillage", SceneHandler.GetCurrentScene().name);
        sign.OnInteract();
        Choose(0);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "WorldMap"));
        StandIn.RunSeconds(1);
        Assert.Equal(new Vector3(14, 1, 0), Pawn.transform.position);
        Assert.False(MapCacheManipulation.HasOverridenPlayerPos);

        // The base camp's elevator goes down, then lands the player on its tile of the map.
        Go("MinersVillage_BaseCamp");
        var lift = Root("Elevator");
        lift.AddComponent<SpriteRenderer>();
        lift.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        lift.AddComponent<BoxCollider2D>().size = new Vector2(2, 0.2f);
        var elevator = lift.AddComponent<BaseCampElevator>();
        Set(elevator, "positions", new[] { Vector2.zero, new Vector2(0, -3) });
        Set(elevator, "posOnMapAfterElevator", new Vector3Int(6, 3, 0));
        UI<BoxCollider2D>(lift, "Boarding").gameObject.AddComponent<BoardingSpace>();
        lift.SetActive(true);
        elevator.OnInteract();
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "WorldMap"));
        StandIn.RunSeconds(1);
        Assert.Equal(new Vector3Int(6, 3, 0), Pawn.CurrentPosition);
        NoErrors();
    }

    [Fact] // Job 67
    public void MapPawnsWalkTheirRoutesAndActWhenBumpedInto()
    {
        MerchantPawn merchant = null;
        pawns = map =>
        {
            var wood = MapPawn<GatherablePawn>(map, "Wood Pile", 1, 0);
            Set(wood, "itemToGather", new ItemQuantityCombo(It("Resource_Wood"), 2));
            merchant = MapPawn<MerchantPawn>(map, "Merchant", 10, 0, Biome.FOREST);
            merchant.endPathPositions = new[] { new Vector3Int(3, 0, 0) };
            var shop = merchant.gameObject.AddComponent<Merchant>();
            Set(shop, "possibleItems", new[] { new ItemQuantityCombo(It("Misc_Bread"), 5) });
            Set(shop, "randomStock", false);
        };
        Go("WorldMap");
        DialogueLua.SetVariable("HasOpenedInventory", true); // the bag's help was seen long ago
        // The merchant's route, found by the pathfinding, takes it step by step round the mountain to its stand.
        var steps = new List<Vector3Int> { merchant.CurrentPosition };
        Assert.True(StandIn.RunUntil(() =>
        {
            if (steps.Last() != merchant.CurrentPosition) steps.Add(merchant.CurrentPosition);
            return (Vector2)merchant.transform.position == new Vector2(3, 0);
        }, 600));
        Assert.DoesNotContain(new Vector3Int(5, 0, 0), steps);
        Assert.Contains(steps, s => s.y != 0);
        Assert.All(steps.Skip(1).Zip(steps), s => Assert.Equal(1, Mathf.Abs(s.First.x - s.Second.x) + Mathf.Abs(s.First.y - s.Second.y)));

        // The wood pile is picked up; then the player walks up to the merchant, whose shop opens.
        Hold("d", 0.1f);
        Assert.Equal(2, Inv.CheckInventoryForItem(It("Resource_Wood")));
        Assert.Null(GameObject.Find("Wood Pile"));
        Hold("d", 0.7f);
        Assert.Equal(new Vector3Int(2, 0, 0), Pawn.CurrentPosition);
        Assert.Same(merchant, PlayerPawn.LastTargetPawn);
        Assert.Same(merchant.GetComponent<Merchant>(), UIManager.Instance.StorageUI.InteractingWithMerchant);
        Assert.Same(UIManager.Instance.StorageUI, UIManager.Instance.CurrentWindow);
        Assert.Equal("Misc_Bread", merchant.GetComponent<Merchant>().ItemsInStock.Single().itemSO.name);
        Assert.Equal(CharacterController2D.State.BLOCKED, merchant.State);
        NoErrors();
    }

    [Fact] // Job 62 rules: snow needs the chained wheels; ice, a trap tile, runs its Lua and slides the pawn to the first tile past it
    public void SnowNeedsChainedWheelsAndIceSlidesThePawnAcross()
    {
        start = new Vector3Int(5, 4, 0);
        Go("WorldMap");
        float energy = Energy;
        Hold("d", 0.1f);
        Assert.Equal(start, Pawn.CurrentPosition);
        Assert.Equal(energy, Energy, 0.1f);
        Lua.Run("SuperCartUpgrade(true)");
        Hold("d", 0.1f);
        StandIn.RunSeconds(1);
        Assert.Equal(new Vector3Int(9, 4, 0), Pawn.CurrentPosition);
        Assert.Equal(CharacterController2D.State.NORMAL, Pawn.State);
        NoErrors();
    }

    [Fact] // Job 63 rules: the tool the tile asks for, room for what it gives, the cart's diving bell under water
    public void TerraformingNeedsTheToolRoomForTheSpoilsAndTheDivingBellAtSea()
    {
        Go("WorldMap");
        Hold("w", 0.1f);
        Interact();
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("You need a pickaxe for this.")));
        Assert.Same(T('r'), At(0, 1));

        // The trees want an axe; with a full bag the wood has no room and the trees stay.
        FillBag();
        Hold("d", 0.1f);
        Hold("w", 0.1f);
        Interact();
        var radial = UIManager.Instance.RadialItemSelector;
        var entry = radial.GetComponentInChildren<RadialMenuEntry>().gameObject;
        StandIn.PointAt(entry);
        StandIn.Click(entry);
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("Your inventory is full!")));
        Assert.Same(T('t'), At(1, 1));
        Inv.RemoveItemFromPlayerInventory(It("Iron_Axe"), Inv.CheckInventoryForItem(It("Iron_Axe")) - 1);
        Interact();
        entry = radial.GetComponentInChildren<RadialMenuEntry>().gameObject;
        StandIn.PointAt(entry);
        StandIn.Click(entry);
        StandIn.RunSeconds(1);
        Assert.Same(Resources.Load<TileBase>("Tiles/Forest_Stump"), At(1, 1));
        Assert.Equal(3, Inv.CheckInventoryForItem(It("Resource_Wood")));

        // The reef off the beach needs the cart's diving bell.
        Lua.Run("ChangePlayerPos(3, -3)");
        Hold("s", 0.1f);
        Interact();
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("Your cart needs an upgrade to go there.")));
        Assert.Same(T('R'), At(3, -4));
        NoErrors();
    }

    [Fact] // Job 55
    public void MapCellsChangeTilesAsTheTimeOfDayPassesTheirEntries()
    {
        TileBase grass = Resources.Load<TileBase>("Tiles/Forest_Grass_2"), trees = Resources.Load<TileBase>("Tiles/Forest_Trees_2");
        var cells = new[] { new Vector3Int(2, 2, 0), new Vector3Int(3, 2, 0) };
        // The scene's modifier: each cell grass from 9 o'clock, trees from 20 o'clock.
        pawns = map => Set(UI<TimeBasedTileModification>(map.gameObject, "Timed Tiles"), "tileModifications", cells.Select(c => new TileModification
        {
            position = c,
            tiles = new[] { new TileModification.TimedTile { tile = grass, appearTime = 9 }, new TileModification.TimedTile { tile = trees, appearTime = 20 } },
        }).ToArray());
        Go("WorldMap");
        // The day starts at 8:30, before the first entry: the last one (trees) still applies.
        Assert.InRange(TimeManager.Instance.TimeOfDay, 8.5f, 9);
        Assert.All(cells, c => Assert.Same(trees, At(c.x, c.y)));
        // The clock passes 9: the round-robin turns each cell to grass, one per frame.
        TimeManager.Instance.SetTimeOfDay(8.98f);
        StandIn.RunSeconds(3);
        Assert.All(cells, c => Assert.Same(grass, At(c.x, c.y)));
        // Back on the map at night: the save data applied on arrival sets at once the cell the round-robin has not reached yet (the first,
        // already mid-animation, is left to it); the scene's grass is trees either way.
        Go("LumberjacksVillage");
        TimeManager.Instance.SetTimeOfDay(21);
        var onApplied = new List<TileBase>();
        var build = StandIn.BuildScene;
        StandIn.BuildScene = n => { build(n); if (n == "WorldMap") PixelCrushers.SaveSystem.saveDataApplied += () => onApplied.AddRange(cells.Select(c => At(c.x, c.y))); };
        Go("WorldMap");
        Assert.Equal(new[] { T('.'), trees }, onApplied);
        Assert.All(cells, c => Assert.Same(trees, At(c.x, c.y)));
        NoErrors();
    }

    [Fact] // Job 64 rules: the mine's condition (a pickaxe) keeps it shut until met
    public void TheMineOpensOnlyToAPlayerWithAPickaxe()
    {
        Go("WorldMap");
        Interact(); // the pawn faces south, the mine
        Assert.False(UIManager.Instance.ModalWindow.gameObject.activeSelf);
        Assert.Equal(CharacterController2D.State.NORMAL, Pawn.State);
        Inv.AddItemToPlayerInventory(It("Iron_Pickaxe"), 1);
        Interact();
        Assert.Equal("Visit this place?", ModalText);
        Choose(0);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "Zone1_AbandonedMine"));
        NoErrors();
    }

    [Fact] // Job 65 rules: no cart, no camp; not on a place; only one camp
    public void CampNeedsTheCartAnOpenTileAndNoOtherCamp()
    {
        Go("WorldMap");
        HoldInteract(); // facing the mine, without a cart: nothing
        Assert.Empty(Alerts());
        PlayerPawn.CartUpgrades = "1_Cart";
        HoldInteract();
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("You cannot camp here.")));
        Hold("d", 0.1f);
        HoldInteract();
        Assert.Same(Resources.Load<TileBase>("Tiles/Forest_Camp"), At(2, 0));
        Hold("s", 0.1f);
        HoldInteract();
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("You already have a camp elsewhere.")));
        Assert.Same(T('.'), At(1, -2));
        NoErrors();
    }

    [Fact] // Job 61 rules: what other scenes leave for the map (a camp to take down, a tile changed, pawns moved or gone) applies on arrival
    public void ChangesLeftForTheMapApplyOnArrival()
    {
        PlayerPawn.CartUpgrades = "1_Cart";
        NPCPawn wanderer = null;
        pawns = map => { MapPawn<NPCPawn>(map, "Ox Pawn", 6, 1); wanderer = MapPawn<NPCPawn>(map, "Wanderer", 7, 1); };
        Go("WorldMap");
        Hold("d", 0.1f);
        HoldInteract();
        Assert.NotNull(MapManager.TileBeforeCamp);
        Go("LumberjacksVillage");
        var stump = Resources.Load<TileBase>("Tiles/Forest_Stump");
        MapCacheManipulation.ExternalTileTerraform(new Vector3Int(3, 3, 0), stump);
        MapCacheManipulation.SlidePawnToPos("Wanderer", new Vector3Int(7, 3, 0));
        MapCacheManipulation.PawnsMarkedForDeletion.Add("Ox Pawn");
        var sign = Sign(new Vector3Int(4, 4, 0), true);
        sign.OnInteract();
        Choose(0);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "WorldMap"));
        StandIn.RunSeconds(2);
        Assert.Equal(new Vector3Int(4, 4, 0), Pawn.CurrentPosition);
        Assert.Null(MapManager.TileBeforeCamp);
        Assert.Same(T('.'), At(2, 0));
        Assert.Same(stump, At(3, 3));
        Assert.Null(GameObject.Find("Ox Pawn"));
        Assert.Equal(new Vector2(7, 3), (Vector2)wanderer.transform.position);
        // The stump is the map's own now: it is there on the next visit too.
        Go("WorldMap");
        Assert.Same(stump, At(3, 3));
        NoErrors();
    }

    [Fact] // Job 67 rules: a full bag leaves the pile; talkers talk, the kid counts itself; the snake shows to the poisoned; the boulder heads for the gatherer's ore; the chest opens; the blocker leads away
    public void EachMapPawnDoesItsOwnThing()
    {
        start = new Vector3Int(2, 3, 0);
        Gatherer.Goal = "Iron";
        SorrowSnakePawn snake = null;
        BoulderPawn boulder = null;
        ChestPawn chest = null;
        SecondaryStorage storage = null;
        pawns = map =>
        {
            Set(MapPawn<GatherablePawn>(map, "Ore Pile", 3, 3), "itemToGather", new ItemQuantityCombo(It("Resource_Iron_Ore"), 2));
            var talker = MapPawn<SpeakerPawn>(map, "Traveller", 2, 4, Biome.FOREST);
            Set(talker, "targetPosition", new Vector3Int(2, 4, 0));
            talker.gameObject.AddComponent<DialogueSystemTrigger>().conversation = "Drystan_Forge";
            var kid = MapPawn<EasternRainKidPawn>(map, "Kid", 1, 3, Biome.FOREST);
            kid.kidIndex = 2;
            kid.finalPosition = new Vector3Int(9, 1, 0);
            snake = MapPawn<SorrowSnakePawn>(map, "Sorrow", 12, 5, Biome.PLAIN);
            Set(snake, "targetPosition", new Vector3Int(12, 5, 0));
            boulder = MapPawn<BoulderPawn>(map, "Boulder", 8, 2, Biome.FOREST);
            boulder.ironPositions = new[] { new Vector3Int(11, 2, 0) };
            Set(boulder, "timeAtDestination", 60f);
            boulder.obsidianPositions = new[] { new Vector3Int(15, -2, 0), new Vector3Int(16, -2, 0), new Vector3Int(17, -2, 0) };
            storage = UI<SecondaryStorage>(map.gameObject, "Chest Storage");
            storage.type = StorageManager.StorageType.CHEST;
            storage.gameObject.AddComponent<Animator>();
            chest = MapPawn<ChestPawn>(map, "Chest", 3, 2);
            Set(chest, "linkedStorage", storage);
            Set(MapPawn<BlockerPawn>(map, "Guard", 2, 2), "linkedScene", SceneHandler.Scene.Zone1_Bridge);
        };
        Go("WorldMap");
        DialogueLua.SetVariable("HasOpenedInventory", true);
        FillBag();
        Hold("d", 0.1f);
        Assert.True(StandIn.RunUntil(() => Alerts().Contains("Not enough room in your inventory.")));
        Assert.NotNull(GameObject.Find("Ore Pile"));
        Hold("w", 0.1f);
        Assert.True(DialogueManager.IsConversationActive);
        DialogueManager.StopConversation();
        Hold("a", 0.1f);
        Assert.Equal(2, DialogueLua.GetVariable("InteractingWithSibling").asInt);

        // Sorrow fades out while the player is clear-headed, and back in once the cactus fruit poisons them.
        Assert.True(StandIn.RunUntil(() => snake.PawnAnimator.SpriteRenderer.color.a == 0));
        Lua.Run("SorrowValleyCactus()");
        Assert.True(StandIn.RunUntil(() => snake.PawnAnimator.SpriteRenderer.color.a == 1, 600));
        Assert.Equal(new Vector3Int(11, 2, 0), boulder.CurrentPosition);

        Lua.Run("ChangePlayerPos(3, 1)");
        Hold("w", 0.1f);
        Assert.Same(chest, PlayerPawn.LastTargetPawn);
        Assert.Same(storage, UIManager.Instance.StorageUI.SecondaryStorage.storageOwner);
        StandIn.RunSeconds(1);
        StandIn.Tap("<Keyboard>/backspace");
        StandIn.RunSeconds(1);
        Assert.Null(UIManager.Instance.CurrentWindow);
        Hold("a", 0.1f);
        Hold("w", 0.1f);
        Assert.Equal("Visit this place?", ModalText);
        Choose(0);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "Zone1_Bridge"));
        NoErrors();
    }
    [Fact] // Job 68 on the map: talking to a pawn locks the player and the pawn, and frees them after unless the dialogue's Lua keeps the player
    public void APawnsConversationLocksBothAndFreesThemAfter()
    {
        start = new Vector3Int(2, 3, 0);
        SpeakerPawn talker = null;
        pawns = map =>
        {
            talker = MapPawn<SpeakerPawn>(map, "Traveller", 2, 4, Biome.FOREST);
            Set(talker, "targetPosition", new Vector3Int(2, 4, 0));
            talker.gameObject.AddComponent<DialogueSystemTrigger>().conversation = "Drystan_Forge";
        };
        Go("WorldMap");
        foreach (bool keep in new[] { false, true })
        {
            Hold("w", 0.1f);
            Assert.True(DialogueManager.IsConversationActive);
            Assert.Equal(CharacterController2D.State.CONVERSATION, Pawn.State);
            Assert.Equal(CharacterController2D.State.CONVERSATION, talker.State);
            Assert.False(WorldUIManager.Instance.AllowAlerts);
            if (keep) Lua.Run("BlockPlayerAfterConversation(true)");
            DialogueManager.StopConversation();
            StandIn.RunSeconds(0.5f);
            Assert.Equal(keep ? CharacterController2D.State.CONVERSATION : CharacterController2D.State.NORMAL, Pawn.State);
            Assert.Equal(CharacterController2D.State.NORMAL, talker.State);
            Assert.True(WorldUIManager.Instance.AllowAlerts);
        }
        NoErrors();
    }

    [Fact] // Job 67: in their quests, the chicken flees the player into its pen's gate and walks home; a found kid walks back to the others
    public void TheHerdedChickenWalksHomeAndTheFoundKidWalksBack()
    {
        ChickenPawn chicken = null;
        EasternRainKidPawn kid = null;
        pawns = map =>
        {
            chicken = MapPawn<ChickenPawn>(map, "Chicken", 2, 0, Biome.FOREST);
            chicken.positionGoals = new[] { new Vector3Int(4, 0, 0) };
            Set(chicken, "targetPosition", new Vector3Int(4, -2, 0));
            kid = MapPawn<EasternRainKidPawn>(map, "Kid", 0, 2, Biome.FOREST);
            kid.finalPosition = new Vector3Int(3, 4, 0);
            kid.gameObject.AddComponent<DialogueSystemTrigger>().conversation = "Drystan_Forge";
        };
        Go("WorldMap");
        DialogueLua.SetVariable("HasOpenedInventory", true);
        var give = (string q) => QuestMachine.GiveQuestToQuester(Resources.Load<Quest>("Quests/" + q), "");
        give("ChickenHerder");
        give("HideAndSeek");
        for (int k = 0; k < 4; k++) Hold("d", 0.1f); // each step the player takes at it, the chicken runs on, into the gate at (4, 0)
        Assert.True(StandIn.RunUntil(() => QuestMachine.GetQuestState("ChickenHerder") == QuestState.Successful, 600)); // rescued on reaching home
        Assert.Equal(new Vector3Int(4, -2, 0), chicken.CurrentPosition);

        DialogueLua.SetVariable("KidsHidden", 3);
        Lua.Run("ChangePlayerPos(0, 1)");
        Hold("w", 0.1f);
        Assert.True(DialogueManager.IsConversationActive);
        DialogueManager.StopConversation();
        Assert.True(StandIn.RunUntil(() => (Vector2)kid.transform.position == new Vector2(3, 4), 600));
        Assert.Equal(2, DialogueLua.GetVariable("KidsHidden").asInt);
        Assert.Equal(QuestState.Successful, QuestMachine.GetQuestState("Hide-and-Seek"));
        NoErrors();
    }
}
