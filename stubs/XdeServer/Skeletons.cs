// Stands in for the physics server's skeleton controller (human/SkeletonController): its targets (pose in its base frame, mode, weight) as the client adds, streams and sets them; no dynamics, so each bone of its skeleton stands where its target put it last.
using System.Buffers;
using System.Collections.Generic;
using MessagePack;
using xsm2;

namespace PhysicsServer
{
    public partial class Scene
    {
        private class Target
        {
            public byte[] pose;
            public int mode;
            public double weight = 1;
        }

        /// <summary>Each skeleton controller's targets by bone, and the poses of its skeleton's bones.</summary>
        private readonly Dictionary<Component, (SortedDictionary<int, Target> targets, Dictionary<int, byte[]> bones)> m_controllers
            = new Dictionary<Component, (SortedDictionary<int, Target>, Dictionary<int, byte[]>)>();

        private (SortedDictionary<int, Target> targets, Dictionary<int, byte[]> bones) Controller(Component c)
        {
            if (!m_controllers.TryGetValue(c, out var controller))
                m_controllers[c] = controller = (new SortedDictionary<int, Target>(), new Dictionary<int, byte[]>());
            return controller;
        }

        /// <summary>Puts the target of bone at pose (added when it has none); the bone reaches it.</summary>
        private Target Aim(Component c, int bone, byte[] pose)
        {
            var (targets, bones) = Controller(c);
            if (!targets.TryGetValue(bone, out Target target))
                targets[bone] = target = new Target();
            target.pose = bones[bone] = pose;
            return target;
        }

        /// <summary>The targets streamed ([[bone, pose]...]) move those the controller has.</summary>
        private void StreamTargets(Component c, byte[] streamed)
        {
            var r = new MessagePackReader(streamed);
            r.ReadArrayHeader();
            for (int i = 0, n = r.ReadArrayHeader(); i < n; i++)
            {
                r.ReadArrayHeader();
                int bone = r.ReadInt32();
                byte[] pose = r.ReadRaw().ToArray();
                if (Controller(c).targets.ContainsKey(bone))
                    Aim(c, bone, pose);
            }
        }

        /// <summary>
        /// A skeleton controller's operations: addTarget(bone, pose, mode), addTargetAtSkeletonPos(bone, mode) (at its bone),
        /// removeTarget, setTargetMode(s), setTargetWeight(s), setTargetPosAtSkeletonPos (the target at its bone),
        /// getTargetPos and getAllTargetPos, getTargetModes, getTargetWeights (by bone). A bone with no target fails (-1).
        /// </summary>
        private byte[] SkeletonControl(Component c, string op, Args a)
        {
            var (targets, bones) = Controller(c);
            switch (op)
            {
                case "addTarget":
                    Aim(c, a.Int(0), a.Raw(1)).mode = a.Int(2);
                    return Int(0);
                case "addTargetAtSkeletonPos":
                    if (!bones.TryGetValue(a.Int(0), out byte[] bone))
                        return Fail(op + ": bone " + a.Int(0) + " of " + c.fullname + " has no pose");
                    Aim(c, a.Int(0), bone).mode = a.Int(1);
                    return Int(0);
                case "removeTarget":
                    return Int(targets.Remove(a.Int(0)) ? 0 : -1);
                case "setTargetModes": case "setTargetWeights":
                    var r = new MessagePackReader(a.Raw(0));
                    r.ReadArrayHeader();
                    for (int i = 0, n = r.ReadArrayHeader(); i < n; i++)
                    {
                        r.ReadArrayHeader();
                        if (targets.TryGetValue(r.ReadInt32(), out Target listed) && op == "setTargetModes")
                            listed.mode = r.ReadInt32();
                        else if (listed != null)
                            listed.weight = r.ReadDouble();
                        else
                            r.Skip();
                    }
                    return Int(0);
                case "getAllTargetPos": case "getTargetModes": case "getTargetWeights":
                    return Wire.Item((ref MessagePackWriter w) =>
                    {
                        w.WriteArrayHeader(1);
                        w.WriteArrayHeader(targets.Count);
                        foreach (var t in targets)
                        {
                            w.WriteArrayHeader(2);
                            w.Write(t.Key);
                            if (op == "getAllTargetPos") w.WriteRaw(t.Value.pose);
                            else if (op == "getTargetModes") w.Write(t.Value.mode);
                            else w.Write(t.Value.weight);
                        }
                    });
            }
            if (op != "setTargetMode" && op != "setTargetWeight" && op != "setTargetPosAtSkeletonPos" && op != "getTargetPos")
                return null;
            if (!targets.TryGetValue(a.Int(0), out Target target))
                return op == "getTargetPos" ? throw new System.InvalidOperationException("no target " + a.Int(0) + " of " + c.fullname) : Int(-1);
            if (op == "setTargetMode")
                target.mode = a.Int(1);
            else if (op == "setTargetWeight")
                target.weight = a.Double(1);
            else if (op == "setTargetPosAtSkeletonPos")
                target.pose = bones[a.Int(0)];
            else
                return target.pose;
            return Int(0);
        }
    }
}
