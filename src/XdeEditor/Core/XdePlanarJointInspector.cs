/*
 * Inspector and scene view for XdePlanarJoint, with multi-object editing. The inspector adds
 * damping and dry-friction controls after the default fields. It reads the current values from the
 * primary target, hides each value field when its toggle is off, and then copies every changed
 * value to all selected joints with undo support. A deprecated scalar linear damping is shown only
 * while it is nonzero, together with a warning. In edit mode the scene view draws an arrow and two
 * discs along the joint normal and a dotted square in the plane.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core
{
	[CustomEditor(typeof(RalmeTor.Core.XdePlanarJoint))]
	[CanEditMultipleObjects]
	public class XdePlanarJointInspector : Editor
	{
		public override void OnInspectorGUI()
		{
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

			DrawDefaultInspector();

            XdePlanarJoint joint = target as XdePlanarJoint;

            // All current values shown here come from the primary target only, even when several
            // joints are selected.
            bool hasDamping = EditorGUILayout.Toggle(new GUIContent("Use Damping"), joint.useDamping);

            // When damping is off, the stored value passes through unchanged, so the comparisons
            // below see no change and write nothing.
            Vector2 linearDamping = hasDamping ? 
                EditorGUILayout.Vector2Field(new GUIContent("  Linear Damping", "Damping coefficient ( Nm/(ms-1) )"), joint.linearDamping): joint.linearDamping;


            float oldLinearDamping = joint.oldLinearDamping;

            // Do not remove simple test: if (oldLinearDamping != 0) is not the same thing as if (oldLinearDamping > 0)
            if (oldLinearDamping != 0)
            {

                // Shown only while the deprecated value is nonzero. Once the user sets it to 0,
                // the field and the warning disappear on the next repaint.
                oldLinearDamping = hasDamping ?
                    EditorGUILayout.FloatField(new GUIContent("  Old Linear Damping", "Deprecated"), joint.oldLinearDamping) : oldLinearDamping;

                EditorGUILayout.HelpBox("Please specify the damping for each axis, then set the old linear damping value to 0.", MessageType.Warning);

            }

            float angularDamping = hasDamping ?
                EditorGUILayout.FloatField(new GUIContent("  Angular Damping", "Damping coefficient ( Nm/(ms-1) )"), joint.angularDamping): joint.angularDamping;

            bool hasFriction = EditorGUILayout.Toggle(new GUIContent("Use Dry Friction"), joint.useDryFriction);

            Vector2 linearFriction = hasFriction ?
                EditorGUILayout.Vector2Field(new GUIContent("  Linear Friction", "Friction coefficient (N)"), joint.linearFriction): joint.linearFriction;

            float angularFriction = hasFriction ?
                EditorGUILayout.FloatField(new GUIContent("  Angular Friction", "Friction coefficient (Nm)"), joint.angularFriction): joint.angularFriction;
			
            // GUI.changed is also set by edits made in the default inspector above. Each block
            // below therefore compares against the primary target and writes only the fields that
            // actually differ.
            if (GUI.changed)
			{
                // Example: three joints are selected and the primary one has damping off. Ticking
                // the toggle records undo on all three and sets useDamping on each of them.
                if ( joint.useDamping != hasDamping)
                {
                    foreach (XdePlanarJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Planar Joint (" + j.name + ") Change");
                        j.useDamping = hasDamping;
                        // Marking dirty only outside play mode means edits made during play are
                        // not flagged for saving.
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
                }
				
                // Value changes apply only while the matching toggle is on, because the field was
                // not drawn otherwise. The new value overwrites all selected joints, even those
                // that held different values.
                if (hasDamping && joint.linearDamping != linearDamping)
				{
                    foreach (XdePlanarJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Planar Joint (" + j.name + ") Change");
                        j.linearDamping = linearDamping;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
				}
				
                if (hasDamping && joint.oldLinearDamping != oldLinearDamping)
				{
                    foreach (XdePlanarJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Planar Joint (" + j.name + ") Change");
                        j.oldLinearDamping = oldLinearDamping;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
				}
				
                if (hasDamping && joint.angularDamping != angularDamping)
				{
                    foreach (XdePlanarJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Planar Joint (" + j.name + ") Change");
                        j.angularDamping = angularDamping;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
				}
				
                if (joint.useDryFriction != hasFriction)
				{
                    foreach (XdePlanarJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Planar Joint (" + j.name + ") Change");
                        j.useDryFriction = hasFriction;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
				}
				
                if (hasFriction && joint.linearFriction != linearFriction)
				{
                    foreach (XdePlanarJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Planar Joint (" + j.name + ") Change");
                        j.linearFriction = linearFriction;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
				}
				
                if (hasFriction && joint.angularFriction != angularFriction)
				{
                    foreach (XdePlanarJoint j in targets)
                    {
                        Undo.RecordObject(j, "Xde Planar Joint (" + j.name + ") Change");
                        j.angularFriction = angularFriction;
                        if (!Application.isPlaying) EditorUtility.SetDirty(j);
                    }
				}
			}
		}

		public void OnSceneGUI()
		{
            if ( target == null || XdeSceneInspector.IsPhysicActive) return;

            XdePlanarJoint joint = target as XdePlanarJoint;

            DrawHandles(joint);
        }

        void DrawHandles(XdePlanarJoint joint)
        {
            // Falls back to the joint's own transform when no configuration transform is set.
            Transform trans = joint.configurationTransform != null ? joint.configurationTransform : joint.transform;

            // ComputeLocalAxes takes the joint axis, with world up and right as references. Its
            // outputs are used below as the disc normal and as the two edge directions of the
            // square.
            ref readonly var up = ref joint.axis;
            Vector3 Z = Vector3.up, X = Vector3.right;
            XdeJointEditor.ComputeLocalAxes(in up, in Z, in X, out var normal, out var xAxis, out var yAxis);

            // Transform to world
            Vector3 worldCenter = trans.TransformPoint(joint.center);
            Vector3 worldX = trans.TransformDirection(xAxis);
            Vector3 worldY = trans.TransformDirection(yAxis);
            Vector3 worldNormal = trans.TransformDirection(normal);

            Handles.color = new Color(1f, 1f, 0f, 0.6f); // Yellow

            // Sizes are scaled by the handle size at the center so the gizmo keeps a similar size
            // on screen at any zoom.
            float arrowScale = HandleUtility.GetHandleSize(worldCenter);

            // The arrow points along the normal with length 1.5 handle sizes. The discs have radii
            // of 1.3 and 2.0 handle sizes.
            Handles.ArrowHandleCap(0, worldCenter, Quaternion.LookRotation(worldNormal, Vector3.up), 1.5f * arrowScale, EventType.Repaint);
            Handles.DrawWireDisc(worldCenter, worldNormal, arrowScale * 1.3f);
            Handles.DrawWireDisc(worldCenter, worldNormal, arrowScale * 2.0f);

            // Example: a handle size of 0.4 gives sz 0.6, so the square's corners lie at the
            // center plus or minus 0.6 along the world X and Y axes.
            float sz = 1.5f * arrowScale;

            // rectangle
            Handles.DrawDottedLine(worldCenter + sz * (worldX + worldY), worldCenter + sz * (worldX - worldY), 10f);
            Handles.DrawDottedLine(worldCenter + sz * (worldX - worldY), worldCenter + sz * (-worldX - worldY), 10f);
            Handles.DrawDottedLine(worldCenter + sz * (-worldX - worldY), worldCenter + sz * (-worldX + worldY), 10f);
            Handles.DrawDottedLine(worldCenter + sz * (-worldX + worldY), worldCenter + sz * (worldX + worldY), 10f);          
        }
    }
}
