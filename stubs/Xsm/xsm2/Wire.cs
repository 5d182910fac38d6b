// Part of the stand-in for the server maker's messaging library (xsm2): the framing between XsmClient and the
// physics server stand-in. Each WebSocket binary message is one msgpack array [kind, id, key, payload, type].
using System;
using System.Buffers;
using System.IO;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MessagePack;

[assembly: InternalsVisibleTo("run_server")]

namespace xsm2
{
    /// <summary>
    /// What a message is. id is the request id for requests and their answers (0 for one-way messages),
    /// key the realm, operation key or topic, payload one msgpack item (nil when absent).
    /// </summary>
    internal enum Kind
    {
        Hello = 1,      // key realm, payload [client id, location, user name, password]
        Welcome = 2,    // payload the session id
        Abort = 3,      // payload the reason (string)
        Call = 4,       // key the operation, payload the arguments (array), type the result type the caller reads
        Result = 5,     // payload the result (nil: the server has no value; the caller gets its type's default)
        Error = 6,      // payload the message (string)
        Subscribe = 7,  // key the topic
        Subscribed = 8, // payload the subscription id
        Publish = 9,    // key the topic, payload the value
        Event = 10,     // id the subscription id, key the topic, payload the value
        Bind = 11,      // key the rpc topic
        Bound = 12,     // payload the binding id
        Unbind = 13,    // payload the binding (or subscription) id
        Unbound = 14,
        Rpc = 15,       // key the rpc topic, payload the arguments (array), type "retain" to keep it for late binders
        Invoke = 16,    // key the rpc topic, payload the arguments (array)
        Joined = 17,    // key the id of a client that opened a session in the realm
    }

    internal struct Message
    {
        public Kind kind;
        public long id;
        public string key;
        public byte[] payload;
        public string type;
    }

    internal delegate void ItemWriter(ref MessagePackWriter writer);

    internal static class Wire
    {
        public static byte[] Encode(Kind kind, long id, string key, byte[] payload, string type = "")
        {
            var buffer = new ArrayBufferWriter<byte>(64 + (payload == null ? 0 : payload.Length));
            var w = new MessagePackWriter(buffer);
            w.WriteArrayHeader(5);
            w.Write((int)kind);
            w.Write(id);
            w.Write(key ?? "");
            if (payload == null || payload.Length == 0)
                w.WriteNil();
            else
                w.WriteRaw(payload);
            w.Write(type ?? "");
            w.Flush();
            return buffer.WrittenSpan.ToArray();
        }

        public static Message Decode(byte[] data)
        {
            var r = new MessagePackReader(data);
            int n = r.ReadArrayHeader();
            if (n != 5)
                throw new InvalidDataException("message of " + n + " items, 5 expected");
            var m = new Message();
            m.kind = (Kind)r.ReadInt32();
            m.id = r.ReadInt64();
            m.key = r.ReadString() ?? "";
            if (r.TryReadNil())
                m.payload = null;
            else
                m.payload = r.ReadRaw().ToArray();
            m.type = r.ReadString() ?? "";
            return m;
        }

        /// <summary>One msgpack item written by write.</summary>
        public static byte[] Item(ItemWriter write)
        {
            var buffer = new ArrayBufferWriter<byte>(64);
            var w = new MessagePackWriter(buffer);
            write(ref w);
            w.Flush();
            return buffer.WrittenSpan.ToArray();
        }

        /// <summary>The whole next WebSocket message; null once the other side closed.</summary>
        public static async Task<byte[]> Receive(WebSocket ws, CancellationToken cancel)
        {
            var chunk = new byte[16384];
            var all = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult r = await ws.ReceiveAsync(new ArraySegment<byte>(chunk), cancel);
                if (r.MessageType == WebSocketMessageType.Close)
                    return null;
                all.Write(chunk, 0, r.Count);
                if (r.EndOfMessage)
                    return all.ToArray();
            }
        }
    }
    /// <summary>The messages waiting to go out on one WebSocket, sent one at a time in order.</summary>
    internal sealed class Outbox
    {
        private readonly Channel<byte[]> m_queue = Channel.CreateUnbounded<byte[]>(new UnboundedChannelOptions { SingleReader = true });

        public Outbox(WebSocket ws, CancellationToken cancel)
        {
            Task.Run(() => Run(ws, cancel));
        }

        public void Post(byte[] frame)
        {
            m_queue.Writer.TryWrite(frame);
        }

        public void Complete()
        {
            m_queue.Writer.TryComplete();
        }

        private async Task Run(WebSocket ws, CancellationToken cancel)
        {
            try
            {
                await foreach (byte[] frame in m_queue.Reader.ReadAllAsync(cancel))
                    await ws.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, cancel);
            }
            catch (Exception)
            {
                // the socket closed or was aborted: its receiving side reports the loss
            }
        }
    }
}
