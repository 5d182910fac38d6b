// Stands in for the physics server: the WebSocket endpoint ws://127.0.0.1:<port>/ws, the sessions of one realm, and the routing of calls, publications and rpcs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using xsm2;

namespace PhysicsServer
{
    /// <summary>
    /// The server: it listens on 127.0.0.1 only, opens sessions in its realm, answers the calls on its scene and
    /// passes publications and rpcs between the peers. Start it with Start (in-process) or through run_server.
    /// </summary>
    public class Server : IDisposable
    {
        /// <summary>
        /// Its own listener and WebSocket handshake: an HttpListener started while a client is already connecting
        /// dies in its constructor (ArgumentNullException in HttpEndPointListener.ProcessAccept) and keeps the port.
        /// </summary>
        private readonly TcpListener m_listener;
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private readonly List<Session> m_sessions = new List<Session>();
        /// <summary>The last retained rpc of each topic, given to the peers that bind it later.</summary>
        private readonly Dictionary<string, byte[]> m_retained = new Dictionary<string, byte[]>();
        private long m_next_session = 0;

        public int Port { get; private set; }
        public string Realm { get; private set; }
        public Scene Scene { get; private set; }
        public bool Verbose { get; set; }

        private class Session
        {
            public WebSocket ws;
            public Outbox outbox;
            public long id;
            public string clientId = "";
            public bool open;
            /// <summary>Subscriptions and bindings: id (chosen by the client) → topic.</summary>
            public readonly Dictionary<long, string> subscriptions = new Dictionary<long, string>();
            public readonly Dictionary<long, string> bindings = new Dictionary<long, string>();
        }

        /// <summary>
        /// Starts a server in this process on ws://127.0.0.1:port/ws for sessions in realm (the embedded server's is
        /// "xsm_server"); persistencePath is the folder of the persistence operations (none when null).
        /// </summary>
        public static Server Start(int port, string realm = "xsm_server", string persistencePath = null)
        {
            var server = new Server(port, realm, persistencePath);
            server.m_listener.Start();
            Task.Run(server.Accept);
            return server;
        }

        private Server(int port, string realm, string persistencePath)
        {
            Port = port;
            Realm = realm;
            m_listener = new TcpListener(IPAddress.Loopback, port);
            Scene = new Scene(persistencePath, PublishToAll);
            Scene.SetProperty("realm", realm);
            Scene.SetProperty("port", port.ToString());
        }

        /// <summary>Closes every session and stops listening.</summary>
        public void Dispose()
        {
            if (m_cancel.IsCancellationRequested)
                return;
            m_cancel.Cancel();
            Scene.Dispose();
            List<Session> sessions;
            lock (m_sessions)
                sessions = m_sessions.ToList();
            foreach (Session s in sessions)
                s.ws.Abort();
            m_listener.Stop();
        }

        public void Stop()
        {
            Dispose();
        }

        private async Task Accept()
        {
            while (!m_cancel.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await m_listener.AcceptTcpClientAsync(m_cancel.Token); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>
        /// The opening handshake of a WebSocket (RFC 6455) on ws://127.0.0.1:port/ws: the socket, or null when the
        /// request is no WebSocket request for /ws (answered 400 Bad Request).
        /// </summary>
        private static async Task<WebSocket> Upgrade(NetworkStream stream)
        {
            var request = new StringBuilder();
            var b = new byte[1];
            while (!request.ToString(Math.Max(0, request.Length - 4), Math.Min(4, request.Length)).Equals("\r\n\r\n"))
            {
                if (await stream.ReadAsync(b) == 0)
                    return null;
                request.Append((char)b[0]);
            }
            string[] lines = request.ToString().Split("\r\n");
            string key = lines.Where(l => l.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(18).Trim()).FirstOrDefault();
            string path = lines[0].Split(' ').ElementAtOrDefault(1) ?? "";
            if (key == null || !(path == "/ws" || path.StartsWith("/ws/", StringComparison.Ordinal)))
            {
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                return null;
            }
            string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
            return WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true, KeepAliveInterval = WebSocket.DefaultKeepAliveInterval });
        }

        private async Task Serve(TcpClient client)
        {
            using TcpClient connection = client;
            WebSocket ws;
            try { ws = await Upgrade(client.GetStream()); }
            catch (Exception) { return; }
            if (ws == null)
                return;
            var s = new Session { ws = ws };
            s.outbox = new Outbox(s.ws, m_cancel.Token);
            lock (m_sessions)
                m_sessions.Add(s);
            try
            {
                byte[] data;
                while ((data = await Wire.Receive(s.ws, m_cancel.Token)) != null)
                    Handle(s, Wire.Decode(data));
            }
            catch (Exception e)
            {
                if (!m_cancel.IsCancellationRequested && Verbose)
                    Console.WriteLine("session " + s.id + " lost: " + e.Message);
            }
            bool last;
            lock (m_sessions)
            {
                m_sessions.Remove(s);
                last = s.open && !m_sessions.Any(o => o.open);
            }
            if (last)
                Scene.StopSimulation(); // no client is left to follow the simulation
            s.outbox.Complete();
            if (s.ws.State == WebSocketState.CloseReceived)
            {
                try { await s.ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); }
                catch (Exception) { }
            }
            if (s.open)
                Console.WriteLine("session " + s.id + " (" + s.clientId + ") closed");
        }

        private void Handle(Session s, Message m)
        {
            if (!s.open && m.kind != Kind.Hello)
            {
                Send(s, Kind.Error, m.id, "", Text("no session open"));
                return;
            }
            switch (m.kind)
            {
                case Kind.Hello:
                    Hello(s, m);
                    break;
                case Kind.Call:
                    Call(s, m);
                    break;
                case Kind.Subscribe:
                    lock (m_sessions)
                        s.subscriptions[m.id] = m.key;
                    Send(s, Kind.Subscribed, m.id, "", Number(m.id));
                    break;
                case Kind.Bind:
                    byte[] retained;
                    lock (m_sessions)
                    {
                        s.bindings[m.id] = m.key;
                        m_retained.TryGetValue(m.key, out retained);
                    }
                    Send(s, Kind.Bound, m.id, "", Number(m.id));
                    if (retained != null)
                        Send(s, Kind.Invoke, 0, m.key, retained);
                    break;
                case Kind.Unbind:
                    long id = new MessagePackReader(m.payload).ReadInt64();
                    lock (m_sessions)
                    {
                        s.subscriptions.Remove(id);
                        s.bindings.Remove(id);
                    }
                    Send(s, Kind.Unbound, m.id, "", null);
                    break;
                case Kind.Publish:
                    Scene.Stream(m.key, m.payload);
                    Route(s, m.key, m.payload, false);
                    break;
                case Kind.Rpc:
                    if (m.type == "retain")
                        lock (m_sessions)
                            m_retained[m.key] = m.payload;
                    Route(s, m.key, m.payload, true);
                    break;
                default:
                    Send(s, Kind.Error, m.id, "", Text("unexpected message " + m.kind));
                    break;
            }
        }

        private void Hello(Session s, Message m)
        {
            if (m.key != Realm)
            {
                Send(s, Kind.Abort, m.id, "", Text("no such realm '" + m.key + "' (this server's is '" + Realm + "')"));
                return;
            }
            if (m.payload != null)
            {
                var r = new MessagePackReader(m.payload);
                if (r.ReadArrayHeader() > 0)
                    s.clientId = r.ReadString() ?? "";
            }
            List<Session> others;
            lock (m_sessions)
            {
                if (!s.open)
                    s.id = ++m_next_session;
                s.open = true;
                others = m_sessions.Where(o => o != s && o.open).ToList();
            }
            Send(s, Kind.Welcome, m.id, "", Number(s.id));
            foreach (Session o in others)
                Send(o, Kind.Joined, 0, s.clientId, null);
            Console.WriteLine("session " + s.id + " (" + s.clientId + ") opened in realm " + Realm);
        }

        private void Call(Session s, Message m)
        {
            try
            {
                byte[] result = Scene.Call(m.key, m.payload, m.type);
                Send(s, Kind.Result, m.id, "", result);
            }
            catch (Exception e)
            {
                if (Verbose)
                    Console.WriteLine(m.key + " failed: " + e.Message);
                Send(s, Kind.Error, m.id, "", Text(e.Message));
            }
        }

        /// <summary>Gives a publication (as events) or an rpc (as invocations) to the other peers that asked for its topic.</summary>
        private void Route(Session from, string topic, byte[] payload, bool rpc)
        {
            var targets = new List<(Session, long)>();
            lock (m_sessions)
            {
                foreach (Session o in m_sessions)
                {
                    if (o == from || !o.open)
                        continue;
                    foreach (var t in rpc ? o.bindings : o.subscriptions)
                        if (t.Value == topic)
                        {
                            targets.Add((o, t.Key));
                            if (rpc)
                                break;
                        }
                }
            }
            foreach (var (o, id) in targets)
                Send(o, rpc ? Kind.Invoke : Kind.Event, rpc ? 0 : id, topic, payload);
        }

        /// <summary>
        /// Publishes from the server itself (the scene's state) to every peer subscribed to topic; the scene's registration
        /// goes as a retained rpc, to every peer bound to it now or later.
        /// </summary>
        private void PublishToAll(string topic, byte[] payload)
        {
            bool rpc = topic == Scene.RegisteredTopic;
            if (rpc)
                lock (m_sessions)
                    m_retained[topic] = payload;
            Route(null, topic, payload, rpc);
        }

        private static void Send(Session s, Kind kind, long id, string key, byte[] payload)
        {
            s.outbox.Post(Wire.Encode(kind, id, key, payload));
        }

        private static byte[] Text(string text)
        {
            return Wire.Item((ref MessagePackWriter w) => w.Write(text));
        }

        private static byte[] Number(long n)
        {
            return Wire.Item((ref MessagePackWriter w) => w.Write(n));
        }
    }
}
