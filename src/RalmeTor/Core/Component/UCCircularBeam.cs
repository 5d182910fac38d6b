/*
 * Builds a client beam from a circular-beam behaviour and feeds node poses back to it every cycle.
 * Configure copies the name, material, stiffness model, reference and start configurations, attach
 * points and compression settings, working in the beam's world frame. Read fetches node
 * displacements and undoes bounding-box normalisation when present. It then either hands
 * compressed data straight to the behaviour or stores it in per-node position triplets.
 * Interpolate, called with a published flag, turns those triplets into interpolated displacements
 * through the injected XdeInterpolation and updates the nodes.
 */
using System;
using UnityEngine;
using xde.core;
using xde_types;
using xde.unity.math;
using RalmeTor.Core.Monitoring;

using XdeNetwork;
using Zenject;

namespace RalmeTor.Core.Component
{
    using pt = xde_types.core.beam_positions;
    using ptt = xde_types.core.xde_beam_positions;

    using sg = xde.client.core;

    internal class UCCircularBeam : UnityComponent<sg.Beam, XdeCircularBeam>, IBodyComponent
    {
        [Inject]
        private XdeInterpolation m_interpolation;

        /// <summary>
        /// Set by Read when the last data was compressed. Interpolate then leaves the nodes alone,
        /// since UpdateNodes was already called.
        /// </summary>
        private bool m_dataCompressed = false;

        public override void Configure()
        {
            XdeCircularBeam beamBehaviour = m_behaviour;

            m_icc.p_name = m_behaviour.name + "_beam_" + beamBehaviour.GetInstanceID();

            if (beamBehaviour.contactMaterial != null)
                m_icc.p_contact_material = beamBehaviour.contactMaterial.Id;
            m_icc.p_nb_nodes = beamBehaviour.straightBeamNbNodes;
            m_icc.p_weigth_enabled = beamBehaviour.weightEnabledOnStart;
            m_icc.p_ambient_trans_damping = beamBehaviour.translationAmbientDamping;

            BeamMaterial bm = beamBehaviour.beamMaterial;
            // A beam without a material cannot be configured, so Configure aborts with an
            // exception.
            if(bm == null)
            {
                throw new Exception("Beam <" + beamBehaviour.name + "> doesn't have any material");
            }
            m_icc.p_damping_coeff = bm.damping;

            m_icc.p_stiffness_computation_mode = bm.stiffnessComputationMode;

            // The Timoshenko model takes per-layer material data and needs at least one layer; the
            // other mode takes the diagonal stiffness terms and a single radius.
            if (bm.stiffnessComputationMode == xde_types.core.beam_stiffness_computation_mode.TIMOSHENKO)
            {
                m_icc.p_linear_mass = bm.LinearMass;

                if (bm.composition == null || bm.composition.Length == 0) throw new Exception("A beam must have at least one layer in its composition");
                for (int i = 0; i < bm.composition.Length; ++i)
                {
                    xde_types.core.beam_material m = new xde_types.core.beam_material();
                    // Each layer's young value is scaled by 1e9 before it is sent.
                    m.young = bm.composition[i].young * 1e9;
                    m.poisson = bm.composition[i].poissonRatio;
                    m.radius = bm.composition[i].radius;
                    m_icc.p_composition.materials.Add(m);
                }
            }
            else
            {
                m_icc.p_linear_mass = bm.linearMass;
                m_icc.p_radius = bm.radius;

                m_icc.p_torsional_stiffness = bm.diagonalStiffness.torsionalStiffness;
                m_icc.p_axial_stiffness = bm.diagonalStiffness.axialStiffness;
                m_icc.p_bending_stiffness_Y = bm.diagonalStiffness.bendingStiffnessY;
                m_icc.p_bending_stiffness_Z = bm.diagonalStiffness.bendingStiffnessZ;
                m_icc.p_transverse_shear_stiffness_Y = bm.diagonalStiffness.transverseShearStiffnessY;
                m_icc.p_transverse_shear_stiffness_Z = bm.diagonalStiffness.transverseShearStiffnessZ;
            }
            // This is the beam's world pose. Reference and start configurations are local to it
            // and are mapped to world by left-multiplying it.
            Displacementd ref_frame = Displacementd.FromTransformWorld(m_behaviour.transform);
            // The removed "positions" type is converted to displacements before the type is sent.
            if(m_behaviour.configurationType == xde_types.core.beam_configuration.configuration_positions)
            {
                Debug.LogWarning("Deprecation warning : configuration type positions has been removed, converting it to displacements",
                    m_behaviour.gameObject);
                m_behaviour.ConvertPositionsConfig();
            }
            // Read after the conversion above, so that the converted type is the one sent.
            m_icc.p_configuration_type = beamBehaviour.configurationType;
            if (beamBehaviour.configurationType == xde_types.core.beam_configuration.Straight)
            {
                // A straight beam is defined by the world positions of its start and end
                // transforms and a node count.
                m_icc.p_reference_start = beamBehaviour.referenceStartPosition.position;
                m_icc.p_reference_end = beamBehaviour.referenceEndPosition.position;
                m_icc.p_nb_nodes = beamBehaviour.straightBeamNbNodes;
            }
            else if (beamBehaviour.configurationType == xde_types.core.beam_configuration.NonOriented)
            {
                m_icc.p_reference_displacements.positions.Clear();
                for (int i = 0; i < beamBehaviour.referenceConfiguration.Length; i++)
                {
                    m_icc.p_reference_displacements.positions.Add(ref_frame * Displacementd.CastAndNormalize(beamBehaviour.referenceConfiguration[i]));
                }
            }

            for (int i = 0; i < beamBehaviour.startVelocities.Length; i++)
            {
                m_icc.p_start_velocities.velocities.Add(beamBehaviour.startVelocities[i]);
            }

            // A custom start configuration must match the node count. For a straight beam with 10
            // nodes and 8 start entries, an error is logged and the custom start is turned off.
            bool startConfOk = true;
            if (beamBehaviour.customStartConfiguration)
            {
                if (beamBehaviour.configurationType == xde_types.core.beam_configuration.Straight &&
                    beamBehaviour.straightBeamNbNodes != beamBehaviour.startConfiguration.Length)
                {
                    Debug.LogError("XdeBeam : Start configuration should have " + beamBehaviour.straightBeamNbNodes + " nodes. Ignoring");
                    startConfOk = false;
                }
                if (beamBehaviour.configurationType == xde_types.core.beam_configuration.NonOriented &&
                    beamBehaviour.referenceConfiguration.Length != beamBehaviour.startConfiguration.Length)
                {
                    Debug.LogError("XdeBeam : Start configuration should have " + beamBehaviour.referenceConfiguration.Length + " nodes. Ignoring");
                    startConfOk = false;
                }
            }

            if (startConfOk)
            {
                m_icc.p_custom_start_position = beamBehaviour.customStartConfiguration;
                if (beamBehaviour.customStartConfiguration)
                {
                    m_icc.p_start_position.positions.Clear();
                    for (int i = 0; i < beamBehaviour.startConfiguration.Length; i++)
                    {
                        m_icc.p_start_position.positions.Add(ref_frame * Displacementd.CastAndNormalize(beamBehaviour.startConfiguration[i]));
                    }
                }
            }
            else
                m_icc.p_custom_start_position = false;

            //Insert attach points into the IP
            if (beamBehaviour.attachPoints != null && beamBehaviour.attachPoints.Length != 0)
            {
                for (int i = 0; i < beamBehaviour.attachPoints.Length; ++i)
                {
                    var ap = beamBehaviour.attachPoints[i];
                    // Disabled or null attach points are skipped with a warning, so the attach
                    // list may be shorter than the array.
                    if (XdeBehaviour.EnabledInHierarchy(ap))
                    {
                        // The node index is computed once and stored on both the behaviour and its
                        // client component.
                        ap.computedIndex = beamBehaviour.GetAttachIndex(ap);
                        ap.Component.p_node_index = ap.computedIndex;
                        m_icc.attach_points.Add(beamBehaviour.attachPoints[i].Component);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Circular Beam : attach point #{0} was null or inactive and ignored", i), beamBehaviour);
                    }
                }
            }

            m_icc.p_beam_compression.enabled = beamBehaviour.useCompression;
            // Angle tolerance is entered in degrees and sent in radians.
            m_icc.p_beam_compression.angle_tolerance = Mathf.Deg2Rad * beamBehaviour.angleTolerance;
            m_icc.p_beam_compression.max_skip = beamBehaviour.maxSkip;
        }

        public void RegisterInterpolation()
        {
            // Hands the client beam and its behaviour to the manager for body registration.
            m_manager.RegisterBody(m_icc, m_behaviour);
        }

        /// <summary>
        /// These buffers are reused across Read calls; the arrays are reallocated only when the
        /// node count changes.
        /// </summary>
        pt vector = ptt.default_value();
        PositionTriplet[] m_positionsTriplets = new PositionTriplet[0];
        Displacement[] m_interPositions = new Displacement[0];
        Displacement disp = xde_displacementf.default_value();

        public override void Read()
        {
            m_icc.read_positions(ref vector);

            var boundingBoxMin = m_manager.Client.BoundingBoxMin(m_icc.getId());
            var boundingBoxSize = m_manager.Client.BoundingBoxSize(m_icc.getId());
            // The first node's compression level decides for all nodes. Positions then arrive
            // normalised to the bounding box, so x 0.5 with size 2 and minimum -1 becomes 0.5·2 −
            // 1 = 0.
            if (vector.positions[0].compression_level > 0)
            {
                for (int i = 0; i < vector.positions.Count; ++i)
                {
                    disp = vector.positions[i].displacement;
                    disp.position.x = disp.position.x * boundingBoxSize.x + boundingBoxMin.x;
                    disp.position.y = disp.position.y * boundingBoxSize.y + boundingBoxMin.y;
                    disp.position.z = disp.position.z * boundingBoxSize.z + boundingBoxMin.z;
                    vector.positions[i] = new NormalizedDisplacement(disp);
                }
            }

            // Compressed data bypasses interpolation: the behaviour updates its nodes from the raw
            // vector, and the triplets keep their old state.
            if (vector.compressed)
            {
                m_behaviour.UpdateNodes(ref vector);
                m_dataCompressed = true;
                return;
            }

            // When the node count is unchanged, each existing triplet receives the new
            // displacement; otherwise both arrays are rebuilt with new triplets.
            if (m_positionsTriplets.Length == vector.positions.Count)
            {
                for (int i = 0; i < vector.positions.Count; i++)
                {
                    m_positionsTriplets[i].SetNewDisplacement(vector.positions[i].displacement);
                }
            }
            else
            {
                m_positionsTriplets = new PositionTriplet[vector.positions.Count];
                m_interPositions = new Displacement[vector.positions.Count];
                for (int i = 0; i < vector.positions.Count; i++)
                {
                    PositionTriplet pt = new PositionTriplet();
                    pt.SetNewDisplacement(vector.positions[i].displacement);
                    m_positionsTriplets[i] = pt;
                }
            }

            m_dataCompressed = false;
        }

        public void Interpolate(bool published)
        {
            // Nothing happens unless the caller marks the frame as published and the last Read was
            // uncompressed.
            if (!published || m_dataCompressed) return;

            // The first triplet's state stands for the whole array.
            if (m_positionsTriplets.Length > 0 && m_positionsTriplets[0].IsInitialized)
            {
                for (int i = 0; i < m_positionsTriplets.Length; i++)
                {
                    // Each node's triplet becomes one interpolated displacement, collected in a
                    // reused array before the single UpdateNodes call.
                    m_interPositions[i] = m_interpolation.UpdatePosition(m_positionsTriplets[i]);
                }

                m_behaviour.UpdateNodes(m_interPositions);
            }
        }
    }
}
