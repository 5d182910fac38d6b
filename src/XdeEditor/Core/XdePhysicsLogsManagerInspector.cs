/*
 * Draws the default inspector for XdePhysicsLogsManager. Only while physics is active, it adds a
 * Fetch Labels button that calls FetchLabels on the inspected object.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Monitoring;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdePhysicsLogsManager))]
    public class XdePhysicsLogsManagerInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            if (XdeSceneInspector.IsPhysicActive)
            {
                XdePhysicsLogsManager script = target as XdePhysicsLogsManager;

                if (GUILayout.Button("Fetch Labels"))
                {
                    script.FetchLabels();
                }
            }
        }
    }
}
