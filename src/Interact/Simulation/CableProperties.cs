/*
 * Holds one cable's settings (node count, radius, color, physics material, preform state,
 * collision rule and contact material) in serialized fields, and mirrors radius, material and
 * color onto the assigned XdeCircularBeam whenever one is set. GenerateNodes reads the computed
 * beam descriptions and writes them into the beam's configurations. It either keeps the computed
 * shape as the rest shape (preformed) or uses a straightened rest shape and starts the beam from
 * the computed shape (not preformed). PhysicsMaterial fills any argument left at -1 from the
 * per-type defaults in CableLibrary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XdeGeometry;
using xde.unity.math;
using RalmeTor.Core;
using RalmeTor.Core.Collision;

namespace Interact.Simulation
{
    [Serializable]
    public class Cable
    {
        [SerializeField]
        private XdeCircularBeam m_circularBeam;
        [SerializeField]
        private PhysicsMaterial m_material;
        [SerializeField]
        private XdeCollisionRule m_collisionRule;
        [SerializeField]
        private XdeContactMaterial m_contactMaterial;

        public XdeCollisionRule CollisionRule
        {
            get => m_collisionRule; set
            {
                m_collisionRule = value;
            }
        }

        public XdeContactMaterial ContactMaterial
        {
            get => m_contactMaterial; set
            {
                m_contactMaterial = value;
            }
        }

        /// <summary>
        /// Computed cables are used when generating cable from a 3D models
        /// </summary>
        public List<BeamDescription> ComputedCables
        {
            get => m_computedCables;
            set => m_computedCables = value;
        }

        [SerializeField]
        private List<BeamDescription> m_computedCables = new List<BeamDescription>(); 

        public XdeCircularBeam CircularBeam
        {
            get => m_circularBeam;
            set => m_circularBeam = value;
        }


        /// <summary>
        /// Raised only by the NumberOfNodes setter, and only for a real change to a value above 1.
        /// </summary>
        public event System.Action OnNumberOfNodesChanged;

        /// <summary>
        /// Gets/Sets number of nodes needed to discretize cable length
        /// </summary>
        public int NumberOfNodes
        {
            get => m_numberOfNodes;
            set { 
                if (value > 1)
                {
                    if (m_numberOfNodes != value) 
                    {
                        // The event fires before the field is updated, so handlers that read
                        // NumberOfNodes still see the old count.
                        OnNumberOfNodesChanged?.Invoke();
                        m_numberOfNodes = value;
                    }
                }
            }
        }
        [SerializeField]
        private Color m_color = Color.white;
        /// <summary>
        /// Gets/Sets color used to represent this cable
        /// </summary>
        public Color Color 
        {
            get
            {
                // When a beam is assigned and its renderer has a shared material, that material's
                // color wins over the stored field, so the stored color can be stale.
                if (m_circularBeam != null && m_circularBeam.GetComponent<MeshRenderer>().sharedMaterial != null)
                    return m_circularBeam.GetComponent<MeshRenderer>().sharedMaterial.color;
                else
                    return m_color;
            }
            set 
            {
                // The stored color is always updated, and the beam's shared material is recolored
                // too, which in Unity affects every renderer sharing that material.
                m_color = value;
                if (m_circularBeam != null)
                    m_circularBeam.GetComponent<MeshRenderer>().sharedMaterial.color = m_color;
            }
        }

        [SerializeField]
        private int m_numberOfNodes = 2;

        [SerializeField]
        private double m_radius = 0.01;
        /// <summary>
        /// Gets/Sets cable radius
        /// </summary>
        public double Radius
        {
            get
            {
                // With a beam and beam material present, the radius is read from the first
                // composition entry, so a radius set directly on the beam is what callers see.
                if(m_circularBeam != null && m_circularBeam.beamMaterial != null)
                    return m_circularBeam.beamMaterial.composition[0].radius;
                else
                    return m_radius;
            }
            set
            {
                // Zero and negative radii are ignored, leaving both the field and the beam
                // unchanged; for example, setting 0 keeps a previous 0.01.
                if(value > 0)
                {
                    m_radius = value;
                    if(m_circularBeam != null && m_circularBeam.beamMaterial != null) 
                        m_circularBeam.beamMaterial.composition[0].radius = m_radius;
                }
            }
        }

        [SerializeField]
        private bool m_isPreformed = true;
        /// <summary>
        /// Gets or Sets the cable preform state, when set to not preformed, the cable has an initial strain
        ///             and is considered under no stress if generated in line or stressed if generated with an arc shape.
        ///             The goal of setting Preformed state to false is to be able to simulate cables when the distance
        ///             between their bodies is not the resting length of the cable (dependant on the catenary law).
        /// </summary>
        public bool IsPreformed 
        {
            get => m_isPreformed;
            set => m_isPreformed = value;
        }

        public Cable()
        {
            // Passing -1 for every value makes all three properties come from the RUBBER entry of
            // CableLibrary.
            m_material = new PhysicsMaterial(CableMaterialTypes.RUBBER, -1, -1, -1);
        }

        /// <summary>
        /// Copies the node count, material, radius, color and preform flag; the beam, computed
        /// cables, collision rule and contact material are not copied.
        /// </summary>
        public Cable(Cable p_cable)
        {
            m_numberOfNodes = p_cable.NumberOfNodes;
            // PhysicsMaterial is a class, so the copy shares the same material instance with the
            // source cable.
            m_material = p_cable.Material;
            // Radius and Color are read through their getters, so when the source has a beam, the
            // values come from that beam's material.
            m_radius = p_cable.Radius;
            m_color = p_cable.Color;
            m_isPreformed = p_cable.IsPreformed;
        }

        /// <summary>
        /// Re-compute CircularBeam reference and start configurations
        /// </summary>
        public void GenerateNodes()
        {
            // Does nothing when no beam is assigned. The renderer is switched off while the
            // configurations are rewritten and switched back on after the computed cables.
            if (CircularBeam != null)
            {
                CircularBeam.GetComponent<XdeBeamMeshRenderer>().enabled = false;
                foreach (var cable in ComputedCables)
                {
                    // The generated displacements start in the same space as the computed
                    // positions and are moved into the beam's local space just below.
                    var displacements = BeamUtils.GenerateDisplacements(cable.positions);
                    for (int i = 0; i < displacements.Length; i++)
                    {
                        displacements[i].pos = CircularBeam.transform.InverseTransformPoint(
                            displacements[i].pos);
                    }

                    // Each computed cable overwrites the beam's configuration, so with several
                    // entries the last one's shape is what the beam keeps.
                    if (IsPreformed)
                    {
                        MakeCablePreformed(displacements);
                    }
                    else
                    {
                        MakeCableNotPreformed(displacements, cable.positions);
                    }
                }

                CircularBeam.GetComponent<XdeBeamMeshRenderer>().enabled = true;
            }
        }

        public void MakeCablePreformed(Disp[] p_displacements)
        {
            // With no custom start configuration, the beam starts from its reference
            // configuration, so the computed shape is both rest shape and starting shape and the
            // cable begins unstressed.
            m_circularBeam.customStartConfiguration = false;

            // Copy * latest * positions for startConf and referenceConf
            Displacement[] endPositions = new Displacement[p_displacements.Length];
            for (int i = 0; i < p_displacements.Length; i++)
            {
                var node = p_displacements[i];
                endPositions[i] = new Displacement(node.pos, node.rot);
            }

            m_circularBeam.referenceConfiguration = endPositions;
        }

        public void MakeCableNotPreformed(Disp[] p_displacements, Vector3[] p_referencePositions)
        {
            // The beam starts from a separate start configuration, which allows the rest shape to
            // differ from the starting shape.
            m_circularBeam.customStartConfiguration = true;

            // GetUpperBound(0) is Length - 1, giving one distance per segment; at least one
            // position is needed because index 0 is read below.
            float[] nodeDistances = new float[p_referencePositions.GetUpperBound(0)];
            for(int i = 0; i < nodeDistances.Length; i++)
            {
                nodeDistances[i] = (p_referencePositions[i]- p_referencePositions[i+1]).magnitude;
            }

            Vector3 currentPos = p_referencePositions[0];
            Disp[] linearPositions = new Disp[p_referencePositions.Length];
            linearPositions[0] = new Disp(currentPos, Quaternion.identity);

            Vector3 currentEndPos = currentPos;
            for (int i = 0; i < nodeDistances.Length; i++)
            {
                // Lays the segments end to end along +X from the first position, keeping each
                // segment length; for example, positions (0,0,0), (0,3,0), (0,3,4) give distances
                // 3 and 4 and rest nodes at x = 0, 3 and 7.
                currentEndPos += new Vector3(nodeDistances[i],0,0);
                linearPositions[i + 1] = new Disp(currentEndPos, Quaternion.identity);
                
            }

            Displacement[] referencePositions = new Displacement[linearPositions.Length];
            for (int i = 0; i < linearPositions.Length; i++)
            {
                var node = linearPositions[i];
                referencePositions[i] = new Displacement(node.pos, node.rot);
            }

            // The straight line becomes the rest shape, so the cable's rest length equals the
            // summed segment lengths.
            m_circularBeam.referenceConfiguration = referencePositions;

            Displacement[] startPositions = new Displacement[p_displacements.Length];
            for (int i = 0; i < p_displacements.Length; i++)
            {
                var node = p_displacements[i];
                startPositions[i] = new Displacement(node.pos, node.rot);
            }

            // The start configuration is the computed shape in beam-local space, so a curved cable
            // starts stressed relative to its straight rest shape.
            m_circularBeam.startConfiguration = startPositions;
        }


        public PhysicsMaterial Material
        {
            get => m_material;
            set
            {
                m_material = value;
                // With a beam assigned, Young's modulus, Poisson ratio and density are also pushed
                // into the beam material's first composition entry.
                if (m_circularBeam != null)
                {
                    m_circularBeam.beamMaterial.composition[0].young = value.m_young;
                    m_circularBeam.beamMaterial.composition[0].poissonRatio = value.m_poissonRatio;
                    m_circularBeam.beamMaterial.composition[0].density = value.m_density;
                }
            }
        }

        [Serializable]
        public class PhysicsMaterial
        {
            /// <summary>
            /// Mathf.Epsilon is the smallest positive float, so the -1 checks below in practice
            /// match only an exact -1.
            /// </summary>
            public static readonly double Tolerance = Mathf.Epsilon;

            public CableMaterialTypes m_type;

            [UnityEngine.Serialization.FormerlySerializedAs("Young")]
            public double m_young;

            [UnityEngine.Serialization.FormerlySerializedAs("PoissonRatio")]
            public double m_poissonRatio;

            [UnityEngine.Serialization.FormerlySerializedAs("Density")]
            public float m_density;

            public PhysicsMaterial(CableMaterialTypes p_type, double p_young = -1, double p_poisson = -1,
                float p_density = -1)
            {
                this.m_type = p_type;
                // Each value equal to -1 is replaced by the library default for the type; for
                // example, (STEEL, -1, 0.3) gives Young 200, Poisson 0.3 and density 7750 from the
                // STEEL entry.
                this.m_young = Math.Abs(p_young - -1) < Tolerance ? CableLibrary.Library[p_type].m_young : p_young;
                this.m_poissonRatio = Math.Abs(p_poisson - -1) < Tolerance ? CableLibrary.Library[p_type].m_poissonRatio : p_poisson;
                this.m_density = Math.Abs(p_density - -1f) < Tolerance ? CableLibrary.Library[p_type].m_density : p_density;
            }
        }
    }

    public static class CableLibrary
    {
        /// <summary>
        /// Every entry passes explicit values rather than -1, so building the dictionary never
        /// makes the PhysicsMaterial constructor read Library while it is still being initialized.
        /// </summary>
        public static readonly Dictionary<CableMaterialTypes, Cable.PhysicsMaterial> Library = new()
        {
            //demo cable at 300K
            { CableMaterialTypes.RUBBER, new Cable.PhysicsMaterial(CableMaterialTypes.RUBBER, 0.05, 0.4999, 1140) },
            //C65500 BOURDON at 293K
            { CableMaterialTypes.BRONZE, new Cable.PhysicsMaterial(CableMaterialTypes.BRONZE, 110, 0.35, 8810) },
            //C1100
            { CableMaterialTypes.COPPER, new Cable.PhysicsMaterial(CableMaterialTypes.COPPER, 117, 0.33, 8960) },
            //S235
            { CableMaterialTypes.STEEL, new Cable.PhysicsMaterial(CableMaterialTypes.STEEL, 200, 0.285, 7750) },
            // TEREPHTALATE-POLYACRYLATE NYLON (PA6)
            { CableMaterialTypes.NYLON, new Cable.PhysicsMaterial(CableMaterialTypes.NYLON, 3.0, 0.4, 1200) },
            // PLASTIC (ABS-MOLDING LIGHT-COLOR)
            {CableMaterialTypes.PLASTIC, new Cable.PhysicsMaterial(CableMaterialTypes.PLASTIC, 1.5, 0.3, 1400.0f)},
            // ZINC 99.95PRZ
            {CableMaterialTypes.ZINC, new Cable.PhysicsMaterial(CableMaterialTypes.ZINC, 90, 0.249, 7130.0f)},
            // IRON
            {CableMaterialTypes.IRON, new Cable.PhysicsMaterial(CableMaterialTypes.IRON, 208, 0.25, 7850.0f)},
            // ALUMINIUM
            {CableMaterialTypes.ALUMINIUM, new Cable.PhysicsMaterial(CableMaterialTypes.ALUMINIUM, 69, 0.246, 2800.0f)},
        };
    }
}
