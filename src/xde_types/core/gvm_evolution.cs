namespace xde_types.core
{
    /// <summary>
    /// How a manipulated object evolves: static (moved outside the physics, its state only reflected there),
    /// kinematic (moved on an imposed trajectory), dynamic (simulated), or quasi-static (held by a manipulator
    /// registered on the body).
    /// </summary>
    public enum gvm_evolution : int
    {
        STATIC = 0,
        KINEMATIC = 1,
        DYNAMIC = 2,
        QUASI_STATIC = 3
    }
}
