/*
 * Inspector for XdeLMDOverride that adds an "Update LMD Value" button calling WriteDesiredValue,
 * shown in play mode or while the scene's simulation is active.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeLMDOverride))]
    public class XdeLMDOverrideInspector : Editor {
        XdeScene scene;

        public override void OnInspectorGUI()
        {
            XdeLMDOverride lmdOverride = this.target as XdeLMDOverride;
            base.DrawDefaultInspector();
            // XdeScene.Instance is cached and fetched again on each draw while it is still null.
            if(scene == null) scene = XdeScene.Instance;
            if((Application.isPlaying || (scene != null && scene.SimulationState == SIMULATION_STATE.ACTIVE)) && GUILayout.Button("Update LMD Value")) lmdOverride.WriteDesiredValue();
        }
    }
}
