// Stand-in for the Unity Splines package's editor part: UnityEditor.Splines.EditorSplineUtility (splines are not edited by editor tools here).
using System;
using UnityEngine.Splines;

namespace UnityEditor.Splines
{
    public static class EditorSplineUtility
    {
        // Raised when an editor tool changes a spline; no such tool runs here.
        public static event Action<Spline> AfterSplineWasModified;
    }
}
