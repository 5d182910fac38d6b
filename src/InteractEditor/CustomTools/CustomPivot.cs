using System;
using UnityEngine;

namespace InteractEditor.CustomTools
{
    /// <summary>
    /// Names a custom pivot (a handle position or rotation offered by the scene-view tools), with its tooltip.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class CustomPivotAttribute : Attribute
    {
        public string displayName { get; }
        public string tooltip { get; set; }

        public CustomPivotAttribute(string p_displayName)
        {
            displayName = p_displayName;
        }
    }

    /// <summary>
    /// A pivot mode: where the handle of the selection stands, in world space.
    /// </summary>
    public abstract class CustomPivotMode
    {
        public abstract Vector3 position { get; }
    }

    /// <summary>
    /// A pivot rotation: how the handle of the selection is oriented, in world space.
    /// </summary>
    public abstract class CustomPivotRotation
    {
        public abstract Quaternion rotation { get; }
    }
}
