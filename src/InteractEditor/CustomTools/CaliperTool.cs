/*
 * Registers a caliper editor tool in the measure tools group of the editor toolbar, forwarding
 * scene-view GUI drawing and measurement resets to one held caliper editor instance that keeps the
 * tool's measurement state.
 */
using UnityEditor;
using UnityEditor.EditorTools;

namespace InteractEditor.CustomTools
{
    [EditorTool("Caliper", group = typeof(MeasureTools), toolPriority = 2)]
    public class CaliperTool : MeasureTool
    {
        internal override string IconName => "CaliperTool";
        internal override string Tooltip => "Caliper: measure diameters in scene view";

        /// <summary>
        /// Created once with the tool and reused, so measurements persist between GUI calls until
        /// reset.
        /// </summary>
        private readonly CaliperToolEditor m_caliper = new CaliperToolEditor { enable = true };

        public override void OnToolGUI(EditorWindow p_window)
        {
            // Only scene views are forwarded, so other editor windows draw nothing.
            if (p_window is SceneView sceneView)
            {
                m_caliper.OnToolGUI(p_window);
            }
        }

        protected override void ResetMeasures()
        {
            m_caliper.ResetTool();
        }
    }
}
