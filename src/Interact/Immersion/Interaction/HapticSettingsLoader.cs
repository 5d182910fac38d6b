using XRI = UnityEngine.XR.Interaction.Toolkit;

namespace Interact.Immersion.Interaction
{
    // Assign haptic settings from UserProfile.
    //
    // Loads various settings from the selected user profile and applies them to haptics.
    public class HapticSettingsLoader : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private InteractSettingsProxy m_settingsProxy;

        [UnityEngine.SerializeField]
        private XRI.Inputs.Haptics.HapticImpulsePlayer m_impulsePlayer;

        // Start is called before the first frame update.
        protected void Start()
        {
            // Any missing reference leaves the player's amplitude multiplier at its serialized
            // value rather than failing.
            if( !m_settingsProxy || m_settingsProxy.Settings == null || !m_impulsePlayer )
            {
                return;
            }

            // Applied once at Start, so later profile changes are not picked up until the
            // component starts again.
            m_impulsePlayer.amplitudeMultiplier = m_settingsProxy.Settings.HapticsAmplitude;
        }
    }
}
