// Stand-in for the A* Pathfinding Project's node blocking: BlockManager, its traversal provider, SingleNodeBlocker.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
    public class BlockManager : MonoBehaviour
    {
        public enum BlockMode { AllExceptSelector, OnlySelector }

        internal readonly Dictionary<GraphNode, List<SingleNodeBlocker>> blocked = new Dictionary<GraphNode, List<SingleNodeBlocker>>();

        // Blockers destroyed since they blocked a node no longer count.
        bool Blocks(GraphNode node, List<SingleNodeBlocker> selector, bool onlySelector) =>
            blocked.TryGetValue(node, out var list) && list.Any(b => b != null && selector.Contains(b) == onlySelector);

        public class TraversalProvider : ITraversalProvider
        {
            readonly BlockManager manager;
            readonly BlockMode mode;
            readonly List<SingleNodeBlocker> selector;

            public TraversalProvider(BlockManager blockManager, BlockMode mode, List<SingleNodeBlocker> selector)
            {
                manager = blockManager;
                this.mode = mode;
                this.selector = selector;
            }

            public bool CanTraverse(Path path, GraphNode node) =>
                node.Walkable && (manager == null || !manager.Blocks(node, selector, mode == BlockMode.OnlySelector));
        }
    }

    public class SingleNodeBlocker : MonoBehaviour
    {
        public BlockManager manager;
        GraphNode node;
        BlockManager blockedIn;

        public void BlockAt(Vector3 position)
        {
            Unblock();
            node = AstarPath.active == null ? null : AstarPath.active.GetNearest(position).node;
            if (node == null || manager == null) return;
            blockedIn = manager;
            if (!manager.blocked.TryGetValue(node, out var list)) manager.blocked[node] = list = new List<SingleNodeBlocker>();
            list.Add(this);
        }

        public void Unblock()
        {
            if (node != null && blockedIn != null && blockedIn.blocked.TryGetValue(node, out var list)) list.Remove(this);
            node = null;
            blockedIn = null;
        }
    }
}
