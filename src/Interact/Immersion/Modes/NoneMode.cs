/*
 * A mode with no behaviour: it only names its input map "None" and does nothing when enabled or
 * disabled.
 */
using Interact.Immersion.Tools;

namespace Interact.Immersion.Modes
{
    public class NoneMode : Mode
    {
        public override string InputMapName { get; protected set; } = "None";

        protected override void OnEnableMode()
        {
            
        }

        protected override void OnDisableMode()
        {
        }
    }
}
