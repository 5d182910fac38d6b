/*
 * Mode with no behaviour beyond the base Mode.
 */
namespace Interact.Immersion.Modes
{
    public class GrabMode : Mode
    {
    }
}
