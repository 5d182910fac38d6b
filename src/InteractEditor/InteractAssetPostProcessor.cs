/*
 * Reacts to asset changes. After each batch of imports and deletions, it offers to delete the
 * point cloud database tied to each deleted asset, and it sets the server folder when the server
 * executable is imported. Before each model import, it makes the model readable.
 */
using System.IO;
using UnityEditor;
using UnityEngine;
using XdeEditor.Network;

namespace InteractEditor
{
    class InteractAssetPostProcessor : AssetPostprocessor
    {
        private static void OnPostprocessAllAssets(string[] importedAssets, string[] deletedAssets, string[] movedAssets, string[] movedFromAssetPaths)
        {
            string server = "run_server.exe";
            foreach (string path in deletedAssets)
            {

                // Batch mode skips every deleted path, since no one could answer the dialog.
                if (Application.isBatchMode)
                    break;

                // A dot is inserted before the file name and "Assets" is stripped. So
                // "Assets/Models/Robot.prefab" gives "/Models/.Robot.prefab", which becomes
                // ".../Assets/Models/.Robot.db" once the extension is changed and the path is
                // appended to the data path.
                var path_ext = path.Insert(path.IndexOf(Path.GetFileNameWithoutExtension(path)), ".").Replace("Assets", "");

                var fullPath = Application.dataPath + Path.ChangeExtension(path_ext, ".db");
                if (File.Exists(fullPath) && EditorUtility.DisplayDialog("Deleted prefab", "Do you want to destroy the point cloud database file (.db) as well?", "yes", "no"))
                    File.Delete(fullPath);
            }

            //Set server folder when the server executable is imported
            foreach (string path in importedAssets)
            {
                // Any imported path containing the executable name triggers this, so the setting
                // can be written several times in one batch.
                if (path.Contains(server))
                {
                    AddXDEServerPath();
                }
            }
        }

        private void OnPreprocessModel()
        {
            ModelImporter importer = assetImporter as ModelImporter;


            if (importer && importer.isReadable == false)
            {
                importer.isReadable = true;
            }
        }


        private static void AddXDEServerPath()
        {
            ServerSettings.GetServerSettings().serverDir = ".\\Assets\\INTERACT\\00_CORE\\XDE\\bin\\Plugins\\x86_64";
        }
    }
}
