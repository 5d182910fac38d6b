/*
 * Turns presses of a measure button into two-point measurements along a laser pointer and records
 * them in the physics manager's shared Ruler. Each frame, Update handles the press first. It then
 * feeds the ruler the laser's hit point, or the laser's end point when nothing is hit, as the live
 * end of the pending measure, and refreshes all measures. Enabling shows the laser and discards
 * any half-taken first point; disabling hides it and can clear every measure.
 */
using System.Diagnostics.CodeAnalysis;
using Interact.Immersion.Tools;
using Interact.RuntimeTools;
using Interact.Simulation;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;

namespace Interact.Immersion.Interaction
{
    /// Component facilitating measurement using a laser pointer.
    public class MeasurementInteractor : MonoBehaviour
    {
        [SerializeField]
        private LaserPointer m_laserPointer;

        [SerializeField]
        private float m_laserLength = 10.0f;

        [SerializeField]
        private XRInputButtonReader m_measureInput
            = new XRInputButtonReader( "Measure" );

        [SerializeField]
        private bool m_clearOnDisable;

        /// <summary>
        /// Start point of a pending measure; null means the next valid press begins a new one.
        /// </summary>
        private Vector3? m_firstMeasurePoint;

        [AllowNull, MaybeNull]
        private Ruler m_ruler;

        /// <inheritdoc />
        protected void Awake()
        {
            m_ruler = InteractPhysicsManager.Instance.Ruler;
        }

        /// <inheritdoc />
        protected void OnEnable()
        {
            m_firstMeasurePoint = null;
            m_laserPointer.MaxLength = m_laserLength;
            m_laserPointer.gameObject.SetActive( true );
            m_laserPointer.SetActive( true );
            m_laserPointer.Refresh();
        }

        /// <inheritdoc />
        protected void OnDisable()
        {
            if( m_clearOnDisable )
            {
                m_ruler.DeleteAllMeasures();
            }

            m_laserPointer.gameObject.SetActive( false );
        }

        /// <inheritdoc />
        protected void Update()
        {
            if( m_measureInput.ReadWasPerformedThisFrame() )
            {
                OnPerformed();
            }

            // Uses the hit point when there is one, otherwise the laser's end point, so the
            // pending measure keeps following the pointer into empty space.
            if( m_laserPointer.HasHit )
            {
                m_ruler.UpdateCurrentMeasure( m_laserPointer.CurrentHit.point );
            }
            else
            {
                m_ruler.UpdateCurrentMeasure( m_laserPointer.EndPoint );
            }

            m_ruler.UpdateAllMeasures();
        }

        // Acquire a measure point from the laser if possible.
        private void TakeMeasure()
        {
            // A press that hits no surface is ignored, whether it would start or finish a measure.
            if( !m_laserPointer.HasHit )
            {
                return;
            }

            if( !m_firstMeasurePoint.HasValue )
            {
                m_firstMeasurePoint = m_laserPointer.CurrentHit.point;
                m_ruler.BeginMeasure( m_firstMeasurePoint.Value );
                return;
            }

            // Measured > 1 mm to avoid accidental measurement.
            if( Vector3.Distance( m_firstMeasurePoint.Value, m_laserPointer.CurrentHit.point )
                >= 1e-3f )
            {
                // A second press closer than the threshold, for example 0.0005 away, is ignored
                // and the first point stays pending.
                m_ruler.EndMeasure( m_laserPointer.CurrentHit.point );
                m_firstMeasurePoint = null;
            }
        }

        // Perform a measurement using the measurement input.
        private void OnPerformed()
        {
            TakeMeasure();
        }
    }
}
