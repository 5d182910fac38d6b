// Stand-in for the Unity editor: namespaces the code imports but takes no type from (each needs to exist for its using directive).
namespace UnityEditor.Animations { internal sealed class NamespaceMarker { } }
namespace UnityEditor.ShortcutManagement { internal sealed class NamespaceMarker { } }
namespace UnityEditor.VersionControl { internal sealed class NamespaceMarker { } }
namespace Unity.EditorCoroutines.Editor { internal sealed class NamespaceMarker { } }

namespace UnityEditor.PackageManager
{
    // Named by a using alias in the code; the Package Manager is not here.
    public sealed class PackageInfo
    {
        PackageInfo() { }
    }
}
