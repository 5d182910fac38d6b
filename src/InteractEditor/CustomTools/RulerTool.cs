/*
 * Registers a Ruler entry in the MeasureTools tool group and forwards scene-view GUI events to a
 * RulerToolEditor, which is created already enabled. Resetting the measures is also passed to that
 * editor.
 */
using Interact.CustomTools;
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEngine;

namespace InteractEditor.CustomTools
{
    [EditorTool("Ruler", group = typeof(MeasureTools))]
    public class RulerTool : MeasureTool
    {
        private readonly RulerToolEditor m_ruler = new RulerToolEditor { enable = true };

        internal override string IconName => "RulerTool";
        internal override string Tooltip => "Ruler: measure distances in scene view";

        public override void OnToolGUI(EditorWindow p_window)
        {
            if (p_window is SceneView l_sceneView)
            {
                m_ruler.OnToolGUI(l_sceneView);
            }
        }

        protected override void ResetMeasures()
        {
            m_ruler.ResetTool();
        }
    }
}
