using Interact;
using Interact.Simulation;
using UnityEngine;
using UnityEngine.Events;
using RalmeTor.Core.UI;
using xde_types.smbl;

namespace RalmeTor.Assembly {
    [AddComponentMenu("XDE/Assembly/Xde Asb Call")]
    public class XdeAsbCall : XdeAsbStep {
        /// <summary>
        /// Invokes the given method of the given component when the step becomes
        /// active. The step completes immediately.
        /// </summary>
        [Tooltip("Invoked when the step becomes active. The step completes immediately after.")]
        public MethodCaller[] calls;

        public override void Activate(bool delayed = false)
        {
            base.Activate(delayed);

            // A delayed activation or one that left the step inactive invokes nothing.
            if (delayed || !isActive)
                return;

            // The step is completed once, before the methods are invoked.
            Complete();

            if (calls == null)
                return;

            foreach (MethodCaller call in calls) {
                // Entries without a target component are skipped, not treated as errors.
                if (call != null && call.targetComponent != null) {
                    call.Call();
                }
            }
        }
    }
}
