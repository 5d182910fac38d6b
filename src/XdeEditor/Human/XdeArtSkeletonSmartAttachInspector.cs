/*
 * Draws the inspector for XdeArtSkeletonSmartAttach. It shows the default inspector first, then a
 * collapsible Advanced section holding the attachTimer, detachTimer and detachWhenNotVisible
 * fields. Those three properties are looked up once in OnEnable and edited between
 * serializedObject.Update and ApplyModifiedProperties.
 */
using UnityEngine;
using UnityEditor;

using RalmeTor.Human;

namespace XdeEditor.Human
{
    [CustomEditor(typeof(XdeArtSkeletonSmartAttach))]
    public class XdeArtSkeletonSmartAttachInspector : Editor
    {
        /// <summary>
        /// Foldout state is kept only on this editor instance and is not serialized, so it starts
        /// closed whenever the editor is recreated.
        /// </summary>
        private bool showAdvanced = false;

        private SerializedProperty
            attachTimerProp,
            detachTimerProp,
            detachWhenNotVisibleProp;

        void OnEnable()
        {
            // The strings must match the component's serialized field names, because FindProperty
            // returns null for a name it does not find.
            this.attachTimerProp = serializedObject.FindProperty("attachTimer");
            this.detachTimerProp = serializedObject.FindProperty("detachTimer");
            this.detachWhenNotVisibleProp = serializedObject.FindProperty("detachWhenNotVisible");
        }

        public override void OnInspectorGUI()
        {
            XdeArtSkeletonSmartAttach smartAttach = target as XdeArtSkeletonSmartAttach;

            DrawDefaultInspector();

            serializedObject.Update();

            this.showAdvanced = EditorGUILayout.Foldout(this.showAdvanced, new GUIContent("Advanced"));
            if (this.showAdvanced)
            {
                EditorGUI.indentLevel = 1;
                {
                    EditorGUILayout.PropertyField(this.attachTimerProp);
                    EditorGUILayout.PropertyField(this.detachTimerProp);
                    EditorGUILayout.PropertyField(this.detachWhenNotVisibleProp);
                }
                EditorGUI.indentLevel = 0;
            }

            serializedObject.ApplyModifiedProperties();
        }
    }
}
