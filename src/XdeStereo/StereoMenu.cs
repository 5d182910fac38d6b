/*
 * Adds Unity editor menu items under GameObject/Xde and XDE. Each item only passes the click on to
 * the static method of the same purpose on StereoMenuImpl, so the menus never hold state
 * themselves.
 */
using UnityEditor;
using UnityEngine;
using Unity.EditorCoroutines;
using Unity.EditorCoroutines.Editor;
using Zmq;
using XdeZmq;

namespace XdeStereo
{
    public class StereoMenu
    {
        /// <summary>
        /// Priority 10 lets Unity also list this item in the Hierarchy right-click menu.
        /// </summary>
        [MenuItem("GameObject/Xde/Create Holo Scene", false, 10)]
        private static void CreateStereoRoot(MenuCommand menuCommand)
        {
            StereoMenuImpl.CreateStereoRoot(menuCommand);
        }

        [MenuItem("GameObject/Xde/Create ART origin", false, 10)]
        private static void AddARTReference(MenuCommand menuCommand)
        {
            StereoMenuImpl.AddARTReference(menuCommand);
        }

        /// <summary>
        /// The shared priority 80 groups the load and save items together.
        /// </summary>
        [MenuItem("XDE/Load VR File", false, 80)]
        private static void LoadVRFile()
        {
            StereoMenuImpl.LoadVRFile();
        }

        [MenuItem("XDE/Save VR File", false, 80)]
        private static void SaveVRFile()
        {
            StereoMenuImpl.SaveVRFile();
        }
    }
}
