using System;
using XdeNetwork;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Zenject initializable; Args is null until Initialize runs.
    /// </summary>
    public class CommandLine : IInitializable
    {
        private string[] args;

        public void Initialize()
        {
            // The first element is normally the executable path, not a user argument.
            args = System.Environment.GetCommandLineArgs();
        }

        public string[] Args => args;

        /// <summary>
        /// Sets the client description from the arguments a replica is started with (RemoteCommand.RemoteLaunch):
        /// -client, -replica (or the older -slave) make it a replica; -id=, -role=, -server=address:port, -location=
        /// and -realm= give its id, role and connection.
        /// </summary>
        public static void SetupClient(string[] args, ClientDescription desc)
        {
            foreach (string arg in args)
            {
                string value = arg.Substring(arg.IndexOf('=') + 1);
                if (arg == "-client" || arg == "-replica" || arg == "-slave")
                    desc.isPrimary = false;
                else if (arg.StartsWith("-id="))
                    desc.id = value;
                else if (arg.StartsWith("-role="))
                    desc.role = value;
                else if (arg.StartsWith("-server=") && value.LastIndexOf(':') > 0)
                {
                    desc.connection.serverAddress = value.Substring(0, value.LastIndexOf(':'));
                    desc.connection.serverPort = int.Parse(value.Substring(value.LastIndexOf(':') + 1));
                }
                else if (arg.StartsWith("-location="))
                    desc.connection.location = value;
                else if (arg.StartsWith("-realm="))
                    desc.connection.serverRealm = value;
            }
        }
    }
}
