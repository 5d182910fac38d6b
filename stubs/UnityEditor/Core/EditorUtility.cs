// Stand-in for the Unity editor: EditorUtility (dirty objects, dialogs printed and answered OK, file panels answered with the host's path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class EditorUtility
    {
        static readonly HashSet<Object> s_Dirty = new HashSet<Object>();

        // The answer of the next file panel (consumed once; empty when the host gave none).
        internal static string NextFilePath;

        public static void SetDirty(Object target)
        {
            if (target != null) s_Dirty.Add(target);
        }

        internal static bool IsDirty(Object target) => target != null && (s_Dirty.Contains(target) || target is Material { m_Changed: true });
        internal static void ClearDirty(Object target)
        {
            s_Dirty.Remove(target);
            if (target is Material m) m.m_Changed = false;
        }

        public static bool IsPersistent(Object target) => AssetDatabase.Contains(target);

        public static Object EntityIdToObject(EntityId id)
        {
            int wanted = id;
            return Object.LiveObjects().FirstOrDefault(o => o.GetInstanceID() == wanted);
        }

        // ---- dialogs ----
        public static bool DisplayDialog(string title, string message, string ok) => DisplayDialog(title, message, ok, "");

        /// <summary>
        /// This stub prints the dialog and returns true, as if OK were pressed, while Unity shows a
        /// modal dialog and returns false when it is cancelled.
        /// </summary>
        public static bool DisplayDialog(string title, string message, string ok, string cancel)
        {
            Console.WriteLine("[Dialog] " + title + ": " + message + " -> " + ok);
            return true;
        }

        public static void DisplayProgressBar(string title, string info, float progress) =>
            Console.WriteLine("[Progress] " + title + ": " + info + " (" + (int)(progress * 100f) + "%)");

        /// <summary>
        /// Always false here, so the printed bar can never be cancelled.
        /// </summary>
        public static bool DisplayCancelableProgressBar(string title, string info, float progress)
        {
            DisplayProgressBar(title, info, progress);
            return false;
        }

        public static void ClearProgressBar() { }

        public static void FocusProjectWindow() { }

        // ---- file panels ----
        static string Answer(string kind, string title)
        {
            string path = NextFilePath ?? "";
            NextFilePath = null;
            Console.WriteLine("[" + kind + "] " + title + " -> " + (path.Length > 0 ? path : "(cancelled)"));
            return path;
        }

        /// <summary>
        /// These panels ignore their folder, name and filter arguments and return the answer queued
        /// in NextFilePath, while Unity shows a file dialog.
        /// </summary>
        public static string OpenFilePanel(string title, string directory, string extension) => Answer("OpenFilePanel", title);
        public static string OpenFilePanelWithFilters(string title, string directory, string[] filters) => Answer("OpenFilePanel", title);
        public static string OpenFolderPanel(string title, string folder, string defaultName) => Answer("OpenFolderPanel", title);
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => Answer("SaveFilePanel", title);

        // A path in the project ("Assets/..."): the host's path made relative to the project folder.
        public static string SaveFilePanelInProject(string title, string defaultName, string extension, string message) =>
            AssetDatabase.Normalize(Answer("SaveFilePanel", title));

        public static string SaveFilePanelInProject(string title, string defaultName, string extension, string message, string path) =>
            AssetDatabase.Normalize(Answer("SaveFilePanel", title));

        internal static void Reset()
        {
            s_Dirty.Clear();
            NextFilePath = null;
        }
    }
}
