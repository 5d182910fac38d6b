/*
 * Combines the meshes under a selection of scene objects into fewer meshes to cut draw calls,
 * records each scene change with Undo, then removes the source objects. A caller sets the
 * selection, merge type and name pattern through the setters, then calls ProcessMerge.
 * ProcessMerge runs Initialize, which picks the targets, parent and reference transform, then
 * PrepareMerge, which gathers every material and sorts submeshes per material by topology.
 * ComputeMerge then regroups those groups with CombineByMaterials and builds the merged objects in
 * Combine, and CleanAfterMerge destroys the sources. The methods share all state through the
 * fields, and every per-material list is kept index-aligned with the material list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEngine;

namespace InteractEditor
{
    /// <summary>
    /// Class to merge gameobject to reduce the number of drawcall
    /// </summary>
    internal class MergeParts
    {
        // PRIVATE VARIABLES
        // Merge gameobjects common parent
        private GameObject      m_mergeParent;
        // Transform reference for integration
        private GameObject      m_transformModel;
        /// <summary>
        /// Set from an int in SetMergeType; the default value zero is SIMPLE_MERGE.
        /// </summary>
        private MergeType       m_mergeType;
        /// <summary>
        /// Name given to the result in SIMPLE_MERGE and BY_NAME; BY_COLOR names each result after
        /// its material instead.
        /// </summary>
        private string          m_generatedObjName;
        /// <summary>
        /// Substring looked for in object names, used only by BY_NAME.
        /// </summary>
        private string          m_mergingPatern;
        // gameobject selected to generate the merge 
        private GameObject[]    m_gameobjectSelected;
        /// <summary>
        /// Gameobject list selected to generate the merge 
        /// </summary>
        private List<GameObject> m_listSelected;
        /// <summary>
        /// gameobject list used for merge
        /// </summary>
        private List<GameObject> m_targetList;

        /// <summary>
        /// Entry n of each of these lists holds the combine instances of one topology that use
        /// m_materials[n]. The matching Vc list holds their summed vertex count at the same index.
        /// </summary>
        private List<List<CombineInstance>>      m_subtriangles;
        private List<int>                           m_subtrianglesVc;
        private List<List<CombineInstance>>      m_subquads;
        private List<int>                           m_subquadsVc;
        private List<List<CombineInstance>>      m_sublines;
        private List<int>                           m_sublinesVc;
        private List<List<CombineInstance>>      m_sublinestrips;
        private List<int>                           m_sublinestripsVc;

        /// <summary>
        /// Distinct materials found on the target renderers, in the order they were found; the
        /// index is the material id used by every per-material list.
        /// </summary>
        private List<Material>                      m_materials;
        /// <summary>
        /// For material n, the index of the first material treated as equivalent to it. Example:
        /// materials [A, B, A2], where A2 shares name, shader and color with A, give [0, 1, 0].
        /// </summary>
        private List<int>                           m_materialsinitial;

        /// <summary>
        /// Generated names seen so far, with a repeat count per name, so that a second result named
        /// Wood becomes Wood_1.
        /// </summary>
        private List<string>                        m_namesofMergingObject;
        private Dictionary <string, int>            m_namesofMergingObjectCount;

        /// <summary>
        /// Clean function to remove merge referenced gameobject
        /// </summary>
        private void CleanAfterMerge()
        {
            // Destroys every target through Undo so the merge can be undone from the editor.
            if (m_targetList.Count > 0)
            {
                foreach (GameObject l_obj in m_targetList)
                {
                    // A child of a prefab instance cannot be destroyed while the instance is
                    // packed, so the whole outermost instance is unpacked first.
                    if (l_obj != null && PrefabUtility.IsPartOfPrefabInstance(l_obj.transform))
                    {
                        PrefabUtility.UnpackPrefabInstance(PrefabUtility.GetOutermostPrefabInstanceRoot(l_obj), PrefabUnpackMode.Completely, InteractionMode.AutomatedAction);
                    }

                    // Checked again because destroying an earlier target's parent can already have
                    // destroyed this object, and Unity then reports it as null.
                    if(l_obj != null)
                    {
                        // When the target is the only child, its parent is destroyed too if that
                        // parent holds nothing but a Transform, so no empty holder is left behind.
                        if (l_obj.transform.parent != null && l_obj.transform.parent.childCount == 1)
                        {
                            GameObject l_empty = l_obj.transform.parent.gameObject;
                            Component[] l_comp = l_empty.GetComponents(typeof(Component)); 
                            // A parent that carries other components is kept, and only the target
                            // is removed.
                            if (l_comp.Length == 1 && l_comp[0].GetType() == typeof(Transform))
                            {
                                Undo.DestroyObjectImmediate(l_empty);
                            }
                            else
                            {
                                Undo.DestroyObjectImmediate(l_obj);
                            }
                        }
                        else
                        {
                             Undo.DestroyObjectImmediate(l_obj);
                        }
                    }
                }
                m_targetList = null;
            }
        }

        /// <summary>
        /// Set the merge parent and transform model
        /// </summary>
        private void SetMergeParentAndTransformModel(List<GameObject> p_targetList, bool p_hasToSetItToRoot = false)
        {
            // Passing true places results at the scene root. BY_NAME passes true when several
            // objects are selected, because the matches may come from separate hierarchies. The
            // list must not be empty.
            if (p_hasToSetItToRoot || p_targetList[0].transform.parent == null)
            {
                m_mergeParent = null;
            }
            else
            {
                m_mergeParent = p_targetList[0].transform.parent.gameObject;
            }
            // The first target is the reference: meshes are expressed in its local space, and the
            // result copies its pose.
            m_transformModel = p_targetList[0];
        }

        /// <summary>
        /// Init list and values
        /// </summary>
        private void Initialize()
        {
            // Verify Directory Exist
            if (!Directory.Exists(Path.GetFullPath("Assets") + Path.DirectorySeparatorChar + "3DModels/MergedMesh"))
            {
                // Combine saves the merged triangle mesh as an asset in this folder, so the folder
                // must exist first.
                Directory.CreateDirectory(Path.GetFullPath("Assets") + Path.DirectorySeparatorChar + "3DModels/MergedMesh");
            }

            // Every list is rebuilt here, so one instance can run several merges in a row.
            m_listSelected = new List<GameObject>(m_gameobjectSelected);
            m_targetList = new List<GameObject>();
            m_materials = new List<Material>();
            m_materialsinitial = new List<int>();

            m_subtriangles = new List<List<CombineInstance>>();
            m_subtrianglesVc = new List<int>();
            m_subquads = new List<List<CombineInstance>>();
            m_subquadsVc = new List<int>();
            m_sublines = new List<List<CombineInstance>>();
            m_sublinesVc = new List<int>();
            m_sublinestrips = new List<List<CombineInstance>>();
            m_sublinestripsVc = new List<int>();

            m_namesofMergingObject = new List<string>();
            m_namesofMergingObjectCount = new Dictionary<string, int>();

            switch (m_mergeType)
            {
                case MergeType.SIMPLE_MERGE:
                    // Merges everything selected into one object named after the first selected
                    // object.
                    m_generatedObjName = m_listSelected[0].name + "_Merged";
                    m_targetList = m_listSelected;
                    SetMergeParentAndTransformModel(m_targetList);
                    break;
                // Creates an empty holder at the first target's pose, under the original parent,
                // and makes it the merge parent, so each per-material object becomes one of its
                // children.
                case MergeType.BY_COLOR:
                    m_targetList = m_listSelected;
                    SetMergeParentAndTransformModel(m_targetList);
                    GameObject l_empty = new GameObject();
                    Undo.RegisterCreatedObjectUndo(l_empty, "Merge meshes");
                    l_empty.transform.position = m_targetList[0].transform.position;
                    l_empty.transform.rotation = m_targetList[0].transform.rotation;
                    if (m_mergeParent != null)
                    {
                        l_empty.transform.SetParent(m_mergeParent.transform);
                    }
                    l_empty.name = m_listSelected[0].name + "_Merged";
                    m_mergeParent = l_empty;
                    break;
                case MergeType.BY_NAME:
                    // Example: pattern Wall gives the name Wall_BY_NAME.
                    m_generatedObjName = m_mergingPatern + "_" + m_mergeType.ToString();
                    m_targetList = FilterByName(m_listSelected);
                    // Guarded because SetMergeParentAndTransformModel reads index 0.
                    if (m_targetList.Count != 0)
                    {
                        SetMergeParentAndTransformModel(m_targetList, m_listSelected.Count > 1);                    
                    }
                    break;
                default:
                    break;            
            }

            // The return only leaves Initialize. ProcessMerge goes on, but PrepareMerge returns
            // false on an empty list and CleanAfterMerge skips an empty list, so nothing changes.
            // A merge type outside 0 to 2 also ends here, through the default branch.
            if ( m_targetList.Count == 0 )
            {
                EditorUtility.DisplayDialog("Merge", "Nothing to merge", "OK");
                return;
            }
        }

        /// <summary>
        /// Collects every object in each selected hierarchy whose name contains the pattern, as an
        /// ordinal, case-sensitive match. It then drops matches nested below another match, so each
        /// subtree is merged once through its top match.
        /// </summary>
        private List<GameObject> FilterByName(List<GameObject> p_groupByName)
        {
            List<GameObject> l_targetList = new List<GameObject>();
           
            foreach (GameObject l_go in p_groupByName)
            {        
                // Returns the object itself and its active descendants.
                foreach (Transform l_child in l_go.GetComponentsInChildren<Transform>())
                {                
                    if ((l_child.name).Contains(m_mergingPatern) && !l_targetList.Contains(l_child.gameObject))
                    {
                        l_targetList.Add(l_child.gameObject);
                    }
                }
       
                List<GameObject> l_childToRemove = new List<GameObject>();

                // Example: Wall_A with child Wall_A_Trim both match Wall; the child is removed and
                // is merged as part of Wall_A. The pruning runs over the whole accumulated list
                // after each selected root.
                foreach (GameObject l_child in l_targetList)
                {
                    foreach (GameObject l_target in l_targetList)
                    {
                        if (l_child.transform != l_target.transform && l_child.transform.IsChildOf(l_target.transform))
                        {
                            l_childToRemove.Add(l_child);
                        }
                    }
                }

                foreach (GameObject l_child in l_childToRemove)
                {
                    l_targetList.Remove(l_child);
                }
            }
            return l_targetList;
        }

        /// <summary>
        /// Always records an index no greater than p_imat, because the caller passes
        /// m_materials[p_imat] and the loop reaches that same entry at the latest.
        /// </summary>
        private void FindInitialMaterial(Material p_mat, int p_imat)
        {
            for (int n = 0; n < m_materials.Count; n++)
            {
                // Unity's == compares object identity, and treats a destroyed object as null.
                if (m_materials[n] == p_mat)
                {
                    m_materialsinitial.Add(n);
                    return;
                }
                else if (m_materials[n] != null && p_mat != null && m_materials[n].name == p_mat.name && m_materials[n].shader == p_mat.shader && m_materials[n].color == p_mat.color)
                {
                    m_materialsinitial.Add(n);
                    return;
                }
            }
            // it's a new material
            m_materialsinitial.Add(p_imat);
        }

        /// <summary>
        /// Prepare merge and call compute
        /// </summary>
        /// <returns></returns>
        private bool PrepareMerge()
        {
            bool l_meshed = false;
            if (m_targetList.Count == 0)
            {
                return false;
            }
  
            // An alias, not a copy: the list is read here, and the targets are destroyed later.
            List<GameObject> l_goTodo = m_targetList;
            List<MeshFilter> l_allTMF = new List<MeshFilter>();
            List<MeshRenderer> l_allTMR = new List<MeshRenderer>();

            foreach (GameObject l_go in l_goTodo)
            {
                // Includes each target and its active descendants.
                l_allTMF.AddRange(l_go.GetComponentsInChildren<MeshFilter>());
                l_allTMR.AddRange(l_go.GetComponentsInChildren<MeshRenderer>());

                // Walks the whole accumulated renderer list on each pass; the Contains check keeps
                // m_materials free of duplicates.
                foreach (MeshRenderer l_mr in l_allTMR)
                {
                    foreach (Material l_mat in l_mr.sharedMaterials)
                    {
                        if (!m_materials.Contains(l_mat))
                        {
                            m_materials.Add(l_mat);
                        }
                    }
                }
            }

            // For material i, gathers every submesh drawn with exactly this material reference and
            // files it by topology.
            for (int i = 0; i < m_materials.Count; i++) // Each newly created mesh will have only one material
            {
                Material l_currmat = m_materials[i];

                // Must run once per i, in order, so that m_materialsinitial stays aligned with
                // m_materials.
                FindInitialMaterial(l_currmat, i);

                List<CombineInstance>   l_subtriangles = new List<CombineInstance>();
                List<CombineInstance>   l_subquads = new List<CombineInstance>();
                List<CombineInstance>   l_sublines = new List<CombineInstance>();
                List<CombineInstance>   l_sublinestrip = new List<CombineInstance>();
                int l_subtrianglesVc = 0;
                int l_subquadsVc = 0;
                int l_sublinesVc = 0;
                int l_sublinestripVc = 0;

                foreach (MeshFilter mf in l_allTMF)
                {
                    // Ignore _LOD*, expect _LOD0, which is HD mesh
                    if (mf.gameObject.name.Contains("_LOD"))
                    {
                        // LOD filter: a name containing _LOD is kept only if it also contains
                        // _LOD0. Example: Door_LOD1 is skipped with an error log, while Door_LOD0
                        // is merged.
                        if (!mf.gameObject.name.EndsWith("_LOD0") && ! mf.gameObject.name.Contains("_LOD0"))
                        {
                            Debug.LogError("MeshFilter " + mf.name + " contains _LOD but not _LOD0", mf);
                            continue;
                        }
                    }

                    MeshRenderer l_mr = mf.GetComponent<MeshRenderer>();
                    // Objects without a renderer or a mesh contribute nothing.
                    if (l_mr == null) continue;
                    if (mf.sharedMesh == null) continue;

                    Material[] l_gomats = l_mr.sharedMaterials;
                    for (int imat = 0; imat < l_gomats.Length; imat++)
                    {
                        // The renderer's material slot imat draws submesh imat, so the slot index
                        // is also the submesh index.
                        if (l_gomats[imat] != l_currmat) continue;

                        CombineInstance l_ci = new CombineInstance();
                        l_ci.mesh = mf.sharedMesh;
                        l_ci.subMeshIndex = imat;
                        // Maps the mesh from its own local space to world space, then into the
                        // reference object's local space. The merged object, placed at the
                        // reference pose, then shows each part where it was.
                        l_ci.transform = m_transformModel.transform.worldToLocalMatrix * mf.transform.localToWorldMatrix;

                        MeshTopology l_meshTopology = l_ci.mesh.GetTopology(imat);
         
                        switch (l_meshTopology)
                        {
                            case MeshTopology.Points:
                                // Point submeshes are dropped; inside the switch, continue moves
                                // on to the next material slot.
                                continue;
                            case MeshTopology.Lines:
                                l_sublines.Add(l_ci);
                                // Adds the whole mesh's vertex count, not just the submesh's.
                                // These sums only choose the index format in CombineInstances.
                                l_sublinesVc += l_ci.mesh.vertexCount;
                                break;
                            case MeshTopology.LineStrip:
                                l_sublinestrip.Add(l_ci);
                                l_sublinestripVc += l_ci.mesh.vertexCount;
                                break;
                            case MeshTopology.Triangles:
                                l_subtriangles.Add(l_ci);
                                l_subtrianglesVc += l_ci.mesh.vertexCount;
                                break;
                            case MeshTopology.Quads:
                                l_subquads.Add(l_ci);
                                l_subquadsVc += l_ci.mesh.vertexCount;
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Appended at index i, which keeps these lists aligned with m_materials.
                m_subtriangles.Add(l_subtriangles);
                m_subtrianglesVc.Add(l_subtrianglesVc);
                m_subquads.Add(l_subquads);
                m_subquadsVc.Add(l_subquadsVc);
                m_sublines.Add(l_sublines);
                m_sublinesVc.Add(l_sublinesVc);
                m_sublinestrips.Add(l_sublinestrip);
                m_sublinestripsVc.Add(l_sublinestripVc);

                if (m_subtriangles.Count > 0 || m_subquads.Count > 0 || m_sublines.Count > 0 || m_sublinestrips.Count > 0)
                {
                    l_meshed = true;
                }
            }
            // ComputeMerge runs only when this is true.
            return l_meshed;
        }

        /// <summary>
        /// Computing the merge operation
        /// </summary>
        private void ComputeMerge()
        {                  
            // Empty output lists that CombineByMaterials fills through its ref parameters.
            List<Material>                  l_materials = new List<Material>();
            List<List<CombineInstance>>     l_subtriangles = new List<List<CombineInstance>>();
            List<int>                       l_subtrianglesVc = new List<int>();
            List<List<CombineInstance>>     l_subquads = new List<List<CombineInstance>>();
            List<int>                       l_subquadsVc = new List<int>();
            List<List<CombineInstance>>     l_sublines = new List<List<CombineInstance>>();
            List<int>                       l_sublinesVc = new List<int>();
            List<List<CombineInstance>>     l_sublinestrips = new List<List<CombineInstance>>();
            List<int>                       l_sublinestripsVc = new List<int>();

            CombineByMaterials(   ref l_materials,
                                  ref l_subtriangles, ref l_subtrianglesVc,
                                  ref l_subquads,     ref l_subquadsVc,
                                  ref l_sublines,     ref l_sublinesVc,
                                  ref l_sublinestrips, ref l_sublinestripsVc);

            // In BY_COLOR, CombineByMaterials has already built one object per material, so only
            // the other modes build their single object here.
            if (m_mergeType != MergeType.BY_COLOR)
            {        
                Combine(              l_materials,
                                      l_subtriangles,    l_subtrianglesVc,
                                      l_subquads,        l_subquadsVc,
                                      l_sublines,        l_sublinesVc,
                                      l_sublinestrips,   l_sublinestripsVc,
                                      m_generatedObjName);
            }
        }

        /// <summary>
        /// Combine mesh by materials used
        /// </summary>
        private void CombineByMaterials(ref List<Material> p_materials,
                                         ref List<List<CombineInstance>> p_subtriangles, ref List<int> p_subtrianglesVc,
                                         ref List<List<CombineInstance>> p_subquads,     ref List<int> p_subquadsVc,
                                         ref List<List<CombineInstance>> p_sublines,     ref List<int> p_sublinesVc,
                                         ref List<List<CombineInstance>> p_sublinestrips, ref List<int> p_sublinestripsVc)
        {
            // Each material i gets a new slot, and every group j whose equivalent index is i is
            // folded into it. Example: equivalents [0, 1, 0] put groups 0 and 2 in slot 0, group 1
            // in slot 1, and leave slot 2 empty.
            for (int i = 0; i < m_materials.Count; i++)
            {
                p_materials.Add(m_materials[i]);
                p_subtriangles.Add(new List<CombineInstance>());
                p_subtrianglesVc.Add(0);
                p_subquads.Add(new List<CombineInstance>());
                p_subquadsVc.Add(0);
                p_sublines.Add(new List<CombineInstance>());
                p_sublinesVc.Add(0);
                p_sublinestrips.Add(new List<CombineInstance>());
                p_sublinestripsVc.Add(0);

                // In BY_COLOR the output lists are cleared at the end of each pass, so the current
                // material always sits at index 0; otherwise it sits at slot i.
                int l_cmbid = m_mergeType == MergeType.BY_COLOR ? 0 : i;

                for (int j = 0; j < m_materials.Count; j++)
                {
                    if (m_materialsinitial[j] == i && !p_subtriangles.Contains(m_subtriangles[j]))
                    {    
                        if (m_subtriangles[j].Count > 0)
                        {
                            p_subtriangles[l_cmbid].AddRange(m_subtriangles[j].ToArray());
                            p_subtrianglesVc[l_cmbid] += m_subtrianglesVc[j];
                        }

                        if (m_subquads[j].Count > 0)
                        {
                            p_subquads[l_cmbid].AddRange(m_subquads[j].ToArray());
                            p_subquadsVc[l_cmbid] += m_subquadsVc[j];
                        }

                        if (m_sublines[j].Count > 0)
                        {
                            p_sublines[l_cmbid].AddRange(m_sublines[j].ToArray());
                            p_sublinesVc[l_cmbid] += m_sublinesVc[j];
                        }

                        if (m_sublinestrips[j].Count > 0)
                        {
                            p_sublinestrips[l_cmbid].AddRange(m_sublinestrips[j].ToArray());
                            p_sublinestripsVc[l_cmbid] += m_sublinestripsVc[j];
                        }
                    }
                }

                // BY_COLOR builds one object per material right away, named after that material,
                // and then clears the lists for the next pass.
                if (m_mergeType == MergeType.BY_COLOR)
                {
                    if (p_subtriangles.Count > 0)
                    {            
                        Combine(p_materials, 
                                p_subtriangles, p_subtrianglesVc,
                                p_subquads,     p_subquadsVc, 
                                p_sublines,     p_sublinesVc,
                                p_sublinestrips, p_sublinestripsVc, 
                                p_materials[0].name);
                    }

                    p_materials.Clear();

                    p_subtriangles.Clear();
                    p_subtrianglesVc.Clear();
                    p_subquads.Clear();
                    p_subquadsVc.Clear();
                    p_sublines.Clear();
                    p_sublinesVc.Clear();
                    p_sublinestrips.Clear();
                    p_sublinestripsVc.Clear();
                }
            }
        }

        /// <summary>
        /// Combine instances
        /// </summary>
        /// <param name="p_lci"></param> list to concerned
        /// <param name="p_vc"></param> vertices found count
        /// <param name="p_topology"></param> MeshTopology
        /// <param name="p_mergesubmeshes"></param> Merge submeshes
        /// <returns> Mesh </returns>
        private Mesh CombineInstances(List<CombineInstance> p_lci, int p_vc, MeshTopology p_topology, bool p_mergesubmeshes = false)
        {
            // 16-bit indices can address at most 65535 vertices, so larger totals switch to
            // 32-bit. Example: two 40000-vertex meshes give 80000, which selects UInt32.
            Mesh l_finalMesh = new Mesh {
                indexFormat = p_vc > 65534 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16
            };

            if (p_topology == MeshTopology.Triangles)
            {
                // CombineMeshes folds everything into one submesh when p_mergesubmeshes is true,
                // and otherwise keeps one submesh per instance.
                l_finalMesh.CombineMeshes(p_lci.ToArray(), p_mergesubmeshes);                
            }
            else
            {
                // Other topologies are built by hand. For each instance, all its vertices are
                // transformed and appended, and its indices become a new submesh, shifted by the
                // earlier vertex count.
                int l_cpt = 0;
                foreach (CombineInstance l_ci in p_lci)
                {
                    Vector3[] l_finalMeshVertices = l_finalMesh.vertices;

                    List<Vector3> l_miv = new List<Vector3>();
                    
                    l_ci.mesh.GetVertices(l_miv);
                    
                    Vector3[] vertices = new Vector3[l_miv.Count + l_finalMeshVertices.Length];
                    l_finalMeshVertices.CopyTo(vertices, 0);
                    
                    // Copies positions only. Example: if the first instance added 4 vertices, the
                    // second instance's index 0 becomes 4.
                    l_miv.Select(p_v => l_ci.transform.MultiplyPoint(p_v)).ToArray().CopyTo(vertices, l_finalMeshVertices.Length);

                    l_finalMesh.vertices = vertices;

                    // The submesh count must grow before SetIndices can write submesh l_cpt; each
                    // instance therefore owns one submesh, matching one material entry in Combine.
                    l_finalMesh.subMeshCount = l_cpt + 1;
                    l_finalMesh.SetIndices(l_ci.mesh.GetIndices(l_ci.subMeshIndex).Select(p_i => p_i += l_finalMeshVertices.Length).ToArray(), p_topology, l_cpt);
                    ++l_cpt;
                }
            }
            
            return l_finalMesh;
        }

        /// <summary>
        /// Combine given list
        /// </summary>
        private void Combine(List<Material> p_materials,    
                             List<List<CombineInstance>> p_subtriangles, List<int> p_subtrianglesVc,
                             List<List<CombineInstance>> p_subquads,     List<int> p_subquadsVc,
                             List<List<CombineInstance>> p_sublines,     List<int> p_sublinesVc,
                             List<List<CombineInstance>> p_sublinestrips, List<int> p_sublinestripsVc, 
                             string p_nameofMergingObject)
        {
            // Each material's triangles are first merged into a single-submesh mesh. Those meshes
            // are then combined without merging, so the final mesh has one submesh per material,
            // in the order of l_subtrimat.
            List<CombineInstance>   l_subtri = new List<CombineInstance>();
            List<Material>          l_subtrimat = new List<Material>();    
            int l_totalvc = 0;
            for (int i = 0; i < p_subtriangles.Count; i++)
            {
                if (p_subtriangles[i].Count > 0)
                {
                    Mesh m = CombineInstances(p_subtriangles[i], p_subtrianglesVc[i], MeshTopology.Triangles, true);
                    // Materials whose mesh came out empty are skipped in both lists, which keeps
                    // submeshes and materials aligned.
                    if (m.vertexCount > 0) 
                    {
                        CombineInstance l_cicmb = new CombineInstance();
                        l_cicmb.mesh = m;
                        l_cicmb.subMeshIndex = 0;
                        // Identity, because these meshes are already in the reference object's
                        // space.
                        l_cicmb.transform = Matrix4x4.identity;
                        l_subtri.Add(l_cicmb);
                        l_subtrimat.Add(p_materials[i]);                 
                        l_totalvc += l_cicmb.mesh.vertexCount; 
                    }
                }
            }        
            Mesh l_finalMesh = CombineInstances(l_subtri, l_totalvc, MeshTopology.Triangles);

            List<CombineInstance>   l_subquad = new List<CombineInstance>();
            List<Material>          l_subquadmat = new List<Material>();
            int l_totalvcQuad = 0;

            // Quads, lines and line strips are not pre-merged per material. Each instance becomes
            // its own submesh, so one material entry is added per instance.
            for (int i = 0; i < p_subquads.Count; i++)
            {             
                if (p_subquads[i].Count > 0)
                {
                    for (int j = 0; j < p_subquads[i].Count; j++)
                    {
                        l_subquad.Add(p_subquads[i][j]);
                        l_subquadmat.Add(p_materials[i]);
                    }
                    l_totalvcQuad += p_subquadsVc[i];
                }
            }
            Mesh l_finalQuad = CombineInstances(l_subquad, l_totalvcQuad, MeshTopology.Quads);

            List<CombineInstance>   l_subline = new List<CombineInstance>();
            List<Material>          l_sublinemat = new List<Material>();
            int l_totalvcLine = 0;
            for (int i = 0; i < p_sublines.Count; i++)
            {
                if (p_sublines[i].Count > 0)
                {
                    for (int j = 0; j < p_sublines[i].Count; j++)
                    {
                        l_subline.Add(p_sublines[i][j]);
                        l_sublinemat.Add(p_materials[i]);
                    }
                    l_totalvcLine += p_sublinesVc[i];
                }
            }
            Mesh l_finalLine = CombineInstances(l_subline, l_totalvcLine, MeshTopology.Lines);

            List<CombineInstance>   l_sublinestrip = new List<CombineInstance>();
            List<Material>          l_sublinestripmat = new List<Material>();
            int l_totalvcLinestrip = 0;

            for (int i = 0; i < p_sublinestrips.Count; i++)
            {
                if (p_sublinestrips[i].Count > 0)
                {
                    for (int j = 0; j < p_sublinestrips[i].Count; j++)
                    {
                        l_sublinestrip.Add(p_sublinestrips[i][j]);
                        l_sublinestripmat.Add(p_materials[i]);
                    }
                    l_totalvcLinestrip += p_sublinestripsVc[i];
                }
            }
            Mesh l_finalLinestrip = CombineInstances(l_sublinestrip, l_totalvcLinestrip, MeshTopology.LineStrip);

            GameObject l_go = new GameObject();
            Undo.RegisterCreatedObjectUndo(l_go, "Merge meshes");

            // The first use of a name records a count of 0; later uses append the new count, as in
            // Wood_1 and Wood_2.
            if (m_namesofMergingObject.Contains(p_nameofMergingObject))
            {
                m_namesofMergingObjectCount[p_nameofMergingObject] += 1;
                p_nameofMergingObject += "_" + m_namesofMergingObjectCount[p_nameofMergingObject];
            }
            else
            {
                m_namesofMergingObject.Add(p_nameofMergingObject);
                m_namesofMergingObjectCount.Add(p_nameofMergingObject, 0);
            }

            l_go.name = p_nameofMergingObject;

            l_go.transform.position = m_transformModel.transform.position;
            l_go.transform.rotation = m_transformModel.transform.rotation;
            // The vertices are in the reference object's local units, which include its scale, so
            // the world scale is copied. SetParent without a second argument keeps this world pose
            // under the parent.
            l_go.transform.localScale = m_transformModel.transform.lossyScale;

            if (m_mergeParent != null)
            {
                l_go.transform.SetParent(m_mergeParent.transform);
            }

            // The triangle mesh goes on the root object with a collider; its material array order
            // matches the submesh order.
            if (l_finalMesh.vertexCount > 0)
            {        
                MeshCollider mc = l_go.AddComponent<MeshCollider>();
                MeshFilter mf = l_go.AddComponent<MeshFilter>();
                MeshRenderer mr = l_go.AddComponent<MeshRenderer>();

                mf.sharedMesh = l_finalMesh;
                mc.sharedMesh = l_finalMesh;
                mr.materials = l_subtrimat.ToArray();
            }

            // Children are parented with false, so they sit exactly at the root's pose; quads also
            // get a collider, while lines and line strips do not.
            if (l_finalQuad.vertexCount > 0)
            {
                GameObject l_goQuad = new GameObject("Quads");
                Undo.RegisterCreatedObjectUndo(l_goQuad, "Merge meshes");

                l_goQuad.transform.SetParent(l_go.transform, false);
                MeshFilter mf = l_goQuad.AddComponent<MeshFilter>();
                MeshRenderer mr = l_goQuad.AddComponent<MeshRenderer>();
                MeshCollider mc = l_goQuad.AddComponent<MeshCollider>();

                mc.sharedMesh = l_finalQuad;
                mf.sharedMesh = l_finalQuad;
                mr.sharedMaterials = l_subquadmat.ToArray();
            }

            if (l_finalLine.vertexCount > 0)
            {
                GameObject l_goline = new GameObject("Lines");
                Undo.RegisterCreatedObjectUndo(l_goline, "Merge meshes");

                l_goline.transform.SetParent(l_go.transform, false);

                MeshFilter mf = l_goline.AddComponent<MeshFilter>();
                MeshRenderer mr = l_goline.AddComponent<MeshRenderer>();

                mf.sharedMesh = l_finalLine;
                mr.sharedMaterials = l_sublinemat.ToArray();
            }

            if (l_finalLinestrip.vertexCount > 0)
            {
                GameObject l_goLinestrip = new GameObject("LineStrip");
                Undo.RegisterCreatedObjectUndo(l_goLinestrip, "Merge meshes");

                l_goLinestrip.transform.SetParent(l_go.transform, false);
                MeshFilter mf = l_goLinestrip.AddComponent<MeshFilter>();
                MeshRenderer mr = l_goLinestrip.AddComponent<MeshRenderer>();

                mf.sharedMesh = l_finalLinestrip;
                mr.sharedMaterials = l_sublinestripmat.ToArray();
            }

            // Replaces the characters / * ? " < > | with underscores.
            Regex l_regex = new Regex("[/\\*?\"<>|]");

            string l_nameCorrected = l_regex.Replace(p_nameofMergingObject, "_");
            // The triangle mesh is written as an asset under a newly generated GUID file name in
            // the folder that Initialize created.
            AssetDatabase.CreateAsset(l_finalMesh, "Assets/3DModels/MergedMesh/" + GUID.Generate().ToString() + "_Mesh.asset");

            // The name-count table keeps the name as it was before this replacement.
            l_go.name = l_nameCorrected;
            Selection.activeGameObject = l_go;
        }

        // PUBLIC METHODES
        public void SetMergingPaternName(string p_value)
        {
            // Read only by the BY_NAME path of Initialize and FilterByName.
            m_mergingPatern = p_value;
        }

        /// <summary>
        /// Merge type
        /// </summary>
        /// <param name="p_value"></param>
        public void SetMergeType(int p_value)
        { 
            // The value is cast without checks; 0, 1 and 2 map to the enum below.
            m_mergeType = (MergeType) p_value;
        }

        /// <summary>
        /// Set user selection
        /// </summary>
        /// <param name="p_selection"></param>
        public void SetSelection(GameObject[] p_selection)
        {
            m_gameobjectSelected = p_selection;
        }

        public void ResetMergeType()
        {
            m_mergeType = MergeType.SIMPLE_MERGE;
        }

        /// <summary>
        ///  Process the merge algorithm
        /// </summary>
        public void ProcessMerge()
        {
            // Must run first, because it creates every list that the later steps fill.
            Initialize();

            if (PrepareMerge()) // If mesh detected
            { 
                ComputeMerge(); 
            }

            // Runs after either branch, and removes the targets through Undo.
            CleanAfterMerge();
        }

        /// <summary>
        /// Values match the ints accepted by SetMergeType.
        /// </summary>
        private enum MergeType
        {
            SIMPLE_MERGE = 0,
            BY_COLOR = 1,
            BY_NAME = 2,
        }
    }
}
