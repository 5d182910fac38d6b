/*
 * Owns this application's connection to an xsm server. Initialize builds an xsm2.XsmClient and an
 * XdeClient on top of it from the injected ClientConfig, and loads plugins. TryServerConnection
 * then opens the transport and session, waits for the session handlers and runs the client's init,
 * against either an embedded local server or a remote URI. The shared server_ok flag records
 * success and is also flipped by the xsm client's disconnection and reconnection callbacks. Events
 * let other code react to session opening, server connection, failure, new peers and operation
 * progress.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using xde.components;
using System.Diagnostics;
using xsm2;
using xde.client;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Zenject;
using System.Linq;
using RalmeTor.Core.Utils;

namespace XdeNetwork
{
    /// Décrit une requête de propriété (i.e. lancement d'une tache qui va scruter régulièrement si la 
    /// property existe sur le serveur, et la fournir au callback.
    public class PropertyRequest
    {
        /// <summary>
        /// Deleguate de la notification
        /// </summary>
        public delegate void OnPropertyAnswer(string property, string value);
        /// <summary>
        /// Fonction de réponse
        /// </summary>
        public OnPropertyAnswer callback;
        /// <summary>
        /// Propriété demandée
        /// </summary>
        public string topic;
        /// <summary>
        /// Intervalle de scrutation
        /// </summary>
        public float retry_interval;
        /// <summary>
        /// Delta depuis la dernière réponse
        /// </summary>
        public float current_interval;
    }

    /// <summary>
    /// Routes the xsm library's log messages to the Unity console at the matching level.
    /// </summary>
    public class UnityLogger : xsm.wamp.ILogger
    {
        public void Log(string msg)
        {
            UnityEngine.Debug.Log(msg);
        }

        public void LogError(string msg)
        {
            UnityEngine.Debug.LogError(msg);
        }

        public void LogWarning(string msg)
        {
            UnityEngine.Debug.LogWarning(msg);
        }
    }

    /// <summary>
    /// Initialize must run before TryServerConnection or GetProperty, since both use m_client,
    /// which is only created there.
    /// </summary>
    public class XsmClient : IInitializable, IDisposable
    {
        [Inject] private ClientConfig m_config;

        private xsm2.XsmClient m_xsm_client;
        private xde.client.XdeClient m_client;

        private System.DateTime last_failed_log = System.DateTime.Now;

        public xde.client.XdeClient client { get { return m_client; } }
        public xsm2.XsmClient xsmClient { get { return m_xsm_client; } }

        public void Initialize()
        {
            // Without a connection description neither client is created, and TryServerConnection
            // returns false through the same check.
            if (m_config.desc.connection == null)
            {
                UnityEngine.Debug.LogError("No connection defined in client settings");
                return;
            }
            var server_addr = m_config.desc.connection.location;
            UnityEngine.Debug.Log("init client, name=" + m_config.desc.id);


            m_xsm_client = new xsm2.XsmClient(m_config.desc.id);
            m_xsm_client.Logger = new UnityLogger();

            m_client = new xde.client.XdeClient(m_xsm_client);
            // The lambdas read the events at the moment an operation is reported, so handlers
            // subscribed after Initialize are still called.
            m_client.onOperationStarted = (string op) => { OnOperationStarted?.Invoke(op); };
            m_client.onOperationEnded = (string op) => { OnOperationEnded?.Invoke(op); };
            m_xsm_client.onNewClient = OnOtherClient;
            m_xsm_client.onServerDisconnection = OnServerDisconnection;
            m_xsm_client.onServerReconnection = OnServerReconnection;

            // Built-in plugins load first. The plugin folder is then scanned, except on Android
            // and WebGL and only if the configured path exists. Each failure is logged without
            // stopping the load.
            List<string> loaded = m_client.loadPlugins();

            if(Application.platform!= RuntimePlatform.Android
                && Application.platform != RuntimePlatform.WebGLPlayer && !string.IsNullOrEmpty(RalmeTor.Core.Utils.Assemblies.Path)
                && Directory.Exists(RalmeTor.Core.Utils.Assemblies.Path))
            {
                List<string> failed;
                List<string> l = m_client.LoadPluginsInFolder(RalmeTor.Core.Utils.Assemblies.Path, out failed, false);
                if (failed != null)
                    foreach (string f in failed) UnityEngine.Debug.LogError(f);
                loaded.AddRange(l);
            }
            if(loaded.Count > 0)
                UnityEngine.Debug.Log("plugin loaded : " + string.Join(", ", loaded));
        }

        public void Dispose()
        {
            // Disposes the XdeClient before the XsmClient it was built on. Either may be null if
            // Initialize returned early.
            if (m_client != null)
                m_client.Dispose();
            if (m_xsm_client != null)
                m_xsm_client.Dispose();
        }

        /// <summary>
        /// Makes two calls to the server, HAS_PROPERTY then GET_PROPERTY. Returns null when not
        /// connected or when the property does not exist.
        /// </summary>
        public async Task<string> GetProperty( string property )
        {
            if (!server_ok)
                return null;
            if (await m_client.HAS_PROPERTYAsync(property))
                return await m_client.GET_PROPERTYAsync(property);
            return null;
        }

        /// <summary>
        /// Une requete avec reemission
        /// </summary>
        LinkedList<PropertyRequest> repeated_requests = new LinkedList<PropertyRequest>();

        /// <summary>
        /// Appends to the queue without checking for duplicates; current_interval starts at zero.
        /// </summary>
        public void SetRepeatedRequest(string property, float interval, PropertyRequest.OnPropertyAnswer callback)
        {
            PropertyRequest request = new PropertyRequest();
            request.topic = property;
            request.retry_interval = interval;
            request.callback = callback;
            repeated_requests.AddLast(request);
        }

        private bool server_ok = false;
        public bool serverOK { get { return server_ok; } }

        public delegate Task OnSessionConnectionHandle(ulong id);
        public delegate Task OnServerConnectionHandle();
        public delegate void OnServerFailHandle(string why);
        public delegate void OnPeerConnectionHandle();

        public delegate void OnOperationStartedHandle(string operation);
        public delegate void OnOperationEndedHandle(string operation);

        public event OnSessionConnectionHandle OnSessionConnection;
        public event OnServerConnectionHandle OnServerConnection;
        public event OnServerFailHandle OnServerFail;
        public event OnPeerConnectionHandle OnPeerConnection;
        public event OnOperationStartedHandle OnOperationStarted;
        public event OnOperationEndedHandle OnOperationEnded;

        /// <summary>
        /// Each wait here polls a condition and yields with Task.Yield, so the caller's thread
        /// keeps running between checks. The loops that wait on a task also call Update, so the xsm
        /// client keeps processing while the task is pending.
        /// </summary>
        public async Task<bool> TryServerConnection()
        {
            if (m_config.desc.connection == null)
                return false;

            try
            {
                UnityEngine.Debug.Log( "connecting to " + m_config.desc.connection.serverAddress + ":"+m_config.desc.connection.serverPort 
                    + " from '" + m_config.desc.connection.location + "'");

                // The embedded route is taken only by the primary client when it is configured to
                // use an embedded server. Every other client connects to the configured server
                // URI.
                if (m_config.isPrimary && m_config.desc.useEmbeddedServer)
                {
                    if (XsmServer.IsEmbeddedServerAvailable())
                    {
                        if (!m_client.XsmClient.ConnectedToServer)
                        {
                            var realm = "xsm_server";

                            var endpoint = "ws://127.0.0.1:" + m_config.desc.connection.serverPort + "/ws";
                            UnityEngine.Debug.Log("embedded endpoint=" + endpoint);

                            if (!m_client.XsmClient.ConnectedToTransport)
                            {
                                m_client.XsmClient.TransportConnect(endpoint, m_config.desc.connection.getProxyData(), m_config.desc.connection.trustAllCertificates, true);
                                // This transport wait does not call Update; it only yields until
                                // the transport reports that it is connected.
                                while (!m_client.XsmClient.ConnectedToTransport)
                                {
                                    await Task.Yield();
                                }
                            }

                            UnityEngine.Debug.Log("embedded transport connection completed, opening session '" + m_config.desc.connection.serverRealm+"'");

                            if (!m_client.XsmClient.ConnectedToServer)
                            {
                                var sessionTask = m_client.XsmClient.OpenSession(realm,
                                    m_config.desc.id, m_config.desc.connection.location,
                                    m_config.desc.connection.userName,
                                    m_config.desc.connection.password);
                                while (!sessionTask.IsCompleted)
                                {
                                    m_client.XsmClient.Update();
                                    await Task.Yield();
                                }

                                if (OnSessionConnection != null)
                                {
                                    // The session id from the result goes to the
                                    // OnSessionConnection handler. Its task is polled to
                                    // completion before the wait for the server connection begins.
                                    var cb = OnSessionConnection(sessionTask.Result.Value);
                                    while (!cb.IsCompleted)
                                    {
                                        m_client.XsmClient.Update();
                                        await Task.Yield();
                                    }
                                }

                                // After the handler, waits until the xsm client reports being
                                // connected to the server, calling Update meanwhile.
                                while (!m_client.XsmClient.ConnectedToServer)
                                {
                                    m_client.XsmClient.Update();
                                    await Task.Yield();
                                }
                            }
                        }
                        // init runs even when the client was already connected, and server_ok
                        // becomes true only after init completes.
                        var init = m_client.init();

                        while (!init.IsCompleted)
                        {
                            m_client.XsmClient.Update();
                            await Task.Yield();
                        }

                        server_ok = true;
                    }
                    else
                    {
                        // Reports the missing embedded server through OnServerFail and returns
                        // without firing OnServerConnection.
                        OnServerFail?.Invoke("embedded server asked but not available");

                        UnityEngine.Debug.LogError("embedded server asked but not available");

                        server_ok = false;
                        return false;
                    }
                }
                else
                {
                    // When already connected, server_ok keeps its previous value and only init
                    // runs again.
                    if (!m_client.XsmClient.ConnectedToServer)
                    {
                        string endpoint = m_config.desc.connection.getServerUri();
                        UnityEngine.Debug.Log("endpoint=" + endpoint);

                        m_client.XsmClient.TransportConnect(endpoint, m_config.desc.connection.getProxyData(), m_config.desc.connection.trustAllCertificates,
                            true);
                        while (!m_client.XsmClient.ConnectedToTransport)
                        {
                            await Task.Yield();
                        }

                        UnityEngine.Debug.Log("transport connection completed, opening session '" + m_config.desc.connection.serverRealm + "'");

                        var sessionTask = m_client.XsmClient.OpenSession(m_config.desc.connection.serverRealm,
                            m_config.desc.id, m_config.desc.connection.location,
                            m_config.desc.connection.userName, 
                            m_config.desc.connection.password);
                        while (!sessionTask.IsCompleted)
                        {
                            m_client.XsmClient.Update();
                            await Task.Yield();
                        }

                        UnityEngine.Debug.Log("wamp session opened id=" + sessionTask.Result.Value);
                        if (OnSessionConnection != null)
                        {
                            var cb = OnSessionConnection(sessionTask.Result.Value);
                            while (!cb.IsCompleted)
                            {
                                m_client.XsmClient.Update();
                                await Task.Yield();
                            }
                        }

                        UnityEngine.Debug.Log("wamp connect completed");

                        // Unlike the session wait, this loop does not call Update.
                        while (!m_client.XsmClient.ConnectedToServer)
                        {
                            await Task.Yield();
                        }
                        UnityEngine.Debug.Log("connected to physics server");

                        server_ok = true;
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Already connected to server");
                    }
                    var init = m_client.init();

                    while (!init.IsCompleted)
                    {
                        m_client.XsmClient.Update();
                        await Task.Yield();
                    }
                }
                // server_ok can only be false here on the remote route, when the client was
                // already connected and the flag was false, for example after a disconnection
                // callback.
                if (server_ok == false)
                    UnityEngine.Debug.LogError(client.RpcError);
            }
            catch (Exception ex)
            {
                // Any exception from connecting, opening the session, the handler or init ends
                // here: the flag is cleared, OnServerFail gets the message and false is returned.
                UnityEngine.Debug.LogError("connection to server failed");
                server_ok = false;
                OnServerFail?.Invoke("exception during client init : '" + ex.Message + "'");
                UnityEngine.Debug.LogError("exception during client init : '" + ex.Message + "', innner exception: '" + ex.InnerException?.Message + "'");
                return false;
            }
            // Fired after every attempt that did not return early, including when server_ok is
            // still false. Unlike the session handler, it is awaited directly.
            if (OnServerConnection != null)
            {
                UnityEngine.Debug.Log("Firing on server connection");
                await OnServerConnection();
            }

            return server_ok;
        }

        void OnOtherClient(xsm2.PeerInfo info)
        {
            UnityEngine.Debug.Log("on other client " + info.id);
            OnPeerConnection?.Invoke();
        }
        /// <summary>
        /// The xsm client's disconnection and reconnection callbacks keep server_ok current between
        /// connection attempts.
        /// </summary>
        void OnServerDisconnection()
        {
            server_ok = false;
        }
        void OnServerReconnection()
        {
            server_ok = true;
        }
    }
}
