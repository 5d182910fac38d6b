/*
 * Inspector for XdeSuperBehaviour that shows the meshRes field and two buttons. Both call
 * GenerateSubComponents, passing true to generate or false to update, and a second argument that
 * is true only outside play mode.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeSuperBehaviour))]
    public class XdeSuperInspector : Editor
    {
        /// <summary>
        /// Looked up once in OnEnable and reused on every inspector pass.
        /// </summary>
        SerializedProperty meshResProp;
        protected void OnEnable()
        {
            meshResProp = serializedObject.FindProperty("meshRes");
        }
        public override void OnInspectorGUI()
        {
            var xdeSuper = target as XdeSuperBehaviour;
            serializedObject.Update();
            EditorGUILayout.PropertyField(meshResProp);

            if (GUILayout.Button("Generate Sub Components"))
            {
                xdeSuper.GenerateSubComponents(true, !Application.isPlaying);
            }

            if (GUILayout.Button("Update Sub Components"))
            {
                xdeSuper.GenerateSubComponents(false, !Application.isPlaying);
            }

            serializedObject.ApplyModifiedProperties();
        }
    }
}
