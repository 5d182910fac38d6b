/*
 * Editor tool that lets the user pick a node on a cable in the scene to anchor an
 * XdeCircularBeamAttach. Activate stores the attach point, its current cable and two callbacks in
 * static fields before switching to this tool, so it must be called first. OnActivated gathers
 * every XdeCircularBeam in the current stage. Each OnToolGUI ray-casts the mouse against those
 * meshes and highlights the node InspectCurvature returns. On a left click it moves the attach
 * point into the clicked cable's attachPoints, reports cable and node through the callbacks, and
 * restores the previous tool.
 */
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEngine;
using UnityEngine.Rendering;
using Interact.Simulation;
using InteractEditor.Simulation;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using RalmeTor.Core;

namespace InteractEditor.CustomTools
{
    public class PickNode : EditorTool
    {
        public delegate void CableChangedCallback(XdeCircularBeam p_cable);
        public delegate void NodeChangedCallback(int p_node);
        
        /// <summary>
        /// Last highlighted node, −1 until one is found; this is the value the click reports.
        /// </summary>
        int m_nodePicked;
        GameObject m_selectedCablesGameObject;

        /// <summary>
        /// Cable that currently lists s_beamAttach in its attachPoints; updated when a click moves
        /// the attach point to another cable.
        /// </summary>
        static XdeCircularBeam s_previouslySelectedCable;

        XdeCircularBeam[] m_cablesInScene;


        /* ACCESS POINTS DATA */
        static XdeCircularBeamAttach s_beamAttach;

        static CableChangedCallback s_cableChanged;
        static NodeChangedCallback s_nodeChanged;

        public static void Activate(XdeCircularBeamAttach p_beamAttachInspector, XdeCircularBeam p_attachsCable, CableChangedCallback p_cableCallback, NodeChangedCallback p_nodeCallback)
        {
            s_beamAttach = p_beamAttachInspector;
            s_previouslySelectedCable = p_attachsCable;
            s_cableChanged = p_cableCallback;
            s_nodeChanged = p_nodeCallback;
            ToolManager.SetActiveTool<PickNode>();
        }

        public override void OnActivated()
        {
            m_nodePicked = -1;

            // Beams are collected once per activation, so beams added while the tool is active are
            // not tested.
            m_cablesInScene = PrefabStageEditorUtility.FindComponentsInCurrentStage<XdeCircularBeam>();
        }

        /// <summary>
        /// Exit path that still registers the default control during Layout and closes the change
        /// check opened in OnToolGUI, keeping Begin/EndChangeCheck balanced.
        /// </summary>
        private void EndGUIEarly(Event p_event)
        {
            if (p_event.type == EventType.Layout)
            {
                // Making a passive control the default stops the scene view from turning clicks
                // into object selection while the tool is active.
                HandleUtility.AddDefaultControl(GUIUtility.GetControlID(GetHashCode(), FocusType.Passive));
            }
            EditorGUI.EndChangeCheck();
        }




        public override void OnToolGUI(EditorWindow p_window)
        {
            EditorGUI.BeginChangeCheck();


            Event e = Event.current;
            Ray ray = HandleUtility.GUIPointToWorldRay(e.mousePosition);

            //Escape
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                ToolManager.RestorePreviousPersistentTool();
            }


            // The first beam whose mesh the ray hits wins; a miss leaves the previously hovered
            // cable selected.
            foreach (XdeCircularBeam cylinder in m_cablesInScene)
            {
                RaycastHit? hit = cylinder.GetComponent<MeshFilter>().IntersectRayMesh(ray);
                if (hit != null)
                {
                    m_selectedCablesGameObject = cylinder.gameObject;
                    break;
                }
            }

            if (m_selectedCablesGameObject == null)
            {
                EndGUIEarly(e);
                return;
            }
            CableGenerator cableGenerator = m_selectedCablesGameObject.GetComponentInParent<CableGenerator>();
            // Hidden or unpickable cables are ignored, following the scene view's visibility
            // settings.
            if (SceneVisibilityManager.instance.IsPickingDisabled(m_selectedCablesGameObject) ||
                SceneVisibilityManager.instance.IsHidden(m_selectedCablesGameObject))
            {
                EndGUIEarly(e);
                return;
            }
            CableUtilities cableUtilities = new CableUtilities(m_selectedCablesGameObject);


            //highlight
            cableUtilities.InspectCurvature(out float curvatureT, out _, out int nodeToDraw, out XdeBeamMeshRenderer.BeamPoint beamPoint, float.PositiveInfinity);
            // InspectCurvature reports −1 when there is no node to show; then nothing is drawn and
            // the previous pick is kept.
            if (nodeToDraw != -1)
            {
                cableUtilities.DrawNode(nodeToDraw, beamPoint);
                m_nodePicked = nodeToDraw;
            }

            if (e.type == EventType.MouseDown && e.button == 0 && !e.alt)
            {


                // The cable comes from the hovered object or its children. Both it and the attach
                // point are recorded for undo before their fields change.
                XdeCircularBeam attachsCable = m_selectedCablesGameObject.GetComponentInChildren<XdeCircularBeam>();
                Undo.RecordObject(s_beamAttach, "Modify attach point");
                Undo.RecordObject(attachsCable, "Modify attach point");



                // Only a change of cable rewrites attachPoints arrays; clicking the same cable
                // just reports the node.
                if (s_previouslySelectedCable != attachsCable)
                {
                    if(s_previouslySelectedCable != null)
                    {
                        Undo.RecordObject(s_previouslySelectedCable, "Modify attach point");
                        int nLength = s_previouslySelectedCable.attachPoints.Length;

                        // Removal overwrites the match with the last element and then shrinks the
                        // array, so order is not kept: removing A from [A,B,C] gives [C,B].
                        for (int i = 0; i < nLength; i++)
                        {
                            if (s_previouslySelectedCable.attachPoints[i] == s_beamAttach)
                            {
                                //The attach point found is removed
                                s_previouslySelectedCable.attachPoints[i] = s_previouslySelectedCable.attachPoints[s_previouslySelectedCable.attachPoints.Length - 1];
                                break;
                            }
                        }
                        Array.Resize<XdeCircularBeamAttach>(ref s_previouslySelectedCable.attachPoints, nLength - 1);
                    }


                    //Add attach point to the new cable
                    Array.Resize<XdeCircularBeamAttach>(ref attachsCable.attachPoints, attachsCable.attachPoints.Length + 1);
                    attachsCable.attachPoints[attachsCable.attachPoints.Length - 1] = s_beamAttach;

                    // Stored so the next pick removes the attach point from this cable.
                    s_previouslySelectedCable = attachsCable;
                }

                // Callbacks may be null and run before the tool closes.
                s_cableChanged?.Invoke(attachsCable);
                s_nodeChanged?.Invoke(m_nodePicked);

                //Close
                ToolManager.RestorePreviousPersistentTool();
            }

            //Ensure Escape key can be pressed when using the tool
            if (e.type == EventType.Layout)
            {
                HandleUtility.AddDefaultControl(GUIUtility.GetControlID(GetHashCode(), FocusType.Passive));
            }





            // Because && binds tighter than ||, the view repaints after a Repaint event with a
            // detected change, and on every mouse move so the highlight follows the cursor.
            if (EditorGUI.EndChangeCheck() && e.type == EventType.Repaint || e.type == EventType.MouseMove)
            {
                SceneView.lastActiveSceneView?.Repaint();
            }
        }
    }

    /// <summary>
    /// Exposes HandleUtility's non-public IntersectRayMesh as a MeshFilter extension, bound once by
    /// reflection into a typed delegate.
    /// </summary>
    public static class MeshFilterExtensions
    {
        private delegate bool IntersectRayMeshDelegate(Ray p_ray, Mesh p_mesh, Matrix4x4 p_matrix, out RaycastHit p_hit);
        private static readonly IntersectRayMeshDelegate m_intersectRayMeshFunc = (IntersectRayMeshDelegate)(object)typeof(HandleUtility).GetMethod("IntersectRayMesh", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.CreateDelegate(typeof(IntersectRayMeshDelegate));


        /// <summary>
        /// Tests the ray against the shared mesh placed by the filter's local-to-world matrix, so
        /// ray and hit are in world space; returns null on a miss.
        /// </summary>
        public static RaycastHit? IntersectRayMesh(this MeshFilter p_meshFilter, in Ray p_ray)
        {
            if (!m_intersectRayMeshFunc((Ray)p_ray, p_meshFilter.sharedMesh, p_meshFilter.transform.localToWorldMatrix, out RaycastHit hit))
                return null;
            return hit;
        }
    }
}
