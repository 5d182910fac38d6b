// Stand-in for the Unity editor: Handles and HandleUtility (scene-view drawing does nothing). The handles take the mouse as
// Unity's do: the Layout pass finds the control nearest the mouse, a mouse down on it makes it the hot control, and drags move
// that one handle (sliders along their line, discs about their axis) until the mouse goes up.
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

        public static void Label(Vector3 position, string text) => UnityEngine.Host.GuiHost.Label(text);
        public static void Label(Vector3 position, string text, GUIStyle style) => UnityEngine.Host.GuiHost.Label(text);
        public static void Label(Vector3 position, GUIContent content, GUIStyle style) => UnityEngine.Host.GuiHost.Label(GUIContent.TextOf(content));

        // The position handle's three arrows, the rotation handle's three discs (in the frame of the rotation given).
        public static Vector3 PositionHandle(Vector3 position, Quaternion rotation)
        {
            float size = HandleUtility.GetHandleSize(position);
            foreach (Vector3 axis in new[] { Vector3.right, Vector3.up, Vector3.forward }) position = Slider(position, rotation * axis, size, ArrowHandleCap, 0f);
            return position;
        }

        public static Quaternion RotationHandle(Quaternion rotation, Vector3 position)
        {
            Quaternion start = rotation;
            foreach (Vector3 axis in new[] { Vector3.right, Vector3.up, Vector3.forward }) rotation = Disc(rotation, position, start * axis, HandleUtility.GetHandleSize(position), true, 0f);
            return rotation;
        }

        public static void TransformHandle(ref Vector3 position, ref Quaternion rotation)
        {
            position = PositionHandle(position, rotation);
            rotation = RotationHandle(rotation, position);
        }

        public static Vector3 Slider(Vector3 position, Vector3 direction) => Slider(position, direction, HandleUtility.GetHandleSize(position), ArrowHandleCap, 0f);

        // A drag moves the slider along its line as far as the point nearest the mouse's ray moved since the last event.
        public static Vector3 Slider(Vector3 position, Vector3 direction, float size, CapFunction capFunction, float snap)
        {
            Vector3 d = direction.normalized;
            if (!Control(HandleUtility.DistanceToLine(position, position + d * size), position, out Vector2 from)) return position;
            float Along(Vector2 mouse)
            {
                Ray ray = HandleUtility.GUIPointToWorldRay(mouse);
                Vector3 w = position - ray.origin;
                float b = Vector3.Dot(d, ray.direction), parallel = 1f - b * b;
                return parallel < 1e-6f ? 0f : (b * Vector3.Dot(ray.direction, w) - Vector3.Dot(d, w)) / parallel;
            }
            return d == Vector3.zero ? position : position + d * (Along(Event.current.mousePosition) - Along(from));
        }

        // A drag turns the disc about its axis by the angle the mouse went round its centre (on the disc's plane; seen edge-on, by
        // the mouse's travel along the circle's tangent at the grabbed point).
        public static Quaternion Disc(Quaternion rotation, Vector3 position, Vector3 axis, float size, bool cutoffPlane, float snap)
        {
            Vector3 n = axis.normalized, u = Vector3.Cross(n, Mathf.Abs(n.x) < 0.9f ? Vector3.right : Vector3.up).normalized, v = Vector3.Cross(n, u);
            float distance = float.MaxValue;
            Vector3 grabbed = position + u * size;
            for (int i = 0; i < 36; i++)
            {
                Vector3 a = position + (u * Mathf.Cos(i * 10f * Mathf.Deg2Rad) + v * Mathf.Sin(i * 10f * Mathf.Deg2Rad)) * size;
                Vector3 b = position + (u * Mathf.Cos((i + 1) * 10f * Mathf.Deg2Rad) + v * Mathf.Sin((i + 1) * 10f * Mathf.Deg2Rad)) * size;
                float di = HandleUtility.DistanceToLine(a, b);
                if (di >= distance) continue;
                Vector2 sa = HandleUtility.WorldToGUIPoint(a), sab = HandleUtility.WorldToGUIPoint(b) - sa;
                float t = sab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(Event.current.mousePosition - sa, sab) / sab.sqrMagnitude) : 0f;
                (distance, grabbed) = (di, position + (Vector3.Lerp(a, b, t) - position).normalized * size);
            }
            if (!Control(distance, grabbed, out Vector2 from)) return rotation;
            Ray now = HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), before = HandleUtility.GUIPointToWorldRay(from);
            var plane = new Plane(n, position);
            float angle;
            if (Mathf.Abs(Vector3.Dot(n, now.direction)) > 0.05f && plane.Raycast(now, out float tn) && plane.Raycast(before, out float tb))
                angle = Vector3.SignedAngle(before.GetPoint(tb) - position, now.GetPoint(tn) - position, n);
            else
            {
                Vector3 tangent = Vector3.Cross(n, s_Grabbed - position).normalized;
                Vector2 onScreen = HandleUtility.WorldToGUIPoint(s_Grabbed + tangent) - HandleUtility.WorldToGUIPoint(s_Grabbed);
                angle = onScreen.sqrMagnitude < 1e-12f ? 0f : Vector2.Dot(Event.current.mousePosition - from, onScreen) / onScreen.sqrMagnitude / size * Mathf.Rad2Deg;
            }
            return Quaternion.AngleAxis(angle, n) * rotation;
        }

        static Vector2 s_From;
        static Vector3 s_Grabbed;

        // One handle control in this pass: registered in Layout at its distance from the mouse, made hot by a mouse down on it,
        // released by the mouse up. True on a drag of the hot control, with the mouse position of the previous event of the drag.
        static bool Control(float distance, Vector3 grabbed, out Vector2 from)
        {
            int id = GUIUtility.GetControlID(FocusType.Passive);
            Event e = Event.current;
            from = s_From;
            switch (e.type)
            {
                case EventType.Layout:
                    HandleUtility.AddControl(id, distance);
                    break;
                case EventType.MouseDown when HandleUtility.nearestControl == id && e.button == 0:
                    GUIUtility.hotControl = id;
                    s_From = e.mousePosition;
                    s_Grabbed = grabbed;
                    e.Use();
                    break;
                case EventType.MouseDrag when GUIUtility.hotControl == id:
                    s_From = e.mousePosition;
                    e.Use();
                    GUI.changed = true;
                    return true;
                case EventType.MouseUp when GUIUtility.hotControl == id:
                    GUIUtility.hotControl = 0;
                    e.Use();
                    break;
            }
            return false;
        }
    }

    public sealed class HandleUtility
    {
        // How near the mouse a control is picked, in the view's GUI units (a handle of size 1 spans about 80 pixels: some 5 pixels).
        const float k_PickDistance = 0.05f;
        static float s_NearestDistance = float.MaxValue;

        public static int nearestControl { get; set; }

        // Whether a control (a handle, or a tool's default control) took the mouse in the last Layout pass.
        internal static bool mouseTaken => s_NearestDistance <= k_PickDistance;

        // Before a Layout pass: no control is near yet.
        internal static void BeginLayout()
        {
            nearestControl = 0;
            s_NearestDistance = float.MaxValue;
        }

        public static void AddControl(int controlId, float distance)
        {
            if (Event.current.type != EventType.Layout || distance > k_PickDistance || distance >= s_NearestDistance) return;
            nearestControl = controlId;
            s_NearestDistance = distance;
        }

        // The control that takes the mouse when no other is near it.
        public static void AddDefaultControl(int controlId) => AddControl(controlId, k_PickDistance);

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
        // The object whose rendered mesh the ray through the GUI point meets first (its outermost prefab instance when asked).
        public static GameObject PickGameObject(Vector2 position, bool selectPrefabRoot)
        {
            Ray ray = GUIPointToWorldRay(position);
            GameObject picked = null;
            float nearest = float.PositiveInfinity;
            foreach (MeshFilter f in UnityEngine.Object.FindObjectsByType<MeshFilter>(FindObjectsSortMode.None))
                if (f.sharedMesh != null && f.GetComponent<Renderer>() is Renderer r && r.enabled
                    && IntersectRayMesh(ray, f.sharedMesh, f.transform.localToWorldMatrix, out RaycastHit hit) && hit.distance < nearest)
                    (picked, nearest) = (f.gameObject, hit.distance);
            return picked != null && selectPrefabRoot ? PrefabUtility.GetOutermostPrefabInstanceRoot(picked) ?? picked : picked;
        }
        public static object RaySnap(Ray ray) => null;
    }

    public enum Tool { View = 0, Move = 1, Rotate = 2, Scale = 3, Rect = 4, Transform = 5, Custom = 6, None = -1 }

    public sealed class Tools
    {
        public static Tool current { get; set; } = Tool.Move;
        public static int visibleLayers { get; set; } = -1;
    }
}
