// Stands in for xsm2.PeerInfo of the server maker's messaging library: another client that joined the realm.
namespace xsm2
{
    public class PeerInfo
    {
        public string id;
    }
}
