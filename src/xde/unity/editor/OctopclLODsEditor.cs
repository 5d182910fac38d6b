/*
 * Inspector for OctopclLODs that lets the user pick a point cloud file, a resolution, a root LOD
 * and a mask of depth LODs with a transition value for each, then runs the import or builds a
 * prefab. OnEnable fills the mask labels and fixes the import settings of the mask texture.
 * GeneratePreFab stops with an error while the component has no root GameObject, so the import has
 * to produce one first.
 */
using UnityEngine;
using UnityEditor;
using xde.unity.legacy;
using xde.unity.legacy.octopcl.bindings;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace xde.unity.editor{
[CustomEditor (typeof(OctopclLODs))]
[Obsolete]
public class OctopclLODsEditor : Editor
{
    /// <summary>
    /// Popup labels, one per entry of OctreeLODs.depth_LODS_set and in the same order, so mask bit
    /// i shows label i.
    /// </summary>
    string[] depth_mask_labels ;
    void OnEnable ()
    {
        depth_mask_labels = new string[OctreeLODs.depth_LODS_set.Length];
        for (int i = 0; i < OctreeLODs.depth_LODS_set.Length; i++) {
            depth_mask_labels[i] = OctreeLODs.depth_LODS_set[i].ToString() ;
        }

        // set import file settings for the mask texture
        string assetPath = "Assets/Resources/" + OctopclLODs.mask_file +".png";
        TextureImporter importer = (TextureImporter)AssetImporter.GetAtPath(assetPath);
        // When the mask texture asset exists, it gets clamp wrapping, the default type and no
        // mipmaps, and is reimported so the settings take effect. A missing asset leaves importer
        // null and is skipped.
        if (importer != null)
        {
            importer.wrapMode = TextureWrapMode.Clamp;
            importer.textureType =  TextureImporterType.Default;
            importer.mipmapEnabled = false;
            AssetDatabase.ImportAsset(assetPath, ImportAssetOptions.ForceUpdate) ;
        }
    }

    public void GeneratePreFab()
    {
        OctopclLODs ocm = target as OctopclLODs ;
        string fileName = Path.GetFileNameWithoutExtension(ocm.file_path);
        string prefabName = "Assets/" + fileName + ".prefab" ;
        AssetDatabase.DeleteAsset(prefabName);
        if (ocm.root_gameObject == null)
        {
            Debug.LogError("octopcl regenerate point cloud first");
            return;
        }
        UnityEngine.Object prefab = PrefabUtility.CreateEmptyPrefab(prefabName);
        foreach (Material m in ocm.pc_lod_material.Values)
        {
            if (m != null)
                AssetDatabase.AddObjectToAsset(m, prefabName);
        }
        foreach (Material m in ocm.pc_lod17_material.Values)
        {
            if (m != null)
                AssetDatabase.AddObjectToAsset(m, prefabName);
        }
        MeshFilter[] meshFilters = ocm.GetComponentsInChildren <MeshFilter>() ;
        foreach (MeshFilter mf in meshFilters)
        {
            if (mf != null && mf.sharedMesh != null)
                AssetDatabase.AddObjectToAsset(mf.sharedMesh, prefabName) ;
        }
        PrefabUtility.ReplacePrefab (ocm.root_gameObject, prefab, ReplacePrefabOptions.Default);
        
        AssetDatabase.SaveAssets ();
        AssetDatabase.Refresh ();
    }


    /// <summary>
    /// Runs Initialize, LoadFile and Build in that order. A modal progress bar shows 0, 10, 50 and
    /// 100 percent and is cleared at the end.
    /// </summary>
    public void ImportPointCloud()
    {
        // Get target component 
        OctopclLODs ocm = target as OctopclLODs;
        float progress = 0f;
        EditorUtility.DisplayProgressBar("import pointcloud " , (progress * 100f).ToString() + "%", progress);
        // stage 1 -> create a scene root 
        ocm.Initialize(); 
        progress = 0.1f;
        EditorUtility.DisplayProgressBar("import pointcloud " , (progress * 100f).ToString() + "%", progress);
        // stage 2 -> load lods in core 
        ocm.LoadFile();
        progress = 0.5f;
        EditorUtility.DisplayProgressBar("import pointcloud " , (progress * 100f).ToString() + "%", progress);
        // stage 3 -> convert into unity mesh objects
        ocm.Build();
        
        progress = 1f;
        EditorUtility.DisplayProgressBar("import pointcloud " , (progress * 100f).ToString() + "%", progress);

        EditorUtility.ClearProgressBar();
    }

    public override void OnInspectorGUI()
    {
        OctopclLODs ocm = target as OctopclLODs ;
        if (GUILayout.Button ("Select file"))
        {
            string path = EditorUtility.OpenFilePanelWithFilters("Import point cloud", ocm.file_path, 
                new string[] {
                    "Pointcloud files", "pts,PTS,ptx,PTX,e57,E57,las,LAS",
                    "PTS file","pts,PTS",
                    "PTX file","ptx,PTX",
                    "E57 file","e57,E57",
                    "LAS file","las,LAS"
                });
            // The dialog returns an empty string when cancelled, and in that case the stored path
            // is kept.
            if (path != "")
            {
                ocm.file_path = path ;
            }
        }
        ocm.file_path = EditorGUILayout.TextField("file name", ocm.file_path);
        ocm.resolution = EditorGUILayout.FloatField("resolution", ocm.resolution );
        ocm.root_LOD = EditorGUILayout.IntSlider("LOD root", ocm.root_LOD, 0, 16 );
        ocm.depth_mask = EditorGUILayout.MaskField("LOD depth", ocm.depth_mask, depth_mask_labels);
        // Decodes the mask to LOD numbers and drops every LOD at or above the root. For example,
        // root 5 with depths {3,5,7} keeps only {3}. The trimmed mask is written back so the
        // stored mask matches the list.
        List<int> depth_lods =  new List<int>(OctreeLODs.mask_to_lods(ocm.depth_mask)) ;
        depth_lods.RemoveAll( i => i >= ocm.root_LOD);
        ocm.depth_mask = OctreeLODs.lods_to_mask(depth_lods.ToArray());
        // Slider i edits the transition of the i-th remaining depth LOD, so depth_LOD_transitions
        // needs at least that many entries. The inner loops keep the values non-increasing: later
        // values above slot i drop to it, and earlier values below it rise to it. For example,
        // {0.8,0.5,0.6} with i=1 becomes {0.8,0.5,0.5}.
        for (int i = 0 ; i < depth_lods.Count; i++)
        {
            ocm.depth_LOD_transitions[i] = EditorGUILayout.Slider ("LOD " + depth_lods[i].ToString(), ocm.depth_LOD_transitions[i],0,1 );
            for (int j = i ; j < depth_lods.Count; j++)
            {
                if (ocm.depth_LOD_transitions[j] > ocm.depth_LOD_transitions[i])
                {
                    ocm.depth_LOD_transitions[j] = ocm.depth_LOD_transitions[i];
                    continue;
                }
                for (int k = 0 ; k <= i; k++)
                {
                    if (ocm.depth_LOD_transitions[k] < ocm.depth_LOD_transitions[i])
                        ocm.depth_LOD_transitions[k] = ocm.depth_LOD_transitions[i] ;
                }

            }
        }
        if (GUILayout.Button ("import pointcloud"))
        {
            ImportPointCloud();
        }
        if (GUILayout.Button ("generate prefab"))
        {
            GeneratePreFab();
        }

    }
}

}
