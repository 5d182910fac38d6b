/*
 * Inspector for XdeSpaceMouseMatcher that reuses the base class's callback list. It also resets
 * the caller of every callback on every selected matcher when the inspector is enabled.
 */
using UnityEditor;
using UnityEngine;
using UnityEditorInternal;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeSpaceMouseMatcher))]
    public class XdeSpaceMouseMatcherInspector : XdeDeviceMatcherInspector
    {
        SerializedProperty deviceProp;

        /// <summary>
        /// new hides the base OnEnable, so base.OnEnable has to be called first to build the
        /// reorderable list used by OnInspectorGUI.
        /// </summary>
        new void OnEnable()
        {
            base.OnEnable();

            // Setup the SerializedProperties.
            deviceProp = serializedObject.FindProperty("device");
            foreach (Object ob in targets)
            {
                var matcher = ob as XdeSpaceMouseMatcher;
                if (matcher.callbacks != null)
                {
                    foreach (var cb in matcher.callbacks)
                        cb.caller.methodIndex = -2;
                }
            }
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();
            // The same layout as the base class, but using the property cached in OnEnable and its
            // default label.
            EditorGUILayout.PropertyField(deviceProp);
            EditorGUILayout.BeginVertical();
            list.DoLayoutList();
            EditorGUILayout.EndVertical();
            serializedObject.ApplyModifiedProperties();
        }
    }
}
