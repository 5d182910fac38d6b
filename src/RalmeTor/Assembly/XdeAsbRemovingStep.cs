using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Assembly {
    [AddComponentMenu("XDE/Assembly/Xde Asb Removing Step")]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_part16.png")]
    public class XdeAsbRemovingStep : XdeAsbStep {
        [Tooltip("The part that must be removed.")]
        public XdeAsbPart part;

        /// <summary>
        /// Measuring in the support's frame means moving the whole assembly does not count as
        /// removal.
        /// </summary>
        [Tooltip("The body the part is removed from. Travel is measured in this frame, so moving the support (opening a drawer, moving the machine) does not validate the step. Leave empty to use the part's physics parent at activation.")]
        public Transform removedFrom;

        [Tooltip("Minimum distance in meters the part must travel from its position at step activation to validate the step.")]
        public float removalDistanceThreshold = 0.05f;

        [Tooltip("Step can be done and undone over and over again: bringing the part back near its initial position uncompletes it.")]
        public bool repeatable = false;

        /// <summary>
        /// Rearm at 90% of the threshold, for example 0.045 m for 0.05 m, so jitter at the limit
        /// cannot toggle completion.
        /// </summary>
        private const float ReArmFactor = 0.9f;

        private Transform _reference;
        private Vector3 _activationPosition;
        private bool _undoing;
        private bool _skipNextStep;

        public override void Activate(bool delayed = false)
        {
            base.Activate(delayed);

            if (delayed || part == null)
                return;

            // Measure the part's travel from its position at step activation.
            _reference = removedFrom != null ? removedFrom : part.GetParentBody();
            // The reference must be set first, because the captured position is in its frame.
            CaptureActivationPosition();

            // Record the part state so that the validation stays undoable.
            part.SaveCurrentState(this);
        }

        protected override void FixedUpdate()
        {
            if (UpdateForbidden)
                return;

            // This step's restore is a deliberate procedural movement: it can
            // bring the part back over the removal threshold, which would
            // auto-reverify the step. Swallow every fixed step during the undo and
            // exactly one after the restore so the restored state lands undisturbed.
            if (_undoing)
                return;

            if (_skipNextStep) {
                _skipNextStep = false;
                return;
            }

            base.FixedUpdate();

            if (!isActive || part == null)
                return;

            if (isCompleted && !repeatable)
                return;

            float travel = Vector3.Distance(ToReferenceFrame(part.transform.position), _activationPosition);

            // Validation happens on a displacement threshold, not on contact
            // loss: one-shot steps never complete early, repeatable ones fire
            // again on each removal past the threshold.
            if (!isCompleted && travel >= removalDistanceThreshold) {
                Complete();
                return;
            }

            // A repeatable step rearms once the part travels back near its
            // initial position (hysteresis avoids chattering).
            if (isCompleted && travel < removalDistanceThreshold * ReArmFactor) {
                Uncomplete();
            }
        }

        public override async Task UndoAsync()
        {
            if (_undoing)
                return;

            // Setting the flag before any await keeps a second UndoAsync call from running at the
            // same time.
            isCompleted = false;
            _undoing = true;

            try {
                if (part != null) {
                    if (scene != null)
                        await scene.AcquireLock();

                    await part.RestoreStateAsync(this);

                    if (scene != null)
                        await scene.ReleaseLock();

                    // Keep the reference a valid state for the next FixedUpdate.
                    CaptureActivationPosition();
                }

                Uncomplete();
            } finally {
                _skipNextStep = true;
                _undoing = false;
            }
        }

        private void CaptureActivationPosition()
        {
            _activationPosition = ToReferenceFrame(part.transform.position);
        }

        private Vector3 ToReferenceFrame(Vector3 worldPosition)
        {
            if (_reference == null)
                return worldPosition;

            return Quaternion.Inverse(_reference.rotation) * (worldPosition - _reference.position);
        }
    }
}
