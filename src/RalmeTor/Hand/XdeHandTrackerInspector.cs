#if UNITY_EDITOR
using System.Linq;
using UnityEditor;
using RalmeTor.Core;

namespace RalmeTor.Hand
{
    /// <summary>
    /// Tracker inspector that passes the hand bone names and the hand device presets (those
    /// XdeHandTracker.UpdateBoneMapping knows) to the shared skeleton tracker drawing.
    /// </summary>
    [CustomEditor(typeof(XdeHandTracker))]
    public class XdeHandTrackerInspector : XdeEditor.Core.XdeSkeletonTrackerInspector
    {
        static readonly string[] bones = new[] { "Palm" }.Concat(
            from finger in new[] { "Thumb", "Index", "Middle", "Annular", "Little" } from i in Enumerable.Range(0, 4) select finger + " " + i).ToArray();

        /// <summary>The bone names of a right then a left hand, as the bone mapping names them.</summary>
        public static string[] _choices = new[] { "Right ", "Left " }.SelectMany(side => bones.Select(b => side + b)).ToArray();

        public static string[] _devicePresets = new[]
        {
            XdeSkeletonDevice.SkeletonDeviceType.ART,
            XdeSkeletonDevice.SkeletonDeviceType.LEAP_MOTION,
            XdeSkeletonDevice.SkeletonDeviceType.NEURON,
            XdeSkeletonDevice.SkeletonDeviceType.VIVE_HANDTRACKING
        }.Select(t => t.ToString()).ToArray();

        public override void OnInspectorGUI()
        {
            CustomOnInspectorGUI(_choices, _devicePresets);
        }
    }
}
#endif
