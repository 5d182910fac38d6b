using System.Collections.Generic;
using System.Linq;

namespace RalmeTor.Core
{
    /// <summary>
    /// Analysis of the kinematic graph of the scene (see XdeAutoReduction): the loops that joints
    /// close, the loops made of reduced joints only (illegal: reduced joints must form a tree),
    /// and the bodies driven by more than one reduced joint. Results are written on the joints
    /// (cycleId, cyclePresent, reductionIssue, geometryIssue) for the current configuration.
    /// </summary>
    public static class XdeGraphAnalysis
    {
        /// <summary>
        /// Version of the scene's kinematic configuration; a joint whose graphConfigurationVersion
        /// differs holds stale results.
        /// </summary>
        public static int Configuration { get; private set; }

        /// <summary>
        /// Tolerance used to compare geometric values of the graph.
        /// </summary>
        public static double cycleEpsilon = 1e-6;

        private static bool dirty = true;

        public static void SetDirty()
        {
            dirty = true;
        }

        public static void BumpConfiguration()
        {
            Configuration++;
        }

        /// <summary>
        /// Recomputes the loops of the graph (only when something changed since the last time).
        /// </summary>
        public static void FindCycles()
        {
            if (!dirty)
                return;
            dirty = false;

            var reduction = new XdeAutoReduction();
            reduction.ResolveKinematicGraphReduction(false);
            List<XdeAutoReduction.Edge> edges = reduction.Edges;
            foreach (XdeAutoReduction.Edge e in edges)
            {
                e.joint.cycleId = -1;
                e.joint.cyclePresent = false;
                e.joint.reductionIssue = false;
                e.joint.geometryIssue = false;
                e.joint.graphConfigurationVersion = Configuration;
            }

            // Walking the edges in order, an edge whose ends are already connected closes a loop;
            // the loop is that edge plus the path between its ends in the forest built so far.
            var adjacency = new Dictionary<int, List<XdeAutoReduction.Edge>>();
            var root = Enumerable.Range(0, reduction.Nodes.Count).ToArray();
            int find(int i) { while (root[i] != i) i = root[i] = root[root[i]]; return i; }
            int cycle = 0;
            foreach (XdeAutoReduction.Edge e in edges)
            {
                int a = e.parentNode.index, b = e.childNode.index;
                if (find(a) != find(b))
                {
                    root[find(b)] = find(a);
                    Link(adjacency, a, e);
                    Link(adjacency, b, e);
                    continue;
                }
                List<XdeAutoReduction.Edge> loop = Path(adjacency, a, b);
                loop.Add(e);
                bool allReduced = loop.All(l => l.joint.IsReduced);
                foreach (XdeAutoReduction.Edge l in loop)
                {
                    l.joint.cyclePresent = true;
                    l.joint.cycleId = cycle;
                    l.joint.reductionIssue |= allReduced;
                }
                cycle++;
            }

            foreach (var group in edges.Where(e => e.joint.IsReduced).GroupBy(e => e.childNode.index))
                if (group.Count() > 1)
                    foreach (XdeAutoReduction.Edge e in group)
                        e.joint.geometryIssue = true;
        }

        private static void Link(Dictionary<int, List<XdeAutoReduction.Edge>> adjacency, int node, XdeAutoReduction.Edge e)
        {
            if (!adjacency.TryGetValue(node, out var list))
                adjacency[node] = list = new List<XdeAutoReduction.Edge>();
            list.Add(e);
        }

        private static List<XdeAutoReduction.Edge> Path(Dictionary<int, List<XdeAutoReduction.Edge>> adjacency, int from, int to)
        {
            var previous = new Dictionary<int, XdeAutoReduction.Edge> { [from] = null };
            var queue = new Queue<int>();
            queue.Enqueue(from);
            while (queue.Count > 0 && !previous.ContainsKey(to))
            {
                int n = queue.Dequeue();
                if (!adjacency.TryGetValue(n, out var list))
                    continue;
                foreach (XdeAutoReduction.Edge e in list)
                {
                    int m = e.parentNode.index == n ? e.childNode.index : e.parentNode.index;
                    if (previous.ContainsKey(m))
                        continue;
                    previous[m] = e;
                    queue.Enqueue(m);
                }
            }
            var path = new List<XdeAutoReduction.Edge>();
            for (int n = to; previous.TryGetValue(n, out var e) && e != null; n = e.parentNode.index == n ? e.childNode.index : e.parentNode.index)
                path.Add(e);
            return path;
        }

        /// <summary>
        /// False when reduced joints close a loop; cycle lists them.
        /// </summary>
        public static bool CheckSceneIllegalCycles(out List<XdeJoint> cycle)
        {
            dirty = true;
            FindCycles();
            cycle = UnityEngine.Object.FindObjectsByType<XdeJoint>(UnityEngine.FindObjectsSortMode.InstanceID).Where(j => j.reductionIssue).ToList();
            return cycle.Count == 0;
        }

        /// <summary>
        /// False when a body is driven by more than one reduced joint; joints lists them.
        /// </summary>
        public static bool CheckSceneProblematicGeometry(ref List<XdeJoint> joints)
        {
            FindCycles();
            joints = UnityEngine.Object.FindObjectsByType<XdeJoint>(UnityEngine.FindObjectsSortMode.InstanceID).Where(j => j.geometryIssue).ToList();
            return joints.Count == 0;
        }
    }
}
