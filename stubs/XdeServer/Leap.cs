// Stands in for the physics server's Leap Motion devices: the hands its console holds (a palm's place and a grab), their frames published with the state, the bones of a Leap skeleton device and a Leap smart attach attaching its tracker.
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using xsm2;

namespace PhysicsServer
{
    public partial class Scene
    {
        /// <summary>The hands each Leap device tracks: by device, by side (left true), its confidence, its palm's position and its grab.</summary>
        private readonly SortedDictionary<int, SortedDictionary<bool, (float confidence, double[] position, double grab)>> m_leap = new SortedDictionary<int, SortedDictionary<bool, (float, double[], double)>>();
        /// <summary>Since when (simulated time) each Leap smart attach has seen its hand come or go.</summary>
        private readonly Dictionary<long, double> m_leap_change = new Dictionary<long, double>();

        /// <summary>
        /// The device stand-in of a Leap device: it tracks a hand of that side with that confidence, its palm at position
        /// and its fingers closed by grab (0 open, 1 closed); no position: the hand leaves (a device with no hand is gone).
        /// </summary>
        public void SetLeapHand(int device, bool left, float confidence, double[] position, double grab = 0)
        {
            lock (m_lock)
            {
                if (!m_leap.TryGetValue(device, out var hands))
                    m_leap[device] = hands = new SortedDictionary<bool, (float, double[], double)>();
                if (position != null)
                    hands[left] = (confidence, position, Math.Clamp(grab, 0, 1));
                else if (hands.Remove(left) && hands.Count == 0)
                    m_leap.Remove(device);
            }
        }

        /// <summary>
        /// The joints of a hand in the device's frame (y up, z towards the user, right-handed), in the order of the Leap
        /// bones: wrist, palm, the four bones of each finger from thumb to pinky (the pose of its far joint, its length
        /// and width), elbow. The palm faces down (-y) and the hand points away (-z); the wrist is 5 cm behind the palm,
        /// the elbow 30 cm. Each finger starts 4 cm behind the palm, the thumb on its side (-x for a right hand), and its
        /// bones lie along the hand, each turned towards the palm by grab × 60° more than the bone before it (a closed
        /// hand's fingertips point back).
        /// </summary>
        private static List<(double[] p, double[] q, float length, float width)> LeapJoints(bool left, double[] palm, double grab)
        {
            double[] straight = { 0, 0, 0, 1 };
            var joints = new List<(double[] p, double[] q, float length, float width)> { (new[] { palm[0], palm[1], palm[2] + 0.05 }, straight, 0, 0), (palm, straight, 0, 0) };
            double[] side = { 0.035, 0.022, 0.007, -0.008, -0.022 };
            float[] lengths = { 0.07f, 0.04f, 0.025f, 0.02f };
            for (int f = 0; f < 5; f++)
            {
                double[] at = { palm[0] + (left ? side[f] : -side[f]), palm[1], palm[2] + 0.04 };
                for (int b = 0; b < 4; b++)
                {
                    double turn = b * grab * Math.PI / 3;
                    float length = f == 0 && b == 0 ? 0.04f : lengths[b];
                    at = new[] { at[0], at[1] - length * Math.Sin(turn), at[2] - length * Math.Cos(turn) };
                    joints.Add((at, new[] { -Math.Sin(turn / 2), 0, 0, Math.Cos(turn / 2) }, length, 0.018f));
                }
            }
            joints.Add((new[] { palm[0], palm[1], palm[2] + 0.3 }, straight, 0, 0));
            return joints;
        }

        /// <summary>
        /// The Leap devices' frames, published after the components' states: {device: [[hand...]]}, a hand being
        /// [is_left, confidence, wrist, palm, elbow, [[[next_joint, length, width]...4 bones]...5 fingers]].
        /// </summary>
        private void LeapFrames(ref MessagePackWriter w)
        {
            w.WriteMapHeader(m_leap.Count);
            foreach (var device in m_leap)
            {
                w.Write(device.Key);
                w.WriteArrayHeader(1);
                w.WriteArrayHeader(device.Value.Count);
                foreach (var hand in device.Value)
                {
                    var joints = LeapJoints(hand.Key, hand.Value.position, hand.Value.grab);
                    w.WriteArrayHeader(6);
                    w.Write(hand.Key);
                    w.Write(hand.Value.confidence);
                    w.WriteRaw(Pose(joints[0].p, joints[0].q)); w.WriteRaw(Pose(joints[1].p, joints[1].q)); w.WriteRaw(Pose(joints[22].p, joints[22].q));
                    w.WriteArrayHeader(5);
                    for (int f = 0; f < 5; f++)
                    {
                        w.WriteArrayHeader(1);
                        w.WriteArrayHeader(4);
                        foreach (var bone in joints.Skip(2 + 4 * f).Take(4))
                        {
                            w.WriteArrayHeader(3); w.WriteRaw(Pose(bone.p, bone.q)); w.Write(bone.length); w.Write(bone.width);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In a step: each Leap skeleton device gives as its bones the joints of the hand of its side that its device
        /// tracks (by Leap bone index, in the scene's frame: the device's z mirrored), and each enabled Leap smart
        /// attach attaches its in-field tracker to its skeleton once its hand has been seen (confidence above 0.5) for
        /// its attach timer, and, when it detaches while not visible, detaches it once the hand is gone for its detach timer.
        /// </summary>
        private void Leap()
        {
            foreach (Component c in m_components.Values.Where(c => c.type == "hand/LeapSkeletonDevice"))
                if (LeapHand(c) is var (_, position, grab))
                {
                    var joints = LeapJoints(Left(c), position, grab);
                    c.values["bones"] = Bones(Enumerable.Range(0, joints.Count).ToDictionary(i => i,
                        i => Pose(new[] { joints[i].p[0], joints[i].p[1], -joints[i].p[2] }, new[] { -joints[i].q[0], -joints[i].q[1], joints[i].q[2], joints[i].q[3] })));
                }
            foreach (Component c in m_components.Values.Where(c => c.type == "hand/LeapSmartAttach"))
            {
                Component device = Referenced(c, "leap_device"), tracker = Referenced(c, "infield_tracker");
                bool enabled = Flag(c, "enabled", "enable_at_start");
                if (device == null || tracker == null || !enabled || !c.values.ContainsKey("skeleton_id"))
                    continue;
                bool visible = LeapHand(device) is var (confidence, _, _) && confidence > 0.5, attached = Flag(tracker, "attached");
                if (visible == attached || !visible && !Flag(c, "detach_when_not_visible"))
                {
                    m_leap_change.Remove(c.id);
                    continue;
                }
                if (!m_leap_change.TryGetValue(c.id, out double since))
                    m_leap_change[c.id] = since = m_physical_time;
                if (m_physical_time - since + 1e-9 < Number(c, visible ? "attach_timer" : "detach_timer"))
                    continue;
                m_leap_change.Remove(c.id);
                tracker.values["attached"] = Bool(visible);
                if (visible)
                    tracker.values["target"] = c.values["skeleton_id"];
                else
                    tracker.values.Remove("target");
                Console.WriteLine("Leap smart attach " + c.fullname + (visible ? " attached " : " detached ") + tracker.fullname);
            }
        }

        /// <summary>The hand a Leap skeleton device's device tracks on its side (its confidence, palm and grab), or null.</summary>
        private (float confidence, double[] position, double grab)? LeapHand(Component device)
        {
            return m_leap.TryGetValue((int)Number(device, "device_id"), out var hands) && hands.TryGetValue(Left(device), out var hand) ? hand : null;
        }

        /// <summary>Whether a Leap skeleton device tracks a left hand (its side as configured, or as set since).</summary>
        private static bool Left(Component device) => Flag(device, "hand_side", "is_left");
    }
}
