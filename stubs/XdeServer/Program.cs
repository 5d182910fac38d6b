// Stands in for the physics server's executable (run_server): reads the arguments XdeRunServer and Interact's XdeServer pass, then serves until stopped.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PhysicsServer
{
    public static class Program
    {
        /// <summary>
        /// run_server [-v] [--server_ip IP] [-p|--port PORT] [--realm REALM] [-l|--location L] [-P PERSISTENCE_DIR]
        /// [--totp T] [--trust-certificates]. It listens on 127.0.0.1 only; its console sets the devices it holds (see Console). -s/--server (a server that connects out to a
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
                            System.Console.WriteLine("run_server: listening on 127.0.0.1 only, not " + ip);
                        break;
                    case "-s": case "--server":
                        System.Console.Error.WriteLine("run_server: connecting out to a server (" + Next() + ") is not offered by this stand-in");
                        return 2;
                    default:
                        System.Console.Error.WriteLine("run_server: unknown argument " + a);
                        return 2;
                }
            }

            Server server;
            try
            {
                server = Server.Start(port, realm, persistence);
            }
            catch (SocketException e)
            {
                System.Console.Error.WriteLine("run_server: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                return 1;
            }
            server.Verbose = verbose;
            System.Console.WriteLine("run_server (physics server stand-in) listening on ws://127.0.0.1:" + port + "/ws, realm '" + realm + "'");

            var stop = new ManualResetEventSlim();
            System.Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            new Thread(() => Console(server.Scene)) { IsBackground = true }.Start();
            stop.Wait();
            server.Dispose();
            System.Console.WriteLine("run_server stopped");
            return 0;
        }

        /// <summary>
        /// The devices the server holds, set from its console, a line each (a device's id is its component's, as the
        /// "scene received" line lists them):
        ///   hold ID X Y Z [QX QY QZ QW] [BONE]   a haptic arm's pose, or a bone of a tracker
        ///   buttons ID B1 B2 …                   a haptic arm's buttons (above 0 while pressed)
        ///   leap DEVICE left|right CONFIDENCE X Y Z [GRAB]   a Leap device's hand, its palm at X Y Z, its fingers closed by GRAB (0 open, 1 closed)
        ///   leap DEVICE left|right off           the hand leaves (a device with no hand is gone)
        /// </summary>
        static void Console(Scene scene)
        {
            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                    continue;
                try
                {
                    double D(int i) => double.Parse(w[i], System.Globalization.CultureInfo.InvariantCulture);
                    switch (w[0])
                    {
                        case "hold":
                            bool turned = w.Length >= 9;
                            scene.HoldDevice(long.Parse(w[1]), new[] { D(2), D(3), D(4) },
                                turned ? new[] { D(5), D(6), D(7), D(8) } : new double[] { 0, 0, 0, 1 }, w.Length == (turned ? 10 : 6) ? int.Parse(w[^1]) : 0);
                            break;
                        case "buttons":
                            scene.SetButtons(long.Parse(w[1]), w[2..].Select(int.Parse).ToArray());
                            break;
                        case "leap":
                            scene.SetLeapHand(int.Parse(w[1]), w[2] == "left", w[3] == "off" ? 0 : (float)D(3), w[3] == "off" ? null : new[] { D(4), D(5), D(6) }, w.Length > 7 ? D(7) : 0);
                            break;
                        default:
                            System.Console.WriteLine("run_server: unknown command " + w[0] + " (hold, buttons, leap)");
                            continue;
                    }
                    System.Console.WriteLine("ok");
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is System.Collections.Generic.KeyNotFoundException || e is ArgumentException)
                {
                    System.Console.WriteLine("run_server: " + line + ": " + e.Message);
                }
            }
        }
    }
}
