/*
 * An editor tool that moves the selected object so that one of its faces lies flat against a face
 * of another object. Each scene-view GUI event, OnToolGUI raycasts under the cursor. On mouse
 * move, OnHover asks the ShapeDetectionManager for the face that was hit and caches its outline,
 * center and normal. A click without a drag runs OnClick. In IDLE it records the selected face and
 * collects ghost meshes (FirstClick). In SNAPPING it applies the pose that ComputeDestinationGhost
 * cached and RenderGhost previews (SecondClick). Reset clears the per-snap state, and the ghost
 * material lives from activation until the tool is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interact.Geometry;
using Interact.Simulation;
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEditor.SceneManagement;
using UnityEngine;

namespace InteractEditor.CustomTools
{
    [EditorTool("Snapping", null)]
    public class SnappingToolEditor : EditorTool
    {
        /// <summary>
        /// Taken from the physics manager, either in OnEnable or lazily in OnToolGUI; it computes
        /// and looks up the shapes of each mesh.
        /// </summary>
        private ShapeDetectionManager m_shapeManager;
        /// <summary>
        /// Object that owns the first clicked face. It is compared with m_hoveredObject so that a
        /// face cannot be snapped onto its own object.
        /// </summary>
        private GameObject m_selectedShapeGo;

        /// <summary>
        /// Object whose transform SecondClick moves; it is the active selection, which can be a
        /// parent of m_selectedShapeGo.
        /// </summary>
        private GameObject m_objectToBeSnapped;

        // Shape of the face clicked by first raycast
        private Shape m_selectedShape;

        // Shape of the face clicked by second raycast
        private Shape m_destinationShape;

        // Points of the shape transformed in world coordinates
        private Vector3[] m_hoveredShapeWorldPoints;

        /// <summary>
        /// Toggled with I. When false, the selected face's axis is turned to oppose the hovered
        /// axis, so the faces meet face to face; when true, the two axes point the same way.
        /// </summary>
        private bool m_isInverted = false;

        /// <summary>
        /// Toggled only by Shift+T while the selection has no mesh; OnHover then accepts only
        /// shapes with at least three points.
        /// </summary>
        private bool m_selectOnlyTriangles = false;

        /// <summary>
        /// World-space center of the hovered face; it anchors the axis line, disc and slider drawn
        /// in RenderGhost.
        /// </summary>
        private Vector3 m_center;
        /// <summary>
        /// World-space direction of the hovered face's axis, from TransformDirection, so it ignores
        /// object scale.
        /// </summary>
        private Vector3 m_normal;
        /// <summary>
        /// Local axis used in place of a face axis when the selection has no mesh and
        /// m_selectedShape is null.
        /// </summary>
        private readonly Vector3 m_emptyObjectAxis = Vector3.back;

        /// <summary>
        /// Preview meshes with poses relative to the snapped object's root. FirstClick fills it,
        /// RenderGhost draws it and Reset empties it.
        /// </summary>
        private readonly List<GhostMesh> m_ghostMeshes = new();

        /// <summary>
        /// The matrix holds the world-space offset from the root position, not rotated into the
        /// root's frame, plus the rotation relative to the root and the lossy scale.
        /// </summary>
        private class GhostMesh
        {
            public Mesh mesh;
            public Matrix4x4 matrix;
        }

        // Private holders for ghost management
        private Material m_ghostMaterial;
        /// <summary>
        /// Pose computed by ComputeDestinationGhost; RenderGhost previews it and SecondClick
        /// applies it.
        /// </summary>
        private Vector3 m_targetPosition;
        private Quaternion m_targetRotation;
        /// <summary>
        /// Forces ComputeDestinationGhost to recompute after a toggle even when the hovered shape
        /// has not changed.
        /// </summary>
        private bool m_refreshGhost;
        /// <summary>
        /// Set when OnHover accepts a shape and cleared when no shape index is found; Reset leaves
        /// it as it is.
        /// </summary>
        private bool m_hoveringValidFace;
        /// <summary>
        /// Recomputed by OnToolGUI on every hit while something is selected, so a value set through
        /// OverrideSelectedObjectHovered only lasts until then.
        /// </summary>
        private bool m_isHoveringSelectedObject;

        /// <summary>
        /// IDLE waits for a click on the selected object; SNAPPING waits for a click on the
        /// destination face.
        /// </summary>
        private enum SnappingState
        {
            IDLE,
            SNAPPING,
        }

        /// <summary>
        /// Last shape that OnHover accepted, and the object it was found on.
        /// </summary>
        private Shape m_hoveredShape;
        private GameObject m_hoveredObject;

        private SnappingState m_snappingState = SnappingState.IDLE;

        /// <summary>
        /// HIT once OnHover has accepted a shape; NONE after Reset or when a hit yields no shape.
        /// </summary>
        private enum HoveringState
        {
            NONE,
            HIT,
        }

        private HoveringState m_hoveringState = HoveringState.NONE;

        /// <summary>
        /// Set by MouseDrag so that the MouseUp ending a drag is not taken as a click; it is
        /// cleared on every MouseUp.
        /// </summary>
        private bool m_dragged = false;

        private const KeyCode CANCEL_KEY = KeyCode.Escape;
        private const KeyCode INVERT_KEY = KeyCode.I;
        private const KeyCode TRIANGLE_KEY = KeyCode.T;

        /// <summary>
        /// Returns before the material is created when no physics manager exists; OnActivated and
        /// OnToolGUI then cover material creation and the manager lookup.
        /// </summary>
        void OnEnable()
        {
            // Clear any persistent state
            Reset();

            // Retries to fetch the physics manager
            InteractPhysicsManager.TryGetInstance(out var pm);
            if (!pm)
            {
                return;
            }

            m_shapeManager = pm.ShapeDetectionManager;

            if (!m_ghostMaterial)
            {
                InitializeGhostMaterial();
            }
        }

        /// <summary>
        /// The material is created with HideAndDontSave, so it has to be destroyed here explicitly.
        /// </summary>
        void OnDisable()
        {
            Reset();
            DestroyGhostMaterial();
        }

        /// <summary>
        /// Lets outside code set whether the selected object counts as hovered; the flag gates the
        /// first click and the face outline.
        /// </summary>
        public void OverrideSelectedObjectHovered(bool p_bool)
        {
            m_isHoveringSelectedObject = p_bool;
        }

        /// <summary>
        /// Creates a new ghost material each time the tool becomes active.
        /// </summary>
        public override void OnActivated()
        {
            InitializeGhostMaterial();
        }

        public override void OnWillBeDeactivated()
        {
            Reset();
            base.OnWillBeDeactivated();
        }

        // Custom implementation of HandleUtility.RaycastNonAlloc to override the visibility check
        static RaycastHit RetrieveClosestHit()
        {
            // Fixed buffer of ten: hits beyond ten are dropped, and unused slots stay default hits
            // with a null collider, which the MeshCollider test below skips.
            var candidateHits = new RaycastHit[10];

            // Indicates which colliders we are interested in
            // by masking out the Ignore Raycast layer.
            int layerMask = ~(1 << 2) & Tools.visibleLayers;

            var ray = HandleUtility.GUIPointToWorldRay(Event.current.mousePosition);

            var prefabStage = PrefabStageUtility.GetCurrentPrefabStage();

            // In prefab mode the stage's objects live in a separate physics scene, which
            // Physics.RaycastNonAlloc would not query.
            if (prefabStage != null)
            {
                var stageScene = prefabStage.scene;
                stageScene.GetPhysicsScene().Raycast(
                    ray.origin,
                    ray.direction,
                    candidateHits,
                    float.PositiveInfinity,
                    layerMask,
                    QueryTriggerInteraction.Ignore);
            }
            else
            {
                Physics.RaycastNonAlloc(ray, candidateHits, float.PositiveInfinity, layerMask, QueryTriggerInteraction.Ignore);
            }

            RaycastHit finalHit = default;
            // Starts at MaxValue so the first hit that passes the filters always replaces the
            // default result.
            float finalHitDistance = float.MaxValue;

            foreach (var candidateHit in candidateHits)
            {
                // Raycast against MeshColliders (which is what PolygonColliders are instanced as),
                // not against the PolygonColliders themselves
                if (candidateHit.collider is not MeshCollider)
                {
                    continue;
                }

                var hitGameObject = candidateHit.transform.gameObject;
                var sceneVisibilityMan = ScriptableSingleton<SceneVisibilityManager>.instance;

                // Do not include hidden or non-pickable objects
                if (sceneVisibilityMan.IsHidden(hitGameObject)
                    || sceneVisibilityMan.IsPickingDisabled(hitGameObject))
                {
                    continue;
                }

                // Get the closest face that was hit
                if (candidateHit.distance < finalHitDistance)
                {
                    finalHit = candidateHit;
                    finalHitDistance = candidateHit.distance;
                }
            }

            // Stays a default hit with a null transform when nothing qualifies; callers test
            // hit.transform for that.
            return finalHit;
        }

        /// <summary>
        /// Draws a hint 20 pixels right of and below the cursor. The box size is fixed per message:
        /// one for IDLE on the selection, one for IDLE elsewhere, one for SNAPPING.
        /// </summary>
        void DisplayHandleTooltip()
        {
            Handles.BeginGUI();
            GUIStyle boxStyle = new GUIStyle(GUI.skin.textField);

            if (m_snappingState == SnappingState.IDLE)
            {
                if (m_isHoveringSelectedObject)
                {
                    GUI.Box(new Rect(Event.current.mousePosition.x + 20, Event.current.mousePosition.y + 20, 124, 33), "Click on the surface\n  you want to snap", boxStyle);
                }
                else
                {
                    GUI.Box(new Rect(Event.current.mousePosition.x + 20, Event.current.mousePosition.y + 20, 200, 20), "  Please hover selected object", boxStyle);
                }
            }
            else
            {
                GUI.Box(new Rect(Event.current.mousePosition.x + 20, Event.current.mousePosition.y + 20, 152, 33), "Now click on the surface\n    you want to snap to", boxStyle);
            }

            Handles.EndGUI();
        }

        /// <summary>
        /// False when nothing is selected. GetComponentsInChildren includes the object itself and,
        /// by default, only active children, so an object counts as empty only when none of those
        /// has a MeshFilter.
        /// </summary>
        bool IsSelectedObjectEmpty
        {
            get
            {
                var selectedObject = Selection.activeTransform;
                if (selectedObject == null)
                {
                    return false;
                }
                var gameObjectHasMesh = selectedObject.GetComponentsInChildren<MeshFilter>().Any();
                return !gameObjectHasMesh;
            }
        }

        /// <summary>
        /// Returns at once when the ray hits no usable MeshCollider, so on such events nothing is
        /// drawn, no key is handled and no default control is added.
        /// </summary>
        public override void OnToolGUI(EditorWindow p_window)
        {
            // Retrieve closest hit
            EditorGUI.BeginChangeCheck();
            var hit = RetrieveClosestHit();

            if (hit.transform == null)
            {
                return;
            }


            // Is the selected object hovered ?
            if (Selection.activeTransform != null) m_isHoveringSelectedObject = hit.transform.IsChildOf(Selection.activeTransform);

            // Fetches the manager lazily when OnEnable could not find it, logging a warning and
            // stopping while it is missing.
            if (!m_shapeManager)
            {
                InteractPhysicsManager.TryGetInstance(out var pm);
                if (!pm)
                {
                    Debug.LogWarning("No physics Manager was found in the scene");
                    return;
                }

                m_shapeManager = pm.ShapeDetectionManager;
                if (!m_shapeManager)
                {
                    Debug.LogWarning("No shape detection manager found on InteractManager");
                    return;
                }
            }

            // With a meshless selection there is no first click: the selection becomes both the
            // source and the moved object, the state jumps to SNAPPING and a mesh-less ghost entry
            // is added. That entry is never drawn but makes RenderGhost draw the axis. This check
            // runs on every event that reaches it.
            if (IsSelectedObjectEmpty)
            {
                m_selectedShape = null;
                m_selectedShapeGo = Selection.activeGameObject;
                m_objectToBeSnapped = Selection.activeGameObject;
                m_snappingState = SnappingState.SNAPPING;
                var ghostMatrix = Matrix4x4.TRS(
                    Selection.activeTransform.position - m_objectToBeSnapped.transform.position,
                    Quaternion.Inverse(m_objectToBeSnapped.transform.rotation) * Selection.activeTransform.rotation,
                    Selection.activeTransform.localScale);
                m_ghostMeshes.Add(new GhostMesh { mesh = null, matrix = ghostMatrix });
            }

            switch (Event.current.type)
            {
                case EventType.KeyDown:
                {
                    switch (Event.current.keyCode)
                    {
                        case CANCEL_KEY:
                            Reset();
                            return;
                        case INVERT_KEY:
                            m_isInverted = !m_isInverted;
                            m_refreshGhost = true;
                            break;
                        case TRIANGLE_KEY:
                            // Only has an effect with Shift held and a meshless selection; a plain
                            // T press does nothing.
                            if (Event.current.shift && IsSelectedObjectEmpty)
                            {
                                m_selectOnlyTriangles = !m_selectOnlyTriangles;
                                m_refreshGhost = true;
                            }

                            break;
                    }

                    break;
                }
                case EventType.MouseDrag:
                {
                    m_dragged = true;
                    break;
                }
                case EventType.MouseUp:
                {
                    // Accepts only a left-button release that ended no drag; Alt-clicks are left
                    // to scene navigation.
                    if (!m_dragged && Event.current.button == 0 && !Event.current.alt)
                    {
                        OnClick(hit);
                    }

                    m_dragged = false;

                    break;
                }
                case EventType.MouseMove:
                {
                    OnHover(hit);
                    break;
                }
                case EventType.Layout:
                {
                    // This sets the default tool, meaning that on quit, the currently active tool is set to
                    // the one set here instead of : First unmanaged tool, first available custom tool, or move gizmo
                    // By default, you can't set which is the last active tool on editor domain reload, or when re-entering play mode.
                    HandleUtility.AddDefaultControl(GUIUtility.GetControlID(this.GetHashCode(), FocusType.Passive));
                    break;
                }
            }

            // The preview appears only while snapping over an accepted face that belongs to
            // another object than the first face.
            if (m_selectedShapeGo != m_hoveredObject && m_snappingState == SnappingState.SNAPPING && m_hoveringState == HoveringState.HIT && m_hoveringValidFace)
            {
                ComputeDestinationGhost();
                RenderGhost();
            }

            DisplayHandleTooltip();

            // Outlines only faces on the selected object, so the face to snap from is the one
            // highlighted.
            if (m_hoveringState == HoveringState.HIT && m_isHoveringSelectedObject)
            {
                RenderFace();
            }

            EditorGUI.EndChangeCheck();
        }

        /**Will clear any persistant state*/
        void Reset()
        {
            m_snappingState = SnappingState.IDLE;
            m_hoveringState = HoveringState.NONE;
            m_selectedShapeGo = null;
            m_objectToBeSnapped = null;
            m_selectedShape = null;
            m_hoveredShape = null;
            m_hoveredObject = null;
            m_hoveredShapeWorldPoints = null;
            m_destinationShape = null;
            m_dragged = false;
            m_ghostMeshes.Clear();
        }

        /// <summary>
        /// Finds the shader by name and tints it blue with 0.75 alpha; HideAndDontSave keeps the
        /// material out of the hierarchy and out of saved scenes.
        /// </summary>
        void InitializeGhostMaterial()
        {
            var unlitTransparent = Shader.Find("LS/UnlitTransparent");
            m_ghostMaterial = new Material(unlitTransparent);
            m_ghostMaterial.SetColor("_Color", new Color(0f, 0.5215687f, 1f, 0.75f));
            m_ghostMaterial.hideFlags = HideFlags.HideAndDontSave;
        }
        void DestroyGhostMaterial()
        {
            DestroyImmediate(m_ghostMaterial);
        }

        // On hover, compute ghost and draw outline
        public void OnHover(RaycastHit p_hit)
        {
            // fail safety ? shouldn't happen
            if (p_hit.transform == null)
            {
                m_hoveredShape = null;
                m_hoveringState = HoveringState.NONE;
                return;
            }

            // Retrieve Shape
            int shapeIdx = -1;
            int triIdx = -1;
            if (!p_hit.transform.TryGetComponent<MeshFilter>(out var meshFilter))
            {
                Debug.LogError("Failed to retrieve MeshFilter component from " + p_hit.transform.name + ". Ensure the object has a MeshFilter component.", p_hit.transform);
                return;
            }
            var mesh = meshFilter.sharedMesh;

            // Compute on the fly if needed
            if (!m_shapeManager.IsComputedForMesh(meshFilter.sharedMesh))
            {
                m_shapeManager.ComputeForMesh(meshFilter.sharedMesh, 7, 0.01f);
            }

            m_shapeManager.GetClosestShape(p_hit, ref shapeIdx, ref triIdx);

            // GetClosestShape leaves an index at -1 when no shape was found.
            if (shapeIdx != -1 && triIdx != -1)
            {
                var shape = m_shapeManager.GetShape(shapeIdx, triIdx, mesh);

                if (shape == null)
                {
                    m_hoveredShape = null;
                    m_hoveringState = HoveringState.NONE;
                    return;
                }

                // With a meshless selection and triangle mode off, any shape is accepted, since an
                // array length is never negative. Otherwise a shape needs at least three points; a
                // rejected shape leaves the previous hover state in place.
                if (!m_selectOnlyTriangles && IsSelectedObjectEmpty)
                {
                    if (shape.m_lines.Length >= 0)
                    {
                        m_hoveredShape = shape;
                        m_hoveredObject = p_hit.transform.gameObject;
                        m_hoveringState = HoveringState.HIT;
                        HoveredNewShape(p_hit.transform, shape);
                        m_hoveringValidFace = true;
                    }
                }
                else if (shape.m_lines.Length >= 3)
                {
                    m_hoveredShape = shape;
                    m_hoveredObject = p_hit.transform.gameObject;
                    m_hoveringState = HoveringState.HIT;
                    HoveredNewShape(p_hit.transform, shape);
                    m_hoveringValidFace = true;
                }
            }
            else
            {
                m_hoveringValidFace = false;
            }
        }

        /// <summary>
        /// The center goes through the full local-to-world matrix, including scale, while the
        /// normal only gets the rotation.
        /// </summary>
        void HoveredNewShape(Transform p_objectTransform, Shape p_shape)
        {
            Matrix4x4 tr = p_objectTransform.localToWorldMatrix;

            // Compute center in world space with the object transform
            Vector3 localHitPosition = tr.MultiplyPoint(p_shape.m_center);

            m_hoveredShapeWorldPoints = RetrieveShapePoints(p_shape, p_objectTransform.gameObject);
            m_center = localHitPosition;
            m_normal = p_objectTransform.TransformDirection(p_shape.m_axis);
        }

        /// <summary>
        /// Repeats OnHover's lookup for the clicked hit. In SNAPPING, any click that resolves to a
        /// shape calls SecondClick, which uses the hover state from the last mouse move, not this
        /// hit.
        /// </summary>
        public void OnClick(RaycastHit p_hit)
        {
            // fail safety ? shouldn't happend
            if (p_hit.transform == null)
            {
                Reset();
                return;
            }

            // Retrieve shapeIndex and trisIndex
            int shapeIdx = -1;
            int triIdx = -1;
            if (!p_hit.transform.TryGetComponent<MeshFilter>(out var meshFilter))
            {
                Debug.LogError("Failed to retrieve MeshFilter component from " + p_hit.transform.name + ". Ensure the object has a MeshFilter component.", p_hit.transform);
                return;
            }
            var mesh = meshFilter.sharedMesh;
            if (!m_shapeManager.IsComputedForMesh(meshFilter.sharedMesh))
            {
                m_shapeManager.ComputeForMesh(meshFilter.sharedMesh, 7, 0.01f);
            }

            m_shapeManager.GetClosestShape(p_hit, ref shapeIdx, ref triIdx);

            Shape closestShape = null;
            if (shapeIdx != -1 && triIdx != -1)
            {
                closestShape = m_shapeManager.GetShape(shapeIdx, triIdx, mesh);
            }

            if (closestShape != null)
            {
                switch (m_snappingState)
                {
                    case (SnappingState.IDLE):
                    {
                        if (m_isHoveringSelectedObject)
                        {
                            FirstClick(closestShape, p_hit);
                        }

                        break;
                    }
                    case (SnappingState.SNAPPING):
                        SecondClick();
                        break;
                }
            }
        }

        /// <summary>
        /// Each ghost matrix keeps the child's world offset from the root, its rotation relative to
        /// the root and its lossy scale. RenderGhost rotates that offset by the change of the
        /// root's rotation, so children follow the preview.
        /// </summary>
        void FirstClick(Shape p_shape, RaycastHit p_hit)
        {
            m_snappingState = SnappingState.SNAPPING;
            m_selectedShape = p_shape;
            m_selectedShapeGo = p_hit.transform.gameObject;

            m_objectToBeSnapped = this.FindHighestParent();

            var meshFilters = m_objectToBeSnapped.GetComponentsInChildren<MeshFilter>();

            foreach (var meshFilter in meshFilters)
            {
                Transform childTransform = meshFilter.transform;
                Mesh mesh = meshFilter.sharedMesh;
                var ghostMatrix = Matrix4x4.TRS(
                    childTransform.position - m_objectToBeSnapped.transform.position,
                    Quaternion.Inverse(m_objectToBeSnapped.transform.rotation) * childTransform.rotation,
                    childTransform.lossyScale);
                m_ghostMeshes.Add(new GhostMesh { mesh = mesh, matrix = ghostMatrix });
            }
        }

        /// <summary>
        /// Does nothing, and snapping continues, when the hovered face is on the first face's
        /// object or no face is hovered. Undo and prefab-override recording happen before the move,
        /// so the snap can be undone and is kept on prefab instances.
        /// </summary>
        void SecondClick()
        {
            if (m_selectedShapeGo != m_hoveredObject && m_hoveringState == HoveringState.HIT)
            {
                Undo.RecordObject(m_objectToBeSnapped.transform, "Snapped Object");
                PrefabUtility.RecordPrefabInstancePropertyModifications(m_objectToBeSnapped);
                m_objectToBeSnapped.transform.SetPositionAndRotation(m_targetPosition, m_targetRotation);

                Reset();

                ToolManager.RestorePreviousTool();
            }
        }

        /// <summary>
        /// Cached: recomputes only when the hovered shape changes or a toggle set m_refreshGhost.
        /// Example: the root is at the origin and unrotated, the selected face has center (0,0,1)
        /// and axis (0,0,1), and the hovered face has center (5,0,0) and axis (1,0,0). The delta
        /// turns (0,0,1) onto (-1,0,0), moving the face center to (-1,0,0), so the target position
        /// becomes (6,0,0).
        /// </summary>
        public void ComputeDestinationGhost()
        {
            if (m_destinationShape != m_hoveredShape || m_refreshGhost)
            {
                m_destinationShape = m_hoveredShape;

                Quaternion selectedRotation = m_objectToBeSnapped.transform.rotation;
                Vector3 selectedPosition = m_objectToBeSnapped.transform.position;

                // Initialize target
                m_targetPosition = selectedPosition;
                m_targetRotation = selectedRotation;

                Matrix4x4 selectedTr = m_selectedShapeGo.transform.localToWorldMatrix;
                Matrix4x4 otherTr = m_hoveredObject.transform.localToWorldMatrix;

                // A meshless selection uses m_emptyObjectAxis through its own matrix, and its
                // pivot in place of a face center.
                Vector3 selectedAxis = (selectedTr.MultiplyVector(m_selectedShape == null ? m_emptyObjectAxis : m_selectedShape.m_axis)).normalized;

                // Hover axis inverse
                Vector3 otherAxis = (otherTr.MultiplyVector(m_hoveredShape.m_axis)).normalized;

                // We do not want to detach the objects, just a translation
                // Change rotation such that the vector align
                Quaternion delta_rot = Quaternion.FromToRotation(selectedAxis, m_isInverted ? otherAxis : -otherAxis);

                // Here no more axis constraint
                m_targetRotation = delta_rot * selectedRotation;

                // Compute new  positions
                Vector3 currentWorldFaceCenter = selectedTr.MultiplyPoint(m_selectedShape == null ? Vector3.zero : m_selectedShape.m_center);
                // Turns the face center about the moved object's pivot by the same delta that is
                // applied to its rotation.
                Vector3 delta_pos = currentWorldFaceCenter - m_targetPosition;
                delta_pos = delta_rot * delta_pos;
                currentWorldFaceCenter = m_targetPosition + delta_pos;

                Vector3 hoverWorldFaceCenter = otherTr.MultiplyPoint(m_hoveredShape.m_center);

                // Update target
                m_targetPosition = selectedPosition + (hoverWorldFaceCenter - currentWorldFaceCenter);

                m_refreshGhost = false;
            }
        }

        // Compute world space points for a shape (lines)
        Vector3[] RetrieveShapePoints(Shape p_shape, GameObject p_gameObject)
        {
            // Returns null for a null shape, which RenderFace treats as nothing to draw.
            if (p_shape == null)
            {
                return null;
            }

            var worldSpaceShapes = new Vector3[p_shape.m_lines.Length];
            for (int i = 0; i < p_shape.m_lines.Length; i++)
            {
                // The shape's m_lines points are taken as local positions and kept in order for
                // the polyline.
                worldSpaceShapes[i] = (p_gameObject.transform.localToWorldMatrix.MultiplyPoint(p_shape.m_lines[i]));
            }

            return worldSpaceShapes;
        }

        GameObject FindHighestParent()
        {
            // Returns the active selection unchanged.
            return Selection.activeGameObject;
        }

        // Render the shape hovered
        void RenderFace()
        {
            // Draws the cached outline five pixels wide.
            if (m_hoveredShapeWorldPoints != null && m_hoveredShapeWorldPoints.Length > 0)
            {
                Handles.color = Color.blue;
                Handles.DrawAAPolyLine(5, m_hoveredShapeWorldPoints);
            }
        }

        void RenderGhost()
        {
            if (m_ghostMeshes.Count > 0)
            {
                // SetPass must succeed before DrawMeshNow, which draws immediately with the active
                // pass; a failure throws.
                if (!m_ghostMaterial.SetPass(0))
                {
                    throw new Exception("Failed to initialize ghost material");
                }

                Matrix4x4 ghostMatrix = new Matrix4x4();
                foreach (var ghostMesh in m_ghostMeshes)
                {
                    // Reads the translation column of the stored matrix, the world-space offset
                    // saved by FirstClick.
                    var ghostTranslation = new Vector3(ghostMesh.matrix[0, 3], ghostMesh.matrix[1, 3], ghostMesh.matrix[2, 3]);
                    ghostMatrix.SetTRS(
                        m_targetPosition
                        + m_targetRotation
                        * Quaternion.Inverse(m_objectToBeSnapped.transform.rotation)
                        * ghostTranslation,
                        m_targetRotation
                        * ghostMesh.matrix.rotation,
                        ghostMesh.matrix.lossyScale);
                    // Skips entries without a mesh, such as the one added for a meshless
                    // selection.
                    if (ghostMesh.mesh)
                    {
                        Graphics.DrawMeshNow(ghostMesh.mesh, ghostMatrix);
                    }
                }

                // Draw Axis line
                Color orange = new Color(0.996f, 0.631f, 0f, 1.0f);
                m_normal.Normalize();
                float scale = 1.0f;
                Handles.color = orange;
                // Dotted axis line through the hovered face center, extending two units along the
                // normal each way.
                Handles.DrawDottedLine(m_center - (2 * scale * m_normal), m_center + (2 * scale * m_normal), 10f);

                // Draw origin
                float size = HandleUtility.GetHandleSize(m_center);
                if (!Application.isPlaying)
                {
                    m_normal.Normalize();
                    Handles.color = orange;
                    Handles.DrawSolidDisc(m_center + (m_normal * 0), m_normal, size * 0.1f);
                }

                Handles.color = orange;
                // Draws an arrow handle along the normal; its returned position is not used, so
                // dragging it moves nothing.
                Handles.Slider(m_center, m_normal);
            }
        }
    }
}
