/*
 * Hosts an optional embedded server through an implementation class that is loaded by name at
 * runtime from the xsm_zmq_unity assembly; this code uses it only through the abstract
 * XsmServerImpl contract. The Zenject Initialize creates and initializes it when the injected
 * config asks for an embedded server. The second Initialize does the same from a given description
 * and also builds an XdeClient with its plugins. The remaining members forward to the
 * implementation and return null, false or nothing when none was created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using System.IO;
using xde;
using xde.client;

namespace XdeNetwork
{
    /// <summary>
    /// Contract for the runtime-loaded server implementation; XsmServer reaches it only through
    /// these members.
    /// </summary>
    public abstract class XsmServerImpl
    {
        public abstract bool Initialize(int serverPort);
        public abstract bool Initialize(XsmServer xsmServer, int serverPort);
        public abstract void Dispose();
        public abstract void Dispose(ref XdeClient client);
        public abstract object GetContext();
        public abstract void DeleteContext();
        public abstract bool StartServerThread(int serverPort);
        public abstract void StopServerThread();
        public abstract bool IsServerThreadStarted { get; }
    }

    public class XsmServer : IInitializable, IDisposable
    {
        public string InprocAddress { get { return "inproc://xde_server_command"; } }

        [Inject] private ClientConfig client_config;

        #region Native Inner-Working

        #region C++ methods linkage

        /// <summary>
        /// Type.GetType with an assembly-qualified name returns null when that assembly cannot be
        /// found, which is how a missing module is detected.
        /// </summary>
        private static System.Type GetZmqServerType()
        {
            return System.Type.GetType("XdeNetwork.XsmZMQServer,xsm_zmq_unity");
        }

        /// <summary>
        /// Returns null when the type is missing, or when the created object is not an
        /// XsmServerImpl, since the as cast then yields null.
        /// </summary>
        private XsmServerImpl CreatePimpl()
        {
            System.Type zmqServerType = GetZmqServerType();
            if(zmqServerType == null)
            {
                UnityEngine.Debug.LogError("Unable to initialize a client connection without the zmq module");
                return null;
            }

            object pimpl = (zmqServerType == null ? null : Activator.CreateInstance(zmqServerType));
            if( !(pimpl is XsmServerImpl) )
            {
                UnityEngine.Debug.LogError("Unable to create a connection using zmq");
            }

            return pimpl as XsmServerImpl;
        }

        #endregion       

        XsmServerImpl pimpl;

        public void Initialize()
        {
            if (client_config.desc.useEmbeddedServer)
            {
                pimpl = CreatePimpl();
                if (pimpl != null)
                {
                    pimpl.Initialize(client_config.desc.connection.serverPort);
                }
            }
        }

        /// <summary>
        /// On the embedded route, the server is created and initialized with this instance before
        /// any client exists, and a failure returns false with a null client. Otherwise no server
        /// is started. The returned client is not connected here.
        /// </summary>
        public bool Initialize(ClientDescription desc, out XdeClient client)
        {
            if (desc.useEmbeddedServer)
            {
                pimpl = CreatePimpl();
                // Fails with a null client if CreatePimpl returned null.
                if( pimpl == null || !pimpl.Initialize(this, desc.connection.serverPort) )
                {
                    client = null;
                    return false;
                }
            }

            var xsmClient = new xsm2.XsmClient(desc.id) { Logger = new UnityLogger() };

            client = new XdeClient(xsmClient);
            {
                List<string> loaded = client.loadPlugins();
                {
                    List<string> failed;
                    List<string> l = client.LoadPluginsInFolder(RalmeTor.Core.Utils.Assemblies.Path, out failed, false);

                    loaded.AddRange(l);
                    
                }
                if(loaded.Count > 0)
                    UnityEngine.Debug.Log("plugin loaded : " + string.Join(", ", loaded));
            }

            return true;
        }
        public void Dispose()
        {
            if(pimpl != null)
            {
                pimpl.Dispose();
                // Clearing pimpl makes a second Dispose do nothing and makes the forwarding
                // members below return their defaults.
                pimpl = null;
            }
        }
        public void Dispose(ClientDescription desc, ref XdeClient client)
        {
            if (pimpl != null)
            {
                // The client is passed by reference, so the implementation can dispose of it or
                // replace the caller's variable.
                pimpl.Dispose(ref client);
                pimpl = null;
            }
        }

        public static bool IsEmbeddedServerAvailable()
        {
            // Android needs only the communication type; other platforms also need the native
            // xde_server library to be loadable.
            if(UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                return GetZmqServerType() != null;
            }
            else
            {
                return RalmeTor.Core.Utils.Plugins.CheckDll("xde_server")  // the server module is loadable
                    && GetZmqServerType() != null;                   // the communication module is loadable
            }
        }

        public object GetContext() { return pimpl?.GetContext(); }

        public bool StartServerThread(int port) { return pimpl == null ? false : pimpl.StartServerThread(port); }
        public void StopServerThread() { if (pimpl != null) pimpl.StopServerThread(); }
        public bool IsServerThreadStarted { get { return pimpl != null && pimpl.IsServerThreadStarted; } }

        public void DeleteContext()
        {
            if( pimpl != null)
            {
                pimpl.DeleteContext();
            }
        }

        #endregion // main part
    }
}
