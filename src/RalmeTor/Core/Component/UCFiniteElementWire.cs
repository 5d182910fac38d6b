/*
 * Builds a finite-element wire in the client from the behaviour, its beam material and its
 * configuration, then keeps the Unity nodes in step with the simulation. Read fetches node
 * positions on each call. Compressed data goes straight to the behaviour, and other data is stored
 * in one PositionTriplet per node. Interpolate should follow Read: it turns those triplets into
 * displacements through the injected interpolation and passes them to the behaviour. Read sets
 * m_dataCompressed, which tells Interpolate to skip its work when the behaviour was already
 * updated from compressed data.
 */
using RalmeTor.Core;
using xde.client.core;
using xde_types.core;
using xde.unity.math;
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Component
{
    class UCFiniteElementWire : UnityComponent<xde.client.core.FEWire, XdeFiniteElementWire>, IBodyComponent
    {
        // Retrieving managers
        [Inject] private XdeNetwork.XdeInterpolation m_interpolation;
        
        /// <summary>
        /// Reused buffer for read_positions. Its compressed flag decides which path Read takes.
        /// </summary>
        wire_positions vector = xde_wire_positions.default_value();

        /// <summary>
        /// Holds one triplet per node, kept across Reads so interpolation has history. It is
        /// rebuilt when the node count changes, together with m_interPositions, which holds
        /// Interpolate's output at the same length.
        /// </summary>
        PositionTriplet[] m_positionsTriplets = new PositionTriplet[0];
        private bool m_dataCompressed;
        Displacement[] m_interPositions = new Displacement[0];

        public override void Configure()
        {
            // The instance ID keeps names distinct when several wires share a game object name.
            m_icc.p_name = string.Format("{0}_fewire_{1}", m_behaviour.name, m_behaviour.GetInstanceID());

            if (m_behaviour.contactMaterial != null)
            {
                m_icc.p_contact_material = m_behaviour.contactMaterial.Id;
            }
            m_icc.p_nb_nodes = m_behaviour.nbNodes;
            m_icc.p_ambient_damping = m_behaviour.translationAmbientDamping;

            var bMat = m_behaviour.beamMaterial;
            if (bMat == null)
            {
                throw new System.Exception("Finite Element Wire  <" + m_behaviour.name + "> doesn't have any material");
            }
            m_icc.p_damping_coeff = bMat.damping;
            // Only TIMOSHENKO maps to the Composition mode. Every other stiffness mode maps to
            // Diagonal.
            var mode = bMat.stiffnessComputationMode == xde_types.core.beam_stiffness_computation_mode.TIMOSHENKO ? xde_types.core.wire_stiffness_computation_mode.Composition : xde_types.core.wire_stiffness_computation_mode.Diagonal;
            m_icc.p_stiffness_computation_mode = mode;
            m_icc.p_radius = bMat.Radius;

            //Geometry computations should be done before transform has been modified and if unity is used as reference system

            Displacement worldToDescription;
            if (mode == xde_types.core.wire_stiffness_computation_mode.Composition)
            {
                m_icc.p_linear_mass = bMat.LinearMass;
                // Composition needs exactly one layer, otherwise Configure throws. The layer's
                // Young value is multiplied by 1e9, so 200 becomes 2e11.
                if (bMat.composition != null && bMat.composition.Length == 1)
                {
                    var mat = bMat.composition[0];
                    m_icc.p_young = mat.young * 1e9;
                }
                else
                {
                    throw new System.Exception("Finite Element Wire " + m_behaviour.name + " material needs to have one layer");
                }
            }
            else
            {
                m_icc.p_linear_mass = bMat.linearMass;
                m_icc.p_axial_stiffness = bMat.diagonalStiffness.axialStiffness;
            }

            // Computing conversion between local body coordinates to world
            worldToDescription = Displacement.FromTransformWorld(m_behaviour.transform);

            // Configuring params specific to configuration types
            m_icc.p_configuration_type = m_behaviour.configurationType;
            // In disp configuration, each reference pose is premultiplied by the transform's world
            // displacement, taken before anything changes the transform. Pos configuration only
            // uses the start and end positions.
            if (m_behaviour.configurationType == xde_types.core.wire_configuration.wire_pos_config)
            {
                m_icc.p_reference_start = m_behaviour.referenceStartPosition.position;
                m_icc.p_reference_end = m_behaviour.referenceEndPosition.position;
                m_icc.p_nb_nodes = m_behaviour.nbNodes;
            }
            else if (m_behaviour.configurationType == xde_types.core.wire_configuration.wire_disp_config)
            {
                m_icc.p_reference_positions.positions.Clear();
                for (int j = 0; j < m_behaviour.referenceConfiguration.Length; j++)
                {
                    m_icc.p_reference_positions.positions.Add(worldToDescription * m_behaviour.referenceConfiguration[j]);
                }
            }

            // Start velocities are appended to the client list as given, without the world
            // displacement applied to poses.
            for (int i = 0; i < m_behaviour.startVelocities.Length; i++)
            {
                m_icc.p_start_velocities.positions.Add(m_behaviour.startVelocities[i]);
            }
            bool startConfigOk = true;
            // A custom start configuration must match the node count: nbNodes for pos
            // configuration, the number of reference poses for disp. With nbNodes 10 and 8 start
            // poses, an error is logged and the wire falls back to its default start.
            if (m_behaviour.customStartConfiguration)
            {
                // Checking custom configuration params
                if (m_behaviour.configurationType == xde_types.core.wire_configuration.wire_pos_config)
                {
                    if (m_behaviour.nbNodes != m_behaviour.startConfiguration.Length)
                    {
                        Debug.LogError("XdeFiniteElementWire : Start configuration should have " + m_behaviour.nbNodes
                            + " nodes. Ignoring");
                        startConfigOk = false;
                    }
                }
                if (m_behaviour.configurationType == xde_types.core.wire_configuration.wire_disp_config)
                {
                    if (m_behaviour.referenceConfiguration.Length != m_behaviour.startConfiguration.Length)
                    {
                        Debug.LogError("XdeFiniteElementWire : Start configuration should have " + m_behaviour.referenceConfiguration.Length
                            + " nodes. Ignoring");
                        startConfigOk = false;
                    }
                }
            }

            if (startConfigOk)
            {
                m_icc.p_custom_start_position = m_behaviour.customStartConfiguration;
                if (m_behaviour.customStartConfiguration)
                {
                    m_icc.p_start_position.positions.Clear();
                    for (int i = 0; i < m_behaviour.startConfiguration.Length; i++)
                    {
                        m_icc.p_start_position.positions.Add(worldToDescription * m_behaviour.startConfiguration[i]);
                    }
                }
            }
            else
            {
                m_icc.p_custom_start_position = false;
            }

            // Each enabled attach point gets its node index from the behaviour. The index is
            // stored on both the attach point and its component before the component is added.
            // Disabled entries are logged and skipped.
            if (m_behaviour.attachPoints != null && m_behaviour.attachPoints.Length > 0)
            {
                for (int i = 0; i < m_behaviour.attachPoints.Length; ++i)
                {
                    var ciaObject = m_behaviour.attachPoints[i];
                    if (XdeBehaviour.EnabledInHierarchy(ciaObject))
                    {
                        ciaObject.computedIndex = m_behaviour.GetAttachIndex(ciaObject);
                        ciaObject.Component.p_node_index = ciaObject.computedIndex;
                        m_icc.attach_points.Add(m_behaviour.attachPoints[i].Component);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning(string.Format("Finite Element wire : attach point #{0} was null or inactive and ignored", i), m_behaviour);
                    }
                }
            }

            m_icc.p_compression.enabled = m_behaviour.useCompression;
            // The angle tolerance is given in degrees and is converted to radians.
            m_icc.p_compression.angle_tolerance = Mathf.Deg2Rad * m_behaviour.angleTolerance;
            m_icc.p_compression.max_skip = m_behaviour.maxSkip;
        }

        public void RegisterInterpolation()
        {
            m_manager.RegisterBody(m_icc, m_behaviour);
        }
        
        public override void Read()
        {
            m_icc.read_positions(ref vector);
            m_manager.Client.BoundingBoxMin(m_icc.getId());
            m_manager.Client.BoundingBoxSize(m_icc.getId());

            // Use new compressed configuration if XDe Composer has provided it
            if (vector.compressed)
            {
                m_behaviour.UpdateNodes(ref vector);
                m_dataCompressed = true;
                return;
            }

            // Add to data array, or create it
            if (m_positionsTriplets.Length == vector.positions.Count)
            {
                for(int i = 0; i < vector.positions.Count; i++)
                {
                    m_positionsTriplets[i].SetNewDisplacement(new Displacement(vector.positions[i], Quaternion.identity));
                }
            }
            else
            {
                m_positionsTriplets = new PositionTriplet[vector.positions.Count];
                m_interPositions = new Displacement[vector.positions.Count];
                for (int i = 0; i < vector.positions.Count; i++)
                {
                    var newTriplet = new PositionTriplet();
                    newTriplet.SetNewDisplacement(new Displacement(vector.positions[i], Quaternion.identity));
                    m_positionsTriplets[i] = newTriplet;
                }
            }
            m_dataCompressed = false;
        }

        public void Interpolate(bool published)
        {
            // Skipped when nothing was published or when Read already applied compressed data.
            if(!published || m_dataCompressed)
            {
                return;
            }

            // Interpolate or not
            if (m_positionsTriplets.Length > 0 && m_positionsTriplets[0].IsInitialized)
            {
                for (int i = 0; i < m_positionsTriplets.Length; i++)
                {
                    m_interPositions[i] = m_interpolation.UpdatePosition(m_positionsTriplets[i]);
                }
                m_behaviour.UpdateNodes(m_interPositions);
            }
        }
    }
}
