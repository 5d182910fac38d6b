/*
 * Inspector for XdeDetailedPerformancesMonitor that picks a CSV output file, starts and stops
 * recording, then lists solver data and timers as read-only name and value rows. Recording
 * controls appear only while physics is active and more than one timer exists. The displayOrder
 * setting chooses whether the timers come from the timers list or the sortedTimers list.
 */
using System;
using System.IO;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using RalmeTor.Core.Monitoring;

namespace XdeEditor.Core.Monitoring
{
    [CustomEditor(typeof(XdeDetailedPerformancesMonitor))]
    public class XdeDetailedPerformanceMonitorInspector: Editor
    {
        private bool foldoutTimers = false;
        private bool foldoutData = false;
        GUIContent nContent = new GUIContent("");
        SerializedProperty displayOrderProp;

        void OnEnable()
        {
            displayOrderProp = serializedObject.FindProperty("displayOrder");
        }

        public override void OnInspectorGUI()
        {
            XdeDetailedPerformancesMonitor dpm = target as XdeDetailedPerformancesMonitor;

            // The file button is hidden while saving, so the output path cannot change in the
            // middle of a recording.
            if (
                    !dpm.Saving 
                &&  GUILayout.Button("Select file..."))
            {
                // Select the output file

                string path = !String.IsNullOrEmpty(dpm.filename) ? Path.GetDirectoryName(dpm.filename) : "";
                // With no filename yet, the panel opens in an empty directory with the default
                // name "DetaildPerf.csv".
                string name = !String.IsNullOrEmpty(dpm.filename) ? Path.GetFileName(dpm.filename)      : "DetaildPerf.csv";

                string newFile = EditorUtility.SaveFilePanel(
                        "Select performance file",
                        path, name, "csv");

                // A cancelled panel returns an empty string, so the previous filename is kept.
                if (!String.IsNullOrEmpty(newFile))
                {
                    dpm.filename = newFile;
                }
            }

            // Enable or Disable recording data

            if (XdeSceneInspector.IsPhysicActive)
            {

                // Only propose saving if at least 2 timers are being monitored.

                if (dpm.timers.Count > 1)
                {
                    if (
                            !dpm.Saving
                        &&  GUILayout.Button("Record...") )
                    {
                        dpm.StartSaving();
                    }


                    if (dpm.Saving && GUILayout.Button("Stop"))
                    {
                        dpm.StopSaving();
                    }
                }
            }

            DrawDefaultInspector();

            // Alphabetical order reads "timers"; any other order reads "sortedTimers". The value
            // comes from the target before the Sort by field below is drawn, so a new choice shows
            // on a later repaint.
            string field = (target as XdeDetailedPerformancesMonitor).displayOrder == XdeDetailedPerformancesMonitor.Order.Alphabetical ? "timers" : "sortedTimers";

            // Misc info

            foldoutData = EditorGUILayout.Foldout(foldoutData, "Solver infos", true);
            if (foldoutData)
            {
                // The walk starts at the array size property. Each Next(false) moves to the next
                // sibling, so the i-th pass reaches element i. A size of 0 draws nothing.
                SerializedProperty iter = serializedObject.FindProperty("otherData.Array.size");
                int size = iter.intValue;

                // Disabling the GUI makes the rows read-only; it is re-enabled after the loop so
                // later controls stay editable.
                GUI.enabled = false;
                for (int i = 0; i < size; i++)
                {
                    iter.Next(false);

                    EditorGUILayout.PropertyField(iter.FindPropertyRelative("name"), nContent);
                    EditorGUILayout.PropertyField(iter.FindPropertyRelative("value"), nContent);
                }

                GUI.enabled = true;
            }

            // Timers
            EditorGUILayout.Space();
            EditorGUILayout.PropertyField(displayOrderProp, new GUIContent("Sort by"), GUILayout.MaxWidth(400f));

            foldoutTimers = EditorGUILayout.Foldout(foldoutTimers, "Timers (ms)", true);
            if (foldoutTimers)
            {
                // Same size-then-Next walk as for the solver data, over the list picked by field.
                SerializedProperty iter = serializedObject.FindProperty(field + ".Array.size");
                int size = iter.intValue;

                GUI.enabled = false;
                for (int i = 0; i < size; i++)
                {
                    iter.Next(false);

                    EditorGUILayout.PropertyField(iter.FindPropertyRelative("name"), nContent);
                    EditorGUILayout.PropertyField(iter.FindPropertyRelative("value"), nContent);
                }

                GUI.enabled = true;
            }

            // This is the final call.

            serializedObject.ApplyModifiedProperties();
        }
    }
}
