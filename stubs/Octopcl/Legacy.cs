// Stands in for the point-cloud SDK's legacy LOD builder (xde.unity.legacy OctreeLODs, xde.unity.legacy.octopcl.bindings OctopclLODs) and the native importer binding (xde.unity.octopcl.bindings Importer).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace xde.unity.legacy
{
    /// <summary>Octree depths a LOD can be built at, and their bit masks.</summary>
    public static class OctreeLODs
    {
        public static readonly int[] depth_LODS_set = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };

        public static int[] mask_to_lods(int mask)
        {
            return depth_LODS_set.Where((d, i) => (mask & (1 << i)) != 0).ToArray();
        }

        public static int lods_to_mask(int[] lods)
        {
            int mask = 0;
            foreach (int l in lods)
            {
                int i = Array.IndexOf(depth_LODS_set, l);
                if (i >= 0) mask |= 1 << i;
            }
            return mask;
        }
    }
}

namespace xde.unity.legacy.octopcl.bindings
{
    /// <summary>Legacy LOD cloud: reads an ASCII cloud and holds it under a root object (plain: no LOD meshes are built).</summary>
    public class OctopclLODs : OctopclAbstractTree
    {
        public const string mask_file = "octopcl_lod_mask";

        public string file_path = "";
        public float resolution = 0.01f;
        public int root_LOD = 8;
        public int depth_mask = 0;
        public float[] depth_LOD_transitions = new float[16];
        public GameObject root_gameObject;
        [NonSerialized] public Dictionary<int, Material> pc_lod_material = new Dictionary<int, Material>();
        [NonSerialized] public Dictionary<int, Material> pc_lod17_material = new Dictionary<int, Material>();

        internal override string SourcePath { get { return file_path; } }

        public void Initialize()
        {
            cloud = null;
        }

        public void LoadFile()
        {
            string path = ResolvePath(file_path);
            if (path == null || !System.IO.File.Exists(path))
            {
                Debug.LogError("octopcl: file not found: " + file_path);
                return;
            }
            Read(path);
        }

        public void Build()
        {
            if (root_gameObject == null)
            {
                root_gameObject = new GameObject(System.IO.Path.GetFileNameWithoutExtension(file_path) + "_LOD");
                root_gameObject.transform.SetParent(transform, false);
            }
        }
    }
}

namespace xde.unity.octopcl.bindings
{
    /// <summary>Native importer handle (stand-in: a small native allocation, so Create/Delete pair as in the SDK).</summary>
    public static class Importer
    {
        public static IntPtr Create() { return Marshal.AllocHGlobal(1); }
        public static void Delete(IntPtr handle) { if (handle != IntPtr.Zero) Marshal.FreeHGlobal(handle); }
    }
}
