/*
 * Asset describing a beam's cross-section and material. In TIMOSHENKO mode the radius, linear mass
 * and diagonal stiffness are used as entered; otherwise they are derived from the concentric
 * layers in composition, innermost first. ComputeStiffnessValues sums each ring's contribution
 * into six terms. PreviewStiffnessValues writes those terms into previewStiffness only, while
 * CopyStiffnessValues writes them into diagonalStiffness and also stores the derived mass and
 * radius into the serialized fields.
 */
using UnityEngine;
using UnityEngine.UIElements;

using xde.unity.math;
using xde_types.core;
using RalmeTor.Core.Component;
using RalmeTor.Core.Helper;
using RalmeTor.Core.Monitoring;
using Zenject;
using UUID = RalmeTor.Core.UUID;
using static xde.unity.math.Vector3d;
using static RalmeTor.Core.Component.UCExtensions;

namespace RalmeTor.Core
{
    [CreateAssetMenu(fileName = "BeamMaterial", menuName = "XDE/BeamMaterial")]
    public class BeamMaterial : ScriptableObject
    {
        public string mat_name = "beam material";

        public float linearMass = 1f;
        public float damping = 0.1f;
        /// <summary>
        /// Layers are read as concentric rings ordered by growing radius, and each layer's radius
        /// is its outer radius.
        /// </summary>
        public BeamLayer[] composition = { new BeamLayer() };

        [Tooltip("Beam radius in meter, cannot be null")]
        [Header("Stiffness parameters")]
        public double radius = 0.01;
        [Tooltip("Diagonal stiffness terms in N*m^2 and N")]
        public DiagonalStiffness diagonalStiffness = new DiagonalStiffness();
        public DiagonalStiffness previewStiffness = new DiagonalStiffness();
        public beam_stiffness_computation_mode stiffnessComputationMode;

        public float Radius
        {
            get
            {
                if (stiffnessComputationMode == beam_stiffness_computation_mode.TIMOSHENKO)
                {
                    return (float)radius;
                }
                // With layers, the outer radius is that of the last layer; an empty composition
                // gives 0.
                if (composition.Length < 1)
                {
                    return 0.0f;
                }
                else
                {
                    return (float)composition[^1].radius;
                }
            }
        }

        public float LinearMass
        {
            get
            {
                if (stiffnessComputationMode == beam_stiffness_computation_mode.TIMOSHENKO)
                {
                    return linearMass;
                }
                else
                {
                    // Mass per unit length is the sum of each ring's area times its density: radii
                    // 0.01 and 0.02 with densities 1000 and 2000 give π·1e-4·1000 + π·3e-4·2000 ≈
                    // 0.31 + 1.88 ≈ 2.2.
                    float mass = 0.0f;
                    float prev = 0.0f;
                    for (int i = 0; i < composition.Length; i++)
                    {
                        float actual = (float)composition[i].radius;
                        mass += Mathf.PI * (actual * actual - prev * prev) * composition[i].density;
                        prev = actual;
                    }
                    return mass;
                }
            }
        }

        double[] ComputeStiffnessValues()
        {
            double[] _diag = new double[6];

            double prevSurface = 0.0;
            double prevInertia = 0.0;
            double prevPolarInertia = 0.0;
            for (int i = 0; i < composition.Length; i++)
            {
                double actual = composition[i].radius;

                // For a disk of radius r, surface is πr², inertie is πr⁴/2 and polarInertia is
                // half of that, πr⁴/4.
                double surface = System.Math.PI * actual * actual;
                double inertie = surface * actual * actual * 0.5;
                double polarInertia = inertie * 0.5;

                // Subtracting the previous layer's full-disk values leaves only this ring's share,
                // which only works if the layers come in growing radius order.
                double dSurface = surface - prevSurface;
                double dInertie = inertie - prevInertia;
                double dPolarInertia = polarInertia - prevPolarInertia;

                // Both moduli are multiplied by 1e9: for one layer with r = 0.01 and young = 200,
                // the axial term is 200e9 · π·1e-4 ≈ 6.3e7.
                double shear = composition[i].Shear * 1e9;
                double young = composition[i].young * 1e9;

                double weightY = 1.0;
                double weightZ = 1.0;
                double weightX = 1.0;

                // The index order matches the field order used by both writers: torsion from
                // shear·πr⁴/2, two bending terms from young·πr⁴/4, axial from young·area, and two
                // transverse shear terms from shear·area. All the weights are 1.
                _diag[0] += weightY * shear * dInertie;
                _diag[1] += weightZ * young * dPolarInertia;
                _diag[2] += weightZ * young * dPolarInertia;
                _diag[3] += young * dSurface;
                _diag[4] += weightX * shear * dSurface;
                _diag[5] += weightX * shear * dSurface;

                prevSurface = surface;
                prevInertia = inertie;
                prevPolarInertia = polarInertia;
            }

            return _diag;
        }

        public void PreviewStiffnessValues()
        {
            double[] _diag = ComputeStiffnessValues();
            previewStiffness.torsionalStiffness = _diag[0];
            previewStiffness.bendingStiffnessY = _diag[1];
            previewStiffness.bendingStiffnessZ = _diag[2];
            previewStiffness.axialStiffness = _diag[3];
            previewStiffness.transverseShearStiffnessY = _diag[4];
            previewStiffness.transverseShearStiffnessZ = _diag[5];
        }

        public void CopyStiffnessValues()
        {
            double[] _diag = ComputeStiffnessValues();
            diagonalStiffness.torsionalStiffness = _diag[0];
            diagonalStiffness.bendingStiffnessY = _diag[1];
            diagonalStiffness.bendingStiffnessZ = _diag[2];
            diagonalStiffness.axialStiffness = _diag[3];
            diagonalStiffness.transverseShearStiffnessY = _diag[4];
            diagonalStiffness.transverseShearStiffnessZ = _diag[5];

            // Freezes the derived mass and radius into the fields that TIMOSHENKO mode reads; in
            // that mode these two assignments leave the values unchanged.
            linearMass = LinearMass;
            radius = Radius;
        }
    }

}
