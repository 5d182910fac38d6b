using System.Text;
using RalmeTor.Core;
using XdeNetwork;

namespace Interact.Server
{
    /// <summary>
    /// The Optitrack tracking server (run_optitrack_server): reads Motive through NatNet and
    /// publishes the frame "optitrack_frame". Its options come from the Optitrack settings asset.
    /// </summary>
    public class OptitrackServer : AServer
    {
        protected override string GetArguments()
        {
            XdeOptitrackSettings l_optitrack = XdeOptitrackSettings.getOptitrackSettings();
            ConnectionSettings l_connection = ClientSettings.getClientSettings().desc.connection;

            StringBuilder l_args = new StringBuilder();
            l_args.Append("-s ").Append(l_connection.getEndpoint());
            l_args.Append(" -n optitrack_frame");
            if (!string.IsNullOrEmpty(l_optitrack.hostAddress))
                l_args.Append(" --local_ip ").Append(l_optitrack.hostAddress);
            l_args.Append(" -p ").Append(l_optitrack.port);
            if (!string.IsNullOrEmpty(l_connection.location))
                l_args.Append(" --location ").Append(l_connection.location);
            if (l_optitrack.fakeMode)
                l_args.Append(" -f ").Append(l_optitrack.fakeBodiesNum);
            // Motive and the local NatNet address default to this machine.
            l_args.Append(" -S ").Append(string.IsNullOrEmpty(l_optitrack.natnetServer) ? "127.0.0.1" : l_optitrack.natnetServer);
            l_args.Append(" -c ").Append(string.IsNullOrEmpty(l_optitrack.natnetClient) ? "127.0.0.1" : l_optitrack.natnetClient);

            return l_args.ToString();
        }
    }
}
