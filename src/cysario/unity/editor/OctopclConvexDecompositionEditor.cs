/*
 * Adds a Run button to the inspector of an OctopclConvexDecomposition component, which calls Init,
 * Run and then ImportConvexes. When the component's async flag is set, it polls IsFinished and
 * Progress between Run and ImportConvexes to drive an editor progress bar. GeneratePreFab builds a
 * prefab at Assets/<point cloud name>.prefab from the convex child object, with its meshes and the
 * material stored inside.
 */
using System;
using UnityEditor;
using UnityEngine;
namespace cysario.unity.editor
{
    [CustomEditor(typeof(OctopclConvexDecomposition))]
    public class OctopclConvexDecompositionEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            OctopclConvexDecomposition o = target as OctopclConvexDecomposition;

            // The default fields are drawn first, so the button appears below them.
            DrawDefaultInspector();

            if (GUILayout.Button("Run"))
            {
                if (!o.async)
                {
                    o.Init();
                    o.Run();
                    o.ImportConvexes();
                }
                else
                {
                    if (o.pointcloud == null)
                    {
                        return;
                    }
                    float progress = 0;
                    EditorUtility.DisplayProgressBar("convex decomposition ", progress.ToString() + "%", progress / 100);
                    o.Init();
                    o.Run();
                    float before = progress;
                    // This loop busy-waits on the editor thread until IsFinished is true. The bar
                    // is redrawn only when the rounded percent changes, so 41.6 and 42.3 both give
                    // 42 and cause one redraw.
                    while (!o.IsFinished())
                    {
                        progress = (float)Math.Round(o.Progress(), 0);
                        if (progress != before)
                            EditorUtility.DisplayProgressBar("convex decomposition ", progress.ToString() + "%", progress / 100);
                        before = progress;
                    }
                    // The bar is set to 100 before clearing, since the loop can end before
                    // Progress reaches it.
                    progress = 100;
                    EditorUtility.DisplayProgressBar("convex decomposition ", progress.ToString() + "%", progress / 100);
                    EditorUtility.ClearProgressBar();
                    o.ImportConvexes();
                }
            }
        }
        public void GeneratePreFab()
        {
            OctopclConvexDecomposition o = target as OctopclConvexDecomposition;

            if (o.pointcloud == null)
            {
                return;
            }

            string path = o.pointcloud.name;
            string path_with_pf = "Assets/" + path + ".prefab";

            Transform convexes = o.transform.Find(OctopclConvexDecomposition.convex_name);
            GameObject parentconvexes = convexes != null ? convexes.gameObject : null;

            if (parentconvexes == null)
            {
                return;
            }

            // Deleting first makes a rerun replace the old prefab rather than add to it.
            AssetDatabase.DeleteAsset(path_with_pf);
            UnityEngine.Object prefab = PrefabUtility.CreateEmptyPrefab(path_with_pf);

            //save meshes
            foreach (MeshFilter f in parentconvexes.GetComponentsInChildren<MeshFilter>())
            {
                if (f.sharedMesh != null)
                {
                    // Stored as sub-assets so the saved prefab can still reference these meshes.
                    AssetDatabase.AddObjectToAsset(f.sharedMesh, path_with_pf);
                }
            }
            //add material
            if (o.material != null)
            {
                AssetDatabase.AddObjectToAsset(o.material, path_with_pf);
            }
            //save prefab
            PrefabUtility.ReplacePrefab(parentconvexes, prefab, ReplacePrefabOptions.Default);

            AssetDatabase.SaveAssets();
            AssetDatabase.Refresh();
        }
    }
}
