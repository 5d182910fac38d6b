using UnityEngine;
using UnityEditor;
using UnityEditorInternal;
using RalmeTor.Core.UI;

namespace XdeEditor.Core
{
    /// <summary>
    /// custom editor for XdeKeyMethcher component
    /// </summary>
    [CustomEditor(typeof(XdeKeyMatcher))]
    public class XdeKeyMatcherInspector : Editor
    {
        /// <summary>
        /// list of callbacks callbacks (for xde editor debug)
        /// </summary>
        private ReorderableList list;



        /// <summary>
        /// 
        /// 
        /// callbacks editors
        /// 
        /// 
        /// </summary>

        /// <summary>
        /// method to draw ona calback item
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="index"></param>
        /// <param name="isActive"></param>
        /// <param name="isFocused"></param>
        public void DrawKeyMatchCallback(Rect rect, int index, bool isActive, bool isFocused)
        {
            // Each row draws its KeyCallback through XdeKeyInteractionDrawer, which lays out key,
            // hotkey and caller itself.
            SerializedProperty element = list.serializedProperty.GetArrayElementAtIndex(index);
            EditorGUI.PropertyField(rect, element);
        }





        /// <summary>
        /// activation of editor
        /// initialisation of the callbacks
        /// </summary>
        void OnEnable()
        {
            // Runs before the list is built so the MethodCaller drawer sees -2 on every callback
            // at first draw.
            foreach (Component t in this.targets)
            {
                if ((t as XdeKeyMatcher).callbacks != null)
                {
                    //force checking callbacks to prevent some alreadyset bug
                    foreach (KeyCallback kint in (t as XdeKeyMatcher).callbacks)
                    {
                        // -2 makes MethodCallerDrawer rebuild its method list and reselect by
                        // name; if the method is gone it becomes -3 and a warning is shown.
                        kint.caller.methodIndex = -2;
                    }
                }
            }
            // Not draggable, with header, add and remove buttons.
            list = new ReorderableList(serializedObject, serializedObject.FindProperty("callbacks"), false, true, true, true);

            // Must be at least the KeyCallback drawer height (60) plus room for the caller
            // overflow; shrinking it makes rows overlap.
            list.elementHeight = 76f;
            list.drawElementCallback = new ReorderableList.ElementCallbackDelegate(DrawKeyMatchCallback);
        }




        /// <summary>
        /// update of the editor
        /// </summary>
        public override void OnInspectorGUI()
        {
            XdeKeyMatcher keyMatch = (XdeKeyMatcher)target;



            // The title is edited directly on the target, not through serializedObject, so it is
            // not recorded for undo by ApplyModifiedProperties.
            string tit = EditorGUILayout.TextField("Name of the section in the help (optional)", keyMatch.title);
                
            serializedObject.Update();


            list.DoLayoutList();


            serializedObject.ApplyModifiedProperties();


            // GUI.changed also fires for list edits; the title is written only when its text
            // actually differs.
            if (GUI.changed)
            {
                if (tit != keyMatch.title)
                {
                    Undo.RecordObject(keyMatch, "Change help section title");
                    keyMatch.title = tit;
                    EditorUtility.SetDirty(keyMatch);
                }
            }
        }
    }
}
