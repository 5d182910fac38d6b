/*
 * Custom inspector for ArtTransform that, on enable, looks up five serialized properties by field
 * name and keeps them; since it does not override OnInspectorGUI, Unity's default inspector still
 * draws the component.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core.Device;

namespace XdeEditor.Core {
    [CustomEditor(typeof(ArtTransform))]
    public class ArtTransformInspector : Editor {
        SerializedProperty absoluteProp;
        SerializedProperty baseFrameProp;
        SerializedProperty bodyIdProp;
        SerializedProperty fingerIdProp;
        SerializedProperty handIdProp;

        void OnEnable() {
            absoluteProp = serializedObject.FindProperty("absolute");
            baseFrameProp = serializedObject.FindProperty("baseFrame");
            bodyIdProp = serializedObject.FindProperty("bodyId");
            fingerIdProp = serializedObject.FindProperty("fingerId");
            handIdProp = serializedObject.FindProperty("handId");
        }
    }
}
