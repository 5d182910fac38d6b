/*
 * Draws the Inspector for XdeUpperBody with the same layout as the full-body editor: the
 * parameters reference, the N-pose start flag and the hands toggle, applied before the shared
 * skeleton inspector draws its part.
 */
using UnityEngine;
using UnityEditor;

using XdeEditor.Core;
using RalmeTor.Core;
using RalmeTor.Human;

namespace XdeEditor.Human
{
    [CustomEditor(typeof(XdeUpperBody))]
    public class XdeUpperBodyInspector : XdeSkeletonInspector
    {
        #region Private fields
        SerializedProperty parametersProp;
        SerializedProperty startInNPoseProp;
        SerializedProperty useInternalHandsProp;
        #endregion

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
            var xmh = this.target as XdeUpperBody;
            serializedObject.Update();

            EditorGUILayout.PropertyField(parametersProp);
            EditorGUILayout.PropertyField(startInNPoseProp);
            // Shown under the label Use hands rather than the field's own name.
            EditorGUILayout.PropertyField(useInternalHandsProp, new GUIContent("Use hands"));

            serializedObject.ApplyModifiedProperties();

            base.OnInspectorGUI();

            // Read from the component after the apply, so the button appears only while no
            // parameters component is linked. Creating one through Undo.AddComponent makes the
            // addition undoable.
            if (xmh.parameters == null)
            {
                if (GUILayout.Button("Add Morphological Parameters", XdeEditorStyles.HelperButton))
                {
                    xmh.parameters = Undo.AddComponent<XdeMorphologicalParameters>(xmh.gameObject);
                }
            }
        }
        #endregion
    }
}
