using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace XdeNetwork
{
    /// <summary>
    /// Remote procedures addressed by name rather than by an identity's methods: any script binds a
    /// handler to a name, and every client that bound the same name receives the calls.
    /// </summary>
    [AddComponentMenu("XDE/Network/Xde RPC Api")]
    public class XdeRPCApi : MonoBehaviour
    {
        [Inject] private XsmClient m_client;

        /// <summary>
        /// True once the client's session is open, so that bindings can be made.
        /// </summary>
        public bool Ready => m_client != null && m_client.serverOK;

        private static string Topic(string name)
        {
            return "XDERPC.api." + name;
        }

        private Task<xsm.wamp.Id> Bind(string name, Delegate handler)
        {
            return m_client.xsmClient.bind_rpc(Topic(name), handler.Method, handler.Target);
        }

        public Task<xsm.wamp.Id> BindRPCAsync<A0, A1, A2>(string name, Action<A0, A1, A2> handler) { return Bind(name, handler); }
        public Task<xsm.wamp.Id> BindRPCAsync<A0, A1, A2, A3>(string name, Action<A0, A1, A2, A3> handler) { return Bind(name, handler); }
        public Task<xsm.wamp.Id> BindRPCAsync<A0, A1, A2, A3, A4>(string name, Action<A0, A1, A2, A3, A4> handler) { return Bind(name, handler); }

        /// <summary>
        /// Sends the call to the clients bound to the name; a retained call is also given to the
        /// clients that bind later.
        /// </summary>
        public void CallRPC(string name, bool retain, params object[] args)
        {
            if (!Ready)
            {
                Debug.LogWarning(name + " RPC called before the session is open", this);
                return;
            }
            m_client.xsmClient.send_rpc(Topic(name), retain, args);
        }

        public void CallRPC<A0, A1, A2>(string name, bool retain, A0 a0, A1 a1, A2 a2) { CallRPC(name, retain, new object[] { a0, a1, a2 }); }
        public void CallRPC<A0, A1, A2, A3>(string name, bool retain, A0 a0, A1 a1, A2 a2, A3 a3) { CallRPC(name, retain, new object[] { a0, a1, a2, a3 }); }
        public void CallRPC<A0, A1, A2, A3, A4>(string name, bool retain, A0 a0, A1 a1, A2 a2, A3 a3, A4 a4) { CallRPC(name, retain, new object[] { a0, a1, a2, a3, a4 }); }
    }
}
