/*
 * Lets the user pick a cylindrical face in the scene view and shows its diameter. OnToolGUI casts
 * a ray from the mouse and asks GetClosestShape for the detected shape under the hit triangle. It
 * highlights any cylinder under the cursor and, on a plain left click, stores that cylinder and
 * its transform. The stored pair persists across GUI passes and is drawn with a highlight and a
 * labelled diameter line until ResetTool clears it or the object becomes hidden, unpickable or
 * destroyed. Shape data is local to the hit transform, so every drawing step converts it to world
 * space first.
 */
using System.Collections.Generic;
using System.Linq;
using Interact.Geometry;
using Interact.Simulation;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using Length = Interact.CustomTools.Length;

namespace InteractEditor.CustomTools
{
    public class CaliperToolEditor
    {
        /// <summary>
        /// Whether the tool reacts to scene-view events. The measure toolbar sets it from its toggle; the
        /// editor tool turns it on, as it calls the tool only while that tool is active.
        /// </summary>
        internal bool enable;

        /// <summary>
        /// A new scene drops the measures of the previous one.
        /// </summary>
        internal void OnNewSceneCreated(UnityEngine.SceneManagement.Scene p_scene, NewSceneSetup p_setup, NewSceneMode p_mode)
        {
            ResetTool();
        }

        const float k_highlightLineWidth = 5f;

        /// <summary>
        /// The clicked cylinder; its center, axis and lines are in the local space of
        /// m_persistentHitTransform, and the two are always set and cleared together.
        /// </summary>
        Shape m_shape;
        
        Transform m_persistentHitTransform;

        internal void ResetTool()
        {
            m_shape = null;
            m_persistentHitTransform = null;
        }

        internal void OnToolGUI(EditorWindow p_window)
        {
            if (!enable)
            {
                return;
            }

            EditorGUI.BeginChangeCheck();
            
            Event currentEvent = Event.current;
            
            Ray pointToWorldRay = HandleUtility.GUIPointToWorldRay(Event.current.mousePosition);
            
            PrefabStage stage = PrefabStageUtility.GetCurrentPrefabStage();
            RaycastHit hit;
            bool isHit;
            // In prefab editing mode the colliders live in the prefab stage's own scene, so the
            // ray is cast against that scene's physics rather than the main one.
            if (stage != null)
            {
                PhysicsScene physicsScene = ((PreviewSceneStage)stage).scene.GetPhysicsScene();
                isHit = physicsScene.Raycast(
                    pointToWorldRay.origin,
                    pointToWorldRay.direction,
                    out hit,
                    Mathf.Infinity,
                    Physics.DefaultRaycastLayers,
                    QueryTriggerInteraction.UseGlobal
                );
            }
            else
            {
                isHit = Physics.Raycast(pointToWorldRay, out hit);
            }
            
            
            SceneVisibilityManager svm = SceneVisibilityManager.instance;
            
            // Objects hidden in the scene view or with picking disabled are ignored, so only
            // objects the user can pick are measured.
            if (isHit && !svm.IsHidden(hit.transform.gameObject) && !svm.IsPickingDisabled(hit.transform.gameObject))
            {
                GetClosestShape(hit, out Shape shape, out _);
                if (currentEvent.type == EventType.MouseDown 
                    && currentEvent.button == 0 
                    && currentEvent.alt == false
                    && shape != null 
                    && shape.m_type == Shape.Type.Cylinder)
                {
                    // Clicking the same cylinder of the same object (equal radius and center)
                    // keeps the current measure, while a different radius, center or object
                    // replaces it. For example, clicking a second hole of equal radius at another
                    // center on the same part switches to that hole.
                    if (m_shape == null)
                    {
                        m_shape = shape;
                        m_persistentHitTransform = hit.transform;
                    }
                    else if (!Mathf.Approximately(shape.m_radius, m_shape.m_radius) ||
                             shape.m_center != m_shape.m_center ||
                             m_persistentHitTransform.gameObject != hit.transform.gameObject)
                    {
                        m_shape = shape;
                        m_persistentHitTransform = hit.transform;
                    }
                }

                // Hover highlight: drawn for whatever cylinder is under the cursor, whether it was
                // clicked or not.
                if (shape != null && shape.m_type == Shape.Type.Cylinder)
                {
                    Vector3[] lines = ShapeLinesToWorldSpace(hit.transform, shape.m_lines).ToArray();
                    DrawHighlight(lines);
                }
            }

            // The stored measure is drawn on every pass, even with the cursor elsewhere. The Unity
            // bool check on the transform drops it once the object is destroyed.
            if (m_shape != null &&
                m_persistentHitTransform &&
                m_shape.m_lines != null &&
                !svm.IsHidden(m_persistentHitTransform.gameObject) && !svm.IsPickingDisabled(m_persistentHitTransform.gameObject))
            {
                Vector3[] lines = ShapeLinesToWorldSpace(m_persistentHitTransform, m_shape.m_lines).ToArray();
                DrawDiameter(m_persistentHitTransform, lines);
                DrawHighlight(lines);
            }

            // During Layout, this registers a passive control as the scene view's default, so
            // clicks that no handle claims do not reach the scene view's own selection and
            // clicking a cylinder leaves the selection as it is.
            if (currentEvent.type == EventType.Layout)
            {
                HandleUtility.AddDefaultControl(GUIUtility.GetControlID(GetHashCode(), FocusType.Passive));
            }

            // Since && binds tighter than ||, the view repaints when a change was detected in a
            // Repaint event, or on any mouse move so the hover highlight follows the cursor.
            if (EditorGUI.EndChangeCheck() && Event.current.type == EventType.Repaint 
                || Event.current.type == EventType.MouseMove)
            {
                SceneView.lastActiveSceneView?.Repaint();
            }
        }

        void DrawHighlight(Vector3[] p_lines)
        {
            if (p_lines != null)
            {
                using (new Handles.DrawingScope(Color.blue))
                {
                    Handles.DrawAAPolyLine(k_highlightLineWidth, p_lines);
                }
            }
        }
        
        /// <summary>
        /// Draws a line through the cylinder's center across its diameter and labels its length.
        /// Under non-uniform scale the round cross section would not stay circular in world space,
        /// so nothing is drawn.
        /// </summary>
        void DrawDiameter(Transform p_hitTransform, Vector3[] p_lines)
        {
            var lossyScale = p_hitTransform.lossyScale;
            float x = Mathf.Abs(lossyScale.x);
            float y = Mathf.Abs(lossyScale.y);
            float z = Mathf.Abs(lossyScale.z);
            if (!Mathf.Approximately(x, y) || !Mathf.Approximately(y, z))
            {
                return;
            }
            
            Vector3 worldCenter = p_hitTransform.TransformPoint(m_shape.m_center);
            Vector3 worldAxis = p_hitTransform.TransformDirection(m_shape.m_axis);
            // Any vector perpendicular to the axis serves as the diameter direction, but crossing
            // with up vanishes when the axis is nearly vertical, so right is used instead.
            // Example: axis (0,1,0) gives a zero cross with up, and crossing right gives (0,0,1).
            Vector3 worldDiameterDir = Vector3.Cross(Vector3.up, worldAxis);
            if (worldDiameterDir.sqrMagnitude < 0.001f)
            {
                worldDiameterDir = Vector3.Cross(Vector3.right, worldAxis);
            }
            worldDiameterDir.Normalize();

            // Going back to local space and then through TransformVector applies the uniform scale
            // to the local radius. Example: radius 0.01 at scale 2 gives a world vector of length
            // 0.02.
            Vector3 localDiameterDir = p_hitTransform.InverseTransformDirection(worldDiameterDir);
            Vector3 worldDiameter = p_hitTransform.TransformVector(localDiameterDir * m_shape.m_radius);
            Vector3 p1 = worldCenter + worldDiameter;
            Vector3 p2 = worldCenter - worldDiameter;
            using (new Handles.DrawingScope(Color.white))
            {
                Handles.DrawLine(p1, p2, 1f);
            }

            // worldDiameter holds one radius vector, so its length is doubled and multiplied by
            // 1000 before being passed as millimetres: 0.02 becomes 40.
            float diameter = worldDiameter.magnitude;
            string diameterText = "ø " + Length.FromMm(diameter * 2000f).ToString(Preferences.MeasureUnit);
            Handles.Label(worldCenter, diameterText, Length.textStyle);
        }

        IEnumerable<Vector3> ShapeLinesToWorldSpace(Transform p_hitTransform, IEnumerable<Vector3> p_lines)
        {
            // Each local point is mapped through the transform's full position, rotation and
            // scale.
            return p_lines.Select(p_hitTransform.TransformPoint);
        }
        
        /// <summary>
        /// Returns null and -1 when the object has no MeshFilter, its shared mesh is not
        /// CPU-readable, the hit carries no triangle index (as with a non-mesh collider), or no
        /// simulation instance exists.
        /// </summary>
        static void GetClosestShape(RaycastHit p_hit, out Shape p_shape, out int p_shapeId)
        {
            var filter = p_hit.transform.gameObject.GetComponent<MeshFilter>();
            if (filter == null)
            {
                p_shape = null;
                p_shapeId = -1;
                return;
            }

            var mesh = filter.sharedMesh;
            if (mesh != null && !mesh.isReadable)
            {
                p_shape = null;
                p_shapeId = -1;
                return;
            }

            Shape shape = null;
            int id = -1;
            int shapeId = -1;

            if (p_hit.triangleIndex != -1 && InteractPhysicsManager.TryGetInstance(out var simulation))
            {
                var sdm = simulation.ShapeDetectionManager;
                // Detection is requested for the mesh on every call, that is on each GUI pass with
                // a hit, before the closest shape is queried.
                sdm.ComputeForMesh(mesh, 5, 0.001f);
                sdm.GetClosestShape(p_hit.transform, p_hit.point, p_hit.triangleIndex, ref id, ref shapeId);
                // A shape is fetched only when both ids are valid; otherwise p_shape stays null
                // while p_shapeId still carries whatever the query wrote.
                if (id >= 0 && shapeId >= 0)
                {
                    shape = sdm.GetShape(id, shapeId, mesh);
                }
            }
            p_shape = shape;
            p_shapeId = shapeId;
        }
    }
}
