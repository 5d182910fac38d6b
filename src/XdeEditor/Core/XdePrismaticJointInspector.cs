/*
 * Draws a multi-object Unity inspector and scene handles for XdePrismaticJoint. While physics is
 * active, the serialized block is drawn read-only. It holds the bodies, the reduction (either here
 * or later, depending on an editor setting), the axis configuration and, for reduced joints, the
 * reference, initial and tolerance fields. For reduced joints, the limit, damping and dry-friction
 * controls are seeded from the first selected joint and copied to every target on change, with
 * per-target undo records. During simulation, buttons weld or unweld the joints and push the limit
 * settings through the joint's Set methods. OnSceneGUI passes the first target's values to the
 * static DrawHandles, which draws the axis line and the limit and initial-value discs.
 */
using System;

using UnityEngine;

using UnityEditor;

using RalmeTor.Core;

namespace XdeEditor.Core {

	[CustomEditor(typeof(XdePrismaticJoint))]

	[CanEditMultipleObjects]
    public class XdePrismaticJointInspector : Editor {
      static Color colorMax = new Color(1f, 0f, 0f, 0.2f); // Semitransparent red
      static Color colorMin = new Color(0f, 0f, 1f, 0.2f); // Semitransparent blue

	/// <summary>
	/// Looked up by serialized field name in OnEnable.
	/// </summary>
	SerializedProperty parentProp;
	SerializedProperty childProp;

	SerializedProperty reductionModeProp;
	SerializedProperty transStiffnessProp;
	SerializedProperty rotStiffnessProp;
	SerializedProperty transDampingProp;
	SerializedProperty rotDampingProp;
	
	SerializedProperty configurationTransformProp;
	SerializedProperty centerProp;
	SerializedProperty axisProp;
	SerializedProperty pickAxisProp;

	SerializedProperty referencePositionProp;

	SerializedProperty initialPositionProp;
	SerializedProperty initialVelocityProp;
	SerializedProperty weldedAtStartProp;

	/// <summary>
	/// Built by XdeJointEditor in OnEnable and passed back to DisplayJointTolerance when drawing.
	/// </summary>
	SerializedProperty[] toleranceProperties;

	/// <summary>
	/// Fold state for the tolerance block, passed by ref so the helper can toggle it.
	/// </summary>
	bool expandTolerance;

	void OnEnable() {
	    parentProp = this.serializedObject.FindProperty("parentBody");
	    childProp = this.serializedObject.FindProperty("childBody");
            
	    reductionModeProp = this.serializedObject.FindProperty("reductionMode");
	    transStiffnessProp = this.serializedObject.FindProperty("transStiffness");
	    rotStiffnessProp = this.serializedObject.FindProperty("rotStiffness");
	    transDampingProp = this.serializedObject.FindProperty("transDamping");
	    rotDampingProp = this.serializedObject.FindProperty("rotDamping");
	    
	    configurationTransformProp = this.serializedObject.FindProperty("configurationTransform");
	    centerProp = this.serializedObject.FindProperty("center");
	    axisProp = this.serializedObject.FindProperty("axis");
	    pickAxisProp = this.serializedObject.FindProperty("pickAxis");
	    referencePositionProp = this.serializedObject.FindProperty("referencePosition");

	    initialPositionProp = this.serializedObject.FindProperty("initialPosition");
	    initialVelocityProp = this.serializedObject.FindProperty("initialVelocity");            
	    weldedAtStartProp = this.serializedObject.FindProperty("weldedAtStart");


	    // Tolerances
	    toleranceProperties = XdeJointEditor.GetJointToleranceProperties(this.serializedObject);
	}

	public override void OnInspectorGUI() {
            // Everything up to the reset below is read-only during simulation; the limit, damping
            // and friction controls after that stay editable.
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

	    // When set, the reduction is drawn here and the stiffness alone later; otherwise both are
	    // drawn together near the end.
	    bool displayReductionOnTop = XsmEditorSettings.EditorSettings.displayReductionOnTop;

	    // Read once from the property at the start, so a change to the reduction mode in this pass
	    // changes the layout only on a later repaint.
	    bool isReduced = XdeJointEditor.IsReduced(reductionModeProp);

            XdeJointEditor.DisplayJointBodies(this.serializedObject, parentProp, childProp);

            if (displayReductionOnTop)
            {
                XdeJointEditor.DisplayJointReduction(this.serializedObject, reductionModeProp);
            }

	    EditorGUILayout.PropertyField(configurationTransformProp);
	    EditorGUILayout.PropertyField(centerProp);
	    EditorGUILayout.PropertyField(axisProp);
	    EditorGUILayout.PropertyField(pickAxisProp);
	    
	    if (isReduced) {
		EditorGUILayout.PropertyField(referencePositionProp);
	        EditorGUILayout.PropertyField(initialPositionProp);
	        EditorGUILayout.PropertyField(initialVelocityProp);
		EditorGUILayout.PropertyField(weldedAtStartProp);

		// Custom joint tolerance
		if (XsmEditorSettings.EditorSettings.diplaySpecificSolverTolerances) {
		    // Shown only when the editor setting for specific solver tolerances is on.
		    XdeJointEditor.DisplayJointTolerance(toleranceProperties, ref expandTolerance);
		}
        }

	GUI.enabled = true;

        // Apply serialized property modification
        this.serializedObject.ApplyModifiedProperties();

	// With several joints selected, this is only the first one; its values seed the controls and
	// decide below whether a change is copied to all targets.
	var manipulatorJoint = this.target as XdePrismaticJoint;

	// Reduced special properties
	if (isReduced) {
		bool minUsed = EditorGUILayout.Toggle(new GUIContent("Use Min Limit"), manipulatorJoint.useMin);
		// When the limit is off, the field is hidden and minBound is 0; that 0 is never stored,
		// because the write below also requires minUsed.
		float minBound = minUsed ? EditorGUILayout.FloatField("  Min", manipulatorJoint.minValue) : 0f;
		bool maxUsed = EditorGUILayout.Toggle(new GUIContent("Use Max Limit"), manipulatorJoint.useMax);
		float maxBound = 0f;

		if (maxUsed) {
		    maxBound = EditorGUILayout.FloatField("  Max", manipulatorJoint.maxValue);

		    // A max below the min is raised to the min, for example min 0.5 and max 0.2 give
		    // maxBound 0.5.
		    if (minUsed && maxBound < minBound) {
			    Debug.LogWarning("The max limit must be bigger than the lower bound");
			    maxBound = Math.Max(maxBound, minBound);
		    }
		}

		// Clamps the initial position into the active limits on the first target only, written
		// straight to the field. For example, min -0.1 and initial -0.3 set it to -0.1.
		if (minUsed && manipulatorJoint.initialPosition < minBound) {
		    Debug.LogWarning("The initial value must be superior or equal to the min bound");
		    manipulatorJoint.initialPosition = minBound;
		}
		          
		if (maxUsed && manipulatorJoint.initialPosition > maxBound) {
		    Debug.LogWarning("The initial value must be inferior or equal to the max bound");
		    manipulatorJoint.initialPosition = maxBound;
		}

		// Damping activation and value
		bool dampingEnabled = EditorGUILayout.Toggle(new GUIContent("Use Damping"), manipulatorJoint.useDamping);
		// As with the limits, a disabled damping leaves dampingValue at 0, which is not stored.
		float dampingValue = dampingEnabled ? EditorGUILayout.FloatField(new GUIContent("  Damping", "Damping coefficient ( N/(ms-1) )"), manipulatorJoint.damping) : 0f;

		if (manipulatorJoint.useFriction) {
                    // Only a warning label; the deprecated flag is not changed here.
                    EditorGUILayout.LabelField(new GUIContent("Use Friction is deprecated and replaced by useDryFriction, use CheckScene to fix this"), XdeEditorStyles.WarningStyle);
		}

		// Friction activation and value
		bool dryFriction = EditorGUILayout.Toggle(new GUIContent("Use Dry Friction"), manipulatorJoint.useDryFriction);
		float dryFrictionCoef = dryFriction ? EditorGUILayout.FloatField(new GUIContent("Dry Friction", "Friction coefficient (N)"), manipulatorJoint.dryFriction) : 0f;
		//Parameters has been modified ?
		if (GUI.changed) {

	            // Use limit min value
		    if (manipulatorJoint.useMin != minUsed) {
			    // Each change is copied to every selected joint, with an undo record per joint.
			    // The joint is marked dirty only outside play mode.
			    foreach (var joint in targets) {
					Undo.RecordObject(joint, "Xde Prismatic Joint (" + ((XdePrismaticJoint)joint).name + ") Change");
					(joint as XdePrismaticJoint).useMin = minUsed;
					if (!Application.isPlaying)
						EditorUtility.SetDirty(joint);
				}
		    }

	            // Only if Use limit min is activated, set min bound
		    if (minUsed && manipulatorJoint.minValue != minBound) {
			    // The copy runs only when the new value differs from the first target's value;
			    // other targets whose values already differ are not touched if the first one
			    // matches.
			    foreach (var joint in targets) {
					Undo.RecordObject(joint, "Xde Prismatic Joint (" + ((XdePrismaticJoint)joint).name + ") Change");
					(joint as XdePrismaticJoint).minValue = minBound;
					if (!Application.isPlaying)
						EditorUtility.SetDirty(joint);
				}
		    }

	            // Use limit max value
		    if (manipulatorJoint.useMax != maxUsed) {
			    foreach (var joint in targets) {
					Undo.RecordObject(joint, "Xde Prismatic Joint (" + ((XdePrismaticJoint)joint).name + ") Change");
					(joint as XdePrismaticJoint).useMax = maxUsed;
					if (!Application.isPlaying)
						EditorUtility.SetDirty(joint);
				}
		    }

	            // Only if Use limit is activated, set max bound
		    if (maxUsed && manipulatorJoint.maxValue != maxBound) {
			    foreach (var joint in targets) {
					Undo.RecordObject(joint, "Xde Prismatic Joint (" + ((XdePrismaticJoint)joint).name + ") Change");
					(joint as XdePrismaticJoint).maxValue = maxBound;
					if (!Application.isPlaying)
						EditorUtility.SetDirty(joint);
				}
		    }

	            // Use damping
		    if (manipulatorJoint.useDamping != dampingEnabled) {
			    foreach (var joint in targets) {
					Undo.RecordObject(joint, "Xde Prismatic Joint (" + ((XdePrismaticJoint)joint).name + ") Change");
					(joint as XdePrismaticJoint).useDamping = dampingEnabled;
					if (!Application.isPlaying)
						EditorUtility.SetDirty(joint);
				}
		    }

	            // Only if Use damping is activated, set damping
		    if (dampingEnabled && manipulatorJoint.damping != dampingValue) {
			    foreach (var joint in targets) {
					Undo.RecordObject(joint, "Xde Prismatic Joint (" + ((XdePrismaticJoint)joint).name + ") Change");
					(joint as XdePrismaticJoint).damping = dampingValue;
					if (!Application.isPlaying)
						EditorUtility.SetDirty(joint);
				}
		    }

	            // Use Dry Friction
		    if (manipulatorJoint.useDryFriction != dryFriction) {
			    foreach (var joint in targets) {
					Undo.RecordObject(joint, "Xde Prismatic Joint (" + ((XdePrismaticJoint)joint).name + ") Change");
					(joint as XdePrismaticJoint).useDryFriction = dryFriction;
					if (!Application.isPlaying)
						EditorUtility.SetDirty(joint);
				}
		    }

	            // Only if Use Friction is activated, set friction coefficient
		    if (dryFriction && manipulatorJoint.dryFriction != dryFrictionCoef) {
			    foreach (var joint in targets) {
					Undo.RecordObject(joint, "Xde Prismatic Joint (" + ((XdePrismaticJoint)joint).name + ") Change");
					(joint as XdePrismaticJoint).dryFriction = dryFrictionCoef;
					if (!Application.isPlaying)
						EditorUtility.SetDirty(joint);
				}
		    }
	        } // End Changed

	

		// Physic runtime specifics
		if (XdeSceneInspector.IsPhysicActive) {

		    // Weld-Unweld
		    if (manipulatorJoint.Welded && GUILayout.Button("Unweld")) {
			    // Only one of the two buttons is shown, chosen by the first target's Welded state,
			    // yet the action applies to every target.
			    foreach (var joint in targets) {
				(joint as XdePrismaticJoint).Weld(false);
			}
		    }

		    if (!manipulatorJoint.Welded && GUILayout.Button("Weld")) {
			    foreach (var joint in targets) {
				(joint as XdePrismaticJoint).Weld(true);
			}
		    }

		    // Set use min in solver
		    if (GUILayout.Button("Update lower joint limit activation")) {
			    // The field edits above assign useMin directly. This button passes each target's
			    // stored flag to SetUseMin; the three buttons below do the same for useMax,
			    // minValue and maxValue.
			    foreach (var joint in targets) {
				var j = (XdePrismaticJoint)joint;
				j.SetUseMin(j.useMin);
			}
		    }

		    // Set use max in solver
		    if (GUILayout.Button("Update upper joint limit activation")) {
			    foreach (var joint in targets) {
				var j = (XdePrismaticJoint)joint;
				j.SetUseMax(j.useMax);
			}
		    }

		    // Set min bound in solver
		    if (GUILayout.Button("Update lower joint limit values")) {
			    foreach (var joint in targets) {
				var j = (XdePrismaticJoint)joint;
				j.SetMinValue(j.minValue);
			}
		    }
			
		    // Set max bound in solver
		    if (GUILayout.Button("Update upper joint limit values")) {
			    foreach (var joint in targets) {
				var j = (XdePrismaticJoint)joint;
				j.SetMaxValue(j.maxValue);
			}
		    }
		 } // End isPhysicActive	

		} // End isReduced

	    if (displayReductionOnTop)
	    {
		// The reduction was already drawn at the top, so only the stiffness and damping section is
		// drawn here.
		XdeJointEditor.DisplayJointStiffness(this.serializedObject, reductionModeProp, transStiffnessProp, rotStiffnessProp, transDampingProp, rotDampingProp);
	    }
	    else
	    {
		    XdeJointEditor.DisplayJointReductionAndStiffness(this.serializedObject, reductionModeProp, transStiffnessProp, rotStiffnessProp, transDampingProp, rotDampingProp);
	    }

		if (isReduced && !XdeSceneInspector.IsPhysicActive) {
			// Helper buttons from the hinge inspector, offered only for reduced joints outside
			// simulation.
			XdeHingeJointInspector.AddHelperButtons(manipulatorJoint.gameObject, this.targets);
		}

	    // Modification apply
	    this.serializedObject.ApplyModifiedProperties();

	} // End OnInspectorGUI

	/// <summary>
	/// OnSceneGUI of prismatic inspector.
	/// </summary>
	public void OnSceneGUI()
	{
	    // Handles are drawn only outside simulation, and only for the first target.
	    if (this.target == null || XdeSceneInspector.IsPhysicActive)
	        return;

	    var manipulatorJoint = this.target as XdePrismaticJoint;
	    // Disabled or inactive joints draw nothing.
	    if (manipulatorJoint.isActiveAndEnabled == false)
		return;

	    DrawHandles(manipulatorJoint, manipulatorJoint.configurationTransform, manipulatorJoint.center, manipulatorJoint.axis, 
		manipulatorJoint.useMin, manipulatorJoint.minValue, manipulatorJoint.useMax, manipulatorJoint.maxValue, (float)manipulatorJoint.referencePosition, (float)manipulatorJoint.initialPosition);
	}

	/// <summary>
	/// Static and driven entirely by its parameters; the joint is read only for its parent pose,
	/// parent body and reduction mode.
	/// </summary>
	public static void DrawHandles(XdeJoint joint, Transform configurationTransform, Vector3 jointCenter, Vector3 jointAxis, bool jointUseMin, float jointMinValue, bool jointUseMax, float jointMaxValue, float jointReferenceValue, float jointInitialValue) {
	    Vector3 worldCenter;
	    Vector3 worldAxis;
	    
	    // Without a configuration transform, the center is placed in the parent's pose and first
	    // scaled by the parent body's lossyScale when there is one. The axis is only rotated.
	    if (configurationTransform == null) {
		    var parPose = joint.ParentPosition;

		if (joint.parentBody != null)
		    worldCenter = parPose * Vector3.Scale(joint.parentBody.transform.lossyScale, jointCenter);
		else
		    worldCenter = parPose * jointCenter;
				
		worldAxis = parPose.rotation * jointAxis;

	    } else {
		// With a configuration transform, TransformPoint applies that transform's scale to the
		// center as well.
		worldCenter = configurationTransform.TransformPoint(jointCenter);
		worldAxis = configurationTransform.TransformDirection(jointAxis);
	    }
	    // A unit axis makes each offset below a distance equal to the joint value.
	    worldAxis.Normalize();
	    
	    // Limits are drawn relative to the reference position: min 0.2 with reference 0.5 gives
	    // vMin -0.3, placing the min disc 0.3 units behind the center.
	    float vMin = jointMinValue - jointReferenceValue;
	    float vMax = jointMaxValue - jointReferenceValue;
	    // Sets the length of the open-ended dotted segments, which are 2 * radius long.
	    float radius = 1;

	    bool isReduced = joint.reductionMode != ReductionMode.NOT_REDUCED;
	    
	    // Color
	    Handles.color = isReduced ? XdeJointEditor.ReducedColor : XdeJointEditor.UnReducedColor;
	    
	    // Draw line
	    if (isReduced) {
		// Both limits give a solid segment from min to max. A single limit gives a 2-unit dotted
		// stub from that limit toward the open side. No limits give a 4-unit dotted line centered
		// on the joint.
		if (jointUseMin & jointUseMax) {
		    Handles.DrawLine(worldCenter + worldAxis * vMin, worldCenter + worldAxis * vMax);
		} else if (jointUseMin) {
		    Handles.DrawDottedLine(worldCenter + worldAxis * vMin, worldCenter + worldAxis * (vMin + 2 * radius), 10f);
		} else if (jointUseMax) {
		    Handles.DrawDottedLine(worldCenter + worldAxis * vMax, worldCenter + worldAxis * (vMax - 2 * radius), 10f);
		} else {
		    Handles.DrawDottedLine(worldCenter - 2 * radius * worldAxis, worldCenter + 2 * radius * worldAxis, 10f);
		}
		    
		// Draw min - max
		var discSize = HandleUtility.GetHandleSize(worldCenter);
		if (jointUseMin)
		{
		    Handles.color = colorMin;
		    Handles.DrawSolidDisc(worldCenter + worldAxis * (jointMinValue - jointReferenceValue), worldAxis, discSize * .125f);
	        }
		
	        if (jointUseMax)
		{
		    Handles.color = colorMax;
		    Handles.DrawSolidDisc(worldCenter + worldAxis * (jointMaxValue - jointReferenceValue), worldAxis, discSize * .125f);
		}
	    
	        // Draw initial value
		if (Application.isPlaying == false) {
		    worldAxis.Normalize();
		    Handles.color = Color.yellow;
		    Handles.DrawSolidDisc(worldCenter + worldAxis * (jointInitialValue - jointReferenceValue), worldAxis, discSize * 0.1f);
		}
	        Handles.color = Color.white;
	        // A white slider arrow at the center along the axis.
	        Handles.Slider(worldCenter, worldAxis);
	        return;
	    }
	    
	    // Unreduced joints get only the 4-unit dotted line in the unreduced color, with no limit
	    // discs.
	    Handles.DrawDottedLine(worldCenter - 2 * radius * worldAxis, worldCenter + 2 * radius * worldAxis, 10f);
	} // End DrawHandles 
    } // End class XdePrismaticJointInspector 
}
