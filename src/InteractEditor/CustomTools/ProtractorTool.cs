/*
 * Scene-view angle-measuring tool in the MeasureTools group that forwards its GUI to a
 * ProtractorToolEditor.
 */
using UnityEditor;
using UnityEditor.Overlays;
using UnityEditor.ShortcutManagement;
using UnityEditor.UIElements;
using UnityEditor.EditorTools;
using UnityEngine;
using UnityEngine.UIElements;
using RalmeTor.Core;

using InteractEditor.Utilities;

namespace InteractEditor.CustomTools
{
    [EditorTool("Protractor", group = typeof(MeasureTools), toolPriority = 1)]
    public class ProtractorTool : MeasureTool
    {
        internal override string IconName => "ProtractorTool";
        internal override string Tooltip => "Protractor: measure angles in scene view";

        /// <summary>
        /// One protractor editor per tool instance, created enabled; ResetMeasures clears it
        /// through ResetTool.
        /// </summary>
        readonly ProtractorToolEditor m_protractor = new ProtractorToolEditor { enable = true };

        public override void OnToolGUI(EditorWindow p_window)
        {
            // Only scene views are handled; other editor windows draw nothing.
            if (p_window is SceneView sceneView)
            {
                m_protractor.OnToolGUI(sceneView);
            }
        }

        protected override void ResetMeasures()
        {
            m_protractor.ResetTool();
        }
    }
}
