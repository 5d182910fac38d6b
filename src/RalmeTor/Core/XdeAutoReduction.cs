using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// The kinematic graph of the scene: one node per enabled body (node 0 is the ground), one
    /// edge per enabled joint from its parent body to its child body. Resolving the reduction picks
    /// the joints solved in reduced coordinates: a spanning forest of the graph in which each body
    /// has at most one reduced joint and no loop is closed; the other joints are solved as
    /// constraints.
    /// </summary>
    public class XdeAutoReduction
    {
        public class BodyNode
        {
            public int index;
            public XdeBody body;
        }

        public class Edge
        {
            public BodyNode parentNode;
            public BodyNode childNode;
            public XdeJoint joint;
            public bool alwaysReduced;
            public ReductionMode suggestedMode;
        }

        private List<BodyNode> nodes = new List<BodyNode>();
        private List<Edge> edges = new List<Edge>();

        public List<BodyNode> Nodes => nodes;
        public List<Edge> Edges => edges;

        /// <summary>
        /// Rebuilds the graph from the scene and suggests a mode for each joint; with apply, each
        /// joint's ReductionStatus takes the suggestion.
        /// </summary>
        public void ResolveKinematicGraphReduction(bool apply)
        {
            nodes = new List<BodyNode> { new BodyNode { index = 0, body = null } };
            edges = new List<Edge>();
            var nodeOf = new Dictionary<XdeBody, BodyNode>();
            foreach (XdeBody b in Object.FindObjectsByType<XdeBody>(FindObjectsSortMode.InstanceID))
            {
                if (!XdeBehaviour.EnabledInHierarchy(b))
                    continue;
                var n = new BodyNode { index = nodes.Count, body = b };
                nodes.Add(n);
                nodeOf[b] = n;
            }

            foreach (XdeJoint j in Object.FindObjectsByType<XdeJoint>(FindObjectsSortMode.InstanceID))
            {
                if (!XdeBehaviour.EnabledInHierarchy(j) || j.ChildBody == null || !nodeOf.TryGetValue(j.ChildBody, out BodyNode child))
                    continue;
                BodyNode parent = XdeBehaviour.EnabledInHierarchy(j.parentBody) && nodeOf.TryGetValue(j.parentBody, out BodyNode p) ? p : nodes[0];
                edges.Add(new Edge
                {
                    parentNode = parent,
                    childNode = child,
                    joint = j,
                    alwaysReduced = j.IsAlwaysReduced(),
                    suggestedMode = ReductionMode.NOT_REDUCED
                });
            }

            // Always-reduced joints first, then the ones asked reduced, then the automatic ones;
            // joints asked not reduced never are.
            int rank(Edge e) => e.alwaysReduced ? 0 : e.joint.reductionMode == ReductionMode.REDUCED ? 1 : e.joint.reductionMode == ReductionMode.AUTO ? 2 : 3;
            var root = Enumerable.Range(0, nodes.Count).ToArray();
            int find(int i) { while (root[i] != i) i = root[i] = root[root[i]]; return i; }
            var hasReducedParent = new bool[nodes.Count];
            foreach (Edge e in edges.OrderBy(rank))
            {
                if (rank(e) == 3 || hasReducedParent[e.childNode.index])
                    continue;
                int a = find(e.parentNode.index), b = find(e.childNode.index);
                if (a == b)
                    continue;
                root[b] = a;
                hasReducedParent[e.childNode.index] = true;
                e.suggestedMode = ReductionMode.REDUCED;
            }

            if (apply)
                foreach (Edge e in edges)
                    e.joint.ReductionStatus = e.suggestedMode == ReductionMode.REDUCED ? ReductionStatus.REDUCED : ReductionStatus.NOT_REDUCED;
        }

        /// <summary>
        /// Forgets the classification: each joint follows its own reduction mode again.
        /// </summary>
        public void ResetReduction()
        {
            foreach (Edge e in edges)
                if (e.joint != null)
                    e.joint.ReductionStatus = ReductionStatus.NOT_SUPPORTED;
        }
    }
}
