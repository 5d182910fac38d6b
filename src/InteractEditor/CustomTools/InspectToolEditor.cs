/*
 * Scene-view tool, offered for objects carrying a cable renderer, that highlights the cable node
 * nearest the cursor along with the radius InspectCurvature reports. The selection decides which
 * cable is inspected. On activation, and whenever the selection moves to an unrelated object, the
 * renderer is looked up in the selected object's children and stored in the shared CableUtilities.
 * Each GUI pass then asks CableUtilities for the closest node, draws it, and publishes its index
 * in selectedNodeIndex.
 */
using InteractEditor.Simulation;
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEngine;

namespace InteractEditor.CustomTools
{
    [EditorTool("Inspect Cable", typeof(RalmeTor.Core.XdeBeamMeshRenderer))]
    public class InspectToolEditor : EditorTool
    {
        private GUIContent m_iconContent;
        /// <summary>
        /// Index of the node found on the last full GUI pass, or -1 when none was found; it is left
        /// unchanged when a pass returns early.
        /// </summary>
        public int selectedNodeIndex = -1;
        private CableUtilities m_cableUtilities;
        private GameObject m_lastSelection;
        
        /// <summary>
        /// Gets the toolbar icon.
        /// </summary>
        public override GUIContent toolbarIcon => m_iconContent;

        /// <summary>
        /// Activates the inspect tool.
        /// </summary>
        public static void ActiveTool()
        {
            ToolManager.SetActiveTool<InspectToolEditor>();
        }

        private void OnEnable()
        {
            Texture2D icon;

            // Must use these icons such that appropriate one is selected so that toolbar icons can show activated state
            if (EditorGUIUtility.isProSkin)
            {
                icon = EditorGUIUtility.Load("Assets/INTERACT/00_CORE/Content/ToolIcons/inspectWhite.png") as Texture2D;
            }
            else
            {
                icon = EditorGUIUtility.Load("Assets/INTERACT/00_CORE/Content/ToolIcons/inspectBlack.png") as Texture2D;
            }

            m_iconContent = new GUIContent
            {
                image = icon,
                text = "Inspect",
                tooltip = "Inspect"
            };

            // Built from the selection at enable time; the cable it works on is replaced later by
            // InspectCurvatureUpdateFromSelection.
            m_cableUtilities = new CableUtilities(Selection.activeGameObject);
        }
        
        public override void OnActivated()
        {
            InspectCurvatureUpdateFromSelection(Selection.activeGameObject);
        }

        public override void OnToolGUI(EditorWindow p_window)
        {
            EditorGUI.BeginChangeCheck();
            
            if (m_cableUtilities == null)
            {
                return;
            }
            
            // Check if selection changed
            var currentSelection = Selection.activeGameObject;
            if (IsCurrentSelectionChanging(currentSelection))
            {
                InspectCurvatureUpdateFromSelection(currentSelection);
            }

            // With nothing selected, no node is drawn, even if a cable was found earlier.
            if (currentSelection == null)
            {
                return;
            }

            InspectCurvatureOnToolGUI();

            if (EditorGUI.EndChangeCheck() && Event.current.type == EventType.Repaint 
                || Event.current.type == EventType.MouseMove)
            {
                SceneView.lastActiveSceneView?.Repaint();
            }
        }
        
        private bool IsCurrentSelectionChanging(GameObject p_currentSelection)
        {
            // True when exactly one of the two is null, meaning a selection appeared or was
            // cleared. When both are null, the != test below is false and short-circuits before
            // IsChildOf. Example: moving from the cable to one of its child objects keeps the
            // current cable.
            if (m_lastSelection == null ^ p_currentSelection == null)
            {
                return true;
            }
            // If the selection is different and neither a child nor a parent of the last selection, then selection is changing
            return p_currentSelection != m_lastSelection &&
                   !m_lastSelection.transform.IsChildOf(p_currentSelection.transform) &&
                   !p_currentSelection.transform.IsChildOf(m_lastSelection.transform);
        }
        
        private void InspectCurvatureUpdateFromSelection(GameObject newSelection)
        {
            // Stored even when null, so the next comparison sees the cleared selection.
            m_lastSelection = newSelection;
            if (m_lastSelection == null)
            {
                return;
            }
            
            // GetComponentInChildren also checks the selected object itself. When no renderer is
            // found it becomes null, and InspectCurvatureOnToolGUI then does nothing.
            m_cableUtilities.cableRenderer = newSelection.GetComponentInChildren<RalmeTor.Core.XdeBeamMeshRenderer>();
            if (m_cableUtilities.cableRenderer == null)
            {
                return;
            }
            m_cableUtilities.cableGameObject = m_cableUtilities.cableRenderer.gameObject;
        }
        
        private void InspectCurvatureOnToolGUI()
        {
            if (m_cableUtilities.cableRenderer == null)
            {
                return;
            }
            
            if (!m_cableUtilities.cableGameObject.activeInHierarchy)
            {
                return;
            }
            
            // Do intersect checks, selecting and highlighting
            m_cableUtilities.InspectCurvature(out var radius, out var closestPoint, out var selectedNodeIndex, out var nearestNodePoint, 50f);

            // InspectCurvature gives -1 when no node is found; this local shadows the field, which
            // is written only at the end.
            if (selectedNodeIndex != -1)
            {
                m_cableUtilities.DrawNode(selectedNodeIndex, nearestNodePoint, true, radius);
            }
            
            this.selectedNodeIndex = selectedNodeIndex;
        }
    }
}
