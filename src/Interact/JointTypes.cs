/*
 * Joint kinds with explicit integer values and Inspector labels that end in a digit. No member has
 * the value 7, so the values are not contiguous and casting 7 gives no named joint.
 */
using UnityEngine;

namespace Interact {
    public enum JointTypes
    {
        [InspectorName( "Weldable (free) _1" )]
        WELDABLE = 0,

        [InspectorName( "Fixed _2" )]
        FIXED = 1,

        [InspectorName( "Hinge _3" )]
        HINGE = 2,

        [InspectorName( "Prismatic _4" )]
        PRISMATIC = 3,

        [InspectorName( "Ball _5" )]
        BALL = 4,

        [InspectorName( "Helical _6" )]
        HELICAL = 5,

        [InspectorName( "Mapped _7" )]
        MAPPED = 6,

        [InspectorName( "Cylindrical _8" )]
        CYLINDRICAL = 8,

        [InspectorName( "Planar _9" )]
        PLANAR = 9,

        [InspectorName( "Point on Line (Ring Joint) _0" )]
        POINTONLINE = 10,

        /// <summary>
        /// With no initializer, FREE takes 11, one more than POINTONLINE.
        /// </summary>
        [InspectorName( "Free" )]
        FREE
    }
}
