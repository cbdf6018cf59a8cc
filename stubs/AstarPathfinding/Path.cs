// Stand-in for the A* Pathfinding Project's path requests: Seeker, Path/ABPath and an A* search over the grid graphs.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public interface ITraversalProvider
    {
        bool CanTraverse(Path path, GraphNode node);
    }

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
        public string errorLog = "";
        public NNConstraint nnConstraint = new PathNNConstraint();
        public ITraversalProvider traversalProvider;
        internal OnPathDelegate callback;

        internal virtual void Calculate() { }

        internal void Fail(string message)
        {
            error = true;
            errorLog = message;
        }
    }

    public class ABPath : Path
    {
        public bool calculatePartial;
        Vector3 start, end;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null) =>
            new ABPath { start = start, end = end, callback = callback };

        // A straight line without graphs; otherwise an A* search (4 neighbours, unit steps) from the start's nearest suitable node
        // to the end's, through nodes the traversal provider (or plain walkability) allows; when the end cannot be reached,
        // calculatePartial gives the path to the reached node closest to it.
        internal override void Calculate()
        {
            AstarPath astar = AstarPath.active;
            if (astar == null || astar.data.graphs.Length == 0)
            {
                vectorPath.Add(start);
                vectorPath.Add(end);
                return;
            }
            astar.FlushWorkItems();
            var from = astar.GetNearest(start, nnConstraint).node as GridNodeBase;
            var to = astar.GetNearest(end, nnConstraint).node as GridNodeBase;
            if (from == null || to == null)
            {
                Fail("Couldn't find a node close to the " + (from == null ? "start" : "end") + " point");
                return;
            }
            var cameFrom = new Dictionary<GridNodeBase, GridNodeBase> { [from] = null };
            var cost = new Dictionary<GridNodeBase, int> { [from] = 0 };
            var open = new PriorityQueue<GridNodeBase, (int, int)>();
            open.Enqueue(from, (H(from, to), H(from, to)));
            GridNodeBase closest = from;
            while (open.Count > 0 && closest != to)
            {
                GridNodeBase n = open.Dequeue();
                if (H(n, to) < H(closest, to)) closest = n;
                foreach (GridNodeBase m in n.connections)
                {
                    int g = cost[n] + 1;
                    if (cost.TryGetValue(m, out int old) && old <= g || !(traversalProvider?.CanTraverse(this, m) ?? m.Walkable)) continue;
                    cost[m] = g;
                    cameFrom[m] = n;
                    open.Enqueue(m, (g + H(m, to), H(m, to)));
                }
            }
            if (closest != to && !calculatePartial)
            {
                Fail("Searched whole area but could not find target");
                return;
            }
            for (GridNodeBase n = closest; n != null; n = cameFrom[n]) vectorPath.Insert(0, n.position);
        }

        static int H(GridNodeBase a, GridNodeBase b) => Mathf.RoundToInt((Mathf.Abs(a.position.x - b.position.x) + Mathf.Abs(a.position.y - b.position.y)) / a.graph.nodeSize);
    }

    // The search runs at the Seeker's next Update, which then calls back; a newer request replaces one still waiting.
    public class Seeker : MonoBehaviour
    {
        public OnPathDelegate pathCallback;
        Path pending;

        public Path StartPath(Path p, OnPathDelegate callback = null)
        {
            if (callback != null) p.callback = callback;
            return pending = p;
        }

        void Update()
        {
            Path p = pending;
            if (p == null) return;
            pending = null;
            p.Calculate();
            p.callback?.Invoke(p);
            pathCallback?.Invoke(p);
        }
    }
}
