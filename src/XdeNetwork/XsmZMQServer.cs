/*
 * Wraps a native embedded-server library through P/Invoke. It lazily creates a native ZeroMQ
 * context and exposes it as a managed Context, starts and stops a native server thread identified
 * by a handle, and deletes the context again. The single-port Initialize starts the thread
 * directly. The overload taking an XsmServer builds an XdeZMQContext around that server and starts
 * its thread only outside play mode. On Windows, matching server plugin libraries are preloaded
 * once before a thread is started. Dispose stops a running thread and then deletes the native
 * context.
 */
using System;

using System.Runtime.InteropServices;
using System.IO;

using ZMQ;
using UnityEngine;
using XdeNetwork;

using xde.sys;
using xde.server;
using xde.client;
using xde.client.mgmt;
using xde.client.asset;
using xde.client.tools;
using xde.client.files;
using xde.client.simulation;
using xde.client.io;
using xde.client.elements;



namespace XdeNetwork{
    public class XsmZMQServer: XsmServerImpl
    {
        private const string dllName = "xde_server_zmq";

        #region DLL Import

        /// <summary>
        /// The create call returns a native handle. The pointer call returns the raw ZeroMQ context
        /// held inside it, which GetContext wraps in a managed Context. The delete call frees the
        /// handle.
        /// </summary>
        [DllImport(dllName)]
        private static extern IntPtr xde_create_zmq_context_t();

        [DllImport(dllName)]
        private static extern IntPtr xde_get_zmq_context_ptr(IntPtr ctx);

        [DllImport(dllName)]
        private static extern void xde_delete_zmq_context_t(IntPtr ctx);


        /// <summary>
        /// Starts the server thread
        /// </summary>
        /// <param name="port"></param>
        /// <param name="path"></param>
        /// <param name="totp"></param>
        /// <param name="embedded_server_log">"filename" for the embedded server log</param>
        /// <returns></returns>
        [DllImport(dllName)]
        private static extern IntPtr xde_start_server_thread(Int32 port, string path, string totp, string embedded_server_log);

        [DllImport(dllName)]
        private static extern bool xde_is_server_started(IntPtr thread_handle);

        [DllImport(dllName)]
        private static extern IntPtr xde_server_error_message(IntPtr thread_handle);
        [DllImport(dllName)]
        private static extern int xde_server_error_message_length(IntPtr thread_handle);

        /// <summary>
        /// Stops the server thread
        /// </summary>
        [DllImport("xde_server_zmq")]
        private static extern void xde_stop_server_thread(IntPtr thread_handle);

        #endregion
        #region Server


        /// <summary>
        /// Consumed by StartServerThread, which reads the value and then resets it to null. A value
        /// set once therefore reaches only the next start, and later starts pass an empty string.
        /// </summary>
        public static string s_totp { private get; set; } = null;
        public static bool s_IsEmbeddedServerStarted { get; private set; } = false;

        #region XsmServerImpl

        public override bool Initialize(Int32 serverPort)
        {
            if (XsmServer.IsEmbeddedServerAvailable())
            {
                return StartServerThread(serverPort);
            }
            else
            {
                Debug.LogError("The embedded server is not installed");
                return false;
            }
        }

        /// <summary>
        /// Returns true once the context is initialized. In play mode no thread is started here.
        /// Outside play mode the given server's thread is started, since nothing else spawns it
        /// there.
        /// </summary>
        public override bool Initialize(XsmServer xsmServer, Int32 serverPort)
        {
            if (!XsmServer.IsEmbeddedServerAvailable())
            {
                Debug.LogError("The embedded server is not installed");
                return false;
            }
            m_ctx = new XdeZMQContext();
            m_ctx.xsmServer = xsmServer;
            m_ctx.Initialize();
            if (!Application.isPlaying)
            {
                // in editor mode, xsm server thread is not spawn by XdeManager (because deactivated in the XdeManager prefab)
                // so we need to spawn here
                xsmServer.StartServerThread(serverPort);
            }

            return true;
        }

        /// <summary>
        /// The handle check is needed because StopServerThread throws on a zero handle.
        /// DeleteContext does nothing when no native context was created.
        /// </summary>
        public override void Dispose()
        {
            if (XsmServer.IsEmbeddedServerAvailable() && m_thread_handle != IntPtr.Zero)
            {
                StopServerThread();
            }
            DeleteContext();
        }

        /// <summary>
        /// Nothing runs unless the XsmServer overload of Initialize got past its availability
        /// check. The client's XsmClient is disposed first. Outside play mode the server thread is
        /// stopped next, and the client and context are disposed last.
        /// </summary>
        public override void Dispose(ref XdeClient client)
        {
            if (m_ctx != null)
            {
                client.XsmClient.Dispose();
                if(XsmServer.IsEmbeddedServerAvailable() && !Application.isPlaying)
                    m_ctx.xsmServer.StopServerThread();        // noop in embedded mode (done by App)
                client.Dispose();
                m_ctx.Dispose();
            }
        }

        /// <summary>
        /// The first call creates the native context and its wrapper. Later calls return the same
        /// Context until DeleteContext zeroes the native handle.
        /// </summary>
        public override System.Object GetContext()
        {
            if (m_native_ctx == IntPtr.Zero)
            {
                m_native_ctx = xde_create_zmq_context_t();
                IntPtr ctx = xde_get_zmq_context_ptr(m_native_ctx);

                m_context = new Context(ctx);
            }
            return m_context;
        }

        #endregion

        private static bool s_serverPluginsPinned = false;
        private const uint LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008;
        private const string serverPluginPattern = "xde_*_server.dll";

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, uint flags);

        /// <summary>
        /// Runs at most once per process on Windows. The flag is set before the directory check, so
        /// a missing directory is not retried. On other platforms it returns without setting the
        /// flag.
        /// </summary>
        private static void PinServerPlugins()
        {
            if (s_serverPluginsPinned || !RalmeTor.Core.Utils.Plugins.IsWindows)
                return;
            s_serverPluginsPinned = true;

            string pluginsDir = RalmeTor.Core.Utils.Plugins.Path;
            if (!Directory.Exists(pluginsDir))
                return;

            foreach (string pluginPath in Directory.GetFiles(pluginsDir, serverPluginPattern))
            {
                // With a full path, this flag makes Windows search for the plugin's dependencies
                // starting in the plugin's own folder. The handle is not kept, so the library
                // stays loaded for the process.
                IntPtr h = LoadLibraryEx(pluginPath, IntPtr.Zero, LOAD_WITH_ALTERED_SEARCH_PATH);
                if (h == IntPtr.Zero)
                {
                    // A failed preload only logs a warning, and the server start still goes ahead.
                    Debug.LogWarning("Unable to preload " + Path.GetFileName(pluginPath)
                                     + " (error " + Marshal.GetLastWin32Error()
                                     + "). The embedded server may fail to load it.");
                }
            }
        }

        /// <summary>
        /// Throws when a handle is already held, so a second start without a stop is an error
        /// rather than a no-op.
        /// </summary>
        public override bool StartServerThread(Int32 port)
        {
            if (m_thread_handle == IntPtr.Zero)
            {
                Debug.Log("start inprocess server port=" + port);
                PinServerPlugins();
                GetContext();       // make sure the native zmq context exists before starting the server
                string totp = s_totp != null ? s_totp : "";
                s_totp = null;
                // A null or whitespace-only log setting is passed to the native side as an empty
                // string.
                string log = !string.IsNullOrWhiteSpace(s_embeddedServerLog) ? s_embeddedServerLog : "";
                m_thread_handle = xde_start_server_thread(port, RalmeTor.Core.Utils.Plugins.Path, totp, log);
                // A zero handle and a handle whose server reports not started both count as a
                // failed start.
                if (m_thread_handle == IntPtr.Zero || !xde_is_server_started(m_thread_handle))
                {
                    Debug.LogError("inprocess server start failed. Check your license and the embedded_server.log file");
                    s_IsEmbeddedServerStarted = false;
                    return false;
                }
                s_IsEmbeddedServerStarted = true;
            }
            else
            {
                throw new Exception("server thread already started");
            }
            return true;
        }
        /// <summary>
        /// Throws when no handle is held, which is why Dispose checks the handle before calling it.
        /// </summary>
        public override void StopServerThread()
        {
            if (m_thread_handle != IntPtr.Zero)
            {
                Debug.Log("stop inprocess server");
                xde_stop_server_thread(m_thread_handle);
                m_thread_handle = IntPtr.Zero;
                
            }
            else
            {
                throw new Exception("no serverthread to be stopped");
            }
        }
        public override bool IsServerThreadStarted
        {
            get
            {
                // A non-zero handle alone is not enough, because the native side is also asked
                // whether the server is running.
                return m_thread_handle != IntPtr.Zero && xde_is_server_started(m_thread_handle);
            }
        }

        public override void DeleteContext()
        {
            // The managed wrapper is disposed before the native handle is deleted. Zeroing the
            // handle makes repeated calls harmless and lets GetContext build a fresh context
            // later.
            if (m_native_ctx != IntPtr.Zero)
            {
                m_context.Dispose();
                xde_delete_zmq_context_t(m_native_ctx);
                m_native_ctx = IntPtr.Zero;
            }
        }

        #endregion Server
        #region Attributes

        /// <summary>
        /// Native context
        /// </summary>
        private IntPtr m_native_ctx = IntPtr.Zero;
        /// <summary>
        /// Handle for the thread running the in proc server
        /// </summary>
        private IntPtr m_thread_handle = IntPtr.Zero;
        #endregion

        /// <summary>
        /// Set only by the Initialize overload that takes an XsmServer. Its presence decides
        /// whether Dispose with a client does anything.
        /// </summary>
        private XdeZMQContext m_ctx;
        public static string s_embeddedServerLog = "embedded_server.log";



        
        #region Attributes
        /// <summary>
        /// Native context
        /// </summary>
        private ZMQ.Context m_context=null;
        #endregion
    }



}
