// Stands in for xsm2.XsmClient of the server maker's messaging library: one peer's link to the server
// (transport, session in a realm, remote calls and published parameter streams, payloads in msgpack).
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using xsm.serialization.msgpack;

namespace xsm2
{
    public class XsmClient : IDisposable
    {
        private readonly string m_clientId;

        public XsmClient(string clientId)
        {
            m_clientId = clientId;
        }

        public xsm.wamp.ILogger Logger { get; set; }

        public Action<PeerInfo> onNewClient;
        public Action onServerDisconnection;
        public Action onServerReconnection;

        /// <summary>True once the WebSocket to the server is open.</summary>
        public bool ConnectedToTransport { get; private set; }

        /// <summary>True once a session is open in a realm.</summary>
        public bool ConnectedToServer { get; private set; }

        /// <summary>
        /// Opens the WebSocket to endpoint (ws://host:port/ws), through proxy when given.
        /// Not yet available: the transport and session are the server-link work (issue 8).
        /// </summary>
        public void TransportConnect(string endpoint, IWebProxy proxy, bool trustAllCertificates, bool autoReconnect)
        {
            throw new NotSupportedException("xsm2 transport to " + endpoint + " is not available yet");
        }

        /// <summary>Opens a session in realm as clientId; the result is the session id. Needs the transport.</summary>
        public Task<xsm.wamp.Id> OpenSession(string realm, string clientId, string location, string userName, string password)
        {
            return Task.FromException<xsm.wamp.Id>(NotConnected());
        }

        /// <summary>Handles the messages received since the last call (results, events) on the caller's thread.</summary>
        public void Update()
        {
        }

        #region calls

        public Task<R> call_operation<R>(string key)
        {
            return Call<R>(key, Args(0, s => { }));
        }

        public Task<R> call_operation<R, A1>(string key, A1 a1)
        {
            return Call<R>(key, Args(1, s => Registry.Write(s, a1)));
        }

        public Task<R> call_operation<R, A1, A2>(string key, A1 a1, A2 a2)
        {
            return Call<R>(key, Args(2, s => { Registry.Write(s, a1); Registry.Write(s, a2); }));
        }

        public Task<R> call_operation<R, A1, A2, A3>(string key, A1 a1, A2 a2, A3 a3)
        {
            return Call<R>(key, Args(3, s => { Registry.Write(s, a1); Registry.Write(s, a2); Registry.Write(s, a3); }));
        }

        public Task<R> call_operation<R, A1, A2, A3, A4>(string key, A1 a1, A2 a2, A3 a3, A4 a4)
        {
            return Call<R>(key, Args(4, s => { Registry.Write(s, a1); Registry.Write(s, a2); Registry.Write(s, a3); Registry.Write(s, a4); }));
        }

        public Task<R> call_operation<R, A1, A2, A3, A4, A5>(string key, A1 a1, A2 a2, A3 a3, A4 a4, A5 a5)
        {
            return Call<R>(key, Args(5, s => { Registry.Write(s, a1); Registry.Write(s, a2); Registry.Write(s, a3); Registry.Write(s, a4); Registry.Write(s, a5); }));
        }

        /// <summary>Publishes value on the parameter stream key (msgpack).</summary>
        public void send_subscribe<T>(string key, T value)
        {
            var s = new MemoryStream();
            Registry.Write(s, value);
            Publish(key, s.ToArray());
        }

        /// <summary>Calls handler (from Update) with each msgpack payload published on topic. Needs a session (issue 8).</summary>
        public Task<xsm.wamp.Id> subscribe(string topic, Action<byte[]> handler)
        {
            return Task.FromException<xsm.wamp.Id>(NotConnected());
        }

        /// <summary>Binds handler to the rpc topic (called from Update when another peer sends it). Needs a session (issue 8).</summary>
        public Task<xsm.wamp.Id> bind_rpc(string topic, Action handler)
        {
            return Task.FromException<xsm.wamp.Id>(NotConnected());
        }

        /// <summary>Binds a method with arguments (read from the message by their types) to the rpc topic. Needs a session (issue 8).</summary>
        public Task<xsm.wamp.Id> bind_rpc(string topic, MethodInfo method, object target)
        {
            return Task.FromException<xsm.wamp.Id>(NotConnected());
        }

        public Task<xsm.wamp.Id> bind_rpc<T>(string topic, Action<T> handler)
        {
            return Task.FromException<xsm.wamp.Id>(NotConnected());
        }

        public Task unbind_rpc(xsm.wamp.Id binding)
        {
            return Task.FromException(NotConnected());
        }

        /// <summary>Sends an rpc to the peers bound to topic (kept for late joiners when retain). Needs a session (issue 8).</summary>
        public void send_rpc(string topic, bool retain, params object[] args)
        {
            throw NotConnected();
        }

        public void send_rpc<A0, A1, A2>(string topic, bool retain, A0 a0, A1 a1, A2 a2) { send_rpc(topic, retain, new object[] { a0, a1, a2 }); }
        public void send_rpc<A0, A1, A2, A3>(string topic, bool retain, A0 a0, A1 a1, A2 a2, A3 a3) { send_rpc(topic, retain, new object[] { a0, a1, a2, a3 }); }
        public void send_rpc<A0, A1, A2, A3, A4>(string topic, bool retain, A0 a0, A1 a1, A2 a2, A3 a3, A4 a4) { send_rpc(topic, retain, new object[] { a0, a1, a2, a3, a4 }); }
        public void send_rpc<A0, A1, A2, A3, A4, A5>(string topic, bool retain, A0 a0, A1 a1, A2 a2, A3 a3, A4 a4, A5 a5) { send_rpc(topic, retain, new object[] { a0, a1, a2, a3, a4, a5 }); }

        /// <summary>The arguments of a call: a msgpack array of n items.</summary>
        private static byte[] Args(int n, Action<Stream> write)
        {
            var s = new MemoryStream();
            xsm_headers.WriteArrayHeader(n, s);
            write(s);
            return s.ToArray();
        }

        private async Task<R> Call<R>(string key, byte[] args)
        {
            byte[] result = await Call(key, args);
            R value = default(R);
            Registry.Read(new MemoryStream(result, 0, result.Length, false, true), ref value);
            return value;
        }

        /// <summary>Sends a call over the session; completes with the msgpack result. Needs a session (issue 8).</summary>
        private Task<byte[]> Call(string key, byte[] args)
        {
            return Task.FromException<byte[]>(NotConnected());
        }

        /// <summary>Publishes a payload over the session. Needs a session (issue 8).</summary>
        private void Publish(string key, byte[] payload)
        {
            throw NotConnected();
        }

        private Exception NotConnected()
        {
            return new InvalidOperationException("not connected");
        }

        #endregion

        public void Dispose()
        {
            ConnectedToServer = false;
            ConnectedToTransport = false;
        }
    }
}
