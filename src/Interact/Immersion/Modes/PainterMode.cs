/*
 * Draws a line at a crosshair while the button is held. A press starts a line, each frame adds the
 * crosshair position, and a release or a pause ends the line. The active controller is locked
 * while painting, so ButtonMode cannot switch hands in the middle of a line. Because
 * PerformOnSwitch is true, a hand switch starts painting on the next frame.
 */
using Interact.RuntimeTools;
using Interact.Simulation;
using UnityEngine;

namespace Interact.Immersion.Modes
{
    public class PainterMode : ButtonMode {
        [SerializeField] private Transform m_crossHair;
        private Painter m_painter;

        protected override bool PerformOnSwitch => true;

        protected override void Update()
        {
            base.Update();
            if (m_painter.IsPainting) {
                m_painter.AddToLine(m_crossHair.position);
            }
        }

        protected override void OnEnableMode()
        {
            // m_painter is set only here, so Update, OnPause and the button hooks need EnableMode
            // to have run first.
            m_painter = InteractPhysicsManager.Instance.Painter;
        }

        protected override void OnResume()
        {
            base.OnResume();
            m_crossHair.gameObject.SetActive(true);
        }

        protected override void OnPause()
        {
            base.OnPause();
            m_crossHair.gameObject.SetActive(false);
            if (m_painter.IsPainting) {
                StopPaint();
            }
        }

        protected override void OnPerformed()
        {
            base.OnPerformed();
            StartPaint();
        }

        protected override void OnCanceled()
        {
            base.OnCanceled();
            StopPaint();
        }

        void StartPaint()
        {
            if (m_painter.IsPainting)
                return;
            m_painter.CreateLine(m_crossHair.position);
            ControllerTracker.LockActiveController = true;
        }

        void StopPaint()
        {
            if (!m_painter.IsPainting)
                return;
            m_painter.EndLine();
            ControllerTracker.LockActiveController = false;
        }
    }
}
