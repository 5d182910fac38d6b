/*
 * Draws the inspector for XdeAsbLeapMotionHandGrasping: sliders for the grasping angle threshold
 * and the echo duration, the four hand opened and closed events, and a button that hides the
 * nodes' mesh renderers. Each time the inspector is enabled it asks the component to create its
 * Leap Motion nodes if they are missing.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    [CustomEditor(typeof(XdeAsbLeapMotionHandGrasping))]
    public class XdeLeapMotionHandGraspingInspector : Editor
    {
        SerializedProperty handGraspingThresholdProp;
        SerializedProperty echoDurationProp;

        SerializedProperty onRightHandOpenedProp;
        SerializedProperty onRightHandClosedProp;
        SerializedProperty onLeftHandOpenedProp;
        SerializedProperty onLeftHandClosedProp;

        XdeAsbLeapMotionHandGrasping leapMotionHandGrasping;

        private void OnEnable()
        {
            handGraspingThresholdProp = serializedObject.FindProperty("handGraspingThreshold");
            echoDurationProp = serializedObject.FindProperty("echoDuration");
            onRightHandOpenedProp = serializedObject.FindProperty("onRightHandOpened");
            onRightHandClosedProp = serializedObject.FindProperty("onRightHandClosed");
            onLeftHandOpenedProp = serializedObject.FindProperty("onLeftHandOpened");
            onLeftHandClosedProp = serializedObject.FindProperty("onLeftHandClosed");

            leapMotionHandGrasping = target as XdeAsbLeapMotionHandGrasping;

            // Runs on every enable, so selecting the component is enough to create any missing
            // nodes.
            leapMotionHandGrasping.CreateLeapMotionNodesIfNeeded();
        }

        public override void OnInspectorGUI()
        {
            // The fingers angle threshold is limited to whole values from 0 to 180, and the echo
            // duration to 0 through 2.
            EditorGUILayout.IntSlider(handGraspingThresholdProp, 0, 180, new GUIContent("Fingers angle grasping threshold"));
            EditorGUILayout.Slider(echoDurationProp, 0, 2, new GUIContent("Callback echo duration"));

            // The closed events are listed before the opened ones; the operator hands inspector
            // adds its attach and detach listeners to these four events.
            EditorGUILayout.PropertyField(onRightHandClosedProp, new GUIContent("On right hand closed"), true);
            EditorGUILayout.PropertyField(onRightHandOpenedProp, new GUIContent("On right hand opened"), true);
            EditorGUILayout.PropertyField(onLeftHandClosedProp, new GUIContent("On left hand closed"), true);
            EditorGUILayout.PropertyField(onLeftHandOpenedProp, new GUIContent("On left hand opened"), true);

            // The button calls the component directly, so the change does not go through the
            // serialized properties applied below.
            if (GUILayout.Button("Disable mesh renderers of leap motion nodes"))
            {
                leapMotionHandGrasping.DisableMeshRenderers();
            }

            serializedObject.ApplyModifiedProperties();
        }
    }
}
