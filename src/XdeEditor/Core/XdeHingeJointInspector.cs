/*
 * Draws the Unity inspector and scene handles for XdeHingeJoint components and supports editing
 * several at once. OnEnable caches the serialized properties, and OnInspectorGUI draws them
 * through the shared XdeJointEditor helpers. Limit, damping and dry-friction settings are read
 * from the primary target and written to every selected joint with Undo records. When the joint is
 * reduced, play mode adds weld and limit-update buttons, and edit mode adds buttons that attach
 * controller and monitor components. OnSceneGUI passes the joint's fields to the static
 * DrawHandles, which draws the axis, two discs and, in edit mode, the angle lines and limit arcs.
 */
using System;
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;
using xde.unity;
using xde.unity.math;
using RalmeTor.Core.Monitoring;

namespace XdeEditor.Core
{
	/// <summary>
	/// CanEditMultipleObjects lets targets hold several joints; most edits below compare against
	/// the primary target and then copy the result to all of them.
	/// </summary>
	[CustomEditor(typeof(XdeHingeJoint))]
	[CanEditMultipleObjects]
	public class XdeHingeJointInspector : Editor {
		/// <summary>
		/// Cached in OnEnable; each string passed to FindProperty must match a serialized field
		/// name on XdeHingeJoint, or the lookup yields null.
		/// </summary>
		private SerializedProperty parentProp;
		private SerializedProperty childProp;
		private SerializedProperty reductionModeProp;
		private SerializedProperty transStiffnessProp;
		private SerializedProperty rotStiffnessProp;
		private SerializedProperty transDampingProp;
		private SerializedProperty rotDampingProp;
		private SerializedProperty configurationTransformProp;
		private SerializedProperty centerProp;
		private SerializedProperty axisProp;
		private SerializedProperty pickAxisProp;
		private SerializedProperty referenceAngleProp;
		private SerializedProperty initialAngleProp;
		private SerializedProperty initialVelocityProp;
		private SerializedProperty weldedAtStartProp;

		/// <summary>
		/// Obtained from XdeJointEditor in OnEnable and handed back to it unchanged when drawing
		/// the solver-tolerance section.
		/// </summary>
		private SerializedProperty[] toleranceProperties;
		/// <summary>
		/// Foldout state for the tolerance section, passed by ref so it persists across repaints of
		/// this inspector instance.
		/// </summary>
		private bool expandTolerance = false;


		/// <summary>
		/// Caches property handles once per inspector activation so OnInspectorGUI does not search
		/// by name on every repaint.
		/// </summary>
		void OnEnable ()
		{
			parentProp = serializedObject.FindProperty("parentBody");
			childProp = serializedObject.FindProperty("childBody");
			reductionModeProp = serializedObject.FindProperty("reductionMode");
			transStiffnessProp = serializedObject.FindProperty("transStiffness");
			rotStiffnessProp = serializedObject.FindProperty("rotStiffness");
			transDampingProp = serializedObject.FindProperty("transDamping");
			rotDampingProp = serializedObject.FindProperty("rotDamping");
			configurationTransformProp = serializedObject.FindProperty("configurationTransform");
			centerProp = serializedObject.FindProperty("center");
			axisProp = serializedObject.FindProperty("axis");
			pickAxisProp = serializedObject.FindProperty("pickAxis");
			referenceAngleProp = serializedObject.FindProperty("referenceAngle");
			initialAngleProp = serializedObject.FindProperty("initialAngle");
			initialVelocityProp = serializedObject.FindProperty("initialVelocity");
			weldedAtStartProp = serializedObject.FindProperty("weldedAtStart");

			toleranceProperties = XdeJointEditor.GetJointToleranceProperties(serializedObject);
		}

		/// <summary>
		/// Draws and applies the serialized section first, then draws the limit, damping and
		/// friction widgets directly against the component, then the stiffness section, then the
		/// helper buttons; ApplyModifiedProperties runs a second time because the serialized
		/// stiffness fields are drawn after the first apply.
		/// </summary>
		public override void OnInspectorGUI()
		{
			// Disable body editing while the scene is playing
			GUI.enabled = !XdeSceneInspector.IsPhysicActive;
			// Editor setting that decides whether the reduction mode is drawn near the top or
			// together with stiffness at the bottom (see the branch at the end).
			bool displayJointReductionOnTop = XsmEditorSettings.EditorSettings.displayReductionOnTop;
			// Computed once at the start, so a reduction-mode change made in this pass only
			// changes which fields show on the next repaint.
			bool isReduced = XdeJointEditor.IsReduced(reductionModeProp);

			XdeJointEditor.DisplayJointBodies(serializedObject, parentProp, childProp);

			if (displayJointReductionOnTop)
				XdeJointEditor.DisplayJointReduction(serializedObject, reductionModeProp);
			
			EditorGUILayout.PropertyField(configurationTransformProp
                , new GUILayoutOption[0]);
			EditorGUILayout.PropertyField(centerProp
                , new GUILayoutOption[0]);
			EditorGUILayout.PropertyField(axisProp
                , new GUILayoutOption[0]);
			EditorGUILayout.PropertyField(pickAxisProp
                , new GUILayoutOption[0]);
			// Reference angle, initial state and weld-at-start apply only to reduced joints, so
			// they are hidden otherwise.
			if (isReduced)
			{
				EditorGUILayout.PropertyField(referenceAngleProp, new GUILayoutOption[0]);
				EditorGUILayout.PropertyField(initialAngleProp, new GUILayoutOption[0]);
				EditorGUILayout.PropertyField(initialVelocityProp, new GUILayoutOption[0]);
				EditorGUILayout.PropertyField(weldedAtStartProp, new GUILayoutOption[0]);

				if (XsmEditorSettings.EditorSettings.diplaySpecificSolverTolerances)
					XdeJointEditor.DisplayJointTolerance (toleranceProperties, ref expandTolerance);
			}

			// Re-enables the GUI so the limit, damping and friction widgets and the play-mode
			// buttons below stay usable while physics runs.
			GUI.enabled = true;

			// Pushes the serialized edits to the components before the code below reads their
			// fields directly through target.
			serializedObject.ApplyModifiedProperties();

			// Primary target; its values seed the widgets and are the baseline for deciding what
			// changed.
			XdeHingeJoint tBeh = (XdeHingeJoint)target;

			// Display user settable properties as they are edited
			if (isReduced)
			{
				// Display Usibility of limits and associated limits, limitations to revolution amplitude needs to be set
				bool useMin = EditorGUILayout.Toggle(new GUIContent("Use Min Limit"), tBeh.useMin, new GUILayoutOption[0]);
				// Stays 0 when the limit is off; the write-back below stores minValue only while
				// useMin is true, so a disabled limit keeps its stored value.
				float minValue = 0.0f;
				if( useMin ) 
					minValue = EditorGUILayout.FloatField("  Min", tBeh.minValue, new GUILayoutOption[0]); 
				bool useMax = EditorGUILayout.Toggle(new GUIContent("Use Max Limit"), tBeh.useMax, new GUILayoutOption[0]);
				float maxValue = 0.0f;
				if( useMax ) 
				{
					maxValue = EditorGUILayout.FloatField("  Max", tBeh.maxValue, new GUILayoutOption[0]); 
					// Raises max to min when they are inverted; for example, min 10 with max 5
					// logs a warning and yields max 10.
					if( useMin && maxValue < minValue )
					{
						Debug.LogWarning( "The max limit must be bigger than the lower bound", tBeh ); 
						maxValue = Math.Max( maxValue, minValue );
					}
				}
				// Clamps the primary target's initialAngle into the enabled limits, min first and
				// then max; with min -20 and an initial angle of -30, the angle becomes -20.
				if( useMin && tBeh.initialAngle < minValue )
				{	
					Debug.LogWarning( "The initial value must be superior or equal to the min bound", tBeh ); 
					tBeh.initialAngle = minValue;
				}
				if( useMax && tBeh.initialAngle > maxValue )
				{	
					Debug.LogWarning( "The initial value must be inferior or equal to the max bound", tBeh ); 
					tBeh.initialAngle = maxValue;
				}

				// Handle joint damping
				bool useDamping = EditorGUILayout.Toggle(new GUIContent("Use Damping"), tBeh.useDamping, new GUILayoutOption[0]);
				float damping = 0.0f;
				if( useDamping ) 
				{
					damping = EditorGUILayout.FloatField(new GUIContent("  Damping", "Damping coefficient ( Nm/(rad s-1) )" ), tBeh.damping, new GUILayoutOption[0]);
				}

				// Shows the deprecation notice only; the old flag is neither read further nor
				// changed here.
				if (tBeh.useFriction)
				{
					EditorGUILayout.LabelField (new GUIContent ("Use Friction is deprecated and replaced by useDryFriction, use CheckScene to fix this"), XdeEditorStyles.WarningStyle); 
				}

				// Handle joint friction
				bool useFriction = EditorGUILayout.Toggle(new GUIContent("Use Dry Friction"), tBeh.useDryFriction, new GUILayoutOption[0]);
				float dryFriction = 0.0f;
				if( useFriction ) 
				{
					dryFriction = EditorGUILayout.FloatField(new GUIContent("  Friction", "Friction coefficient (Nm)" ), tBeh.dryFriction, new GUILayoutOption[0]);
				}

				// Each field is copied to all selected joints only when it differs from the
				// primary target, so fields the user did not touch keep each joint's own value.
				// Every write records an Undo entry first and marks the object dirty outside play
				// mode so the change is saved with the scene.
				if (GUI.changed)
				{
					// USEMIN
					if (tBeh.useMin != useMin)
					{
						foreach (XdeHingeJoint obj in targets)
						{
							Undo.RecordObject(obj, "Xde Hinge Joint (" + obj.name + ") Change");
							obj.useMin = useMin;

							if(!Application.isPlaying)
								EditorUtility.SetDirty(obj);
						}
					}

					// MINVALUE
					if (useMin)
					{
						if(tBeh.minValue != minValue )
						{
							foreach (XdeHingeJoint obj in targets)
							{
								Undo.RecordObject(obj, "Xde Hinge Joint (" + obj.name + ") Change");
                                obj.minValue = minValue;

								if (!Application.isPlaying)
									EditorUtility.SetDirty(obj);
							}
						}
					}
					// USEMAX
					if (tBeh.useMax != useMax)
					{
						foreach (XdeHingeJoint obj in targets)
						{
							Undo.RecordObject(obj, "Xde Hinge Joint (" + obj.name + ") Change");
							obj.useMax = useMax;

							if (!Application.isPlaying)
								EditorUtility.SetDirty(obj);
						}
					}
					// MAXVALUE
					if (useMax)
					{
						if (tBeh.maxValue != maxValue)
						{
							foreach (XdeHingeJoint obj in targets)
							{
								Undo.RecordObject(obj, "Xde Hinge Joint (" + obj.name + ") Change");
								obj.maxValue = maxValue;

								if (!Application.isPlaying)
									EditorUtility.SetDirty(obj);
							}
						}
					}
					// DAMPING
					if (tBeh.useDamping != useDamping)
					{
						foreach (XdeHingeJoint obj in targets)
						{
							Undo.RecordObject(obj, "Xde Hinge Joint (" + obj.name + ") Change");
							obj.useDamping = useDamping;

							if (!Application.isPlaying)
								EditorUtility.SetDirty(obj);
						}
					}
					if (useDamping)
					{
						if( tBeh.damping != damping )
						{
							foreach (XdeHingeJoint obj in targets)
							{
								Undo.RecordObject(obj, "Xde Hinge Joint (" + obj.name + ") Change");
								obj.damping = damping;

								if (!Application.isPlaying)
									EditorUtility.SetDirty(obj);
							}
						}
					}
					// FRICTION
					if (tBeh.useDryFriction != useFriction)
					{
						foreach (XdeHingeJoint obj in targets)
						{
							Undo.RecordObject(obj, "Xde Hinge Joint (" + obj.name + ") Change");
							obj.useDryFriction = useFriction;

							if (!Application.isPlaying)
								EditorUtility.SetDirty(obj);
						}
					}
					if (useFriction)
					{
						if( tBeh.dryFriction != dryFriction )
						{
							foreach (XdeHingeJoint obj in targets)
							{
								Undo.RecordObject(obj, "Xde Hinge Joint (" + obj.name + ") Change");
								obj.dryFriction = dryFriction;

								if (!Application.isPlaying)
									EditorUtility.SetDirty(obj);
							}
						}
					}
				}

				// while in play mode, enable the use of (un)weld and usage of limits
				if (XdeSceneInspector.IsPhysicActive)
				{
					if (tBeh.Welded)
					{
						if (GUILayout.Button("Unweld", new GUILayoutOption[0]))
						{
							foreach (var obj in targets)
								((XdeHingeJoint)obj).Weld(false);
						}
					}
					if (!tBeh.Welded)
					{
						if (GUILayout.Button("Weld", new GUILayoutOption[0]))
						{
							foreach (var obj in targets)
								((XdeHingeJoint)obj).Weld(true);
						}
					}
					// These buttons pass each joint's current stored field back through its setter
					// method; the edits above only assign the fields and never call these setters.
					if (GUILayout.Button("Update lower joint limit activation", new GUILayoutOption[0]))
					{
						foreach (var obj in targets)
						{
							var jnt = (XdeHingeJoint)obj;
							jnt.SetUseMin(jnt.useMin);
						}
					}
					if (GUILayout.Button("Update upper joint limit activation", new GUILayoutOption[0]))
					{
						foreach (var obj in targets)
						{
							var jnt = (XdeHingeJoint)obj;
							jnt.SetUseMax(jnt.useMax);
						}
					}
					if (GUILayout.Button("Update lower joint limit values", new GUILayoutOption[0]))
					{
						foreach (var obj in targets)
						{
							var jnt = (XdeHingeJoint)obj;
							jnt.SetMinValue(jnt.minValue);
						}
					}
					if (GUILayout.Button("Update upper joint limit values", new GUILayoutOption[0]))
					{
						foreach (var obj in targets)
						{
							var jnt = (XdeHingeJoint)obj;
							jnt.SetMaxValue(jnt.maxValue);
						}
					}

				}
			}

			// When the reduction mode was drawn at the top, only stiffness is drawn here;
			// otherwise reduction and stiffness are drawn together.
			if( displayJointReductionOnTop )
				XdeJointEditor.DisplayJointStiffness(serializedObject, reductionModeProp,
					transStiffnessProp, rotStiffnessProp, transDampingProp, rotDampingProp);
			else 
				XdeJointEditor.DisplayJointReductionAndStiffness( serializedObject, reductionModeProp, 
					transStiffnessProp, rotStiffnessProp, transDampingProp, rotDampingProp );
			

			// Controller and monitor buttons are offered for reduced joints in edit mode only.
			if (isReduced &&  !XdeSceneInspector.IsPhysicActive)
			{
				XdeHingeJointInspector.AddHelperButtons(tBeh.gameObject, targets);
			}
			// Apply serialised changes back to the object
			serializedObject.ApplyModifiedProperties();
		}

		/// <summary>
		/// Shows add-component buttons based on the given game object only, but each click adds the
		/// component to every target's game object that lacks it. Targets must be MonoBehaviours,
		/// since each is cast to reach its game object. Undo.AddComponent makes each addition
		/// undoable.
		/// </summary>
		public static void AddHelperButtons(GameObject gameObject, UnityEngine.Object[] targets)
		{
			// Any one of the three controller types hides all three add buttons.
			bool hasController = (gameObject.GetComponent<XdeUnitJointPDController>() != null ||
				gameObject.GetComponent<XdeJointEffort>() != null || gameObject.GetComponent<XdeJointDryFrictionControl> () != null);
			if (hasController==false)
			{
                GUILayout.Space(10);
                if (GUILayout.Button(new GUIContent("Add PD Coupling", "Add spring-like control of joint"), new GUILayoutOption[0]))
				{
					foreach (var t in targets)
					{
						var g = ((MonoBehaviour)t).gameObject;
						if (g.GetComponent<XdeUnitJointPDController>() == null)
						{
							Undo.AddComponent<XdeUnitJointPDController>(g);
						}
					}
				}

				if (GUILayout.Button(new GUIContent("Add Joint Effort", "Add motor-like control of joint"), new GUILayoutOption[0]))
				{
					foreach (var t in targets)
					{
						var g = ((MonoBehaviour)t).gameObject;
						if (g.GetComponent<XdeJointEffort>() == null)
						{
							Undo.AddComponent<XdeJointEffort>(g.gameObject);
						}
					}
				}

				if (GUILayout.Button("Add Dry Friction Control", new GUILayoutOption[0]))
				{
					foreach (var t in targets)
					{
						var g = ((MonoBehaviour)t).gameObject;
						if (g.GetComponent<XdeJointDryFrictionControl>() == null)
						{
							Undo.AddComponent<XdeJointDryFrictionControl>(g);
						}
					}
				}
			}
            // The monitor check is independent of the controllers, so a monitor can be added
            // alongside any of them.
            bool hasMonitor = gameObject.GetComponent<XdeUnitJointMonitor>() != null;
            if (hasMonitor == false)
			{
                GUILayout.Space(10);
                if (GUILayout.Button("Add monitor", new GUILayoutOption[0]))
				{
					foreach (var t in targets)
					{
						var g = ((MonoBehaviour)t).gameObject;
                        if (g.GetComponent<XdeUnitJointMonitor>() == null)
						{
                            Undo.AddComponent<XdeUnitJointMonitor>(g);
						}
					}
				}
			}
		}
		/// <summary>
		/// Removes v's component along direction and normalizes the rest, so direction must be unit
		/// length; for example, direction (0,1,0) and v (1,2,0) give dot 2 and result (1,0,0). A v
		/// parallel to direction leaves a near-zero vector, which normalized returns as zero.
		/// </summary>
		private static Vector3 ComputeTangentialComponent(Vector3 direction, Vector3 v)
		{
		    var prodscal = Vector3.Dot(direction, v);
		    return (v - direction * prodscal).normalized;
		}

	    /// <summary>
	    /// Static so it can be called with any joint and explicit values; angles are in degrees
	    /// because they feed Quaternion.AngleAxis and DrawSolidArc, and every angle is drawn
	    /// relative to jointReferenceAngle.
	    /// </summary>
	    public static void DrawHandles (XdeJoint joint, Transform configurationTransform,
	        Vector3 jointCenter, Vector3 jointAxis, bool jointUseMin, float jointMinValue,
	        bool jointUseMax, float jointMaxValue,
	        double jointReferenceAngle, double jointInitialAngle)
	    {
	        Vector3 center, axis;
	        // Without a configuration transform, the center is scaled by the parent body's lossy
	        // scale (when a parent body is set) and placed by the joint's parent position, whose
	        // rotation also orients the axis.
	        if (configurationTransform == null)
	        {
	            var jointTransform = joint.ParentPosition;
	            if (joint.parentBody != null)
	                center = jointTransform * Vector3.Scale(joint.parentBody.transform.lossyScale, jointCenter);
	            else
	                center = jointTransform * jointCenter;
	            axis = jointTransform.rotation * jointAxis;
	        }
	        else
	        {
	            center = configurationTransform.TransformPoint(jointCenter);
	            axis = configurationTransform.TransformDirection(jointAxis);
	        }

	        // Handle color shows whether the joint is reduced; only reduced joints get the angle
	        // lines and arcs below.
	        var isReduced = (joint.reductionMode != ReductionMode.NOT_REDUCED);
	        if (isReduced)
	        {
	            Handles.color = XdeJointEditor.ReducedColor;
	        }
	        else
	        {
	            Handles.color = XdeJointEditor.UnReducedColor;
	        }
	        // Handle size keeps the drawings at a constant screen size; the discs sit at 1.3 and 2
	        // times it.
	        var size = HandleUtility.GetHandleSize(center);
	        HandleHelper.DrawAxis (center, axis, size, 30);
	        Handles.DrawWireDisc(center, axis, size * 1.3f);
            Handles.DrawWireDisc(center, axis, size * 2f);

            // Angle lines and arcs are drawn only outside play mode.
            if (!Application.isPlaying)
	        {
	            // The zero-angle direction points from the center toward the child body, or toward
	            // the joint's own object when no child is set, projected into the plane of
	            // rotation.
	            var childTransform = (joint.childBody != null) ? joint.childBody.transform : joint.transform;

	            axis.Normalize();
	            Vector3 worldY = childTransform.position - center;
	            var arrowDirection = ComputeTangentialComponent(axis, worldY);
	            // Falls back when the child lies on the axis: first to up, then to right if up is
	            // also parallel, in the configuration transform's frame when one is set. The
	            // chosen fallback is used unprojected.
	            if (arrowDirection == Vector3.zero)
	            {
	                if (configurationTransform != null)
	                    arrowDirection = configurationTransform.rotation * Vector3.up;
	                else
	                    arrowDirection = Vector3.up;
	                if (ComputeTangentialComponent(axis, arrowDirection) == Vector3.zero)
	                {
	                    if (configurationTransform != null)
	                        arrowDirection = configurationTransform.rotation * Vector3.right;
	                    else
	                        arrowDirection = Vector3.right;
	                }
	            }

	            if (isReduced)
	            {
	                // Lines reach the inner disc radius: red for max, blue for min, green for the
	                // initial angle and yellow for the reference angle (zero rotation).
	                var addVector = arrowDirection * size * 1.3f;
	                if (jointUseMax)
	                {
	                    Handles.color = new Color(1, 0, 0, 0.2f);
	                    Handles.DrawLine(center, Quaternion.AngleAxis((float)(jointMaxValue - jointReferenceAngle), axis) * addVector + center);
	                }

	                if (jointUseMin)
	                {
	                    Handles.color = new Color(0, 0, 1, 0.2f);
	                    Handles.DrawLine(center, Quaternion.AngleAxis((float)(jointMinValue - jointReferenceAngle), axis) * addVector + center);
	                }

	                Handles.color = new Color(0, 1, 0, 0.2f);
	                Handles.DrawLine(center, Quaternion.AngleAxis((float)(jointInitialAngle - jointReferenceAngle), axis) * addVector + center);

	                Handles.color = new Color(1, 1, 0, 0.2f);
	                Handles.DrawLine(center, Quaternion.AngleAxis(0, axis) * addVector + center);

	                // Arc width in degrees for the fading marks drawn past a single limit.
	                int step = 40;
	                Handles.color = new Color(1, 1, 1, 0.2f);
	                // With both limits, one solid arc starts at the max direction and sweeps back
	                // by max minus min; for example, reference 0, min -30 and max 60 start at 60
	                // and sweep -90 to reach -30.
	                if (jointUseMin & jointUseMax)
	                {
	                    Handles.DrawSolidArc(center, axis,
	                        Quaternion.AngleAxis((float)(jointMaxValue - jointReferenceAngle), axis) * arrowDirection,
	                        -(jointMaxValue - jointMinValue),
	                        size);
	                }
	                else if (jointUseMin)
	                {
	                    // With only a min limit, a 40 degree arc starts at min, followed by fading
	                    // arcs starting at min+50 (20 degrees), min+80 (10 degrees) and min+100 (5
	                    // degrees); integer division gives 40*3/2=60 and 40*7/4=70.
	                    Handles.DrawSolidArc(center, axis,
	                        Quaternion.AngleAxis((float)(jointMinValue - jointReferenceAngle), axis) * arrowDirection,
	                        step,
	                        size);

	                    Handles.color = new Color(1, 1, 1, 0.15f);
	                    Handles.DrawSolidArc(center, axis,
	                        Quaternion.AngleAxis((float)(jointMinValue - jointReferenceAngle + (step + 10)),
	                            axis) * arrowDirection,
	                        step / 2, size);

	                    Handles.color = new Color(1, 1, 1, 0.1f);
	                    Handles.DrawSolidArc(center, axis,
	                        Quaternion.AngleAxis((float)(jointMinValue - jointReferenceAngle + (step * 3 / 2 + 20)),
	                            axis) * arrowDirection,
	                        step / 4, size);

	                    Handles.color = new Color(1, 1, 1, 0.05f);
	                    Handles.DrawSolidArc(center, axis,
	                        Quaternion.AngleAxis((float)(jointMinValue - jointReferenceAngle + (step * 7 / 4 + 30)),
	                            axis) * arrowDirection,
	                        step / 8, size);
	                }
	                else if (jointUseMax)
	                {
	                    // With only a max limit, the same pattern is mirrored with negative
	                    // offsets and sweeps, fading toward smaller angles.
	                    Handles.DrawSolidArc(center, axis,
	                        Quaternion.AngleAxis((float)(jointMaxValue - jointReferenceAngle), axis) * arrowDirection,
	                        -step, size);

	                    Handles.color = new Color(1, 1, 1, 0.15f);
	                    Handles.DrawSolidArc(center, axis,
	                        Quaternion.AngleAxis((float)(jointMaxValue - jointReferenceAngle - (step + 10)),
	                            axis) * arrowDirection,
	                        -step / 2, size);

	                    Handles.color = new Color(1, 1, 1, 0.1f);
	                    Handles.DrawSolidArc(center, axis,
	                        Quaternion.AngleAxis((float)(jointMaxValue - jointReferenceAngle - (step * 3 / 2 + 20)),
	                            axis) * arrowDirection,
	                        -step / 4, size);

	                    Handles.color = new Color(1, 1, 1, 0.05f);
	                    Handles.DrawSolidArc(center, axis,
	                        Quaternion.AngleAxis((float)(jointMaxValue - jointReferenceAngle - (step * 7 / 4 + 30)),
	                            axis) * arrowDirection,
	                        -step / 8, size);
	                }
	            }
	        }
	    }

        /// <summary>
        /// Draws nothing without a target, while physics runs, or for an inactive component;
        /// otherwise it hands the primary target's fields to DrawHandles.
        /// </summary>
        public void OnSceneGUI ()
		{
			if (target == null)
				return;

			if (XdeSceneInspector.IsPhysicActive)
				return;

			XdeHingeJoint tBeh = (XdeHingeJoint)target;
			if (!tBeh.isActiveAndEnabled)
				return;

		    DrawHandles(tBeh, tBeh.configurationTransform, tBeh.center, tBeh.axis, tBeh.useMin, tBeh.minValue, tBeh.useMax,
		        tBeh.maxValue, tBeh.referenceAngle, tBeh.initialAngle);
		}
	}
}
