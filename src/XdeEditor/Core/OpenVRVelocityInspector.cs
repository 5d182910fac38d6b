/*
 * Inspector for OpenVRVelocity. It adds trackerId or trackerRole under the default fields,
 * depending on whether the target's type is OPENVR_ROLE or OPENVR_ROLE_STRING. Other types get no
 * extra field.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core.Device;
using xde_types;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(OpenVRVelocity))]
    public class OpenVRVelocityInspector : Editor
    {
        SerializedProperty trackerIdProp;
        SerializedProperty trackerRoleProp;

        void OnEnable()
        {
            // Setup the SerializedProperties.
            trackerIdProp = serializedObject.FindProperty("trackerId");
            trackerRoleProp = serializedObject.FindProperty("trackerRole");
        }

        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();
            OpenVRVelocity script = target as OpenVRVelocity;

            // The serialized object is refreshed here and applied at the end, so the extra field
            // shows current values and keeps edits.
            serializedObject.Update();

            if (script.type == openvr_device.OPENVR_ROLE)
            {
                EditorGUILayout.PropertyField(trackerIdProp);
            }
            else if (script.type == openvr_device.OPENVR_ROLE_STRING)
            {
                EditorGUILayout.PropertyField(trackerRoleProp);
            }

            serializedObject.ApplyModifiedProperties();
        }
    }

}
