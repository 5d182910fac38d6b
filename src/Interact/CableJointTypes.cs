/*
 * Cable joint kinds: free, fixed or weldable, with capitalized Inspector labels.
 */
using UnityEngine;

namespace Interact {
    public enum CableJointTypes
    {

        [InspectorName("Free")] FREE,
        [InspectorName("Fixed")] FIXED,
        [InspectorName("Weldable")] WELDABLE
    }
}
