// Namespaces and types that files of this part import (using) but take nothing from; a namespace exists
// only through a type, so each holds one internal marker.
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
