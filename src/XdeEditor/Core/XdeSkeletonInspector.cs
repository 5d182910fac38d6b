/*
 * Draws the inspector for a skeleton component: foldouts for its physical and graphical serialized
 * properties, buttons to show or hide its mesh, and async commands that generate or update its sub
 * components. The serialized properties are bound once in OnEnable, then refreshed before each
 * draw and applied after it. A Generate Prefab button copies the skeleton's object into a prefab
 * asset that stores its child meshes and a single material inside it.
 */
using System.Threading.Tasks;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeSkeleton))]
    public class XdeSkeletonInspector : XdeSuperInspector
    {
        /// <summary>
        /// Separate command objects for full generation and for update, kept across repaints.
        /// </summary>
        private EditorAsyncCommand generate_cmd = new EditorAsyncCommand();
        private EditorAsyncCommand update_cmd = new EditorAsyncCommand();
        
        private bool showPhysicalProperties = false;
        private bool showGraphicalProperties = false;
        
        private SerializedProperty contactMaterialProp;
        private SerializedProperty meshMaterialProp;
        private SerializedProperty meshResProp;
        private SerializedProperty weightEnabledProp;
    
        /// <summary>
        /// Calls the base setup first, then binds the serialized properties by field name; a name
        /// that matches no serialized field leaves its property null.
        /// </summary>
        protected void OnEnable()
        {
            base.OnEnable();

            contactMaterialProp = serializedObject.FindProperty("contactMaterial");
            meshMaterialProp = serializedObject.FindProperty("meshMaterial");
            meshResProp = serializedObject.FindProperty("meshRes");
            weightEnabledProp = serializedObject.FindProperty("weightEnabled");
        }

        /// <summary>
        /// Shared by both commands: fullCreation is true for Generate and false for Update, and the
        /// second argument is true only while the simulation isn't active. On failure it logs and
        /// returns false, skipping the material update and the scene dirtying.
        /// </summary>
        async Task<bool> UpdateSubComponentsAsync(XdeSkeleton skel, bool fullCreation)
        {
            var success = await skel.GenerateSubComponentsAsync(fullCreation, !XdeSceneInspector.IsPhysicActive);
            if (!success)
            {
                Debug.LogError("The generation of sub components failed");
                return success;
            }

            skel.UpdateMeshMaterial();
            
            // Only Edit-mode scenes are marked dirty, so the generated objects are saved with the
            // scene.
            if (!Application.isPlaying)
            {
                EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
            }
            
            Debug.Log("update sub components done");
            return true;
        }
        
        public override void OnInspectorGUI()
        {
            var skel = target as XdeSkeleton;
            
            // Pulls the component's current values into the serialized object before the property
            // fields draw.
            serializedObject.Update();

            showPhysicalProperties = EditorGUILayout.Foldout(showPhysicalProperties, new GUIContent("Physical Properties"));
            
            if (showPhysicalProperties)
            {
                EditorGUI.indentLevel = 1;
                EditorGUILayout.PropertyField(weightEnabledProp);
                EditorGUI.BeginChangeCheck();
                EditorGUILayout.PropertyField(contactMaterialProp);
                EditorGUI.indentLevel = 0;
            }
        
            showGraphicalProperties = EditorGUILayout.Foldout(showGraphicalProperties, new GUIContent("Graphical Properties"));
            
            if (showGraphicalProperties)
            {
                EditorGUI.indentLevel = 1;
                EditorGUILayout.PropertyField(meshResProp);
                EditorGUILayout.BeginHorizontal();
                // A material change is applied to the component at once, so UpdateMeshMaterial
                // sees the new value instead of waiting for the apply at the end.
                EditorGUI.BeginChangeCheck();
                EditorGUILayout.PropertyField(meshMaterialProp);
                if (EditorGUI.EndChangeCheck())
                {
                    serializedObject.ApplyModifiedProperties();
                    skel.UpdateMeshMaterial();
                }
                // Only one of Hide and Show is drawn, chosen by the current showMesh state.
                if (skel.showMesh)
                {
                    if (GUILayout.Button("Hide Mesh"))
                    {
                        skel.ShowMesh(false);
                    }
                }
                else
                {
                    if (GUILayout.Button("Show Mesh"))
                    {
                        skel.ShowMesh(true);
                    }
                }
            
                EditorGUILayout.EndHorizontal();
                EditorGUI.indentLevel = 0;
            }
            
            generate_cmd.OnGui(target, "Generate Sub Components", () => UpdateSubComponentsAsync(skel, true));
            update_cmd.OnGui(target, "Update Sub Components", () => UpdateSubComponentsAsync(skel, false));

            // Morphology can be updated only while the simulation is active.
            if (XdeSceneInspector.IsPhysicActive && GUILayout.Button("Update Morphology"))
            {
                skel.UpdateMorphology();
            }
            
            // A copy of the skeleton's object is saved first, so the asset exists at path before
            // sub-assets are added; for example, a skeleton named Arm is saved to
            // Assets/Arm.prefab.
            if (GUILayout.Button("Generate Prefab"))
            {
                
                Material mat = null;
                var path = "Assets/" + skel.name + ".prefab";
                var prefab = GameObject.Instantiate(skel.gameObject);
                PrefabUtility.SaveAsPrefabAsset(prefab, path);
                for (int i = 0; i < prefab.transform.childCount; ++i)
                {
                    MeshFilter meshFilter = prefab.transform.GetChild(i).GetComponent<MeshFilter>();
                    if (meshFilter != null)
                    {
                        // Only vertices and triangles are copied; bounds and normals are
                        // recomputed.
                        Mesh newMesh = new Mesh();
                        newMesh.name = meshFilter.sharedMesh.name;
                        newMesh.vertices = meshFilter.sharedMesh.vertices;
                        newMesh.triangles = meshFilter.sharedMesh.triangles;
                        newMesh.RecalculateBounds();
                        newMesh.RecalculateNormals();

                        meshFilter.sharedMesh = newMesh;
                        // Sub-assets are attached to the prefab asset saved at path.
                        AssetDatabase.AddObjectToAsset(newMesh, path);
                    }

                    var meshRenderer = prefab.transform.GetChild(i).GetComponent<MeshRenderer>();
                    if (meshRenderer != null)
                    {
                        // One material copy, made from the first renderer found, is shared by
                        // every child renderer.
                        if (mat == null)
                        {
                            mat = new Material(meshRenderer.sharedMaterial);
                            AssetDatabase.AddObjectToAsset(mat, path);
                        }
                        meshRenderer.sharedMaterial = mat;
                    }
                }
                
                AssetDatabase.SaveAssets();
                AssetDatabase.Refresh();
                // Saved again after the children point at the new mesh and material; the temporary
                // scene copy is then destroyed.
                PrefabUtility.SaveAsPrefabAsset(prefab, path);
                GameObject.DestroyImmediate(prefab);
                
                Debug.Log("A prefab was created at location " + path);
            }
            
            // Writes any property edits from this pass back to the component.
            serializedObject.ApplyModifiedProperties();
        }

    }
}
