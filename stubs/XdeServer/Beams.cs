// Stands in for the physics server's beams (cables): no dynamics, a beam's nodes rest where its configuration, a setPositions or its stretcher's reference puts them, its attach points' nodes go with their bodies, and they are published as its positions.
using System;
using System.Buffers;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using xsm2;

namespace PhysicsServer
{
    public partial class Scene
    {
        /// <summary>The nodes (world poses) of each beam, once it has started.</summary>
        private readonly Dictionary<long, List<(double[] p, double[] q)>> m_nodes = new Dictionary<long, List<(double[] p, double[] q)>>();

        /// <summary>
        /// In a step (and as a scene comes): each beam starts at its start configuration (custom start) or its reference
        /// (straight: nb_nodes evenly from reference_start to reference_end; non oriented: its reference displacements); a
        /// stretcher's new reference is where its beam rests next; an attached node goes with its body, where it was on it
        /// when the scene came (the others stay). Each beam's nodes are its positions (beam_positions, not compressed).
        /// </summary>
        private void Beams()
        {
            foreach (Component stretcher in m_components.Values.Where(c => c.type == "core/BeamStretcher" && c.values.ContainsKey("reference")).ToList())
            {
                if (Referenced(stretcher, "beam") is Component stretched)
                {
                    var nodes = m_nodes[stretched.id] = Displacements(stretcher.values["reference"]);
                    double length = nodes.Zip(nodes.Skip(1), (a, b) => Math.Sqrt(Enumerable.Range(0, 3).Sum(k => (b.p[k] - a.p[k]) * (b.p[k] - a.p[k])))).Sum();
                    Console.WriteLine("beam " + stretched.fullname + " stretched to " + length.ToString("0.000", CultureInfo.InvariantCulture) + " m (" + nodes.Count + " nodes)");
                }
                stretcher.values.Remove("reference");
            }
            foreach (Component beam in m_components.Values.Where(c => c.type == "core/Beam"))
            {
                if (!m_nodes.TryGetValue(beam.id, out var nodes))
                    m_nodes[beam.id] = nodes = Flag(beam, "custom_start_position") && beam.values.ContainsKey("start_position") ? Displacements(beam.values["start_position"])
                        : Number(beam, "configuration_type") == 1 ? Displacements(beam.values.TryGetValue("reference_displacements", out byte[] d) ? d : null)
                        : Straight(Vector(beam, "reference_start"), Vector(beam, "reference_end"), (int)Number(beam, "nb_nodes"));
                // an attach point's node is carried by its body, where it was on the body when the scene came
                foreach (Component attach in ReferencedList(beam, "attach_points"))
                    if (Referenced(attach, "body") is Component body && body.values.TryGetValue("position", out byte[] at)
                        && (int)Number(attach, "node_index") is int i && i >= 0 && i < nodes.Count)
                        nodes[i] = KeptOn(attach, "node_offset", Pose(at), nodes[i]);
                if (nodes.Count == 0)
                    continue; // no node, no positions to publish
                beam.values["positions"] = Wire.Item((ref MessagePackWriter w) =>
                {
                    w.WriteArrayHeader(3);
                    w.WriteArrayHeader(nodes.Count);
                    foreach (var node in nodes)
                    {
                        w.WriteArrayHeader(2);
                        WriteDisplacementf(ref w, node);
                        w.Write(0); // compression level
                    }
                    w.Write(false);
                    w.WriteArrayHeader(0);
                });
            }
        }

        /// <summary>setPositions of a beam puts its nodes there; getCurrentConfiguration gives them (vector_displacementf).</summary>
        private byte[] BeamOperation(Component beam, string op, Args a)
        {
            if (op == "setPositions")
            {
                m_nodes[beam.id] = Displacements(a.Raw(0));
                return Bool(true);
            }
            var nodes = m_nodes.TryGetValue(beam.id, out var n) ? n : new List<(double[] p, double[] q)>();
            return Wire.Item((ref MessagePackWriter w) =>
            {
                w.WriteArrayHeader(1);
                w.WriteArrayHeader(nodes.Count);
                foreach (var node in nodes)
                    WriteDisplacementf(ref w, node);
            });
        }

        private static void WriteDisplacementf(ref MessagePackWriter w, (double[] p, double[] q) d)
        {
            w.WriteArrayHeader(2);
            w.WriteArrayHeader(3);
            foreach (double v in d.p) w.Write((float)v);
            w.WriteArrayHeader(4);
            foreach (double v in d.q) w.Write((float)v);
        }

        /// <summary>A vector of displacements ([[displacement...]]), in floats or doubles.</summary>
        private static List<(double[] p, double[] q)> Displacements(byte[] raw)
        {
            var list = new List<(double[] p, double[] q)>();
            if (raw == null)
                return list;
            var r = new MessagePackReader(raw);
            r.ReadArrayHeader();
            int n = r.ReadArrayHeader();
            for (int i = 0; i < n; i++)
                list.Add(Pose(r.ReadRaw().ToArray()));
            return list;
        }

        private static List<(double[] p, double[] q)> Straight(double[] start, double[] end, int count)
        {
            return Enumerable.Range(0, count).Select(i => (Enumerable.Range(0, 3).Select(k => start[k] + (end[k] - start[k]) * i / (count - 1.0)).ToArray(), new double[] { 0, 0, 0, 1 })).ToList();
        }
    }
}
