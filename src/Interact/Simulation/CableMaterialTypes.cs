/*
 * Cable material presets with Inspector labels, ending with CUSTOM. Values run 0 to 9 in
 * declaration order, so reordering members changes the integer each name maps to.
 */
using UnityEngine;

namespace Interact.Simulation {
    public enum CableMaterialTypes
    {
        [InspectorName("Rubber")] RUBBER,
        [InspectorName("Bronze")] BRONZE,
        [InspectorName("Copper")] COPPER,
        [InspectorName("Steel")] STEEL,
        [InspectorName("Nylon")] NYLON,
        [InspectorName("Plastic (PVC)")] PLASTIC,
        [InspectorName("Zinc")] ZINC,
        [InspectorName("Iron")] IRON,
        [InspectorName("Aluminium")] ALUMINIUM,
        [InspectorName("Custom")] CUSTOM
    };
}
