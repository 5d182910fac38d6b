/*
 * Four RPC target modes; a default-initialized value is All, the zero member.
 */
namespace XdeNetwork
{
    public enum XdeRPCMode
    {
        All,
        Others,
        Client,
        Server
    }
}
