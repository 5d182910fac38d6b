/*
 * Empty marker: UI objects carrying it get hover haptics from UIHapticFeedback.
 */
using UnityEngine;

namespace Interact.Immersion.Interaction
{
    public class UIHapticTrigger: MonoBehaviour {}
}
