using System;
using System.Net;
using UnityEngine;

namespace XdeNetwork
{
    /// <summary>
    /// Where and how this client reaches the physics server (a WAMP router).
    /// </summary>
    [Serializable]
    public class ConnectionSettings
    {
        [Tooltip("Address of the server")]
        public string serverAddress = "127.0.0.1";
        [Tooltip("TCP port of the server")]
        public int serverPort = 5555;
        [Tooltip("Realm of the server")]
        public string serverRealm = "xsm";
        [Tooltip("Location of this client, sent when the session opens")]
        public string location = "";
        public string userName = "";
        public string password = "";
        [Tooltip("Secure websocket (wss)")]
        public bool useWss = false;
        public bool trustAllCertificates = false;
        [Tooltip("Optional proxy, e.g. http://user:password@host:port")]
        public string proxyAddress = "";

        private string Protocol => useWss ? "wss" : "ws";

        /// <summary>
        /// Transport endpoint: ws(s)://address:port/ws; user and password go with the session.
        /// </summary>
        public string getServerUri()
        {
            return new UriBuilder(Protocol, serverAddress, serverPort, "ws").Uri.ToString();
        }

        /// <summary>
        /// Endpoint given to the server tools: realm@ws(s)://user:password@address:port/ws, the
        /// realm and the credentials only when set.
        /// </summary>
        public string getEndpoint()
        {
            var uri = new UriBuilder(Protocol, serverAddress, serverPort, "ws")
            {
                UserName = userName ?? "",
                Password = string.IsNullOrEmpty(userName) ? "" : password ?? ""
            };
            string realm = string.IsNullOrEmpty(serverRealm) ? "" : serverRealm + "@";
            return realm + uri.Uri;
        }

        /// <summary>
        /// The proxy to go through, null without a proxy address.
        /// </summary>
        public ProxyData getProxyData()
        {
            return string.IsNullOrEmpty(proxyAddress) ? null : new ProxyData(proxyAddress);
        }
    }

    /// <summary>
    /// A proxy given by its address, credentials included (http://user:password@host:port).
    /// </summary>
    public class ProxyData : WebProxy
    {
        public ProxyData(string address) : base(ToUri(address))
        {
            AuthenticatedUrl = Address.ToString();
            string userInfo = Address.UserInfo;
            if (!string.IsNullOrEmpty(userInfo))
            {
                int colon = userInfo.IndexOf(':');
                string user = Uri.UnescapeDataString(colon < 0 ? userInfo : userInfo.Substring(0, colon));
                string pass = colon < 0 ? "" : Uri.UnescapeDataString(userInfo.Substring(colon + 1));
                Credentials = new NetworkCredential(user, pass);
            }
        }

        /// <summary>
        /// The proxy URL with its credentials, as the server tools take it.
        /// </summary>
        public string AuthenticatedUrl { get; }

        private static Uri ToUri(string address)
        {
            return new Uri(address.Contains("://") ? address : "http://" + address);
        }
    }

    /// <summary>
    /// Who this client is in a simulation: its id and role, whether it drives the simulation
    /// (primary) or follows it (replica), and its connection.
    /// </summary>
    [Serializable]
    public class ClientDescription
    {
        public string id = "primary";
        public string role = "";
        public string appName = "";
        public bool isPrimary = true;
        [Tooltip("The primary runs the physics server inside the application")]
        public bool useEmbeddedServer = false;
        public ConnectionSettings connection = new ConnectionSettings();
        public int unityPort;
        public int publisherPort;
        public int frameLockPort;
    }

    /// <summary>
    /// The client description of the project, kept as the asset Resources/XsmClientSettings.
    /// </summary>
    [Serializable]
    public class ClientSettings : ScriptableObject
    {
        public static string fname { get { return "XsmClientSettings"; } }
        public static string path { get { return "Assets/Resources/" + fname + ".asset"; } }

        public ClientDescription desc = new ClientDescription();

        [HideInInspector]
        public bool show_advanced;

        private static ClientSettings s_default;

        /// <summary>
        /// The asset, else one in-memory default shared by every caller (not saved).
        /// </summary>
        public static ClientSettings getClientSettings()
        {
            var res = Resources.Load<ClientSettings>(fname);
            if (res != null)
                return res;
            if (s_default == null)
            {
                s_default = ScriptableObject.CreateInstance<ClientSettings>();
                Debug.LogWarning("Please edit the '" + fname + "' file in resources folder", s_default);
            }
            return s_default;
        }
    }

    /// <summary>
    /// The configuration a running client uses, bound once in the core installer: the
    /// description of the client settings with what the command line sets (a replica's id),
    /// which connection calls may replace.
    /// </summary>
    public class ClientConfig
    {
        public ClientDescription desc;

        public ClientConfig()
        {
            desc = ClientSettings.getClientSettings().desc;
            RalmeTor.Core.CommandLine.SetupClient(Environment.GetCommandLineArgs(), desc);
        }

        public bool isPrimary => desc != null && desc.isPrimary;

        public bool isReplica => desc != null && !desc.isPrimary;
    }
}
