/*
 * Runs the player's village scene. It lays out building zones, the edge travel sign, the camera
 * confiner and the background layer from whichever zones hold buildings. It places and wakes the
 * player according to how the scene was entered, then sets NPC and ox visibility from quest and
 * dialogue variables. The instance publishes itself in the static Village field while enabled. The
 * static level getters read live zones through it, and fall back to saved zone data when no
 * village is loaded. Two methods are registered as Lua functions for dialogue. ExpandVillage runs
 * a faded transition that moves the village edge after a new zone is added.
 */
using System.Linq;
using UnityEngine;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using PixelCrushers;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using PixelCrushers.QuestMachine;

public class PlayerVillageManager : WTIHSceneManager
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDestroy. The static getters treat null as "village not
    /// loaded".
    /// </summary>
    public static PlayerVillageManager Village;
    /// <summary>
    /// The Inspector value is replaced in Awake by every BuildingZone found among the children, in
    /// hierarchy order.
    /// </summary>
    [SerializeField] private BuildingZone[] zones = null;
    [SerializeField] private TravelSign[] travelSigns = null;
    [SerializeField] private PolygonCollider2D cameraBoundaries = null;
    [SerializeField] private CinemachineConfiner cameraConfiner = null;
        
    [SerializeField] private GameObject cutscenesParent = null;
    [SerializeField] private GameObject tutorialCutscenes = null;
    
    [SerializeField] private Transform backLayersParent = null;
    
    [Header("NPC")]
    [SerializeField] private Transform villagersParent = null;
    [Space]
    [SerializeField] private GameObject drystan = null;
    [SerializeField] private AnimationClip[] drystanSittingAnimations = null;
        
    [Space]
    [SerializeField] private OxCustomization ox = null;
    [SerializeField] private AIAgent sneakyBob = null;
    
    [Header("Constructions")]
    public GameObject SmokePrefab;
    public GameObject FencePrefab;

    private BuildingLocation playerHome; // Player building object is moved/deleted between scenes
    private AIUsable playerBed;

    /// <summary>
    /// Rebuilt from scratch each time the village is destroyed, with each linked building listed
    /// once.
    /// </summary>
    public static List<Building> BuildingsBuilt;

    public BuildingZone[] Zones { get { return zones; } }
    public Transform VillagersParent { get => villagersParent; }

    void Awake()
    {
        zones = GetComponentsInChildren<BuildingZone>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Village = this;
        PlayerCampManager.LastSafeMapLocation = Vector3Int.zero;

        // Lua register function commands. See DialogueExtensions under Maintenance/Calls/ for occurences in dialogue
        // Mainly used for sets of actions, which can get complicated to write out in each dialogue
        Lua.RegisterFunction("UpgradeBuilding", this, SymbolExtensions.GetMethodInfo(() => UpgradeBuildingZone(0)));
        Lua.RegisterFunction("UpgradeBackLayers", this, SymbolExtensions.GetMethodInfo(() => UpgradeBackLayers(0)));
    }

    /// <summary>
    /// Lua passes numbers as doubles, so the index is truncated to int. Zone 2 at level 1 is queued
    /// for level 2.
    /// </summary>
    public void UpgradeBuildingZone(double zoneToUpgrade)
    {
        zones[(int)zoneToUpgrade].QueueConstruction(zones[(int)zoneToUpgrade].BuildingLevel + 1, "", true);
    }
    
    /// <summary>
    /// Shows exactly one child of backLayersParent. The input is truncated and clamped to a valid
    /// child index, so with 3 children an input of 7 shows child 2.
    /// </summary>
    public void UpgradeBackLayers(double input)
    {
        // 4 should be the visual equivalent of 0, but will be left as a custom input
        if (input < 0 || System.Math.Abs(input - 4) < 0.1f)
            return;
        
        foreach(Transform child in backLayersParent)
            child.gameObject.SetActive(false);
        
        int finalChoice = Mathf.Clamp((int)input, 0, backLayersParent.childCount-1);
        backLayersParent.GetChild(finalChoice).gameObject.SetActive(true);
    }
    
    protected override void OnDestroy()
    {
        // Keeps track of buildings built between loading screens
        BuildingsBuilt = new List<Building>();
        foreach (BuildingZone zone in zones)
        {
            if (zone.LinkedBuilding != null && !BuildingsBuilt.Contains(zone.LinkedBuilding))
                BuildingsBuilt.Add(zone.LinkedBuilding);
        }
        
        base.OnDestroy();
        Village = null;
        
        Lua.UnregisterFunction("UpgradeBuilding");
        Lua.UnregisterFunction("UpgradeBackLayers");
    }

    private void InitBuildingZones()
    {
        // Starts at the first zone, so with no buildings the layout uses zones[0].
        var currentZone = zones[0];
       
        foreach (var zone in zones)
        {
            zone.Init();

            if (zone.LinkedBuilding != null)
            {
                // Ends as the last zone in array order that has a building, which marks the
                // village's right edge.
                currentZone = zone;
            }
        }

        // The final x position of the built zone, used to set the sign and the camera limit
        var finalX = currentZone.transform.childCount > 0 ?
            currentZone.transform.position.x + currentZone.transform.GetChild(0).localPosition.x + currentZone.zoneSize :
            currentZone.transform.position.x + +currentZone.zoneSize;

        travelSigns[1].transform.position = new Vector3(
            finalX + 3, 
            travelSigns[1].transform.position.y, 
            travelSigns[1].transform.position.z);
        
        // A zone that is sibling 4 selects layer 2. Sibling indexes below 2 give negatives, which
        // UpgradeBackLayers ignores.
        UpgradeBackLayers(currentZone.transform.GetSiblingIndex() - 2);
    }

    /// <summary>
    /// Rewrites the confiner polygon as a rectangle from x -1 to one unit past the edge sign, and y
    /// from -1 to 14. With the sign at 34, the right edge is 35.
    /// </summary>
    private void SetCameraBoundaries()
    {
        Vector2[] points = new[]
        {
            new Vector2(travelSigns[1].transform.position.x + 1, 14),
            new Vector2(-1, 14),
            new Vector2(-1, -1),
            new Vector2(travelSigns[1].transform.position.x + 1, -1)
        };
        cameraBoundaries.SetPath(0, points);
        // Cinemachine caches the confining shape, so the cache must be cleared for the new path to
        // apply.
        cameraConfiner.InvalidatePathCache();
    }

    protected override void LoadSceneState()
    {
        base.LoadSceneState();

        // Zones must be laid out first, because the sign position they set is what the camera
        // bounds read.
        InitBuildingZones();
        SetCameraBoundaries();
        
        // Applied after the layout, so a testing scene changes only how the player enters.
        if (testingScene)
            SceneHandler.loadingFrom = testingFrom;
        
        cutscenesParent.gameObject.SetActive(true);
        UIManager.Instance.ToggleOnScreenUI(false, false);
        
        Vector3Int wherePlayer = Vector3Int.zero;
        // True only when entering from PASSOUT or CLIFFHANGER.
        bool givePlayerThisTile = !(SceneHandler.loadingFrom != SceneHandler.LoadingFrom.PASSOUT && SceneHandler.loadingFrom != SceneHandler.LoadingFrom.CLIFFHANGER);
        MapCacheManipulation.ChangePlayerTile(wherePlayer, givePlayerThisTile);
        
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
    
        switch (SceneHandler.loadingFrom)
        {
            case SceneHandler.LoadingFrom.NEWGAME:
                TimeManager.Instance.SetTimeOfDay(11f);
                // Must run before StartNewGame, which relies on playerHome being found here.
                WakeUpInPlayerHouse();
                StartNewGame(tutorialCutscenes);
                break;
            case SceneHandler.LoadingFrom.LOADGAME:
                WakeUpInPlayerHouse();
                GameManager.Instance.PlayerStats.SetEnergyPercentage(1, false);
                UIManager.Instance.ToggleOnScreenUI(true, false);
                // The delay gives PutPlayerToSleep (0.1 s) time to run before the player wakes.
                Invoke(nameof(WakeUpPlayer), 0.5f);
                break;
            case SceneHandler.LoadingFrom.PASSOUT:
            case SceneHandler.LoadingFrom.CLIFFHANGER:
                // With integer arguments the upper bound is excluded, so the hour is 9 through 19.
                TimeManager.Instance.SetTimeOfDay(Random.Range(9, 20));
                PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
                PlayerController.Instance.transform.position = new Vector3(4.625f,
                    PlayerController.Instance.transform.position.y,
                    PlayerController.Instance.transform.position.z);
                PlayerController.Instance.Animator.Play("SLEEP ON FLOOR");
                PlayerController.Instance.Animator.SetBool("IsSleeping", true);
                cutscenesParent.transform.Find("Pass Out Drop Off").GetComponent<UnityEngine.Playables.PlayableDirector>().Play();
                RuntimeManager.PlayOneShot("event:/Actions/Wagon Leaving");
                // loadingFrom is kept as CLIFFHANGER below, so this delayed call can still detect
                // it and show Bob.
                Invoke(nameof(WakeUpPlayer), 2.5f);
                break;
            default:
                cutscenesParent.transform.Find("Normal Entrance").GetComponent<UnityEngine.Playables.PlayableDirector>().Play();
                break;
        }
        
        CheckAgainstQuestData();
        CheckExtraPawns();
        
        // Every other entry is reset here. CLIFFHANGER is reset later by WakeUpPlayer.
        if (SceneHandler.loadingFrom != SceneHandler.LoadingFrom.CLIFFHANGER)
            SceneHandler.loadingFrom = SceneHandler.LoadingFrom.DEFAULT;
    }
    
    public void WakeUpInPlayerHouse()
    {
        // Force Player inside the bed and close chance of seeing the player exit building animation
        foreach (var zone in zones)
        {
            if (zone.key.Contains("PLAYER_HOUSE"))
            {
                // Uses the first zone whose key contains PLAYER_HOUSE. If none matches, playerHome
                // keeps its previous value.
                playerHome = zone.GetComponentInChildren<BuildingLocation>();
                break;
            }
        }
        
        RuntimeManager.StudioSystem.setParameterByName("InsideBuilding", 1);
        // Linq First throws if the home has no bed usable.
        playerBed = playerHome.usables.First(x => x.Type == AIUsable.UsableType.BED);
        // One sorting order above the bed, so the player is drawn in front of it.
        playerHome.entrance.ChangeRoom(PlayerController.Instance.ObjectSprite, playerBed.SpriteRenderer.sortingOrder + 1, true); 
        PlayerController.Instance.transform.position =
            new Vector3(playerBed.Position.transform.position.x, -0.15f, 0);
        PlayerController.Instance.transform.rotation = Quaternion.identity;

        // Disable gravity or the player character will constantly slam into the ground
        PlayerController.Instance.DisableVerticalGravity(0);
        
        // Needs to be sent to event because the bed rotates the animation sprites after this, so a settime after 0.1 will keep the player in the right direction
        Invoke(nameof(PutPlayerToSleep), 0.1f);
    }
    
    private void StartNewGame(GameObject tutorialCutscenes)
    {
        tutorialCutscenes.SetActive(true);
        
        // drystanSittingAnimations must hold at least three clips: transition in, idle, transition
        // out.
        NPCAgent drystanController = drystan.GetComponent<NPCAgent>();
        
        // Have drystan sit on bench, makes his animation smoother
        drystanController.WaitAtTarget(GameObject.Find("Player House Bench").GetComponent<AIUsable>().Position.gameObject);
        drystanController.NPCController.SetNewTransitionIn(drystanSittingAnimations[0]);
        drystanController.NPCController.SetNewIdle(drystanSittingAnimations[1]);
        drystanController.NPCController.SetNewTransitionOut(drystanSittingAnimations[2]);
        
        // Places Drystan half a unit to the right of the bench position he waits at, keeping his
        // own height and depth.
        drystanController.transform.position = new Vector3(
            drystanController.Target.transform.position.x + 0.5f,
            drystan.transform.position.y, drystan.transform.position.z);
        drystanController.GetComponentInChildren<Interactable>(true).gameObject.SetActive(false);
        
        // Drystan should be standing by the bench at the tutorial, and then moved to his place after conversation ends
        tutorialCutscenes.transform.GetChild(0).GetComponent<UnityEngine.Playables.PlayableDirector>().Play();

        // Relies on playerHome set by WakeUpInPlayerHouse earlier in the same load.
        playerBed = playerHome.usables.First(x => x.Type == AIUsable.UsableType.BED);
        playerBed.transform.Find("Bed Interactable").gameObject.SetActive(false); // Force players to talk to drystan before sleep
        
        TravelSign.AllowTravel(false); // Force players to talk to drystan before going to Alembic
    }

    private void PutPlayerToSleep()
    {
        PlayerController.Instance.Animator.SetBool("IsSleeping", true);
        PlayerController.Instance.Animator.SetTrigger("InstantSleep");
    }

    /// <summary>
    /// Undoes the sleep pose and the gravity change made in WakeUpInPlayerHouse.
    /// </summary>
    private void WakeUpPlayer()
    {
        PlayerController.Instance.Animator.SetBool("IsSleeping", false);
        PlayerController.Instance.ReactivateVerticalGravity(0);

        // This block is only used during the opal-cliffhanger cutscene, Bob only shows up during this case
        if (SceneHandler.loadingFrom == SceneHandler.LoadingFrom.CLIFFHANGER)
        {
            SceneHandler.loadingFrom = SceneHandler.LoadingFrom.DEFAULT;
            sneakyBob.gameObject.SetActive(true);
            sneakyBob.TalkToPlayer(1);
        }
    }

    private void CheckAgainstQuestData()
    {
        // Travel is unlocked only once MakingYourFirstItem is Successful. In the editor the travel
        // state is left as is.
        bool firstItemCrafted = QuestMachine.GetQuestState("MakingYourFirstItem") == QuestState.Successful;
        
        // Allow travel to alembic
        if (!Application.isEditor)
            TravelSign.AllowTravel(firstItemCrafted);
        
        // Behaviour of ox
        bool gatheringResourcesComplete = DialogueLua.GetVariable("OxStep").asInt == 3;
        // The ox appears only when OxStep equals 3, and its data recording is blocked whenever it
        // is hidden.
        ox.BlockRecordData = !gatheringResourcesComplete;
        ox.gameObject.SetActive(gatheringResourcesComplete);
        
        // While Return to Drystan is active, energy is set to 10%.
        if(QuestMachine.GetQuestNodeState("GatheringResources", "Return to Drystan") == QuestNodeState.Active)
            GameManager.Instance.PlayerStats.SetEnergyPercentage(0.1f, true, true);
        
        // Finishing the first quest completely hides Drystan. Drystan can remain hidden after accidentally or purposefully resetting through Darrell's point on the second quest.
        // He can camp in the village otherwise
        bool hidingLocation = QuestMachine.GetQuestState("AlembicTest") != QuestState.Successful ||
            (QuestMachine.GetQuestNodeState("MinersChallenge", "Confront Dragon") == QuestNodeState.True && 
            QuestMachine.GetQuestState("Good_DrystansArm") != QuestState.Successful);
        
        // Drystan is active while AlembicTest is unfinished, or while Confront Dragon is True and
        // Good_DrystansArm is not Successful.
        drystan.SetActive(hidingLocation);
    }

    //Check for pawns of the same type that has been recruited and dismiss one of them
    private void CheckExtraPawns()
    {
        // Inactive villagers are included, so hidden duplicates are checked too.
        foreach(var villager in villagersParent.GetComponentsInChildren<RecruitableVillager>(true))
        {
            villager.CheckPresence();
        }        
    }

    /// <summary>
    /// Reads the live zone when the village is loaded. Otherwise it reads the saved zone data, and
    /// a missing save entry counts as level 1.
    /// </summary>
    public static int GetPlayerHouseLevel()
    {
        if (Village != null)
        {
            foreach (var zone in Village.zones)
            {
                if (zone.LinkedBuilding.name.Contains("Player"))
                    return zone.BuildingLevel;
            }
        }

        var data = SaveSystem.currentSavedGameData.GetData("A0_PLAYER_HOUSE");
        if (string.IsNullOrEmpty(data))
             return 1;
        
        return SaveSystem.Deserialize<BuildingZoneData>(data).linkedBuildingLevel;
    }
    
    public static int GetForgeLevel()
    {
        if (Village != null)
        {
            foreach (var zone in Village.zones)
            {
                if (zone.LinkedBuilding.name.Contains("Forge"))
                    return zone.BuildingLevel;
            }
        }
        
        var data = SaveSystem.currentSavedGameData.GetData("A0_FORGE");
        if (string.IsNullOrEmpty(data))
            return 1;
        
        return SaveSystem.Deserialize<BuildingZoneData>(data).linkedBuildingLevel;
    }

    public static int GetOxHouseLevel()
    {
        if (Village != null)
        {
            foreach (var zone in Village.zones)
            {
                if (zone.LinkedBuilding.name.Contains("Ox"))
                    return zone.BuildingLevel;
            }
        }

        var data = SaveSystem.currentSavedGameData.GetData("A0_OX_HOUSE");
        if (string.IsNullOrEmpty(data))
            return 1;
        
        return SaveSystem.Deserialize<BuildingZoneData>(data).linkedBuildingLevel;
    }

    /// <summary>
    /// Looks for the building among the live zones, then among saved slots 0 to 4, matching by
    /// name. It returns -1 when the building is found in neither.
    /// </summary>
    public static int GetExtraBuildingLevel(Building building)
    {
        if (Village != null)
        {
            foreach (var zone in Village.zones)
            {
                if (zone.LinkedBuilding == building)
                    return zone.BuildingLevel;
            }
        }

        for (int i = 0; i < 5; i++)
        {
            string data = SaveSystem.currentSavedGameData.GetData("A0_PLAYER_BUILDING_" + i);
            if (!string.IsNullOrEmpty(data))
            {
                var checkFoundData = SaveSystem.Deserialize<BuildingZoneData>(data);
                if (checkFoundData.linkedBuildingName == building.name)
                    return checkFoundData.linkedBuildingLevel;
            }
        }

        return -1;
    }

    /// <summary>
    /// A null building gives 0. The three fixed names go to their own getters, and every other name
    /// is looked up as an extra building.
    /// </summary>
    public static int SimpleGetBuildingLevel(Building building)
    {
        if (building == null) 
            return 0;

        return building.name switch
        {
            "1_Player_House" => GetPlayerHouseLevel(),
            "2_Forge" => GetForgeLevel(),
            "3_Ox_House" => GetOxHouseLevel(),
            _ => GetExtraBuildingLevel(building)
        };
    }

    /// <summary>
    /// Needs a loaded village, because the coroutine runs on the Village instance.
    /// </summary>
    public static void ExpandVillage(BuildingZone zoneAdded)
    {
        Village.StartCoroutine(ExpandVillageAnimation(zoneAdded));
    }

    private static IEnumerator ExpandVillageAnimation(BuildingZone zoneAdded)
    {
        // Input stays off for the whole transition and is restored only at the end.
        GameManager.Instance.InputHandler.DeactivateInput();

        yield return new WaitForSeconds(0.75f);
        CameraManager.Instance.FadeBlack(true, 2f, false);
        
        // Waits out the two-second fade so the edge moves while the screen is black.
        yield return new WaitForSeconds(2f);

        // Moves the village edge to place it to the right
        float correctX = zoneAdded.transform.childCount > 0 ?
            zoneAdded.transform.position.x + zoneAdded.transform.GetChild(0).localPosition.x : zoneAdded.transform.position.x;

        float finalX = correctX + zoneAdded.zoneSize;

        Village.travelSigns[1].transform.position = new Vector3(
            finalX + 3, 
            Village.travelSigns[1].transform.position.y, 
            Village.travelSigns[1].transform.position.z);
        
        Village.SetCameraBoundaries();
        Village.UpgradeBackLayers(zoneAdded.transform.GetSiblingIndex() - 2);
        MessageSystem.SendMessage(GameManager.Instance, "Expanded", "Player Village");
        
        // Keeps a dialogue-side count of expansions, one per call.
        DialogueLua.SetVariable("BuildingsBuilt", DialogueLua.GetVariable("BuildingsBuilt").asInt + 1);

        zoneAdded.InstantiateCharacters();
        yield return null; // need a generation pass before dragging player if done inbetween fade
        
        // Zone at x 20 with size 10 and no children: the player is placed at x 25, the zone's
        // centre.
        PlayerController.Instance.transform.position = new Vector3(correctX + (zoneAdded.zoneSize / 2), PlayerController.Instance.transform.position.y, PlayerController.Instance.transform.position.z);
        CameraManager.Instance.FadeBlack(false, 2f, false);
        
        yield return new WaitForSeconds(1f);
        GameManager.Instance.InputHandler.ActivateInput();
    }
}
