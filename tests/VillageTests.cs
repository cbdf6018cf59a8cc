// Group I, jobs 49–56: construction, cart upgrades, sleep, the daily recap and level-up, energy, passing out, day and night, achievements.
using System;
using System.Linq;
using Cinemachine;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using static SceneBuilder;
using From = SceneHandler.LoadingFrom;

public class VillageTests : GameFixture
{
    public VillageTests()
    {
        Boot();
        // Each in-game scene holds the player and the recap's rows; the village its own objects.
        StandIn.BuildScene = n =>
        {
            Build(n);
            if (n == "StartMenu") return;
            Scenes.Player(go => go.GetComponent<SpriteRenderer>().sortingLayerName = "Outside");
            Scenes.RecapRows();
            if (n == "PlayerVillage") Scenes.Village();
            else Scenes.MainCamera();
        };
        StandIn.Frame(3);
    }

    static PlayerVillageManager Village => PlayerVillageManager.Village;

    static void Go(string scene, From way = From.DEFAULT)
    {
        SceneHandler.loadingFrom = way;
        SceneHandler.Load(scene);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == scene));
        StandIn.RunSeconds(1);
    }

    // The architect table's window as the scene holds it: one branch per building (title, then its level buttons), the scroll's
    // arrows and boundaries, the cost slot prefab and the confirm explosion.
    static void UpgradeTree()
    {
        var ui = UIManager.Instance.VillageUpgradeUI;
        var tree = (ScrollRect)Get(ui, "skillTreeParent");
        tree.content = UI<RectTransform>(tree.gameObject, "Content");
        Set(ui, "buildingTitles", new[] { "1_Player_House", "2_Forge" }.Select(b =>
        {
            var branch = UI<RectTransform>(tree.content.gameObject, b);
            var title = UI<RectTransform>(branch.gameObject, "Title");
            UI<TMPro.TextMeshProUGUI>(title.gameObject, "Text");
            foreach (var u in Resources.LoadAll<BuildingUpgrade>("Building Upgrades").Where(u => u.building.name == b))
            {
                var button = UI<BuildingsTreeButton>(branch.gameObject, u.name);
                button.gameObject.AddComponent<WTIHScroll>();
                Set(button, "linkedBuildingUpgrade", u);
                Fill(button, 1);
                UnityEngine.Object.DestroyImmediate(((Component)Get(button, "alternatePathButton")).gameObject); // no other path
            }
            return (Transform)title;
        }).ToArray());
        Set(ui, "arrows", Enumerable.Range(0, 4).Select(i => UI<RectTransform>(ui.gameObject, "Arrow " + i).gameObject).ToArray());
        Set(ui, "boundaries", Enumerable.Range(0, 4).Select(i => (Transform)UI<RectTransform>(ui.gameObject, "Boundary " + i)).ToArray());
        Fill(((GameObject)Get(ui, "itemSlotPrefab")).AddComponent<ItemNeededSlot>(), 0);
        var boom = (GameObject)Get(ui, "confirmExplosionVFX");
        Fill(boom.AddComponent<UIConfirmExplosion>(), 0);
    }

    // The cart upgrade window's buttons (one per upgrade, named as it), its cost slot prefab and confirm explosion.
    static void CartTree()
    {
        var ui = UIManager.Instance.CartUpgradeUI;
        var parent = (Transform)Get(ui, "skillsParent");
        foreach (var u in Resources.LoadAll<CartUpgrade>("Cart Upgrades"))
        {
            var b = UI<CartUpgradeButton>(parent.gameObject, u.name);
            Set(b, "linkedCartUpgrade", u);
            Fill(b, 0);
        }
        Fill(((GameObject)Get(ui, "itemNeededPrefab")).AddComponent<ItemNeededSlot>(), 0);
        Fill(((GameObject)Get(ui, "confirmExplosionVFX")).AddComponent<UIConfirmExplosion>(), 0);
    }

    // The modal window's three choice buttons.
    static Transform Footer() => ((GameObject)Get(UIManager.Instance.ModalWindow, "footer")).transform;

    // The level-up window's three skill buttons, each with its label and icon.
    static Button[] SkillButtons()
    {
        var ui = UIManager.Instance.LevelUpUI;
        return Set(ui, "skillButtons", Enumerable.Range(0, 3).Select(i =>
        {
            var b = UI<Button>(ui.gameObject, "Skill " + i);
            UI<TMPro.TextMeshProUGUI>(b.gameObject, "Text");
            UI<Image>(b.gameObject, "Icon");
            return b;
        }).ToArray());
    }

    static string Text(object owner, string field) => ((TMPro.TextMeshProUGUI)Get(owner, field)).text;
    static string Line => DialogueManager.dialogueUI.conversationUIElements.defaultNPCSubtitlePanel.subtitleText.text;
    static EssentialData Saved => SaveSystem.Deserialize<EssentialData>(SaveSystem.storer.RetrieveSavedGameData(0).GetData("ESSENTIAL_DATA"));
    static DailyRecap Recap => UIManager.Instance.DailyRecap;
    static Animator PlayerAnimator => PlayerController.Instance.Animator;

    // Holds the main interaction on a window's selected button until its fill completes.
    static void Hold(string button, float seconds = 2.5f)
    {
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(GameObject.Find(button));
        StandIn.Press("<Keyboard>/e");
        StandIn.RunSeconds(seconds);
        StandIn.Release("<Keyboard>/e");
        StandIn.Frame();
    }

    // Main interact skips the recap's count, then closes it.
    static void CloseRecap()
    {
        Assert.True(StandIn.RunUntil(() => Recap.gameObject.activeSelf && Recap.PerformedSetup(), 900), string.Join("\n", StandIn.Exceptions));
        StandIn.Tap("<Keyboard>/e");
        StandIn.Tap("<Keyboard>/e");
    }

    [Fact] // Job 21: the camera follows the player across the village, inside the village's camera bounds
    public void ThePlayerWalksFromTheHouseToTheForgeAndBackWithTheCamera()
    {
        Go("PlayerVillage");
        StandIn.RunSeconds(3);
        var player = PlayerController.Instance;
        player.Animator.Play("IDLE");
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        var cam = Camera.main.transform;
        var doors = Village.Zones.Select(z => z.GetComponentInChildren<BuildingLocation>(true)).ToArray();
        float halfView = 5 * 16 / 9f, leftStop = -1 + halfView; // the camera stops at the bounds' left edge plus half the view's width
        void Walk(string key, Func<bool> until) { StandIn.Press(key); Assert.True(StandIn.RunUntil(until, 1800)); StandIn.Release(key); StandIn.Frame(); }

        // Left of the house the bounds hold the camera, and the player stops at the screen's edge.
        StandIn.Press("<Keyboard>/a");
        StandIn.RunSeconds(2);
        StandIn.Release("<Keyboard>/a");
        Assert.Equal(leftStop, cam.position.x, 2);
        Assert.Equal(cam.position.x - halfView, player.Collider2D.bounds.min.x, 1);
        // Right to the forge's door, the camera keeping the player at its centre, and in.
        Walk("<Keyboard>/d", () => player.TargetInteract == doors[1].entrance.interactable);
        Assert.Equal(player.transform.position.x, cam.position.x, 2);
        StandIn.Tap("<Keyboard>/e");
        Assert.True(StandIn.RunUntil(() => player.LocatedIn == doors[1] && player.CharacterState == CharacterController2D.State.NORMAL));
        // Out again and back left to the house's door.
        StandIn.Tap("<Keyboard>/e");
        Assert.True(StandIn.RunUntil(() => player.LocatedIn == null && player.CharacterState == CharacterController2D.State.NORMAL));
        Walk("<Keyboard>/a", () => player.TargetInteract == doors[0].entrance.interactable);
        Assert.Equal(leftStop, cam.position.x, 2);
        NoErrors();
    }

    [Fact] // Job 49
    public void TheArchitectTableBuildsTheNextLevelWithItsMaterialsAndCoins()
    {
        Go("PlayerVillage");
        UpgradeTree();
        Inv.SimpleChangeCoinAmount(200);
        Inv.AddItemToPlayerInventory(It("Resource_Wood"), 12, 0);
        Inv.AddItemToPlayerInventory(It("Resource_Iron_Ingot"), 4, 0);
        DialogueManager.StartConversation("Drystan_Forge");
        Assert.Equal("This old forge needs work. Go see the architect table.", Line);
        DialogueManager.StopConversation();
        StandIn.Frame();
        UnityEngine.Object.FindObjectOfType<ArchitectTable>().OnInteract();
        StandIn.RunSeconds(1);
        var ui = UIManager.Instance.VillageUpgradeUI;
        // Forge II wants 150 coins, 10 wood and 5 ingots: one ingot short, holding builds nothing; with it, it is built.
        Hold("2_Forge_2");
        Assert.Equal((1, 200), (Village.Zones[1].BuildingLevel, Inv.CoinAmount));
        Inv.AddItemToPlayerInventory(It("Resource_Iron_Ingot"), 1, 0);
        Hold("2_Forge_2");
        Assert.Equal("Forge II", Text(ui, "pageTitle"));
        Assert.Equal(2, Village.Zones[1].BuildingLevel);
        StandIn.RunSeconds(16);
        Assert.Equal((50, 2, 0), (Inv.CoinAmount, Inv.CheckInventoryForItem(It("Resource_Wood")), Inv.CheckInventoryForItem(It("Resource_Iron_Ingot"))));
        Assert.Equal("2_Forge_Level_2", ((Elendow.SpritedowAnimator.SpriteAnimator)Get(Village.Zones[1], "OutsideBuilding")).CurrentAnimation.name);
        Assert.Equal(1, DailyRecap.Recap[RecapCategory.RecapType.Buildings].count);
        Assert.True(GameObject.Find("2_Forge_2").GetComponent<BuildingsTreeButton>().Built);
        // Forge III waits for the house's second level (its condition asks GetBuildingLevel).
        Assert.False(GameObject.Find("2_Forge_3").GetComponent<BuildingsTreeButton>().Available);
        DialogueManager.StartConversation("Drystan_Forge");
        StandIn.Frame();
        Assert.Equal("The forge has never looked better.", Line);
        Assert.Equal(2, DialogueLua.GetVariable("ForgeLevelSeen").asInt);
        NoErrors();
    }

    [Fact] // Job 50
    public void TheCartTakesAnUpgradeForItsPartsAndCoinsAndShowsIt()
    {
        Go("PlayerVillage");
        CartTree();
        // The ox house built, the cart stands repaired.
        Assert.Equal("1_Cart", PlayerPawn.CartUpgrades);
        Inv.SimpleChangeCoinAmount(80);
        var cart = UnityEngine.Object.FindObjectOfType<ForgeMobile>();
        cart.OnInteract();
        StandIn.RunSeconds(1);
        var ui = UIManager.Instance.CartUpgradeUI;
        Assert.Equal("Cart Upgrades", Text(ui, "title"));
        // No lantern yet: holding does nothing.
        Hold("2_Lantern");
        Assert.Equal("Lantern", Text(ui, "cartName"));
        Assert.Equal("1_Cart", PlayerPawn.CartUpgrades);
        Inv.AddItemToPlayerInventory(It("Iron_Lantern"), 1, 0);
        Hold("2_Lantern");
        Assert.Equal("1_Cart;2_Lantern", PlayerPawn.CartUpgrades);
        Assert.Equal((30, 0), (Inv.CoinAmount, Inv.CheckInventoryForItem(It("Iron_Lantern"))));
        var parts = (Transform)Get(cart, "regularCartSprites");
        Assert.True(parts.Find("2_Lantern").gameObject.activeSelf);
        Assert.False(parts.Find("3_Floating_Hull").gameObject.activeSelf);
        SaveSystem.SaveToSlot(0);
        Assert.Contains("1_Cart;2_Lantern", SaveSystem.storer.RetrieveSavedGameData(0).GetData(GameManager.Instance.BlacksmithKnowledge.key));
        NoErrors();
    }

    [Fact] // Job 51
    public void SleepingTillMorningAdvancesTheDaySavesAndWakesRestedInAnUpgradedHouse()
    {
        Go("PlayerVillage");
        Lua.Run("UpgradeBuilding(0)"); // the house's second level, as dialogue gives it
        StandIn.RunSeconds(16);
        TimeManager.Instance.SetTimeOfDay(21);
        GameManager.Instance.PlayerStats.SpendEnergy(60, false);
        var footer = Footer();
        // In through the house's door, to the bed.
        Village.Zones[0].GetComponentInChildren<BuildingLocation>().entrance.OnInteract();
        StandIn.RunSeconds(3);
        UnityEngine.Object.FindObjectOfType<Bed>().OnInteract();
        StandIn.Frame();
        Assert.Equal("Sleep until when?", Text(UIManager.Instance.ModalWindow, "verticalText"));
        StandIn.Click(footer.GetChild(0).gameObject);
        Assert.True(PlayerAnimator.GetBool("IsSleeping"));
        CloseRecap();
        Assert.Equal(1, GameManager.Instance.DayOfTheWeek);
        Assert.InRange(TimeManager.Instance.TimeOfDay, 8, 8.2f);
        StandIn.RunSeconds(4);
        Assert.False(PlayerAnimator.GetBool("IsSleeping"));
        Assert.Equal(("PlayerVillage", 1), (Saved.savedScene, Saved.currentDay));
        // Waking, the sleep state exits (the bed's behaviour on the player's animator): a rested day in the upgraded house.
        ScriptableObject.CreateInstance<ApplyBedStatusEffect>().OnStateExit(PlayerAnimator, default, 0);
        Assert.Equal(1, PlayerStats.ActiveStatuses[PlayerStats.StatusEffect.Energy]);
        Assert.Equal(1, PlayerStats.ActiveStatuses[PlayerStats.StatusEffect.Tiredness]);
        Assert.Equal(125, GameManager.Instance.PlayerStats.Energy.CurrentEnergy);
        NoErrors();
    }

    [Theory] // Jobs 51, 54: the village's arrivals — a loaded game wakes in the house's bed, a pass-out on the floor by the cart
    [InlineData(From.LOADGAME)]
    [InlineData(From.PASSOUT)]
    [InlineData(From.DEFAULT)]
    public void ArrivingInTheVillageSetsThePlayerWhereTheWayInSays(From way)
    {
        Go("PlayerVillage", way);
        var player = PlayerController.Instance;
        var director = (string n) => ((GameObject)Get(Village, "cutscenesParent")).transform.Find(n).GetComponent<PlayableDirector>().state;
        if (way == From.LOADGAME)
        {
            Assert.Equal(3f, player.transform.position.x);
            Assert.Equal("1_Player_House", player.LocatedIn.name);
        }
        else if (way == From.PASSOUT)
        {
            Assert.Equal(PlayState.Playing, director("Pass Out Drop Off"));
            Assert.Equal(4.625f, player.transform.position.x);
            Assert.True(player.Animator.GetCurrentAnimatorStateInfo(0).IsName("SLEEP ON FLOOR"));
        }
        else Assert.Equal(PlayState.Playing, director("Normal Entrance"));
        StandIn.RunSeconds(3);
        Assert.False(player.Animator.GetBool("IsSleeping"));
        Assert.Equal(From.DEFAULT, SceneHandler.loadingFrom);
        NoErrors();
    }

    [Fact] // Jobs 19, 51: a new game starts in the house's bed at 11 o'clock, the tutorial cutscene playing, Drystan waiting on the bench, bed and signs shut until he is spoken to
    public void ANewGameArrivesInTheVillageForTheTutorial()
    {
        var build = StandIn.BuildScene;
        StandIn.BuildScene = n => { build(n); if (n == "PlayerVillage") Tutorial(); };
        Go("PlayerVillage", From.NEWGAME);
        var player = PlayerController.Instance;
        Assert.InRange(TimeManager.Instance.TimeOfDay, 11, 11.1f);
        Assert.Equal(3f, player.transform.position.x);
        Assert.Equal("1_Player_House", player.LocatedIn.name);
        var tutorial = ((GameObject)Get(Village, "tutorialCutscenes")).transform;
        Assert.Equal(PlayState.Playing, tutorial.GetChild(0).GetComponent<PlayableDirector>().state);
        var drystan = ((GameObject)Get(Village, "drystan")).GetComponent<NPCAgent>();
        Assert.Same(GameObject.Find("Player House Bench"), drystan.Target);
        Assert.False(drystan.GetComponentInChildren<Interactable>(true).gameObject.activeSelf);
        Assert.False(Village.transform.Find("A0_PLAYER_HOUSE/1_Player_House/Interior/Bed/Bed Interactable").gameObject.activeSelf);
        Assert.All((TravelSign[])Get(Village, "travelSigns"), s => Assert.False(s.interactable.activeSelf));
        Assert.Equal(From.DEFAULT, SceneHandler.loadingFrom);
        NoErrors();
    }

    // What the village holds for a new game: the tutorial cutscenes (off until needed), Drystan as a villager with his sitting clips, the house's bench.
    static void Tutorial()
    {
        var v = Village;
        var cuts = Set(v, "tutorialCutscenes", UI<RectTransform>(v.gameObject, "Tutorial Cutscenes").gameObject);
        cuts.SetActive(false);
        var d = UI<PlayableDirector>(cuts, "Tutorial Intro");
        d.playOnAwake = false;
        var t = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
        t.fixedDuration = 3;
        d.playableAsset = t;
        var drystan = (GameObject)Get(v, "drystan");
        drystan.SetActive(false); // woken with all its parts, as a scene object is
        drystan.AddComponent<SpriteRenderer>();
        drystan.AddComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController();
        drystan.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        drystan.AddComponent<BoxCollider2D>();
        drystan.AddComponent<NPCAnimatorControl>();
        Scenes.Interactable(drystan);
        drystan.AddComponent<NPCAgent>();
        drystan.SetActive(true);
        Set(v, "drystanSittingAnimations", new[] { "Sit Down", "Sitting", "Stand Up" }.Select(n => new AnimationClip { name = n, length = 0.5f }).ToArray());
        var bench = UI<AIUsable>(v.gameObject, "Player House Bench");
        bench.Type = AIUsable.UsableType.BENCH;
        bench.transform.position = new Vector3(6, 0, 0);
    }

    [Fact] // Job 52
    public void TheRecapTalliesTheDaysRenownAndALevelGainedOffersASkill()
    {
        Go("PlayerVillage");
        var skills = SkillButtons();
        GameManager.Instance.PlayerStats.CurrentXP = 40;
        // A day's work: 6 orders (30 renown, and a money bonus past 5), 7 quests (70), a building (5): 105 more.
        DailyRecap.AddRecapEntry(RecapCategory.RecapType.Orders, null, 6);
        DailyRecap.AddRecapEntry(RecapCategory.RecapType.Quests, null, 7);
        DailyRecap.AddRecapEntry(RecapCategory.RecapType.Buildings);
        Recap.OpenUI();
        CloseRecap();
        // 145 renown: level 0 costs 100, so level 1 and 45 over (level 1 costs 134).
        var levelUp = UIManager.Instance.LevelUpUI;
        Assert.True(StandIn.RunUntil(() => levelUp.gameObject.activeSelf && levelUp.PerformedSetup(), 300));
        Assert.Equal("Level up!", Text(levelUp, "title"));
        var label = skills[0].GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
        StandIn.Click(skills[0].gameObject);
        StandIn.RunSeconds(4);
        Assert.Equal(1, GameManager.Instance.PlayerStats.AcquiredSkills.Values.Single());
        Assert.StartsWith(label, DialogueManager.GetLocalizedText("Level_Up_" + GameManager.Instance.PlayerStats.AcquiredSkills.Keys.Single()));
        Assert.Equal((1, 45), (GameManager.Instance.PlayerStats.CurrentLevel, GameManager.Instance.PlayerStats.CurrentXP));
        Assert.Equal((1, 45), (Saved.renownLevel, Saved.currentRenownPoints));
        Assert.Equal(1, PlayerStats.ActiveStatuses[PlayerStats.StatusEffect.Money]);
        Assert.Equal("Apprentice II", GameManager.Instance.PlayerStats.RenownTitle);
        NoErrors();
    }

    [Fact] // Job 53
    public void EnergyRunsDownWithTimeAndWorkAndTheHUDShowsItAndTheStatuses()
    {
        Go("Zone1_Bridge");
        var stats = GameManager.Instance.PlayerStats;
        var hud = UIManager.Instance.InSceneHUD;
        // A full bar lasts 20 minutes: a minute takes 5.
        StandIn.RunSeconds(60);
        Assert.InRange(stats.Energy.CurrentEnergy, 94.9f, 95.1f);
        Assert.Equal("95/100", Text(hud, "energyCount"));
        // A tiredness bonus halves the rate, and the HUD shows its icon.
        PlayerStats.ModifyStatusEffect(PlayerStats.StatusEffect.Tiredness, 1, true);
        var icon = ((Image[])Get(hud, "effectImages"))[0];
        Assert.True(icon.gameObject.activeSelf);
        Assert.Equal("Tiredness Bonus", icon.sprite.name);
        StandIn.RunSeconds(60);
        Assert.InRange(stats.Energy.CurrentEnergy, 92.4f, 92.6f);
        // A failed minigame spends its cost times the failure modifier (its scene event calls the spender).
        var spender = Root("Minigame").AddComponent<EnergySpender>();
        Set(spender, "energyExpenditure", 10f);
        Set(spender, "failureModifier", 1.5f);
        spender.SpendEnergy(true);
        Assert.InRange(stats.Energy.CurrentEnergy, 77.4f, 77.6f);
        Assert.Equal("78/100", Text(hud, "energyCount"));
        NoErrors();
    }

    [Fact] // Job 54
    public void PassingOutInTheVillageEndsTheDayWithItsPenaltiesAndWakesOnTheFloor()
    {
        Go("PlayerVillage");
        Inv.SimpleChangeCoinAmount(120);
        var stats = GameManager.Instance.PlayerStats;
        stats.CurrentXP = 30;
        stats.SpendEnergy(100);
        CloseRecap();
        Assert.Equal("You passed out and lost some coins.", Text(Recap, "passOutPenalty"));
        Assert.True(PlayerAnimator.GetCurrentAnimatorStateInfo(0).IsName("SLEEP ON FLOOR"));
        Assert.Equal(1, GameManager.Instance.DayOfTheWeek);
        StandIn.RunSeconds(6);
        // Still in the village: 10 renown lost and saved, a day of maluses, 10 % of the coins (12, lessened by the money malus to 11).
        Assert.Equal("PlayerVillage", SceneHandler.GetCurrentScene().name);
        Assert.Equal(20, Saved.currentRenownPoints);
        Assert.Equal(new[] { -1, -1, -1 }, new[] { PlayerStats.StatusEffect.Money, PlayerStats.StatusEffect.Energy, PlayerStats.StatusEffect.CraftQuality }.Select(s => PlayerStats.ActiveStatuses[s]));
        Assert.Equal(109, Inv.CoinAmount);
        Assert.Equal((75f, 75f), (stats.Energy.MaxEnergy, stats.Energy.CurrentEnergy));
        Assert.False(PlayerAnimator.GetBool("IsSleeping"));
        Assert.False(PassOutSystem.PassingOut);
        Assert.Equal(From.DEFAULT, SceneHandler.loadingFrom);
        NoErrors();
    }

    [Fact] // Job 55
    public void TheClockTurnsTheDayAndNightAndMidnightStartsANewDayAndWeek()
    {
        Go("Zone1_Bridge");
        // The scene's sky: a light and a tint going dark to bright to dark, a sun crossing it; and its clock set to 23:00.
        var dayNight = TimeManager.Instance.GetComponentInChildren<DayNightManager>();
        dayNight.gameObject.SetActive(false);
        var sky = new Gradient { colorKeys = new[] { new GradientColorKey(Color.black, 0), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(Color.black, 1) } };
        var lights = UI<LightColorSetter>(dayNight.gameObject, "Lights");
        lights.gradient = sky;
        var light = UI<UnityEngine.Rendering.Universal.Light2D>(lights.gameObject, "Light");
        var tint = UI<MaterialColorSetter>(dayNight.gameObject, "Tint");
        tint.gradient = sky;
        tint.gameObject.AddComponent<SpriteRenderer>();
        var sun = UI<PositionSetter>(dayNight.gameObject, "Sun");
        (sun.gradient, sun.curve, sun.finalPosition, sun.finalHeight) = (new Gradient { colorKeys = new[] { new GradientColorKey(Color.black, 0), new GradientColorKey(Color.white, 1) } }, new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)), 10, 5);
        dayNight.gameObject.SetActive(true);
        var clock = Root("Clock");
        Set(clock.AddComponent<SetTimeOnSceneStart>(), "timeToStartAt", 23);
        clock.SetActive(true);
        Set(GameManager.Instance, "daysCount", 6);
        StandIn.RunSeconds(30);
        Assert.InRange(TimeManager.Instance.TimeOfDay, 23.4f, 23.6f);
        Assert.False(TimeManager.Instance.IsDaytime());
        Assert.InRange(light.color.r, 0.02f, 0.05f);
        Assert.Equal(light.color, tint.GetComponent<SpriteRenderer>().color);
        Assert.InRange(sun.transform.localPosition.y, 0.1f, 0.3f);
        // Past midnight: the seventh day ends the week.
        StandIn.RunSeconds(60);
        Assert.InRange(TimeManager.Instance.TimeOfDay, 0.4f, 0.6f);
        Assert.Equal((0, 1), (GameManager.Instance.DayOfTheWeek, GameManager.Instance.WeekOfTheYear));
        // Noon is bright, with the sun at its height.
        TimeManager.Instance.SetTimeOfDay(12);
        StandIn.Frame(2);
        Assert.InRange(light.color.b, 0.99f, 1f);
        Assert.Equal((5.0, 5.0), (Math.Round(sun.transform.localPosition.x, 2), Math.Round(sun.transform.localPosition.y, 2)));
        NoErrors();
    }

    [Fact] // Job 55: the calendar's rollovers, as each night (bed, pass-out, camp) counts a day
    public void FourWeeksMakeAMonthAndTwelveMonthsAYearWithoutLosingADay()
    {
        var gm = GameManager.Instance;
        for (int day = 1; day <= 7 * 4 * 12; day++)
        {
            gm.IncreaseDaysCount();
            Assert.Equal(day, gm.DaysSinceStart);
            if (day == 28) Assert.Equal((0, 4, 1), (gm.DayOfTheWeek, gm.WeekOfTheYear, (int)Get(gm, "monthsCount")));
        }
        Assert.Equal((0, 0, 0, 1), (gm.DayOfTheWeek, gm.WeekOfTheYear, (int)Get(gm, "monthsCount"), (int)Get(gm, "yearsCount")));
    }

    [Fact] // Job 56
    public void AchievementsAreCountedAndSavedAndGoNoFurtherWithoutSteam()
    {
        Go("PlayerVillage");
        // The ox house's last level (UpgradeBuilding, as dialogue calls it) completes a building; five pets of Milo, counted.
        Lua.Run("UpgradeBuilding(2)");
        Assert.Equal(2, Village.Zones[2].BuildingLevel);
        for (int i = 0; i < 5; i++) Lua.Run("UpdateMiloAchievement()");
        Lua.Run("TriggerAchievement(\"ACH_MISC_GOODEST_BOY\")");
        Assert.False(Steamworks.SteamClient.IsValid);
        // The achievement window announces, sliding in (as the scene times it).
        var window = UIManager.Instance.AchievementWindow;
        Set(window, "slideDuration", 0.5f);
        Set(window, "pauseDuration", 3f);
        Lua.Run("TestAchievement()");
        StandIn.RunSeconds(1);
        Assert.Equal(("Quest completed!", "Testing is life!"), (Text(window, "titleText"), Text(window, "subtitleText")));
        Assert.True(((CanvasGroup)Get(window, "canvas")).alpha > 0.9f);
        SaveSystem.SaveToSlot(0);
        var data = SaveSystem.Deserialize<AchievementData>(SaveSystem.storer.RetrieveSavedGameData(0).GetData(GameManager.Instance.AchievementTracker.key));
        Assert.Equal((1, 5), (data.buildingsCompleted, data.miloPetsPerformed));
        NoErrors();
    }
}
