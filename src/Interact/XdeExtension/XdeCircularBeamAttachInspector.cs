/*
 * Inspector for a cable attach point, which tracks the XdeCircularBeam whose attachPoints array
 * lists this component. OnEnable finds that beam in the current stage, and OnSceneGUI draws a disc
 * at the attached node. The pick button starts the PickNode tool, whose callbacks add the attach
 * point to the chosen cable and write nodeId. A current and a previous cable are kept so undo/redo
 * can switch between them. When the component is destroyed, OnDisable removes the dead entries
 * from the cable's list.
 */
using InteractEditor;
using InteractEditor.CustomTools;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace Interact.XdeExtension
{
    [CustomEditor(typeof(XdeCircularBeamAttach))]
    [CanEditMultipleObjects]
    public class XdeCircularBeamAttachInspector : Editor
    {
        /// <summary>
        /// Cast of the inspected target. It compares equal to null once the component is destroyed,
        /// which is how OnDisable detects removal.
        /// </summary>
        XdeCircularBeamAttach m_target;
        SerializedProperty m_attachedNode;
        SerializedProperty m_attachRigidBody;

        /// <summary>
        /// Cable whose attachPoints array holds m_target. Drawn read-only and used by the scene
        /// disc.
        /// </summary>
        XdeCircularBeam m_currentCable;
        /// <summary>
        /// Cable shown before the last pick. Kept so OnUndoRedoPerformed can swap back to it.
        /// </summary>
        XdeCircularBeam m_previousCable;

        GUIContent m_picker;
        GUIContent m_rigidBodyContent;
        GUIContent m_attachedNodeContent;
        GUIContent m_pickCableNodeContent;
        public void OnEnable()
        {
            m_target = target as XdeCircularBeamAttach;

            const string editorPath = "Assets/INTERACT/00_CORE/MenuIcons/XdeCircularBeamAttachIcon.png";
            m_picker = EditorGUIUtility.IconContent("d_color_picker");
            Texture2D icon = AssetDatabase.LoadAssetAtPath(editorPath, typeof(Texture2D)) as Texture2D;
            EditorGUIUtility.SetIconForObject(target, icon);

            m_attachedNode = serializedObject.FindProperty("nodeId");
            m_attachRigidBody = serializedObject.FindProperty("body");

            m_rigidBodyContent = new GUIContent("Rigid Body", "Rigid body to attach the cable to");
            m_attachedNodeContent = new GUIContent(m_attachedNode.displayName, "Index of the node on the cable to attach to");
            m_pickCableNodeContent = new GUIContent("Pick cable node", m_picker.image);

            // Every beam in the current stage is scanned. If several list this attach point, the
            // last one found wins. Both fields get the same beam, so an undo swap changes nothing
            // until a pick happens.
            if (m_currentCable == null)
            {
                XdeCircularBeam[] beams = PrefabStageEditorUtility.FindComponentsInCurrentStage<XdeCircularBeam>();
                foreach (XdeCircularBeam beam in beams)
                {
                    foreach (XdeCircularBeamAttach attach in beam.attachPoints)
                    {
                        if (m_target == attach)
                        {
                            m_previousCable = beam;
                            m_currentCable = beam;
                        }
                    }
                }
            }

            // Subscribed here and removed in OnDisable, so each enable/disable pair leaves no
            // extra handler.
            Undo.undoRedoPerformed += OnUndoRedoPerformed;
        }

        public void OnDisable()
        {
            // Reached when the attach point itself was removed, not just deselected. Its entry on
            // the cable is then a destroyed reference that has to be pruned.
            if (m_target == null)
            {
                OnAttachPointRemoved();
            }

            Undo.undoRedoPerformed -= OnUndoRedoPerformed;
        }

        void OnUndoRedoPerformed()
        {
            // Undo/redo restores the cable lists itself; the shown cable follows them, switching
            // back to the cable recorded before the last pick when that one lists this attach point again.
            if (m_target != null && (m_currentCable == null || !m_currentCable.attachPoints.Contains(m_target))
                && (m_previousCable == null || m_previousCable.attachPoints.Contains(m_target)))
            {
                // Example: a pick moves the attach point from cable A to cable B, giving
                // previous=A and current=B. After undo, B no longer lists it and A does, so the
                // swap gives current=A and previous=B.
                XdeCircularBeam cable = m_currentCable;
                m_currentCable = m_previousCable;
                m_previousCable = cable;
            }
        }

        void OnSceneGUI()
        {
            if (m_currentCable != null)
            {
                xde.unity.math.Displacement[] nodes = m_currentCable.GraphicalPositions;
                // A nodeId past the end of the graphical positions draws nothing.
                if (m_target.nodeId < nodes.Length)
                {
                    Handles.color = Handles.selectedColor;
                    Vector3 position = nodes[m_target.nodeId].position;
                    Quaternion rotation = nodes[m_target.nodeId].rotation;
                    // The disc lies across the cable, with its normal along the node's rotated
                    // right axis. Its radius is the beam material radius and it is drawn 10 units
                    // thick.
                    Handles.DrawWireDisc(position, rotation * Vector3.right, m_currentCable.beamMaterial.Radius, 10f);
                }
            }
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();

            EditorGUILayout.LabelField("Attach Point", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(m_attachRigidBody, m_rigidBodyContent);

            // Attached cable
            EditorGUILayout.LabelField("Attached Cable", EditorStyles.boldLabel);

            // Since the cable is defined as soon as we click on the pick node button (see below), we do not want the user
            // to update the m_currentCable field.
            GUI.enabled = false;
            EditorGUILayout.ObjectField(m_currentCable, typeof(XdeCircularBeam), true);
            GUI.enabled = true;

            // Attached node
            EditorGUILayout.BeginHorizontal();

            // The attach node modification is done through the node picker and node index field
            GUI.enabled = false;
            EditorGUILayout.PropertyField(m_attachedNode, m_attachedNodeContent);
            GUI.enabled = true;

            // Activate node picking tool
            if (GUILayout.Button(m_pickCableNodeContent, GUILayout.Width(150)))
            {
                // The cable is stored before picking so an undo of the pick can return to it.
                m_previousCable = m_currentCable;
                // The tool reports back through two callbacks: one for the chosen cable and one
                // for the chosen node index.
                InteractEditor.CustomTools.PickNode.Activate(m_target, m_currentCable, UpdateCableAttached, UpdateNodeChanged);
            }

            EditorGUILayout.EndHorizontal();

            serializedObject.ApplyModifiedProperties();
        }

        void UpdateCableAttached(XdeCircularBeam p_beam)
        {
            m_previousCable = m_currentCable;
            m_currentCable = p_beam;
            // The attach point is appended only if it is not already listed, so picking the same
            // cable twice adds no duplicate. The array is rebuilt through a List because arrays
            // cannot grow.
            if (m_target != null && m_currentCable != null && !m_currentCable.attachPoints.Contains(m_target))
            {
                List<XdeCircularBeamAttach> attachPoints = m_currentCable.attachPoints.ToList();
                attachPoints.Add(m_target);
                m_currentCable.attachPoints = attachPoints.ToArray();
            }
        }

        void UpdateNodeChanged(int p_node)
        {
            // Written through the serialized property and applied at once, because this callback
            // runs outside OnInspectorGUI. Applying this way also records undo and marks the
            // object dirty.
            m_attachedNode.intValue = p_node;
            serializedObject.ApplyModifiedProperties();
        }

        void OnAttachPointRemoved()
        {
            if (m_currentCable != null)
            {
                // Registered before the array is replaced, so undoing the removal restores the
                // full list.
                Undo.RegisterCompleteObjectUndo(m_currentCable, "Remove Attach Point");
                List<XdeCircularBeamAttach> attachPoints = m_currentCable.attachPoints.ToList();
                // Destroyed components compare equal to null, so this drops the removed attach
                // point and any other destroyed entries.
                attachPoints.RemoveAll((XdeCircularBeamAttach p_attach) => p_attach == null);
                m_currentCable.attachPoints = attachPoints.ToArray();
            }
        }
    }
}
