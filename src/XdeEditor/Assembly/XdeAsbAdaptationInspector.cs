/*
 * Draws a custom Inspector for XdeAsbAdaptation components and writes each edited value straight
 * into the component's fields rather than through serialized properties. OnInspectorGUI records an
 * undo step and draws the global settings through StaticParams. It then shows or hides groups of
 * settings (visual help, direct assistance, tolerance) according to toggles on the component, and
 * marks the component dirty if anything changed. Whether a space mouse is used decides both which
 * input objects are asked for and which direct-assistance fields appear. Hidden fields keep their
 * stored values; only their display is skipped.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Assembly;
using RalmeTor.Core;

namespace XdeEditor.Assembly
{
    [CustomEditor(typeof(XdeAsbAdaptation))]
    public class XdeAsbAdaptationInspector : Editor
    {

        /// <summary>
        /// Typed reference to the inspected target, set in OnEnable; every drawing method reads and
        /// writes through it, so all of them depend on OnEnable having run first.
        /// </summary>
        protected XdeAsbAdaptation adaptation;

        /// <summary>
        /// Fixed pixel width of the label column, so the value fields line up across all rows.
        /// </summary>
        protected const int LabelWidth = 220;

        /// <summary>
        /// Pixels of blank space placed before each label, indenting the rows under their heading.
        /// </summary>
        protected const int indentMargin = 15;

        public void OnEnable()
        {
            // The `as` cast yields null if the target is not an XdeAsbAdaptation; the CustomEditor
            // attribute ties this editor to that type.
            adaptation = target as XdeAsbAdaptation;
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();
            // Recording the object before any field is assigned lets Unity undo all edits made in
            // this GUI pass as one step named "Change Adaptation Settings".
            Undo.RecordObject(adaptation, "Change Adaptation Settings");
            // Starts tracking whether any control below changes its value; the result is checked
            // at the end to decide on SetDirty.
            EditorGUI.BeginChangeCheck();

            // Must run before the branches below, because it can change isUsingSpaceMouse, and the
            // later checks read the value just edited in this same pass.
            this.StaticParams();

            GUILayout.Space(10);

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Visual Assistance", GUILayout.Width(LabelWidth));
            adaptation.addVisualHelp = EditorGUILayout.Toggle(adaptation.addVisualHelp, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            if (adaptation.addVisualHelp)
            {
                this.VisualHelpParams();
            }


            // With a space mouse, the "Direct Assistance" toggle is bound directly to goToNext.
            // Without one, the same label is bound to directAssistance, and goToNext moves inside
            // DirectAssistance. Example: with isUsingSpaceMouse true and goToNext true, "Go Next
            // Time" is shown; with isUsingSpaceMouse false, it is shown only when both
            // directAssistance and goToNext are true.
            if (adaptation.isUsingSpaceMouse)
            {
                GUILayout.Space(10);

                GUILayout.BeginHorizontal();

                GUILayout.Space(indentMargin);

                GUILayout.Label("Direct Assistance", GUILayout.Width(LabelWidth));
                adaptation.goToNext = EditorGUILayout.Toggle(adaptation.goToNext, GUILayout.MinWidth(75));

                GUILayout.EndHorizontal();

                if (adaptation.goToNext)
                {
                    GUILayout.BeginHorizontal();

                    GUILayout.Space(indentMargin);

                    GUILayout.Label("Go Next Time", GUILayout.Width(LabelWidth));
                    // Entered as a whole number through IntField; no range is enforced here.
                    adaptation.goNextThreshold = EditorGUILayout.IntField(adaptation.goNextThreshold, GUILayout.MinWidth(75));

                    GUILayout.EndHorizontal();
                }
            }
            else
            {

                GUILayout.Space(10);

                GUILayout.BeginHorizontal();

                GUILayout.Space(indentMargin);

                GUILayout.Label("Direct Assistance", GUILayout.Width(LabelWidth));
                adaptation.directAssistance = EditorGUILayout.Toggle(adaptation.directAssistance, GUILayout.MinWidth(75));

                GUILayout.EndHorizontal();

                if (adaptation.directAssistance)
                {
                    this.DirectAssistance();
                }

            }

            GUILayout.Space(10);

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Change Tolerance", GUILayout.Width(LabelWidth));
            adaptation.increaseTolerance = EditorGUILayout.Toggle(adaptation.increaseTolerance, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            if (adaptation.increaseTolerance)
            {
                this.ToleranceParams();
            }

            // The component is marked dirty only when some control changed, so the new values are
            // recorded for saving.
            if (EditorGUI.EndChangeCheck())
            {
                EditorUtility.SetDirty(adaptation);
            }
        }

        /// <summary>
        /// Draws the always-visible settings: the scenario, the head camera, the input source and
        /// its objects, and the two adaptation time thresholds.
        /// </summary>
        protected void StaticParams()
        {
            GUILayout.Label("Global parameters");

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Scenario", GUILayout.Width(LabelWidth));
            // Passing true allows scene objects to be picked; the field stays null while nothing
            // is assigned.
            adaptation.scenario = EditorGUILayout.ObjectField(adaptation.scenario, typeof(XdeAsbScenario), true, GUILayout.MinWidth(75)) as XdeAsbScenario;

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Head", GUILayout.Width(LabelWidth));
            adaptation.head = EditorGUILayout.ObjectField(adaptation.head, typeof(Camera), true, GUILayout.MinWidth(75)) as Camera;

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Use space mouse", GUILayout.Width(LabelWidth));
            adaptation.isUsingSpaceMouse = EditorGUILayout.Toggle(adaptation.isUsingSpaceMouse, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            // Shows only the input objects that match the chosen source: the velocity-based
            // manipulator for a space mouse, otherwise both hands and the grasp manipulator.
            // Objects assigned in the other branch are kept but not shown.
            if (adaptation.isUsingSpaceMouse)
            {
                GUILayout.BeginHorizontal();

                GUILayout.Space(indentMargin);

                GUILayout.Label("Space Mouse", GUILayout.Width(LabelWidth));
                adaptation.spaceMouseManipulator = EditorGUILayout.ObjectField(adaptation.spaceMouseManipulator, typeof(XdeVelocityBasedManipulator), true, GUILayout.MinWidth(75)) as XdeVelocityBasedManipulator;

                GUILayout.EndHorizontal();
            }
            else
            {
                GUILayout.BeginHorizontal();

                GUILayout.Space(indentMargin);

                GUILayout.Label("Right Hand", GUILayout.Width(LabelWidth));
                adaptation.rightHand = EditorGUILayout.ObjectField(adaptation.rightHand, typeof(GameObject), true, GUILayout.MinWidth(75)) as GameObject;

                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();

                GUILayout.Space(indentMargin);

                GUILayout.Label("Left Hand", GUILayout.Width(LabelWidth));
                adaptation.leftHand = EditorGUILayout.ObjectField(adaptation.leftHand, typeof(GameObject), true, GUILayout.MinWidth(75)) as GameObject;

                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();

                GUILayout.Space(indentMargin);

                GUILayout.Label("Grasp Manipulator", GUILayout.Width(LabelWidth));
                adaptation.graspManipulator = EditorGUILayout.ObjectField(adaptation.graspManipulator, typeof(XdeAsbOperatorGraspManipulator), true, GUILayout.MinWidth(75)) as XdeAsbOperatorGraspManipulator;

                GUILayout.EndHorizontal();
            }

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("First Adaptation Time(sec)", GUILayout.Width(LabelWidth));
            // Plain float fields in seconds; no minimum is enforced, so negative values can be
            // stored.
            adaptation.firstTaskTimeThreshold = EditorGUILayout.FloatField(adaptation.firstTaskTimeThreshold, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Second Adaptation Time(sec)", GUILayout.Width(LabelWidth));
            adaptation.secondTaskTimeThreshold = EditorGUILayout.FloatField(adaptation.secondTaskTimeThreshold, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

        }

        /// <summary>
        /// Draws the tolerance settings shown while increaseTolerance is on.
        /// </summary>
        protected void ToleranceParams()
        {
            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Distance Part Keypoint Threshold", GUILayout.Width(LabelWidth));
            adaptation.distancePartKeypointThreshold = EditorGUILayout.FloatField(adaptation.distancePartKeypointThreshold, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Time Close To Keypoint Threshold", GUILayout.Width(LabelWidth));
            adaptation.timeCloseToKeypointThreshold = EditorGUILayout.FloatField(adaptation.timeCloseToKeypointThreshold, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Tolerance Increase Percentage", GUILayout.Width(LabelWidth));
            // The slider keeps the value between 0 and 1; a typed value outside that range is
            // clamped to the nearest end, so 1.5 becomes 1.
            adaptation.toleranceIncreasePercentage = EditorGUILayout.Slider(adaptation.toleranceIncreasePercentage, 0, 1, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Angle Difference Threshold", GUILayout.Width(LabelWidth));
            adaptation.angleDifferenceThreshold = EditorGUILayout.FloatField(adaptation.angleDifferenceThreshold, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Max Angle Tolerance", GUILayout.Width(LabelWidth));
            // The slider clamps this value between 0 and 180, while Max Distance Tolerance below
            // has no bound.
            adaptation.maxAngleTolerance = EditorGUILayout.Slider(adaptation.maxAngleTolerance, 0, 180, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Max Distance Tolerance", GUILayout.Width(LabelWidth));
            adaptation.maxDistanceTolerance = EditorGUILayout.FloatField(adaptation.maxDistanceTolerance, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Draws the visual-assistance settings shown while addVisualHelp is on.
        /// </summary>
        protected void VisualHelpParams()
        {
            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Not Visible Time Threshold", GUILayout.Width(LabelWidth));
            adaptation.notVisibleTimeThreshold = EditorGUILayout.FloatField(adaptation.notVisibleTimeThreshold, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Visual help Start Level", GUILayout.Width(LabelWidth));
            // IntSlider limits the start level to the whole numbers 0 through 5.
            adaptation.startLevel = EditorGUILayout.IntSlider(adaptation.startLevel, 0, 5, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Draws the direct-assistance settings for the case without a space mouse. Its Go To Next
        /// toggle and Go Next Time field edit the same goToNext and goNextThreshold fields as the
        /// space-mouse branch of OnInspectorGUI.
        /// </summary>
        protected void DirectAssistance()
        {
            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Time To Detach Threshold", GUILayout.Width(LabelWidth));
            adaptation.timeToDetachThreshold = EditorGUILayout.FloatField(adaptation.timeToDetachThreshold, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Space(indentMargin);

            GUILayout.Label("Go To Next", GUILayout.Width(LabelWidth));
            adaptation.goToNext = EditorGUILayout.Toggle(adaptation.goToNext, GUILayout.MinWidth(75));

            GUILayout.EndHorizontal();

            // The threshold row appears only while goToNext is set; turning it off leaves
            // goNextThreshold unchanged.
            if (adaptation.goToNext)
            {
                GUILayout.BeginHorizontal();

                GUILayout.Space(indentMargin);

                GUILayout.Label("Go Next Time", GUILayout.Width(LabelWidth));
                adaptation.goNextThreshold = EditorGUILayout.IntField(adaptation.goNextThreshold, GUILayout.MinWidth(75));

                GUILayout.EndHorizontal();
            }
        }
    }
}
