/*
 * Draws the Inspector for XdeFullBody. It shows the morphological parameters reference, the N-pose
 * start flag and the hands toggle, applies them, and lets the shared skeleton inspector draw the
 * rest. When no parameters component is linked, it offers a button that creates one.
 */
using UnityEngine;
using UnityEditor;

using XdeEditor.Core;
using RalmeTor.Core;
using RalmeTor.Human;

namespace XdeEditor.Human
{
    [CustomEditor(typeof(XdeFullBody))]
    public class XdeFullBodyInspector : XdeSkeletonInspector
    {
        #region Private fields
        SerializedProperty parametersProp;
        SerializedProperty startInNPoseProp;
        SerializedProperty useInternalHandsProp;
        #endregion

        #region Members
        #region Unity virtual methods
        void OnEnable()
        {
            base.OnEnable();

            parametersProp = serializedObject.FindProperty("parameters");
            startInNPoseProp = serializedObject.FindProperty("startInNPose");
            useInternalHandsProp = serializedObject.FindProperty("useInternalHands");
        }

        public override void OnInspectorGUI()
        {
            var xmh = this.target as XdeFullBody;
            serializedObject.Update();

            EditorGUILayout.PropertyField(parametersProp);
            EditorGUILayout.PropertyField(startInNPoseProp);
            EditorGUILayout.PropertyField(useInternalHandsProp, new GUIContent("Use hands"));

            serializedObject.ApplyModifiedProperties();

            base.OnInspectorGUI();

            // Checked on the component after the apply, so a reference just set in the field above
            // hides the button in the same pass.
            if (xmh.parameters == null)
            {
                if (GUILayout.Button("Add Morphological Parameters", XdeEditorStyles.HelperButton))
                {
                    // Undo.AddComponent adds the component to the same GameObject with an undo
                    // entry, and the result is assigned straight onto the component's field.
                    xmh.parameters = Undo.AddComponent<XdeMorphologicalParameters>(xmh.gameObject);
                }
            }
        }
        #endregion
        #endregion
    }
}
