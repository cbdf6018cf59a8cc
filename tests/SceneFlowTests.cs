// Group D, jobs 18–20: the day's end save, a scene change with the new scene's restore, the resume point.
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using static SceneBuilder;
using From = SceneHandler.LoadingFrom;

public class SceneFlowTests : GameFixture
{
    public SceneFlowTests()
    {
        // Statics a new process starts with.
        SceneHandler.loadingFrom = From.DEFAULT;
        PassOutSystem.PassingOut = false;
        PlayerCampManager.LastSafeMapLocation = SorrowValleyCampManager.LastSorrowValleyCampEntrance = Vector3Int.zero;
        MapManager.TileBeforeCamp = null;
        DailyRecap.Recap.Clear();
        Boot();
        // Each in-game scene holds the player and the recap's rows; the village a chest; the camps their manager and chest.
        StandIn.BuildScene = n =>
        {
            Build(n);
            if (n == "StartMenu") return;
            Scenes.Player();
            Scenes.RecapRows();
            if (n == "PlayerVillage") Chest("Village Chest");
            if (n == "PlayerCamp") Camp<PlayerCampManager>();
            if (n == "Zone6_SorrowValleyCamp") Camp<SorrowValleyCampManager>();
        };
        StandIn.Frame(3);
    }

    static void Go(string scene)
    {
        SceneHandler.Load(scene);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == scene));
        StandIn.RunSeconds(1);
    }

    static void Chest(string name)
    {
        var c = Root(name);
        c.AddComponent<CallSaveMethodsOnEvent>();
        c.AddComponent<SecondaryStorage>();
        c.SetActive(true);
    }

    // The camp: biomes, tent, bed, entrance cutscenes (5 s timelines the manager plays), upgrades, and its chest.
    static void Camp<T>() where T : PlayerCampManager
    {
        var go = Root("Camp");
        var m = go.AddComponent<T>();
        var biomes = Set(m, "biomesParent", UI<RectTransform>(go, "Biomes"));
        foreach (var b in new[] { "FOREST", "SNOW" }) UI<RectTransform>(biomes.gameObject, b);
        Fill(m, 0);
        foreach (var d in go.GetComponentsInChildren<PlayableDirector>(true))
        {
            var t = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            t.fixedDuration = 5;
            d.playOnAwake = false;
            d.playableAsset = t;
        }
        ((AIUsable)Get(m, "campBed")).transform.position = new Vector3(2, 0, 0);
        Chest("Camp Chest");
        go.SetActive(true);
    }

    static SecondaryStorage VillageChest => Object.FindObjectOfType<SecondaryStorage>();
    static PlayState Entrance(string field) => ((PlayableDirector)Get(Object.FindObjectOfType<PlayerCampManager>(), field)).state;
    static EssentialData Saved => SaveSystem.Deserialize<EssentialData>(SaveSystem.storer.RetrieveSavedGameData(0).GetData("ESSENTIAL_DATA"));

    // Main interact skips the recap's count, then closes it.
    static void CloseRecap()
    {
        StandIn.Tap("<Keyboard>/e");
        StandIn.Tap("<Keyboard>/e");
    }

    [Fact] // Job 18
    public void ClosingTheDailyRecapSavesEverySaverToTheSlot()
    {
        Go("PlayerVillage");
        DialogueLua.SetVariable("PlayerName", "Ada");
        var ingot = It("Resource_Iron_Ingot");
        VillageChest.ItemsInside.Add(new ItemObject(ingot, 3));
        ingot.Discovered = true;
        // As the bed's sleep ends: a new day, then the recap.
        GameManager.Instance.IncreaseDaysCount();
        var recap = UIManager.Instance.DailyRecap;
        recap.OpenUI();
        StandIn.RunSeconds(1);

        // The recap can't be cancelled: Escape leaves it open, nothing saved.
        StandIn.Tap("<Keyboard>/escape");
        Assert.True(recap.gameObject.activeSelf);
        Assert.False(SaveSystem.HasSavedGameInSlot(0));

        CloseRecap();
        StandIn.RunSeconds(4);
        Assert.False(recap.gameObject.activeSelf);
        var saved = SaveSystem.storer.RetrieveSavedGameData(0);
        Assert.All(Object.FindObjectsOfType<Saver>(), s => Assert.NotNull(saved.GetData(s.key)));
        Assert.Contains("\"Resource_Iron_Ingot\"", saved.GetData("Village Chest"));
        var e = Saved;
        Assert.Equal(("PlayerVillage", "Ada", 1), (e.savedScene, e.playerName, e.currentDay));
        Assert.Equal(BlacksmithManager.ItemsDatabase.LookupIndex(ingot) + ";", e.encodedDiscoveredItems);
        // The next day starts: recap cleared, energy full, the player up.
        Assert.Empty(DailyRecap.Recap);
        Assert.InRange(GameManager.Instance.PlayerStats.Energy.CurrentEnergy, 99, 100);
        Assert.False(CameraManager.Instance.SavingFeedback.activeSelf);
        Assert.False(PlayerController.Instance.Animator.GetBool("IsSleeping"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Theory] // Job 19
    [InlineData(From.DEFAULT)]
    [InlineData(From.LOADGAME)]
    public void ASceneChangeCarriesTheSaversDataAndSetsUpTheSceneByArrival(From way)
    {
        Go("PlayerVillage");
        VillageChest.ItemsInside.Add(new ItemObject(It("Resource_Iron_Ingot"), 3));
        TimeManager.Instance.SetTimeOfDay(15);
        SceneHandler.loadingFrom = way;
        Go("PlayerCamp");

        var player = PlayerController.Instance;
        if (way == From.LOADGAME)
        {
            // Woken in the camp bed, no entrance cutscene.
            Assert.Equal(2, player.transform.position.x);
            Assert.True(player.Animator.GetBool("InstantSleep"));
            Assert.False(player.Animator.GetBool("IsSleeping"));
            Assert.Equal(PlayState.Paused, Entrance("normalEntrance"));
        }
        else Assert.Equal(PlayState.Playing, Entrance("normalEntrance"));
        Assert.Equal(PlayState.Paused, Entrance("passOutEntrance"));
        // No map data: the last camp biome, FOREST at first.
        Assert.True(GameObject.Find("Camp").transform.Find("Biomes/FOREST").gameObject.activeSelf);
        Assert.False(GameObject.Find("Camp").transform.Find("Biomes/SNOW").gameObject.activeSelf);
        Assert.Equal(From.DEFAULT, SceneHandler.loadingFrom);
        Assert.True(WorldUIManager.Instance.AllowAlerts);
        Assert.InRange(TimeManager.Instance.TimeOfDay, 15, 15.1f);

        Go("PlayerVillage");
        Assert.Equal(3, VillageChest.ItemsInside.Single().stackQuantity);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact] // Job 20
    public void TheResumePointIsTheVillageTheCampOrTheSorrowValleyCamp()
    {
        // Nothing out on the map: the village (two unset locations don't mean being at the Sorrow Valley camp).
        Assert.Equal("PlayerVillage", GameManager.GetSceneToSave());
        // Out on the map, the last safe tile is remembered (as MapManager.VisitTile does): the camp.
        PlayerCampManager.LastSafeMapLocation = new Vector3Int(5, 3, 0);
        Assert.Equal("PlayerCamp", GameManager.GetSceneToSave());
        // Arriving at the Sorrow Valley camp (no map data saved yet) makes the maze start its entrance.
        Go("Zone6_SorrowValleyCamp");
        Assert.Equal(SorrowValleyCampManager.RitualStartPosMaze, PlayerCampManager.LastSafeMapLocation);
        Assert.Equal("Zone6_SorrowValleyCamp", GameManager.GetSceneToSave());
        // The credits are never a resume point.
        Go("Credits");
        Assert.Equal("PlayerVillage", GameManager.GetSceneToSave());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact] // Jobs 18–20 on a day ended by passing out
    public void PassingOutAwayFromCampSavesThenWakesAtTheCampWithThePenalty()
    {
        Go("Zone1_Bridge");
        PlayerCampManager.LastSafeMapLocation = new Vector3Int(5, 3, 0);
        var inventory = GameManager.Instance.PlayerInventory;
        inventory.SimpleChangeCoinAmount(120);
        GameManager.Instance.PlayerStats.SpendEnergy(100);
        var recap = UIManager.Instance.DailyRecap;
        Assert.True(StandIn.RunUntil(() => recap.gameObject.activeSelf && recap.PerformedSetup(), 900));
        CloseRecap();
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerCamp", 900));
        StandIn.RunSeconds(4);

        Assert.Equal("PlayerCamp", Saved.savedScene);
        Assert.Equal(PlayState.Playing, Entrance("passOutEntrance"));
        Assert.Equal(4.625f, PlayerController.Instance.transform.position.x);
        // A day of maluses; 10 % of the coins, 12, lessened by the money malus to 11.
        Assert.Equal(new[] { -1, -1, -1 }, new[] { PlayerStats.StatusEffect.Money, PlayerStats.StatusEffect.Energy, PlayerStats.StatusEffect.CraftQuality }.Select(s => PlayerStats.ActiveStatuses[s]));
        Assert.Equal(109, inventory.CoinAmount);
        Assert.False(PassOutSystem.PassingOut);
        Assert.Equal(From.DEFAULT, SceneHandler.loadingFrom);
        Assert.Empty(StandIn.Exceptions);
    }
}
