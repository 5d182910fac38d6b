/*
 * Shows the default inspector for weldable joints and, while physics runs, adds Weld, Unweld and
 * Reweld buttons that act on every selected joint.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;


namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeWeldableJoint))]
    [CanEditMultipleObjects]
    public class XdeWeldableJointInspector: Editor
    {

        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            if (XdeSceneInspector.IsPhysicActive)
            {
                if (GUILayout.Button("Weld"))
                {
                    foreach (XdeWeldableJoint t in targets)
                        t.Weld();
                }
                if (GUILayout.Button("Unweld"))
                {
                    foreach (XdeWeldableJoint t in targets)
                        t.Unweld();
                }
                if (GUILayout.Button("Reweld"))
                {
                    // Each joint is rewelded to its own stored parentBody, so joints with
                    // different parents can be rewelded in one click.
                    foreach (XdeWeldableJoint t in targets)
                        t.Reweld(t.parentBody);
                }
            }
        }
    }
}
