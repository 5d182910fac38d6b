/*
 * Registers the inspector for SweptVolumeTrajectory, whose empty OnInspectorGUI draws no fields
 * for that component.
 */
using Interact;
using UnityEditor;

namespace InteractEditor
{
    [UnityEditor.CustomEditor(typeof(SweptVolumeTrajectory))]
    public class SweptVolumeTrajectoryInspector: UnityEditor.Editor
    {
        public override void OnInspectorGUI()
        {
        }
    }
}
