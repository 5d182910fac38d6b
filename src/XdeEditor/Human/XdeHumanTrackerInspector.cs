/*
 * Configures the Inspector for XdeHumanTracker by passing two fixed lists, human body segment
 * names and supported skeleton device types, to the shared tracker inspector's drawing routine,
 * which does all the layout.
 */
using UnityEditor;
using UnityEngine;

using RalmeTor.Human;
using RalmeTor.Core;


namespace XdeEditor.Human
{
    [CustomEditor(typeof(XdeHumanTracker))]
    public class XdeHumanTrackerInspector : XdeEditor.Core.XdeSkeletonTrackerInspector
    {
        /// <summary>
        /// Holds 39 segment names, ordered from the waist up the spine to the head, then the right
        /// and left arms, then the right and left legs. CustomOnInspectorGUI receives the array as
        /// is, so inserting or reordering entries shifts the position of every later name.
        /// </summary>
        public static string[] _choices = new string[] {
            "Waist",

            "Lumbar Spine 5",
            "Lumbar Spine 4",
            "Lumbar Spine 3",
            "Lumbar Spine 2",
            "Lumbar Spine 1",

            "Thoracic Spine 4",
            "Thoracic Spine 1",
            "Neck",
            "Cervical Spine 7",
            "Cervical Spine 6",
            "Cervical Spine 5",
            "Cervical Spine 4",
            "Cervical Spine 3",
            "Cervical Spine 2",
            "Cervical Spine 1",
            "Head",

            "Right Clavicular",
            "Right Arm",
            "Right Ulna",
            "Right ForeArm",
            "Right Wrist",
            "Right Hand",

            "Left Clavicular",
            "Left Arm",
            "Left Ulna",
            "Left ForeArm",
            "Left Wrist",
            "Left Hand",

            "Right Thigh",
            "Right Leg",
            "Right Talus",
            "Right Ankle",
            "Right Toes",

            "Left Thigh",
            "Left Leg",
            "Left Talus",
            "Left Ankle",
            "Left Toes"
        };

        /// <summary>
        /// Built from the enum member names via ToString, so the strings follow any rename of those
        /// members.
        /// </summary>
        public static string[] _devicePresets = new string[]
        {
            XdeSkeletonDevice.SkeletonDeviceType.Unknown.ToString(),
            XdeSkeletonDevice.SkeletonDeviceType.OPENVR.ToString(),
            XdeSkeletonDevice.SkeletonDeviceType.XboxKinect.ToString(),
            XdeSkeletonDevice.SkeletonDeviceType.NEURON.ToString()
        };

        public override void OnInspectorGUI()
        {
            // Replaces the default drawing entirely with the shared routine fed by the two lists
            // above.
            CustomOnInspectorGUI(_choices, _devicePresets);
        }
    }

}
