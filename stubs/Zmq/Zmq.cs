// Stands in for the clrzmq-style ZeroMQ binding (namespace ZMQ: Context, Socket, Message, MultiMessage, ZMQPoller, Binding, SocketFlags), handing the work to NetMQ.
using System;
using System.Collections.Generic;
using System.Text;
using NetMQ;
using NetMQ.Sockets;

namespace ZMQ
{
    [Flags]
    public enum SocketFlags { None = 0, DontWait = 1, SendMore = 2 }

    public static class Binding
    {
        public enum SocketType { PAIR = 0, PUB = 1, SUB = 2, REQ = 3, REP = 4, DEALER = 5, ROUTER = 6, PULL = 7, PUSH = 8, XPUB = 9, XSUB = 10 }

        /// <summary>Version of the protocol library behind the binding (NetMQ speaks ZMTP 3, as libzmq 4).</summary>
        public static void zmq_version(out int major, out int minor, out int patch)
        {
            major = 4; minor = 0; patch = 4;
        }
    }

    /// <summary>A ZeroMQ context. NetMQ needs none; a native pointer handed in is only kept.</summary>
    public class Context : IDisposable
    {
        public IntPtr Ptr { get; private set; }
        public Context() { }
        public Context(IntPtr ptr) { Ptr = ptr; }
        public void Dispose() { }
    }

    /// <summary>One message frame: its bytes and whether more frames follow.</summary>
    public class Message : IDisposable
    {
        byte[] m_data = new byte[0];
        public bool More { get; private set; }

        public static Message Init() { return new Message(); }
        public static Message Init(byte[] data) { return new Message { m_data = data ?? new byte[0] }; }

        /// <summary>Receives the next frame of the socket; false when the receive timeout ran out.</summary>
        public bool Recv(Socket socket)
        {
            byte[] data;
            bool more;
            if (!socket.ReceiveFrame(out data, out more))
                return false;
            m_data = data;
            More = more;
            return true;
        }

        public void Send(Socket socket, SocketFlags flags = SocketFlags.None) { socket.Send(m_data, flags); }

        /// <summary>Copies the frame into the buffer (as many bytes as fit) and returns the frame size.</summary>
        public int GetBytes(byte[] buffer)
        {
            Buffer.BlockCopy(m_data, 0, buffer, 0, Math.Min(buffer.Length, m_data.Length));
            return m_data.Length;
        }

        public string DataAsString() { return Encoding.UTF8.GetString(m_data); }
        public void Dispose() { }
    }

    /// <summary>Frames sent together; the flag tells whether the message is kept by the caller.</summary>
    public class MultiMessage : IDisposable
    {
        public readonly List<Message> Parts = new List<Message>();
        public void Add(Message message, bool keep) { Parts.Add(message); }
        public void Send(Socket socket)
        {
            for (int i = 0; i < Parts.Count; i++)
                Parts[i].Send(socket, i < Parts.Count - 1 ? SocketFlags.SendMore : SocketFlags.None);
        }
        public void Dispose() { }
    }

    public class Socket : IDisposable
    {
        internal readonly NetMQSocket m_socket;

        public Socket(Context ctx, Binding.SocketType type)
        {
            switch (type)
            {
                case Binding.SocketType.PAIR: m_socket = new PairSocket(); break;
                case Binding.SocketType.PUB: m_socket = new PublisherSocket(); break;
                case Binding.SocketType.SUB: m_socket = new SubscriberSocket(); break;
                case Binding.SocketType.REQ: m_socket = new RequestSocket(); break;
                case Binding.SocketType.REP: m_socket = new ResponseSocket(); break;
                case Binding.SocketType.DEALER: m_socket = new DealerSocket(); break;
                case Binding.SocketType.ROUTER: m_socket = new RouterSocket(); break;
                case Binding.SocketType.PULL: m_socket = new PullSocket(); break;
                case Binding.SocketType.PUSH: m_socket = new PushSocket(); break;
                case Binding.SocketType.XPUB: m_socket = new XPublisherSocket(); break;
                case Binding.SocketType.XSUB: m_socket = new XSubscriberSocket(); break;
                default: throw new ArgumentException("socket type " + type);
            }
            m_socket.ReceiveReady += (s, e) => { if (OnReceiveReady != null) OnReceiveReady(this); };
        }

        /// <summary>Raised by a polling ZMQPoller when a message can be read.</summary>
        public event Action<Socket> OnReceiveReady;

        /// <summary>Receive timeout in milliseconds; -1 waits for ever.</summary>
        public int RCV_TIMEOUT { get; set; } = -1;
        public int Linger
        {
            get { return (int)m_socket.Options.Linger.TotalMilliseconds; }
            set { m_socket.Options.Linger = TimeSpan.FromMilliseconds(value); }
        }
        public string LAST_ENDPOINT { get { return m_socket.Options.LastEndpoint; } }

        public void Bind(string endpoint) { m_socket.Bind(endpoint); }
        public void Connect(string endpoint) { m_socket.Connect(endpoint); }

        public void Send(byte[] data, SocketFlags flags = SocketFlags.None) { m_socket.SendFrame(data, (flags & SocketFlags.SendMore) != 0); }
        public void Send(string data, SocketFlags flags = SocketFlags.None) { Send(Encoding.UTF8.GetBytes(data ?? ""), flags); }
        /// <summary>An int goes as its 4 bytes in machine order.</summary>
        public void Send(int data, SocketFlags flags = SocketFlags.None) { Send(BitConverter.GetBytes(data), flags); }
        public void SendEmpty(SocketFlags flags = SocketFlags.None) { Send(new byte[0], flags); }

        internal bool ReceiveFrame(out byte[] data, out bool more)
        {
            if (RCV_TIMEOUT < 0)
            {
                data = m_socket.ReceiveFrameBytes(out more);
                return true;
            }
            return m_socket.TryReceiveFrameBytes(TimeSpan.FromMilliseconds(RCV_TIMEOUT), out data, out more);
        }

        public void Dispose() { m_socket.Dispose(); }
    }

    /// <summary>Polls its sockets on a thread of its own and raises their OnReceiveReady there.</summary>
    public class ZMQPoller : IDisposable
    {
        readonly NetMQPoller m_poller = new NetMQPoller();

        /// <summary>Poll timeout in milliseconds (-1: wait for a message). NetMQ's poller wakes on messages, so it is kept only.</summary>
        public int timeout = -1;

        public ZMQPoller() { }
        /// <summary>clrzmq form: own thread, context, and the inproc address the stop signal goes through.</summary>
        public ZMQPoller(bool ownThread, Context ctx, string stopEndpoint) { }

        public void AddSocket(Socket socket) { m_poller.Add(socket.m_socket); }
        public bool isStarted { get { return m_poller.IsRunning; } }
        public void StartPolling() { m_poller.RunAsync(); }
        public void StopAndJoin() { if (m_poller.IsRunning) m_poller.Stop(); }
        public void Dispose() { StopAndJoin(); m_poller.Dispose(); }
    }
}
