/*
 * Switches a robot's Cartesian coupling on or off according to robotMode, and completes in the
 * same physics tick that applies the switch. In Standby mode nothing is switched, so the step does
 * not complete on its own here. UndoAsync restores the coupling activation recorded before the
 * switch.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using xde.unity;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Robot step class
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Step")]
    public class XdeAsbRobotStep : XdeAsbStep
    {
        public enum RobotMode
        {
            Standby,
            CouplingEnabled,
            CouplingDisabled,
        }

        [HideInInspector]
        public RobotMode robotMode;

        public XdeCartesianPDcoupling robotCoupling;

        protected bool initialCartesianCouplingActivation = false;

        protected override void FixedUpdate()
        {
            // Checked before base.FixedUpdate, so the base tick logic is also skipped while
            // updates are not allowed.
            if (UpdateForbidden)
            {
                return;
            }
            base.FixedUpdate();

            if (isActive && !isCompleted && simulationState == SIMULATION_STATE.ACTIVE)
            {
                if (robotCoupling != null)
                {
                    // Recorded on every active tick before switching. Because the step completes
                    // on that same tick, the value kept is the one from just before the switch.
                    initialCartesianCouplingActivation = robotCoupling.CouplingEnabled;
                    if (robotMode == RobotMode.CouplingEnabled)
                    {
                        robotCoupling.EnableCoupling(true);
                        Complete();
                    }
                    else if (robotMode == RobotMode.CouplingDisabled)
                    {
                        robotCoupling.EnableCoupling(false);
                        Complete();
                    }
                }
            }
        }

        public override async Task UndoAsync()
        {
            if (robotCoupling != null)
            {
                // Unlike the move step, any client restores the coupling here, not only the
                // primary one.
                robotCoupling.EnableCoupling(initialCartesianCouplingActivation);
            }
            Uncomplete();
            await Task.FromResult(0);
        }

    }
}
