using UnityEngine;

namespace RalmeTor.Core
{
    [System.Serializable]
    public class DiagonalStiffness
    {
        /// <summary>
        /// Torsional moduli (N/rad)
        /// </summary>
        public double torsionalStiffness;          
        /// <summary>
        /// Bending Moduli (N/rad)
        /// </summary>
        public double bendingStiffnessY;           
        /// <summary>
        /// Bending Moduli (N/rad)
        /// </summary>
        public double bendingStiffnessZ;           
        /// <summary>
        /// Elongation modulus (N)
        /// </summary>
        public double axialStiffness;              
        /// <summary>
        /// Shear Moduli (N)
        /// </summary>
        public double transverseShearStiffnessY;   
        /// <summary>
        /// Shear Moduli (N)
        /// </summary>
        public double transverseShearStiffnessZ;  
    }
}
