/*
 * Multi-object inspector for XdeRigidBodyAmbientDamping. Outside physics it edits the
 * enableOnStart property; while physics is active it offers buttons that push gains or switch
 * damping on every selected component. The enable/disable choice shown follows the first selected
 * component's state.
 */
using RalmeTor.Core;
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeRigidBodyAmbientDamping))]
    [CanEditMultipleObjects]
    public class XdeRigidBodyAmbientDampingInspector : Editor
    {
        SerializedProperty enableOnStartProp;

        void OnEnable()
        {
            // Cached once per editor enable; the string must match the serialized field name, or
            // FindProperty returns null.
            enableOnStartProp = serializedObject.FindProperty("enableOnStart");
        }

        override public void OnInspectorGUI()
        {
            XdeRigidBodyAmbientDamping wrAmbientDamping = target as XdeRigidBodyAmbientDamping;

            DrawDefaultInspector();

            if (!XdeSceneInspector.IsPhysicActive)
            {
                EditorGUILayout.PropertyField(enableOnStartProp, new GUIContent("Activate At Start", ""));
            }

            if (GUI.changed)
            {
                // The undo record covers the first target only, while the applied properties and
                // SetDirty reach all selected components.
                Undo.RecordObject(target, "RigidBodyAmbientDamping Change");
                serializedObject.ApplyModifiedProperties();

                foreach (XdeRigidBodyAmbientDamping wrTarget in targets)
                {
                    EditorUtility.SetDirty(wrTarget);
                }
            }

            if (XdeSceneInspector.IsPhysicActive)
            {
                if (GUILayout.Button("Update gains"))
                {
                    foreach (XdeRigidBodyAmbientDamping wrTarget in targets)
                    {
                        // Each target passes its own bt and br values, not the first target's.
                        wrTarget.SetGains(wrTarget.bt, wrTarget.br);
                    }
                }

                if (wrAmbientDamping.DampingEnabled && GUILayout.Button("Disable damping"))
                {
                    foreach (XdeRigidBodyAmbientDamping wrTarget in targets)
                    {
                        wrTarget.EnableDamping(false);
                    }
                }
                if(!wrAmbientDamping.DampingEnabled && GUILayout.Button("Enable damping"))
                {
                    foreach (XdeRigidBodyAmbientDamping wrTarget in targets)
                    {
                        wrTarget.EnableDamping(true);
                    }
                }
            }
        }
    }
}
