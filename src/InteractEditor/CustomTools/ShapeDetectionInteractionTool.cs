/*
 * Runs a Scene view picking mode: the user hovers over mesh geometry, sees a detected shape (such
 * as a circle, cylinder or segment, or a single triangle) drawn with its axis, and a left click
 * writes that shape's center and axis into a joint or moves an object's pivot. A joint's pick-axis
 * callback or ActiveDetectionInteractionToMoveOrigin calls Activate, which hooks OnSceneGUI and
 * the undo callback. OnSceneGUI raycasts on each mouse move to rebuild m_selectedShape,
 * DrawBoundaryLines draws it on every event, and OnClick applies it and calls Deactivate. All
 * state lives in static fields, so only one pick runs at a time and a new activation restarts it.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Interact.Simulation;
using Interact.Geometry;
using UnityEditor.SceneManagement;
using RalmeTor.Core;

namespace InteractEditor.CustomTools
{
    // The ShapeDetectionInteractionTool provides interaction for axis selection by using shapes detection.
    public static class ShapeDetectionInteractionTool
    {
        /// <summary>
        /// Pairs a shape with the object it was found on; the shape's center and line points are in
        /// that object's local space, since drawing and applying always convert them with its
        /// transform.
        /// </summary>
        private class ShapeData
        {
            public GameObject m_go;
            public Shape m_shape;
        }
        /// <summary>
        /// Rebuilt on every mouse move and read on every other event, so a click acts on the shape
        /// from the last hover; null means nothing is pickable under the cursor.
        /// </summary>
        private static ShapeData m_selectedShape = null;
        /// <summary>
        /// Last object hovered; shapes are only computed when the cursor reaches a different
        /// object, so staying on one mesh does not recompute on each move.
        /// </summary>
        private static GameObject m_hoveredGameObject;
        // Minimum points per shape to be detected
        private static readonly int m_minPoints = 7;
        // Proximity between boundary points
        private static readonly float m_proximity = 0.01f;
        // Is enabled for current target
        private static bool m_isActive = false;
        // Current joint target
        private static MonoBehaviour m_target;
        // Is the axis inverted
        private static bool m_inverted = false;
        // Activate triangle mode
        private static bool m_selectOnlyTriangles = false;
        // Target pivot for move origin
        private static Transform m_targetPivot;
        // Hit transform for move origin
        private static Transform m_hitTransform;

        /// <summary>
        /// Setting this alone does not start picking; AddShapeDetectionInteraction sets it and then
        /// calls Activate.
        /// </summary>
        public static MonoBehaviour Target { get => m_target; set => m_target = value; }

        // Initialize editor tool
        [InitializeOnLoadMethod]
        static void InitializeOnLoad()
        {
            // Removing before adding keeps a single subscription when the editor reloads scripts
            // and this runs again.
            XdeJoint.OnRegisterPickAxisCallback -= AddShapeDetectionInteraction;
            XdeJoint.OnRegisterPickAxisCallback += AddShapeDetectionInteraction;
            // Leaving prefab editing ends an active pick, because the objects it hovered and
            // targets belong to the closing stage.
            PrefabStage.prefabStageClosing -= OnPrefabStageClosing;
            PrefabStage.prefabStageClosing += OnPrefabStageClosing;
        }

        /// <summary>
        /// Registered once at load, so it only acts while a pick is running.
        /// </summary>
        private static void OnPrefabStageClosing(PrefabStage stage)
        {
            if (m_isActive)
            {
                Deactivate();
            }
        }

        // Callback when undo operation is performed
        private static void OnUndoRedo()
        {
            // Subscribed in Activate and removed in Deactivate; an undo can remove the joint or
            // pivot, and once both are gone the pick ends instead of drawing for a missing target.
            if (!m_isActive)
            {
                return;
            }

            // Deactivate if target does not exist anymore
            if (m_target == null && m_targetPivot == null)
            {
                Deactivate();
            }
            else
            {
                // Repaint scene
                SceneView.RepaintAll();
            }
        }
        /// <summary>
        /// Handler for a joint asking to pick its axis; a null joint is ignored and no pick starts.
        /// </summary>
        private static void AddShapeDetectionInteraction(RalmeTor.Core.XdeJoint p_joint)
        {
            if (p_joint == null)
            {
                return;
            }

            // The joint becomes the target of OnClick, which writes the picked center and axis
            // into it.
            Target = p_joint;

            Activate();
        }

        /// <summary>
        /// Starts a pick whose click moves the given pivot instead of editing a joint; OnClick uses
        /// this path only when no joint target is set.
        /// </summary>
        public static void ActiveDetectionInteractionToMoveOrigin(Transform p_pivotToMove)
        {
            m_targetPivot = p_pivotToMove;
            Activate();
        }

        /// <summary>
        /// Restarts picking from a clean selection; calling it while already active just unhooks
        /// and rehooks the scene handler.
        /// </summary>
        private static void Activate()
        {
            if (m_isActive)
            {
                m_isActive = false;
                SceneView.duringSceneGui -= OnSceneGUI;
            }
            m_isActive = true;

            // Clears the previous hover, inversion and triangle mode, so each activation starts in
            // shape mode with the detected axis direction.
            m_selectedShape = null;
            m_hoveredGameObject = null;
            m_inverted = false;
            m_selectOnlyTriangles = false;

            // Removed first so the handler runs once per event even after repeated activations.
            SceneView.duringSceneGui -= OnSceneGUI;
            SceneView.duringSceneGui += OnSceneGUI;

            // Add callback for when undo is performed
            Undo.undoRedoPerformed -= OnUndoRedo;
            // The undo handler is removed again in Deactivate, so undo only matters while picking.
            Undo.undoRedoPerformed += OnUndoRedo;

            // Reassign the mesh of the mesh colliders in the prefab stage to refresh them for raycasting.
            PrefabStage currentStage = PrefabStageUtility.GetCurrentPrefabStage();
            if (currentStage != null)
            {
                // Setting each collider's mesh to null and back forces the physics colliders
                // inside the prefab stage to be rebuilt, so the raycasts in OnSceneGUI can hit
                // them; the true argument includes inactive children.
                MeshCollider[] colliders = currentStage.prefabContentsRoot.GetComponentsInChildren<MeshCollider>(true);
                foreach (MeshCollider collider in colliders)
                {
                    if (collider.sharedMesh != null)
                    {
                        var mesh = collider.sharedMesh;
                        collider.sharedMesh = null;
                        collider.sharedMesh = mesh;
                    }
                }
                // Pushes pending transform changes to physics so the rebuilt colliders sit where
                // the objects are.
                Physics.SyncTransforms();
            }

            // Delay the focus on the scene view.
            EditorApplication.delayCall += () => SceneView.lastActiveSceneView?.Focus();

            // Redraws now so the old preview disappears and the new mode shows without waiting for
            // input.
            SceneView.RepaintAll();
        }

        // Disable editor tool
        private static void Deactivate()
        {
            // Safe to call repeatedly; only the first call after Activate clears state and
            // unhooks.
            if(!m_isActive) {
                return;
            }
            // Clearing the joint and pivot targets here means OnClick must finish reading them
            // before it calls this.
            m_isActive = false;
            m_selectedShape = null;
            m_target = null;
            m_targetPivot = null;
            m_hoveredGameObject = null;
            m_selectOnlyTriangles = false;
            SceneView.duringSceneGui -= OnSceneGUI;
            // Unregister for undo notifications
            Undo.undoRedoPerformed -= OnUndoRedo;
            SceneView.RepaintAll();
        }

        // Function to handle the drawing and the interactions of the editor tool
        private static void OnSceneGUI(SceneView p_sceneView)
        {
            // Disable interaction if target does not exist anymore.
            if(m_target == null && m_targetPivot == null) {
                Deactivate();
                return;
            }

            // Every early exit below closes this change check as well, so Begin and End stay
            // paired.
            EditorGUI.BeginChangeCheck();
            Event e = Event.current;
            if (e.type == EventType.KeyDown)
            {
                // Escape cancels the pick without changing the target.
                if(e.keyCode == KeyCode.Escape)
                {
                    Deactivate();
                    EditorGUI.EndChangeCheck();
                    return;
                }
                // Invert configuration
                else if(e.keyCode == KeyCode.I)
                {
                    e.Use();
                    m_inverted = !m_inverted;
                }

                // Triangle mode toggle
                else if(e.keyCode == KeyCode.T && e.shift)
                {
                    e.Use();
                    m_selectOnlyTriangles = !m_selectOnlyTriangles;
                }
            }
            // Draw detections when mouse has moved and there are any changes.
            if (e.type == EventType.MouseMove)
            {
                // Repaint
                SceneView.RepaintAll();

                // Cleared up front so that a miss, a mesh with no shape, or an early return leaves
                // nothing selected and nothing to click.
                m_selectedShape = null;

                // A new buffer per move; only the first ten hits are kept, and unused slots stay
                // default with no collider, so the MeshCollider test below skips them.
                RaycastHit[] hits = new RaycastHit[10];

                // The bitwise AND also limits hits to layers currently visible in the Scene view.
                int layerMask = -5 & Tools.visibleLayers; // NOTE: Excludes the Ignore Raycast layer
                Ray ray = HandleUtility.GUIPointToWorldRay(e.mousePosition);

                // Sync transforms before raycasting.
                Physics.SyncTransforms();
                PrefabStage prefabStage = PrefabStageUtility.GetCurrentPrefabStage();
                if (prefabStage != null)
                {
                    // In prefab editing the objects live in the stage's own physics scene, so the
                    // ray must be cast there rather than in the default scene.
                    prefabStage.scene.GetPhysicsScene().Raycast(ray.origin, ray.direction, hits, Mathf.Infinity, layerMask, QueryTriggerInteraction.Ignore);
                }
                else
                {
                    Physics.RaycastNonAlloc(ray, hits, float.PositiveInfinity, layerMask, QueryTriggerInteraction.Ignore);
                }

                // Get closest raycast hit
                RaycastHit hit;
                hit = new RaycastHit();
                float minDistance = float.MaxValue;
                // Picks the nearest hit on a mesh collider that is neither hidden nor unpickable
                // in the Scene view; hits on other collider types are ignored.
                foreach (RaycastHit raycastHit in hits) {
                    // if we hit a mesh
                    if (raycastHit.collider is MeshCollider) {
                        // check if it is not hidden or locked
                        GameObject candidate = raycastHit.transform.gameObject;
                        if(
                            SceneVisibilityManager.instance.IsHidden(candidate)
                            || SceneVisibilityManager.instance.IsPickingDisabled(candidate)
                        ) {
                            continue;
                        }

                        // Strictly less keeps the first of equally distant hits.
                        if (raycastHit.distance < minDistance) {
                            hit = raycastHit;
                            minDistance = raycastHit.distance;
                        }
                    }
                }
                
                // A default RaycastHit has no transform, so this is false when no hit passed the
                // filters.
                if (hit.transform != null) {
                    // Save the target transform to update pivot if necessary.
                    m_hitTransform = hit.transform;

                    // Triangles mode
                    if (m_selectOnlyTriangles)
                    {

                        // Get mesh and game object
                        MeshFilter meshFilter = hit.transform.GetComponent<MeshFilter>();
                        Mesh mesh = meshFilter?.sharedMesh;
                        // Without a mesh on the hit object there are no triangles to read, so the
                        // event ends with nothing selected.
                        if (mesh == null)
                        {
                            EditorGUI.EndChangeCheck();
                            return;
                        }

                        // Get triangle vertices and world positions
                        m_hoveredGameObject = hit.collider.gameObject;
                        Vector3[] vertices = mesh.vertices;
                        int[] triangles = mesh.triangles;
                        // hit.triangleIndex picks three consecutive entries of the index list,
                        // giving the hit triangle's corners in mesh local space; the shape's axis
                        // is the cross product of (c - a) and (b - a), and the outline a, b, c, a
                        // closes the triangle.
                        Vector3 a = vertices[triangles[hit.triangleIndex * 3 + 0]];
                        Vector3 b = vertices[triangles[hit.triangleIndex * 3 + 1]];
                        Vector3 c = vertices[triangles[hit.triangleIndex * 3 + 2]];

                        // Get closest point as center point and line endpoints
                        Vector3 centerPoint;
                        Vector3 pointsCenter = hit.barycentricCoordinate;
                        // The largest barycentric weight names the corner nearest the hit; for
                        // (0.6, 0.3, 0.1) the center is a, for (0.2, 0.5, 0.3) it is b, and on a
                        // tie between x and y the check falls through to b.
                        if (pointsCenter.x > pointsCenter.y && pointsCenter.x > pointsCenter.z)
                        {
                            centerPoint = a;
                        }
                        else if (pointsCenter.y > pointsCenter.z)
                        {
                            centerPoint = b;
                        }
                        else
                        {
                            centerPoint = c;
                        }

                        // Calculate triangle normal
                        Vector3 normal = Vector3.Cross(c - a, b - a);

                        // Set triangle shape data
                        m_selectedShape = new ShapeData()
                        {
                            m_go = hit.transform.gameObject,
                            m_shape = new Shape()
                            {
                                m_type = Shape.Type.Triangle,
                                m_center = centerPoint,
                                m_axis = normal,
                                m_lines = new Vector3[] { a, b, c, a }
                            }
                        };
                    }
                    else
                    {
                        // Get physics manager
                        InteractPhysicsManager interactManager;
                        // Shape mode needs the physics manager's shape detection data; without it
                        // the event ends after logging an error.
                        InteractPhysicsManager.TryGetInstance(out interactManager);
                        if(interactManager == null) {
                            Debug.LogError("Physics manager was not found in scene. Simulation may be invalid.");
                            return;
                        }
                        ShapeDetectionManager shapeDetectionManager = interactManager.ShapeDetectionManager;

                        // Get mesh and game object
                        MeshFilter meshFilter = hit.transform.GetComponent<MeshFilter>();
                        Mesh mesh = meshFilter?.sharedMesh;

                        // Compute shapes on mesh
                        if (hit.collider.gameObject != m_hoveredGameObject)
                        {
                            // Shapes are computed once per mesh and reused, even across different
                            // objects sharing that mesh.
                            m_hoveredGameObject = hit.collider.gameObject;

                            // Check if mesh shapes have already been computed
                            if (mesh != null && !shapeDetectionManager.IsComputedForMesh(mesh))
                            {
                                // Computing can take a while on large meshes, so a progress bar
                                // shows and is cleared right after.
                                EditorUtility.DisplayProgressBar("Pick axis", "Computing shapes and axis", 0.1f);
                                shapeDetectionManager.ComputeForMesh(mesh, m_minPoints, m_proximity);
                                EditorUtility.ClearProgressBar();
                            }
                        }

                        // Get closest 3D shape
                        if (shapeDetectionManager != null)
                        {
                            // GetClosestShape fills both indices with the nearest shape to the
                            // hit; if either stays -1 no shape is near and nothing is selected.
                            int objectIndex = -1;
                            int shapeIndex = -1;
                            shapeDetectionManager.GetClosestShape(hit, ref objectIndex, ref shapeIndex);

                            if (objectIndex != -1 && shapeIndex != -1)
                            {
                                m_selectedShape = new ShapeData()
                                {
                                    m_go = hit.transform.gameObject,
                                    m_shape = shapeDetectionManager.GetShape(objectIndex, shapeIndex, mesh),
                                };

                                // For a segment the center is moved from the shape's value to the
                                // point on the segment nearest the cursor.
                                if (m_selectedShape.m_shape.m_type == Shape.Type.Segment)
                                {
                                    // The hit point is brought into the object's local space so it
                                    // can be compared with the segment ends.
                                    Vector3 center = m_selectedShape.m_go.transform.InverseTransformPoint(hit.point);
                                    Vector3 axis = m_selectedShape.m_shape.m_lines[1] - m_selectedShape.m_shape.m_lines[0];
                                    // factor is the position along the segment as a fraction of
                                    // its length; for ends (0,0,0) and (2,0,0) and a local hit at
                                    // (0.5,0.3,0), the dot products are 1 and 4, so factor is
                                    // 0.25.
                                    float factor = Vector3.Dot(center - m_selectedShape.m_shape.m_lines[0], axis) / Vector3.Dot(axis, axis);
                                    // Within m_proximity (0.01) of an end, or beyond it, the
                                    // center snaps to that end; factor 0.005 becomes 0 and 1.2
                                    // becomes 1.
                                    if (factor < 0d + m_proximity)
                                    {
                                        factor = 0f;
                                    }
                                    if (factor > 1f - m_proximity)
                                    {
                                        factor = 1f;
                                    }
                                    // With factor 0.25 in the example above, the center becomes
                                    // (0.5,0,0).
                                    m_selectedShape.m_shape.m_center = m_selectedShape.m_shape.m_lines[0] + factor * axis;
                                }
                            }
                        }
                    }
                }
            }
            // Draw shapes for selection
            if (m_selectedShape != null)
            {
                // Drawn on every event, not only on mouse move, so the preview stays visible
                // during repaints.
                DrawBoundaryLines(m_selectedShape);
            }

            // Check if input mouse button has been pressed
            if (e.type == EventType.MouseDown && e.button == 0 && !e.alt && m_selectedShape != null)
            {
                // Runs after DrawBoundaryLines, so a click on the axis line, which that method
                // consumes to flip the direction, no longer reads as MouseDown here and does not
                // apply the shape; alt clicks are left for camera orbiting.
                OnClick();
                e.Use();
            }

            // HandleUtility.AddDefaultControl to prevent standard Unity Handle
            if(e.type == EventType.Layout) {
                // Registering a default control during layout makes clicks that are near no other
                // handle go to this tool instead of Unity's scene object selection.
                HandleUtility.AddDefaultControl(GUIUtility.GetControlID(typeof(ShapeDetectionInteractionTool).GetHashCode(), FocusType.Passive));
            }

            EditorGUI.EndChangeCheck();
        }

        private static void DrawBoundaryLines(ShapeData p_shape)
        {
            // Converts each local outline point to world space with the shape's object transform.
            Vector3[] localLines = p_shape.m_shape.m_lines;
            Vector3[] worldLines = new Vector3[localLines.Length];
            for(int i = 0; i < localLines.Length; ++i)
            {
                worldLines[i] = p_shape.m_go.transform.TransformPoint(localLines[i]);
            }

            // The inversion flag flips the direction shown here and the one OnClick applies, so
            // preview and result agree.
            Vector3 axis = m_inverted ? -p_shape.m_shape.m_axis.normalized : p_shape.m_shape.m_axis.normalized;

            // Circles are drawn green with hinge handles, cylinders and triangles blue with
            // prismatic handles, and segments blue with hinge handles.
            if (p_shape.m_shape.m_type == Shape.Type.CIRCLE)
            {
                Handles.color = Color.green;
                Handles.DrawAAPolyLine(5f, worldLines);
                PhysicsHandles.DrawHingeHandles(p_shape.m_go.transform, p_shape.m_shape.m_center, axis, false);
            }
            else if(p_shape.m_shape.m_type == Shape.Type.Cylinder || p_shape.m_shape.m_type == Shape.Type.Triangle)
            {
                // Triangle mode shapes share the cylinder drawing, so a triangle shows prismatic
                // handles along its normal.
                Handles.color = Color.blue;
                Handles.DrawAAPolyLine(5f, worldLines);
                PhysicsHandles.DrawPrismaticHandles(p_shape.m_go.transform, p_shape.m_shape.m_center, axis, false);
            }
            else if(p_shape.m_shape.m_type == Shape.Type.Segment)
            {
                // A segment's center was placed on the segment under the cursor, so the hinge
                // handle sits at that point.
                Handles.color = Color.blue;
                Handles.DrawAAPolyLine(5f, worldLines);
                PhysicsHandles.DrawHingeHandles(p_shape.m_go.transform, p_shape.m_shape.m_center, axis, false);
            }

            // Do not show anything for segment
            if(p_shape.m_shape.m_type == Shape.Type.Segment)
                return;

            // A pickable control along the axis lets the user flip its direction by clicking it;
            // segments do not get it.
            int controlID = GUIUtility.GetControlID(FocusType.Passive);
            Vector3 position = p_shape.m_go.transform.TransformPoint(p_shape.m_shape.m_center);
            Vector3 normal = p_shape.m_go.transform.TransformDirection(axis).normalized;
            float size = HandleUtility.GetHandleSize(position);
            // The line runs from the world-space center along the axis for 1.5 handle sizes, so it
            // keeps the same size on screen at any zoom.
            Vector3 endPoint = position + normal * 1.5f * size;

            switch(Event.current.GetTypeForControl(controlID)) {
                case EventType.MouseDown:                
                {
                    // nearestControl equals this control only when the cursor is closer to the
                    // axis line than to any other control registered in layout.
                    if (HandleUtility.nearestControl == controlID && Event.current.button == 0 && !Event.current.alt)
                    {
                        GUIUtility.hotControl = controlID;
                        Event.current.Use();

                        m_inverted = !m_inverted;

                        SceneView.RepaintAll();
                    }
                    break;
                }
                case EventType.Layout:
                    // Register the axis line as a pickable control
                    HandleUtility.AddControl(controlID, HandleUtility.DistanceToLine(position, endPoint));
                    break;

                case EventType.MouseUp:
                {
                    // Releases the hot control taken on mouse down, so later clicks reach other
                    // controls again.
                    if (GUIUtility.hotControl == controlID && Event.current.button == 0)
                    {
                        GUIUtility.hotControl = 0;
                        Event.current.Use();
                    }
                    break;
                }
            }
        }

        private static void DestroyShapeDetections()
        {
            // Removes the ShapeDetection components from the objects once a joint axis has been
            // applied.
            PrefabStage currentStage = PrefabStageUtility.GetCurrentPrefabStage();
            if (currentStage != null) {
                // Get the scene and all the root game objects.
                Scene scene = currentStage.scene;
                GameObject[] rootGameObjects = scene.GetRootGameObjects();
                // For each root game object, find all instances of the ShapeDetection components found.
                foreach (GameObject rootGameObject in rootGameObjects) {
                    // true includes inactive objects, so every component under the stage roots is
                    // removed.
                    ShapeDetection[] shapeDetections = rootGameObject.GetComponentsInChildren<ShapeDetection>(true);
                    // Destroy all of tem.
                    foreach(ShapeDetection shapeDetection in shapeDetections) {
                        GameObject.DestroyImmediate(shapeDetection);
                    }
                }
                return;
            }
            // Look for all active ShapeDetection components in the loaded scenes.
            ShapeDetection[] allShapeDetections = UnityEngine.Object.FindObjectsByType<ShapeDetection>(FindObjectsSortMode.None);
            // Destroy all of them.
            foreach(ShapeDetection shapeDetection in allShapeDetections) {
                // Components are destroyed immediately so they are gone before the next editor
                // update.
                GameObject.DestroyImmediate(shapeDetection);
            }
        }

        // Click callback
        private static void OnClick()
        {
            // OnSceneGUI only calls this with a selection, but the check keeps direct calls
            // harmless.
            if(m_selectedShape == null)
                return;

            // Record changes on the target joint
            if(m_target != null)
            {
                // The joint edits go into one named undo group, which is collapsed at the end into
                // a single undo step.
                Undo.SetCurrentGroupName("Change joint axis");
                int undoIndex = Undo.GetCurrentGroup();

                // Records the joint's state before any field is set, so undo restores the previous
                // center, axis and transform.
                Undo.RecordObject(m_target, "Change joint axis");

            // Update axis
            Vector3 axis = m_inverted ? -m_selectedShape.m_shape.m_axis.normalized : m_selectedShape.m_shape.m_axis.normalized;
            // By default the joint is configured against the hovered object's transform.
            Transform transform = m_selectedShape.m_go.transform;

            // Check if we are in a prefab edition environment
                PrefabStage prefabStage = PrefabStageUtility.GetPrefabStage(m_target.gameObject);
                // Returns an empty string when the target is not part of a prefab instance, which
                // the check below treats like a matching stage.
                string prefabAssetPath = PrefabUtility.GetPrefabAssetPathOfNearestInstanceRoot(m_target.gameObject);

                // In prefab editing, if the stage is editing the target's own prefab or the target
                // is not a prefab instance, the transform is swapped for its source object when
                // one exists.
                if (prefabStage != null)
                {
                    // If the current prefab stage points to the path of the current prefab/editable asset
                    if (prefabStage.assetPath == prefabAssetPath || string.IsNullOrEmpty(prefabAssetPath))
                    {
                        // get the original asset (optional)
                        Transform correspondingObject = PrefabUtility.GetCorrespondingObjectFromSource(m_selectedShape.m_go.transform);

                        // if the original asset is not null
                        if (correspondingObject != null)
                        {
                            // Links the joint to the source object rather than the instance in the
                            // stage.
                            transform = correspondingObject;
                        }
                    }
                }

                // Each joint type gets the same configuration transform, center and axis; any
                // other MonoBehaviour gets no field change but still goes through the undo
                // collapse and deactivation below.
                if (m_target is XdeHingeJoint joint)
                {
                    joint.configurationTransform = transform;
                    joint.center = m_selectedShape.m_shape.m_center;
                    joint.axis = axis;
                }
                else if (m_target is XdePrismaticJoint prismaticJoint)
                {
                    prismaticJoint.configurationTransform = transform;
                    prismaticJoint.center = m_selectedShape.m_shape.m_center;
                    prismaticJoint.axis = axis;
                }
                else if (m_target is XdeHelicalJoint helicalJoint)
                {
                    helicalJoint.configurationTransform = transform;
                    helicalJoint.center = m_selectedShape.m_shape.m_center;
                    helicalJoint.axis = axis;
                }
                else if (m_target is XdeBallJoint ballJoint)
                {
                    // A ball joint only takes the transform and center; the axis is not used.
                    ballJoint.configurationTransform = transform;
                    ballJoint.center = m_selectedShape.m_shape.m_center;
                }
                else if (m_target is XdeMappedJoint mappedJoint)
                {
                    mappedJoint.configurationTransform = transform;
                    mappedJoint.center = m_selectedShape.m_shape.m_center;
                    mappedJoint.axis = axis;
                }
                else if (m_target is XdeCylindricalJoint cylindricalJoint)
                {
                    cylindricalJoint.configurationTransform = transform;
                    cylindricalJoint.center = m_selectedShape.m_shape.m_center;
                    cylindricalJoint.axis = axis;
                }
                else if (m_target is XdePointOnLineJoint pointOnLineJoint)
                {
                    pointOnLineJoint.configurationTransform = transform;
                    pointOnLineJoint.center = m_selectedShape.m_shape.m_center;
                    pointOnLineJoint.axis = axis;

                }
                else if (m_target is XdePlanarJoint planarJoint)
                {
                    planarJoint.configurationTransform = transform;
                    planarJoint.center = m_selectedShape.m_shape.m_center;
                    planarJoint.axis = axis;
                }

                // Merges every change recorded since the group index was read into one undo entry.
                Undo.CollapseUndoOperations(undoIndex);

                // Ends the pick after the edits; this clears the target, so nothing below reads
                // it.
                Deactivate();
            DestroyShapeDetections();
            }
            // Update the pivot of the interactable object.
            else if(m_targetPivot != null && m_hitTransform != null) {
                // The pivot path runs only when no joint target is set and a hit transform was
                // recorded.
                Shape shape = m_selectedShape.m_shape;

                // The shape's local center is turned into world space with the last hit object's
                // transform.
                Vector3 centerWorldPosition = m_hitTransform.TransformPoint(shape.m_center);
                // The rotation faces along the world-space shape axis, flipped when inverted, so
                // its forward direction is the picked axis.
                Quaternion worldRotation = Quaternion.LookRotation(m_hitTransform.TransformDirection(m_inverted ? -shape.m_axis : shape.m_axis));

                // Pass the pivot and target world transform to have all editing actions of this utility into a separate static class.
                ObjectEditor.MovePivot(m_targetPivot, centerWorldPosition, worldRotation);
                // Unlike the joint path, the shape detection components are left in place.
                Deactivate();
            }
        }
    }
}
