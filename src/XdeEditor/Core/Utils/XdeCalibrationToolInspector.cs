/*
 * Custom inspector for XdeCalibrationTool whose layout follows the calibration mode: Frame mode
 * shows one world node plus continuous-calibration settings, and the other mode shows a foldout of
 * world nodes. Property handles are looked up once in OnEnable, refreshed with Update at the start
 * of each draw and written back with ApplyModifiedProperties at the end. The calibration, export
 * and import buttons call into the tool only in play mode, and the enable-at-start flag is
 * editable only outside play mode. The calibration file path is picked through a save dialog, and
 * the path the dialog returns is stored as is.
 */
using System.IO;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Utils;

namespace XdeEditor.Core.Utils
{

    [CustomEditor(typeof(XdeCalibrationTool))]
    public class XdeCalibrationToolInspector : Editor
    {

        /// <summary>
        /// These handles are cached for the serialized object this editor was enabled with; a name
        /// passed to FindProperty that does not match a serialized field yields null.
        /// </summary>
        SerializedProperty modeProp, calibFileProp, 
            worldNodesProp, deviceNodeProp, enableAtStartProp,
            calibTimestepProp, continuousCalibProp,
            worldRefProp, deviceRefProp, moveDeviceRefProp,
            modelProp, worldNodeProp;

        /// <summary>
        /// The foldout state lives only in this editor instance, so it resets whenever the
        /// inspector is recreated.
        /// </summary>
        private bool showWorldNodes;

        void OnEnable()
        {            
            calibFileProp = serializedObject.FindProperty("calibFile");
            calibTimestepProp = serializedObject.FindProperty("calibTimestep");
            continuousCalibProp = serializedObject.FindProperty("continuousCalib");
            deviceNodeProp = serializedObject.FindProperty("deviceNode");
            deviceRefProp = serializedObject.FindProperty("deviceRef");
            enableAtStartProp = serializedObject.FindProperty("enableAtStart");
            moveDeviceRefProp = serializedObject.FindProperty("moveDeviceRef");
            modeProp = serializedObject.FindProperty("mode");
            modelProp = serializedObject.FindProperty("model");
            worldNodeProp = serializedObject.FindProperty("worldNode");
            worldNodesProp = serializedObject.FindProperty("worldNodes");
            worldRefProp = serializedObject.FindProperty("worldRef");
        }

        public override void OnInspectorGUI()
        {
            var tool = target as XdeCalibrationTool;
            serializedObject.Update();

            if (!Application.isPlaying)
            {
                EditorGUILayout.PropertyField(enableAtStartProp);
            }

            EditorGUILayout.PropertyField(modeProp);
            // Read from the component rather than from modeProp, so a mode picked just above
            // changes the layout only after it has been applied, on a later repaint.
            bool onlyFrame = tool.mode == XdeCalibrationTool.CalibrationMode.Frame;
            if (onlyFrame)
            {
                EditorGUILayout.PropertyField(worldNodeProp);
            }
            else
            {
                showWorldNodes = EditorGUILayout.Foldout(showWorldNodes, new GUIContent("World Nodes"));
                if (showWorldNodes)
                {
                    // Sets absolute indent levels instead of restoring a previous value, which
                    // assumes the inspector starts drawing at indent 0.
                    EditorGUI.indentLevel = 1;
                    // Elements are drawn one at a time and the array size is never shown, so
                    // entries can be edited here but not added or removed.
                    for(int i = 0; i < worldNodesProp.arraySize; i++)
                    {
                        EditorGUILayout.PropertyField(worldNodesProp.GetArrayElementAtIndex(i));
                    }
                    EditorGUI.indentLevel = 0;
                }
            }
            EditorGUILayout.PropertyField(worldRefProp);
            EditorGUILayout.PropertyField(deviceNodeProp);
            EditorGUILayout.PropertyField(deviceRefProp);
            EditorGUILayout.PropertyField(moveDeviceRefProp);
            EditorGUILayout.PropertyField(modelProp);

            if (onlyFrame)
            {
                EditorGUILayout.PropertyField(continuousCalibProp);
                EditorGUILayout.PropertyField(calibTimestepProp);
            }

            if (Application.isPlaying)
            {
                // && short-circuits, so in Frame mode only this button is drawn; in the other mode
                // the branch below shows a button labelled with tool.CalibrationPointId, and each
                // press calls NewCalibrationPoint.
                if (onlyFrame && GUILayout.Button("Calibrate frame"))
                {
                    tool.Calibrate();
                }
                else if (!onlyFrame)
                {
                    if (GUILayout.Button($"Calibrate point {tool.CalibrationPointId}"))
                    {
                        tool.NewCalibrationPoint();
                    }
                }
            }

            EditorGUILayout.BeginHorizontal();
            if (GUILayout.Button("Select File"))
            {
                // With no file set yet, the dialog opens in the working directory; otherwise it
                // opens in the current file's folder with that file's name filled in.
                var directory = string.IsNullOrEmpty(calibFileProp.stringValue) ? "." : Path.GetDirectoryName(calibFileProp.stringValue);
                var filePath = EditorUtility.SaveFilePanel("Select a calib file", directory, Path.GetFileName(calibFileProp.stringValue), "xml");
                // SaveFilePanel returns an empty string on cancel; a cancel, or picking the same
                // path again, leaves the property untouched so nothing is marked modified.
                if (filePath.Length > 0 && !calibFileProp.stringValue.Equals(filePath))
                {
                    calibFileProp.stringValue = filePath;
                }
            }
            EditorGUILayout.LabelField(calibFileProp.stringValue);
            EditorGUILayout.EndHorizontal();
            
            if (Application.isPlaying)
            {
                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Export"))
                {
                    // Export and import use the tool's own stored settings, and no path is passed
                    // from this inspector.
                    tool.ExportCalibration();
                }
                if (GUILayout.Button("Import"))
                {
                    tool.ImportCalibration();
                }
                EditorGUILayout.EndHorizontal();
            }

            // Apply changes to the serializedProperty
            serializedObject.ApplyModifiedProperties();
        }
    }
}
