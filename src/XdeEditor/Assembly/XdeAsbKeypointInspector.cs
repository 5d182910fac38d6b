/*
 * Draws the Unity inspector and scene-view handles for XdeAsbKeypoint components. OnEnable binds
 * the serialized properties by field name and caches the target. Each OnInspectorGUI pass runs
 * between serializedObject.Update and ApplyModifiedProperties and draws three sections in a fixed
 * order: validation target, then tolerances, then welding and alignment. Some fields change
 * through SerializedProperty objects, which reach the component only at ApplyModifiedProperties.
 * Others are written straight onto the cached keypoint and take effect at once, so both kinds of
 * edit happen in the same frame. OnSceneGUI reads the same keypoint fields to draw arcs and lines
 * around the keypoint's transform for its distance, angle, symmetry and collision-normal
 * tolerances.
 */
using System;
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    /// <summary>
    /// With several objects selected, edits made through the serialized properties reach every
    /// selected object. Fields written through the cached keypoint reach only the object held in
    /// target.
    /// </summary>
    [CustomEditor(typeof(XdeAsbKeypoint))]
    [CanEditMultipleObjects]
    public class XdeAsbKeypointInspector : Editor
    {
        // For the editor UI.
        protected SerializedProperty mainAxisProp;
        /// <summary>
        /// Each property below is bound in OnEnable by the exact serialized field name on
        /// XdeAsbKeypoint. If a field is renamed there, the matching string must change too, or
        /// FindProperty returns null for it.
        /// </summary>
        protected SerializedProperty distanceProp;
        protected SerializedProperty angleAxis1Prop;
        protected SerializedProperty angleAxis2Prop;
        protected SerializedProperty symAxis1Prop;
        protected SerializedProperty symAxis2Prop;
        protected SerializedProperty setParentFromHierarchyProp;
        protected SerializedProperty parentProp;
        protected SerializedProperty validationTargetProp;
        protected SerializedProperty jointPositionTargetProp;
        protected SerializedProperty jointVelocityTargetProp;
        protected SerializedProperty comparisonOperatorProp;
        protected SerializedProperty jointPositionToleranceProp;
        protected SerializedProperty jointVelocityToleranceProp;
        protected SerializedProperty monitoredRigidBodiesProp;
        protected SerializedProperty collisionNormalForceMagnitudeProp;
        protected SerializedProperty collisionImpactHappenedProp;
        protected SerializedProperty collisionNormalForceProp;
        protected SerializedProperty collisionAngleToleranceNormalForceProp;
        protected SerializedProperty collisionSymmetryToleranceNormalForceProp;


        /// <summary>
        /// Cached cast of target, set in OnEnable. Every drawing method dereferences it without a
        /// null check, so OnEnable must have run before any GUI pass.
        /// </summary>
        protected XdeAsbKeypoint keypoint;


        /// <summary>
        /// Option lists for the orientation and symmetry popups, chosen by main axis. The selected
        /// index is stored unchanged as the integer of orientationAlignment or symmetryAlignment,
        /// so each array's order must match the enum's order. Each list names its main axis first
        /// and the next axis in the cycle Forward, Up, Right second, which matches the axis labels
        /// used elsewhere.
        /// </summary>
        private string[] alignmentForwardUp = { "All axes", "Forward axis", "Up axis", "None" };
        private string[] alignmentUpRight = { "All axes", "Up axis", "Right axis", "None" };
        private string[] alignmentRightForward = { "All axes", "Right axis", "Forward axis", "None" };
        /// <summary>
        /// Joint-target alignment choices: index 0 is stored as PositionAlignment.XYZ and index 1
        /// as PositionAlignment.None.
        /// </summary>
        private string[] jointAlignments = { "Position or Rotation", "None" };
        /// <summary>
        /// The chosen index is written unchanged into the welding field, so this order must match
        /// the Welding enum.
        /// </summary>
        private string[] welding = { "Weld", "Unweld", "None" };

        /// <summary>
        /// LabelWidth is the pixel width of the left label column. indentMargin is the left gap
        /// before nested rows. Together they put value fields at 215 pixels from the left.
        /// </summary>
        protected const int LabelWidth = 200;
        protected const int indentMargin = 15;

        /// <summary>
        /// Runs when the inspector opens for a selection. It binds every property used later by the
        /// drawing methods.
        /// </summary>
        protected virtual void OnEnable()
        {
            mainAxisProp = serializedObject.FindProperty("mainAxis");
            distanceProp = serializedObject.FindProperty("distanceTolerance");
            angleAxis1Prop = serializedObject.FindProperty("angleToleranceAxis1");
            angleAxis2Prop = serializedObject.FindProperty("angleToleranceAxis2");
            symAxis1Prop = serializedObject.FindProperty("symmetryToleranceAxis1");
            symAxis2Prop = serializedObject.FindProperty("symmetryToleranceAxis2");
            setParentFromHierarchyProp = serializedObject.FindProperty("setParentFromHierarchy");
            parentProp = serializedObject.FindProperty("parent");
            validationTargetProp = serializedObject.FindProperty("validationTarget");
            jointPositionTargetProp = serializedObject.FindProperty("jointPositionTarget");
            jointVelocityTargetProp = serializedObject.FindProperty("jointVelocityTarget");
            jointPositionToleranceProp = serializedObject.FindProperty("jointPositionTolerance");
            jointVelocityToleranceProp = serializedObject.FindProperty("jointVelocityTolerance");
            comparisonOperatorProp = serializedObject.FindProperty("comparisonOperator");
            monitoredRigidBodiesProp = serializedObject.FindProperty("monitoredRigidBodies");
            collisionImpactHappenedProp = serializedObject.FindProperty("collisionImpactHappened");
            collisionNormalForceMagnitudeProp = serializedObject.FindProperty("collisionNormalForceMagnitude");
            collisionNormalForceProp = serializedObject.FindProperty("collisionNormalForce");
            collisionAngleToleranceNormalForceProp = serializedObject.FindProperty("collisionAngleToleranceNormalForce");
            collisionSymmetryToleranceNormalForceProp = serializedObject.FindProperty("collisionSymmetryToleranceNormalForce");

            // Under multi-object editing, target is only the first selected object.
            keypoint = target as XdeAsbKeypoint;

            // Outside play mode, opening the inspector calls RemovePartPreview with true.
            // OnDestroy makes the matching call with false.
            if (!Application.isPlaying)
                keypoint.RemovePartPreview(true);
        }

        /// <summary>
        /// Counterpart to OnEnable when the inspector closes. It is skipped in play mode like the
        /// OnEnable call.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (!Application.isPlaying)
                keypoint.RemovePartPreview(false);
        }

        


        /// <summary>
        /// Update must come first so the properties hold the component's current values.
        /// UpdateValidationTarget runs before the other two sections because they branch on
        /// keypoint.validationTarget, which it writes directly when the choice changes. That way
        /// the new target's rows appear in the same pass instead of one repaint later.
        /// </summary>
        public override void OnInspectorGUI()
        {
            serializedObject.Update();

            UpdateValidationTarget();

            UpdateTolerance();

            UpdateWeldingAndAlignment();

            // For display the tolerance
            keypoint.SetShowPreview(GUILayout.Toggle(keypoint.showPreview, "Show preview"));

            // Update the inspector
            if (GUI.changed && !Application.isPlaying)
                EditorUtility.SetDirty(keypoint);
            // SetDirty above covers the direct writes to keypoint, which are outside the
            // serialized path, so they are saved in edit mode. This call then writes all property
            // edits from this pass back to the component.
            serializedObject.ApplyModifiedProperties();
        }



        /// <summary>
        /// Draws the parent rows for welding. It is called only from UpdateWeldingAndAlignment,
        /// when welding is Weld and the target is not Joint. The branch tests the component field
        /// setParentFromHierarchy, not its property. A toggle change made at the bottom of this
        /// method therefore switches the layout only on the next pass, after
        /// ApplyModifiedProperties.
        /// </summary>
        protected void UpdateParentRigidBody()
        {
            if (keypoint.setParentFromHierarchy)
            {
                // In edit mode the parent is recomputed from the hierarchy on every GUI pass while
                // this mode is on. The row below then shows the result read-only.
                if (!Application.isPlaying)
                    keypoint.SetParentFromHierarchy();

                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label("Welding on parent ", GUILayout.Width(LabelWidth));
                // With no parent found, a fallback label is shown instead of a name, so the row
                // never dereferences a null parent.
                if (keypoint.parent != null)
                    GUILayout.Label(keypoint.parent.name, GUILayout.Width(LabelWidth));
                else
                    GUILayout.Label("Welding on void (no parent found)", GUILayout.Width(LabelWidth));
                GUILayout.EndHorizontal();              
            }
            else
            {
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label("Welding on rigid body ", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(parentProp, GUIContent.none, true, GUILayout.MinWidth(100));

                GUILayout.EndHorizontal();                
            }

            // The 30-pixel gap plus the 185-pixel label also totals 215 pixels, the same as
            // indentMargin plus LabelWidth. This keeps the toggle aligned with the other value
            // fields.
            GUILayout.BeginHorizontal();
            GUILayout.Space(30f);
            GUILayout.Label("Set parent from hierarchy", GUILayout.Width(185));
            EditorGUILayout.PropertyField(setParentFromHierarchyProp, GUIContent.none, true, GUILayout.MinWidth(100));
            GUILayout.EndHorizontal();
        }



        /// <summary>
        /// Draws tolerance rows chosen by validation target, in three separate tests. Joint shows
        /// metric, operator and joint targets. Collision and CollisionAny show the monitored bodies
        /// list. Only Collision adds the normal-force rows. Position, Collision and CollisionAny
        /// all show the main axis with per-axis angle and symmetry tolerances.
        /// </summary>
        protected void UpdateTolerance()
        {
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Joint)
            {                
                GUILayout.Label("Joint targets and tolerances");
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label("Joint evaluated metric", GUILayout.Width(LabelWidth));
                // The metric is written straight to the component rather than through a property.
                // The branch just below therefore sees a new choice in the same pass.
                keypoint.jointEvaluatedMetric = (XdeAsbKeypoint.JointEvaluatedMetric)EditorGUILayout.EnumPopup(keypoint.jointEvaluatedMetric);
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label("Comparison operator ", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(comparisonOperatorProp, GUIContent.none, true, GUILayout.MinWidth(100));
                GUILayout.EndHorizontal();
                // Position shows only the position pair and Velocity only the velocity pair. Any
                // other metric value falls to the last branch, which shows both pairs.
                if (keypoint.jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.Position)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indentMargin);
                    GUILayout.Label("Joint position to reach", GUILayout.Width(LabelWidth));                    
                    EditorGUILayout.PropertyField(jointPositionTargetProp, GUIContent.none, true, GUILayout.MinWidth(100));
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indentMargin);
                    GUILayout.Label("Joint position tolerance", GUILayout.Width(LabelWidth));
                    EditorGUILayout.PropertyField(jointPositionToleranceProp, GUIContent.none, true, GUILayout.MinWidth(100));
                    GUILayout.EndHorizontal();                    
                }
                else if(keypoint.jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.Velocity)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indentMargin);
                    GUILayout.Label("Joint velocity to reach", GUILayout.Width(LabelWidth));
                    EditorGUILayout.PropertyField(jointVelocityTargetProp, GUIContent.none, true, GUILayout.MinWidth(100));
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indentMargin);
                    GUILayout.Label("Joint velocity tolerance", GUILayout.Width(LabelWidth));
                    EditorGUILayout.PropertyField(jointVelocityToleranceProp, GUIContent.none, true, GUILayout.MinWidth(100));
                    GUILayout.EndHorizontal();
                }
                else
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indentMargin);
                    GUILayout.Label("Joint position to reach", GUILayout.Width(LabelWidth));
                    EditorGUILayout.PropertyField(jointPositionTargetProp, GUIContent.none, true, GUILayout.MinWidth(100));
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indentMargin);
                    GUILayout.Label("Joint position tolerance", GUILayout.Width(LabelWidth));
                    EditorGUILayout.PropertyField(jointPositionToleranceProp, GUIContent.none, true, GUILayout.MinWidth(100));
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indentMargin);
                    GUILayout.Label("Joint velocity to reach", GUILayout.Width(LabelWidth));
                    EditorGUILayout.PropertyField(jointVelocityTargetProp, GUIContent.none, true, GUILayout.MinWidth(100));
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indentMargin);
                    GUILayout.Label("Joint velocity tolerance", GUILayout.Width(LabelWidth));
                    EditorGUILayout.PropertyField(jointVelocityToleranceProp, GUIContent.none, true, GUILayout.MinWidth(100));
                    GUILayout.EndHorizontal();
                }

                // Called on every GUI pass while the target is Joint, not only when a value
                // changes.
                keypoint.UpdatePartPreview(); // Only preview.
            }
            else if(keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Collision || keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.CollisionAny)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                // CheckCollisionRules runs only when the list was edited in this pass.
                // SetCollisionGroupsMonitor runs on every pass for collision targets.
                EditorGUI.BeginChangeCheck();
                EditorGUILayout.PropertyField(monitoredRigidBodiesProp, new GUIContent("Monitored rigid bodies"), true, GUILayout.MinWidth(100));
                if (EditorGUI.EndChangeCheck())
                    keypoint.CheckCollisionRules();
                keypoint.SetCollisionGroupsMonitor();
                GUILayout.EndHorizontal();
            }
                       


            // This test is separate from the one above, so Collision gets the monitored list
            // followed by these rows. CollisionAny gets the list only.
            if(keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Collision)
            {
                GUILayout.Label("Collision tolerance", GUILayout.Width(LabelWidth));
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label("Only when impact happened", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(collisionImpactHappenedProp, GUIContent.none, true, GUILayout.MinWidth(100));
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label("Normal Force", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(collisionNormalForceProp, GUIContent.none, true, GUILayout.MinWidth(100));
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label("Normal force angle tolerance", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(collisionAngleToleranceNormalForceProp, GUIContent.none, true, GUILayout.MinWidth(100));
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label("Normal force symmetry tolerance", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(collisionSymmetryToleranceNormalForceProp, GUIContent.none, true, GUILayout.MinWidth(100));
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label("Normal force magnitude to exceed", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(collisionNormalForceMagnitudeProp, GUIContent.none, true, GUILayout.MinWidth(100));
                GUILayout.EndHorizontal();
            }

            // Only Position adds the distance row below, so the heading names orientation alone
            // for the two collision targets.
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Position || keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Collision || keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.CollisionAny)
            {
                if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Position)
                    GUILayout.Label("Position/Orientation Tolerance");
                else
                    GUILayout.Label("Orientation Tolerance");

                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label("Main axis", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(mainAxisProp, GUIContent.none, true, GUILayout.MinWidth(100));
                // The main axis is read from the property right after its field is drawn. A
                // just-changed axis therefore relabels the rows below in this same pass, before
                // ApplyModifiedProperties.
                XdeAsbKeypoint.MainAxis newValue = (XdeAsbKeypoint.MainAxis)mainAxisProp.intValue;
                GUILayout.EndHorizontal();

                if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Position)
                {
                    //Manage distance
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indentMargin);
                    GUILayout.Label("Distance tolerance", GUILayout.Width(LabelWidth));
                    EditorGUILayout.PropertyField(distanceProp, GUIContent.none, true, GUILayout.MinWidth(100));
                    GUILayout.EndHorizontal();
                }

                String axis1label;
                String axis2label;
                // The second axis is the next one in the cycle Forward, Up, Right: Forward pairs
                // with Up, Right with Forward, and Up with Right. OnSceneGUI draws its second axis
                // with the same pairing. Any other enum value gets the generic labels.
                switch (newValue)
                {
                    case XdeAsbKeypoint.MainAxis.Forward:
                        axis1label = "Forward";
                        axis2label = "Up";
                        break;
                    case XdeAsbKeypoint.MainAxis.Right:
                        axis1label = "Right";
                        axis2label = "Forward";
                        break;
                    case XdeAsbKeypoint.MainAxis.Up:
                        axis1label = "Up";
                        axis2label = "Right";
                        break;
                    default:
                        axis1label = "Axis 1";
                        axis2label = "Axis 2";
                        break;
                }

                //Manage angle
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label(axis1label + " axis angle tolerance", GUILayout.Width(LabelWidth));                              
                EditorGUILayout.PropertyField(angleAxis1Prop, GUIContent.none, true, GUILayout.MinWidth(100));
                GUILayout.EndHorizontal();

                //Manage symmetry angle
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label(axis1label + " axis symmetry tolerance", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(symAxis1Prop, GUIContent.none, true, GUILayout.MinWidth(100));
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label(axis2label + " axis angle tolerance", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(angleAxis2Prop, GUIContent.none, true, GUILayout.MinWidth(100));
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                GUILayout.Label(axis2label + " axis symmetry tolerance", GUILayout.Width(LabelWidth));
                EditorGUILayout.PropertyField(symAxis2Prop, GUIContent.none, true, GUILayout.MinWidth(100));
                GUILayout.EndHorizontal();
            }
        }



        /// <summary>
        /// Draws the welding popup first. For a Joint target it then shows a two-choice alignment
        /// row and returns. Otherwise it goes on to the parent rows when welding, then position
        /// alignment, orientation alignment and, when it applies, one symmetry popup. Each of the
        /// three symmetry cases ends the method once drawn.
        /// </summary>
        protected void UpdateWeldingAndAlignment()
        {
            GUILayout.Label("Welding and alignment");
            GUILayout.BeginHorizontal();
            GUILayout.Space(indentMargin);
            EditorGUILayout.LabelField("Welding ", GUILayout.Width(LabelWidth));
            EditorGUI.BeginChangeCheck();
            // The popup shows the component's current welding value. A new index goes into the
            // property only when the change check fires, and the component sees it at
            // ApplyModifiedProperties.
            int weldingIndex = EditorGUILayout.Popup(
                (int)keypoint.welding, welding, GUILayout.ExpandWidth(true));
            if (EditorGUI.EndChangeCheck())
                serializedObject.FindProperty("welding").intValue = weldingIndex;
            GUILayout.EndHorizontal();


            // Read from the property, so a main axis changed in UpdateTolerance earlier in this
            // pass already picks the popup options below.
            XdeAsbKeypoint.MainAxis mainAxisValue = (XdeAsbKeypoint.MainAxis)mainAxisProp.intValue; 

            int popupSelectedItem;
            // Any positionAlignment other than XYZ maps to the None entry. The result is written
            // back on every pass, so once this branch draws, a value such as XY is stored as None.
            // The return skips all parent, orientation and symmetry rows for joints.
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Joint)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Space(indentMargin);
                EditorGUILayout.LabelField("Alignment on joint target ", GUILayout.Width(LabelWidth));
                popupSelectedItem = 0;

                if (keypoint.positionAlignment == XdeAsbKeypoint.PositionAlignment.XYZ)
                    popupSelectedItem = EditorGUILayout.Popup(0, jointAlignments, GUILayout.ExpandWidth(true));
                else
                    popupSelectedItem = EditorGUILayout.Popup(1, jointAlignments, GUILayout.ExpandWidth(true));


                if (popupSelectedItem == 0)
                    serializedObject.FindProperty("positionAlignment").intValue = (int)XdeAsbKeypoint.PositionAlignment.XYZ;
                else //In = "None"
                    serializedObject.FindProperty("positionAlignment").intValue = (int)XdeAsbKeypoint.PositionAlignment.None;
                GUILayout.EndHorizontal();

                return;
            }

            // Parent rows appear only for Weld. Unweld and None show no parent.
            if (keypoint.welding == XdeAsbKeypoint.Welding.Weld)
                UpdateParentRigidBody();


            //Manage position alignment
            keypoint.ConvertAlignment();
            // Position alignment is edited as a full enum popup on the component. The tooltip
            // lists what each enum value means for the part's position.
            GUIContent popupTip = new GUIContent("Position alignment ",
                        "Alignment of the XdeAsbPart position on the XdeAsbKeypoint position." +
                        "\nXYZ => the XdeAsbPart position is changed to match the XdeAsbKeypoint position." +
                        "\nXY, XZ, or YZ => Only the two selected dimensions are changed to match the XdeAsbKeypoint local position. The unselected dimension remains at the position proposed by the user." +
                        "\nX, Y, or Z => Only the selected dimension is changed to match the XdeAsbKeypoint local position. The two unselected dimensions remain at the position proposed by the user." +
                        "\nNone => The position of the XdeAsbPart remain at the position proposed by the user.");
            GUILayout.BeginHorizontal();
            GUILayout.Space(indentMargin);
            GUILayout.Label(popupTip, GUILayout.Width(LabelWidth));
            // Written directly to the component, so it does not wait for ApplyModifiedProperties.
            keypoint.positionAlignment = (XdeAsbKeypoint.PositionAlignment)EditorGUILayout.EnumPopup(keypoint.positionAlignment);
            GUILayout.EndHorizontal();


            //Manage orientation alignment
            popupTip = new GUIContent("Orientation alignment ",
                        "Alignment of the XdeAsbPart main axes directions on the XdeAsbKeypoint main axes directions." +
                        "\nAll Axes => the XdeAsbPart main axes directions are changed to match the XdeAsbKeypoint main axes directions." +
                        "\nRight, Up or Forward axis => Only the selected axis is adjusted to match the XdeAsbKeypoint axis direction. The unselected axis remains in the direction proposed by the user." +
                        "\nNone => The main axes directions of the XdeAsbPart remain in the directions proposed by the user.");
            GUILayout.BeginHorizontal();
            GUILayout.Space(indentMargin);
            EditorGUILayout.LabelField(popupTip, GUILayout.Width(LabelWidth));

            EditorGUI.BeginChangeCheck();
            // The index starts from the component value. If the main axis is none of the three
            // cases, no popup is drawn, the change check stays false and nothing is written.
            int orientationIndex = (int)keypoint.orientationAlignment;
            switch(mainAxisValue)
            {
                case XdeAsbKeypoint.MainAxis.Forward:
                    orientationIndex = EditorGUILayout.Popup(
                    orientationIndex, alignmentForwardUp, GUILayout.ExpandWidth(true));
                    break;
                case XdeAsbKeypoint.MainAxis.Right:
                    orientationIndex = EditorGUILayout.Popup(
                    orientationIndex, alignmentRightForward, GUILayout.ExpandWidth(true));
                    break;
                case XdeAsbKeypoint.MainAxis.Up:
                    orientationIndex = EditorGUILayout.Popup(
                    orientationIndex, alignmentUpRight, GUILayout.ExpandWidth(true));
                    break;
            }
            // The property is written only on a real change. An unchanged popup therefore never
            // overwrites orientationAlignment.
            if (EditorGUI.EndChangeCheck())
                serializedObject.FindProperty("orientationAlignment").intValue = orientationIndex;
            
            GUILayout.EndHorizontal();



            //Manage symmetry
            String axis1label;
            String axis2label;
            // Same pairing as in UpdateTolerance, with " axis" already added because these strings
            // go straight into popups.
            switch (mainAxisValue)
            {
                case XdeAsbKeypoint.MainAxis.Forward:
                    axis1label = "Forward axis";
                    axis2label = "Up axis";
                    break;
                case XdeAsbKeypoint.MainAxis.Right:
                    axis1label = "Right axis";
                    axis2label = "Forward axis";
                    break;
                case XdeAsbKeypoint.MainAxis.Up:
                    axis1label = "Up axis";
                    axis2label = "Right axis";
                    break;
                default:
                    axis1label = "Axis 1";
                    axis2label = "Axis 2";
                    break;
            }

            // Symmetry rows appear only when orientation is aligned and at least one axis has
            // symmetry tolerance. At most one of the three cases below draws, each ending the
            // method, and some combinations draw none. For example, symmetry on axis 1 only with
            // orientation on OrientationAxis2 matches no case.
            if (keypoint.orientationAlignment != XdeAsbKeypoint.OrientationAlignment.None)
            {
                if (keypoint.symmetryToleranceAxis1 || keypoint.symmetryToleranceAxis2)
                {
                    popupTip = new GUIContent("Symmetry alignment ",
                        "Alignment of the XdeAsbPart main axes sense on the XdeAsbKeypoint main axes sense." +
                        "\nAll Axes => the XdeAsbPart main axes senses are changed to match the XdeAsbKeypoint main axes senses." +
                        "\nRight, Up or Forward axis => Only the selected axis is adjusted to match the XdeAsbKeypoint axis sense. The unselected axis remains in the sense proposed by the user." +
                        "\nNone => The main axes senses of the XdeAsbPart remain in the senses proposed by the user.");

                    // Axis-1 case. It matches when only axis 1 is symmetric and orientation is not
                    // OrientationAxis2, or when axis 1 is symmetric and orientation is
                    // OrientationAxis1. Example: both symmetric with orientation OrientationAxis1
                    // matches the second clause. Only axis 1 symmetric with orientation All
                    // matches the first clause.
                    if ((keypoint.symmetryToleranceAxis1 && !keypoint.symmetryToleranceAxis2) && keypoint.orientationAlignment != XdeAsbKeypoint.OrientationAlignment.OrientationAxis2 ||
                       (keypoint.symmetryToleranceAxis1 && keypoint.orientationAlignment == XdeAsbKeypoint.OrientationAlignment.OrientationAxis1))
                    {
                            
                        GUILayout.BeginHorizontal();
                        GUILayout.Space(indentMargin);
                        EditorGUILayout.LabelField(popupTip, GUILayout.Width(LabelWidth));

                        int choice;
                        // Both OrientationAxis1 and All show as the axis entry. Picking that entry
                        // keeps All if already set, and otherwise stores OrientationAxis1. Picking
                        // None stores None. These writes go straight to the component on every
                        // pass, not through the property.
                        if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.OrientationAxis1 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.All)
                            choice = 0;
                        else
                            choice = 1;

                        choice = EditorGUILayout.Popup(choice, new String[] { axis1label, "None" }, GUILayout.ExpandWidth(true));

                        if ((choice == 0) && keypoint.symmetryAlignment != XdeAsbKeypoint.OrientationAlignment.All)
                            keypoint.symmetryAlignment = XdeAsbKeypoint.OrientationAlignment.OrientationAxis1;
                        else if (choice == 1)
                            keypoint.symmetryAlignment = XdeAsbKeypoint.OrientationAlignment.None;
                            
                        GUILayout.EndHorizontal();
                        return;
                    }

                    // Mirror of the axis-1 case for axis 2. Example: both axes symmetric with
                    // orientation OrientationAxis2 lands here. Both symmetric with orientation All
                    // skips this and the axis-1 case and reaches the full popup below.
                    if ((!keypoint.symmetryToleranceAxis1 && keypoint.symmetryToleranceAxis2) && keypoint.orientationAlignment != XdeAsbKeypoint.OrientationAlignment.OrientationAxis1 ||
                       (keypoint.symmetryToleranceAxis2 && keypoint.orientationAlignment == XdeAsbKeypoint.OrientationAlignment.OrientationAxis2))
                    {
                        GUILayout.BeginHorizontal();
                        GUILayout.Space(indentMargin);
                        EditorGUILayout.LabelField(popupTip, GUILayout.Width(LabelWidth));

                        int choice;
                        if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.OrientationAxis2 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.All)
                            choice = 0;
                        else
                            choice = 1;

                        choice = EditorGUILayout.Popup(choice, new String[] { axis2label, "None" }, GUILayout.ExpandWidth(true));

                        if (choice == 0 && keypoint.symmetryAlignment != XdeAsbKeypoint.OrientationAlignment.All)
                            keypoint.symmetryAlignment = XdeAsbKeypoint.OrientationAlignment.OrientationAxis2;
                        else if (choice == 1)
                            keypoint.symmetryAlignment = XdeAsbKeypoint.OrientationAlignment.None;
                            
                        GUILayout.EndHorizontal();
                        return;
                    }

                    // With both axes symmetric and all axes aligned, the full four-choice list is
                    // shown. It uses the same arrays as the orientation popup, so the stored index
                    // means the same enum values.
                    if ((keypoint.symmetryToleranceAxis1 && keypoint.symmetryToleranceAxis2 && keypoint.orientationAlignment == XdeAsbKeypoint.OrientationAlignment.All))
                    {
                        GUILayout.BeginHorizontal();
                        GUILayout.Space(indentMargin);
                        EditorGUILayout.LabelField(popupTip, GUILayout.Width(LabelWidth));

                        EditorGUI.BeginChangeCheck();
                        // The index starts from the component value and is stored only on change.
                        // An unknown main axis draws no popup.
                        int symmetryIndex = (int)keypoint.symmetryAlignment;
                        switch (mainAxisValue)
                        {
                            case XdeAsbKeypoint.MainAxis.Forward:
                                symmetryIndex = EditorGUILayout.Popup(
                                symmetryIndex, alignmentForwardUp, GUILayout.ExpandWidth(true));
                                break;
                            case XdeAsbKeypoint.MainAxis.Right:
                                symmetryIndex = EditorGUILayout.Popup(
                                symmetryIndex, alignmentRightForward, GUILayout.ExpandWidth(true));
                                break;
                            case XdeAsbKeypoint.MainAxis.Up:
                                symmetryIndex = EditorGUILayout.Popup(
                                symmetryIndex, alignmentUpRight, GUILayout.ExpandWidth(true));
                                break;
                        }
                        if (EditorGUI.EndChangeCheck())
                            serializedObject.FindProperty("symmetryAlignment").intValue = symmetryIndex;

                        GUILayout.EndHorizontal();
                    }
                }
            }               
        }



        /// <summary>
        /// Compares the integer before and after the field is drawn to detect a new choice. On a
        /// change it writes the new target straight onto the component, so UpdateTolerance and
        /// UpdateWeldingAndAlignment branch on it in this pass. It then calls
        /// RemovePartPreview(true), RemoveCollisionGroupsMonitor and CheckCollisionRules, in that
        /// order, after the write.
        /// </summary>
        protected void UpdateValidationTarget()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Validation target", GUILayout.Width(LabelWidth));
            int previousValue = validationTargetProp.intValue;
            EditorGUILayout.PropertyField(validationTargetProp, GUIContent.none, true, GUILayout.MinWidth(100));
            GUILayout.EndHorizontal();
            if (previousValue != validationTargetProp.intValue)
            {
                keypoint.validationTarget = (XdeAsbKeypoint.ValidationTarget)validationTargetProp.intValue;
                keypoint.RemovePartPreview(true);
                keypoint.RemoveCollisionGroupsMonitor();
                keypoint.CheckCollisionRules();
            }
        }




        // Draw handle for the keypoint orientation in the scene view
        public virtual void OnSceneGUI()
        {
            // Joint targets draw nothing in the scene. Every other target draws both axis
            // tolerances, plus the distance circle for Position and the normal-force cone for
            // Collision.
            if (target == null)
                return;

            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Joint)//no display
                return;

            // The handle size scales with distance from the scene camera, so arcs and lines keep a
            // steady on-screen size. Distance is the exception: it uses its own world-space
            // radius.
            Vector3 position = keypoint.transform.position;
            float size = HandleUtility.GetHandleSize(position);
            // Arcs are oriented from the camera's forward direction so that they face the viewer.
            Vector3 camForward = SceneView.currentDrawingSceneView.camera.transform.forward;

            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Position)
            {
                //Draw circle sector for distance
                int numOfSector = 24;
                // With 24 sectors each arc spans 360 / 24 = 15 degrees. Alternating black and
                // white gives 12 of each around a circle of radius distanceTolerance, in the plane
                // facing the camera.
                float tharea = 360f / numOfSector;
                for (int i = 0; i < numOfSector; i++)
                {
                    if (i % 2 == 0)
                        Handles.color = new Color(0, 0, 0);
                    else
                        Handles.color = new Color(1, 1, 1);

                    // The start direction is perpendicular to both the view direction and world
                    // up. It is then turned by i times 15 degrees around the view axis to place
                    // sector i.
                    Vector3 angleStart = Vector3.Cross(camForward, Vector3.up);
                    angleStart = Quaternion.AngleAxis(i * tharea, camForward) * angleStart;

                    Handles.DrawWireArc(position, camForward, angleStart, tharea, keypoint.distanceTolerance);
                }
            }


            Vector3 orientation;
            Vector3 lineStart;
            // first axis
            switch (keypoint.mainAxis)
            {
                // Colours follow the usual axis convention: blue for forward, red for right, green
                // for up. Up and any other main-axis value share the default branch.
                case XdeAsbKeypoint.MainAxis.Forward:
                    Handles.color = new Color(0f, 0f, 1f);
                    orientation = keypoint.transform.forward;
                    break;
                case XdeAsbKeypoint.MainAxis.Right:
                    Handles.color = new Color(1f, 0f, 0f);
                    orientation = keypoint.transform.right;
                    break;
                default:
                    Handles.color = new Color(0f, 1f, 0f);
                    orientation = keypoint.transform.up;
                    break;
            }

            // The inner cross product is perpendicular to the view and the axis. Crossing again
            // with the axis gives a rotation axis perpendicular to the axis being drawn. Sweeping
            // around it keeps the arc in a plane that holds the axis and a direction across the
            // view, so the cone outline faces the camera as far as the axis allows.
            lineStart = Vector3.Cross(Vector3.Cross(camForward, orientation), orientation);
            // The axis is first turned by +tolerance, and the arc then sweeps -2 × tolerance.
            // Example: a tolerance of 30 degrees draws a 60-degree arc from +30 to -30 around the
            // axis.
            orientation = Quaternion.AngleAxis(keypoint.angleToleranceAxis1, lineStart) * orientation;
            Handles.DrawWireArc(position, lineStart, orientation, -keypoint.angleToleranceAxis1 * 2, size);
            // At 180 degrees or more the arc is already a full circle, so no boundary lines are
            // drawn. For symmetric tolerance, a line through the centre is drawn only below 90
            // degrees. Below that limit the cones around the axis and its opposite stay apart.
            if (keypoint.angleToleranceAxis1 < 180)
            {
                if (keypoint.symmetryToleranceAxis1)
                {
                    if (keypoint.angleToleranceAxis1 < 90)
                        Handles.DrawLine(position + orientation * size, position - orientation * size);
                }
                else
                    Handles.DrawLine(position + orientation * size, position);


                // Turns the boundary from +tolerance to -tolerance so the second edge line is
                // drawn.
                orientation = Quaternion.AngleAxis(-keypoint.angleToleranceAxis1 * 2, lineStart) * orientation;
                if (keypoint.symmetryToleranceAxis1)
                {
                    if (keypoint.angleToleranceAxis1 < 90)
                        Handles.DrawLine(position + orientation * size, position - orientation * size);
                }
                else
                    Handles.DrawLine(position + orientation * size, position);

                if (keypoint.symmetryToleranceAxis1)
                {
                    // Turning the -tolerance edge by 180 degrees gives 180 - tolerance. An arc of
                    // +2 × tolerance then spans to 180 + tolerance, outlining the cone around the
                    // opposite direction.
                    orientation = Quaternion.AngleAxis(180, lineStart) * orientation;
                    Handles.DrawWireArc(position, lineStart, orientation, keypoint.angleToleranceAxis1 * 2, size);
                }
            }

            // Collision
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Collision)
            {
                Handles.color = Color.yellow;

                // collisionNormalForce is taken in the keypoint's local frame and turned into
                // world space by the transform's rotation. The arrow and cone use 1.5 times the
                // handle size so they stand apart from the axis arcs.
                Handles.ArrowHandleCap(0, position, keypoint.transform.rotation * Quaternion.LookRotation(keypoint.collisionNormalForce), 1.5f * size, EventType.Repaint);
                float angleTolerance = keypoint.collisionAngleToleranceNormalForce;
                // The same edge-and-arc construction as the axis tolerances, using the collision
                // angle and symmetry settings. It is drawn at the larger radius.
                Vector3 normal = keypoint.transform.rotation * keypoint.collisionNormalForce.normalized;
                Vector3 normalRotation = Vector3.Cross(Vector3.Cross(camForward, normal), normal);
                normal = Quaternion.AngleAxis(angleTolerance, normalRotation) * normal;
                // Example: an angle tolerance of 45 draws a 90-degree arc centred on the normal.
                // Because 45 is below 90, with symmetry set both edge lines extend through the
                // centre.
                Handles.DrawWireArc(position, normalRotation, normal, -angleTolerance * 2, 1.5f * size);
                if (angleTolerance < 180)
                {
                    bool symmetry = keypoint.collisionSymmetryToleranceNormalForce;
                    if (symmetry)
                    {
                        if (angleTolerance < 90)
                            Handles.DrawLine(position + normal * 1.5f * size, position - normal * 1.5f * size);
                    }
                    else
                        Handles.DrawLine(position + normal * 1.5f * size, position);


                    normal = Quaternion.AngleAxis(-angleTolerance * 2, normalRotation) * normal;
                    if (symmetry)
                    {
                        if (angleTolerance < 90)
                            Handles.DrawLine(position + normal * 1.5f * size, position - normal * 1.5f * size);
                    }
                    else
                        Handles.DrawLine(position + normal * 1.5f * size, position);

                    if (symmetry)
                    {
                        normal = Quaternion.AngleAxis(180, normalRotation) * normal;
                        Handles.DrawWireArc(position, normalRotation, normal, angleTolerance * 2, 1.5f * size);
                    }
                }
            }

            // second axis
            switch (keypoint.mainAxis)
            {
                // The second axis is the next one in the cycle after the main axis and matches the
                // labels in the inspector. Its colour follows the same axis convention as the
                // first.
                case XdeAsbKeypoint.MainAxis.Forward:
                    Handles.color = new Color(0f, 1f, 0f, 1f);
                    orientation = keypoint.transform.up;
                    break;
                case XdeAsbKeypoint.MainAxis.Right:
                    Handles.color = new Color(0f, 0f, 1f, 1f);
                    orientation = keypoint.transform.forward;
                    break;
                default:
                    Handles.color = new Color(1f, 0f, 0f, 1f);
                    orientation = keypoint.transform.right;
                    break;
            }

            // Same construction as the first axis, using angleToleranceAxis2 and
            // symmetryToleranceAxis2 with the same 180-degree and 90-degree limits.
            lineStart = Vector3.Cross(Vector3.Cross(camForward, orientation), orientation);
            orientation = Quaternion.AngleAxis(keypoint.angleToleranceAxis2, lineStart) * orientation;
            Handles.DrawWireArc(position, lineStart, orientation, -keypoint.angleToleranceAxis2 * 2, size);
            if (keypoint.angleToleranceAxis2 < 180)
            {
                if (keypoint.symmetryToleranceAxis2)
                {
                    if (keypoint.angleToleranceAxis2 < 90)
                        Handles.DrawLine(position + orientation * size, position - orientation * size);
                }
                else
                    Handles.DrawLine(position + orientation * size, position);


                // Moves from the +tolerance edge to the -tolerance edge for the second boundary
                // line.
                orientation = Quaternion.AngleAxis(-keypoint.angleToleranceAxis2 * 2, lineStart) * orientation;
                if (keypoint.symmetryToleranceAxis2)
                {
                    if (keypoint.angleToleranceAxis2 < 90)
                        Handles.DrawLine(position + orientation * size, position - orientation * size);
                }
                else
                    Handles.DrawLine(position + orientation * size, position);

                if (keypoint.symmetryToleranceAxis2)
                {
                    // Mirrors the cone around the opposite direction of the second axis, as done
                    // for the first axis.
                    orientation = Quaternion.AngleAxis(180, lineStart) * orientation;
                    Handles.DrawWireArc(position, lineStart, orientation, keypoint.angleToleranceAxis2 * 2, size);
                }
            }
        }
    }
}
