/*
 * Plain data holder for a solid's mesh volume, center of mass in two forms, and 3x3 inertia
 * tensor.
 */
using Unity.Mathematics;
using UnityEngine;

namespace Interact.Geometry
{
    public struct SolidProperties
    {
        public double meshVolume;
        public double3 centerOfMass;
        public Vector3 localCenterOfMass;
        public double3x3 inertiaTensor;
    }
}
