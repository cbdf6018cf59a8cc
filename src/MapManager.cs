/*
 * Runs the world-map tilemap through a single live manager. It loads a static lookup from tiles to
 * their settings assets, saves and restores revealed cells, terraformed cells and the camp
 * position as semicolon-separated strings, and replays them onto the tilemap during a one-time
 * initialization. Tool use and camping change tiles through ChangeTile, which plays a four-step
 * slide animation and, partway through, rebuilds pathfinding walkability and connections around
 * the changed cell. The land and sea grid graphs index nodes from zero, while tile cells are
 * centered, so every conversion shifts by half the graph width and depth. Start registers Lua
 * functions that let dialogue scripts teleport the player, use the ferry or set the bridge tile,
 * and OnDisable unregisters them.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Pathfinding;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using static UnityEngine.UI.GridLayoutGroup;
using Cinemachine;
using System;
using UnityEngine.EventSystems;
using System.Linq;
using FMODUnity;
using System.Text;
using PixelCrushers;

// The MapManager regroups many statements related to the functionning of the Map.
// It is designed as a Singleton since there's no reason for there to ever be more than one in-game.
public class MapManager : Saver
{
    #region Variables

    /// <summary>
    /// Awake sets this, and a newer manager destroys the older one's GameObject. The static helpers
    /// GetTile, ChangeTile and CanSetupCamp go through it, so they need a live manager.
    /// </summary>
    public static MapManager Instance;
    /// <summary>
    /// Written in VisitTile from the visited tile's settings just before a scene load, so it
    /// carries that biome across the scene change.
    /// </summary>
    public static TileSettings.Biome LastPlayerBiome;
    /// <summary>
    /// Static, so it outlives scene loads. A non-null value means a camp is placed, and it holds
    /// the tile the camp covered, which packing up puts back. RecordData derives isCampSetup from
    /// it.
    /// </summary>
    public static TileBase TileBeforeCamp;
    /// <summary>
    /// Save payload. ShowProperTutorial updates its tutorial flags, and ApplyData replaces it whole
    /// when deserialization succeeds.
    /// </summary>
    private WorldMapData m_data = new WorldMapData();

    [Space(10)]
    [SerializeField] private TilesDatabase tilesDatabase;
    [Space(10)]
    [SerializeField] public CloudCover CloudCover;
    [Space(10)]
    [SerializeField] public Transform PPEffectParent;

    [Header("Tile Animation Setting")]
    [Tooltip("How far up the tile slides during step 1, used in step 3 as the final position, and in used in step 4 as the starting position.")]
    [SerializeField] private Vector3 topOffset;
    [Tooltip("How far down the tile slide during step 2, used in step 3 as the starting position.")]
    [SerializeField] private Vector3 bottomOffset;
    [Tooltip("Timing of each step of the animation. blowing up -> sliding down -> sliding up -> going to normal size")]
    [SerializeField] private float[] animationTimes;

    [Header("Misc")]
    [Tooltip("For exploration skills")]
    [SerializeField] private Building lighthouseBuilding;
    [Space(10)]
    [SerializeField] private Vector3Int brokenBridgePos;
    [SerializeField] private TileBase repairedBridgeTile;
    [Space(10)]
    [SerializeField] private TileBase[] correspondingTilesForElevator;
    [SerializeField] private Vector3Int[] walkingElevatorPos;

    /// <summary>
    /// Static, so LoadTilesData fills it once and it survives scene loads. Most lookups index it
    /// directly, so a tile missing from it makes those lookups throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<TileBase, TileSettings> TilesData = new Dictionary<TileBase, TileSettings>();
    /// <summary>
    /// Holds cells that are in the middle of TileUpdateAnimation. A cell leaves the list at the
    /// start of the last animation step. OnDisable clears the list because stopped coroutines never
    /// remove their cells.
    /// </summary>
    public static List<Vector3Int> TilesBeingAnimated = new List<Vector3Int>();

    /// <summary>
    /// Awake takes the first Tilemap found on this object or its children.
    /// </summary>
    public Tilemap Map;
    /// <summary>
    /// Must sit on the same GameObject as the tilemap. It supplies the secret items, the secret
    /// pawns and the treasure search.
    /// </summary>
    public MapInformation MapInfo;

    // Access to the actual list is actually defined by RevealedTilePositions
    private List<Vector3Int> revealedTilePositions;
    /// <summary>
    /// Exposes the same list instance, so anything callers add to it is written out by RecordData.
    /// </summary>
    public List<Vector3Int> RevealedTilePositions { get => revealedTilePositions; }
    /// <summary>
    /// Maps a cell to the tile that replaced it, for cells changed by tools or queued from outside.
    /// The camp tile is never stored here, so the camp is restored from campPosition instead.
    /// </summary>
    private Dictionary<Vector3Int, TileBase> terraformedTiles;

    // Access to the actual list is actually defined by SecretTilesAnimated
    private Dictionary<Vector3Int, Coroutine> secretTilesRevealed;
    /// <summary>
    /// Keys are the cells that are currently bouncing. Each value is the coroutine handle, so
    /// TileUpdateAnimation can stop the bounce before it changes that tile.
    /// </summary>
    public Dictionary<Vector3Int, Coroutine> SecretTilesAnimated { get => secretTilesRevealed; }
    /// <summary>
    /// Overwritten inside each UpdateGraphAroundPos work item with the changed cell and its four
    /// orthogonal neighbours.
    /// </summary>
    public Vector3Int[] PosToUpdate { get; set; }
    
    /// <summary>
    /// Only meaningful while TileBeforeCamp is non-null.
    /// </summary>
    private Vector3Int campPosition;

    /// <summary>
    /// Set once a confirmed visit starts loading a scene. From then on VisitTile ignores clicks.
    /// Awake resets it.
    /// </summary>
    private bool leavingScene = false;
    /// <summary>
    /// Guards both ApplyData and OnSaveDataApplied. Save data is only taken before the first
    /// initialization, and initialization runs once even though both the save event and the delayed
    /// Invoke call it.
    /// </summary>
    private bool hasPerformedInit = false;
    #endregion

    #region SAVE & INIT
    /// <summary>
    /// Returns null when no player pawn exists. Only x and y are saved, so z is dropped and later
    /// restored as 0.
    /// </summary>
    public override string RecordData()
    {
        if (PlayerPawn.Instance == null) return null;

        // Revealed cells are written as x;y; pairs, for example (3,-2) and (4,0) become
        // "3;-2;4;0;". The trailing separator leaves an empty last element after Split.
        StringBuilder encodedRevTiles = new StringBuilder();
        foreach (Vector3Int tilePos in revealedTilePositions)
        {
            encodedRevTiles.Append(tilePos.x).Append(";")
                        .Append(tilePos.y).Append(";");
        }
        m_data.encodedRevealedTiles = encodedRevTiles.ToString();

        // x ; y ; tilesDatabaseIndex ; x ; y ; tilesDatabaseIndex ; ...
        string encodedTerTiles = string.Empty;
        foreach (var tile in terraformedTiles)
        {
            encodedTerTiles += $"{tile.Key.x};{tile.Key.y};{tilesDatabase.LookupIndex(tile.Value)};";
        }
        m_data.encodedTerraformedTiles = encodedTerTiles;

        // The camp flag is derived from the static TileBeforeCamp, and the camp position is only
        // written while a camp exists.
        m_data.isCampSetup = TileBeforeCamp != null;
        if (m_data.isCampSetup)
        {
            m_data.encodedCampPosition = $"{campPosition.x};{campPosition.y}";
        }
        // Written on every save, so the default (0,0) is stored when no entrance was ever
        // recorded.
        m_data.encodedLastSorrowCampPosition = $"{SorrowValleyCampManager.LastSorrowValleyCampEntrance.x};{SorrowValleyCampManager.LastSorrowValleyCampEntrance.y}";

        return SaveSystem.Serialize(m_data);
    }

    public override void ApplyData(string s)
    {
        // Once initialization has run, later save applications in the same scene leave the live
        // map state alone.
        if (hasPerformedInit) return;

        var data = SaveSystem.Deserialize<WorldMapData>(s, m_data);
        // A failed deserialization or a missing player leaves m_data and all map state unchanged.
        if (data == null || PlayerPawn.Instance == null)
        {
            return;
        }
        else
        {
            m_data = data;
        }

        if (!string.IsNullOrEmpty(m_data.encodedRevealedTiles))
        {
            string[] revealedTiles = m_data.encodedRevealedTiles.Split(';');
            // Clearing first keeps a repeated apply from duplicating entries.
            this.revealedTilePositions.Clear();
            // Integer division ignores the trailing empty element. For "3;-2;4;0;", Split gives 5
            // parts and 5/2 = 2 cells; an unpaired last number is dropped.
            for (int i = 0; i < revealedTiles.Length / 2; i++)
            {
                var pos = new Vector3Int(SafeConvert.ToInt(revealedTiles[2 * i]),
                                         SafeConvert.ToInt(revealedTiles[2 * i + 1]),
                                         0);
                this.revealedTilePositions.Add(pos);
            }
        }

        if (!string.IsNullOrEmpty(m_data.encodedTerraformedTiles))
        {
            string[] terraformedTiles = m_data.encodedTerraformedTiles.Split(';');
            this.terraformedTiles.Clear();
            // Three fields per entry. For "1;2;7;", Split gives 4 parts and 4/3 = 1 entry.
            for (int i = 0; i < terraformedTiles.Length / 3; i++)
            {
                var pos = new Vector3Int(SafeConvert.ToInt(terraformedTiles[3 * i]),
                                         SafeConvert.ToInt(terraformedTiles[3 * i + 1]),
                                         0);
                // LookupTile is the inverse of the LookupIndex call in RecordData.
                var tile = tilesDatabase.LookupTile(int.Parse(terraformedTiles[3 * i + 2]));
                // Add follows a Clear, so a string that listed the same cell twice would make Add
                // throw.
                this.terraformedTiles.Add(pos, tile);
            }
        }

        // If not, Camp tile will have potential been kept from the last loaded version 
        if (m_data.isCampSetup && !MapCacheManipulation.ResetCamp)
        {
            // When this branch is skipped, campPosition keeps whatever value it already had.
            string[] campPosition = m_data.encodedCampPosition.Split(';');
            this.campPosition = new Vector3Int(SafeConvert.ToInt(campPosition[0]),
                                        SafeConvert.ToInt(campPosition[1]),
                                        0);
        }

        if (!string.IsNullOrEmpty(m_data.encodedLastSorrowCampPosition))
        {
            string[] lastCamp = m_data.encodedLastSorrowCampPosition.Split(';');
            // Restored into a static, so it is shared with the camp manager across scenes.
            SorrowValleyCampManager.LastSorrowValleyCampEntrance = new Vector3Int(SafeConvert.ToInt(lastCamp[0]),
                                                                                  SafeConvert.ToInt(lastCamp[1]),
                                                                                  0);
        }
    }

    public override void OnDisable()
    {
        // Unsubscribes first, so a save event arriving during teardown cannot start
        // initialization.
        SaveSystem.saveDataApplied -= OnSaveDataApplied;

        base.OnDisable();

        // Stops the tile animations and the secret bounces. TilesBeingAnimated is cleared right
        // after because no animation will reach its removal step.
        Instance.StopAllCoroutines();

        TilesBeingAnimated.Clear();

        // These names match the registrations in Start, so the Lua side loses these functions
        // while no manager is enabled.
        Lua.UnregisterFunction("FerryTransport");
        Lua.UnregisterFunction("TeleportPlayer");
        Lua.UnregisterFunction("ChangePlayerPos");
        Lua.UnregisterFunction("SuperCartUpgrade");
        Lua.UnregisterFunction("CorrectBridgeBug");
    }

    public override void Awake()
    {
        // Only one manager may exist, so an older one is destroyed and this one becomes Instance.
        if (Instance != null && Instance != this) Destroy(Instance.gameObject);
        Instance = this;

        // Resets the per-scene flags so a freshly loaded map initializes again.
        hasPerformedInit = false;
        leavingScene = false;

        Map = GetComponentInChildren<Tilemap>();
        MapInfo = Map.GetComponent<MapInformation>();

        // The containers must exist before ApplyData runs, because it clears and fills them.
        revealedTilePositions = new List<Vector3Int>();
        terraformedTiles = new Dictionary<Vector3Int, TileBase>();
        secretTilesRevealed = new Dictionary<Vector3Int, Coroutine>();

        // The lookup is loaded before subscribing, since initialization indexes TilesData heavily.
        LoadTilesData();

        SaveSystem.saveDataApplied += OnSaveDataApplied;
    }

    // Small delay to allow load first (so that the revealed tiles might be populated)
    public override void Start()
    {
        // Whichever comes first, the save event or this delayed call, performs initialization. The
        // other one returns at the hasPerformedInit guard.
        Invoke("OnSaveDataApplied", 0.2f);

        // The lambdas only select which method and overload to bind. Their placeholder arguments
        // are never passed.
        Lua.RegisterFunction("FerryTransport", this, SymbolExtensions.GetMethodInfo(() => FerryTransport(string.Empty)));
        Lua.RegisterFunction("TeleportPlayer", this, SymbolExtensions.GetMethodInfo(() => TeleportPlayer(string.Empty)));
        // ChangePlayerPos binds the two-number overload, whose parameters are double to match Lua
        // numbers.
        Lua.RegisterFunction("ChangePlayerPos", this, SymbolExtensions.GetMethodInfo(() => TeleportPlayer(0, 0)));
        Lua.RegisterFunction("SuperCartUpgrade", this, SymbolExtensions.GetMethodInfo(() => PlayerPawn.SuperCartUpgrade(false)));
        Lua.RegisterFunction("CorrectBridgeBug", this, SymbolExtensions.GetMethodInfo(() => CorrectBridgeBug()));
    }

    // Loops through every tile in the game and create an instance of it in the dictionnary for easy access
    private void LoadTilesData()
    {
        // Already loaded through a scene transition
        if (TilesData.Count != 0) return;

        // Loads every TileSettings asset under the Resources folder "Tile Settings".
        TileSettings[] LoadedTileSettings = Resources.LoadAll<TileSettings>("Tile Settings");

        if (TilesData.Count <= 0)
        {
            foreach (TileSettings ts in LoadedTileSettings)
            {
                foreach (TileBase tile in ts.tiles)
                {
                    // Empty slots in a settings asset's tile array are skipped.
                    if (tile == null) continue;

                    // A tile listed by several assets keeps the first one loaded; later duplicates
                    // are only logged.
                    if (!TilesData.ContainsKey(tile)) TilesData.Add(tile, ts);
                    else Debug.Log(tile);
                }
            }
        }
    }

    /// <summary>
    /// One-time initialization, run in this order: merge queued tile changes, apply terraformed
    /// tiles, set exploration perks, refresh around the player, build the cloud cover, restore or
    /// reset the camp, show a tutorial, rebuild the pathfinding graph, start secret bounces, then
    /// apply quest-driven tile overrides.
    /// </summary>
    void OnSaveDataApplied()
    {
        if (hasPerformedInit) return;

        // Queued changes overwrite saved entries for the same cell. The queue is then cleared so
        // each change is merged only once.
        if (MapCacheManipulation.ExternallyModifiedTiles.Count > 0)
        {
            foreach (KeyValuePair<Vector3Int, TileBase> el in MapCacheManipulation.ExternallyModifiedTiles)
            {
                if (terraformedTiles.ContainsKey(el.Key)) terraformedTiles[el.Key] = el.Value;
                else terraformedTiles.Add(el.Key, el.Value);
            }

            MapCacheManipulation.ExternallyModifiedTiles.Clear();
        }

        // Doing it at once instead of using the SetTile function works for some reason
        Map.SetTiles(terraformedTiles.Keys.ToArray(), terraformedTiles.Values.ToArray());

        // For example, lighthouse level 2 gives field of view 4 and reveals all clouds, but does
        // not start the secret bounces.
        int lighthouseLevel = PlayerVillageManager.GetExtraBuildingLevel(lighthouseBuilding);
        PlayerPawn.FieldOfView = lighthouseLevel >= 1 ? 4 : 2;
        // The global:: qualifier is needed because the instance field CloudCover hides the type of
        // the same name.
        global::CloudCover.RevealAllClouds = lighthouseLevel >= 2;

        // Light touch to ensure right tiles are updated
        PlayerPawn.Instance.CheckTilesSurroundingPlayer(PlayerPawn.Instance.CurrentPosition, true);
        this.CloudCover.GenerateCover();

        // A requested reset or an unsaved camp clears the static camp tile and resets the cart.
        // Otherwise SetupCamp with fromInit places the camp tile instantly at the saved cell. It
        // chooses that tile from the biome of the tile underneath, and does nothing when the cart
        // has no upgrades.
        if (MapCacheManipulation.ResetCamp || !m_data.isCampSetup)
        {
            MapCacheManipulation.ResetCamp = false;
            TileBeforeCamp = null;
            PlayerPawn.Instance.SetPlayerCart();
        }
        // Don't include tiles underneath the new tiles we are adding since that's undesired behavior we just corrected
        else if (m_data.isCampSetup)
        {
            SetupCamp(campPosition, true);
        }

        MapCacheManipulation.ResetCamp = false;

        ShowProperTutorial();
        // Queued after the terraformed and camp tiles are in place, so it reads the restored map.
        UpdateFullPathfindingGraph();

        // Reveal tiles with secrets
        if (lighthouseLevel >= 3) RevealTilesWithSecrets();

        // Show all placed secret chests so that the player can see them
        foreach (Treasure t in MapInfo.SecretItems)
            if (t.hiddenChest != null && terraformedTiles.ContainsKey(t.position))
                t.hiddenChest.PlayVerticalAnimation(true, t.hiddenChest.CurrentPosition);


        // Replacing dialogues for the Descending FTUE sequence to use the walking elevator asset.
        if (PixelCrushers.QuestMachine.QuestMachine.GetQuestNodeState("FindingDrystan", "Take Elevator") == QuestNodeState.True)
        {
            // The elevator cells switch to their paired tiles once that quest node is true.
            Map.SetTiles(walkingElevatorPos, correspondingTilesForElevator);
        }



        // Allows to free the access to the newly repaired bridge FTUE.
        if (PixelCrushers.QuestMachine.QuestMachine.GetQuestState("FixingBridge") == QuestState.Successful)
        {
            // The tile is only written when it differs from the repaired tile.
            if (Map.GetTile(brokenBridgePos) != repairedBridgeTile)
            {
                Map.SetTile(brokenBridgePos, repairedBridgeTile);
            }
        }

        hasPerformedInit = true;
    }

    /// <summary>
    /// Shows at most one tutorial per call, in priority order: basics on the first open, then
    /// interactions, then the cart. Each quest-gated tutorial marks itself as shown, and the basics
    /// tutorial depends on wasMapOpened, which every call sets at the end. These flags persist only
    /// through m_data when RecordData saves.
    /// </summary>
    private void ShowProperTutorial()
    {
        if (!m_data.wasMapOpened)
        {
            TutorialManager.OpenTutorialWindow("Map_Basics", null);
        }
        else if (!m_data.wasShownInteractionsTutorial && PixelCrushers.QuestMachine.QuestMachine.GetQuestNodeState("GatheringResources", "Return to Drystan") == QuestNodeState.Active)
        {
            m_data.wasShownInteractionsTutorial = true;
            TutorialManager.OpenTutorialWindow("Map_Interactions", null);
        }
        else if (!m_data.wasShownCampTutorial && PixelCrushers.QuestMachine.QuestMachine.GetQuestNodeState("TowardsMalima", "Travel to Malima") == QuestNodeState.Active)
        {
            m_data.wasShownCampTutorial = true;
            TutorialManager.OpenTutorialWindow("Map_Cart", null);
        }

        m_data.wasMapOpened = true;
    }

    // Setup a list of bouncing animations for tiles containing a hidden chest
    private void RevealTilesWithSecrets()
    {
        // Skips cells that are already bouncing or already dug. Each started coroutine is stored
        // so TileUpdateAnimation can stop it later.
        foreach (Treasure treasure in MapInfo.SecretItems)
        {
            if (secretTilesRevealed.ContainsKey(treasure.position) || terraformedTiles.ContainsKey(treasure.position))
                continue;

            secretTilesRevealed.Add(treasure.position, StartCoroutine(BouncingTileAnimation(treasure.position)));
        }

        foreach (PawnController pc in MapInfo.SecretPawns)
        {
            Vector3Int pos = pc.CurrentPosition;
            if (secretTilesRevealed.ContainsKey(pos) || terraformedTiles.ContainsKey(pos))
                continue;

            DialogueActor da = pc.GetComponent<DialogueActor>();
            // Secret pawns whose NPC the player has already met do not bounce.
            if (da != null && GameManager.Instance.BlacksmithKnowledge.MetNPC(da.actor)) 
                continue;

            secretTilesRevealed.Add(pos, StartCoroutine(BouncingTileAnimation(pos)));
        }
    }

    public void UpdateFullPathfindingGraph()
    {
        // The graph edits run as a pathfinding work item. The code assumes graph 0 is land and
        // graph 1 is sea with the same size, since the sea nodes are read inside the land loop
        // bounds. Node (x,z) maps to cell (x - width/2, z - depth/2): with width 100 and depth 80,
        // node (0,0) is cell (-50,-40) and node (50,40) is cell (0,0).
        AstarPath.active.AddWorkItem(new AstarWorkItem(() =>
        {
            GridGraph landGG = AstarPath.active.data.graphs[0] as GridGraph;
            GridGraph seaGG = AstarPath.active.data.graphs[1] as GridGraph;

            for (int z = 0; z < landGG.depth; z++)
            {
                for (int x = 0; x < landGG.width; x++)
                {
                    GridNodeBase landNode = landGG.GetNode(x, z);
                    GridNodeBase seaNode = seaGG.GetNode(x, z);

                    TileBase currentTile = GetTile(new Vector3Int(x - landGG.width / 2, z - landGG.depth / 2, 0));

                    // Nodes over cells without a tile keep their previous walkability.
                    if (currentTile == null) continue;

                    landNode.Walkable = IsWalkableForLandAI(ref landGG, landNode, currentTile, new Vector2Int(landGG.width, landGG.depth), new Vector2Int(x, z));
                    seaNode.Walkable = IsWalkableForSeaAI(currentTile);
                }
            }

            // Connections are recalculated only after every walkable flag is set, because each
            // node's links depend on its neighbours' flags. RemoveNonBeachConnection must come
            // after this, since a recalculation would restore the links it removes.
            landGG.GetNodes((node) => { landGG.CalculateConnections((GridNodeBase)node); });
            RemoveNonBeachConnection(ref landGG);
            seaGG.GetNodes((node) => { seaGG.CalculateConnections((GridNodeBase)node); });
        }));
    }

    /// <summary>
    /// Method that handles setting up a specific node in the land graph (like walkable or not, connections, etc.)
    /// </summary>
    /// 
    public static bool IsWalkableForLandAI(ref GridGraph graph, GridNodeBase gridNode, TileBase tile, Vector2Int gridSize = default(Vector2Int), Vector2Int currentNodePos = default(Vector2Int))
    {
        // A tile is land-walkable only when it is in TilesData, its interactions are exactly NONE
        // or TRAP, and its biome is not WALL. Water therefore passes the test, and its links to
        // land are cut separately.
        if (tile == null)
        {
            return false;
        }

        if (!TilesData.ContainsKey(tile))
        {
            if (GameManager.Instance.DebugMode)
                Debug.Log(tile.name + " is not present in the Tiles Data dictionary");
            return false;
        }

        // Remove any possible land connection (w/ depth difference) with an adjacent water tile
        if (gridSize != default(Vector2Int) && TilesData[tile].tileBiome == TileSettings.Biome.WATER)
        {
            TileBase UpTile = GetTile(new Vector3Int(currentNodePos.x - gridSize.x / 2, currentNodePos.y + 1 - gridSize.y / 2, 0));
            TileBase LeftTile = GetTile(new Vector3Int(currentNodePos.x - 1 - gridSize.x / 2, currentNodePos.y - gridSize.y / 2, 0));
            TileBase RightTile = GetTile(new Vector3Int(currentNodePos.x + 1 - gridSize.x / 2, currentNodePos.y - gridSize.y / 2, 0));
            TileBase DownTile = GetTile(new Vector3Int(currentNodePos.x - gridSize.x / 2, currentNodePos.y - 1 - gridSize.y / 2, 0));

            // Any missing or unknown neighbour, for example at the map edge, makes the water node
            // unwalkable.
            if (UpTile == null || LeftTile == null || RightTile == null || DownTile == null || !TilesData.ContainsKey(UpTile) || !TilesData.ContainsKey(LeftTile) || !TilesData.ContainsKey(RightTile) || !TilesData.ContainsKey(DownTile))
            {
                if (GameManager.Instance.DebugMode)
                    Debug.Log("One of those is not present in the Tiles Data dictionary: \n- " + UpTile?.name + "\n- " + LeftTile?.name + "\n- " + RightTile?.name + "\n- " + DownTile?.name);
                return false;
            }

            // These calls take graph indices, not cell coordinates.
            SetLandConnectionFor(ref graph, gridNode, UpTile, currentNodePos.x, currentNodePos.y + 1);
            SetLandConnectionFor(ref graph, gridNode, LeftTile, currentNodePos.x - 1, currentNodePos.y);
            SetLandConnectionFor(ref graph, gridNode, RightTile, currentNodePos.x + 1, currentNodePos.y);
            SetLandConnectionFor(ref graph, gridNode, UpTile, currentNodePos.x, currentNodePos.y - 1);
        }


        if (tile != null && TilesData.ContainsKey(tile))
        {
            TileSettings.InteractionFlags interactions = TilesData[tile].interactions;
            // TRAP tiles stay walkable. Any other interaction value, including combined flags,
            // blocks the node.
            if (interactions == TileSettings.InteractionFlags.NONE || interactions == TileSettings.InteractionFlags.TRAP)
            {
                return TilesData[tile].tileBiome != TileSettings.Biome.WALL;
            }
        }

        return false;
    }

    // Final pass to remove any unintended connection since we set nodes as unwalkable
    public static void RemoveNonBeachConnection(ref GridGraph graph)
    {
        // Walkable water nodes lose every link to an orthogonal neighbour whose biome is neither
        // BEACH nor WATER, so water only connects to beach or water. Neighbour tiles are indexed
        // in TilesData directly, so every tile next to water must be known.
        int mapOffsetToCenterX = graph.width / 2;
        int mapOffsetToCenterZ = graph.depth / 2;

        for (int z = 0; z < graph.depth; z++)
        {
            for (int x = 0; x < graph.width; x++)
            {
                GridNodeBase node = graph.GetNode(x, z);

                if (!node.Walkable) continue;

                TileBase tile = GetTile(new Vector3Int(x - mapOffsetToCenterX, z - mapOffsetToCenterZ, 0));

                if (tile == null) continue;

                if (TilesData[tile].tileBiome == TileSettings.Biome.WATER)
                {
                    Vector3Int[] interestPoints = new Vector3Int[] {
                        new Vector3Int(x - mapOffsetToCenterX, z + 1 - mapOffsetToCenterZ, 0),
                        new Vector3Int(x - 1 - mapOffsetToCenterX, z - mapOffsetToCenterZ, 0),
                        new Vector3Int(x + 1 - mapOffsetToCenterX, z - mapOffsetToCenterZ, 0),
                        new Vector3Int(x - mapOffsetToCenterX, z - 1 - mapOffsetToCenterZ, 0)
                    };

                    foreach (Vector3Int pos in interestPoints)
                    {
                        TileBase curTile = GetTile(pos);
                        if (curTile == null) continue;

                        TileSettings.Biome curBiome = TilesData[curTile].tileBiome;
                        if (curBiome != TileSettings.Biome.BEACH && curBiome != TileSettings.Biome.WATER)
                        {
                            // Adds the half-size offsets back to turn the cell position into graph
                            // indices.
                            node.RemoveConnection(graph.GetNode(pos.x + mapOffsetToCenterX, pos.y + + mapOffsetToCenterZ));
                        }
                    }
                }
            }
        }
    }

    // Simple funciton to remove a connection between two nodes if they are not both on the beach
    public static void SetLandConnectionFor(ref GridGraph graph, GridNodeBase targetNode, TileBase withTile, int x, int y)
    {
        // Indexes TilesData directly, so the caller must have checked that the tile is known. The
        // link stays only when the neighbour is BEACH.
        TileSettings.Biome curTileBiome = TilesData[withTile].tileBiome;
        if (curTileBiome != TileSettings.Biome.BEACH)
        {
            var nodeToDisconnect = graph.GetNode(x, y);
            targetNode.RemoveConnection(nodeToDisconnect);
        }
    }

    public static bool IsWalkableForSeaAI(TileBase tile)
    {
        // A tile is sea-walkable only when its interactions are NONE or TRAP and its biome is
        // WATER. The caller in this class skips null tiles first.
        if (!TilesData.ContainsKey(tile))
        {
            Debug.Log(tile.name + " is not present in the Tiles Data dictionary");
            return false;
        }

        if (tile != null && TilesData.ContainsKey(tile))
        {
            TileSettings.InteractionFlags interactions = TilesData[tile].interactions;
            if (interactions == TileSettings.InteractionFlags.NONE || interactions == TileSettings.InteractionFlags.TRAP)
            {
                return TilesData[tile].tileBiome == TileSettings.Biome.WATER;
            }
        }

        return false;
    }

    /// <summary>
    /// Specific update, to use when changing a specific tile and taking the necessary steps without updating the whole graph.
    /// </summary>
    /// <param name="centerPos"></param>
    public void UpdateGraphAroundPos(Vector3Int centerPos)
    {
        /* A better approach would have been to remove just the connections from the nodes being changed (or added).
        This approach resulted in some weird bugs and to an overall messy graph. */

        NotifyPawnsOfUpdate();

        // Raises OnGraphUpdate when the update is requested, then queues the work item.
        // data.gridGraph is the first grid graph, the land graph in the full rebuild.
        AstarPath.active.AddWorkItem(() =>
        {
            GridGraph graph = AstarPath.active.data.gridGraph;

            PosToUpdate = new Vector3Int[] {
                new Vector3Int(centerPos.x, centerPos.y + 1), // UP
                new Vector3Int(centerPos.x - 1, centerPos.y), // LEFT
                new Vector3Int(centerPos.x, centerPos.y), // CENTER
                new Vector3Int(centerPos.x + 1, centerPos.y), // RIGHT
                new Vector3Int(centerPos.x, centerPos.y - 1) // DOWN
            };

            // For some reason it needs two big for loops at least like this
            foreach (Vector3Int el in PosToUpdate)
            {
                // Finds the node closest to the cell's coordinates.
                GraphNode node = AstarPath.active.GetNearest(el).node;
                var currentTile = GetTile(el);
                // Here water is unwalkable too: the cell must be known, with interactions NONE or
                // TRAP, and a biome that is neither WALL nor WATER.
                node.Walkable = currentTile != null && TilesData.ContainsKey(currentTile) && TilesData[currentTile].interactions is TileSettings.InteractionFlags.NONE or TileSettings.InteractionFlags.TRAP && TilesData[currentTile].tileBiome is not TileSettings.Biome.WALL and not TileSettings.Biome.WATER;
            }

            foreach (Vector3Int el in PosToUpdate)
            {
                // Runs only after all five walkable flags are set, so each recalculation sees its
                // neighbours' final state. Cells are converted back to graph indices with the
                // half-size offsets.
                graph.CalculateConnectionsForCellAndNeighbours(el.x + graph.width / 2, el.y + +graph.depth / 2);
            }
        });
    }

    public void NotifyPawnsOfUpdate()
    {
        // The null check means an event with no subscribers does nothing.
        OnGraphUpdate?.Invoke();
    }
    public delegate void GraphUpdate();
    public static event GraphUpdate OnGraphUpdate;
    #endregion

    #region General functions
    // Boom boom tile animation that replaces tile with given one
    private IEnumerator TileUpdateAnimation(Vector3Int pos, TileBase finalTile)
    {
        // De-establish that this tile is still animated
        if (secretTilesRevealed.ContainsKey(pos))
        {
            // Stops the bounce first, so two coroutines never write the same cell's transform.
            StopCoroutine(secretTilesRevealed[pos]);
            secretTilesRevealed.Remove(pos);
        }

        // The check keeps the list free of duplicates when one cell is animated twice.
        if (!TilesBeingAnimated.Contains(pos))
        {
            TilesBeingAnimated.Add(pos);
        }

        float elapsedTime = 0;
        float timeForStep = 0;

        // Only the current y translation (m13) is kept, and the final matrix is a pure
        // translation, so any x offset, rotation or scale on the cell is reset.
        Vector3 originalPos = new Vector3(0, Map.GetTransformMatrix(pos).m13, 0);

        // Step 1 is going up slightly
        Vector3 topPos = originalPos + topOffset;

        // Step 2 is going down slightly even more
        Vector3 botPos = originalPos + bottomOffset;

        // Clearing the tile flags lets SetTransformMatrix take effect. Only LockColor is set back
        // at the end.
        Map.SetTileFlags(pos, TileFlags.None);

        var initialMatrix = Map.GetTransformMatrix(pos);
        var newMatrix = initialMatrix;
        Vector3 frameOffset = Vector3.zero;

        // Each step lerps across animationTimes[i] seconds. Steps 1 to 3 stop while the ratio is
        // still below 1, and the final snap fixes the resting position.
        ResetTimeValues(ref elapsedTime, ref timeForStep, animationTimes[0]);
        while (elapsedTime < timeForStep)
        {
            UpdateTilePosAndScale(ref Map, pos, ref newMatrix, ref frameOffset, elapsedTime / timeForStep, originalPos, topPos);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        ResetTimeValues(ref elapsedTime, ref timeForStep, animationTimes[1]);
        while (elapsedTime < timeForStep)
        {
            UpdateTilePosAndScale(ref Map, pos, ref newMatrix, ref frameOffset, elapsedTime / timeForStep, topPos, botPos);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The tile is swapped at the lowest point, between the downward and upward slides.
        Map.SetTile(pos, finalTile);

        ResetTimeValues(ref elapsedTime, ref timeForStep, animationTimes[2]);
        while (elapsedTime < timeForStep)
        {
            UpdateTilePosAndScale(ref Map, pos, ref newMatrix, ref frameOffset, elapsedTime / timeForStep, botPos, topPos);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The duration is set before the removal and the graph update, so both happen at the start
        // of the final step while the tile is still settling.
        ResetTimeValues(ref elapsedTime, ref timeForStep, animationTimes[3]);

        // Remove this tile from the "tiles being animated" list upon reaching a certain state of the animation.

        if (TilesBeingAnimated.Contains(pos))
        {
            TilesBeingAnimated.Remove(pos);
        }

        // Update the graph since the tile is now finalized, when it reaches a certain state of the animation
        UpdateGraphAroundPos(pos);

        while (elapsedTime <= timeForStep)
        {
            UpdateTilePosAndScale(ref Map, pos, ref newMatrix, ref frameOffset, elapsedTime / timeForStep, topPos, originalPos);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Snaps to the exact original offset, because the last frame may stop short of it.
        newMatrix = Matrix4x4.Translate(originalPos);

        Map.SetTransformMatrix(pos, newMatrix);
        Map.SetTileFlags(pos, TileFlags.LockColor);
    }

    #region CAMP RELATED
    public delegate void CampAction();
    /// <summary>
    /// Raised on every successful placement or pack-up, before the tile changes.
    /// </summary>
    public static event CampAction OnCampAction;



    // Since we're using a single instance for all reset of the cart and camp, the camp cannot be at the same time on other chunks.
    public void SetupCamp(Vector3Int pos, bool fromInit = false)
    {
        // Does nothing silently when the cart has no upgrades.
        if (PlayerPawn.CartUpgrades == "") return;

        // Only one camp can exist. Acting at a different cell shows an error, and acting at the
        // camp's own cell packs it up.
        if (TileBeforeCamp != null && pos != campPosition)
        {
            WorldUIManager.Instance.AddAlertToShow(DialogueManager.GetLocalizedText("Camp_Already_Present_Text"), null, Alert.AlertType.ERROR, null, true);
            return;
        }

        TileBase startingTile = GetTile(pos);

        // Solely works under the tested circumstances, can be modified at any time
        TileBase camp = TileBeforeCamp != null && !fromInit ? TileBeforeCamp :
                        TilesData.FirstOrDefault(x => x.Value.interactions == TileSettings.InteractionFlags.VISIT && x.Value.linkedScene == SceneHandler.Scene.PlayerCamp && x.Value.tileBiome == TilesData[startingTile].tileBiome).Key;

        // CanSetupCamp is only checked for a new camp. Packing up skips it.
        if ((TileBeforeCamp == null && !CanSetupCamp(startingTile)) || camp == null)
        {
            WorldUIManager.Instance.AddAlertToShow(DialogueManager.GetLocalizedText("Cannot_Camp_Here_Text"), null, Alert.AlertType.ERROR, null, true);
            return;
        }


        // Packing up clears the record. A new camp records the covered tile and the cell, and only
        // a player action updates the safe return location.
        if (camp == TileBeforeCamp)
        {
            TileBeforeCamp = null;
        }
        else
        {
            TileBeforeCamp = startingTile;
            campPosition = pos;
            if (!fromInit) PlayerCampManager.LastSafeMapLocation = PlayerPawn.Instance.CurrentPosition;
        }

        OnCampAction?.Invoke();


        // During initialization the tile is placed instantly, with no sound, animation or graph
        // update. Otherwise ChangeTile animates it and updates the graph partway through.
        if (fromInit)
        {
            Map.SetTile(pos, camp);
        }
        else
        {
            RuntimeManager.PlayOneShot("event:/Actions/World Map/Tile Animation Swoosh");
            ChangeTile(pos, camp);
        }
    }
    #endregion
    #endregion

    #region Public functions

    /// <summary>
    /// Function triggered when left clicking on the tile.
    /// </summary>
    /// <param name="pos"></param>
    public void VisitTile(Vector3Int pos)
    {
        // Ignores clicks once a scene load has begun.
        if (leavingScene) return;

        // Prevent keeping going in the opposite direction while loading the next scene 
        PlayerPawn.Instance.CurrentMove?.Kill();
        TileBase tileBase = GetTile(pos);

        // A tile's luaCondition is wrapped as "return (...)". A false result cancels the visit
        // silently, before the player is blocked.
        if (TilesData.ContainsKey(tileBase) && !string.IsNullOrEmpty(TilesData[tileBase].luaCondition) && !Lua.Run("return (" + TilesData[tileBase].luaCondition + ")").asBool)
            return;

        // The player is blocked before the modal window opens.
        PlayerPawn.Instance.State = CharacterController2D.State.BLOCKED;

        UnityEvent eventToTrigger = new UnityEvent();
        UnityEvent eventForCamp = new UnityEvent();

        eventToTrigger.AddListener(delegate
        {
            leavingScene = true;
            // Records the biome and the return location that matches the destination, then loads
            // the scene named by the linked scene's enum value.
            LastPlayerBiome = TilesData[tileBase].tileBiome;

            if (TilesData[tileBase].linkedScene == SceneHandler.Scene.PlayerCamp || TilesData[tileBase].linkedScene == SceneHandler.Scene.PlayerVillage)
                PlayerCampManager.LastSafeMapLocation = PlayerPawn.Instance.CurrentPosition;
            else if (TilesData[tileBase].linkedScene == SceneHandler.Scene.Zone6_SorrowValleyCamp)
                SorrowValleyCampManager.LastSorrowValleyCampEntrance = PlayerPawn.Instance.CurrentPosition;


            // A camp-scene link is the camp tile; it is refused when no camp is recorded.
            if (TilesData[tileBase].linkedScene == SceneHandler.Scene.PlayerCamp && TileBeforeCamp == null)
            {
                Debug.Log("Trying to access camp at illegal position " + pos + ". Linked tile is: " + tileBase);
            }
            else
                SceneHandler.Load(TilesData[tileBase].linkedScene.ToString());
        });

        eventForCamp.AddListener(delegate
        {
            SetupCamp(pos);
        });

        List<UnityEvent> tempEventList;
        List<String> tempEventMessage;

        // Special case where we display a third option for pack up instead of two options
        if (TileBeforeCamp != null && pos == campPosition)
        {
            // Button events and labels are matched by position, so both lists must stay in the
            // same order. Pack Up calls SetupCamp at the camp's own cell, which restores the
            // covered tile.
            tempEventList = new List<UnityEvent>() { eventToTrigger, eventForCamp, new UnityEvent() };
            tempEventMessage = new List<string>() { DialogueManager.GetLocalizedText("Enter_Text"), DialogueManager.GetLocalizedText("Pack_Up_Text"), DialogueManager.GetLocalizedText("Cancel_Text") };
        }
        else
        {
            tempEventList = new List<UnityEvent>() { eventToTrigger, new UnityEvent() };
            tempEventMessage = new List<string>() { DialogueManager.GetLocalizedText("Enter_Text"), DialogueManager.GetLocalizedText("Cancel_Text") };
        }

        // The body text differs when the visited cell is the player's camp.
        string errorMsg = TileBeforeCamp != null && pos == campPosition ? DialogueManager.GetLocalizedText("Visit_Tile_With_Camp_Text") : DialogueManager.GetLocalizedText("Visit_Tile_Text");
        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, "", null, errorMsg, tempEventList.ToArray(), tempEventMessage.ToArray());
    }

    /// <summary>
    /// Function called when using a tool (in use mode).
    /// </summary>
    public void TerraformLastInteractedTile(Item.ItemType itemTypeUsed = Item.ItemType.RESOURCE)
    {
        // With a tool, the item is read from the radial menu entry currently selected in the
        // EventSystem. The default RESOURCE means no tool and no durability loss.
        ItemObject itemUsed = (itemTypeUsed != Item.ItemType.RESOURCE) ? EventSystem.current.currentSelectedGameObject.GetComponent<RadialMenuEntry>().LinkedItem : null;
        UIManager.Instance.RadialItemSelector.CloseUI();

        // Targets the cell the player faces, for example position (3,4) with orientation (-1,0)
        // gives (2,4).
        Vector3Int posToUse = new Vector3Int(Mathf.RoundToInt(PlayerPawn.Instance.CurrentPosition.x + PlayerPawn.Instance.LastOrientation.x),
                                             Mathf.RoundToInt(PlayerPawn.Instance.CurrentPosition.y + PlayerPawn.Instance.LastOrientation.y),
                                             PlayerPawn.Instance.CurrentPosition.z);

        // Verify if there's any item underneath the tile
        Treasure treasureTile = MapInfo.SearchForTreasure(posToUse);
        TileBase tileUsed = GetTile(posToUse);
        // Indexes TilesData directly, so the target tile must be known.
        TileSettings tileData = TilesData[tileUsed];

        bool hasTreasure = treasureTile != null && treasureTile.itemHidden != null && treasureTile.itemHidden.item != null;
        bool hasChestToAnimate = treasureTile != null && treasureTile.hiddenChest != null;

        // Verify if player has enough space to store both resource
        if (hasTreasure || tileData.hasImportantResources)
        {
            bool isInventoryFull = hasTreasure && !GameManager.Instance.PlayerInventory.CheckInventoryForSpace(treasureTile.itemHidden.item, treasureTile.itemHidden.quantity);

            if (tileData.hasImportantResources)
                foreach (ItemQuantityCombo itemDropped in tileData.resourcesWhenTerraformed)
                    if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(itemDropped.item, itemDropped.quantity))
                        isInventoryFull = true;

            if (isInventoryFull)
            {
                WorldUIManager.Instance.AddAlertToShow(DialogueManager.GetLocalizedText("Inventory_Full_Text"), null, Alert.AlertType.ERROR, null, true);
                return;
            }
        }

        // Trigger the trap if it is a trap and on the right side
        if (PlayerPawn.Instance.CheckRequiredPosition(posToUse, tileUsed, TilesData[tileUsed]))
            TilesAction.RunLua(TilesData[tileUsed].trapToTrigger);
        else
            GameManager.Instance.PlayerStats.SpendEnergy(5);


        // Remove resources needed to terraform
        if (tileData.resourcesNeeded != null)
            foreach (ItemQuantityCombo resNeeded in tileData.resourcesNeeded)
                GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(resNeeded.item, resNeeded.quantity);

        // Lower durability of item used
        if (itemUsed != null)
        {
            // Each use costs 5 durability: 7 becomes 2, the next use takes it to -3, and the whole
            // stack is removed.
            itemUsed.durability -= 5;
            if (itemUsed.durability <= 0) GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(itemUsed, itemUsed.stackQuantity, true);
        }

        // Force drain energy for an action done
        GameManager.Instance.PlayerStats.SpendEnergy(1);

        // Handle coin to add (either from a hidden chest or from a resource being revealed in the map)
        if (treasureTile != null && treasureTile.coinAmount > 0)
            GameManager.Instance.PlayerInventory.ChangeCoinAmount(treasureTile.coinAmount, true, true);

        // Pays 75% to 125% of the value, rounded, so 20 gives 15 to 25. A negative value takes
        // coins instead.
        if (tileData.coinToGain != 0)
            GameManager.Instance.PlayerInventory.ChangeCoinAmount(Mathf.RoundToInt(UnityEngine.Random.Range(tileData.coinToGain * 0.75f, tileData.coinToGain * 1.25f)), true, true);

        // Add item to player inventory
        if (hasTreasure)
            GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(treasureTile.itemHidden.item, treasureTile.itemHidden.quantity, 0, -1, false, true, false);

        if (hasChestToAnimate)
            treasureTile.hiddenChest.PlayVerticalAnimation(true, treasureTile.hiddenChest.CurrentPosition);

        // Add resource to user (visible one)
        if (tileData.resourcesWhenTerraformed != null && tileData.resourcesWhenTerraformed.Length > 0)
            foreach (ItemQuantityCombo itemReward in tileData.resourcesWhenTerraformed)
                if (GameManager.Instance.PlayerInventory.CheckInventoryForSpace(itemReward.item, itemReward.quantity))
                    GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemReward.item, itemReward.quantity, 0, -1, false, true, false);

        // Alter tile (if needed)
        if (tileData.basesToUseWhenModified != null && tileData.basesToUseWhenModified.Length > 0)
        {
            // The integer Random.Range excludes its maximum, so any index of the array can be
            // picked.
            TileBase tileToUse = tileData.basesToUseWhenModified[UnityEngine.Random.Range(0, tileData.basesToUseWhenModified.Length)];

            // The result is recorded before the animation starts, so a save taken mid-animation
            // keeps the new tile.
            if (terraformedTiles.ContainsKey(posToUse))
                terraformedTiles[posToUse] = tileToUse;
            else
                terraformedTiles.Add(posToUse, tileToUse);

            RuntimeManager.PlayOneShot("event:/Actions/World Map/Tile Animation Swoosh");
            ChangeTile(posToUse, tileToUse);
        }
    }
    #endregion

    #region Animations' functions

    // Reset value for the Lerping operation between two positions in the tile animation loop
    private void ResetTimeValues(ref float elapsedTime, ref float timeForStep, float valueForNextAnimationStep)
    {
        // Resets the clock for the next step: elapsed time goes back to 0 and the step lasts
        // valueForNextAnimationStep seconds.
        elapsedTime = 0;
        timeForStep = valueForNextAnimationStep;
    }

    // Lerping tiles animation loop between two positions
    private void UpdateTilePosAndScale(ref Tilemap map, Vector3Int pos, ref Matrix4x4 tileMatrix, ref Vector3 frameOffset, float stepInterval, Vector3 initialOffset, Vector3 finalOffset)
    {
        // Only the translation changes, never the scale. The offset is written back through ref so
        // the bounce loops can test it.
        frameOffset = Vector3.LerpUnclamped(initialOffset, finalOffset, stepInterval);
        tileMatrix = Matrix4x4.Translate(frameOffset);

        map.SetTransformMatrix(pos, tileMatrix);
    }

    // Bounding tile animation for reveal secret lists
    private IEnumerator BouncingTileAnimation(Vector3Int pos)
    {
        // Only the current y translation is used. The bounce spans half of topOffset.y above and
        // below: with 0.2 the tile moves 0.1 up and 0.1 down.
        Vector3 initialPos = new Vector3(0, Map.GetTransformMatrix(pos).m13, 0);
        // For the offsets, Y is the first offset Top stands for the second one (in the editor)
        Vector3 topPos = initialPos + new Vector3(0, topOffset.y / 2, 0); // SO another 0.1f's more
        Vector3 bottomPos = initialPos - new Vector3(0, topOffset.y / 2, 0); // So 0.2f's more than before

        Map.SetTileFlags(pos, TileFlags.None);

        var initialMatrix = Map.GetTransformMatrix(pos);
        var newMatrix = initialMatrix;
        Vector3 currentPos = initialPos;

        float elapsedTime = 0;
        bool goingUp = true, goingDown = true;
        // One cycle goes down for 0.1 s, up for 0.2 s, down for 0.2 s, up for 0.1 s, snaps back,
        // then waits one second. It repeats until TileUpdateAnimation or StopAllCoroutines stops
        // it.
        while (true)
        {
            while (goingDown)
            {
                UpdateTilePosAndScale(ref Map, pos, ref newMatrix, ref currentPos, elapsedTime / 0.1f, initialPos, bottomPos);
                elapsedTime += Time.deltaTime;

                // LerpUnclamped passes the target once the ratio exceeds 1, so comparing y ends
                // the phase on the frame it reaches the target.
                goingDown = currentPos.y > bottomPos.y;

                yield return new WaitForEndOfFrame();
            }

            elapsedTime = 0;
            while (goingUp)
            {
                UpdateTilePosAndScale(ref Map, pos, ref newMatrix, ref currentPos, elapsedTime / 0.2f, bottomPos, topPos);
                elapsedTime += Time.deltaTime;

                goingUp = currentPos.y < topPos.y;

                yield return new WaitForEndOfFrame();
            }

            elapsedTime = 0;
            goingDown = true;
            while (goingDown)
            {
                UpdateTilePosAndScale(ref Map, pos, ref newMatrix, ref currentPos, elapsedTime / 0.2f, topPos, bottomPos);
                elapsedTime += Time.deltaTime;

                goingDown = currentPos.y > bottomPos.y;

                yield return new WaitForEndOfFrame();
            }

            elapsedTime = 0;
            goingUp = true;
            while (goingUp)
            {
                UpdateTilePosAndScale(ref Map, pos, ref newMatrix, ref currentPos, elapsedTime / 0.1f, bottomPos, initialPos);
                elapsedTime += Time.deltaTime;

                goingUp = currentPos.y < initialPos.y;

                yield return new WaitForEndOfFrame();
            }

            newMatrix = Matrix4x4.Translate(initialPos);

            Map.SetTransformMatrix(pos, newMatrix);

            // Pauses between bounces while the tile rests at its original offset.
            yield return new WaitForSeconds(1f);

            goingDown = goingUp = true;
            elapsedTime = 0;
        }
    }
    #endregion

    #region Static Tiles functions

    /// <summary>
    /// Returns the TileBase element at given position. Same as Tilemap.GetTile().
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public static TileBase GetTile(Vector3Int pos)
    {
        // Empty cells return null without calling GetTile.
        if (Instance.Map.HasTile(pos))
            return Instance.Map.GetTile(pos);
        return null;
    }
    #endregion

    #region Utilities

    /// <summary>
    /// Function to get whether the camp can be set up on a specific tile.
    /// </summary>
    /// <param name="tile"></param>
    /// <returns></returns>
    public static bool CanSetupCamp(TileBase tile)
    {
        // Refused while the player is on water, whatever the tile. Otherwise the tile must be
        // known, with interactions NONE or TERRAFORM, not water, and marked authorizeCamp.
        if (PlayerPawn.Instance.CurrentBiome == TileSettings.Biome.WATER) return false;
        
        TileSettings.InteractionFlags interactions = TilesData[tile].interactions;

        if (interactions == TileSettings.InteractionFlags.NONE || interactions == TileSettings.InteractionFlags.TERRAFORM)
        {
            if (TilesData[tile].tileBiome != TileSettings.Biome.WATER)
                return TilesData[tile].authorizeCamp;
        }

        return false;
    }

    /// <summary>
    /// Function to switch tile depending on the camp's state.
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="finalTile"></param>
    public static void ChangeTile(Vector3Int pos, TileBase finalTile)
    {
        // Runs on Instance so static callers can start it, and OnDisable's StopAllCoroutines can
        // stop it.
        Instance.StartCoroutine(Instance.TileUpdateAnimation(pos, finalTile));
    }

    /// <summary>
    /// Tool function to make the player go to one of the islands or boats linked to the Ferry in the Lua scripts.
    /// </summary>
    /// <param name="destination"></param>
    public static void FerryTransport(string destination)
    {
        // Requires the last targeted pawn to be exactly a FerryPawn; the exact type check excludes
        // subclasses.
        if (PlayerPawn.LastTargetPawn == null || PlayerPawn.LastTargetPawn.GetType() != typeof(FerryPawn)) return;
        
        FerryPawn ferry = PlayerPawn.LastTargetPawn as FerryPawn;

        Vector3Int destinationPos = destination.ToLower() == "stal" ? new Vector3Int(-2, -5, 0) : new Vector3Int(-2, -5, 0);

        // The ferry's movement runs as a coroutine owned by this manager.
        Instance.StartCoroutine(ferry.MoveToLocation(destinationPos));
    }

    /// <summary>
    /// Tool function to make the player go to one of the islands or boats linked to the Ferry in the Lua scripts.
    /// </summary>
    /// <param name="destination"></param>
    public static void TeleportPlayer(string destination)
    {
        Vector3Int destinationPos;
        // Names are matched case-insensitively, and any unknown name sends the player to (0,0).
        switch (destination.ToLower())
        {
            case "lumberjacks":
                destinationPos = new Vector3Int(14, 1, 0);
                break;
            case "hunters":
                destinationPos = new Vector3Int(33, 26, 0);
                break;
            case "alchemists":
                destinationPos = new Vector3Int(32, -21, 0);
                break;
            case "miners_base":
                destinationPos = new Vector3Int(-13, -31, 0);
                break;
            default:
                destinationPos = new Vector3Int(0, 0, 0);
                break;
        }

        // Updates the logical cell, moves the transform while keeping its z, then refreshes the
        // surrounding tiles.
        PlayerPawn.Instance.OverrideCurrentPos(destinationPos);
        PlayerPawn.Instance.transform.position = new Vector3(destinationPos.x, destinationPos.y, PlayerPawn.Instance.transform.position.z);

        PlayerPawn.Instance.CheckTilesSurroundingPlayer(destinationPos, false);
    }

    /// <summary>
    /// Tool function to make the player go to the coordinated ordered here.
    /// </summary>
    /// <param name="destination"></param>
    public static void TeleportPlayer(double x, double y)
    {
        // The casts truncate toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
        Vector3Int destinationPos = new Vector3Int((int)x, (int)y, 0);

        PlayerPawn.Instance.OverrideCurrentPos(destinationPos);
        PlayerPawn.Instance.transform.position = new Vector3(destinationPos.x, destinationPos.y, PlayerPawn.Instance.transform.position.z);

        PlayerPawn.Instance.CheckTilesSurroundingPlayer(destinationPos, false);
    }

    // Temporary because the map manager can be not initialized (like the time context), and to call with Lua scripts.
    public void CorrectBridgeBug()
    {
        // Sets the tile with no quest check, unlike the check in OnSaveDataApplied.
        Map.SetTile(brokenBridgePos, repairedBridgeTile);
    }
    #endregion
}
