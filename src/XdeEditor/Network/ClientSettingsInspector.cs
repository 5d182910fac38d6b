/*
 * Draws a custom inspector for ClientSettings that edits the fields of its serialized desc member:
 * identity and connection always, and the three port fields only while the Advanced foldout is
 * open. OnEnable caches the desc property once so that OnInspectorGUI can look up the nested
 * fields on every repaint.
 */
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Network
{
    [CustomEditor(typeof(XdeNetwork.ClientSettings))]
    public class ClientSettingsInspector : Editor
    {

        SerializedProperty desc;

        void OnEnable()
        {
            // The name must match the serialized field exactly; if FindProperty returns null,
            // every FindPropertyRelative call in OnInspectorGUI throws.
            desc = serializedObject.FindProperty("desc");
        }

        override public void OnInspectorGUI()
        {
            var clientSettings = target as XdeNetwork.ClientSettings;

            EditorGUILayout.PropertyField(desc.FindPropertyRelative("isPrimary"), new GUIContent("Is Primary", "Exactly one client must be the primary"));
            EditorGUILayout.PropertyField(desc.FindPropertyRelative("appName"));
            EditorGUILayout.PropertyField(desc.FindPropertyRelative("id"), new GUIContent("Id", "Unique id of client"));
            EditorGUILayout.PropertyField(desc.FindPropertyRelative("role"), new GUIContent("Role", "Role of client (may no be unique)"));

            EditorGUILayout.Separator();

	        EditorGUILayout.PropertyField(desc.FindPropertyRelative("connection"));

            EditorGUILayout.Separator();

            // show_advanced is written straight onto the target rather than through
            // serializedObject, so the foldout state does not go through ApplyModifiedProperties
            // below.
            clientSettings.show_advanced = EditorGUILayout.Foldout(clientSettings.show_advanced, new GUIContent("Advanced parameters"));

            if (clientSettings.show_advanced)
            {
                EditorGUILayout.PropertyField(desc.FindPropertyRelative("unityPort"), new GUIContent("Unity Port", "TCP port used for RPC communciations. 0 means dynamic port."));
                EditorGUILayout.PropertyField(desc.FindPropertyRelative("publisherPort"), new GUIContent("Publisher Port", "TCP port used for RPC communciations. 0 means dynamic port."));
                EditorGUILayout.PropertyField(desc.FindPropertyRelative("frameLockPort"), new GUIContent("FrameLock Port", "TCP port used for CAVE display. 0 means dynamic port."));
            }

            // GUI.changed covers every control drawn in this pass, so toggling the foldout also
            // triggers an apply.
            if(GUI.changed)
                serializedObject.ApplyModifiedProperties();
        }
    }
}
