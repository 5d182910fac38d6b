/*
 * Multi-display replica settings and the commands that drive a daemon on each replica machine.
 * NetworkSettings is read from a Resources asset, or from one cached default when the asset is
 * missing. RemoteCommand turns launch, copy and kill requests into a single text line: the command
 * word followed by double-quoted arguments. It sends that line over a short-lived TCP connection
 * and reads no answer. Every failure is logged and swallowed, so callers never learn whether a
 * command arrived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace XdeNetwork
{
    /// <summary>
    /// One replica of a multi-display setup: the machine running it and the client description it
    /// starts with.
    /// </summary>
    [Serializable]
    public class ReplicaDescription
    {
        public bool active = true;
        public string id = "";
        public string role = "";
        [Tooltip("Application to run; empty for the application of this client")]
        public string appname = "";
        [Tooltip("Address of the replica's machine")]
        public string address = "";
        public string location = "";
        public string serverRealm = "";
        public bool useWebSocket = true;
        [Tooltip("Extra command line parameters")]
        public string extraParams = "";
    }

    /// <summary>
    /// The replicas of the project and the daemon that starts them, kept as the asset
    /// Resources/XsmNetworkSettings.
    /// </summary>
    [Serializable]
    public class NetworkSettings : ScriptableObject
    {
        public static string fname { get { return "XsmNetworkSettings"; } }
        public static string path { get { return "Assets/Resources/" + fname + ".asset"; } }

        [Tooltip("Port of the daemon running on each replica machine")]
        public int daemon_port = 9999;
        [Tooltip("Folder of the application on the replica machines")]
        public string app_folder = "";
        [Tooltip("Shared folder the application is copied from")]
        public string shared_folder_path = "";
        [Tooltip("If empty, the connection of the client settings is used")]
        public ConnectionSettings connection;
        public List<ReplicaDescription> replicas = new List<ReplicaDescription>();

        /// <summary>
        /// Holds the fallback so repeated calls without the asset return the same instance and warn
        /// only once. A loaded asset is never stored here.
        /// </summary>
        private static NetworkSettings s_default;

        public static NetworkSettings getNetworkSettings()
        {
            var res = Resources.Load<NetworkSettings>(fname);
            if (res != null)
                return res;
            if (s_default == null)
            {
                s_default = ScriptableObject.CreateInstance<NetworkSettings>();
                Debug.LogWarning("Please edit the '" + fname + "' file in resources folder", s_default);
            }
            return s_default;
        }
    }

    /// <summary>
    /// Commands sent to the daemon of a replica machine: one text line over TCP, the arguments
    /// quoted and separated by spaces.
    /// </summary>
    public static class RemoteCommand
    {
        /// <summary>
        /// Starts the application on the replica, as a replica of the given server.
        /// </summary>
        public static void RemoteLaunch(ReplicaDescription desc, int daemon_port, string appname, string app_folder, string serverAddress, int serverPort, bool fullscreen)
        {
            var args = new StringBuilder();
            // With id "r1", role "left", server host:5000, realm "main", fullscreen false and
            // empty location and extras, this builds "-replica -id=r1 -role=left -server=host:5000
            // -realm=main -screen-fullscreen 0".
            args.Append("-replica -id=").Append(desc.id)
                .Append(" -role=").Append(desc.role)
                .Append(" -server=").Append(serverAddress).Append(':').Append(serverPort);
            if (!string.IsNullOrEmpty(desc.location))
                args.Append(" -location=").Append(desc.location);
            if (!string.IsNullOrEmpty(desc.serverRealm))
                args.Append(" -realm=").Append(desc.serverRealm);
            // Fullscreen adds nothing; only windowed mode adds a flag.
            if (!fullscreen)
                args.Append(" -screen-fullscreen 0");
            if (!string.IsNullOrEmpty(desc.extraParams))
                args.Append(' ').Append(desc.extraParams);
            // Null folder or app name becomes "", since Path.Combine throws on null. The whole
            // argument string goes as one quoted argument, after the program path.
            Send(desc.address, daemon_port, "launch", Path.Combine(app_folder ?? "", appname ?? ""), args.ToString());
        }

        /// <summary>
        /// Copies the shared folder into the application folder of the replica machine.
        /// </summary>
        public static void RemoteCopy(string address, int daemon_port, string app_folder, string shared_folder_path, bool replace)
        {
            // The command word depends on replace. The source shared folder is sent first, the
            // destination app folder second.
            Send(address, daemon_port, replace ? "replace" : "copy", shared_folder_path, app_folder);
        }

        public static void RemoteKill(string address, int daemon_port, string appname)
        {
            Send(address, daemon_port, "kill", appname);
        }

        private static void Send(string address, int port, string command, params string[] args)
        {
            var line = new StringBuilder(command);
            foreach (string a in args)
                line.Append(" \"").Append((a ?? "").Replace("\"", "\\\"")).Append('"');
            try
            {
                using (var client = new TcpClient())
                {
                    // Waits up to 2000 ms for the connection. A timeout raises TimeoutException,
                    // and a refused connection surfaces as an exception from Wait; both are caught
                    // below.
                    if (!client.ConnectAsync(address, port).Wait(2000))
                        throw new TimeoutException("no answer");
                    // The trailing newline ends the command line. The connection is closed right
                    // after the write, without reading a reply.
                    byte[] bytes = Encoding.UTF8.GetBytes(line.Append('\n').ToString());
                    client.GetStream().Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                // Logs and returns, so RemoteLaunch, RemoteCopy and RemoteKill never throw for
                // network errors.
                Debug.LogError("Replica daemon " + address + ":" + port + " (" + command + "): " + e.Message);
            }
        }
    }
}
