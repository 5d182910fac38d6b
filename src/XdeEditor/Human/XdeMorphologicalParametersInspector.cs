/*
 * Draws a custom inspector for the body-measurement component. OnEnable caches serialized
 * properties by field name, and OnInspectorGUI edits them between Update and
 * ApplyModifiedProperties so that changes reach the target with undo support. Each pass shows the
 * target's computed totals and the fields for the current generator mode, then offers an output
 * file picker and an Export button that calls the target's file generation.
 */
using UnityEditor;
using UnityEngine;
using UnityEditor.SceneManagement;
using UnityEngine.SceneManagement;

using RalmeTor.Human;

namespace XdeEditor.Human
{

    /// <summary>
    /// Inspector for body measurements: shows the computed totals, the inputs for the chosen
    /// generator mode, and export to XML.
    /// </summary>
    [CustomEditor(typeof(XdeMorphologicalParameters))]
    public class XdeMorphologicalParametersInspector : Editor
    {
        // -----------------------------------
        private SerializedProperty generatorModeProp = null;
        private SerializedProperty internalParamsProp = null;
        private SerializedProperty massProp = null;
        private SerializedProperty statureProp = null;

        private SerializedProperty xmlFile = null;
        private SerializedProperty xmlOutputFile = null;

        // -----------------------------------
        private void OnEnable()
        {
            // Each string must match a serialized field name on the target; for an unmatched name
            // FindProperty returns null, and drawing or reading that property would then fail.
            generatorModeProp = serializedObject.FindProperty("generatorMode");
            internalParamsProp = serializedObject.FindProperty("internalParams");
            massProp = serializedObject.FindProperty("mass");
            statureProp = serializedObject.FindProperty("stature");
            xmlFile = serializedObject.FindProperty("xmlFile");
            xmlOutputFile = serializedObject.FindProperty("xmlOutputFile");
        }

        // -----------------------------------
        public override void OnInspectorGUI()
        {
            XdeMorphologicalParameters morphoParams = target as XdeMorphologicalParameters;

            // Refreshes the serialized copy from the target so the fields below show its current
            // values.
            serializedObject.Update();

            // These totals are read straight from the target object, not from serialized
            // properties.
            EditorGUILayout.LabelField("Height", morphoParams.TotalHeight.ToString());
            EditorGUILayout.LabelField("Mass", morphoParams.TotalMass.ToString());

            EditorGUILayout.PropertyField(internalParamsProp);
            EditorGUILayout.PropertyField(generatorModeProp);
            // Only population mode shows stature and mass, and only file mode shows the input file
            // picker; any other mode shows no extra fields.
            switch (morphoParams.generatorMode)
            {
                // The switch reads the target's field, which changes only after
                // ApplyModifiedProperties, so choosing a new mode shows its fields on the next
                // redraw.
                case xde_types.human.morpho_parameters_generator.basic:
                    // Indents the mode fields under the dropdown; the level goes back to 0
                    // afterwards so later rows are not indented.
                    EditorGUI.indentLevel = 1;
                    {
                        EditorGUILayout.PropertyField(statureProp);
                        EditorGUILayout.PropertyField(massProp);
                    }
                    EditorGUI.indentLevel = 0;
                    break;
                case xde_types.human.morpho_parameters_generator.xml:
                    EditorGUI.indentLevel = 1;
                    {
                        EditorGUILayout.BeginHorizontal();
                        {
                            if (GUILayout.Button("Select File"))
                            {
                                // The stored path is passed as the dialog's starting location.
                                string path = EditorUtility.OpenFilePanel("Select a morpho XML file", xmlFile.stringValue, "xml");
                                // An empty path means the dialog was cancelled, so the stored path
                                // is kept.
                                if (path.Length != 0 && !xmlFile.stringValue.Equals(path))
                                {
                                    xmlFile.stringValue = path;
                                }
                            }
                            EditorGUILayout.LabelField(System.IO.Path.GetFileName(xmlFile.stringValue));
                        }
                        EditorGUILayout.EndHorizontal();
                    }
                    EditorGUI.indentLevel = 0;
                    break;
            }

            EditorGUILayout.BeginHorizontal();
            {
                if (GUILayout.Button("Select Output File"))
                {
                    // With no output path set, the save dialog opens in the current directory.
                    string dir = (string.IsNullOrEmpty(xmlOutputFile.stringValue) ? "." : System.IO.Path.GetDirectoryName(xmlOutputFile.stringValue));
                    // For a stored "/data/out/body.xml", the dialog opens in "/data/out" with
                    // "body.xml" suggested as the name.
                    string path = EditorUtility.SaveFilePanel("Select a morpho XML file for output", dir, System.IO.Path.GetFileName(xmlOutputFile.stringValue), "xml");
                    if (path.Length != 0 && !xmlOutputFile.stringValue.Equals(path))
                    {
                        xmlOutputFile.stringValue = path;
                    }
                }
                EditorGUILayout.LabelField(System.IO.Path.GetFileName(xmlOutputFile.stringValue));
                // Export works on the target's current fields, so edits made earlier in this pass
                // reach it only after ApplyModifiedProperties runs below.
                if (GUILayout.Button("Export"))
                {
                    (target as XdeMorphologicalParameters).GenerateMorphoParamsFile();
                }
            }
            EditorGUILayout.EndHorizontal();
            serializedObject.ApplyModifiedProperties();
        }
    }

}
