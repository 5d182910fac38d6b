using System.Text;
using RalmeTor.Core;
using XdeNetwork;

namespace Interact.Server
{
    /// <summary>
    /// The ART tracking server (run_art_server): reads the ART system and publishes its bodies to
    /// the simulation server. Its options come from the ART settings asset.
    /// </summary>
    public class ArtServer : AServer
    {
        protected override string GetArguments()
        {
            XdeArtSettings l_art = XdeArtSettings.getARTSettings();
            ConnectionSettings l_connection = ClientSettings.getClientSettings().desc.connection;

            StringBuilder l_args = new StringBuilder();
            l_args.Append("-s ").Append(l_connection.getEndpoint());
            l_args.Append(" -a ").Append(l_art.artPort);
            if (!string.IsNullOrEmpty(l_art.hostAddress))
                l_args.Append(" --local_ip ").Append(l_art.hostAddress);
            l_args.Append(" -p ").Append(l_art.port);
            if (!string.IsNullOrEmpty(l_connection.location))
                l_args.Append(" --location ").Append(l_connection.location);
            if (l_art.verbose)
                l_args.Append(" -v");
            if (l_art.fakeMode)
                l_args.Append(" -f ").Append(l_art.nbFakeBodies);

            return l_args.ToString();
        }
    }
}
