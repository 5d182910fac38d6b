using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core.Utils;
using RalmeTor.Core.Component;
using xde.unity.math;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// A wire simulated with finite elements: its nodes are defined by two end transforms (ByEnds)
    /// or by a reference configuration (ByConfiguration), in this object's frame, optionally with
    /// a custom start configuration, and bodies attach to its nodes.
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Finite Element Wire")]
    public class XdeFiniteElementWire : XdeBody
    {
        [Inject]
        UCFiniteElementWire m_component;

        public BeamMaterial beamMaterial;
        public xde_types.core.wire_configuration configurationType = xde_types.core.wire_configuration.wire_pos_config;
        public double translationAmbientDamping;
        public int nbNodes = 20;
        public Transform referenceStartPosition;
        public Transform referenceEndPosition;
        public Displacement[] referenceConfiguration = new Displacement[0];
        public bool customStartConfiguration;
        public Displacement[] startConfiguration = new Displacement[0];
        public Twist[] startVelocities = new Twist[0];
        public XdeCircularBeamAttach[] attachPoints;

        public bool useCompression;
        [Tooltip("Deg")]
        public float angleTolerance = 5f;
        public int maxSkip = 5;

        /// <summary>
        /// The nodes as the server last gave them, in the world.
        /// </summary>
        public Displacement[] nodePositions = new Displacement[0];

        public override IUnityComponent UnityComponent => m_component;
        public override IBodyComponent BodyInterface => m_component;
        public override xde.client.core.Body BodyClientComponent => m_component?.ClientComponent;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public int NbNodes => configurationType == xde_types.core.wire_configuration.wire_disp_config ? referenceConfiguration.Length : nbNodes;

        /// <summary>
        /// Length of the wire along its reference nodes, and length of one segment.
        /// </summary>
        public float BeamLength
        {
            get
            {
                if (configurationType == xde_types.core.wire_configuration.wire_pos_config)
                    return referenceStartPosition != null && referenceEndPosition != null ? Vector3.Distance(referenceStartPosition.position, referenceEndPosition.position) : 0;
                float length = 0;
                for (int i = 1; i < referenceConfiguration.Length; i++)
                    length += Vector3.Distance(referenceConfiguration[i - 1].position, referenceConfiguration[i].position);
                return length;
            }
        }

        public float SegmentLength => NbNodes > 1 ? BeamLength / (NbNodes - 1) : 0;

        public void UpdateNodes(Displacement[] points)
        {
            if (nodePositions.Length != points.Length)
                nodePositions = new Displacement[points.Length];
            points.CopyTo(nodePositions, 0);
        }

        public void UpdateNodes(ref xde_types.core.wire_positions values)
        {
            if (nodePositions.Length != values.positions.Count)
                nodePositions = new Displacement[values.positions.Count];
            for (int i = 0; i < values.positions.Count; i++)
                nodePositions[i] = new Displacement(values.positions[i], Quaternion.identity);
        }

        /// <summary>
        /// The node an attach point takes: by index, first or last node, proportion of the length,
        /// or the node nearest to the attached body.
        /// </summary>
        public int GetAttachIndex(XdeCircularBeamAttach attach)
        {
            int last = NbNodes - 1;
            switch (attach.mode)
            {
                case xde_types.core.beam_attach_mode.BEAM_ATTACH_BY_INDEX:
                    return attach.nodeId;
                case xde_types.core.beam_attach_mode.Start:
                    return 0;
                case xde_types.core.beam_attach_mode.End:
                    return last;
                case xde_types.core.beam_attach_mode.Proportion:
                    return Mathf.Clamp(Mathf.RoundToInt(attach.proportion * last), 0, last);
                case xde_types.core.beam_attach_mode.Pos:
                    if (attach.body == null)
                        return -1;
                    Vector3 p = attach.body.transform.position;
                    if (configurationType == xde_types.core.wire_configuration.wire_pos_config && !customStartConfiguration)
                    {
                        if (referenceStartPosition == null || referenceEndPosition == null)
                            return 0;
                        Vector3 v = referenceEndPosition.position - referenceStartPosition.position;
                        return Mathf.Clamp(Mathf.RoundToInt(Vector3.Dot(v, p - referenceStartPosition.position) / v.sqrMagnitude * last), 0, last);
                    }
                    Displacement[] nodes = customStartConfiguration ? startConfiguration : referenceConfiguration;
                    Displacement local = Displacement.FromTransformWorld(transform);
                    int nearest = 0;
                    float best = float.MaxValue;
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        float d = (p - (local * nodes[i]).position).sqrMagnitude;
                        if (d < best)
                        {
                            best = d;
                            nearest = i;
                        }
                    }
                    return nearest;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads the reference configuration from a CSV file of positions (one node a line), the
        /// node frames oriented along the wire, scaled by scale.
        /// </summary>
        public void ImportReferencePosition(string file_path, float scale)
        {
            CSVParser.ParseCSV(file_path, out List<List<string>> lines);
            var positions = new List<Vector3>(lines.Count);
            Vector3 v = new Vector3();
            foreach (List<string> line in lines)
            {
                if (!CSVParser.TryParse(line, ref v))
                    break;
                positions.Add(scale * v);
            }
            referenceConfiguration = XdeCircularBeam.NonOrientedConfig(positions.ToArray());
        }

        /// <summary>
        /// Reads the reference configuration from a CSV file of displacements (one node a line).
        /// </summary>
        public void ImportReferenceConfiguration(string file_path, float scale)
        {
            referenceConfiguration = ReadDisplacements(file_path, scale);
        }

        /// <summary>
        /// Reads the custom start configuration from a CSV file of displacements (one node a line).
        /// </summary>
        public void ImportStartConfiguration(string file_path, float scale)
        {
            startConfiguration = ReadDisplacements(file_path, scale);
        }

        private static Displacement[] ReadDisplacements(string file_path, float scale)
        {
            CSVParser.ParseCSV(file_path, out List<List<string>> lines);
            var result = new List<Displacement>(lines.Count);
            foreach (List<string> line in lines)
            {
                var d = new Displacement();
                if (!CSVParser.TryParse(line, ref d))
                    break;
                d.position = scale * d.position;
                result.Add(d);
            }
            return result.ToArray();
        }
    }
}
