// Stand-in hook for A* Pathfinding: Reset forgets the active AstarPath.
namespace UnityEngine
{
    public static partial class StandIn
    {
        static partial void ResetPathfinding() => AstarPath.active = null;
    }
}
