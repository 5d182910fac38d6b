/*
 * Network role options: HOST (0) or CLIENT (1).
 */
namespace Interact.Server {
    public enum NetworkMode
    {
        HOST,
        CLIENT
    }
}
