using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEditor.PackageManager;
using UnityEditor.PackageManager.Requests;
using UnityEngine;

namespace InteractEditor.Dependencies
{
    /// <summary>
    /// Installs the packages INTERACT depends on, shipped in a folder of the project.
    /// </summary>
    public static class InteractDependencies
    {
        /// <summary>
        /// Adds to the project, one after the other, each package of p_folder: package tarballs (.tgz) and
        /// package folders (holding a package.json), through the Package Manager. A package that fails is
        /// logged and the others are still installed.
        /// </summary>
        public static async Task InstallDependencies(string p_folder)
        {
            if (!Directory.Exists(p_folder))
            {
                Debug.LogError($"[INTERACT] Dependencies folder not found: {p_folder}");
                return;
            }

            var packages = Directory.GetFiles(p_folder, "*.tgz")
                .Concat(Directory.GetDirectories(p_folder).Where(p_dir => File.Exists(Path.Combine(p_dir, "package.json"))))
                .OrderBy(p_path => p_path);

            foreach (string package in packages)
            {
                string identifier = "file:" + Path.GetFullPath(package).Replace('\\', '/');
                AddRequest request = Client.Add(identifier);
                while (!request.IsCompleted)
                {
                    await Task.Delay(100);
                }

                if (request.Status == StatusCode.Success)
                {
                    Debug.Log($"[INTERACT] Installed {Path.GetFileName(package)}");
                }
                else
                {
                    Debug.LogError($"[INTERACT] Could not install {Path.GetFileName(package)}: {request.Error?.message}");
                }
            }
        }
    }
}
