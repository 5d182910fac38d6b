/*
 * Cable generation sources, numbered from 1 so no member has the default value 0.
 */
using UnityEngine;

namespace Interact.Simulation {
    public enum CableGenerationMode
    {
        [InspectorName("From 3D model")] FROM_3D_MODEL = 1,
        [InspectorName("From spline")] FROM_SPLINE = 2,
    }
}
