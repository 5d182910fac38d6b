// Stand-in for the Unity engine: the mouse cursor (nothing is shown; the last cursor set is kept) and the Profiling namespace.
namespace UnityEngine
{
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static Texture2D texture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
        }
    }
}

namespace UnityEngine.Profiling
{
    static class ProfilingNamespace
    {
    }
}
