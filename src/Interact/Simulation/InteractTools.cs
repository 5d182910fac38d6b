using System;
using UnityEngine.Splines;
using Object = UnityEngine.Object;
#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.Splines;
#endif

namespace Interact.Simulation
{
    /// <summary>
    /// Editor services run-time components call while they are edited (undo, progress bar, assets,
    /// spline edits). Outside the editor they do nothing.
    /// </summary>
    public static class InteractTools
    {
        private const string DATA_FOLDER = "Assets/INTERACT_DATA";

        public static void RegisterToSplineModification(Action<Spline> p_handler)
        {
#if UNITY_EDITOR
            EditorSplineUtility.AfterSplineWasModified += p_handler;
#endif
        }

        public static void UnregisterToSplineModification(Action<Spline> p_handler)
        {
#if UNITY_EDITOR
            EditorSplineUtility.AfterSplineWasModified -= p_handler;
#endif
        }

        public static void DisplayProgressBar(float p_progress)
        {
#if UNITY_EDITOR
            EditorUtility.DisplayProgressBar("Cable generation", "Generating cable...", p_progress);
#endif
        }

        public static void ClearProgressBar()
        {
#if UNITY_EDITOR
            EditorUtility.ClearProgressBar();
#endif
        }

        /// <summary>
        /// Deletes a file of the given folder of the INTERACT data folder.
        /// </summary>
        public static void DeleteAsset(string p_folder, string p_fileName)
        {
#if UNITY_EDITOR
            AssetDatabase.DeleteAsset($"{DATA_FOLDER}/{p_folder}/{p_fileName}");
#endif
        }

        public static void SaveAsset(Object p_asset)
        {
#if UNITY_EDITOR
            EditorUtility.SetDirty(p_asset);
            AssetDatabase.SaveAssets();
#endif
        }

        public static void RegisterCreatedObjectUndo(Object p_object, string p_name)
        {
#if UNITY_EDITOR
            Undo.RegisterCreatedObjectUndo(p_object, p_name);
#endif
        }

        public static void RegisterObjectUndo(Object p_object, string p_name)
        {
#if UNITY_EDITOR
            Undo.RecordObject(p_object, p_name);
#endif
        }
    }
}
