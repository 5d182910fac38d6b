using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Haptics;
using XRI = UnityEngine.XR.Interaction.Toolkit;

namespace Interact.Immersion.Interaction
{
    // Miscellaneous utils pertaining to XRI haptics.
    public static class HapticUtils
    {
        // Play the haptic impulse data via the haptic impulse player.
        public static void SendHapticImpulse( HapticImpulsePlayer p_player, XRI.Feedback.HapticImpulseData p_data )
        {
            // Quit if there is no hpatic source or nothing to play.
            if( p_data == null || !p_player || p_data.amplitude <= 0 )
            {
                return;
            }

            // Zero or negative amplitude is filtered above, so only perceptible impulses reach the
            // player.
            p_player.SendHapticImpulse( p_data.amplitude, p_data.duration, p_data.frequency );
        }
    }
}
