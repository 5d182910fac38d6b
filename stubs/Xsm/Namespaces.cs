// Stands in for namespaces of the server maker's SDK that the code imports (using) but takes nothing from;
// a namespace exists only through a type, so each holds one internal marker.
namespace belt { internal static class Namespace { } }
namespace libxsm_cs { internal static class Namespace { } }
namespace xde.components { internal static class Namespace { } }
namespace xde.client.utils { internal static class Namespace { } }
namespace xde.unity.geometry { internal static class Namespace { } }
