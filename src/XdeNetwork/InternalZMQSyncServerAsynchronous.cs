using xde.client;
using xde.server;
using xde.server.mgmt;
using xde.sys;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using ZMQ;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Core.Utils;

namespace XdeNetwork
{
    /// <summary>
    /// Sync server for replicas. Replica readiness arrives on the ROUTER socket and the local clock
    /// ticks arrive on an inproc REQ/REP pair. Both sockets are polled by one poller thread, so the
    /// client table and counters are only touched there.
    /// </summary>
    public class InternalZMQSyncServerAsynchronous : System.IDisposable
    {
        /// <summary>
        /// Internal status of clients (at this point they are replicas)
        /// </summary>
        public class ClientStatus
        {
            /// <summary>
            /// Also the dictionary key; a replica that is discarded and asks again gets a fresh
            /// entry.
            /// </summary>
            public string client_id;
            public bool reported;
            /// <summary>
            /// ROUTER identity frame kept from the last step request, used to address the GO reply
            /// to that replica.
            /// </summary>
            public Message id_frame;
            /// <summary>
            /// Seconds of simulated time since this replica last reported; reset on any report and
            /// compared against sync_timeout.
            /// </summary>
            public float infraction;
            public bool gl_sync;
            public bool gl_reported;
            public Message gl_id_frame;
        }

        public int frame { get { return frame_number; } }
        /// <summary>
        /// List of Clients contacted (not necessarily allowed)
        /// </summary>
        private Dictionary<string, ClientStatus> m_clientStatus = new Dictionary<string, ClientStatus>();

        private ClientConfig m_config;
        private XdeZMQContext m_context;
        private XdeInterConnection m_interconnection;
        private XdeTime m_time;
        private Text gui_text;

        private float[] netTimes = new float[2];
        private byte[] netData = new byte[8];
        private byte[] REPBuffer = new byte[8];


        // time in seconds (float)
        private float time;
        private float deltaTime;
        /// <summary>
        /// time since last step of the server
        /// </summary>
        private float time_since_last_go = 0;
        /// <summary>
        /// time after which we consider a client is too slow and exclude it from the sync.
        /// </summary>
        public float sync_timeout = 5;
        /// <summary>
        /// The estimation of the fps required from the client.
        /// </summary>
        public float step_timeout = 0.1f;
        /// <summary>
        /// frame number for p4d
        /// </summary>
        int frame_number = -1;

        //synchronisation variables
        int num_ok=0;
        int expected_clients;
        //synchronisation variables
        int num_gl_ok = 0;


        // sockets to hear clients asking to syncrhonise
        private Socket router;
        private ZMQPoller poller;
        // internal request/reply sockets to speak within the server
        private Socket int_REQ;
        private Socket int_REP;
        //port for zmq communication
        int router_port;

        //framecounter stuff (for display)
        private float[] gl_times;
        private Stopwatch watch;
        private float fps;

        // if asynchrounous mode is on, the server disregards slow clients and issues a "go" signal when at least
        // one client is synchronized. Otherwise, it waits until all clients are in sync.
        public bool asynchronous;

    /// <summary>
    /// constructor. creates communications all communications stuff in a separate thread.
    /// </summary>
    /// <param name="settings">config data for zmq communications</param>
    /// <param name="ctx">legacy zmq context </param>
    /// <param name="timer"> time (shared by the synch. process)</param>
    public InternalZMQSyncServerAsynchronous(ClientConfig config, NetworkSettings settings, XdeZMQContext context, XdeInterConnection interconnection, XdeTime time, Text text)
        {
            m_config = config;
            m_context = context;
            m_interconnection = interconnection;
            m_time = time;
            gui_text = text;

            // Only used to tell replicas whether every configured replica answered the GL round;
            // the step round compares against the current table size instead.
            expected_clients = settings.replicas.Count;
            watch = new Stopwatch();
            gl_times = new float[8];
        }
        /// <summary>
        /// legacy method. Initializes zeroMQ sockets, prepares local data for outputing and allow stats methods to be called.
        /// </summary>
        public void Init()
    {

        // Register the context
        m_context.registerContextUser(this);
        m_interconnection.OnReplicaSentRequest += OnReplicaRequest;

        // Port 0 in Asynchronous sync mode
        // client can't initiate request since any port is ok
        // they are then stored in a map to be looked up later
        // server listens
        router = new Socket(m_context.ctx, ZMQ.Binding.SocketType.ROUTER);
        router_port = 0;
        // A frameLockPort of 0 binds to a wildcard port, so the real port must be read back from
        // LAST_ENDPOINT below.
        router.Bind("tcp://*:" + (m_config.desc.frameLockPort == 0 ? "*" : m_config.desc.frameLockPort.ToString()));
        string endpoint = router.LAST_ENDPOINT;
        int index = endpoint.LastIndexOf(":");
        router_port = int.Parse(endpoint.Substring(index + 1));

        UnityEngine.Debug.Log("Unity frameLock port : " + router_port.ToString());

        router.OnReceiveReady += OnSYNCREQ;
        router.RCV_TIMEOUT = 100;
        router.Linger = 100;

        // an internal reply socket
        int_REP = new Socket(m_context.ctx, ZMQ.Binding.SocketType.REP);
        // The REP side is bound before the REQ side connects to the same inproc address.
        int_REP.Bind("inproc://syncserver");
        int_REP.OnReceiveReady += AnswerINTREQ;
        int_REP.RCV_TIMEOUT = 100;

        int_REQ = new Socket(m_context.ctx, ZMQ.Binding.SocketType.REQ);
        int_REQ.Connect("inproc://syncserver");
        int_REQ.RCV_TIMEOUT = 100;

        // local polling
        poller = new ZMQPoller(true, m_context.ctx, "inproc://stopsyncing");
        poller.timeout = -1;
        poller.AddSocket(router);
        poller.AddSocket(int_REP);
        poller.StartPolling();

        // The port is published as the 4 raw bytes of an Int32 in machine byte order, so replicas
        // must decode it the same way.
        byte[] portBytes = BitConverter.GetBytes(router_port);
        ZMQ.MultiMessage answer = new MultiMessage();

        Message reply_data_3 = Message.Init(portBytes);
        answer.Add(reply_data_3, true);

        m_interconnection.SetAnswer("SYNC_PORT", answer);

    }
    public void Dispose()
    {
        // The poller thread is joined before the sockets it polls are disposed, so no handler runs
        // on a closed socket.
        if (poller != null && poller.isStarted)
        {
            poller.StopAndJoin();
        }
        if (int_REP != null)
        {
            int_REP.Dispose();
        }
        if (int_REQ != null)
        {
            int_REQ.Dispose();
        }
        if (router != null)
        {
            router.Dispose();
        }
    }
    // ========== Internal loop ===============

    /// <summary>
    /// Contols the actions to be taken when a message is received on the internal socket.
    /// </summary>
    /// <param name="socket"></param>
    void AnswerINTREQ(Socket socket)
        {
            // read the first message
            Message requestType = Message.Init();
            requestType.Recv(socket);
            requestType.GetBytes(REPBuffer);
            // The first frame is a 4-byte message type: 0 is a time tick and 1 adds a client.
            int type = BitConverter.ToInt32(REPBuffer, 0);
            bool gotMessage = requestType.More;
            requestType.Dispose();
            // A single-frame request carries no payload. It still gets an empty reply because a
            // REP socket must answer before it can receive again.
            if (!gotMessage)
            {
                socket.SendEmpty();
                return;
            }

            if (type == 0)
            {
                // update time and all
                // Get the next part of the message which contains the times
                Message requestTimes = Message.Init();
                requestTimes.Recv(socket);
                requestTimes.GetBytes(REPBuffer);
                requestTimes.Dispose();
                // The tick payload holds two floats: time in bytes 0-3 and deltaTime in bytes 4-7.
                time = BitConverter.ToSingle(REPBuffer, 0);
                deltaTime = BitConverter.ToSingle(REPBuffer, 4);
                // self - update

                if (m_clientStatus.Count > 0)
                {

                    // Some units are not responsive so we just disregard them or their sync request will be acted
                    // mirroring will cruise till it get a new one 
                    // It shouldn't happen only if the client is really too slow but not very probable

                    List<string> toBeDiscarded = new List<string>();
                    foreach (ClientStatus rep in m_clientStatus.Values)
                    {
                        // Infraction counts in simulated time, so a paused clock with deltaTime 0
                        // never discards anyone.
                        rep.infraction += deltaTime;
                        if (rep.infraction > sync_timeout)
                        {
                            toBeDiscarded.Add(rep.client_id);
                            UnityEngine.Debug.LogWarning("discarding client :" + rep.client_id);
                        }
                    }
                    // Removal happens after the loop because a Dictionary cannot be changed while
                    // it is being enumerated.
                    lock (m_clientStatus)
                    foreach (string id in toBeDiscarded)
                    {
                        if (m_clientStatus[id].gl_reported)
                            num_gl_ok--;
                        m_clientStatus.Remove(id);
                    }


                    time_since_last_go += deltaTime;
                    // Forces a step even if some replicas have not reported. With step_timeout 0.1
                    // and ticks of 0.016 s, the step comes on the 7th tick, about 0.112 s. Only
                    // replicas that reported get GO.
                    if (time_since_last_go > step_timeout)
                    {
                        GreenLightSync();
                    }
                }
            }
            else if (type == 1)
            {
                Message clientName = Message.Init();
                clientName.Recv(socket);
                string client = clientName.DataAsString();
                clientName.Dispose();
                AddClient(client);
            }

            // answer the message
            socket.SendEmpty();
        }
        /// <summary>
        /// Expected ROUTER frames are identity, an empty delimiter, a 4-byte type (0 for step,
        /// anything else for GL) and the client name.
        /// </summary>
        void OnSYNCREQ(Socket socket)
        {
            try
            {
                Message clientIdentity = Message.Init();
                // Reads the complete message buffer
                Message data0 = Message.Init();
                Message requestType = Message.Init();
                Message clientName = Message.Init();

                clientIdentity.Recv(socket);
                bool hmore = clientIdentity.More;
                bool hmore2 = false;
                if (hmore)
                {
                    data0.Recv(socket);
                    hmore = data0.More;
                }
                if (hmore)
                {
                    requestType.Recv(socket);
                    hmore = requestType.More;
                }
                if (hmore)
                {
                    clientName.Recv(socket);
                    hmore2 = true;
                }

                if (hmore2)
                {
                    string client = clientName.DataAsString();
                    requestType.GetBytes(REPBuffer);
                    int type = BitConverter.ToInt32(REPBuffer, 0);
                    // Requests from names not in the table are ignored, but the counts below are
                    // still checked.
                    if (m_clientStatus.ContainsKey(client))
                    {
                        ClientStatus cs = m_clientStatus[client];

                        if (type == 0)
                        {
                            if (!cs.reported)
                            {
                                cs.reported = true;
                                num_ok++;
                                // The identity message is kept without being disposed so it can be
                                // sent later in GreenLightSync.
                                cs.id_frame = clientIdentity;
                                cs.infraction = 0;
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("twice contacted by the same client ?");
                                // assuming it is ok
                            }
                        }
                        else
                        {
                            if (!cs.gl_reported)
                            {
                                cs.gl_reported = true;
                                num_gl_ok++;
                                cs.gl_id_frame = clientIdentity;
                                cs.infraction = 0;
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("twice contacted by the same client ?");
                                // assuming it is ok
                            }
                        }


                    }
                    // With an empty table, both counts are 0, so every request triggers both
                    // releases.
                    bool do_step = num_ok == m_clientStatus.Count;
                    bool do_gl = num_gl_ok == m_clientStatus.Count;
                    data0.Dispose();
                    requestType.Dispose();
                    clientName.Dispose();
                    if (do_step)
                    {
                        GreenLightSync();
                    }
                    if (do_gl)
                    {
                        GreenLightGLSync();
                    }
                }
                else
                {   // never happens as to know from "who" the request comes, client must send at least 2 messages
                    // this code block is but a remnant of the transition from a one-messsage protocol to the 2-message one.
                    clientIdentity.Dispose();
                }
            }
            catch (Exception e) {
                UnityEngine.Debug.LogError(e.ToString());;
            }

        }
        void AddClient(string clientname)
        {
            // Add only new client 
            if (!m_clientStatus.ContainsKey(clientname))
            {
                ClientStatus cs = new ClientStatus();
                cs.reported = false;
                cs.client_id = clientname;
                lock (m_clientStatus) m_clientStatus[clientname] = cs;

                UnityEngine.Debug.Log("accepting client " + clientname);
            }
        }

        void OnReplicaRequest(string topic, string clientname)
        {
            //used to communicate through internal thread-safe socket
            if (topic == "SYNC_PORT")
            {
                // Queued as type 1 plus the name for the poller thread, so AddClient runs on the
                // thread that owns the table.
                int_REQ.Send(1, SocketFlags.SendMore);//asks if client addition);
                int_REQ.Send(clientname);//asks if client addition);
                // never forget to read response.
                Message data = Message.Init();
                data.Recv(int_REQ);
                data.Dispose();
            }
        }

        /// <summary>
        /// method to be called by the client to send time to the server (as bytes).
        /// </summary>
        public void Tick()
        {
            // This payload must hold at least 8 bytes; the handler reads two floats from it.
            byte[] timeData = m_time.GetLocalData();

            // update myself
            int_REQ.Send(0, SocketFlags.SendMore);
            int_REQ.Send(timeData);
            // never forget to read response.
            Message data = Message.Init();
            data.Recv(int_REQ);
            data.Dispose();

            UpdateGUI();
        }
        /// <summary>
        /// Information about session debug.
        /// </summary>
        /// <returns></returns>
        public byte[] GetLocalData()
        {
            netTimes[0] = time;
            netTimes[1] = deltaTime;
            // Copies 8 bytes, that is both floats.
            Buffer.BlockCopy(netTimes, 0, netData, 0, netData.Length);
            return netData;
        }

        private void UpdateFPS()
        {
            // for FPS calculations, we use a
            // running average of length gl_times.Length
            if (watch.IsRunning)
            {
                watch.Stop();
                float gl_elapsed = watch.ElapsedMilliseconds / 1000.0f;
                float gl_total = 0;
                // Shifts the window left by one and sums the older entries. With 8 samples
                // totalling 0.4 s, fps is 8 / 0.4 = 20.
                for (int i = 0; i < gl_times.Length - 1; i++)
                {
                    gl_times[i] = gl_times[i + 1];
                    gl_total += gl_times[i];
                }
                gl_times[gl_times.Length - 1] = gl_elapsed;
                gl_total += gl_elapsed;
                if (gl_total > 0)
                {
                    fps = gl_times.Length / gl_total;
                }
            }
            // Restarted on every call, so each sample covers the time between consecutive GO or GL
            // releases of either kind.
            watch.Reset();
            watch.Start();

        }

        /// <summary>
        /// Main method (called by the internal thread) . Note that the socket are also from that thread.
        /// It iterates over all contacted clients to know which are to be sent a GO message.
        /// </summary>
        public void GreenLightSync()
        {
            UpdateFPS();
            frame_number++;

            try
            {
                byte[] localDataforOutput = GetLocalData();

                // Reset before sending; each released replica has its reported flag cleared so it
                // must report again for the next frame.
                num_ok = 0;

                foreach (ClientStatus cs in m_clientStatus.Values)
                {
                    if (cs.reported)
                    {
                        // we cache the "data" since we know, when on sync request message if it's the first part
                        // and from who it comes. So no need to read the client identity twice. 
                        cs.id_frame.Send(router, SocketFlags.SendMore);
                        router.SendEmpty(SocketFlags.SendMore);
                        // The reply has 4 frames: identity, empty, the frame number and 8 bytes of
                        // time plus deltaTime.
                        router.Send(frame_number, SocketFlags.SendMore);
                        router.Send(localDataforOutput);
                        cs.reported = false;
                        time_since_last_go = 0;
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e.ToString());

            }

        }
        /// <summary>
        /// Main method (called by the internal thread) . Note that the socket are also from that thread.
        /// </summary>
        public void GreenLightGLSync()
        {
            UpdateFPS();
            try
            {
                // when order synchronisation is requested, it's the data induced by the synchronisation that need to be output
                // no need to issue a new sync.
                int ok = (num_gl_ok == expected_clients) ? 1 : 0;
                num_gl_ok = 0;

                foreach (ClientStatus cs in m_clientStatus.Values)
                {
                    if (cs.gl_reported)
                    {
                        // we cache the "data" since we know, when on sync request message if it's the first part
                        // and from who it comes. So no need to read the client identity twice. 
                        cs.gl_id_frame.Send(router, SocketFlags.SendMore);
                        router.SendEmpty(SocketFlags.SendMore);
                        router.Send(ok);
                        cs.gl_reported = false;
                        time_since_last_go = 0;
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e.ToString());

            }

        }
        void UpdateGUI()
        {
            if (gui_text == null)
                return;
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0:F1}", fps));
            sb.Append(" FPS\n ");
            lock (m_clientStatus)
            foreach (ClientStatus cs in m_clientStatus.Values)
            {
                sb.Append(cs.client_id);
                // A replica is marked SLOW once it has gone more than 1.5 step timeouts without
                // reporting, for example 0.15 s with step_timeout 0.1.
                if (cs.infraction > 1.5f * step_timeout)
                    sb.Append(" SLOW");
                sb.Append("\n");
            }
            gui_text.text = sb.ToString();
            
        }
    }
}
