// Stands in for xsm.wamp.Id of the server maker's messaging library: the id of a session or of a binding.
namespace xsm.wamp
{
    public struct Id
    {
        public ulong Value;

        public Id(ulong value) { Value = value; }

        public override string ToString() { return Value.ToString(); }
    }
}
