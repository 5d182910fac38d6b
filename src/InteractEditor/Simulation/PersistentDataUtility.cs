/*
 * Creates the folder part of an asset path when it does not exist yet.
 */
using System.IO;
using UnityEditor;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace InteractEditor.Simulation
{
    public static class PersistentDataUtility
    {
        internal const string DATA_PATH = "Assets/INTERACT_DATA";
        

        public static void CreateDirectoryOfPath(string p_path)
        {
            if (string.IsNullOrEmpty(p_path)){
                return;
            }
            // The folder part of "Assets/A/B.asset" is "Assets/A"; a bare file name gives an empty
            // folder and nothing is created.
            var dir = Path.GetDirectoryName(p_path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
        }
    }
}
