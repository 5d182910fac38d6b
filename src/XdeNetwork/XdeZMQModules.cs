using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XdeStereo;
using Zenject;
using ZMQ;

namespace XdeNetwork
{
    /// <summary>
    /// The ZeroMQ context shared by the cluster modules. Users registered on it are disposed before the context.
    /// </summary>
    public class XdeZMQContext : IInitializable, IDisposable
    {
        public Context ctx;
        public XsmServer xsmServer;

        private readonly List<IDisposable> m_users = new List<IDisposable>();

        public void Initialize()
        {
            if (ctx == null)
                ctx = new Context();
        }

        public void registerContextUser(IDisposable user)
        {
            if (!m_users.Contains(user))
                m_users.Add(user);
        }

        public void Dispose()
        {
            for (int i = m_users.Count - 1; i >= 0; i--)
                m_users[i].Dispose();
            m_users.Clear();
            if (ctx != null)
                ctx.Dispose();
            ctx = null;
        }
    }

    /// <summary>
    /// Answers the replicas' requests on the primary: a ROUTER socket on the description's unityPort receives
    /// [topic][client name] from a replica's REQ socket, raises OnReplicaSentRequest(topic, client) and replies with the
    /// answer set for that topic (an empty frame when there is none). Requests are read on the main thread in Tick.
    /// </summary>
    public class XdeInterConnection : IInitializable, IDisposable, ITickable
    {
        public event Action<string, string> OnReplicaSentRequest;

        [Inject] private ClientConfig m_config;
        [Inject] private XdeZMQContext m_context;

        private Socket m_router;
        private readonly Dictionary<string, MultiMessage> m_answers = new Dictionary<string, MultiMessage>();

        public int port { get; private set; }

        public void SetAnswer(string topic, MultiMessage answer)
        {
            m_answers[topic] = answer;
        }

        public void Initialize()
        {
            if (m_config == null || m_config.isReplica)
                return;
            m_router = new Socket(m_context.ctx, Binding.SocketType.ROUTER);
            m_router.Bind("tcp://*:" + (m_config.desc.unityPort == 0 ? "*" : m_config.desc.unityPort.ToString()));
            string endpoint = m_router.LAST_ENDPOINT;
            port = int.Parse(endpoint.Substring(endpoint.LastIndexOf(':') + 1));
            m_router.RCV_TIMEOUT = 0;
            m_router.Linger = 100;
        }

        public void Tick()
        {
            if (m_router == null)
                return;
            while (true)
            {
                // identity, empty delimiter, topic, client name
                Message identity = Message.Init();
                if (!identity.Recv(m_router))
                    return;
                List<Message> frames = new List<Message>();
                bool more = identity.More;
                while (more)
                {
                    Message frame = Message.Init();
                    frame.Recv(m_router);
                    frames.Add(frame);
                    more = frame.More;
                }
                if (frames.Count < 3)
                    continue;
                string topic = frames[1].DataAsString();
                string client = frames[2].DataAsString();
                if (OnReplicaSentRequest != null)
                    OnReplicaSentRequest(topic, client);

                identity.Send(m_router, SocketFlags.SendMore);
                MultiMessage answer;
                if (m_answers.TryGetValue(topic, out answer) && answer.Parts.Count > 0)
                {
                    m_router.SendEmpty(SocketFlags.SendMore);
                    answer.Send(m_router);
                }
                else
                {
                    m_router.SendEmpty(SocketFlags.SendMore);
                    m_router.SendEmpty();
                }
            }
        }

        public void Dispose()
        {
            if (m_router != null)
                m_router.Dispose();
            m_router = null;
        }
    }

    /// <summary>
    /// Publisher of the primary's state to the replicas: a PUB socket on the description's publisherPort sends
    /// [topic][data]; its port is answered to the replicas under "PUB_PORT", and the last value of each topic is kept
    /// by the interconnection for the replicas' last-value cache clients.
    /// </summary>
    public class XdeZMQPublisher : IInitializable, IDisposable
    {
        [Inject] private ClientConfig m_config;
        [Inject] private XdeZMQContext m_context;
        [Inject] private XdeInterConnection m_interconnection;

        private Socket m_pub;

        public int port { get; private set; }

        public void Initialize()
        {
            if (m_config == null || m_config.isReplica)
                return;
            m_pub = new Socket(m_context.ctx, Binding.SocketType.PUB);
            m_pub.Bind("tcp://*:" + (m_config.desc.publisherPort == 0 ? "*" : m_config.desc.publisherPort.ToString()));
            string endpoint = m_pub.LAST_ENDPOINT;
            port = int.Parse(endpoint.Substring(endpoint.LastIndexOf(':') + 1));
            m_pub.Linger = 100;
            Publish("PUB_PORT", BitConverter.GetBytes(port));
        }

        public void Publish(string topic, byte[] data)
        {
            if (m_pub == null)
                return;
            m_pub.Send(topic, SocketFlags.SendMore);
            m_pub.Send(data);
            MultiMessage last = new MultiMessage();
            last.Add(Message.Init(data), true);
            m_interconnection.SetAnswer(topic, last);
        }

        public void Dispose()
        {
            if (m_pub != null)
                m_pub.Dispose();
            m_pub = null;
        }
    }

    /// <summary>
    /// Last-value cache client of the replicas: asks the primary's interconnection (description's unityPort) for the
    /// last value of a topic, as [topic][this replica's id].
    /// </summary>
    public class XdeZMQLVC : IInitializable, IDisposable
    {
        [Inject] private ClientConfig m_config;
        [Inject] private XdeZMQContext m_context;

        private Socket m_req;
        private string m_address;

        /// <summary>Waiting time of an answer, in milliseconds.</summary>
        public int timeout = 5000;

        /// <summary>The primary is first looked for at the server address the replica was started with (-server=).</summary>
        public void Initialize()
        {
            if (m_config != null)
                m_address = m_config.desc.connection.serverAddress;
        }

        /// <summary>Asks the primary at this address from now on (the frame lock's serverAddress).</summary>
        public void Connect(string address)
        {
            m_address = address;
            Dispose();
        }

        /// <summary>The last value of the topic (an empty array when the primary has none), null when it did not answer.</summary>
        public byte[] GetLastValue(string topic)
        {
            if (m_config == null || !m_config.isReplica)
                return null;
            if (m_req == null)
            {
                m_req = new Socket(m_context.ctx, Binding.SocketType.REQ);
                m_req.RCV_TIMEOUT = timeout;
                m_req.Linger = 0;
                m_req.Connect("tcp://" + m_address + ":" + m_config.desc.unityPort);
            }
            m_req.Send(topic, SocketFlags.SendMore);
            m_req.Send(m_config.desc.id);
            Message answer = Message.Init();
            if (!answer.Recv(m_req))
            {
                // a REQ socket left without its reply can't ask again: a new one is made next time
                Dispose();
                return null;
            }
            byte[] data = new byte[answer.GetBytes(new byte[0])];
            answer.GetBytes(data);
            return data;
        }

        public void Dispose()
        {
            if (m_req != null)
                m_req.Dispose();
            m_req = null;
        }
    }

    /// <summary>
    /// Frame lock of the cluster. On the primary it runs the sync server (replicas step in lockstep with the primary's
    /// clock, ticked each frame). On a replica it asks the primary for the sync port ("SYNC_PORT", which makes the
    /// server accept it), then each frame reports to the server and waits for its GO, whose frame number and time
    /// become this replica's (XdeTime in distant mode); its OpenGL windows register here to be told the server address.
    /// </summary>
    [AddComponentMenu("XDE/ZMQ/Xde ZMQ Frame Lock")]
    public class XdeZMQFrameLock : MonoBehaviour
    {
        public Text gui_text;
        public float sync_timeout = 5;
        public float step_timeout = 0.1f;
        public bool asynchronous = true;
        [Tooltip("Address of the primary, as the replicas reach it")]
        public string serverAddress = "127.0.0.1";

        [Inject] private ClientConfig m_config;
        [Inject] private XdeZMQContext m_context;
        [Inject] private XdeInterConnection m_interconnection;
        [Inject] private XdeZMQLVC m_lvc;
        [Inject] private XdeTime m_time;

        private InternalZMQSyncServerAsynchronous m_server;
        private Socket m_sync;
        private string m_syncAddress;
        private readonly List<XdeZMQOpenGlWindow> m_windows = new List<XdeZMQOpenGlWindow>();
        private readonly byte[] m_buffer = new byte[8];

        public InternalZMQSyncServerAsynchronous server { get { return m_server; } }

        /// <summary>On a replica, the frame number of the last GO of the primary (-1 before the first).</summary>
        public int frame { get; private set; } = -1;

        void Start()
        {
            if (m_config == null)
                return;
            if (m_config.isReplica)
            {
                Connect();
                return;
            }
            m_server = new InternalZMQSyncServerAsynchronous(m_config, NetworkSettings.getNetworkSettings(), m_context, m_interconnection, m_time, gui_text);
            m_server.sync_timeout = sync_timeout;
            m_server.step_timeout = step_timeout;
            m_server.asynchronous = asynchronous;
            m_server.Init();
        }

        private bool Connect()
        {
            m_lvc.timeout = (int)(sync_timeout * 1000);
            m_lvc.Connect(serverAddress);
            byte[] port = m_lvc.GetLastValue("SYNC_PORT");
            if (port == null || port.Length < 4)
            {
                Debug.LogWarning("frame lock: no sync port from the primary at " + serverAddress + ":" + m_config.desc.unityPort);
                return false;
            }
            m_syncAddress = "tcp://" + serverAddress + ":" + BitConverter.ToInt32(port, 0);
            m_sync = new Socket(m_context.ctx, Binding.SocketType.REQ);
            m_sync.RCV_TIMEOUT = (int)(sync_timeout * 1000);
            m_sync.Linger = 0;
            m_sync.Connect(m_syncAddress);
            m_time.StarttNetMode();
            Debug.Log("frame lock: replica " + m_config.desc.id + " synchronised by " + m_syncAddress);
            foreach (XdeZMQOpenGlWindow window in m_windows)
                window.OnSyncEstablished(m_syncAddress);
            m_windows.Clear();
            return true;
        }

        /// <summary>Reports this replica ready and waits for the primary's GO: [frame number][time, deltaTime].</summary>
        private void Step()
        {
            if (m_sync == null && !Connect())
                return;
            m_sync.Send(0, SocketFlags.SendMore);
            m_sync.Send(m_config.desc.id);
            Message number = Message.Init();
            Message times = Message.Init();
            if (!number.Recv(m_sync) || !number.More || !times.Recv(m_sync))
            {
                Debug.LogWarning("frame lock: no step from the primary within " + sync_timeout + " s");
                m_sync.Dispose();
                m_sync = null;
                return;
            }
            number.GetBytes(m_buffer);
            frame = BitConverter.ToInt32(m_buffer, 0);
            times.GetBytes(m_buffer);
            m_time.SetDistantTIme(BitConverter.ToSingle(m_buffer, 0), BitConverter.ToSingle(m_buffer, 4));
        }

        void Update()
        {
            if (m_server != null)
                m_server.Tick();
            else if (m_config != null && m_config.isReplica)
                Step();
        }

        public void RegisterGlWindow(XdeZMQOpenGlWindow window)
        {
            if (m_syncAddress != null)
                window.OnSyncEstablished(m_syncAddress);
            else
                m_windows.Add(window);
        }

        void OnDestroy()
        {
            if (m_server != null)
                m_server.Dispose();
            m_server = null;
            if (m_sync != null)
                m_sync.Dispose();
            m_sync = null;
        }
    }
}
