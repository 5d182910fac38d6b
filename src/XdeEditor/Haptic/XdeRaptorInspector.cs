/*
 * Draws the Unity inspector for an XdeRaptor component. It shows connection settings, which switch
 * between an IP address and EtherCAT bus fields, then a base-frame orientation picker and the
 * stiffness and damping gains. While physics runs it also shows buttons that push or read the
 * gains. OnEnable caches the serialized properties that OnInspectorGUI draws on each repaint. The
 * orientation preset is derived from baseFrame.x and kept in frameViewInitial between repaints. On
 * any GUI change, the chosen preset and Y rotation are written back to baseFrame under an undo
 * record.
 */
using System;
using UnityEngine;
using UnityEditor;
using XdeEditor.Core;
using RalmeTor.Core;
using RalmeTor.Haptic;

namespace XdeEditor.Haptic
{
        // the class, not the haptic SDK's namespace of the same name
        using XdeRaptor = RalmeTor.Haptic.XdeRaptor;
        [CustomEditor (typeof(XdeRaptor))]
        public class XdeRaptorInspector : Editor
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
		SerializedProperty brProp;
		SerializedProperty btProp;
                SerializedProperty conductorProp;
                SerializedProperty connectAtStartProp;
                SerializedProperty connectionProp;
		SerializedProperty ethercatCardProp;
		SerializedProperty ethercatSlotProp;
		SerializedProperty ethercatOffsetProp;
                SerializedProperty krProp;
		SerializedProperty ktProp;
		SerializedProperty paramProp;
                SerializedProperty scriptProp;

                void OnEnable ()
                {
			this.addressProp = serializedObject.FindProperty ("address");
                        this.baseFrameProp = serializedObject.FindProperty ("baseFrame");
			this.brProp = serializedObject.FindProperty ("br");
			this.btProp = serializedObject.FindProperty ("bt");
			this.conductorProp = serializedObject.FindProperty ("conductor");
                        this.connectAtStartProp = serializedObject.FindProperty ("connectAtStart");
                        this.connectionProp = serializedObject.FindProperty ("connection");
                        // Computed once per enable: the conductor field appears only when the open
                        // scenes hold more than one XdeRaptor, inactive ones included. Adding or
                        // removing one takes effect the next time the inspector is enabled.
                        this.displayConductor = FindObjectsByType<XdeRaptor> (FindObjectsInactive.Include, FindObjectsSortMode.None).Length > 1;
			this.ethercatCardProp = serializedObject.FindProperty ("ethercatCard");
			this.ethercatSlotProp = serializedObject.FindProperty ("ethercatSlot");
			this.ethercatOffsetProp = serializedObject.FindProperty ("ethercatOffset");
			this.krProp = serializedObject.FindProperty ("kr");
			this.ktProp = serializedObject.FindProperty ("kt");
			this.paramProp = serializedObject.FindProperty ("param");
                        this.scriptProp = serializedObject.FindProperty("m_Script");
                }

                public override void OnInspectorGUI ()
                {
                        // Draws the script reference greyed out so it cannot be reassigned, then
                        // restores GUI.enabled at once so the later fields stay editable.
                        GUI.enabled = false;
                        EditorGUILayout.PropertyField(scriptProp);
                        GUI.enabled = true;
                        XdeRaptor script = (XdeRaptor)target;

			EditorGUILayout.LabelField ("Connection parameters", EditorStyles.boldLabel);
                        EditorGUILayout.PropertyField (connectionProp);
                        // Branches on the component's stored value rather than on the property.
                        // Switching the connection type therefore shows the other set of fields
                        // only after the change is applied and the inspector redraws.
                        if (script.connection == XdeRaptor.CONNECTION.ETHERNET) {
				EditorGUILayout.PropertyField (addressProp, new GUIContent("Address", "IP address used to contact the haptic device"));
			} else {
				EditorGUILayout.PropertyField (ethercatCardProp, new GUIContent("Ethercat card", "CIFX card number (Linux only), typically 0"));
				EditorGUILayout.PropertyField (ethercatSlotProp, new GUIContent("Ethercat slot", "CIFX card slot setting, typically 1"));
				EditorGUILayout.PropertyField (ethercatOffsetProp, new GUIContent("Ethercat offset", "Offset on the bus, typically 0"));
			}
			EditorGUILayout.PropertyField (paramProp, new GUIContent("Param file"));
			EditorGUILayout.PropertyField (connectAtStartProp, new GUIContent("Connect at start", "Connect to the device as soon as the simulation starts"));
			if (displayConductor) {
			        EditorGUILayout.PropertyField (conductorProp);
			}

                        // Seeds the Y field with the stored angle. The float field below may
                        // replace it, and the write-back compares it against the stored value.
                        float rotationY = script.baseFrame.y;
                        // Once the view is CUSTOM it stays CUSTOM until the user picks a preset,
                        // even if baseFrame.x later equals a preset angle. The comparisons are
                        // exact, so an x of 90.001 counts as CUSTOM.
                        if (frameViewInitial != VirtuoseOrientation.CUSTOM) {
                                if (script.baseFrame.x == 90 || script.baseFrame.x == -270) {
                                        frameViewInitial = VirtuoseOrientation.UPSIDE_DOWN;
                                } else if (script.baseFrame.x == -90 || script.baseFrame.x == 270) {
                                        frameViewInitial = VirtuoseOrientation.UPRIGHT;
				} else {
                                        frameViewInitial = VirtuoseOrientation.CUSTOM;
                                }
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

                        // Draws the default field for every serialized property except the script
                        // reference.
                        DrawPropertiesExcluding(serializedObject, new string[] {"m_Script"});
                        
                        if (GUI.changed) {
				// Must come before the direct writes to script.baseFrame below, because Unity
				// snapshots the object at this call; that snapshot is what makes those writes
				// undoable.
				Undo.RecordObject (script, "Change XDE Raptor");
				// Picking a preset rewrites X and Y and keeps Z. For example, baseFrame (-90, 30,
				// 0) with UPSIDE_DOWN chosen becomes (90, 30, 0). Choosing CUSTOM leaves baseFrame
				// as it is and changes only the view.
				if (frameViewInitial != newFrameView) {
					if (newFrameView == VirtuoseOrientation.UPRIGHT) {
						script.baseFrame = new Vector3 (-90f, rotationY, script.baseFrame.z);
					} else if (newFrameView == VirtuoseOrientation.UPSIDE_DOWN) {
						script.baseFrame = new Vector3 (90f, rotationY, script.baseFrame.z);
                                        }
					frameViewInitial = newFrameView;
				}
				// Applies an edited Y angle under a preset. For example, (-90, 30, 0) with 45
				// typed into the Y field becomes (-90, 45, 0).
				if (newFrameView != VirtuoseOrientation.CUSTOM && rotationY != script.baseFrame.y) {
                                        script.baseFrame = new Vector3 (script.baseFrame.x, rotationY, script.baseFrame.z);
				}
                                // Commits the edits made through the property fields; the
                                // baseFrame writes above went straight to the object. SetDirty
                                // then marks the object as changed so the edit gets saved.
                                serializedObject.ApplyModifiedProperties();
				EditorUtility.SetDirty (script);
			}

			// These buttons appear only while XdeSceneInspector reports physics as active. Send
			// Gains passes the component's current kt, kr, bt and br values.
			if (XdeSceneInspector.IsPhysicActive) {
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
