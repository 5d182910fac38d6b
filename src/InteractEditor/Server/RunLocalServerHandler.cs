using Interact.Server;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace InteractEditor.Server
{
    /**
     * This class is Editor only. It will be unused in packaged or built application.
     */
    [InitializeOnLoad]
    public class RunLocalServerHandler
    {
        static RunLocalServerHandler()
        {
            // Registration is deferred to the first editor update, after domain reload, so the
            // static events on XdeSuperBehaviour are subscribed once the editor is ready.
            EditorApplication.delayCall += RegisterServerCallbacks;
        }

        private static void RegisterServerCallbacks()
        {
            XdeSuperBehaviour.runInLocalServerPreCommand += RunPhysicsServer;
            XdeSuperBehaviour.runInLocalServerPostCommand += StopPhysicsServer;
        }

        /// <summary>
        /// Runs before a local-server command. In play mode the server is already running, so it
        /// reports success without touching it.
        /// </summary>
        private static bool RunPhysicsServer()
        {
            if (Application.isPlaying)
                return true;

            var server = Object.FindFirstObjectByType<XdeServer>();

            // Blocks on the start task until it finishes. A scene with no XdeServer (the XDE layer
            // alone) runs the command on the server its client settings point at.
            return !server || server.StartLocalServer(false).Result;
        }


        /// <summary>
        /// Runs after a local-server command. Returns false only when no XdeServer exists in edit
        /// mode.
        /// </summary>
        private static bool StopPhysicsServer()
        {
            if (Application.isPlaying)
                return true;

            var server = Object.FindFirstObjectByType<XdeServer>();

            if (server)
            {
                server.StopLocalServer();
                return true;
            }

            return false;
        }
    }
}
