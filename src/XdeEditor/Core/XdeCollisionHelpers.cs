/*
 * Creates contact materials and collision groups for a rule, either as objects kept only in memory
 * or as asset files saved next to the rule's own asset, and draws inspector lists with per-row
 * select and remove buttons. Each Create helper appends the new object to the rule's list and then
 * calls UpdateMatrix, so the matrix is rebuilt after the list already holds the new entry. The
 * Duplicate helpers call Create and then copy the original's laws or rules into the copy.
 * ListHighlighter keeps its selection between draws, while ListRemovable keeps no state and
 * reports clicks to the caller through delegates.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Collision;

namespace XdeEditor.Core
{
    public static class XdeCollisionHelpers
    {
        /// <summary>
        /// Builds a material named matName that is never saved as an asset; it exists only in the
        /// rule's materials list.
        /// </summary>
        public static XdeContactMaterial CreateLocalMaterial(XdeContactRule rule, string matName)
        {
            XdeContactMaterial material = ScriptableObject.CreateInstance<XdeContactMaterial>();
            material.name = matName;

            // The material is added before UpdateMatrix runs, so the rebuilt matrix includes it.
            rule.materials.Add(material);
            rule.UpdateMatrix();

            return material;
        }

        /// <summary>
        /// Saves a new material asset and registers it with the rule. If the sibling path is
        /// already taken, it returns null and leaves the rule unchanged. With directPath, matName
        /// is used as the full asset path and is not checked for an existing asset.
        /// </summary>
        public static XdeContactMaterial CreateMaterial(XdeContactRule rule, string matName, bool directPath = false)
        {
            XdeContactMaterial material = ScriptableObject.CreateInstance<XdeContactMaterial>();

            if (directPath)
            {
                AssetDatabase.CreateAsset(material, matName);
            }
            else
            {
                // The rule must itself be a saved asset, because its path supplies the folder for
                // the new file. For example, a rule at "Assets/Rules/Contact.asset" with matName
                // "Steel" gives "Assets/Rules/Steel.asset".
                string path = AssetDatabase.GetAssetPath(rule.GetInstanceID());
                int i = path.LastIndexOf('/');

                string localPath = path.Substring(0, i) + "/" + matName + ".asset";

                if (CheckAssetName(localPath))
                {
                    AssetDatabase.CreateAsset(material, localPath);
                }
                else
                {
                    // The early return keeps the unsaved instance out of the rule's list.
                    Debug.LogWarning("asset of name  " + matName + " already existing");
                    return null;
                }
            }

            rule.materials.Add(material);
            rule.UpdateMatrix();

            return material;
        }

        /// <summary>
        /// When CreateMaterial returns null because the name is taken, nothing is copied and the
        /// rule gains no entry.
        /// </summary>
        public static void DuplicateMaterial(XdeContactRule rule, XdeContactMaterial original, string newName, bool directPath = false)
        {
            XdeContactMaterial mat = CreateMaterial(rule, newName, directPath);

            if (mat != null)
            {
                rule.CopyMaterialLaws(original, mat);
            }
        }

        /// <summary>
        /// Counterpart of CreateLocalMaterial for groups: the group is named, kept in memory only
        /// and added to the rule before the matrix is rebuilt.
        /// </summary>
        public static XdeCollisionGroup CreateLocalGroup(XdeCollisionRule rule, string grName)
        {
            XdeCollisionGroup group = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            group.name = grName;

            rule.groups.Add(group);
            rule.UpdateMatrix();

            return group;
        }

        /// <summary>
        /// Follows the same flow as CreateMaterial, for groups. With directPath, grName is the full
        /// asset path. Otherwise the group is saved beside the rule's asset as grName plus
        /// ".asset", or null is returned if an asset already loads from that path.
        /// </summary>
        public static XdeCollisionGroup CreateGroup(XdeCollisionRule rule, string grName, bool directPath = false)
        {
            XdeCollisionGroup group = ScriptableObject.CreateInstance<XdeCollisionGroup>();

            string path = AssetDatabase.GetAssetPath(rule.GetInstanceID());
            int i = path.LastIndexOf('/');

            if (directPath)
            {
                AssetDatabase.CreateAsset(group, grName);
            }
            else
            {
                string localPath = directPath ? grName : path.Substring(0, i) + "/" + grName + ".asset";

                if (CheckAssetName(localPath))
                {
                    AssetDatabase.CreateAsset(group, localPath);
                }
                else
                {
                    Debug.LogWarning("asset of name  " + grName + " already existing");
                    return null;
                }
            }

            rule.groups.Add(group);
            rule.UpdateMatrix();

            return group;
        }

        /// <summary>
        /// Copies the original's rules into the new group only when creation succeeded.
        /// </summary>
        public static void DuplicateGroup(XdeCollisionRule rule, XdeCollisionGroup original, string newName, bool directPath = false)
        {
            XdeCollisionGroup gr = CreateGroup(rule, newName, directPath);

            if (gr != null)
            {
                rule.CopyGroupRules(original, gr);
            }
        }

        /// <summary>
        /// Returns true when no asset loads from path, which means the name is free to use.
        /// </summary>
        public static bool CheckAssetName(string path)
        {
            return null == AssetDatabase.LoadAssetAtPath<Object>(path);
        }
    }

    /// <summary>
    /// Draws a serialized array with a "Select" button on each row and remembers the chosen row
    /// between inspector redraws.
    /// </summary>
    public class ListHighlighter<T> where T : Object
    {
        public SerializedProperty Selected => selectedProperty;
        public int SelectedIndex => selectedIndex;

        /// <summary>
        /// -1 means that no row is selected.
        /// </summary>
        private int selectedIndex = -1;

        SerializedObject sobject;
        SerializedProperty array = null;
        SerializedProperty selectedProperty = null;
        string name;
        System.Collections.Generic.List<T> tList;

        public ListHighlighter(SerializedObject sobj, System.Collections.Generic.List<T> list, string propertyname)
        {
            sobject = sobj;

            array = sobject.FindProperty(propertyname);
            // Row labels are this prefix plus the index. For example, the property "groups" gives
            // the labels "groups_0" and "groups_1".
            name = propertyname + "_";
            tList = list;
        }

        /// <summary>
        /// Draws the array as a foldout list; the "Select" button of a row highlights it, and the
        /// highlighted row is then given by Selected and SelectedIndex. key prefixes the buttons'
        /// control names so two lists on one inspector stay apart.
        /// </summary>
        public void DrawArray(GUIContent gc, string key)
        {
            // Refreshes the serialized copy from the target object so the rows show its current
            // contents.
            sobject.Update();
            SerializedProperty size = array.FindPropertyRelative("Array.size");

            var r = GUILayoutUtility.GetRect(gc, EditorStyles.label);
            array.isExpanded = EditorGUI.Foldout(r, array.isExpanded, gc);

            if (array.isExpanded)
            {
                EditorGUI.indentLevel++;
                EditorGUILayout.PropertyField(size);

                for (int i = 0; i < array.arraySize; i++)
                {
                    EditorGUILayout.BeginHorizontal();
                    // The previous background colour is restored at the end of each row, so only
                    // the selected row is tinted cyan.
                    Color previous = GUI.backgroundColor;
                    if (i == selectedIndex)
                        GUI.backgroundColor = Color.cyan;
                    EditorGUILayout.PropertyField(array.GetArrayElementAtIndex(i), new GUIContent(name + i));
                    GUI.SetNextControlName(key + i);
                    if (GUILayout.Button("Select", GUILayout.MaxWidth(60)))
                        selectedIndex = i;
                    GUI.backgroundColor = previous;
                    EditorGUILayout.EndHorizontal();
                }

                EditorGUI.indentLevel--;
            }

            // A selection past the end of a shrunk array is dropped.
            if (selectedIndex >= array.arraySize)
                selectedIndex = -1;
            // Selected is fetched again on every draw. It is null when nothing is selected and
            // otherwise points at the current element at that index.
            selectedProperty = selectedIndex >= 0 ? array.GetArrayElementAtIndex(selectedIndex) : null;
        }
    }

    /// <summary>
    /// Draws serialized arrays whose rows carry a remove button and, in the object variant, a
    /// select button as well. Removing and selecting are left to the handlers the caller passes in.
    /// </summary>
    public static class ListRemovable
    {

        public delegate void RemoveHandler(int i);
        public delegate void SelectHandler(int i);

        /// <summary>
        /// Blank label, so object rows show only the object field.
        /// </summary>
        private static readonly GUIContent empty = new GUIContent("");

        /// <summary>
        /// Draws a foldout with an editable size field and one row per element. Each row has a "-"
        /// button that calls removeHandler with that row's index.
        /// </summary>
        public static void DrawRemovableBasicArray<T>(SerializedProperty array, System.Collections.Generic.List<T> list, GUIContent gc, GUIContent itemgc, RemoveHandler removeHandler)
        {

            SerializedProperty size = array.FindPropertyRelative("Array.size");

            var r = GUILayoutUtility.GetRect(gc, EditorStyles.label);
            array.isExpanded = EditorGUI.Foldout(r, array.isExpanded, gc);

            if (array.isExpanded)
            {
                EditorGUI.indentLevel++;

                EditorGUILayout.PropertyField(size);

                for (int i = 0; i < size.intValue; i++)
                {
                    EditorGUILayout.BeginHorizontal();
                    EditorGUILayout.PropertyField(array.GetArrayElementAtIndex(i), itemgc);

                    if (GUILayout.Button("-", GUILayout.MaxWidth(30)))
                    {
                        removeHandler(i);
                    }

                    EditorGUILayout.EndHorizontal();
                }

                EditorGUI.indentLevel--;
            }
        }

        /// <summary>
        /// Like DrawRemovableBasicArray, for a list of objects: each row also has a "Select"
        /// button that calls selectHandler with its index; the row at selected is highlighted.
        /// </summary>
        public static void DrawRemovableObjectArray<T>(SerializedProperty array, System.Collections.Generic.List<T> list, GUIContent gc, RemoveHandler removeHandler, int selected, SelectHandler selectHandler) where T : Object
        {
            SerializedProperty size = array.FindPropertyRelative("Array.size");

            var r = GUILayoutUtility.GetRect(gc, EditorStyles.label);
            array.isExpanded = EditorGUI.Foldout(r, array.isExpanded, gc);

            if (array.isExpanded)
            {
                EditorGUI.indentLevel++;

                EditorGUILayout.PropertyField(size);

                for (int i = 0; i < size.intValue; i++)
                {
                    EditorGUILayout.BeginHorizontal();
                    // Uses the same save-and-restore of the colour as ListHighlighter, but the
                    // highlighted index comes from the caller instead of being kept here.
                    Color previous = GUI.backgroundColor;
                    if (i == selected)
                        GUI.backgroundColor = Color.cyan;
                    EditorGUILayout.PropertyField(array.GetArrayElementAtIndex(i), empty);

                    if (GUILayout.Button("Select", GUILayout.MaxWidth(60)))
                    {
                        selectHandler(i);
                    }
                    if (GUILayout.Button("-", GUILayout.MaxWidth(30)))
                    {
                        removeHandler(i);
                    }
                    GUI.backgroundColor = previous;

                    EditorGUILayout.EndHorizontal();
                }

                EditorGUI.indentLevel--;
            }
        }
    }
}
