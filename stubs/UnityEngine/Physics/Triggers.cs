// Stand-in for the Unity engine: the trigger messages of the physics step. After FixedUpdate, OnTriggerEnter, OnTriggerStay
// and OnTriggerExit go to both objects when a trigger collider's bounds start, go on and stop overlapping another collider's,
// one of the two with a Rigidbody (kinematic too) and not the same one, as Unity sends them (to disabled behaviours too).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Host;

namespace UnityEngine
{
    internal static class Triggers
    {
        static HashSet<(Collider, Collider)> s_Overlaps = new HashSet<(Collider, Collider)>();

        internal static void Reset() => s_Overlaps.Clear();

        internal static void Step()
        {
            List<(Collider collider, Rigidbody body)> live = SceneManagement.SceneManager.AllSceneObjects(false)
                .SelectMany(go => go.m_Components.OfType<Collider>()).Where(c => c.enabled)
                .Select(c => (c, c.GetComponentInParent<Rigidbody>())).ToList();
            var overlaps = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var (a, b) = (live[i], live[j]);
                    // a body on one side at least (two without one are both null, so equal)
                    if ((a.collider.isTrigger || b.collider.isTrigger) && a.body != b.body && a.collider.bounds.Intersects(b.collider.bounds))
                        overlaps.Add(a.collider.GetInstanceID() < b.collider.GetInstanceID() ? (a.collider, b.collider) : (b.collider, a.collider));
                }
            foreach ((Collider, Collider) pair in overlaps)
                Send(pair, s_Overlaps.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            // a collider disabled, deactivated or destroyed leaves without a message
            foreach ((Collider, Collider) pair in s_Overlaps.Where(p => !overlaps.Contains(p) && live.Any(l => l.collider == p.Item1) && live.Any(l => l.collider == p.Item2)))
                Send(pair, "OnTriggerExit");
            s_Overlaps = overlaps;
        }

        static void Send((Collider a, Collider b) pair, string message)
        {
            Tell(pair.a, pair.b, message);
            Tell(pair.b, pair.a, message);
        }

        // to the collider's object and to its body's
        static void Tell(Collider to, Collider other, string message)
        {
            if (to.m_Destroyed) return;
            foreach (GameObject go in new[] { to.gameObject, to.GetComponentInParent<Rigidbody>()?.gameObject }.Where(g => g != null).Distinct())
                foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToList())
                    if (!mb.m_Destroyed) Lifecycle.CallWith(mb, message, other);
        }
    }
}
