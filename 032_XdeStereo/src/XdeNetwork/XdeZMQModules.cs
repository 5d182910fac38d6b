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
    /// Publisher of the primary's state to the replicas (plain: bound by ZMQInstaller, nothing is published).
    /// </summary>
    public class XdeZMQPublisher : IInitializable, IDisposable
    {
        public void Initialize() { }
        public void Dispose() { }
    }

    /// <summary>
    /// Last-value cache client of the replicas (plain: bound by ZMQInstaller, nothing is cached).
    /// </summary>
    public class XdeZMQLVC : IInitializable, IDisposable
    {
        public void Initialize() { }
        public void Dispose() { }
    }

    /// <summary>
    /// Frame lock of the cluster. On the primary it runs the sync server (replicas step in lockstep with the primary's
    /// clock, ticked each frame); replicas' OpenGL windows register here to be told the server address.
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
        [Inject] private XdeTime m_time;

        private InternalZMQSyncServerAsynchronous m_server;

        public InternalZMQSyncServerAsynchronous server { get { return m_server; } }

        void Start()
        {
            if (m_config == null || m_config.isReplica)
                return;
            m_server = new InternalZMQSyncServerAsynchronous(m_config, NetworkSettings.getNetworkSettings(), m_context, m_interconnection, m_time, gui_text);
            m_server.sync_timeout = sync_timeout;
            m_server.step_timeout = step_timeout;
            m_server.asynchronous = asynchronous;
            m_server.Init();
        }

        void Update()
        {
            if (m_server != null)
                m_server.Tick();
        }

        public void RegisterGlWindow(XdeZMQOpenGlWindow window)
        {
            window.OnSyncEstablished(serverAddress);
        }

        void OnDestroy()
        {
            if (m_server != null)
                m_server.Dispose();
            m_server = null;
        }
    }
}
