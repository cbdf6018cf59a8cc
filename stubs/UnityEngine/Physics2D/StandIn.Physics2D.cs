// Stand-in engine part for 2D physics: trigger enter/stay/exit from overlap changes after each FixedUpdate.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class StandIn
    {
        sealed class PairComparer : IEqualityComparer<(Collider2D, Collider2D)>
        {
            public bool Equals((Collider2D, Collider2D) x, (Collider2D, Collider2D) y) =>
                ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2)
                || ReferenceEquals(x.Item1, y.Item2) && ReferenceEquals(x.Item2, y.Item1);

            public int GetHashCode((Collider2D, Collider2D) p) =>
                RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
        }

        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>(new PairComparer());

        static partial void ResetPhysics2D()
        {
            touching.Clear();
            Physics2D.gravity = new Vector2(0f, -9.81f);
            Physics2D.queriesHitTriggers = true;
            Physics2D.queriesStartInColliders = true;
        }

        // A pair reports when one of them is a trigger and they do not share a body, one of them having one.
        static partial void PhysicsStep()
        {
            List<Collider2D> live = Physics2D.Live();
            var bodies = new Rigidbody2D[live.Count];
            var boxes = new Bounds[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                bodies[i] = live[i].attachedRigidbody;
                boxes[i] = live[i].bounds;
            }
            var now = new HashSet<(Collider2D, Collider2D)>(new PairComparer());
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    // Overlap here is tested on bounding boxes, unlike Unity, which tests the
                    // colliders' real shapes, so round or rotated colliders touch sooner.
                    if ((live[i].isTrigger || live[j].isTrigger) && (bodies[i] != null || bodies[j] != null)
                        && bodies[i] != bodies[j] && Physics2D.Overlaps(boxes[i], boxes[j]))
                    {
                        now.Add((live[i], live[j]));
                    }
                }
            }
            var calls = new List<(string, Collider2D, Collider2D)>();
            foreach (var p in touching)
            {
                if (!now.Contains(p)) calls.Add(("OnTriggerExit2D", p.Item1, p.Item2));
            }
            foreach (var p in now)
            {
                calls.Add((touching.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D", p.Item1, p.Item2));
            }
            touching = now;
            foreach (var (message, a, b) in calls)
            {
                SendTrigger(message, a, b);
                SendTrigger(message, b, a);
            }
        }

        // The message goes to the collider's object and to its body's object when that is another one.
        static void SendTrigger(string message, Collider2D self, Collider2D other)
        {
            if (self == null || other is null) return;
            GameObject go = self.gameObject;
            go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != go) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
