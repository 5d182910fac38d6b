/*
 * Draws the Inspector for XdeLowerBody, which only exposes the morphological parameters reference
 * before the shared skeleton inspector draws the rest. When that reference is empty, it offers a
 * button to create the component.
 */
using UnityEngine;
using UnityEditor;

using XdeEditor.Core;
using RalmeTor.Core;
using RalmeTor.Human;

namespace XdeEditor.Human
{
    [CustomEditor(typeof(XdeLowerBody))]
    public class XdeLowerBodyInspector : XdeSkeletonInspector
    {
        #region Private fields
        SerializedProperty parametersProp;
        #endregion

        #region Unity virtual methods
        void OnEnable()
        {
            base.OnEnable();

            parametersProp = serializedObject.FindProperty("parameters");
        }

        public override void OnInspectorGUI()
        {
            var xmh = this.target as XdeLowerBody;
            serializedObject.Update();

            EditorGUILayout.PropertyField(parametersProp);

            serializedObject.ApplyModifiedProperties();

            base.OnInspectorGUI();

            if (xmh.parameters == null)
            {
                if (GUILayout.Button("Add Morphological Parameters", XdeEditorStyles.HelperButton))
                {
                    // Added through Undo.AddComponent on the same GameObject so the addition can
                    // be undone, then linked directly on the component.
                    xmh.parameters = Undo.AddComponent<XdeMorphologicalParameters>(xmh.gameObject);
                }
            }
        }
        #endregion
    }
}
