/*
 * Draws the default inspector for XdeConnection and, in play mode when its scene does not
 * auto-connect, adds a Connect button acting on the first selected connection.
 */
using UnityEditor;
using UnityEngine;

using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeConnection)), CanEditMultipleObjects]
    [InitializeOnLoad]
    public class XdeConnectionInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            XdeConnection conn = target as XdeConnection;

            if (Application.isPlaying)
            {
                if (!conn.scene.autoConnect)
                {
                    if (GUILayout.Button("Connect"))
                    {
                        conn.Connect();
                    }
                }
            }
        }
    }
}
