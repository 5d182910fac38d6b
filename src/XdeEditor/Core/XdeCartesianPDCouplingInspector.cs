/*
 * Inspector for Cartesian PD coupling components, with multi-object editing. Saturation settings
 * are drawn as immediate-mode fields seeded from the first target. When anything changed, they are
 * copied to every selected target. The enable-on-start flag is a serialized property shown only
 * outside simulation. While physics is active, buttons send each target's gains again and switch
 * coupling on or off for all targets.
 */
using UnityEngine;
using UnityEditor;

using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeCartesianPDcoupling))]
    [CanEditMultipleObjects]
    public class XdeCartesianPDCouplingInspector : Editor
    {
        SerializedProperty enableOnStartProp;

        void OnEnable()
        {
            enableOnStartProp = serializedObject.FindProperty("enableOnStart");
        }

        public override void OnInspectorGUI()
        {
            XdeCartesianPDcoupling t = target as XdeCartesianPDcoupling;

            base.DrawDefaultInspector();

            // Saturation parameters
            bool saturationEnabled = EditorGUILayout.Toggle(new GUIContent("Enable Saturation"),t.saturationEnabled);
            // Threshold fields show only while saturation is on; otherwise the value is 0. The
            // later writes are guarded by saturationEnabled, so stored thresholds are not
            // overwritten with that 0.
            double linearThreshold = saturationEnabled ? EditorGUILayout.DoubleField("  Linear Saturation Threshold", t.linearSaturationThreshold) : 0;
            double angularThreshold = saturationEnabled ? EditorGUILayout.DoubleField("  Angular Saturation Threshold", t.angularSaturationThreshold) : 0;

            if(!XdeSceneInspector.IsPhysicActive)
            {
                EditorGUILayout.PropertyField(enableOnStartProp, new GUIContent("Activate At Start", ""));
            }

            // GUI.changed also covers edits made in the default inspector drawn above.
            if (GUI.changed)
            {
                Undo.RecordObject(target, "CartesianPDCoupling Change");
                serializedObject.ApplyModifiedProperties();

                // Each setting is compared with the first target and, if it differs, written to
                // all targets. Values that differ across the selection are only unified when the
                // shown value is edited.
                if (t.saturationEnabled != saturationEnabled)
                {
                    foreach (XdeCartesianPDcoupling x in targets)
                    {
                        x.saturationEnabled = saturationEnabled;
                    }
                }

                if (saturationEnabled && t.linearSaturationThreshold != linearThreshold)
                {
                    foreach (XdeCartesianPDcoupling x in targets)
                    {
                        x.linearSaturationThreshold = linearThreshold;
                    }
                }

                if (saturationEnabled && t.angularSaturationThreshold != angularThreshold)
                {
                    foreach (XdeCartesianPDcoupling x in targets)
                    {
                        x.angularSaturationThreshold = angularThreshold;
                    }
                }

                // The fields above are written directly, bypassing serializedObject, so every
                // target is marked dirty so the change is saved.
                foreach (XdeCartesianPDcoupling x in targets)
                {
                    EditorUtility.SetDirty(x);
                }
            }

            if (XdeSceneInspector.IsPhysicActive)
            {
                // Update gains at runtime
                if (GUILayout.Button("Update gains"))
                {
                    foreach (XdeCartesianPDcoupling x in targets)
                    {
                        // Passes each target's current kt, kr, bt and br back to it, so edited
                        // gain fields reach the running coupling.
                        x.SetGains(x.kt, x.kr, x.bt, x.br);
                    }
                }

                // Only one of the two buttons is drawn, chosen by the first target's
                // CouplingEnabled, and a click applies to every selected target.
                if (t.CouplingEnabled && GUILayout.Button("Disable coupling"))
                {
                    foreach (XdeCartesianPDcoupling x in targets)
                    {
                        x.EnableCoupling(false);
                    }
                }
                if (!t.CouplingEnabled && GUILayout.Button("Enable coupling"))
                {
                    foreach (XdeCartesianPDcoupling x in targets)
                    {
                        x.EnableCoupling(true);
                    }
                }
            }
        }
    }
}
