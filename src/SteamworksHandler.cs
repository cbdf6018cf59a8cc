/*
 * Starts the Steam client, sets a fixed resolution on Steam Deck and subscribes to stats,
 * achievement and overlay events. It pumps Steam callbacks every frame and shuts the client down
 * on quit. Static helpers reset or trigger achievements.
 */
using System;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

public class SteamworksHandler : MonoBehaviour
{
    private readonly uint defaultAppId = 0;
    private float oldTimeScale = 1;

    // Start is called before the first frame update
    private void Start()
    {
        try
        {
            SteamClient.Init(defaultAppId);
        }
        catch (Exception e)
        {
            // A failed initialisation is only logged. Later Steam calls such as
            // IsRunningOnSteamDeck check SteamClient.IsValid first.
            Debug.Log(e);
        }

        if (IsRunningOnSteamDeck())
        {
            Screen.SetResolution(800, 1280, true);
        }

        SteamUserStats.OnUserStatsReceived += StatsReceived;
        SteamUserStats.OnAchievementProgress += AchievementChanged;

        SteamFriends.OnGameOverlayActivated += OverlayActivated;
    }

    public static bool IsRunningOnSteamDeck()
    {
        return SteamClient.IsValid && SteamUtils.IsRunningOnSteamDeck;
    }

    /// <summary>
    /// If the stats request failed, it is sent again.
    /// </summary>
    private void StatsReceived(SteamId id, Result result)
    {
        if (result != Result.OK)
        {
            SteamUserStats.RequestCurrentStats();
        }
        else
        {
            _ = SteamUtils.IsSteamInBigPictureMode;
        }
    }

    /// <summary>
    /// Opening the overlay pauses the game and remembers the old time scale, and closing it
    /// restores that scale.
    /// </summary>
    private void OverlayActivated(bool activated)
    {
        if (activated)
        {
            oldTimeScale = Time.timeScale;
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = oldTimeScale;
        }
    }

    private void AchievementChanged(Achievement ach, int currentProgress, int progress)
    {
        if (ach.State)
        {
            Debug.Log($"{ach.Name} WAS UNLOCKED!");
        }
    }

    private void Update()
    {
        // Steam events are only delivered while callbacks are pumped here.
        SteamClient.RunCallbacks();
    }

    public static void ResetAchievements()
    {
        if (!SteamClient.IsValid)
        {
            return;
        }

        //NOTE: Only resets Steam's data cache, global version is separate.
        SteamUserStats.ResetAll(true);
        SteamUserStats.StoreStats();
        SteamUserStats.RequestCurrentStats();
    }

    private void OnApplicationQuit()
    {
        SteamClient.Shutdown();
    }

    /// <summary>
    /// Triggers every achievement whose identifier equals name, and does nothing if none matches.
    /// </summary>
    public static void TriggerAchievement(string name)
    {
        foreach (Achievement ach in SteamUserStats.Achievements)
        {
            if (ach.Identifier == name)
            {
                ach.Trigger();
            }
        }
    }
}
