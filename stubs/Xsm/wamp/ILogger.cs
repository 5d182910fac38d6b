// Stands in for xsm.wamp.ILogger of the server maker's messaging library: where the client's log lines go.
namespace xsm.wamp
{
    public interface ILogger
    {
        void Log(string msg);
        void LogError(string msg);
        void LogWarning(string msg);
    }
}
