/*
 * A step that completes itself a set number of seconds after it becomes active. The timer is a
 * coroutine started from FixedUpdate and stopped on deactivation, reset or undo.
 */
using UnityEngine;
using System.Collections;
using System.Threading.Tasks;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// The class delays the completion of a step.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Delay")]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_delay.png")]
    public class XdeAsbTempo : XdeAsbStep
    {
        public float tempo = 1.0f;

        [SerializeField]
        private Coroutine coroutine;

        protected override void FixedUpdate()
        {
            if (UpdateForbidden)
                return;

            base.FixedUpdate();

            // The handle stays set after the coroutine finishes, so the timer starts only once per
            // activation until Deactivate, Reinitialise or UndoAsync clears it.
            if (isActive && !isCompleted && coroutine == null)
                coroutine = StartCoroutine(CompleteInDt(tempo));
        }

        public override void Deactivate()
        {
            base.Deactivate();

            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
        }

        IEnumerator CompleteInDt(float dt)
        {
            yield return new WaitForSeconds(dt);
            Complete();
        }

        /// <summary>
        /// Resets directly, without the base stop-counter wrapper or ReinitialiseAsync.
        /// </summary>
        public override void Reinitialise()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            Uncomplete();
            Deactivate();
        }
        public override async Task UndoAsync()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            Uncomplete();
			await Task.FromResult(0);
        }
    }
}
