// Namespaces of the generated types that files import (using) but take nothing from; a namespace exists
// only through a type, so each holds one internal marker.
// A name that a file gives an alias (using X = ...) but never uses: the position of another version.
namespace xde_types.common { public struct Position { } }
namespace xde_types.geometry { internal static class Namespace { } }
namespace xde_types.http { internal static class Namespace { } }
namespace xde_types.math { internal static class Namespace { } }
namespace xde_types.raw { internal static class Namespace { } }
namespace xde_types.smbl { internal static class Namespace { } }
namespace xde_types.strands { internal static class Namespace { } }

namespace xde_types
{
    /// <summary>
    /// Values of frame_stats.integration_status, the result of the server's last integration step (0: no error).
    /// </summary>
    public static class integration_status
    {
        /// <summary>The step failed for an unknown reason (no state from the server).</summary>
        public const int ERROR = 2;
    }
}
