// Namespaces of the client SDK that files import (using) but take nothing from; a namespace exists only
// through a type, so each holds one internal marker.
namespace xde.collision { internal static class Namespace { } }
namespace xde.control { internal static class Namespace { } }
namespace xde.core { internal static class Namespace { } }
namespace xde.network { internal static class Namespace { } }
namespace xde.physics { internal static class Namespace { } }
namespace xde.user { internal static class Namespace { } }
namespace xde.client.math { internal static class Namespace { } }
namespace xde.control.serialisation { internal static class Namespace { } }
namespace xde.network.serialisation { internal static class Namespace { } }
namespace xde.physics.core { internal static class Namespace { } }
namespace xde.user.unity { internal static class Namespace { } }

// Names that files give an alias (using X = ...) but never use: the double vector and quaternion of another
// version (the code uses xde.unity.math.Vector3d and Quaterniond).
namespace xde.client.math
{
    public struct DVector3 { }
    public struct DQuaternion { }
}
