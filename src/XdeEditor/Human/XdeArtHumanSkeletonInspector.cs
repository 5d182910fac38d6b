/*
 * Draws Inspector panels for the two ART Human skeleton components, the full one and the upper
 * one, which share an identical layout. Each editor looks up its serialized properties once in
 * OnEnable. On every redraw it pulls the component's state and draws the start-pose flag, the body
 * mass, a calibration file picker with a validity check, and the hands toggle. It then writes the
 * edits back and hands over to the shared skeleton inspector for the remaining fields.
 */
using UnityEngine;
using UnityEditor;

using XdeEditor.Core;
using RalmeTor.Human;
using System;
using System.IO;

namespace XdeEditor.Human
{
    [CustomEditor(typeof(XdeArtHumanSkeleton))]
    public class XdeArtHumanSkeletonInspector : XdeSkeletonInspector
    {
        #region Private fields
        /// <summary>
        /// These handles point at the component's serialized fields. The strings given to
        /// FindProperty must match the field names, or the handle is null.
        /// </summary>
        SerializedProperty bodyMassProp;
        SerializedProperty hmFileProp;

        SerializedProperty startInNPoseProp;
        SerializedProperty useInternalHandsProp;
        #endregion

        #region Unity virtual methods
        void OnEnable()
        {
            base.OnEnable();

            bodyMassProp = serializedObject.FindProperty("bodyMass");
            hmFileProp = serializedObject.FindProperty("hmFile");

            startInNPoseProp = serializedObject.FindProperty("startInNPose");
            useInternalHandsProp = serializedObject.FindProperty("useInternalHands");
        }

        public override void OnInspectorGUI()
        {
            // Read as the live component, because the calibration check is a method on it rather
            // than a serialized field.
            var artHumanServer = this.target as XdeArtHumanSkeleton;
            // Pulls the current component values into the serialized copy so the fields below show
            // them.
            serializedObject.Update();

            EditorGUILayout.PropertyField(startInNPoseProp);
            EditorGUILayout.PropertyField(bodyMassProp);

            EditorGUILayout.BeginHorizontal();
            EditorGUILayout.LabelField("Calibration File");
            if (GUILayout.Button("Select"))
            {
                // The panel opens in the folder of the current path. It returns an empty string on
                // cancel, which the test below rejects, and picking the same file leaves the
                // property untouched.
                string path = EditorUtility.OpenFilePanel("Select a ART Human calibration file", hmFileProp.stringValue, "hm");
                if (path.Length != 0 && !hmFileProp.stringValue.Equals(path))
                {
                    hmFileProp.stringValue = path;
                }
            }
            // The check is called on the component itself. A path picked in this pass only reaches
            // the component at ApplyModifiedProperties below, so this check runs before that pick
            // is written.
            if (!artHumanServer.CheckArtHumanCalibrationFile())
            {
                EditorGUILayout.HelpBox("ARTHuman calibration file does not exist or has been moved. Please indicate a correct file.", MessageType.Error);
            }
            else
            {
                // Shows only the file name; for example, a stored path of C:/data/subject.hm
                // appears as subject.hm.
                EditorGUILayout.LabelField(Path.GetFileName(hmFileProp.stringValue));
            }
            EditorGUILayout.EndHorizontal();

            EditorGUILayout.PropertyField(useInternalHandsProp, new GUIContent("Use hands"));

            // Writes the edits back before the base inspector draws, so they go through Unity's
            // serialized, undoable path.
            serializedObject.ApplyModifiedProperties();

            base.OnInspectorGUI();
        }
        #endregion
    }

    /// <summary>
    /// Same layout and behavior as the editor above, bound to XdeArtHumanUpperSkeleton.
    /// </summary>
    [CustomEditor(typeof(XdeArtHumanUpperSkeleton))]
    public class XdeArtHumanUpperSkeletonInspector : XdeSkeletonInspector
    {
        #region Private fields
        SerializedProperty bodyMassProp;
        SerializedProperty hmFileProp;

        SerializedProperty startInNPoseProp;
        SerializedProperty useInternalHandsProp;
        #endregion

        #region Unity virtual methods
        void OnEnable()
        {
            base.OnEnable();

            bodyMassProp = serializedObject.FindProperty("bodyMass");
            hmFileProp = serializedObject.FindProperty("hmFile");

            startInNPoseProp = serializedObject.FindProperty("startInNPose");
            useInternalHandsProp = serializedObject.FindProperty("useInternalHands");
        }

        public override void OnInspectorGUI()
        {
            var artHumanServer = this.target as XdeArtHumanUpperSkeleton;
            serializedObject.Update();

            EditorGUILayout.PropertyField(startInNPoseProp);
            EditorGUILayout.PropertyField(bodyMassProp);

            EditorGUILayout.BeginHorizontal();
            EditorGUILayout.LabelField("Calibration File");
            if (GUILayout.Button("Select"))
            {
                string path = EditorUtility.OpenFilePanel("Select a ART Human calibration file", hmFileProp.stringValue, "hm");
                if (path.Length != 0 && !hmFileProp.stringValue.Equals(path))
                {
                    hmFileProp.stringValue = path;
                }
            }
            if (!artHumanServer.CheckArtHumanCalibrationFile())
            {
                EditorGUILayout.HelpBox("ARTHuman calibration file does not exist or has been moved. Please indicate a correct file.", MessageType.Error);
            }
            else
            {
                EditorGUILayout.LabelField(Path.GetFileName(hmFileProp.stringValue));
            }
            EditorGUILayout.EndHorizontal();

            EditorGUILayout.PropertyField(useInternalHandsProp, new GUIContent("Use hands"));

            serializedObject.ApplyModifiedProperties();

            base.OnInspectorGUI();
        }
        #endregion
    }
}
