/*
 * Draws the Unity inspector for an XdeVirtuose component. It shows the address, an optional
 * conductor field, a base-frame orientation picker, translation and rotation gains, and
 * speed-control settings whose detail fields appear only for the enabled modes. OnEnable caches
 * the serialized properties. OnInspectorGUI classifies baseFrame.x into an orientation preset kept
 * in frameViewInitial, and on any GUI change writes the chosen preset and Y rotation back to
 * baseFrame under an undo record. While physics runs, buttons push speed-control settings or gains
 * to the component, or read the gains back.
 */
using System;
using UnityEngine;
using UnityEditor;
using XdeEditor.Core;
using RalmeTor.Core;
using RalmeTor.Haptic;

namespace XdeEditor.Haptic
{
        [CustomEditor (typeof(XdeVirtuose))]
        public class XdeVirtuoseInspector : Editor
        {
                /// <summary>
                /// Presets for the base frame: UPRIGHT means an X rotation of -90 (or 270) degrees,
                /// UPSIDE_DOWN means 90 (or -270), and CUSTOM covers any other value, which is
                /// edited as a full vector.
                /// </summary>
                public enum VirtuoseOrientation
                {
                        UPRIGHT,
                        UPSIDE_DOWN,
                        CUSTOM
                };

                /// <summary>
                /// Holds the orientation shown on the last repaint and lives only as long as this
                /// editor instance. It starts at 0, which is UPRIGHT and not CUSTOM, so the first
                /// repaint classifies it from baseFrame.x.
                /// </summary>
                private VirtuoseOrientation frameViewInitial = 0;
                private bool displayConductor = false;

		SerializedProperty addressProp;
                SerializedProperty baseFrameProp;
		SerializedProperty conductorProp;
                SerializedProperty brProp;
                SerializedProperty btProp;
                SerializedProperty krProp;
                SerializedProperty ktProp;
                SerializedProperty scriptProp;
                SerializedProperty speedControlTranslationActiveProp;
                SerializedProperty speedControlRotationActiveProp;
                SerializedProperty speedControlRadiusProp;
                SerializedProperty speedControlFactorProp;
                SerializedProperty speedControlAngleProp;

                void OnEnable ()
                {
			this.addressProp = serializedObject.FindProperty ("address");
                        this.baseFrameProp = serializedObject.FindProperty ("baseFrame");
			this.conductorProp = serializedObject.FindProperty ("conductor");
                        // Computed once per enable: the conductor field appears only when the open
                        // scenes hold more than one XdeVirtuose, inactive ones included. A change
                        // in that count takes effect the next time the inspector is enabled.
                        this.displayConductor = FindObjectsByType<XdeVirtuose> (FindObjectsInactive.Include, FindObjectsSortMode.None).Length > 1;
                        this.brProp = serializedObject.FindProperty("br");
			this.btProp = serializedObject.FindProperty("bt");
                        this.krProp = serializedObject.FindProperty("kr");
			this.ktProp = serializedObject.FindProperty("kt");
                        this.scriptProp = serializedObject.FindProperty("m_Script");
                        this.speedControlTranslationActiveProp = serializedObject.FindProperty("speedControlTranslationActive");
                        this.speedControlRotationActiveProp = serializedObject.FindProperty("speedControlRotationActive");
                        this.speedControlRadiusProp = serializedObject.FindProperty("speedControlRadius");
                        this.speedControlFactorProp = serializedObject.FindProperty("speedControlFactor");
                        this.speedControlAngleProp = serializedObject.FindProperty("speedControlAngle");
                }

                public override void OnInspectorGUI ()
                {
                        // Shows the script reference read-only, then re-enables the GUI so the
                        // fields that follow stay editable.
                        GUI.enabled = false;
                        EditorGUILayout.PropertyField(scriptProp);
                        GUI.enabled = true;
                        
                        XdeVirtuose script = (XdeVirtuose)target;

                        // Seeds the Y field with the stored angle; the write-back later compares
                        // the edited value against this stored one.
                        float rotationY = script.baseFrame.y;
                        // Once the view is CUSTOM it stays CUSTOM until the user picks a preset.
                        // Otherwise it is reclassified on every repaint, using exact comparisons,
                        // so an x of -90.5 counts as CUSTOM.
                        if (frameViewInitial != VirtuoseOrientation.CUSTOM) {
                                if (script.baseFrame.x == 90 || script.baseFrame.x == -270) {
                                        frameViewInitial = VirtuoseOrientation.UPSIDE_DOWN;
                                } else if (script.baseFrame.x == -90 || script.baseFrame.x == 270) {
                                        frameViewInitial = VirtuoseOrientation.UPRIGHT;
				} else {
                                        frameViewInitial = VirtuoseOrientation.CUSTOM;
                                }
                        }
			EditorGUILayout.LabelField ("Connection parameters", EditorStyles.boldLabel);
			EditorGUILayout.PropertyField (addressProp, new GUIContent("Address", "Address and ports used to contact the haptic device. Format ip[:port][\\#aport]"));
			if (displayConductor) {
			        EditorGUILayout.PropertyField (conductorProp);
			}

			EditorGUILayout.LabelField ("Base Frame", EditorStyles.boldLabel);
			VirtuoseOrientation newFrameView = (VirtuoseOrientation)EditorGUILayout.EnumPopup ("  Configuration", frameViewInitial);
			// A preset fixes X, so only the Y angle is editable. CUSTOM exposes the whole
			// baseFrame vector instead.
			if (newFrameView != VirtuoseOrientation.CUSTOM) {
				rotationY = EditorGUILayout.FloatField (new GUIContent ("  Rotation around Y", "Rotation around the vertical axis of the base frame. Assumes the virtuose device is placed on a horizontal surface"), rotationY);
			} else {
				EditorGUILayout.PropertyField (baseFrameProp, new GUIContent("  Rotation", "Complete base frame axis"));
			}

			EditorGUILayout.LabelField ("Translation", EditorStyles.boldLabel);
                        EditorGUILayout.BeginHorizontal ();
				EditorGUILayout.PropertyField (ktProp, new GUIContent("  Stiffness"));
				EditorGUILayout.PropertyField (btProp, new GUIContent("  Damping"));
                        EditorGUILayout.EndHorizontal ();

			EditorGUILayout.LabelField ("Rotation", EditorStyles.boldLabel);
                        EditorGUILayout.BeginHorizontal ();
				EditorGUILayout.PropertyField (krProp, new GUIContent("  Stiffness"));
				EditorGUILayout.PropertyField (brProp, new GUIContent("  Damping"));
                        EditorGUILayout.EndHorizontal ();

			EditorGUILayout.LabelField ("Speed control", EditorStyles.boldLabel);
                        EditorGUILayout.BeginHorizontal ();
				EditorGUILayout.PropertyField (speedControlTranslationActiveProp, new GUIContent("  Translation"));
				EditorGUILayout.PropertyField (speedControlRotationActiveProp, new GUIContent("  Rotation"));
                        EditorGUILayout.EndHorizontal ();
                        // The detail fields follow the component's stored flags, so ticking a box
                        // reveals its field once the change is applied and the inspector redraws.
                        // The speed factor shows when either mode is on.
                        if (script.speedControlTranslationActive) {
				EditorGUILayout.PropertyField (speedControlRadiusProp, new GUIContent("  Radius", "Distance of activation for the speed control"));
                        }
                        if (script.speedControlRotationActive) {
				EditorGUILayout.PropertyField (speedControlAngleProp, new GUIContent("  Angle", "Cone of activation for the speed control"));
                        }
                        if (script.speedControlTranslationActive || script.speedControlRotationActive) {
				EditorGUILayout.PropertyField (speedControlFactorProp, new GUIContent("  Speed Factor"));
			}

                        // Draws the default field for every serialized property except the script
                        // reference.
                        DrawPropertiesExcluding(serializedObject, new string[] {"m_Script"});
                        
                        if (GUI.changed) {
				// Must come before the direct writes to script.baseFrame below, because Unity
				// snapshots the object at this call; that snapshot is what makes those writes
				// undoable.
				Undo.RecordObject (script, "Change XDE Virtuose");
				// Picking a preset rewrites X and Y and keeps Z. For example, baseFrame (90, 15,
				// 0) with UPRIGHT chosen becomes (-90, 15, 0). Choosing CUSTOM leaves baseFrame as
				// it is and changes only the view.
				if (frameViewInitial != newFrameView) {
					if (newFrameView == VirtuoseOrientation.UPRIGHT) {
						script.baseFrame = new Vector3 (-90f, rotationY, script.baseFrame.z);
					} else if (newFrameView == VirtuoseOrientation.UPSIDE_DOWN) {
						script.baseFrame = new Vector3 (90f, rotationY, script.baseFrame.z);
                                        }
					frameViewInitial = newFrameView;
				}
				// Applies an edited Y angle under a preset. For example, (90, 15, 0) with 60 typed
				// into the Y field becomes (90, 60, 0).
				if (newFrameView != VirtuoseOrientation.CUSTOM && rotationY != script.baseFrame.y) {
                                        script.baseFrame = new Vector3 (script.baseFrame.x, rotationY, script.baseFrame.z);
				}
                                // Commits the edits made through the property fields; the
                                // baseFrame writes above went straight to the object. SetDirty
                                // then marks the object so the edit gets saved.
                                serializedObject.ApplyModifiedProperties();
				EditorUtility.SetDirty (script);
			}

			// These buttons appear only while XdeSceneInspector reports physics as active. Send
			// Gains passes the component's current kt, kr, bt and br values, and the first button
			// calls ConfigureSpeedControl.
			if (XdeSceneInspector.IsPhysicActive) {
				if (GUILayout.Button ("Update Sphere control parameters")) {
					script.ConfigureSpeedControl ();
				}
				if (GUILayout.Button ("Send Gains")) {
					script.SetGains (script.kt, script.kr, script.bt, script.br);
				}
				if (GUILayout.Button ("Read Gains")) {
					script.GetGains ();
				}
			}
		}
	}
}
