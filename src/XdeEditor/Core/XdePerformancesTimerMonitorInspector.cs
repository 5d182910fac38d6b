/*
 * Inspector for XdePerformancesTimerMonitor. A displayType selector switches between the default
 * inspector and a compact read-only view. The compact view shows integration status with warning
 * and error labels, the solver time, the GS iteration count and the time step. When a scene
 * instance exists, it also shows that scene's Gauss-Seidel tolerances and iteration bounds. While
 * physics is active, a button starts or stops latency monitoring.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Monitoring;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdePerformancesTimerMonitor))]
    public class XdePerformancesTimerMonitorInspector : Editor
    {

        /// <summary>
        /// These are looked up by field name in OnEnable, so each string there must match a
        /// serialized field of the monitor.
        /// </summary>
        SerializedProperty dtypeProperty, solverProp, gsIterationProp, timestepProp, isProp;

        /// <summary>
        /// Cached once on enable. If it is null then, the tolerance rows are left out.
        /// </summary>
        RalmeTor.Core.XdeScene scene;

        public void OnEnable()
        {
            dtypeProperty = serializedObject.FindProperty("displayType");
            isProp = serializedObject.FindProperty("IntegrationStatus");
            solverProp = serializedObject.FindProperty("Solver");
            gsIterationProp = serializedObject.FindProperty("GSIterations");
            timestepProp = serializedObject.FindProperty("TS");
            scene = RalmeTor.Core.XdeScene.Instance;
        }

        public override void OnInspectorGUI()
        {
            EditorGUILayout.PropertyField(dtypeProperty);
            // Writes the display-type choice back to the object right away, before the rest of the
            // GUI is drawn read-only.
            serializedObject.ApplyModifiedProperties();

            GUI.enabled = false; // read-only

            // Enum index 0 selects the full default inspector. Any other index selects the compact
            // view.
            if (dtypeProperty.enumValueIndex == 0)
            {
                DrawDefaultInspector();
            } 
            else 
            {
                EditorGUILayout.PropertyField(isProp);
                // A status value of 5 adds a warning label, and values 1 through 3 add an error
                // label. Other values, such as 0 or 4, add no label.
                if (isProp.intValue == 5)
                    EditorGUILayout.LabelField("Maximum GS iterations reached", XdeEditorStyles.WarningStyle);

                if (isProp.intValue > 0 && isProp.intValue < 4)
                    EditorGUILayout.LabelField("Integration Failed", XdeEditorStyles.ErrorStyle);

                EditorGUILayout.PropertyField(solverProp, new GUIContent("solver time"));
                EditorGUILayout.PropertyField(gsIterationProp, new GUIContent("GS Iterations"));
                EditorGUILayout.LabelField("Solver parameters");
                EditorGUILayout.PropertyField(timestepProp, new GUIContent("Time Step (ms)"));


                // The tolerance rows read live from the scene object, not from serialized
                // properties. These fields are display only.
                if (scene != null)
                {
                    EditorGUILayout.DoubleField(new GUIContent("Angular Position Tolerance"), scene.gaussSeidelAngularPositionTolerance);
                    EditorGUILayout.DoubleField(new GUIContent("Linear Position Tolerance"), scene.gaussSeidelLinearPositionTolerance);
                    EditorGUILayout.DoubleField(new GUIContent("Angular Velocity Tolerance"), scene.gaussSeidelAngularVelocityTolerance);
                    EditorGUILayout.DoubleField(new GUIContent("Linear Velocity Tolerance"), scene.gaussSeidelLinearVelocityTolerance);
                    EditorGUILayout.IntField(new GUIContent("Minimal GS Iterations"), scene.gaussSeidelMinIter);
                    EditorGUILayout.IntField(new GUIContent("Maximum GS Iterations"), scene.gaussSeidelMaxIter);
                }

                // The GUI is re-enabled only at the end of the compact branch.
                GUI.enabled = true;
            }

            serializedObject.ApplyModifiedProperties();

            XdePerformancesTimerMonitor script = target as XdePerformancesTimerMonitor;
            // Exactly one of Start or Stop is offered, chosen by MonitoringInProgress as read
            // before the button is drawn.
            if (XdeSceneInspector.IsPhysicActive)
            {
                if (!script.MonitoringInProgress )
                {
                    if (GUILayout.Button("Start latency monitoring")) script.StartLatencyMonitoring();
                }
                if (script.MonitoringInProgress)
                {
                    if (GUILayout.Button("Stop")) script.StopLatencyMonitoring();
                }
            }
        }
    }
}
