/*
 * Extends the default XdeSkeletonCollisionExporter inspector with a record file picker and
 * play-mode controls for recording and replaying. The picker appears only while the exporter is
 * not operating, and it writes the chosen path into the serialized recordFile field. In play mode,
 * IsOperating, IsRecording, IsReplaying and IsPaused decide which buttons are shown, and a clock
 * shows the current record or replay time.
 */
using System;
using System.IO;

using UnityEditor;
using UnityEngine;

using RalmeTor.Ergo;

namespace XdeEditor.Ergo
{
    [CustomEditor(typeof(XdeSkeletonCollisionExporter))]
    public class XdeSkeletonCollisionExporterInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            XdeSkeletonCollisionExporter script = target as XdeSkeletonCollisionExporter;

            DrawDefaultInspector();

            serializedObject.Update();

            if (!script.IsOperating)
            {
                SerializedProperty file = serializedObject.FindProperty("recordFile");

                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Select File"))
                {
                    // An empty stored path opens the dialog in the working directory; otherwise
                    // the dialog opens in the current file's folder with its name proposed.
                    string dir = string.IsNullOrEmpty(file.stringValue) ? "." : Path.GetDirectoryName(file.stringValue);
                    string path = EditorUtility.SaveFilePanel("Select a record file", dir, Path.GetFileName(file.stringValue), "csv");
                    // A cancelled dialog returns an empty string, so the stored path is kept;
                    // setting the value through the property lets ApplyModifiedProperties save it
                    // with undo support.
                    if (path.Length != 0 && !file.stringValue.Equals(path))
                        file.stringValue = path;
                }
                EditorGUILayout.LabelField(file.stringValue);
                EditorGUILayout.EndHorizontal();
            }

            if (Application.isPlaying)
            {
                EditorGUILayout.BeginHorizontal();
                if (!script.IsOperating)
                {
                    if (GUILayout.Button("Begin Export"))
                    {
                        script.StartRecording();
                    }

                    if (GUILayout.Button("Begin Replay"))
                    {
                        script.StartReplaying();
                    }
                }
                if (script.IsRecording && GUILayout.Button("End Export"))
                {
                    script.StopRecording();
                }
                if (script.IsReplaying)
                {
                    if (GUILayout.Button("End Replay"))
                    {
                        script.StopReplaying();
                    }
                    if (!script.IsPaused && GUILayout.Button("Pause Replay"))
                    {
                        script.PauseCurrentOperation();
                    }
                    if (script.IsPaused && GUILayout.Button("Resume Replay"))
                    {
                        script.ResumeCurrentOperation();
                    }
                }

                // Shows RecordTime while recording and ReplayTime otherwise, as
                // hours:minutes:seconds; for example, 3725.4 s gives hours 1, minutes floor(62.09)
                // % 60 = 2 and seconds 3725 % 60 = 5, printed as 1:02:05.
                float time = script.IsRecording ? script.RecordTime : script.ReplayTime;

                float hours = Mathf.Floor(time / (3600f));
                float minutes = Mathf.Floor(time / (60f)) % 60;
                float seconds = Mathf.Floor(time) % 60;
                EditorGUILayout.LabelField(string.Format("{0}:{1:00}:{2:00}",
                    hours, minutes, seconds));

                EditorGUILayout.EndHorizontal();
            }

            serializedObject.ApplyModifiedProperties();
        }
    }
}
