/*
 * A persistent singleton that collects the player stats, inventory, blacksmith knowledge and input
 * tracker from its own GameObject, registers game actions as dialogue Lua functions, keeps an
 * in-game calendar, and takes part in the save system as a Saver. Saving uses two steps:
 * RecordGameInfo encodes play time, scene, discovered items, skills and smelter contents into
 * e_data, and RecordData adds name, time and calendar before serializing it. Loading is also
 * split: ApplyData restores the calendar and timing fields, and StartGame decodes skills, smelter,
 * inventory and discovered items. The e_data object is the shared state for all of these paths,
 * and OnRestartGame clears it along with the player state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using PixelCrushers.QuestMachine.Examples;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class GameManager : Saver
{
    /// <summary>
    /// Set in Awake by the first instance to wake; later instances see it already set and destroy
    /// themselves.
    /// </summary>
    public static GameManager Instance;

    public static bool StartingGame;

    public AchievementTracker AchievementTracker { get; private set; }
    public PlayerStats PlayerStats { get; private set; }
    public PlayerInventoryManager PlayerInventory { get; private set; }
    public BlacksmithManager BlacksmithKnowledge { get; private set; }
    public InputStateTracker InputStateTracker { get; private set; }
    private PlayerInput inputHandler;

    /// <summary>
    /// The getter retries the lookup of player 0 on every access while the field is null, so the
    /// handler is found once a player joins.
    /// </summary>
    public PlayerInput InputHandler
    {
        get
        {
            if (inputHandler == null)
            {
                inputHandler = PlayerInput.GetPlayerByIndex(0);
            }

            return inputHandler;
        }
        set => inputHandler = value;
    }


    [SerializeField] private Texture2D cursorTexture;
    [SerializeField] private GameObject repairVFX;
    public GameObject RepairVFX => repairVFX;
    [Space] [SerializeField] [BankRef]
    private string[] fmodBanks;

    /// <summary>
    /// Calendar counters. daysCount runs from 0 to daysPerWeek - 1; weeksCount counts weeks within
    /// the year and is reset only when a year rolls over.
    /// </summary>
    [Header("Time")]
    [SerializeField]
    private int
        daysCount,
        weeksCount,
        monthsCount,
        yearsCount;

    public int DayOfTheWeek => daysCount;
    public int WeekOfTheYear => weeksCount;

    /// <summary>
    /// Months are left out because weeksCount already spans the whole year. Example with 7 days per
    /// week, 4 weeks per month and 12 months per year: day 3, week 5, year 1 gives 3 + 35 + 336 =
    /// 374.
    /// </summary>
    public int DaysSinceStart => daysCount
                                 + weeksCount * TimeManager.Instance.daysPerWeek
                                 + yearsCount * TimeManager.Instance.daysPerWeek *
                                 TimeManager.Instance.weeksPerMonths * TimeManager.Instance.monthsPerYear;

    public string LastCampBiome { get; set; }
    public int DayOfLastMinigame { get; set; }

    public int DayOfLastOrder { get; set; }

    [Header("Localized Font Assets")]
    [SerializeField] private TMP_FontAsset chineseFont;
    [SerializeField] private TMP_FontAsset japaneseFont;
    [SerializeField] private TMP_FontAsset cyrillicFont;

    public TMP_FontAsset ChineseFont => chineseFont;
    public TMP_FontAsset JapaneseFont => japaneseFont;
    public TMP_FontAsset CyrillicFont => cyrillicFont;

    [Header("For Save System")] public int currentSaveSlot;
    /// <summary>
    /// Unscaled-time baseline for play time accumulation; RecordGameInfo reads it and then moves it
    /// forward.
    /// </summary>
    public float sessionStartTime;

    // For state of things
    private EssentialData e_data = new EssentialData();

    public override void Awake()
    {
        // Singleton guard. A duplicate created by reloading a scene is deactivated, so its sibling
        // components never register their Lua functions, and destroys itself before any banks load.
        if (Instance != null && Instance != this)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Banks load only on the surviving instance, and they are unloaded again in
        // OnApplicationQuit.
        foreach (var bank in fmodBanks)
        {
            RuntimeManager.LoadBank(bank);
        }

        // Caps the frame rate and restores normal game speed when the manager first wakes.
        Application.targetFrameRate = 60;
        Time.timeScale = 1;
        DontDestroyOnLoad(gameObject);
        
        // These components must be on the same GameObject. PlayerInventory and BlacksmithKnowledge
        // are used right after, so if either is missing Awake throws before any Lua function is
        // registered.
        this.AchievementTracker = this.GetComponent<AchievementTracker>();
        
        PlayerStats = GetComponent<PlayerStats>();
        PlayerInventory = GetComponent<PlayerInventoryManager>();
        BlacksmithKnowledge = GetComponent<BlacksmithManager>();
        InputStateTracker = GetComponent<InputStateTracker>();

        inputHandler = PlayerInput.GetPlayerByIndex(0);
        // The Saver base setup runs before the inventory and blacksmith data are initialised.
        base.Awake();
        PlayerInventory.Init();
        BlacksmithKnowledge.Init();

        // The lambdas are never run; they only pick out the MethodInfo to bind, so their dummy
        // arguments do not matter. Static methods and methods on this object are both registered
        // under the given Lua names.
        Lua.RegisterFunction("AllowTravel", this, SymbolExtensions.GetMethodInfo(() => TravelSign.AllowTravel(false)));
        Lua.RegisterFunction("ChangeScene", this,
            SymbolExtensions.GetMethodInfo(() => ChangeSceneLua(string.Empty, false)));
        Lua.RegisterFunction("SetLoadingFrom", this,
            SymbolExtensions.GetMethodInfo(() => SceneHandler.SetLoadingFrom(string.Empty)));
        Lua.RegisterFunction("DeleteQuest", this,
            SymbolExtensions.GetMethodInfo(() => DeleteQuest(string.Empty)));
        Lua.RegisterFunction("OpenTutorialWindow", this,
            SymbolExtensions.GetMethodInfo(() => TutorialManager.OpenTutorialWindow(string.Empty, null)));
        Lua.RegisterFunction("TestAchievement", this,
            SymbolExtensions.GetMethodInfo(() => TestAchievement()));
        Lua.RegisterFunction("UpgradeRenown", this,
            SymbolExtensions.GetMethodInfo(() => UpgradeRenown(0)));
        Lua.RegisterFunction("FOVCatchPlayer", this,
            SymbolExtensions.GetMethodInfo(() => FieldOfView.FOVCatchPlayer()));
        Lua.RegisterFunction("MetNPC", this,
            SymbolExtensions.GetMethodInfo(() => HasMetNPC(string.Empty)));
        Lua.RegisterFunction("CheckPlayerCart", this,
            SymbolExtensions.GetMethodInfo(() => PlayerPawn.CheckCart(string.Empty)));
        Lua.RegisterFunction("GetForgeLevel", this,
            SymbolExtensions.GetMethodInfo(() => PlayerVillageManager.GetForgeLevel()));
        Lua.RegisterFunction("Discovered", this,
            SymbolExtensions.GetMethodInfo(() => BlacksmithManager.HasDiscovered(string.Empty)));
        Lua.RegisterFunction("UnlockAllCodex", this,
            SymbolExtensions.GetMethodInfo(() => UnlockAllCodex(false)));
        Lua.RegisterFunction("AddFindingDrystanQuest", this,
            SymbolExtensions.GetMethodInfo(() => AddFindingDrystanQuest()));
        Lua.RegisterFunction("AddSnowyFieldQuest", this,
            SymbolExtensions.GetMethodInfo(() => AddSnowyFieldQuest()));
        Lua.RegisterFunction("MakeBuildingsFree", this,
            SymbolExtensions.GetMethodInfo(() => MakeBuildingsFree()));
        Lua.RegisterFunction("GetBuildingLevel", this,
            SymbolExtensions.GetMethodInfo(() => GetBuildingLevel(string.Empty)));

        Lua.RegisterFunction("DeliverOrder", this,
            SymbolExtensions.GetMethodInfo(() => CustomerDelivery.DeliverItem()));
        Lua.RegisterFunction("TriggerAchievement", this,
            SymbolExtensions.GetMethodInfo(() => TriggerAchievement(string.Empty)));

        Lua.RegisterFunction("UpdateGoodEpilogueAchievement", this,
            SymbolExtensions.GetMethodInfo(() => UpdateGoodEpilogueCount()));

        Lua.RegisterFunction("UpdateMiloAchievement", this,
            SymbolExtensions.GetMethodInfo(() => UpdateMiloAchievement()));

        Lua.RegisterFunction("UpdateOxAchievement", this,
            SymbolExtensions.GetMethodInfo(() => UpdateOxAchievement()));

        Lua.RegisterFunction("ResetAchievements", this,
            SymbolExtensions.GetMethodInfo(() => ResetAchievements()));
    }

    private void OnApplicationQuit()
    {
        // Unloads the same list of banks that Awake loaded.
        foreach (var bank in fmodBanks)
        {
            RuntimeManager.UnloadBank(bank);
        }
    }

    public override void OnDestroy()
    {
        // Settings are recorded before the Saver teardown, which depends on UIManager and its
        // pause menu still existing at this point.
        UIManager.Instance.PauseMenu.Settings.generalSettings.RecordSettingsData();
        base.OnDestroy();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Runs on both gaining and losing focus, so key states from before the switch are cleared
        // and keys do not stay pressed.
        InputSystem.ResetDevice(Keyboard.current);
    }

    private string lastRegisteredControlScheme;

    /// <summary>
    /// Acts only when the control scheme name changes. The field starts null, so the first non-null
    /// scheme triggers it. The cursor is shown only when the scheme name contains "Keyboard"; any
    /// other scheme hides and locks it.
    /// </summary>
    private void LateUpdate()
    {
        if (InputHandler != null && lastRegisteredControlScheme != InputHandler.currentControlScheme)
        {
            lastRegisteredControlScheme = InputHandler.currentControlScheme;
            bool deviceIsKeyboard = lastRegisteredControlScheme.Contains("Keyboard");
            ActivateMouse(deviceIsKeyboard);
        }
    }

    private void ActivateMouse(bool activate)
    {
        Cursor.visible = activate;
        // A visible cursor is free to move; a hidden one is locked.
        Cursor.lockState = activate ? CursorLockMode.None : CursorLockMode.Locked;
    }

    public void TestAchievement()
    {
        // Shows a popup with the localized title and a fixed line of text. It does not contact
        // Steam.
        UIManager.Instance.AchievementWindow.AddAchievementToShow(
            DialogueManager.GetLocalizedText("Quest_Completed_Text"), "Testing is life!");
    }

    #region Lua Functions

    public void UpgradeRenown(double level)
    {
        // The cast truncates and the clamp bounds the result. For example, 3.7 becomes level 3, -2
        // becomes 0, and anything above MaxLevel becomes MaxLevel.
        this.PlayerStats.CurrentLevel = Mathf.Clamp((int) level, 0, PlayerStats.MaxLevel);
    }

    public void MakeBuildingsFree()
    {
        // In the editor the method returns without changes, so the upgrade objects it would
        // overwrite stay as they are.
        if (Application.isEditor)
        {
            Debug.LogWarning("Canceling making buildings free to not override assets");
            return;
        }

        // Every building upgrade gets an empty MaterialCost and an empty required condition. These
        // are shared objects, so the change holds for every later lookup.
        foreach (var buildingUpgrade in BlacksmithManager.AllBuildingUpgradeInGame)
        {
            buildingUpgrade.upgradeCost = new MaterialCost();
            buildingUpgrade.requiredCondition = "";
        }
    }

    public void UnlockAllCodex(bool value)
    {
        // true marks every item discovered and false clears them all. Because reset is true, the
        // saved discovered list is never reapplied afterwards.
        Instance.StartCoroutine(SetDiscoveredStatusOfItems(value, true));
    }

    public bool HasMetNPC(string n)
    {
        return BlacksmithKnowledge.MetNPC(n);
    }

    public int GetBuildingLevel(string buildingName)
    {
        // Matches the object name exactly and takes the first match.
        var buildingObject = BlacksmithManager.AllBuildingsInGame
            .FirstOrDefault(x => x.name == buildingName);
        if (buildingObject == null)
        {
            Debug.Log(buildingName + " doesn't exist in the Blacksmith Manager building list");
            // A missing building reports level 0, the same value a real building at level 0 would
            // return.
            return 0;
        }

        return PlayerVillageManager.GetExtraBuildingLevel(buildingObject);
    }

    public void ChangeSceneLua(string sceneToLoad, bool blockAnimation)
    {
        // The flag is set before the load starts so the loading screen reads the new value.
        LoadingScreenAnimation.BlockAnimation = blockAnimation;
        SceneHandler.Load(sceneToLoad);
    }

    public Quest findingDrystanQuest;

    public void AddFindingDrystanQuest()
    {
        // Gives the quest asset to the quester with an empty ID. It then copies the asset's giver
        // ID to the returned instance, and copies the giver tags only when that ID is set.
        var quest = QuestMachine.GiveQuestToQuester(findingDrystanQuest, "");
        quest.questGiverID = findingDrystanQuest.questGiverID;
        if (!StringField.IsNullOrEmpty(findingDrystanQuest.questGiverID))
        {
            quest.tagDictionary.SetTag("{QUESTGIVERID}", findingDrystanQuest.questGiverID);
            quest.tagDictionary.SetTag("{QUESTGIVER}",
                findingDrystanQuest.tagDictionary.GetTagValue("{QUESTGIVER}", string.Empty));
        }
    }

    public Quest snowyFieldQuest;

    public void AddSnowyFieldQuest()
    {
        // Same steps as AddFindingDrystanQuest, applied to the snowy field quest asset.
        var quest = QuestMachine.GiveQuestToQuester(snowyFieldQuest, "");
        quest.questGiverID = snowyFieldQuest.questGiverID;

        if (!StringField.IsNullOrEmpty(snowyFieldQuest.questGiverID))
        {
            quest.tagDictionary.SetTag("{QUESTGIVERID}", snowyFieldQuest.questGiverID);
            quest.tagDictionary.SetTag("{QUESTGIVER}",
                snowyFieldQuest.tagDictionary.GetTagValue("{QUESTGIVER}", string.Empty));
        }
    }

    #endregion

    #region Time Functions

    /// <summary>
    /// Example with 7 days per week, 4 weeks per month and 12 months per year: day 6 becomes 7,
    /// which rolls to 0 and makes week 4. Since 4 % 4 == 0, the month increases. When months reach
    /// 12, the year increases and both months and weeks reset to 0. Weeks are never reset per
    /// month, so the modulo detects month ends.
    /// </summary>
    public void IncreaseDaysCount()
    {
        ++daysCount;
        if (daysCount >= TimeManager.Instance.daysPerWeek)
        {
            weeksCount++;
            daysCount = 0;
            if (weeksCount % TimeManager.Instance.weeksPerMonths != 0) return;
            monthsCount++;
            if (monthsCount < TimeManager.Instance.monthsPerYear) return;
            yearsCount++;
            monthsCount = 0;
            weeksCount = 0;
        }
    }

    #endregion

    public void RecordGameInfo()
    {
        // Play time is accumulated. Only the time since sessionStartTime is added, and the
        // sessionStartTime assignment below moves the start forward. This means repeated saves in
        // one session never count the same seconds twice.
        var sessionTime = Time.unscaledTime - sessionStartTime;
        e_data.playTime += sessionTime; // Accumulated
        e_data.savedScene = GetSceneToSave();
        // With no tile before camp, the previously saved biome is kept.
        if (MapManager.TileBeforeCamp != null)
        {
            e_data.savedCampBiome = MapManager.TilesData[MapManager.TileBeforeCamp].tileBiome.ToString();
        }

        // Discovered items are stored as database indexes, each followed by ';', for example
        // "0;4;17;". The string is rebuilt from empty on every call.
        var foundItems = BlacksmithManager.ItemsDatabase.Items.Where(x => x.Discovered).ToArray();
        e_data.encodedDiscoveredItems = "";
        foreach (var item in foundItems)
        {
            e_data.encodedDiscoveredItems +=
                BlacksmithManager.ItemsDatabase.LookupIndex(item) + ";";
        }

        sessionStartTime = Time.unscaledTime;

        #region Renown & Skills

        e_data.renownLevel = PlayerStats.CurrentLevel;
        e_data.currentRenownPoints = PlayerStats.CurrentXP;

        // Each skill is written as its enum number, ':', its level and '-', for example
        // "2:3-1:1-". SetDiscoveredStatusOfItems and StartGame parse these formats back.
        e_data.encodedSkillLevels = "";
        if (PlayerStats.AcquiredSkills != null)
        {
            foreach (var s in PlayerStats.AcquiredSkills)
            {
                e_data.encodedSkillLevels += (int) s.Key + ":" + s.Value + "-";
            }
        }

        e_data.encodedSmelterIn = "";
        // Smelter slots are saved only when they hold an item with a positive quantity, in the
        // form name:quantity:quality:enchanted. The bool is written as "True" or "False", which
        // bool.Parse accepts on load.
        if (BlacksmithManager.ItemInSmelter != null && BlacksmithManager.ItemInSmelter.itemSO != null &&
            BlacksmithManager.ItemInSmelter.stackQuantity > 0)
        {
            e_data.encodedSmelterIn = BlacksmithManager.ItemInSmelter.itemSO.name + ":" +
                                      BlacksmithManager.ItemInSmelter.stackQuantity + ":" +
                                      BlacksmithManager.ItemInSmelter.qualityIndex + ":" +
                                      BlacksmithManager.ItemInSmelter.enchanted;
        }

        e_data.encodedSmelterOut = "";
        if (BlacksmithManager.ItemOutSmelter != null && BlacksmithManager.ItemOutSmelter.itemSO != null &&
            BlacksmithManager.ItemOutSmelter.stackQuantity > 0)
        {
            e_data.encodedSmelterOut = BlacksmithManager.ItemOutSmelter.itemSO.name + ":" +
                                       BlacksmithManager.ItemOutSmelter.stackQuantity + ":" +
                                       BlacksmithManager.ItemOutSmelter.qualityIndex + ":" +
                                       BlacksmithManager.ItemOutSmelter.enchanted;
        }

        #endregion

        // Inventory contents are saved by PlayerInventory itself, not in the fields above.
        PlayerInventory.SaveInventoryData();
        Debug.Log("Session time: " + sessionTime + " - Total: " + e_data.playTime);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||. The Sorrow Valley camp is chosen when the last safe
    /// location is set and equals the Sorrow Valley entrance, or when SurviveSorrowValley is active
    /// and its "Take Boat Home" node is not yet True. Credits scenes always save as the village.
    /// </summary>
    public static string GetSceneToSave()
    {
        string sceneStr;
        if (SceneHandler.GetCurrentScene().name.Contains("Credits"))
        {
            sceneStr = SceneHandler.Scene.PlayerVillage.ToString();
        }
        // A zero location means neither was set (the village clears LastSafeMapLocation), not that they match.
        else if (PlayerCampManager.LastSafeMapLocation != Vector3Int.zero && PlayerCampManager.LastSafeMapLocation == SorrowValleyCampManager.LastSorrowValleyCampEntrance ||
                 ((QuestMachine.GetQuestState("SurviveSorrowValley") == PixelCrushers.QuestMachine.QuestState.Active) &&
                  (QuestMachine.GetQuestNodeState("SurviveSorrowValley", "Take Boat Home") != PixelCrushers.QuestMachine.QuestNodeState.True)))
        {
            sceneStr = SceneHandler.Scene.Zone6_SorrowValleyCamp.ToString();
        }
        else
        {
            // The camp is chosen if either a safe map location or a tile before camp is recorded;
            // otherwise the village is chosen.
            sceneStr = (PlayerCampManager.LastSafeMapLocation != Vector3Int.zero || MapManager.TileBeforeCamp != null)
                ? SceneHandler.Scene.PlayerCamp.ToString()
                : SceneHandler.Scene.PlayerVillage.ToString();
        }

        return sceneStr;
    }

    public void StartGame(EssentialData withData)
    {
        // The data is stored even when it is null, but a null value applies nothing.
        e_data = withData;

        if (e_data == null)
        {
            return;
        }

        // Load base data
        DialogueLua.SetVariable("PlayerName", e_data.playerName);

        // Set actor name
        DialogueLua.SetActorField("PLAYER", "Display Name", e_data.playerName);

        // Renown & Skills
        PlayerStats.CurrentLevel = e_data.renownLevel;
        PlayerStats.CurrentXP = e_data.currentRenownPoints;

        DayOfLastMinigame = e_data.dayOfLastMinigame;
        DayOfLastOrder = e_data.dayOfLastOrder;

        // Skills are rebuilt from scratch. The trailing '-' leaves an empty last entry, which is
        // skipped. Numeric text parses straight to the enum value. If a skill appears twice, the
        // first level is kept.
        PlayerStats.AcquiredSkills = new Dictionary<PlayerStats.SkillType, int>();
        if (!string.IsNullOrEmpty(e_data.encodedSkillLevels))
        {
            var skillsArr = e_data.encodedSkillLevels.Split("-");
            foreach (var skillStr in skillsArr)
            {
                if (string.IsNullOrEmpty(skillStr)) continue;
                var nameAndLevel = skillStr.Split(":");
                Enum.TryParse(nameAndLevel[0], out PlayerStats.SkillType skillType);
                var level = int.Parse(nameAndLevel[1]);
                if (PlayerStats.AcquiredSkills.ContainsKey(skillType))
                {
                    Debug.Log("Already added skill to dictionary " + skillType);
                    continue;
                }

                PlayerStats.AcquiredSkills.Add(skillType, level);
            }
        }

        // Smelter
        if (!string.IsNullOrEmpty(e_data.encodedSmelterIn))
        {
            var itemInSmith = e_data.encodedSmelterIn.Split(":");
            // Fields are read in the order RecordGameInfo wrote them: name, quantity, quality,
            // then enchanted.
            BlacksmithManager.ItemInSmelter = new ItemObject(
                PlayerInventoryManager.GetItemFromName(itemInSmith[0]),
                int.Parse(itemInSmith[1]),
                int.Parse(itemInSmith[2]),
                -1f,
                bool.Parse(itemInSmith[3])
            );
        }

        if (!string.IsNullOrEmpty(e_data.encodedSmelterOut))
        {
            var itemInSmith = e_data.encodedSmelterOut.Split(":");
            BlacksmithManager.ItemOutSmelter = new ItemObject(
                PlayerInventoryManager.GetItemFromName(itemInSmith[0]),
                int.Parse(itemInSmith[1]),
                int.Parse(itemInSmith[2]),
                -1f,
                bool.Parse(itemInSmith[3])
            );
        }

        // Smelting resumes only after both slots are restored, and only when the input slot holds
        // a positive quantity.
        if (BlacksmithManager.ItemInSmelter != null && BlacksmithManager.ItemInSmelter.itemSO != null &&
            BlacksmithManager.ItemInSmelter.stackQuantity > 0)
        {
            BlacksmithManager.StartNextSmelting();
        }

        // Inventory 
        PlayerInventory.WriteInventoryData();
        // These coroutines run on the singleton. SetDiscoveredStatusOfItems first clears every
        // item and then marks the encoded indexes from e_data.
        Instance.StartCoroutine(PlayerInventory.WriteCollectorData());

        // Set items as found
        Instance.StartCoroutine(SetDiscoveredStatusOfItems());
    }

    #region Saving

    /// <summary>
    /// Called by the save system. It adds name, time of day, calendar and met NPCs, then serializes
    /// all of e_data. Play time, scene, skills and smelter values are whatever the last
    /// RecordGameInfo call stored.
    /// </summary>
    public override string RecordData()
    {
        e_data.playerName = DialogueLua.GetVariable("PlayerName").asString;
        e_data.timeOfDay = TimeManager.Instance.TimeOfDay;
        e_data.currentDay = daysCount;
        e_data.currentWeek = weeksCount;
        e_data.currentMonth = monthsCount;
        e_data.currentYear = yearsCount;

        e_data.npcsMet = BlacksmithKnowledge.NPCsMet;
        return SaveSystem.Serialize(e_data);
    }

    public override void ApplyData(string s)
    {
        // Refreshes the input handler before loading.
        InputHandler = PlayerInput.GetPlayerByIndex(0);

        // The current e_data is passed to Deserialize as the existing object. A null result leaves
        // all state unchanged.
        var loadedData = SaveSystem.Deserialize(s, e_data);
        if (loadedData == null)
        {
            return;
        }

        e_data = loadedData;

        // Only calendar, timing and NPC fields are applied here; skills, smelter, inventory and
        // discovered items are applied in StartGame.
        TimeManager.Instance.SetTimeOfDay(e_data.timeOfDay);
        daysCount = e_data.currentDay;
        weeksCount = e_data.currentWeek;
        monthsCount = e_data.currentMonth;
        yearsCount = e_data.currentYear;

        DayOfLastMinigame = e_data.dayOfLastMinigame;
        DayOfLastOrder = e_data.dayOfLastOrder;

        LastCampBiome = e_data.savedCampBiome;

        BlacksmithKnowledge.NPCsMet = e_data.npcsMet;
    }


    /// <summary>
    /// Static, so it must be started on a MonoBehaviour; callers use Instance.StartCoroutine. It
    /// yields every 20 items to spread the work over frames. Pass one sets every item to setTo.
    /// Pass two, run only when both flags are false and a list exists, marks the encoded indexes as
    /// discovered. For example, "0;4;17;" marks items 0, 4 and 17, and the empty entry after the
    /// last ';' is skipped.
    /// </summary>
    public static IEnumerator SetDiscoveredStatusOfItems(bool setTo = false, bool reset = false)
    {
        // Captured when the coroutine starts, which StartCoroutine does immediately up to the
        // first yield.
        var data = Instance.e_data;

        for (var i = 0; i < BlacksmithManager.ItemsDatabase.Items.Count; i++)
        {
            BlacksmithManager.ItemsDatabase.Items[i].Discovered = setTo;
            if (i != 0 && i % 20 == 0)
            {
                yield return null;
            }
        }

        if (reset || setTo || string.IsNullOrEmpty(data.encodedDiscoveredItems))
        {
            yield break;
        }

        var splitEncodedItems = data.encodedDiscoveredItems.Split(";");
        for (var i = 0; i < splitEncodedItems.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(splitEncodedItems[i]))
            {
                continue;
            }

            BlacksmithManager.ItemsDatabase.LookupItem(int.Parse(splitEncodedItems[i])).Discovered = true;
            if (i != 0 && i % 20 == 0)
            {
                yield return null;
            }
        }
    }

    #endregion

    public override void OnRestartGame()
    {
        // The grid is recreated as rows by columns: y by x of InventoryGridSize.
        PlayerInventory.ItemsInInventory = new List<ItemObject>();
        PlayerInventory.PlayerInventoryGrid =
            new ItemSlot[(int) PlayerInventory.InventoryGridSize.y, (int) PlayerInventory.InventoryGridSize.x];
        // Coins are cleared by subtracting the current amount.
        PlayerInventory.SimpleChangeCoinAmount(-PlayerInventory.CoinAmount);
        PlayerStats.ResetStatus();
        PlayerStats.AcquiredSkills = new Dictionary<PlayerStats.SkillType, int>();
        PlayerStats.CurrentLevel = 0;
        PlayerStats.CurrentXP = 0;
        Mailbox.MailQueue = new Queue<ItemQuantityCombo>();
        PlayerStats.SetEnergyPercentage(1, animateUI: false);
        PlayerStats.SetMaxEnergy(100);
        // reset is true because e_data is replaced only later in this method. The coroutine
        // captures the old data on start, and the flag keeps it from reapplying the old discovered
        // list.
        Instance.StartCoroutine(SetDiscoveredStatusOfItems(reset: true));
        // A restarted game begins with these three NPCs already met, in the same ';'-separated
        // form as NPCsMet.
        BlacksmithKnowledge.NPCsMet = "gilly;wade;stern;";
        LastCampBiome = "";

        TutorialManager.ResetTutorials();
        e_data = new EssentialData();
    }

    public void ResetLoadingFrom()
    {
        // A CLIFFHANGER origin is kept; any other origin returns to DEFAULT.
        if (SceneHandler.loadingFrom == SceneHandler.LoadingFrom.CLIFFHANGER)
        {
            return;
        }

        SceneHandler.loadingFrom = SceneHandler.LoadingFrom.DEFAULT;
    }

    public void DeleteQuest(string questID)
    {
        // Does nothing unless a PlayerController or a MapManager exists. When only the map is
        // present, the journal is taken from PlayerPawn.Instance.
        if (PlayerController.Instance == null && MapManager.Instance == null)
        {
            return;
        }

        var questJournal = PlayerController.Instance == null
            ? PlayerPawn.Instance.GetComponent<QuestJournal>()
            : PlayerController.Instance.QuestJournal;
        var questToDelete = QuestMachine.GetQuestInstance(questID);
        questJournal.DeleteQuest(questToDelete);
    }

    public void TriggerAchievement(string achievementID)
    {
        // The debug log runs whether or not Steam is available; the achievement is sent only when
        // the Steam client is valid.
        if(Instance.DebugMode) Debug.Log("Triggering achievement: " + achievementID);
        if (SteamClient.IsValid)
        {
            SteamworksHandler.TriggerAchievement(achievementID);
        }
    }

    private void ResetAchievements()
    {
        // Unlike TriggerAchievement, this does not check whether the Steam client is valid.
        SteamworksHandler.ResetAchievements();
    }

    private void UpdateGoodEpilogueCount()
    {
        // These three wrappers are private but still reachable from dialogue through their Lua
        // registrations in Awake.
        this.AchievementTracker.UpdateGoodEpilogueCount();
    }

    private void UpdateMiloAchievement()
    {
        this.AchievementTracker.UpdateMiloAchievement();
    }

    private void UpdateOxAchievement()
    {
        this.AchievementTracker.UpdateOxAchievement();
    }

    
    /// <summary>
    /// Read in TriggerAchievement to decide whether to log achievement IDs.
    /// </summary>
    [Header("For Debug")]
    [Tooltip("Check if you want debug messages to appear. Unchecked by default")]
    public bool DebugMode;
}
