// Stands in for xsm2.XsmClient of the server maker's messaging library: one peer's link to the server
// (transport, session in a realm, remote calls and published parameter streams, payloads in msgpack).
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using xsm.serialization.msgpack;

namespace xsm2
{
    public class XsmClient : IDisposable
    {
        private readonly string m_clientId;

        /// <summary>Messages received by the connection's thread, handled by Update on the caller's thread.</summary>
        private readonly ConcurrentQueue<Message> m_inbox = new ConcurrentQueue<Message>();
        /// <summary>Requests waiting for their answer, by request id (locked).</summary>
        private readonly Dictionary<long, TaskCompletionSource<Message>> m_pending = new Dictionary<long, TaskCompletionSource<Message>>();
        /// <summary>Subscriptions and rpc bindings by id (the id of the request that made them); used from Update.</summary>
        private readonly Dictionary<long, Handler> m_handlers = new Dictionary<long, Handler>();
        private long m_next_request = 0;
        private readonly System.Diagnostics.Stopwatch m_timing = new System.Diagnostics.Stopwatch();
        private volatile bool m_timing_pending;

        private ClientWebSocket m_ws;
        private Outbox m_outbox;
        private Task m_connection;
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        /// <summary>The session's realm and identity, kept to open it again after a reconnection.</summary>
        private string m_realm;
        private byte[] m_hello;
        private volatile bool m_transport;
        private volatile bool m_disposed;

        /// <summary>Request id of the session opened again after a reconnection.</summary>
        private const long ReopenRequest = -1;
        /// <summary>Kind of the inbox entry telling Update that the connection was lost.</summary>
        private const Kind Lost = 0;

        private class Handler
        {
            public string topic;
            public bool rpc;
            public Action<byte[]> action;
        }

        public XsmClient(string clientId)
        {
            m_clientId = clientId;
        }

        public xsm.wamp.ILogger Logger { get; set; }

        public Action<PeerInfo> onNewClient;
        public Action onServerDisconnection;
        public Action onServerReconnection;

        /// <summary>True once the WebSocket to the server is open.</summary>
        public bool ConnectedToTransport { get { return m_transport; } private set { m_transport = value; } }

        /// <summary>True once a session is open in a realm.</summary>
        public bool ConnectedToServer { get; private set; }

        /// <summary>
        /// Opens the WebSocket to endpoint (ws://host:port/ws), through proxy when given, in the background:
        /// ConnectedToTransport turns true once it is open. A refused connection is logged; with autoReconnect it is
        /// tried again every second, and a lost one too (the session is then opened again, its subscriptions and
        /// bindings renewed, and onServerReconnection called).
        /// </summary>
        public void TransportConnect(string endpoint, IWebProxy proxy, bool trustAllCertificates, bool autoReconnect)
        {
            if (m_connection != null && !m_connection.IsCompleted)
                return;
            var uri = new Uri(endpoint);
            m_connection = Task.Run(() => Connection(uri, proxy, trustAllCertificates, autoReconnect));
        }

        private async Task Connection(Uri uri, IWebProxy proxy, bool trustAllCertificates, bool autoReconnect)
        {
            CancellationToken cancel = m_cancel.Token;
            bool refusalLogged = false;
            while (!cancel.IsCancellationRequested && !m_disposed)
            {
                var ws = new ClientWebSocket();
                if (proxy != null)
                    ws.Options.Proxy = proxy;
                if (trustAllCertificates)
                    ws.Options.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                try
                {
                    await ws.ConnectAsync(uri, cancel);
                }
                catch (Exception e)
                {
                    ws.Dispose();
                    if (cancel.IsCancellationRequested)
                        return;
                    if (!refusalLogged)
                        Logger?.LogWarning("connection to " + uri + " failed: " + e.Message + (autoReconnect ? " (retrying)" : ""));
                    refusalLogged = true;
                    if (!autoReconnect)
                        return;
                    await Delay(cancel);
                    continue;
                }
                refusalLogged = false;
                m_ws = ws;
                m_outbox = new Outbox(ws, cancel);
                if (m_hello != null)
                {
                    // a reconnection: the session and what it had subscribed and bound, again
                    m_outbox.Post(Wire.Encode(Kind.Hello, ReopenRequest, m_realm, m_hello));
                    lock (m_handlers)
                        foreach (var h in m_handlers)
                            m_outbox.Post(Wire.Encode(h.Value.rpc ? Kind.Bind : Kind.Subscribe, h.Key, h.Value.topic, null));
                }
                ConnectedToTransport = true;
                try
                {
                    byte[] data;
                    while ((data = await Wire.Receive(ws, cancel)) != null)
                        m_inbox.Enqueue(Wire.Decode(data));
                }
                catch (Exception e)
                {
                    if (!cancel.IsCancellationRequested && !m_disposed)
                        Logger?.LogWarning("connection to " + uri + " lost: " + e.Message);
                }
                ConnectedToTransport = false;
                m_outbox.Complete();
                m_outbox = null;
                ws.Dispose();
                if (cancel.IsCancellationRequested || m_disposed)
                    return;
                m_inbox.Enqueue(new Message { kind = Lost });
                if (!autoReconnect)
                    return;
                await Delay(cancel);
            }
        }

        private static async Task Delay(CancellationToken cancel)
        {
            try { await Task.Delay(1000, cancel); }
            catch (OperationCanceledException) { }
        }

        /// <summary>Opens a session in realm as clientId; the result is the session id. Needs the transport.</summary>
        public Task<xsm.wamp.Id> OpenSession(string realm, string clientId, string location, string userName, string password)
        {
            if (!ConnectedToTransport)
                return Task.FromException<xsm.wamp.Id>(NotConnected());
            byte[] hello = Wire.Item((ref MessagePackWriter w) =>
            {
                w.WriteArrayHeader(4);
                w.Write(clientId ?? m_clientId ?? "");
                w.Write(location ?? "");
                w.Write(userName ?? "");
                w.Write(password ?? "");
            });
            return Session(realm, hello);
        }

        private async Task<xsm.wamp.Id> Session(string realm, byte[] hello)
        {
            Message welcome = await Request(Kind.Hello, realm, hello);
            m_realm = realm;
            m_hello = hello;
            return new xsm.wamp.Id((ulong)ReadId(welcome.payload));
        }

        /// <summary>Handles the messages received since the last call (results, events) on the caller's thread.</summary>
        public void Update()
        {
            for (int n = m_inbox.Count; n > 0 && m_inbox.TryDequeue(out Message m); n--)
                Handle(m);
        }

        private void Handle(Message m)
        {
            switch (m.kind)
            {
                case Kind.Event:
                case Kind.Invoke:
                    // an event goes to the subscription it names, an rpc to every binding of its topic
                    List<Action<byte[]>> actions;
                    lock (m_handlers)
                        actions = m_handlers.Where(h => m.kind == Kind.Event ? h.Key == m.id && !h.Value.rpc : h.Value.rpc && h.Value.topic == m.key)
                            .Select(h => h.Value.action).ToList();
                    foreach (Action<byte[]> a in actions)
                    {
                        try { a(m.payload); }
                        catch (Exception e) { Logger?.LogError("handler of " + m.key + " failed: " + e); }
                    }
                    break;
                case Kind.Joined:
                    onNewClient?.Invoke(new PeerInfo { id = m.key });
                    break;
                case Lost:
                    bool wasConnected = ConnectedToServer;
                    ConnectedToServer = false;
                    FailPending("connection to the server lost");
                    if (wasConnected)
                        onServerDisconnection?.Invoke();
                    break;
                case Kind.Welcome when m.id == ReopenRequest:
                    ConnectedToServer = true;
                    onServerReconnection?.Invoke();
                    break;
                case Kind.Abort when m.id == ReopenRequest:
                    Logger?.LogError("session could not be opened again: " + ReadString(m.payload));
                    break;
                default:
                    TaskCompletionSource<Message> pending;
                    lock (m_pending)
                    {
                        if (!m_pending.Remove(m.id, out pending))
                            break;
                    }
                    if (m.kind == Kind.Welcome)
                        ConnectedToServer = true;
                    if (m.kind == Kind.Error || m.kind == Kind.Abort)
                        pending.SetException(new InvalidOperationException(ReadString(m.payload)));
                    else
                        pending.SetResult(m);
                    break;
            }
        }

        /// <summary>Sends a request; its answer completes the task from Update.</summary>
        private Task<Message> Request(Kind kind, string key, byte[] payload, string type = "", long id = 0)
        {
            Outbox outbox = m_outbox;
            if (outbox == null || !ConnectedToTransport)
                return Task.FromException<Message>(NotConnected());
            var tcs = new TaskCompletionSource<Message>();
            if (id == 0)
                id = NewId();
            lock (m_pending)
                m_pending.Add(id, tcs);
            outbox.Post(Wire.Encode(kind, id, key, payload, type));
            return tcs.Task;
        }

        private long NewId()
        {
            return Interlocked.Increment(ref m_next_request);
        }

        private void FailPending(string why)
        {
            List<TaskCompletionSource<Message>> all;
            lock (m_pending)
            {
                all = m_pending.Values.ToList();
                m_pending.Clear();
            }
            foreach (var tcs in all)
                tcs.TrySetException(new InvalidOperationException(why));
        }

        private static long ReadId(byte[] payload)
        {
            return payload == null ? 0 : new MessagePackReader(payload).ReadInt64();
        }

        private static string ReadString(byte[] payload)
        {
            return payload == null ? "" : new MessagePackReader(payload).ReadString();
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

        /// <summary>Calls handler (from Update) with each msgpack payload published on topic.</summary>
        public Task<xsm.wamp.Id> subscribe(string topic, Action<byte[]> handler)
        {
            return Bind(Kind.Subscribe, topic, handler);
        }

        /// <summary>Binds handler to the rpc topic (called from Update when another peer sends it).</summary>
        public Task<xsm.wamp.Id> bind_rpc(string topic, Action handler)
        {
            return Bind(Kind.Bind, topic, args => handler());
        }

        /// <summary>Binds a method with arguments (read from the message by their types) to the rpc topic.</summary>
        public Task<xsm.wamp.Id> bind_rpc(string topic, MethodInfo method, object target)
        {
            ParameterInfo[] parameters = method.GetParameters();
            return Bind(Kind.Bind, topic, args =>
            {
                var s = Stream(args);
                var values = new object[parameters.Length];
                if (s != null)
                    xsm_headers.ReadArrayHeader(s);
                for (int i = 0; i < parameters.Length; i++)
                {
                    var read = new object[] { s, null };
                    if (s != null)
                        s_read.MakeGenericMethod(parameters[i].ParameterType).Invoke(null, read);
                    values[i] = read[1];
                }
                method.Invoke(target, values);
            });
        }

        public Task<xsm.wamp.Id> bind_rpc<T>(string topic, Action<T> handler)
        {
            return Bind(Kind.Bind, topic, args =>
            {
                T value = default(T);
                var s = Stream(args);
                if (s != null && xsm_headers.ReadArrayHeader(s) > 0)
                    Registry.Read(s, ref value);
                handler(value);
            });
        }

        public async Task unbind_rpc(xsm.wamp.Id binding)
        {
            long id = (long)binding.Value;
            lock (m_handlers)
                m_handlers.Remove(id);
            await Request(Kind.Unbind, "", Wire.Item((ref MessagePackWriter w) => w.Write(id)));
        }

        /// <summary>
        /// Subscribes or binds: the handler is kept under the request's id (the server echoes it), so that it can be
        /// renewed after a reconnection.
        /// </summary>
        private async Task<xsm.wamp.Id> Bind(Kind kind, string topic, Action<byte[]> action)
        {
            if (!ConnectedToServer)
                throw NotConnected();
            long id = NewId();
            lock (m_handlers)
                m_handlers[id] = new Handler { topic = topic, rpc = kind == Kind.Bind, action = action };
            try
            {
                await Request(kind, topic, null, "", id);
            }
            catch
            {
                lock (m_handlers)
                    m_handlers.Remove(id);
                throw;
            }
            return new xsm.wamp.Id((ulong)id);
        }

        /// <summary>Sends an rpc to the other peers bound to topic (kept by the server for late binders when retain).</summary>
        public void send_rpc(string topic, bool retain, params object[] args)
        {
            Outbox outbox = m_outbox;
            if (outbox == null || !ConnectedToServer)
                throw NotConnected();
            args = args ?? new object[0];
            var s = new MemoryStream();
            xsm_headers.WriteArrayHeader(args.Length, s);
            foreach (object a in args)
            {
                if (a == null)
                    s.Write(Wire.Item((ref MessagePackWriter w) => w.WriteNil()));
                else
                    s_write.MakeGenericMethod(a.GetType()).Invoke(null, new object[] { s, a });
            }
            outbox.Post(Wire.Encode(Kind.Rpc, 0, topic, s.ToArray(), retain ? "retain" : ""));
        }

        public void send_rpc<A0, A1, A2>(string topic, bool retain, A0 a0, A1 a1, A2 a2) { send_rpc(topic, retain, new object[] { a0, a1, a2 }); }
        public void send_rpc<A0, A1, A2, A3>(string topic, bool retain, A0 a0, A1 a1, A2 a2, A3 a3) { send_rpc(topic, retain, new object[] { a0, a1, a2, a3 }); }
        public void send_rpc<A0, A1, A2, A3, A4>(string topic, bool retain, A0 a0, A1 a1, A2 a2, A3 a3, A4 a4) { send_rpc(topic, retain, new object[] { a0, a1, a2, a3, a4 }); }
        public void send_rpc<A0, A1, A2, A3, A4, A5>(string topic, bool retain, A0 a0, A1 a1, A2 a2, A3 a3, A4 a4, A5 a5) { send_rpc(topic, retain, new object[] { a0, a1, a2, a3, a4, a5 }); }

        /// <summary>Registry.Write&lt;T&gt; and Registry.Read&lt;T&gt;(Stream, ref T), to write and read by a type known at run time.</summary>
        private static readonly MethodInfo s_write = typeof(Registry).GetMethod("Write");
        private static readonly MethodInfo s_read = typeof(Registry).GetMethods().First(m => m.Name == "Read" && m.GetParameters().Length == 2);

        private static MemoryStream Stream(byte[] payload)
        {
            return payload == null ? null : new MemoryStream(payload, 0, payload.Length, false, true);
        }

        /// <summary>The arguments of a call: a msgpack array of n items.</summary>
        private static byte[] Args(int n, Action<Stream> write)
        {
            var s = new MemoryStream();
            xsm_headers.WriteArrayHeader(n, s);
            write(s);
            return s.ToArray();
        }

        /// <summary>A call's result; the server's "no value" (nil) gives R's default.</summary>
        private async Task<R> Call<R>(string key, byte[] args)
        {
            byte[] result = await Call(key, args, typeof(R));
            R value = default(R);
            if (result != null)
                Registry.Read(Stream(result), ref value);
            return value;
        }

        /// <summary>Sends a call over the session, naming the type the result is read as; completes (from Update) with the msgpack result.</summary>
        private async Task<byte[]> Call(string key, byte[] args, Type result)
        {
            if (!ConnectedToServer)
                throw NotConnected();
            bool timed = m_timing_pending;
            Message m = await Request(Kind.Call, key, args, result.FullName);
            if (timed && m_timing_pending)
            {
                m_timing.Stop();
                m_timing_pending = false;
            }
            return m.payload;
        }

        /// <summary>Times the round trip of the next call: from now until its answer comes back.</summary>
        public void StartTiming()
        {
            m_timing_pending = true;
            m_timing.Restart();
        }

        /// <summary>True once the answer of the call timed since StartTiming has come back.</summary>
        public bool TimingDone()
        {
            return !m_timing_pending;
        }

        /// <summary>The round trip timed since StartTiming, in milliseconds.</summary>
        public double ElapsedMilliseconds()
        {
            return m_timing.Elapsed.TotalMilliseconds;
        }

        /// <summary>Publishes a payload over the session.</summary>
        private void Publish(string key, byte[] payload)
        {
            Outbox outbox = m_outbox;
            if (outbox == null || !ConnectedToServer)
                throw NotConnected();
            outbox.Post(Wire.Encode(Kind.Publish, 0, key, payload));
        }

        private Exception NotConnected()
        {
            return new InvalidOperationException("not connected");
        }

        #endregion

        /// <summary>Closes the connection; pending requests fail.</summary>
        public void Dispose()
        {
            m_disposed = true;
            ClientWebSocket ws = m_ws;
            if (ws != null && ws.State == WebSocketState.Open)
                ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ContinueWith(t => m_cancel.Cancel());
            else
                m_cancel.Cancel();
            ConnectedToServer = false;
            ConnectedToTransport = false;
            FailPending("client disposed");
        }
    }
}
