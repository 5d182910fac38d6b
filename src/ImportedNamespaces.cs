// Namespaces that files of the build import (using) but take nothing from, and that no other file declares:
// a using needs its namespace to exist in the build, so each is declared here, empty or with one internal marker.
// The few types here (names given a using alias, one constant the code reads) are described where they stand.

namespace RalmeTor.Command { internal static class Namespace { } }

namespace Zmq { }
namespace XdeZmq { }

// The namespace RalmeTor.Unity, which manipulators import; the types they use from it now live in
// RalmeTor.Core and xde.unity.math, so it holds none.
namespace RalmeTor.Unity
{
}

namespace RalmeTor.Helpers { internal static class Namespace { } }
namespace Xde { internal static class Namespace { } }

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

namespace xde.unity.core { }
namespace RalmeTor.Utils { }
namespace RalmeTor.Core.Exceptions { }

namespace XdeSharedClient { }

// Types of the server's ergonomics client (xde.ergo) that the posture cotation files name in their
// using aliases but take nothing from; nothing of them is called.
namespace xde.ergo
{
    public class posture { }
    public class cotation_object { }
    public class cotation_objects { }
}

namespace xde.ergo.evt
{
    public class cotation_hands_event_handler { }
}

namespace RalmeTor.Core.UUID { internal static class Namespace { } }
namespace RalmeTor.Core.Proxy { internal static class Namespace { } }
namespace RalmeTor.Core.Helper { internal static class Namespace { } }
namespace RalmeTor.Core.Monitoring.View { internal static class Namespace { } }
namespace RalmeTor.Extern { internal static class Namespace { } }
namespace RalmeTor.Core.Component { internal static class UCExtensions { } internal static class UCError { } }
namespace RalmeTor.Core.Collision.Monitoring { internal static class ContactPair { } }
namespace SceneChecker { internal static class Namespace { } }
namespace XDE { internal static class Namespace { } }
namespace XdePhysics.utils { internal static class Namespace { } }
namespace XdePhysics.core { internal static class Namespace { } }
namespace XdeUtils.unity3d { internal static class Namespace { } }
namespace UnityGinger { internal static class Namespace { } }
namespace xde_units { internal static class Namespace { } }
namespace xde_sdk { internal static class Namespace { } }
namespace xde_proto.core.message { internal static class Namespace { } }
namespace xde_proto.collision.message { internal static class Namespace { } }
namespace xdeSrpcWrapper { internal static class Namespace { } }
namespace Google.Protobuf { internal static class Namespace { } }
namespace xde.unity.geom { internal static class Namespace { } }


// The project's own namespaces, imported only by the InteractEditor scripts.
namespace Interact.Core { }
namespace Interact.Helpers { }
namespace Interact.Physic { }
namespace Interact.LicenseManager.Core.Service { }
namespace InteractEditor.Utilities { }
namespace InteractEditor.Utility { }
namespace RalmeTor.Assembly.Authoring { }
namespace RalmeTor.Core.Authoring.Analytic { }
namespace RalmeTor.Core.Authoring.Collision { }
namespace RalmeTor.Core.Authoring.Monitoring { }
namespace RalmeTor.Core.Utils.Extensions { }
namespace RalmeTor.Simulation.Shared.Collision { }
namespace xde.math { }

// Outside libraries' namespaces (XML, point-cloud SDK, WebSocket, URDF) imported by InteractEditor and
// RalmeTor.Assembly.StepNodeGraph scripts and used for nothing.
namespace XmlUnity { }
namespace OCTOPCL_SDK { }
namespace Octopcl { }
namespace WebSocketSharp { }
namespace URDF.Context { }
namespace IO.Files { }


// The old XDE client/server SDK's namespaces, imported by the ZMQ server files and used for nothing.
namespace xde.sys { }
namespace xde.server { }
namespace xde.server.mgmt { }
namespace xde.client.mgmt { }
namespace xde.client.asset { }
namespace xde.client.tools { }
namespace xde.client.files { }
namespace xde.client.simulation { }
namespace xde.client.io { }
namespace xde.client.elements { }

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
