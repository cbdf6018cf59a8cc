// Shared test setup: a fresh engine and a temporary data folder per test, as a new process of the game would start.
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameFixture : IDisposable
{
    public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    public GameFixture()
    {
        StandIn.Reset();
        StandIn.DataFolder = DataFolder;
        // Unity's test runner runs in the editor: quitting paths stop at their isEditor check.
        StandIn.IsEditor = true;
        // Statics a new process starts with.
        StartMenuManager.PlayedSplashScreen = false;
        TutorialManager.ShowTutorial = true;
        RecipePinsManager.ItemsPinned = null;
        PlayerStats.ActiveStatuses.Clear();
        foreach (var queue in new[] { "alertsToDisplay", "priorityAlerts" })
            typeof(WorldUIManager).GetField(queue, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new System.Collections.Generic.Queue<Alert>());
        // Loaded once a process: this test's assets, not a previous test's.
        typeof(BlacksmithManager).GetProperty(nameof(BlacksmithManager.AllBuildingsInGame)).SetValue(null, null);
        BlacksmithManager.ItemInSmelter = BlacksmithManager.ItemOutSmelter = null;
        PlayerMage.DayResearchStarted = -1;
        Mailbox.MailQueue = null;
        SceneHandler.loadingFrom = SceneHandler.LoadingFrom.DEFAULT;
        PassOutSystem.PassingOut = false;
        PlayerCampManager.LastSafeMapLocation = Vector3Int.zero;
        DailyRecap.Recap.Clear();
        PlayerPawn.CartUpgrades = "";
        PlayerPawn.LastTargetPawn = null;
        PlayerPawn.InFerry = null;
        BlacksmithApprentice.ItemsQueued = null;
        BlacksmithApprentice.ApprenticeForgingSequence = null;
        Gatherer.Goal = "";
        Gatherer.DayLeft = -1;
        AdventurerManager.AdventurerInfos = null;
        AIUsable.AIUsables.Clear();
    }

    /// <summary>Boots as the program does: the StartMenu scene built, scene loads hooked.</summary>
    public SceneObjects Boot() => SceneBuilder.Boot();

    public void Dispose()
    {
        StandIn.Reset();
        if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
    }
}
