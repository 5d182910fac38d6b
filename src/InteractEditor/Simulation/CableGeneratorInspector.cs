/*
 * Custom Unity inspector for one or more selected CableGenerator components. It shows cable
 * length, radius and node count, and it edits the nodes-per-meter density, the material and the
 * preformed flag. It also offers regeneration for cables that have no beam. OnEnable caches
 * serialized property handles, and OnInspectorGUI draws them through DrawCableInfo and then
 * DrawCableProperties. Each edit is applied to the serialized object before each target's cable is
 * rebuilt from its spline, so the rebuild sees the new value.
 */
using System;
using Interact.Core;
using Interact.Simulation;
using UnityEditor;
using UnityEngine;
using XdeGeometry;
using BeamMaterial = RalmeTor.Core.BeamMaterial;

namespace InteractEditor.Simulation
{
    [CustomEditor(typeof(CableGenerator))]
    [CanEditMultipleObjects]
    public class CableGeneratorInspector : Editor
    {
        /// <summary>
        /// Handles into the serialized CableGenerator, resolved once in OnEnable and reused on
        /// every repaint; the material handles point inside the nested m_cable.m_material object.
        /// </summary>
        private SerializedProperty m_nodesPerMeter;
        private SerializedProperty m_material;
        private SerializedProperty m_density;
        private SerializedProperty m_young;
        private SerializedProperty m_poissonRatio;
        private SerializedProperty m_isPreformed;

        private void OnEnable()
        {
            m_nodesPerMeter = serializedObject.FindProperty("m_nodesPerMeter");
            // Despite the field name, this handle is the material's type enum, which decides below
            // whether the numeric fields are editable.
            m_material = serializedObject.FindProperty("m_cable.m_material.m_type");
            m_density = serializedObject.FindProperty("m_cable.m_material.m_density");
            m_young = serializedObject.FindProperty("m_cable.m_material.m_young");
            m_poissonRatio = serializedObject.FindProperty("m_cable.m_material.m_poissonRatio");
            m_isPreformed = serializedObject.FindProperty("m_cable.m_isPreformed");
        }

        public override void OnInspectorGUI()
        {
            // Pulls current component values into the serialized object so the fields drawn below
            // reflect changes made elsewhere, such as by a regeneration.
            serializedObject.Update();

            var regenerationRequested = false;
            GUI.enabled = true;
            // A single selected generator with neither a beam on its Cable nor an XdeCircularBeam
            // in its children is enough to show the regenerate button; destroyed targets are
            // skipped.
            foreach (CableGenerator cable in targets)
            {
                if (!cable)
                {
                    continue;
                }

                if (!cable.Cable.CircularBeam && !cable.GetComponentInChildren<RalmeTor.Core.XdeCircularBeam>())
                {
                    regenerationRequested = true;
                }
            }

            if (regenerationRequested)
            {
                if (GUILayout.Button("RegenerateCable"))
                {
                    RegenerateAllCables();
                }
                // Disables every field drawn after the button until DrawCableProperties sets
                // GUI.enabled back to true, so info and material fields are read-only while a
                // cable lacks its beam.
                GUI.enabled = false;
            }

            DrawCableInfo();
            DrawCableProperties();
        }

        private void RegenerateAllCables()
        {
            foreach (CableGenerator cable in targets)
            {
                if (!cable)
                {
                    continue;
                }

                // Same test as the button check, so only the generators without a beam are
                // regenerated and healthy ones in a mixed selection stay untouched.
                if (!cable.Cable.CircularBeam && !cable.GetComponentInChildren<RalmeTor.Core.XdeCircularBeam>())
                {
                    cable.GenerateCableFromSpline(cable.gameObject, true);
                }
            }
        }

        private void DrawCableInfo()
        {
            GUILayout.Space(10);
            EditorGUILayout.LabelField("Cable Information", EditorStyles.boldLabel);
            EditorGUI.indentLevel = 1;
            var cable = (CableGenerator)target;
            if (!cable) return;
            // With several targets selected, length, radius and node count show "--" instead of
            // the first target's values.
            string cableLength = targets.Length > 1 ? "--" : cable.GetCableLengthString("F3");
            EditorGUILayout.LabelField("Total length", cableLength + " m");
            string averageCableRadius;
            if (targets.Length > 1) averageCableRadius = "--";
            else
            {
                // Radius is stored in meters and shown in millimeters, for example 0.0025 m
                // becomes 2.5 and prints as "2.50".
                var radius = cable.Cable.Radius * 1.0e3;
                averageCableRadius = radius.ToString("F");
            }

            EditorGUILayout.LabelField("Average Radius", averageCableRadius + " mm");

            EditorGUI.BeginChangeCheck();
            EditorGUILayout.PropertyField(m_nodesPerMeter,
                                          new GUIContent("Number of nodes per meter"));
            // The density edit is applied first, then each target's generator, beam and attach
            // points are recorded for undo before UpdateCableFromSpline changes them, so undo can
            // restore the old node layout.
            if (EditorGUI.EndChangeCheck())
            {
                Undo.SetCurrentGroupName("Change number of nodes per meter");
                int group = Undo.GetCurrentGroup();

                serializedObject.ApplyModifiedProperties();
                foreach (var o in targets)
                {
                    var t = (CableGenerator)o;
                    Undo.RecordObject(t, "Change number of nodes per meter");
                    Undo.RecordObject(t.Cable.CircularBeam, "Change number of nodes per meter");
                    UnityEngine.Object[] attachPointSaved = t.Cable.CircularBeam.attachPoints;
                    Undo.RecordObjects(attachPointSaved, "Change number of nodes per meter");
                    t.UpdateCableFromSpline(t.GetComponent<UnityEngine.Splines.SplineContainer>().Spline);
                }

                // Merges the per-target records made since the group was read into one undo step
                // named after the density change.
                Undo.CollapseUndoOperations(group);
            }

            string numberOfNodes;
            if (targets.Length > 1) numberOfNodes = "--";
            else
            {
                var nodeCount                         = cable.Cable.NumberOfNodes;
                numberOfNodes = nodeCount.ToString();
            }
            EditorGUILayout.LabelField("Number of nodes", numberOfNodes);
            EditorGUI.indentLevel = 0;
        }

        private void DrawCableProperties()
        {
            GUILayout.Space(10);
            EditorGUILayout.LabelField("Cable Properties", EditorStyles.boldLabel);
            EditorGUI.indentLevel = 1;

            // Records every target on each inspector pass, before any field is drawn, so a
            // material change made below is already covered by undo.
            Undo.RecordObjects(targets, "Change Cable Properties");

            EditorGUI.BeginChangeCheck();
            EditorGUILayout.PropertyField(m_material, new GUIContent("Material"));
            // Density, Young modulus and Poisson ratio are editable only for the Custom material
            // type; presets draw them disabled.
            if (m_material.enumValueIndex != (int)CableMaterialTypes.CUSTOM)
            {
                GUI.enabled = false;
            }

            EditorGUILayout.PropertyField(m_density, new GUIContent("Density (kg/m^3)"));
            EditorGUILayout.PropertyField(m_young, new GUIContent("Young Module (GPa)"));
            EditorGUILayout.PropertyField(m_poissonRatio, new GUIContent("Poisson Ratio"));

            // One change check spans the type field and the three numeric fields, so changing
            // either the preset or a custom value rebuilds the material.
            if (EditorGUI.EndChangeCheck())
            {
                serializedObject.ApplyModifiedProperties();
                // The material is rebuilt on each selected target. For a preset the -1 values are
                // passed in place of density, Young modulus and Poisson ratio; Custom keeps the
                // values entered in the fields.
                foreach (CableGenerator cable in targets)
                    cable.Cable.Material = cable.Cable.Material.m_type != CableMaterialTypes.CUSTOM
                                               ? new Interact.Simulation.Cable.PhysicsMaterial(cable.Cable.Material.m_type, -1d, -1d, -1f)
                                               : new Interact.Simulation.Cable.PhysicsMaterial(CableMaterialTypes.CUSTOM,
                                                                                 cable.Cable.Material.m_young,
                                                                                 cable.Cable.Material.m_poissonRatio,
                                                                                 cable.Cable.Material.m_density);
            }
            // Re-enables the GUI after the disabled preset fields and any earlier regeneration
            // lock, so the preformed toggle below is always editable.
            GUI.enabled = true;

            EditorGUI.BeginChangeCheck();
            // The toggle value is copied into the serialized property by hand and applied before
            // the rebuild, because UpdateCableFromSpline reads the component, not the serialized
            // copy.
            bool preformed = EditorGUILayout.Toggle("Preformed cable", m_isPreformed.boolValue);
            if (EditorGUI.EndChangeCheck())
            {
                m_isPreformed.boolValue = preformed;
                serializedObject.ApplyModifiedProperties();
                foreach (var o in targets)
                {
                    var t= (CableGenerator)o;
                    // Each target needs its own SplineContainer here, since the cable is rebuilt
                    // from that spline.
                    t.UpdateCableFromSpline(t.GetComponent<UnityEngine.Splines.SplineContainer>().Spline);
                }
            }
        }
    }
}
