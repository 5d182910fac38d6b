namespace Interact {
    /// <summary>
    /// Stereo or mono output for cluster display.
    /// </summary>
    public enum ClusterRendering { STEREO, MONO, Stereo = STEREO, Mono = MONO }

}
