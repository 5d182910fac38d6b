/*
 * Inspector for XdeRemoteInputReplay that flags a missing data handler and, while physics is
 * active and the component is enabled in the hierarchy, adds record and replay buttons chosen by
 * the component's current state. An idle component offers recording and three replay modes; while
 * recording only Stop Recording shows, and while playing only Stop Replay.
 */
using RalmeTor.Core;
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeRemoteInputReplay))]
    public class XdeRemoteReplayInspector : Editor
    {
        override public void OnInspectorGUI()
        {
            XdeRemoteInputReplay rem = target as XdeRemoteInputReplay;
            // The error box is drawn above the default fields so a missing handler is seen first;
            // the fields still draw below it.
            if (rem.dataHandler == null)
            {
                EditorGUILayout.Separator();
                EditorGUILayout.HelpBox("No Data Handler", MessageType.Error);
                EditorGUILayout.Separator();
            }
            DrawDefaultInspector();


            // Outside an active physics run, or when XdeBehaviour.EnabledInHierarchy reports the
            // component inactive, only the fields are shown.
            if (XdeSceneInspector.IsPhysicActive)
            {    
                if (!XdeBehaviour.EnabledInHierarchy(rem))
                {
                    return;
                }

                if (rem.state == RecordState.Idle)
                {
                    if (GUILayout.Button("Record...", XdeEditorStyles.HelperButton))
                    {
                        rem.StartRecording();
                    }
                }

                if (rem.state == RecordState.Recording)
                {
                    if (GUILayout.Button("Stop Recording", XdeEditorStyles.HelperButton))
                    {
                        rem.StopRecording();
                    }
                }

                // The two input replays differ only in the flag passed to Replay, true for the
                // button labelled restore.
                if (rem.state == RecordState.Idle)
                {
                    if (GUILayout.Button("Replay inputs - no restore", XdeEditorStyles.HelperButton))
                    {
                        rem.Replay(false);
                    }
                }

                if (rem.state == RecordState.Idle)
                {
                    if (GUILayout.Button("Replay inputs - restore", XdeEditorStyles.HelperButton))
                    {
                        rem.Replay(true);
                    }
                }

                if (rem.state == RecordState.Idle)
                {
                    if (GUILayout.Button("Replay positions", XdeEditorStyles.HelperButton))
                    {
                        rem.ReplayPositions();
                    }
                }

                if (rem.state == RecordState.Playing)
                {
                    if (GUILayout.Button("Stop Replay", XdeEditorStyles.HelperButton))
                    {
                        rem.StopReplay();
                    }
                }
            }
        }
    }
}
