/*
 * Two network roles; a default-initialized value is PRIMARY, the zero member.
 */
namespace XdeNetwork
{
    public enum NETWORK_MODE
    {
        PRIMARY,
        REPLICA
    }
}
