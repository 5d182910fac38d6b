using System;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using XdeGeometry;
using ZMQ;
using xde.unity;

namespace InteractEditor
{
    [InitializeOnLoad]
    class DllImporterHotfixEditor : Editor
    {
        /// <summary>
        /// Avoid calling scene change twice
        /// </summary>
        private static bool done;

        // Dll to load does not support unity standaloone player
        [System.Runtime.InteropServices.DllImport("XdeQuadDisplay", EntryPoint = "GetNbFrames")]
        static extern int GetNbFrames();

        // Dll to load does not support unity standaloone player
        [System.Runtime.InteropServices.DllImport("xde_server_zmq", EntryPoint = "xde_stop_server_thread")]
        static extern bool xde_stop_server_thread(IntPtr thread_handle);

        /// <summary>
        /// Solution to import dll in editor mode at the first scene load,
        /// in fucntion SceneChanged we simulate their use
        /// </summary>
        static DllImporterHotfixEditor()
        {
            // Removing before adding keeps the handler registered once even when the static
            // constructor runs again after a domain reload.
            EditorSceneManager.activeSceneChangedInEditMode -= SceneChanged;
            EditorSceneManager.activeSceneChangedInEditMode += SceneChanged;
        }

        //Simulate dll use
        private static void SceneChanged(Scene previousScene, Scene newScene)
        {
            // The flag is static, so it resets on each domain reload and the native calls run
            // again on the first scene change after that.
            if (done)
                return;

            done = true;

            // Each call below touches a native library so it gets loaded in the editor; the return
            // values are ignored.
            WorkaroundXde();
            WorkaroundOctopcl();
            WorkaroundJointAxis();
            WorkaroundMedialAxis();
        }

        //Simulate xde dll use
        private static void WorkaroundXde()
        {
            Binding.zmq_version(out _, out _, out _);
            GetNbFrames();
            // A zero handle is passed only to force the library to load, not to stop a real
            // thread.
            xde_stop_server_thread(IntPtr.Zero);
        }

        //Simulate octopcl dll use
        private static void WorkaroundOctopcl()
        {
            // Create and Delete are paired so the load does not leave a native importer behind.
            IntPtr handle = xde.unity.octopcl.bindings.Importer.Create();
            xde.unity.octopcl.bindings.Importer.Delete(handle);
        }

        private static void WorkaroundJointAxis()
        {
            IntPtr handle = JointAxis.create_manager();
            JointAxis.delete_manager(handle);
        }

        private static void WorkaroundMedialAxis()
        {
            IntPtr handle = MedialAxes.CreateManager();
            MedialAxes.DestroyManager(handle);
        }
    }
}
