/*
 * Draws a custom Unity inspector for XdeDecisionTree and its subclasses, and edits the tree in two
 * ways. The learnAtStart, maxDepth and tempInputs fields go through serializedObject, which is
 * refreshed at the start of each OnInspectorGUI pass and written back at its end. The variable,
 * sample and category lists are edited directly on the target object inside an undo record and
 * change check, so edits there need SetDirty to be saved. Each Draw method is virtual and fetches
 * the target again, so a subclass inspector can replace a single panel while the pass keeps the
 * order Decide, Learn, Add Sample, Variables, Samples, Categories.
 */
using UnityEditor;
using UnityEngine;

using RalmeTor.Core;

namespace XdeEditor.Core
{
    /// <summary>
    /// The true argument makes this inspector also apply to classes derived from XdeDecisionTree.
    /// </summary>
    [CustomEditor(typeof(XdeDecisionTree), true)]
    public class XdeDecisionTreeInspector : Editor
    {
        /// <summary>
        /// Width and height in pixels of every category thumbnail drawn by the panels below.
        /// </summary>
        protected int imgSize = 50;
        /// <summary>
        /// Foldout states of the three list sections; they live on the editor instance and are not
        /// stored on the tree.
        /// </summary>
        protected bool displayVariables;
        protected bool displaySamples;
        protected bool displayCategories;
        /// <summary>
        /// Index into the category list of the category that Add Sample will assign; the popup in
        /// DrawAddSample sets it, and it persists across passes.
        /// </summary>
        protected int categoryId;

        /// <summary>
        /// Cached handles looked up once in OnEnable; the strings there must match the tree's
        /// serialized field names, or FindProperty returns null.
        /// </summary>
        private SerializedProperty learnAtStartProp;
        private SerializedProperty maxDepthProp;
        private SerializedProperty tempInputsProp;

        private void OnEnable()
        {
            learnAtStartProp = serializedObject.FindProperty("learnAtStart");
            maxDepthProp = serializedObject.FindProperty("maxDepth");
            tempInputsProp = serializedObject.FindProperty("tempInputs");
        }

        public override void OnInspectorGUI()
        {
            // Pulls current field values into serializedObject before the property fields are
            // drawn, so they do not show stale data.
            serializedObject.Update();

            EditorGUILayout.PropertyField(learnAtStartProp);
            EditorGUILayout.PropertyField(maxDepthProp);

            EditorGUILayout.Separator();
            DrawDecisionPanel();

            EditorGUILayout.Separator();
            DrawLearnPanel();

            EditorGUILayout.Separator();
            // Snapshots the target before the direct list edits below, so one Undo reverts every
            // change from this pass; the Decide and Learn buttons above run before this point and
            // fall outside both the record and the change check.
            Undo.RecordObject(target, "Edit Decision Tree");
            EditorGUI.BeginChangeCheck();
            DrawAddSample();
            DrawVariables();
            DrawSamples();
            DrawCategories();
            // Direct assignments to the target bypass serializedObject, so the object is flagged
            // dirty here to have those edits saved.
            if (EditorGUI.EndChangeCheck())
            {
                EditorUtility.SetDirty(target);
            }

            // Writes back only the edits made through the three serialized property fields.
            serializedObject.ApplyModifiedProperties();
        }

        protected virtual void DrawDecisionPanel()
        {
            XdeDecisionTree script = target as XdeDecisionTree;

            // tempInputs is drawn through its serialized property, so an edit here reaches the
            // object only at ApplyModifiedProperties at the end of the pass.
            EditorGUILayout.PropertyField(tempInputsProp);
            EditorGUILayout.BeginHorizontal();
            if (GUILayout.Button("Decide"))
            {
                script.Decide();
            }
            EditorGUILayout.EndHorizontal();
            EditorGUILayout.BeginHorizontal();
            // The result is read from script.decision on every pass, and the same index picks the
            // thumbnail; for example, decision 2 shows the image of category 2.
            EditorGUILayout.LabelField("Decision: Cat #" + script.decision);
            EditorGUILayout.LabelField(new GUIContent(script.categories.GetImage(script.decision)), GUILayout.Width(imgSize), GUILayout.Height(imgSize));
            EditorGUILayout.EndHorizontal();
        }

        protected virtual void DrawLearnPanel()
        {
            XdeDecisionTree script = target as XdeDecisionTree;

            EditorGUILayout.BeginHorizontal();
            if (GUILayout.Button("Learn"))
            {
                script.Learn();
            }
            EditorGUILayout.EndHorizontal();
        }

        protected virtual void DrawAddSample()
        {
            XdeDecisionTree script = target as XdeDecisionTree;

            EditorGUILayout.BeginHorizontal();
            if (GUILayout.Button("Add Sample"))
            {
                // The button is drawn before the popup, so a click uses the categoryId chosen in
                // an earlier pass.
                script.AddSample(categoryId);
            }
            // Popup entries are the category names in list order, so the returned index lines up
            // with the category list.
            categoryId = EditorGUILayout.Popup(categoryId, script.categories.GetCategories().ToArray());
            EditorGUILayout.LabelField(new GUIContent(script.categories.GetImage(categoryId)), GUILayout.Width(imgSize), GUILayout.Height(imgSize));
            EditorGUILayout.EndHorizontal();
        }

        protected virtual void DrawVariables()
        {
            XdeDecisionTree script = target as XdeDecisionTree;

            displayVariables = EditorGUILayout.Foldout(displayVariables, "Variables");
            if (displayVariables)
            {
                // Sets an absolute indent of 1 and later 0 rather than restoring the previous
                // level.
                EditorGUI.indentLevel = 1;
                for (int i = 0; i < script.variables.data.Count; ++i)
                {
                    EditorGUILayout.BeginHorizontal();
                    EditorGUILayout.LabelField("Variable #" + i);
                    script.variables.data[i].name = EditorGUILayout.TextField(script.variables.data[i].name);
                    script.variables.data[i].isUsed = EditorGUILayout.Toggle(script.variables.data[i].isUsed);
                    script.variables.data[i].isContinuous = EditorGUILayout.Toggle(script.variables.data[i].isContinuous);
                    // The class count field is shown only for discrete variables; continuous ones
                    // keep whatever numClasses they already hold.
                    if (!script.variables.data[i].isContinuous)
                    {
                        script.variables.data[i].numClasses = EditorGUILayout.IntField(script.variables.data[i].numClasses);
                    }
                    if (GUILayout.Button("x"))
                    {
                        script.RemoveLabel(i);
                    }
                    EditorGUILayout.EndHorizontal();
                }
                EditorGUI.indentLevel = 0;

                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Add Variable"))
                {
                    script.variables.AddVariable("variable");
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Save Variables"))
                {
                    // The dialog starts in the process working directory with variables.csv
                    // proposed, and the path it returns is handed to the variable list's save
                    // method.
                    string path = EditorUtility.SaveFilePanel("Choose a csv file", ".", "variables.csv", "csv");
                    script.variables.SaveVariables(path);
                }
                if (GUILayout.Button("Load Variables"))
                {
                    string path = EditorUtility.OpenFilePanel("Choose a csv file", ".", "csv");
                    script.variables.LoadVariables(path);
                }
                EditorGUILayout.EndHorizontal();
            }
        }

        protected virtual void DrawSamples()
        {
            XdeDecisionTree script = target as XdeDecisionTree;

            displaySamples = EditorGUILayout.Foldout(displaySamples, "Samples");
            if (displaySamples)
            {
                EditorGUI.indentLevel = 1;
                for (int i = 0; i < script.samples.data.Count; ++i)
                {
                    EditorGUILayout.BeginHorizontal();
                    EditorGUILayout.LabelField("Sample #" + i);
                    // A sample's output is a category index, so the popup shows category names and
                    // returns the position of the one picked; choosing the third name stores 2.
                    int newOutput = EditorGUILayout.Popup(script.samples.data[i].output, script.categories.GetCategories().ToArray());
                    // Assigns only when the pick differs, so an unchanged row writes nothing to
                    // the sample.
                    if (newOutput != script.samples.data[i].output)
                    {
                        script.samples.data[i].output = newOutput;
                    }
                    if (GUILayout.Button("x"))
                    {
                        script.RemoveSample(i);
                    }
                    EditorGUILayout.EndHorizontal();
                }
                EditorGUI.indentLevel = 0;
                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Save Samples"))
                {
                    string path = EditorUtility.SaveFilePanel("Choose a csv file", ".", "samples.csv", "csv");
                    script.samples.SaveSamples(path);
                }
                if (GUILayout.Button("Load Samples"))
                {
                    string path = EditorUtility.OpenFilePanel("Choose a csv file", ".", "csv");
                    script.samples.LoadSamples(path);
                }
                if (GUILayout.Button("Clear Samples"))
                {
                    script.samples.Clear();
                }
                EditorGUILayout.EndHorizontal();
            }
        }

        protected virtual void DrawCategories()
        {
            XdeDecisionTree script = target as XdeDecisionTree;

            displayCategories = EditorGUILayout.Foldout(displayCategories, "Categories");
            if (displayCategories)
            {
                EditorGUI.indentLevel = 1;
                for (int i = 0; i < script.categories.data.Count; ++i)
                {
                    EditorGUILayout.BeginHorizontal();
                    EditorGUILayout.LabelField("Cat #" + i);
                    script.categories.data[i].category = EditorGUILayout.TextField(script.categories.data[i].category);
                    // Scene objects are allowed in this field; the cast holds because the field
                    // only accepts Texture2D or null.
                    Texture2D newImage = (Texture2D)EditorGUILayout.ObjectField(script.categories.data[i].categoryImage, typeof(Texture2D), true);
                    if (newImage != script.categories.data[i].categoryImage)
                    {
                        script.categories.data[i].categoryImage = newImage;
                    }
                    // The thumbnail comes from categories.GetImage(i), the same lookup that the
                    // decision and add-sample panels use.
                    EditorGUILayout.LabelField(new GUIContent(script.categories.GetImage(i)), GUILayout.Width(imgSize), GUILayout.Height(imgSize));
                    if (GUILayout.Button("x"))
                    {
                        script.RemoveCategory(i);
                    }
                    EditorGUILayout.EndHorizontal();
                }
                EditorGUI.indentLevel = 0;

                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Add Category"))
                {
                    script.categories.AddCategory("category");
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Browse Category Folder"))
                {
                    // The chosen folder path is passed to SetCategoriesFromFolder, which sets the
                    // categories from that folder.
                    string path = EditorUtility.OpenFolderPanel("Choose png folder", ".", "folder");
                    script.categories.SetCategoriesFromFolder(path);
                }
                if (GUILayout.Button("Clear Categories"))
                {
                    script.categories.Clear();
                }
                EditorGUILayout.EndHorizontal();
                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Save Categories"))
                {
                    string path = EditorUtility.SaveFilePanel("Choose a csv file", ".", "categories.csv", "csv");
                    script.categories.SaveCategories(path);
                }
                if (GUILayout.Button("Load Categories"))
                {
                    string path = EditorUtility.OpenFilePanel("Choose a csv file", ".", "csv");
                    script.categories.LoadCategories(path);
                }
                EditorGUILayout.EndHorizontal();
            }
        }
    }
}
