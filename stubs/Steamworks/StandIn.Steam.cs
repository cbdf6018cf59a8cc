// Stand-in hook for Steamworks: Reset drops the handlers subscribed to Steam's (never raised) events.
namespace UnityEngine
{
    public static partial class StandIn
    {
        static partial void ResetSteam()
        {
            Steamworks.SteamUserStats.Reset();
            Steamworks.SteamFriends.Reset();
        }
    }
}
