// Stand-in for Facepunch.Steamworks: Steam is not running on this machine, so Init fails, IsValid stays false and nothing reaches Steam.
using System;
using System.Collections.Generic;
using Steamworks.Data;

namespace Steamworks
{
    public enum Result { None, OK, Fail }

    public struct SteamId { }

    public static class SteamClient
    {
        /// <summary>
        /// Fixed at false here, while Facepunch's SteamClient.IsValid reports true once Init has
        /// succeeded.
        /// </summary>
        public static bool IsValid => false;

        public static void Init(uint appid, bool asyncCallbacks = true) =>
            throw new Exception("Steam is not running on this machine.");

        public static void RunCallbacks() { }
        public static void Shutdown() { }
    }

    public static class SteamUserStats
    {
        public static event Action<SteamId, Result> OnUserStatsReceived;
        public static event Action<Achievement, int, int> OnAchievementProgress;

        /// <summary>
        /// Always empty here, while Facepunch lists the app's achievements.
        /// </summary>
        public static IEnumerable<Achievement> Achievements => Array.Empty<Achievement>();
        public static bool RequestCurrentStats() => false;
        public static bool StoreStats() => false;
        public static bool ResetAll(bool includeAchievements) => false;

        internal static void Reset()
        {
            OnUserStatsReceived = null;
            OnAchievementProgress = null;
        }
    }

    public static class SteamFriends
    {
        public static event Action<bool> OnGameOverlayActivated;

        internal static void Reset() => OnGameOverlayActivated = null;
    }

    public static class SteamUtils
    {
        public static bool IsRunningOnSteamDeck => false;
        public static bool IsSteamInBigPictureMode => false;
    }
}

namespace Steamworks.Data
{
    public struct Achievement
    {
        public string Identifier => null;
        public string Name => null;
        public bool State => false;
        public bool Trigger(bool apply = true) => false;
    }
}
