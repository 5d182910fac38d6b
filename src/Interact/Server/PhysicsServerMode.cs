namespace Interact.Server {
    public enum PhysicsServerMode
    {
        /// <summary>
        /// The server will use the MMvt native engine to compute the physics
        /// </summary>
        External,

        /// <summary>
        /// The app will use a physics engine of Unity to compute the physics (less ressources required, some
        /// simulation might diffeer though).
        /// </summary>
        Embedded,
    }
}
