/*
 * Two cluster rendering modes, Stereo (0) and Mono (1).
 */
namespace Interact {
    public enum ClusterRendering { Stereo, Mono }

}
