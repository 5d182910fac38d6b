// Stands in for the physics server's executable (run_server): reads the arguments XdeRunServer and Interact's XdeServer pass, then serves until stopped.
using System;
using System.Net;
using System.Threading;

namespace PhysicsServer
{
    public static class Program
    {
        /// <summary>
        /// run_server [-v] [--server_ip IP] [-p|--port PORT] [--realm REALM] [-l|--location L] [-P PERSISTENCE_DIR]
        /// [--totp T] [--trust-certificates]. It listens on 127.0.0.1 only. -s/--server (a server that connects out to a
        /// router) is not offered.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 5555;
            string realm = "xsm";
            string persistence = null;
            bool verbose = false;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value after " + a);
                switch (a)
                {
                    case "-v": verbose = true; break;
                    case "-p": case "--port": port = int.Parse(Next()); break;
                    case "--realm": realm = Next(); break;
                    case "-P": persistence = Next(); break;
                    case "-l": case "--location": Next(); break;
                    case "--totp": Next(); break;
                    case "--trust-certificates": break;
                    case "--server_ip":
                        string ip = Next();
                        if (ip != "localhost" && !(IPAddress.TryParse(ip, out IPAddress address) && IPAddress.IsLoopback(address)))
                            Console.WriteLine("run_server: listening on 127.0.0.1 only, not " + ip);
                        break;
                    case "-s": case "--server":
                        Console.Error.WriteLine("run_server: connecting out to a server (" + Next() + ") is not offered by this stand-in");
                        return 2;
                    default:
                        Console.Error.WriteLine("run_server: unknown argument " + a);
                        return 2;
                }
            }

            Server server;
            try
            {
                server = Server.Start(port, realm, persistence);
            }
            catch (HttpListenerException e)
            {
                Console.Error.WriteLine("run_server: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                return 1;
            }
            server.Verbose = verbose;
            Console.WriteLine("run_server (physics server stand-in) listening on ws://127.0.0.1:" + port + "/ws, realm '" + realm + "'");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            server.Dispose();
            Console.WriteLine("run_server stopped");
            return 0;
        }
    }
}
