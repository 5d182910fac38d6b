/*
 * Mode that takes the shared ruler from the physics manager in Awake and, when m_clearOnDisable is
 * set, deletes every measure on it as the mode is disabled.
 */
using Interact.RuntimeTools;
using Interact.Simulation;
using UnityEngine;


namespace Interact.Immersion.Modes
{
    public class MeasureMode : Mode {

        [SerializeField] private bool m_clearOnDisable = true;

        private Ruler m_ruler;

        protected void Awake()
        {
            m_ruler = InteractPhysicsManager.Instance.Ruler;
        }

        protected override void OnDisableMode() {
            base.OnDisableMode();
            if (m_clearOnDisable && m_ruler) {
                m_ruler.DeleteAllMeasures();
            }
        }
    }
}
