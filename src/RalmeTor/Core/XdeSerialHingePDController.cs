using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using xde_types.core;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// PD control of each hinge of a serial hinge joint: one gain pair, desired position and
    /// velocity per hinge, each hinge controlled or not, and the whole control on or off at start.
    /// </summary>
    [AddComponentMenu("XDE/Controllers/Xde Serial Hinge PD Controller")]
    public class XdeSerialHingePDController : XdeBehaviour
    {
        [Inject]
        UCSerialHingePDController m_component;

        public XdeSerialHinge targetJoint;
        public coupling_mode mode;
        public List<double> desiredPosition = new List<double>();
        public List<double> desiredVelocity = new List<double>();
        public List<double> initialDesiredPosition = new List<double>();
        public List<double> proportionalGain = new List<double>();
        public List<double> derivedGain = new List<double>();
        [SerializeField] List<bool> controlEnabled = new List<bool>();
        [SerializeField] bool wholeControlEnabled = true;

        public override IUnityComponent UnityComponent => m_component;

        public List<bool> ControlEnabled => controlEnabled;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        void Reset()
        {
            targetJoint = GetComponent<XdeSerialHinge>();
            ResetParameters();
        }

        /// <summary>
        /// One zeroed entry per hinge of the target, every hinge controlled.
        /// </summary>
        public void ResetParameters()
        {
            int n = targetJoint != null ? targetJoint.GetNumHinge() : 0;
            foreach (var list in new[] { desiredPosition, desiredVelocity, initialDesiredPosition, proportionalGain, derivedGain })
            {
                list.Clear();
                for (int i = 0; i < n; i++)
                    list.Add(0);
            }
            controlEnabled.Clear();
            for (int i = 0; i < n; i++)
                controlEnabled.Add(true);
        }

        public bool IsControlEnabled(int index) => index >= 0 && index < controlEnabled.Count && controlEnabled[index];

        public bool IsWholeControlEnabled() => wholeControlEnabled;

        public void SetWholeControlEnabled(bool value)
        {
            wholeControlEnabled = value;
        }

        public async void SetControlEnabled(int index, bool value)
        {
            await SetControlEnabledAsync(index, value);
        }

        /// <summary>
        /// While the simulation runs the server switches the hinge's control; the value is kept
        /// for the next start either way.
        /// </summary>
        public async Task SetControlEnabledAsync(int index, bool value)
        {
            if (index < 0 || index >= controlEnabled.Count)
                return;
            controlEnabled[index] = value;
            if (m_component != null && m_component.ClientComponent != null)
            {
                if (value)
                    await m_component.EnableControl(index);
                else
                    await m_component.DisableControl(index);
            }
        }

        /// <summary>
        /// Sends the desired positions and velocities.
        /// </summary>
        public void Write()
        {
            if (m_component != null && m_component.ClientComponent != null)
                m_component.Write();
        }
    }
}
