/*
 * Extends the default inspector of XdeMultiCustomExporter with a folder picker and, in play mode,
 * with controls to record or replay and an elapsed-time clock. Which controls appear depends on
 * the exporter's IsOperating, IsRecording, IsReplaying and IsPaused flags, read again on every
 * repaint. The buttons call the exporter's methods directly rather than editing serialized
 * properties.
 */
using System;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Utils;

namespace XdeEditor.Core
{
    /// <summary>
    /// A custom inspector for XdeMultiCustomExporter, allowing to select the export target and initial an export.
    /// </summary>
    [CustomEditor(typeof(XdeMultiCustomExporter))]
    public class XdeMultiCustomExporterInspector : Editor
    {

        public override void OnInspectorGUI()
        {
            XdeMultiCustomExporter exporter = target as XdeMultiCustomExporter;
            DrawDefaultInspector();

            serializedObject.Update();

            // Path selection
            if (!exporter.IsOperating)
            {
                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Select Folder"))
                {
                    string path = EditorUtility.OpenFolderPanel("Select an export folder", exporter.ExportFolder, "folder");
                    // OpenFolderPanel returns an empty string on cancel, so a cancel or picking
                    // the current folder leaves the exporter untouched.
                    if (path.Length != 0 && !exporter.ExportFolder.Equals(path))
                    {
                        exporter.SetExportFolder(path);
                    }
                }
                EditorGUILayout.LabelField(exporter.ExportFolder);
                EditorGUILayout.EndHorizontal();
            }
            
            // Operations actions
            if (Application.isPlaying)
            {
                EditorGUILayout.BeginHorizontal();
                // Begin buttons are offered only while idle, so recording and replay cannot be
                // started together from here.
                if (!exporter.IsOperating)
                {
                    if (GUILayout.Button("Begin Export"))
                    {
                        exporter.StartRecording();
                    }
                    if (GUILayout.Button("Begin Replay"))
                    {
                        exporter.StartReplaying();
                    }
                }

                if (exporter.IsRecording && GUILayout.Button("End Export"))
                {
                    exporter.StopRecording();
                }
                if (exporter.IsReplaying)
                {
                    if (GUILayout.Button("End Replay"))
                    {
                        exporter.StopReplaying();
                    }
                    // Exactly one of Pause or Resume is shown, chosen by IsPaused.
                    if (!exporter.IsPaused && GUILayout.Button("Pause Replay"))
                    {
                        exporter.PauseCurrentOperation();
                    }
                    if (exporter.IsPaused && GUILayout.Button("Resume Replay"))
                    {
                        exporter.ResumeCurrentOperation();
                    }
                }

                // ReplayTime is shown whenever not recording, including while idle.
                float fullSeconds = exporter.IsRecording ? exporter.RecordTime : exporter.ReplayTime;
                // Converts seconds to h:mm:ss, for example 3725.6 s gives hours 1, minutes
                // floor(62.09) % 60 = 2 and seconds 3725 % 60 = 5, shown as "1:02:05". Hours are
                // not padded and are not wrapped.
                float hours = Mathf.Floor(fullSeconds / 3600);
                float minutes = Mathf.Floor(fullSeconds / 60) % 60;
                float seconds = Mathf.Floor(fullSeconds) % 60;
                EditorGUILayout.LabelField(String.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds));

                EditorGUILayout.EndHorizontal();
            }

            serializedObject.ApplyModifiedProperties();
        }
    }
}
