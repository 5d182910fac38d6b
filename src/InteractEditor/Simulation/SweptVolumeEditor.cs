/*
 * Draws the XdeSweptVolume inspector as a feedback banner, the configuration fields and the
 * recording buttons. Field edits go through serializedObject. The buttons act on the target
 * component through SweptVolumeHandler and are enabled only when SweptVolumeHandler.CanRecord
 * allows.
 */
using InteractEditor.CustomTools;
using InteractEditor.Simulation;
using UnityEditor;
using UnityEngine;
using XdeEditor.Core;
using RalmeTor.Core;
using Debug = UnityEngine.Debug;

namespace InteractEditor.Simulation
{
    [CustomEditor(typeof(XdeSweptVolume))]
    public class SweptVolumeEditor : Editor
    {
        SerializedProperty m_trackedPart;
        SerializedProperty m_voxelRes;
        SerializedProperty m_onlyConsiderTopPart;

        /// <summary>
        /// Looks up the serialized fields by their stored names. The tracked part is the field
        /// named "target", so renaming a field on XdeSweptVolume means changing the string here
        /// too.
        /// </summary>
        private void OnEnable()
        {
            m_trackedPart = serializedObject.FindProperty("target");
            m_voxelRes = serializedObject.FindProperty("voxelRes");
            m_onlyConsiderTopPart = serializedObject.FindProperty("onlyConsiderTopPart");
        }

        public override void OnInspectorGUI()
        {
            // The banner is drawn first, above the configuration section, and is keyed by the
            // survey identifier string.
            FeedbackBannerDrawer.Draw("SweptVolumeFeedbackSurvey", "We'd love your feedback on this feature!", "https://forms.example/swept-volume-feedback", "d_EventSystem Icon");
            DrawFields();
            DrawButtons();
        }

        void DrawFields()
        {
            var icon = EditorGUIUtility.IconContent("BuildSettings.Stadia.small").image;
            EditorGUILayout.LabelField(new GUIContent(" Swept Volume Configuration", icon), EditorStyles.boldLabel);
            EditorGUI.indentLevel = 1;
            
            EditorGUI.BeginChangeCheck();
            
            EditorGUILayout.PropertyField(m_trackedPart, new GUIContent("Tracked Part", "The part for which you wish to track the swept volume."));
            EditorGUILayout.PropertyField(m_voxelRes, new GUIContent("Voxel Resolution", "A higher value results in a shorter computing trajectory."));
            // The toggle shows the inverse of onlyConsiderTopPart, so a stored true appears
            // unticked. Its new state is inverted again when it is written back below.
            var secondaryPartsNeeded = EditorGUILayout.Toggle(new GUIContent("Include all kinematic chain", "Select to track all parts that are linked to the assigned one."), !m_onlyConsiderTopPart.boolValue);

            // The check spans both property fields and the toggle. Any edit among them writes the
            // inverted toggle back and applies all pending property changes in one call.
            if (EditorGUI.EndChangeCheck())
            {
                m_onlyConsiderTopPart.boolValue = !secondaryPartsNeeded;
                serializedObject.ApplyModifiedProperties();
            }
            EditorGUI.indentLevel = 0;
        }
        void DrawButtons()
        {
            GUILayout.Space(10);
            var icon = EditorGUIUtility.IconContent("d_SceneViewCamera").image;
            EditorGUILayout.LabelField(new GUIContent(" Swept Volume Recorder", icon), EditorStyles.boldLabel);
            var sweptVolume = target as XdeSweptVolume;
            // Everything below is greyed out unless play mode is running with physics active.
            GUI.enabled = SweptVolumeHandler.CanRecord();
            if (!sweptVolume.IsRecording)
            {
                GUILayout.BeginHorizontal();
                if (GUILayout.Button(new GUIContent(" Record trajectory", EditorGUIUtility.IconContent("d_Record On").image, "Record robot trajectory, clear formerly saved trajectory")))
                    SweptVolumeHandler.Record(sweptVolume);

                // Append is offered only once a trajectory exists, while Record always starts
                // over.
                if (sweptVolume.HasRecord && GUILayout.Button(new GUIContent(" Append trajectory", EditorGUIUtility.IconContent("d_Toolbar Plus").image, "Record robot trajectory, append to formerly saved trajectory")))
                    SweptVolumeHandler.Record(sweptVolume, true);
                GUILayout.EndHorizontal();
            }
            else
            {
                // While recording, the only action is stopping, which hands off to the
                // asynchronous save that computes and stores the volume.
                if (GUILayout.Button(new GUIContent(" Stop recording", EditorGUIUtility.IconContent("animationdopesheetkeyframe").image)))
                    SweptVolumeHandler.SaveRecord(sweptVolume);
            }
        }
    }
}
