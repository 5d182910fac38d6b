/*
 * Adds an Update Wrench button under the default inspector, shown only in Play mode; pressing it
 * makes each selected wrench component pass its own wrench field to its Write method.
 */
using UnityEngine;
using UnityEditor;

namespace XdeEditor.Core
{
    [CanEditMultipleObjects]
    [CustomEditor(typeof(RalmeTor.Core.XdeExtWrench))]
    public class XdeExtWrenchInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            base.DrawDefaultInspector();

            if (Application.isPlaying)
            {
                if (GUILayout.Button("Update Wrench"))
                {
                    foreach (var obj in targets)
                    {
                        var ew = ((RalmeTor.Core.XdeExtWrench)obj);
                        ew.Write(ew.wrench);
                    }
                }
            }
        }
    }
}
