/*
 * Draws a custom inspector for HandGrabEvents that groups its serialized fields into labelled
 * sections: callbacks, grab conditions, collision, angle, distance, combined collision and angle,
 * and timers. OnEnable binds each SerializedProperty once by field name. OnInspectorGUI then draws
 * those properties in a fixed order and writes any edits back through ApplyModifiedProperties. A
 * field becomes editable here only once it is looked up in OnEnable and given a PropertyField call
 * in OnInspectorGUI.
 */
using Interact.Immersion;
using UnityEditor;
using UnityEngine;

namespace InteractEditor.Immersion
{
    [CustomEditor(typeof(HandGrabEvents))]
    class HandGrabEventsEditor : Editor
    {
        /// <summary>
        /// Bound in OnEnable but not drawn in OnInspectorGUI, so it cannot be edited from this
        /// inspector.
        /// </summary>
        SerializedProperty m_clientId;
        SerializedProperty m_handsDevice;
        SerializedProperty m_handOpened;
        SerializedProperty m_handClosed;
        SerializedProperty m_startGrabbingCondition;
        SerializedProperty m_stopGrabbingCondition;

        // Collision
        SerializedProperty m_indexDevices;
        SerializedProperty m_thumbDevices;
        SerializedProperty m_devicePalm;

        // compute angle
        SerializedProperty m_angleGrabThreshold;
        SerializedProperty m_computeAngleIndex;
        SerializedProperty m_computeAngleThumb;

        // distance
        SerializedProperty m_indexTip;
        SerializedProperty m_thumbTip;
        SerializedProperty m_grabDistanceThreshold;
        SerializedProperty m_ungrabDistanceThreshold;

        SerializedProperty m_grabTimer;
        SerializedProperty m_ungrabTimer;

        // collision and angle
        SerializedProperty m_collisionAndAngleGrabThreshold;

        /// <summary>
        /// Runs when the inspector opens for a HandGrabEvents. FindProperty takes the serialized
        /// field name on the target and returns null when no field has that name, so every string
        /// here must match the component's field exactly for the property to be drawn.
        /// </summary>
        void OnEnable()
        {
            m_clientId = serializedObject.FindProperty("m_clientId");

            //grabbing events
            m_handOpened = serializedObject.FindProperty("m_handOpened");
            m_handClosed = serializedObject.FindProperty("m_handClosed");
            m_startGrabbingCondition = serializedObject.FindProperty("m_startGrabbingCondition");
            m_stopGrabbingCondition = serializedObject.FindProperty("m_stopGrabbingCondition");

            // collision
            m_indexDevices = serializedObject.FindProperty("m_indexDevices");
            m_thumbDevices = serializedObject.FindProperty("m_thumbDevices");
            m_devicePalm = serializedObject.FindProperty("m_devicePalm");

            // compute angle
            m_angleGrabThreshold = serializedObject.FindProperty("m_computeAngleGrabThreshold");
            m_computeAngleIndex = serializedObject.FindProperty("m_computeAngleIndex");
            m_computeAngleThumb = serializedObject.FindProperty("m_computeAngleThumb");

            // distance
            m_indexTip = serializedObject.FindProperty("m_indexTip");
            m_thumbTip = serializedObject.FindProperty("m_thumbTip");
            m_grabDistanceThreshold = serializedObject.FindProperty("m_grabDistanceThreshold");
            m_ungrabDistanceThreshold = serializedObject.FindProperty("m_ungrabDistanceThreshold");

            // These are the grab and release delays, drawn last under the timer section.
            m_grabTimer = serializedObject.FindProperty("m_grabTimer");
            m_ungrabTimer = serializedObject.FindProperty("m_ungrabTimer");

            // collision and angle
            m_collisionAndAngleGrabThreshold = serializedObject.FindProperty("m_collisionAndAngleGrabThreshold");
        }

       

        /// <summary>
        /// Each PropertyField edits the serialized copy, not the component itself. Nothing reaches
        /// the target until ApplyModifiedProperties runs at the end of this pass.
        /// </summary>
        public override void OnInspectorGUI()
        {
            // Grabbing callbacks
            EditorGUILayout.LabelField("Grabbing Callbacks");
            // The custom GUIContent keeps the field's own display name and adds a hover tooltip.
            // Fields drawn with the single-argument overload, such as the collision devices, get
            // their default label and no added tooltip.
            EditorGUILayout.PropertyField(m_handOpened, new GUIContent(m_handOpened.displayName, "Event triggered when hand is opened"));
            EditorGUILayout.PropertyField(m_handClosed, new GUIContent(m_handClosed.displayName, "Event triggered when hand is closed"));
            EditorGUILayout.Space();

            // Grabbing conditions
            EditorGUILayout.LabelField("Grabbing Conditions", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(m_startGrabbingCondition, new GUIContent(m_startGrabbingCondition.displayName, "Condition to start grabbing an object"));
            EditorGUILayout.PropertyField(m_stopGrabbingCondition, new GUIContent(m_stopGrabbingCondition.displayName, "Condition to stop grabbing an object"));
            EditorGUILayout.Space();

            // Collision settings with proper label
            EditorGUILayout.LabelField("Collision Settings", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(m_indexDevices);
            EditorGUILayout.PropertyField(m_thumbDevices );
            EditorGUILayout.PropertyField(m_devicePalm);
            EditorGUILayout.Space();

            // Angle settings with proper label
            EditorGUILayout.LabelField(new GUIContent("Angle Settings", "Grab using ComputeAngle component"), EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(m_angleGrabThreshold,
                new GUIContent(m_angleGrabThreshold.displayName, "Angle threshold for grab detection"));
            EditorGUILayout.PropertyField(m_computeAngleIndex);
            EditorGUILayout.PropertyField(m_computeAngleThumb);
            EditorGUILayout.Space();

            // Distance settings with proper label
            EditorGUILayout.LabelField(new GUIContent("Distance Settings", "Grab using distance between two finger tips"), EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(m_indexTip, new GUIContent(m_indexTip.displayName, "Transform for index finger tip"));
            EditorGUILayout.PropertyField(m_thumbTip, new GUIContent(m_thumbTip.displayName, "Transform for thumb tip"));
            EditorGUILayout.PropertyField(m_grabDistanceThreshold,
                new GUIContent(m_grabDistanceThreshold.displayName, "Distance threshold to initiate grab"));
            EditorGUILayout.PropertyField(m_ungrabDistanceThreshold,
                new GUIContent(m_ungrabDistanceThreshold.displayName, "Distance threshold to release grab"));
            EditorGUILayout.Space();


            // Collision and Angle settings
            EditorGUILayout.LabelField("Collision and Angle Settings", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(m_collisionAndAngleGrabThreshold);
            EditorGUILayout.Space();

            // Grabbing timer with proper label
            EditorGUILayout.LabelField("Grabbing Timer Settings", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(m_grabTimer,
                new GUIContent(m_grabTimer.displayName, "Time delay before grab is confirmed"));
            EditorGUILayout.PropertyField(m_ungrabTimer,
                new GUIContent(m_ungrabTimer.displayName, "Time delay before release is confirmed"));

            // This writes every edit made during the pass back to the target and records it for
            // undo. Without it, inspector changes would be lost on the next repaint.
            serializedObject.ApplyModifiedProperties();
        }
    }
}
