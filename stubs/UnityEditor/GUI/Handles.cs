// Stand-in for the Unity editor: Handles and HandleUtility (scene-view drawing does nothing; handles return the values they are given,
// but a slider follows a drag).
using System;
using UnityEngine;

namespace UnityEditor
{
    public sealed class Handles
    {
        public delegate void CapFunction(int controlID, Vector3 position, Quaternion rotation, float size, EventType eventType);

        public static Color color { get; set; } = Color.white;
        public static Color selectedColor => new Color(0.96f, 0.85f, 0.24f, 0.89f);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public struct DrawingScope : IDisposable
        {
            readonly Color m_Color;
            readonly Matrix4x4 m_Matrix;
            bool m_Disposed;

            public DrawingScope(Color color) : this(color, matrix) { }
            public DrawingScope(Matrix4x4 matrix) : this(color, matrix) { }
            public DrawingScope(Color color, Matrix4x4 matrix)
            {
                m_Color = Handles.color;
                m_Matrix = Handles.matrix;
                m_Disposed = false;
                Handles.color = color;
                Handles.matrix = matrix;
            }

            public void Dispose()
            {
                if (m_Disposed) return;
                m_Disposed = true;
                color = m_Color;
                matrix = m_Matrix;
            }
        }

        public static void BeginGUI() { }
        public static void EndGUI() { }

        public static void ArrowHandleCap(int controlID, Vector3 position, Quaternion rotation, float size, EventType eventType) { }
        public static void ConeHandleCap(int controlID, Vector3 position, Quaternion rotation, float size, EventType eventType) { }

        public static void DrawLine(Vector3 p1, Vector3 p2) { }
        public static void DrawLine(Vector3 p1, Vector3 p2, float thickness) { }
        public static void DrawDottedLine(Vector3 p1, Vector3 p2, float screenSpaceSize) { }
        public static void DrawAAPolyLine(params Vector3[] points) { }
        public static void DrawAAPolyLine(float width, params Vector3[] points) { }
        public static void DrawBezier(Vector3 startPosition, Vector3 endPosition, Vector3 startTangent, Vector3 endTangent, Color color, Texture2D texture, float width) { }
        public static void DrawOutline(Renderer[] renderers, Color parentNodeColor, Color childNodeColor, float fillOpacity = 0f) { }
        public static void DrawSolidArc(Vector3 center, Vector3 normal, Vector3 from, float angle, float radius) { }
        public static void DrawSolidDisc(Vector3 center, Vector3 normal, float radius) { }
        public static void DrawWireArc(Vector3 center, Vector3 normal, Vector3 from, float angle, float radius) { }
        public static void DrawWireArc(Vector3 center, Vector3 normal, Vector3 from, float angle, float radius, float thickness) { }
        public static void DrawWireDisc(Vector3 center, Vector3 normal, float radius) { }
        public static void DrawWireDisc(Vector3 center, Vector3 normal, float radius, float thickness) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }

        public static void Label(Vector3 position, string text) { }
        public static void Label(Vector3 position, string text, GUIStyle style) { }
        public static void Label(Vector3 position, GUIContent content, GUIStyle style) { }

        public static Vector3 PositionHandle(Vector3 position, Quaternion rotation) => position;
        public static Quaternion RotationHandle(Quaternion rotation, Vector3 position) => rotation;
        public static void TransformHandle(ref Vector3 position, ref Quaternion rotation) { }
        // A drag in the scene view (SceneViewInput) moves a slider along its line to the point nearest the mouse's ray.
        public static Vector3 Slider(Vector3 position, Vector3 direction)
        {
            if (Event.current.type != EventType.MouseDrag) return position;
            Ray ray = HandleUtility.GUIPointToWorldRay(Event.current.mousePosition);
            Vector3 d = direction.normalized, w = position - ray.origin;
            float b = Vector3.Dot(d, ray.direction), parallel = 1f - b * b;
            return d == Vector3.zero || parallel < 1e-6f ? position : position + d * ((b * Vector3.Dot(ray.direction, w) - Vector3.Dot(d, w)) / parallel);
        }
        public static Vector3 Slider(Vector3 position, Vector3 direction, float size, CapFunction capFunction, float snap) => position;
        public static Quaternion Disc(Quaternion rotation, Vector3 position, Vector3 axis, float size, bool cutoffPlane, float snap) => rotation;
    }

    public sealed class HandleUtility
    {
        public static int nearestControl { get; set; }

        public static void AddControl(int controlId, float distance) { }
        public static void AddDefaultControl(int controlId) { }

        // No scene camera: handles keep their world size.
        public static float GetHandleSize(Vector3 position) => 1f;

        // The GUI distance from the mouse to the segment as the view projects it.
        public static float DistanceToLine(Vector3 p1, Vector3 p2)
        {
            Vector2 a = WorldToGUIPoint(p1), ab = WorldToGUIPoint(p2) - a, m = Event.current.mousePosition - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(m, ab) / ab.sqrMagnitude) : 0f;
            return (m - ab * t).magnitude;
        }
        public static Vector2 WorldToGUIPoint(Vector3 world) => new Vector2(world.x, world.y);
        public static Ray GUIPointToWorldRay(Vector2 position) => new Ray(new Vector3(position.x, position.y, -10f), Vector3.forward);
        // The editor's internal ray-mesh test (the project calls it by reflection): the nearest front face of the mesh placed by the matrix.
        static bool IntersectRayMesh(Ray ray, Mesh mesh, Matrix4x4 matrix, out RaycastHit hit) =>
            PhysicsQueries.RayMesh(null, mesh, ray, float.PositiveInfinity, false, out hit, matrix);
        public static GameObject PickGameObject(Vector2 position, bool selectPrefabRoot) => null;
        public static object RaySnap(Ray ray) => null;
    }

    public enum Tool { View = 0, Move = 1, Rotate = 2, Scale = 3, Rect = 4, Transform = 5, Custom = 6, None = -1 }

    public sealed class Tools
    {
        public static Tool current { get; set; } = Tool.Move;
        public static int visibleLayers { get; set; } = -1;
    }
}
