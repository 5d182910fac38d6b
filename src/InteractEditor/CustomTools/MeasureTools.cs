/*
 * Holds only an icon attribute; its private constructor prevents instances.
 */
using UnityEngine;

namespace InteractEditor.CustomTools
{
    [Icon("Assets/INTERACT/00_CORE/Content/ToolIcons/Measure/RulerTool.png")]
    public sealed class MeasureTools
    {
        private MeasureTools()
        {
        }
    }
}
