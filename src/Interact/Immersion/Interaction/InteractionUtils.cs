using System.Diagnostics.CodeAnalysis;
using UnityEngine.InputSystem;

namespace Interact.Immersion.Interaction
{
    // Misc utils pertaining interactions.
    public static class InteractionUtils
    {
        // Returns the action started by the context if it is valid, otherwise returns null.
        [return: MaybeNull]
        public static InputAction GetInputAction( InputActionReference p_actionReference )
        {
            // A null reference yields null; callers use ?. so unassigned references are silently
            // ignored.
            if( p_actionReference != null )
            {
                return p_actionReference.action;
            }

            return null;
        }

        // Enable or disable the action in the action reference.
        public static void SetEnabled( InputActionReference p_actionReference, bool p_enabled )
        {
            if( p_enabled )
            {
                GetInputAction( p_actionReference )?.Enable();
            }
            else
            {
                GetInputAction( p_actionReference )?.Disable();
            }
        }
    }
}
