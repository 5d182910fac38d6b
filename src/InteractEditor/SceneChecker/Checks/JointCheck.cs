/*
 * Validates the scene's joints and reports problems as SceneIssue entries, running the steps in a
 * fixed order from Check. The friction and linear-damping steps also migrate obsolete fields. With
 * dryrun set they only report what would change. Without it they edit the components and record
 * them in modifiedComponents, and add no issue for those edits. The per-joint steps use the joints
 * from SceneCheckContext. The cycle and geometry step queries XdeGraphAnalysis instead.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;

namespace InteractEditor.SceneChecker.Checks
{
	/// <summary>
	/// Provides compile checks related to the <see cref="XdeJoint"/>.
	/// </summary>
	public class JointCheck : ISceneCheck
	{
		/// <inheritdoc/>
		public void Check(
			SceneCheckContext context,
			bool dryrun,
			List<SceneIssue> issues,
			List<Component> modifiedComponents
		)
		{
			CheckJoints(context.Joints, issues);
			// In dry run nothing is edited, so a joint targeted by a friction control with no
			// limit is reported twice: once by the control loop and once by the joint loop.
			CheckJointFriction(context.Joints, context.DryFrictionControls, dryrun, issues, modifiedComponents);
			CheckMappedJoints(context.Joints, issues);
			CheckCompositeJoints(context.Joints, dryrun, issues, modifiedComponents);
			CheckJointAxis(context.Joints, issues);
			// Takes no joints from the context; XdeGraphAnalysis supplies the joints it reports.
			CheckJointCycle(issues);
		}

		/// <summary>
		/// Reports structural errors: no usable child body, a parent body that is also the child,
		/// and several joints on one GameObject. Each test runs independently, so one joint can
		/// produce up to three errors.
		/// </summary>
		private static void CheckJoints(XdeJoint[] joints, List<SceneIssue> issues)
		{
			for (int i = 0; i < joints.Length; ++i)
			{
				XdeJoint joint = joints[i];

				// A rigid body on the joint's own GameObject counts as the child, so the error
				// needs both a child body that is not enabled in hierarchy and no XdeRigidBody on
				// the GameObject.
				if (!joint.childBody.EnabledInHierarchy() && joint.gameObject.GetComponent<XdeRigidBody>() == null)
				{
					issues.Add(new SceneIssue(
						"\'" + joint.gameObject.name + "\' Joint has no active child rigid body. To display it in the editor, enable the display in Projects Settings / Xsm",
						joint.gameObject, SceneIssueLevel.Error
					));
				}

				// When childBody is unset, the rigid body on the joint's GameObject plays the
				// child role, so a parent equal to that body is also rejected.
				if (joint.parentBody != null)
				{
					// there's an interaction here : childBody is null, but parentBody is not null
					// in that case, we can't associate the joint to the body that is on the GO, as it is also the child body
					if ( (joint.childBody != null && joint.parentBody == joint.childBody) || (joint.childBody == null && joint.parentBody == joint.gameObject.GetComponent<XdeRigidBody>()))
					{
						issues.Add(new SceneIssue(
							"\'"+ joint.name + "\' Joint's parent body cannot be child body",
							joint.gameObject, SceneIssueLevel.Error
						));
					}
				}

				// Each joint on the shared GameObject runs this test, so two joints on one object
				// add two identical errors.
				if (joint.GetComponents<XdeJoint>().Length > 1)
				{
					issues.Add(new SceneIssue(
						"\'" + joint.name + "\' gameObject has more than one XdeJoint. This is no longer accepted, please associate one GameObject per XdeJoint",
						joint.gameObject, SceneIssueLevel.Error
					));
				}
			}
		}

		private static void CheckJointFriction(
			XdeJoint[] joints,
			XdeJointDryFrictionControl[] frictionControls,
			bool dryrun,
			List<SceneIssue> issues,
			List<Component> modifiedComponents
		)
		{
			// Convert friction from Friction controls to joint's friction
			for (int i = 0; i < frictionControls.Length; ++i)
			{
				XdeJointDryFrictionControl frictionControl = frictionControls[i];

				if (!frictionControl.targetJoint.EnabledInHierarchy())
				{
					issues.Add(new SceneIssue(
						"\'" + frictionControl.gameObject.name + "\' Dry Friction Control has no active target joint. To display it in the editor, enable the display in Projects Settings / Xsm",
						frictionControl.gameObject, SceneIssueLevel.Error
					));

					continue;
				}

				// Only controls without a limit of their own (exactly 0) take over the joint's
				// legacy friction. A control with a nonzero limit is skipped here. The joint loop
				// below then turns its target's friction into dryFriction.
				if (frictionControl.controlFrictionLimit == 0)
				{
					XdeUnitJoint controlTarget = frictionControl.targetJoint;
					bool upgraded = false;

					if (controlTarget is XdePrismaticJoint pjoint && pjoint.useFriction)
					{
						// upgraded is set only in dry run, so the deprecation issue is reported
						// instead of performing the change, never in addition to it.
						if (dryrun) upgraded = true;
						else
						{
							// The control is always recorded, but the joint only once, because
							// several controls may target the same joint.
							modifiedComponents.Add(frictionControl);
							// The joint component is added only if it is not already in the
							// list.
							if (!modifiedComponents.Contains(controlTarget))
							{
								modifiedComponents.Add(controlTarget);
							}
							// Example: a hinge with friction 0.3 gives the control a limit of 0.3.
							// Clearing useFriction, useDryFriction and dryFriction leaves the
							// control as the only friction source. It also keeps the joint loop
							// below from converting this joint again.
							frictionControl.controlFrictionLimit = pjoint.friction;
							pjoint.useFriction = false;
							pjoint.useDryFriction = false;
							pjoint.dryFriction = 0;
						}
					}
					else if (controlTarget is XdeHingeJoint hjoint && hjoint.useFriction)
					{
						if (dryrun) upgraded = true;
						else
						{
							modifiedComponents.Add(frictionControl);
							if (!modifiedComponents.Contains(controlTarget))
							{
								modifiedComponents.Add(controlTarget);
							}
							frictionControl.controlFrictionLimit = hjoint.friction;
							hjoint.useFriction = false;
							hjoint.useDryFriction = false;
							hjoint.dryFriction = 0;
						}
					}
					else if (controlTarget is XdeHelicalJoint helicaljoint && helicaljoint.useFriction)
					{
						if (dryrun) upgraded = true;
						else
						{
							modifiedComponents.Add(frictionControl);
							if (!modifiedComponents.Contains(controlTarget))
							{
								modifiedComponents.Add(controlTarget);
							}
							frictionControl.controlFrictionLimit = helicaljoint.friction;
							helicaljoint.useFriction = false;
							helicaljoint.useDryFriction = false;
							helicaljoint.dryFriction = 0;
						}
					} // Skip cylindrical and free for now as no pre-existing control groups are present

					// Cylindrical and free joints never set upgraded, so their controls produce no
					// issue here.
					if (upgraded)
					{
						issues.Add(new SceneIssue(
							"\'" + frictionControl.gameObject.name + "\' Dry Friction Control target uses obsolete friction values",
							frictionControl.gameObject, SceneIssueLevel.Deprecation, "Set dry friction control its own friction limit"
						));
					}
				}
			}

			// Convert friction for regular joints
			for (int i = 0; i < joints.Length; ++i)
			{
				XdeJoint joint = joints[i];
				bool upgraded = false;

				// Runs after the control loop. Joints already migrated there have useFriction
				// false and fall through.
				if (joint is XdePrismaticJoint pjoint && pjoint.useFriction)
				{
					if (dryrun) upgraded = true;
					else
					{
						modifiedComponents.Add(joint);
						pjoint.useDryFriction = true;
						// Example: friction 0.5 becomes dryFriction 0.5 with useDryFriction on,
						// and friction is reset to 0, so the value is kept but read from the new
						// fields.
						pjoint.dryFriction = pjoint.friction;
						pjoint.useFriction = false;
						pjoint.friction = 0;
					}
				}
				else if (joint is XdeHingeJoint hjoint && hjoint.useFriction)
				{
					if (dryrun) upgraded = true;
					else
					{
						modifiedComponents.Add(joint);
						hjoint.useDryFriction = true;
						hjoint.dryFriction = hjoint.friction;
						hjoint.useFriction = false;
						hjoint.friction = 0;
					}
				}
				else if (joint is XdeHelicalJoint helicaljoint && helicaljoint.useFriction)
				{
					if (dryrun) upgraded = true;
					else
					{
						modifiedComponents.Add(joint);
						helicaljoint.useDryFriction = true;
						helicaljoint.dryFriction = helicaljoint.friction;
						helicaljoint.useFriction = false;
						helicaljoint.friction = 0;
					}
				}

				if (upgraded)
				{
					issues.Add(new SceneIssue(
						"\'" + joint.gameObject.name + "\'Joint uses obsolete friction parameters",
						joint.gameObject, SceneIssueLevel.Deprecation, "Use useDryFriction and dryFriction if joint needs its own friction without control"
					));
				}
			}
		}

		private static void CheckMappedJoints(XdeJoint[] joints, List<SceneIssue> issues)
		{
			for (int i = 0; i < joints.Length; ++i)
			{
				// Disabled mapped joints are skipped; only an enabled one with a controlling joint
				// not enabled in hierarchy is an error.
				if (joints[i] is XdeMappedJoint mjoint && mjoint.EnabledInHierarchy() && !mjoint.controllingJoint.EnabledInHierarchy())
				{
					issues.Add(new SceneIssue(
						"\'" + joints[i].gameObject.name + "\' Mapped joint has no active controlling joint",
						mjoint.gameObject, SceneIssueLevel.Error
					));
				}
			}
		}

		/// <summary>
		/// Migrates the scalar oldLinearDamping of rectangular, cubic and planar joints into their
		/// per-axis linearDamping vector. Only joints enabled in hierarchy with a nonzero old value
		/// are touched.
		/// </summary>
		private static void CheckCompositeJoints(
			XdeJoint[] joints,
			bool dryrun,
			List<SceneIssue> issues,
			List<Component> modifiedComponents
		)
		{
			for (int i = 0; i < joints.Length; ++i)
			{
				if (joints[i] is XdeRectangularJoint rectJoint)
				{
					if (rectJoint.EnabledInHierarchy())
					{
						if (rectJoint.oldLinearDamping != 0)
						{
							// A zero vector means the per-axis value was never set, so the scalar
							// fills every axis. Example: oldLinearDamping 2 becomes (2, 2) and the
							// old value becomes 0.
							if (rectJoint.linearDamping == Vector2.zero)
							{
								if (dryrun)
								{
									issues.Add(new SceneIssue(
										"\'" + joints[i].gameObject.name + "\'" +
										": it is now recommended to use the Vector2 rather than the single value to define the linearDamping of the Rectangular joint",
										rectJoint.gameObject,
										SceneIssueLevel.Deprecation, "The value will be assigned to each axis, and oldLinearDamping will be set to 0."
									));
								}
								else
								{
									modifiedComponents.Add(rectJoint);
									rectJoint.linearDamping = Vector2.one * rectJoint.oldLinearDamping;
									rectJoint.oldLinearDamping = 0;
								}
							}
							else
							{
								// The vector is already set and takes precedence, so the scalar is
								// only cleared (Warning in dry run).
								if (dryrun)
								{
									issues.Add(new SceneIssue(
										"\'" + joints[i].gameObject.name + "\'" +
										": Both linearDamping and oldLinearDamping are specified in the Rectangular joint. The old value will be ignored.",
										rectJoint.gameObject,
										SceneIssueLevel.Warning, "oldLinearDamping will be set to 0."
									));
								}
								else
								{
									modifiedComponents.Add(rectJoint);
									rectJoint.oldLinearDamping = 0;
								}
							}
						}
					}
				}
				else if (joints[i] is XdeCubicJoint cubJoint)
				{
					if (cubJoint.EnabledInHierarchy())
					{
						if (cubJoint.oldLinearDamping != 0)
						{
							if (cubJoint.linearDamping == Vector3.zero)
							{
								if (dryrun)
								{
									issues.Add(new SceneIssue(
										"\'" + joints[i].gameObject.name + "\'" +
										": it is now recommended to use the Vector3 rather than the single value to define the linearDamping of the Cubic joint",
										cubJoint.gameObject,
										SceneIssueLevel.Deprecation, "The value will be copied into the Vector3, and oldLinearDamping will be set to 0."
									));
								}
								else
								{
									modifiedComponents.Add(cubJoint);
									// Same migration in three dimensions: old value 1.5 becomes
									// (1.5, 1.5, 1.5).
									cubJoint.linearDamping = Vector3.one * cubJoint.oldLinearDamping;
									cubJoint.oldLinearDamping = 0;
								}
							}
							else
							{
								if (dryrun)
								{
									issues.Add(new SceneIssue(
										"\'" + joints[i].gameObject.name + "\'" +
										": Both linearDamping and oldLinearDamping are specified in the Cubic joint. The old value will be ignored.",
										cubJoint.gameObject,
										SceneIssueLevel.Warning, "oldLinearDamping will be set to 0."
									));
								}
								else
								{
									modifiedComponents.Add(cubJoint);
									cubJoint.oldLinearDamping = 0;
								}
							}
						}
					}
				}
				else if (joints[i] is XdePlanarJoint plaJoint)
				{
					if (plaJoint.EnabledInHierarchy())
					{
						if (plaJoint.oldLinearDamping != 0)
						{
							if (plaJoint.linearDamping == Vector2.zero)
							{
								if (dryrun)
								{
									issues.Add(new SceneIssue(
										"\'" + joints[i].gameObject.name + "\'" +
										": it is now recommended to use the Vector2 rather than the single value to define the linearDamping of the Planar joint",
										plaJoint.gameObject,
										SceneIssueLevel.Deprecation, "The value will be copied into the Vector2, and oldLinearDamping will be set to 0."
									));
								}
								else
								{
									modifiedComponents.Add(plaJoint);
									plaJoint.linearDamping = Vector2.one * plaJoint.oldLinearDamping;
									plaJoint.oldLinearDamping = 0;
								}
							}
							else
							{
								if (dryrun)
								{
									issues.Add(new SceneIssue(
										"\'" + joints[i].gameObject.name + "\'" +
										": Both linearDamping and oldLinearDamping are specified in the Planar joint. The old value will be ignored.",
										plaJoint.gameObject,
										SceneIssueLevel.Warning, "oldLinearDamping will be set to 0."
									));
								}
								else
								{
									modifiedComponents.Add(plaJoint);
									plaJoint.oldLinearDamping = 0;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks the axis of single-axis joint types. Tests run in the order written and the first
		/// matching type wins. Any other joint type is skipped by the continue.
		/// </summary>
		private static void CheckJointAxis(XdeJoint[] joints, List<SceneIssue> issues)
		{
			for (int i = 0; i < joints.Length; ++i)
			{
				float axisSqrMagnitude;
				string jointType; // Only for message purpose
				if (joints[i] is XdeCylindricalJoint cylJoint)
				{
					axisSqrMagnitude = cylJoint.axis.sqrMagnitude;
					jointType = "cylindrical joint";
				}
				else if (joints[i] is XdeHelicalJoint heliJoint)
				{
					axisSqrMagnitude = heliJoint.axis.sqrMagnitude;
					jointType = "helical joint";
				}
				else if (joints[i] is XdeHingeJoint hinJoint)
				{
					axisSqrMagnitude = hinJoint.axis.sqrMagnitude;
					jointType = "hinge joint";
				}
				else if (joints[i] is XdeMappedJoint mappedJoint)
				{
					axisSqrMagnitude = mappedJoint.axis.sqrMagnitude;
					jointType = "mapped joint";
				}
				else if (joints[i] is XdePointOnLineJoint pointOnLineJoint)
				{
					axisSqrMagnitude = pointOnLineJoint.axis.sqrMagnitude;
					jointType = "point on line joint";
				}
				else continue;

				// Squared magnitude is compared to avoid a square root. Below 1e-6, meaning a
				// length under 0.001, the axis counts as null. Example: (0, 0.0005, 0) gives
				// 2.5e-7, an error.
				if (axisSqrMagnitude < 1e-6f)
				{
					issues.Add(new SceneIssue(
						"\'" + joints[i].name + "\' " + jointType + " has a null axis. This will prevent any motion",
						joints[i].gameObject, SceneIssueLevel.Error
					));
				}
				else if (Mathf.Abs(axisSqrMagnitude - 1) > 1e-6f)
				{
					issues.Add(new SceneIssue(
						"\'" + joints[i].name + "\' " + jointType + " has a non unit axis vector. This will soon be a deprecated feature. Please normalize it.",
						joints[i].gameObject, SceneIssueLevel.Deprecation
					));
				}
			}
		}

		private static void CheckJointCycle(List<SceneIssue> issues)
		{
			// The list allocated here is replaced by the out argument of the cycle check.
			List<XdeJoint> problematicJointGO = new List<XdeJoint>();
			// A false result means illegal cycles were found. Each joint in the list is reported
			// as an error.
			if (!XdeGraphAnalysis.CheckSceneIllegalCycles(out problematicJointGO))
			{
				for (int i = 0; i < problematicJointGO.Count; i++)
				{
					issues.Add(new SceneIssue(
						"\'" + problematicJointGO[i].gameObject.name + "\' creates illegal kinematic graph",
						problematicJointGO[i].gameObject, SceneIssueLevel.Error
					));
				}
			}
			// The same list is passed by reference to the geometry check, and the loop reports
			// whatever that call leaves in it as warnings.
			if (!XdeGraphAnalysis.CheckSceneProblematicGeometry(ref problematicJointGO))
			{
				for (int i = 0; i < problematicJointGO.Count; i++)
				{
					issues.Add(new SceneIssue(
						"\'" + problematicJointGO[i].gameObject.name + "\' may have a geometry issue",
						problematicJointGO[i].gameObject, SceneIssueLevel.Warning
					));
				}
			}
		}
	}
}
