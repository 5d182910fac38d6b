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
        XDE_HINGE = HINGE, REVOLUTE = HINGE,

        [InspectorName( "Prismatic _4" )]
        PRISMATIC = 3,
        XDE_PRISMATIC = PRISMATIC,

        [InspectorName( "Ball _5" )]
        BALL = 4,
        XDE_BALL = BALL,

        [InspectorName( "Helical _6" )]
        HELICAL = 5,
        XDE_HELICAL = HELICAL,

        [InspectorName( "Mapped _7" )]
        MAPPED = 6,
        XDE_MAP = MAPPED,

        [InspectorName( "Cylindrical _8" )]
        CYLINDRICAL = 8,
        XDE_CYLINDRICAL = CYLINDRICAL,

        [InspectorName( "Planar _9" )]
        PLANAR = 9,

        [InspectorName( "Point on Line (Ring Joint) _0" )]
        POINTONLINE = 10,
        POINT_ON_LINE = POINTONLINE,

        [InspectorName( "Free" )]
        FREE,
        FLOATING = FREE
    }
}
