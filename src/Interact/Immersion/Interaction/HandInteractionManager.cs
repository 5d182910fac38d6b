/*
 * Declares a hand interaction manager that inherits all of InteractionManager's behavior
 * unchanged.
 */
namespace Interact.Immersion.Interaction
{
    public class HandInteractionManager : InteractionManager
    {
    }
}
