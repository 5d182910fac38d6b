/*
 * Serializable set of material and size values for one beam layer; Shear is its only computed
 * value.
 */
using UnityEngine;

namespace RalmeTor.Core
{
  [System.Serializable]
    public class BeamLayer
    {
        [Tooltip("Young Modulus (GPa)")]
        public double young = 200.0;   
        [Tooltip("Ratio to compute shear  as Y/(2*(1+ratio)) (no unit)")]
        public double poissonRatio;
        [Tooltip("Radius (m)")]
        public double radius = 0.01;
        [Tooltip("Density  (Kg/m^3)")]
        public float  density = 8050f;

        public BeamLayer(){}
        public BeamLayer(double r, double y, double p)
        {
            young = y;
            poissonRatio = p;
            radius = r;
        }
        /// <summary>
        /// For example, young 200 and ratio 0.3 give 200/2.6 ≈ 76.9, and the default ratio 0 gives
        /// young/2.
        /// </summary>
        public double Shear { get {return young / (2.0*(1.0+poissonRatio));} }
    }
}
