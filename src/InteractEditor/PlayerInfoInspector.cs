/*
 * Custom inspector for PlayerInfo and its subclasses. It shows the display device and tracking
 * flags read-only and lets the user edit the collision group, player id and passthrough flag,
 * hiding fields depending on the component's display device. Edits to the collision group and
 * player id also go through the component's setters so their side effects run. All serialized
 * changes are applied at the end of each draw.
 */
using Interact;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using RalmeTor.Core.Collision;
using RalmeTor.Simulation.Shared.Collision;

namespace InteractEditor
{
    [CustomEditor(typeof(PlayerInfo), true)]
    public class PlayerInfoInspector : Editor
    {
        #region Private Attributes
        
        SerializedProperty m_displayDevice;
        SerializedProperty m_handTracking;
        SerializedProperty m_bodyTracking;
        SerializedProperty m_collisionGroupProperty;
        SerializedProperty m_playerIdProperty;
        SerializedProperty m_passthroughProperty;

        GUIContent m_displayDeviceContent;
        GUIContent m_handTrackingContent;
        GUIContent m_bodyTrackingContent;
        GUIContent m_collisionGroupContent;
        GUIContent m_playerIdContent;
        GUIContent m_passthroughContent;
        
        #endregion
        #region MonoBehaviour
        
        private void OnEnable()
        {
            // Properties are looked up by serialized field name. If a field in PlayerInfo is
            // renamed, FindProperty returns null and the displayName calls below throw.
            m_displayDevice = serializedObject.FindProperty("m_displayDevice");
            m_handTracking = serializedObject.FindProperty("m_handTracking");
            m_bodyTracking = serializedObject.FindProperty("m_bodyTracking");
            m_collisionGroupProperty = serializedObject.FindProperty("m_collisionGroup");
            m_playerIdProperty = serializedObject.FindProperty("m_playerId");
            m_passthroughProperty = serializedObject.FindProperty("m_passthrough");

            m_displayDeviceContent = new GUIContent(m_displayDevice.displayName, "The display device type (Desktop, VR, etc.)");
            m_handTrackingContent = new GUIContent(m_handTracking.displayName, "Enable or disable hand tracking");
            m_bodyTrackingContent = new GUIContent(m_bodyTracking.displayName, "Enable or disable body tracking");
            m_collisionGroupContent = new GUIContent(m_collisionGroupProperty.displayName, "Collision group for physics interactions");
            m_playerIdContent = new GUIContent(m_playerIdProperty.displayName, "Unique identifier for this player");
            m_passthroughContent = new GUIContent("XR Passthrough", "Enable XR passthrough on startup");
        }
        public override void OnInspectorGUI()
        {
            PlayerInfo l_component = target as PlayerInfo;
            if (!l_component)
                return;
            serializedObject.Update();
            // Disabling the GUI makes the next fields read-only; hand and body tracking are listed
            // only for the DESKTOP device.
            GUI.enabled = false;
                EditorGUILayout.PropertyField(m_displayDevice, m_displayDeviceContent);
                if (l_component.DisplayDevice == DisplayDevice.DESKTOP)
                {
                    EditorGUILayout.PropertyField(m_handTracking, m_handTrackingContent);
                    EditorGUILayout.PropertyField(m_bodyTracking, m_bodyTrackingContent);
                }
            
            GUI.enabled = true;
            // Visibility reads DisplayDevice from the component itself, not from the serialized
            // property, and a CAVE player gets no collision group field.
            if (l_component.DisplayDevice != DisplayDevice.CAVE)
            {
                EditorGUI.BeginChangeCheck();
                    EditorGUILayout.PropertyField(m_collisionGroupProperty, m_collisionGroupContent);
                    if (EditorGUI.EndChangeCheck())
                    {
                        // Called before ApplyModifiedProperties, so the setter runs on the new
                        // group first and the serialized edit is written into the object
                        // afterwards, at the end of this method.
                        l_component.SetCollisionGroup((XdeCollisionGroup)m_collisionGroupProperty.objectReferenceValue);
                        EditorUtility.SetDirty(l_component);
                    }
            }
            EditorGUI.BeginChangeCheck();
                EditorGUILayout.PropertyField(m_playerIdProperty, m_playerIdContent);
                if (EditorGUI.EndChangeCheck())
                {
                    l_component.SetPlayerId(m_playerIdProperty.intValue);
                    EditorUtility.SetDirty(l_component);
                }

            // The passthrough flag has no setter call; it reaches the component only through
            // ApplyModifiedProperties below.
            if (l_component.DisplayDevice == DisplayDevice.DESKTOP)
            {
                EditorGUILayout.PropertyField(m_passthroughProperty, m_passthroughContent);
            }

            serializedObject.ApplyModifiedProperties();
        }
        
        #endregion
    }
}
